/*
 * Drives the display of the BrambleHeart actor: idle by default, a HIT animation for each
 * WeaponHit aimed at its actor, and on a death despawn a DEATH animation with camera shake and
 * forced white tint. Hits and death raise BlockingAnimationCount; Spine end callbacks lower it for
 * hits and hide the body after death. The despawn ends only when TintManager reports the forced
 * tint finished.
 */
namespace Pankapu
{
    using Spine;
    using UnityEngine;

    public class BrambleHeartAnimator : ActorAnimator
    {
        #region EVENTS - Change those values if you change them in spine file.

        /// <summary>
        /// Must equal the event name in the Spine data; onAnimationEvent compares it by exact
        /// string.
        /// </summary>
        private const string EVENT_NAME_SPIT = "spit";

        #endregion

        #region STATES - Change those values if you change them in animator file.

        private const string STATE_NAME_SPIT = "Spit";

        #endregion

        #region Constructors    //=================================

        public BrambleHeartAnimator()
        {}

        #endregion
        #region Methods : protected     //===============================

        protected override void initializeVars()
        {
            m_hitCount = 0;
        }

        /// <summary>
        /// Takes only the first entry of Skeletons, so at least one must be assigned.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Only one skeleton.
            Skeleton = Skeletons[0];
        }

        /// <summary>
        /// Registers at Display priority; OnDisable must remove with the same type, priority and
        /// delegate, since removal searches that priority's list.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            PlayAnimation(IdleAnimation);
        }

        /// <summary>
        /// Only the death despawn is handled here. The shake and tint tween both last 30/8.91
        /// seconds, about 3.37. The finish handler is attached before TweenForcedTint starts, so it
        /// is listening for the whole tween.
        /// </summary>
        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            if(e.DespawnID.Equals(ActorAnimator.DESPAWN_ID_DEATH))
            {
                BlockingAnimationCount++;
                PlayAnimation(DEATH);

                InSceneSingleton<GameManager>.Singleton.MainCamera.ShakeShakeShake(Vector2.zero, 30.0f / 8.91f, true, new Vector2(1.0f, 1.0f), Pankapu.Helper.Math.EEasingType.ExponentialIn);
                TweenTint(new Color(1.0f, 1.0f, 1.0f, 0.0f), Color.white, 30.0f / 8.91f, Pankapu.Helper.Math.EEasingType.ExponentialIn, 0.0f, false, Helper.Math.EEasingType.Linear, 0.0f);
                TintManager.Singleton.TweenForcedTintFinished    += OnTweenForcedTintFinishedEventHandler;
                TintManager.Singleton.TweenForcedTint(Color.white, 3.3f, 4.0f, Pankapu.Helper.Math.EEasingType.ExponentialIn, true, Pankapu.Helper.Math.EEasingType.Linear, 2.5f, false);
            }
        }

        /// <summary>
        /// Each hit on this actor adds one to both m_hitCount and BlockingAnimationCount; the HIT
        /// end handler pays them back one at a time.
        /// </summary>
        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent hitEvent = args.Event as WeaponHitEvent;
            if(hitEvent.Target == Actor)
            {
                m_hitCount++;
                BlockingAnimationCount++;
                PlayAnimation(HIT);
            }
        }
        #endregion
        #region Methods : protected EventHandler    //=================

        /// <summary>
        /// After DEATH, hides the meshes, the Spit object and each GameObjectsDisabledOnDeath
        /// entry. After HIT, both counters drop only while m_hitCount is positive: two hits then
        /// three HIT ends leave both back where they started.
        /// </summary>
        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            string trackEntryName = trackEntry.Animation.Name;
            if(trackEntryName == DEATH)
            {
                Skeleton.renderMeshes = false;
                Spit.gameObject.SetActive(false);

                for(int i = 0; i < GameObjectsDisabledOnDeath.Length; i++)
                {
                    GameObjectsDisabledOnDeath[i].SetActive(false);
                }
            }
            else if(trackEntryName == HIT)
            {
                if(m_hitCount > 0)
                {
                    m_hitCount--;
                    BlockingAnimationCount--;
                }
            }
        }

        /// <summary>
        /// Layer -1 lets Unity pick the first layer holding the Spit state; normalized time 0
        /// restarts it from the beginning.
        /// </summary>
        protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if(e.Data.Name == EVENT_NAME_SPIT)
            {
                Spit.enabled = true;
                Spit.Play(STATE_NAME_SPIT, -1, 0f);
            }
        }

        /// <summary>
        /// Unsubscribes first so a later forced tint cannot end this despawn again.
        /// </summary>
        private void OnTweenForcedTintFinishedEventHandler(object sender, System.EventArgs args)
        {
            TintManager.Singleton.TweenForcedTintFinished -= OnTweenForcedTintFinishedEventHandler;
            Actor.EndDespawn();
        }
        #endregion
        #region Definition - public : plublic and Inspector variables   //=

        public Animator Spit;
        public GameObject[] GameObjectsDisabledOnDeath;
        #endregion
        #region Definition - private : private variables     //=========

        /// <summary>
        /// HIT animations begun by hits and not yet ended; initializeVars resets it to zero.
        /// </summary>
        private int m_hitCount;
        #endregion
    }
}
