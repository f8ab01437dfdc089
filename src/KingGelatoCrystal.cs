/*
 * A hittable obstacle that only weapons flagged BraveryCrystalDestructor can damage. At Modifier
 * priority it marks hits from other weapons as blocked, and Hit plays the blocked sound for them.
 * Each qualifying hit plays the "Hit" animation until HitNeeded is reached. Then the Animator is
 * disabled and a cutscene starts that targets KingGelath and the player.
 */
using UnityEngine;

namespace Pankapu
{
    public class KingGelatoCrystal : HitableObstacle
    {
        #region Attributes
        public KingGelato KingGelath;
        public Animator Animator;
        public CinemaDirector.Cutscene Cutscene;
        public FMODUnity.StudioEventEmitter HitBlockedEmitter;

        /// <summary>
        /// The hit count needed to destroy the crystal.
        /// </summary>
        public int HitNeeded = 3;
        #endregion Attributes

        #region Properties
        public int HitCount
        {
            get;
            private set;
        }
        #endregion Properties

        #region Methods
        #region Unity
        protected override void OnDestroy()
        {
            base.OnDestroy();
            KingGelath = null;
            Animator = null;
            Cutscene = null;
            HitBlockedEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
        }
        #endregion Unity

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;
            // Hits on this crystal from other weapons are flagged blocked.
            if(e.Target == this && !e.Weapon.BraveryCrystalDestructor)
            {
                e.IsBlocked = true;
            }
        }

        protected override void Hit(WeaponHitEvent e)
        {
            // Ne reset pas

            if(e.Weapon.BraveryCrystalDestructor)
            {
                HitCount++;
                // With HitNeeded 3, the first two qualifying hits play "Hit" and the third starts
                // the cutscene.
                if(HitCount >= HitNeeded)
                {
                    // Disabling the Animator stops its clip so the cutscene drives the crystal.
                    Animator.enabled = false;
                    CutSceneAction cutscene = new CutSceneAction();

                    cutscene.TargetedActors[KingGelath] = new CutSceneAction.TargetedActorInfo(false, Vector3.zero, EAegisType.Undefined, true);
                    cutscene.TargetedActors[Player.Singleton] = new CutSceneAction.TargetedActorInfo(false, Vector3.zero, EAegisType.Undefined, true);
                    cutscene.Cutscene = Cutscene;
                    cutscene.DisableForcedZoomAtEnd = false;
                    cutscene.Start();
                }
                else
                {
                    Animator.Play("Hit");
                }
            }
            else
            {
                HitBlockedEmitter.Play();
            }
        }
        #endregion Methods
    }
}
