/*
 * Drives the Spine skeleton of a Shmup. At spawn it picks a skin from the actor's aegis and keeps
 * a looping wing animation on track 1, and it plays the attack and death animations through
 * PlayAnimation. An invoked spawn hides the mesh until a shared spawn effect reveals the body and
 * ends the spawn. While enabled it hears attack start and end events at display priority: for the
 * actor's main weapon these raise and lower BlockingAnimationCount, and the attack animation's end
 * ends that weapon's attack. For any other weapon the actor owns, attack start shows the throw
 * effect that matches its aegis.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    public class ShmupAnimator
        : DizzyActorAnimator
    {
        #region Constants

        public const string ATTACK_ANIMATION    = "OK_attack";
        public const string WINGS_LOOP          = "OK_wingLoop";

        /// <summary>
        /// Skin names passed to SetSkin in startSpawnImpl.
        /// </summary>
        public const string BLUE_SKIN = "Blue";
        public const string RED_SKIN = "Red";
        public const string PURPLE_SKIN = "Purple";

        #endregion

        #region Editor Members

        [Header("SpawnFX")]
        public Transform    SpawnFxPosition;
        public Vector3      SpawnFxScale    = Vector3.one;

        /// <summary>
        /// Throw effects, one per aegis, activated in onAttackStartEventHandler for attacks by
        /// weapons other than the actor's main weapon.
        /// </summary>
        public GameObject   NeutralThrow;
        public GameObject   FaithThrow;
        public GameObject   BraveryThrow;

        #endregion

        #region Private Members

        private EnemySpawnFx    m_spawnFx;

        private Shmup m_actor;

        #endregion

        #region Methods

        protected override void initializeVars()
        {}

        protected override void Awake()
        {
            base.Awake();

            // Only the first skeleton is driven; m_actor is the typed actor whose Aegis and Weapon
            // the handlers read.
            Skeleton    = Skeletons[0] as Spine.Unity.SkeletonAnimation;
            m_actor     = Actor as Shmup;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            SpawnFxPosition = null;
            m_spawnFx       = null;

            NeutralThrow = null;
            FaithThrow = null;
            BraveryThrow = null;

            m_actor = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler);
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            // Bravery maps to red, Faith to blue, and any other aegis, Undefined included, to
            // purple.
            Skeleton.skeleton.SetSkin(m_actor.Aegis == EAegisType.Bravery ? RED_SKIN : (m_actor.Aegis == EAegisType.Faith ? BLUE_SKIN : PURPLE_SKIN));

            // The wing loop runs on track 1, which despawnStartImpl clears when death starts.
            Skeleton.state.SetAnimation(1, WINGS_LOOP, true);

            if (e.SpawnID == SPAWN_ID_INVOKED)
            {
                // For an invoked spawn the body stays hidden until the spawn effect raises
                // DisplayBody; onSpawnFxDisplayBodyEventHandler then shows it and ends the spawn.
                // Other spawns leave it visible.
                Skeleton.GetComponent<MeshRenderer>().enabled    = false;

                m_spawnFx                   = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
                m_spawnFx.DisplayBody    += onSpawnFxDisplayBodyEventHandler;
                
                m_spawnFx.gameObject.SetActive(true);
            }
        }

        private void onSpawnFxDisplayBodyEventHandler(object sender, EventArgs e)
        {
            // The handler detaches itself and drops the effect reference, so it runs once per
            // effect.
            m_spawnFx.DisplayBody   -= onSpawnFxDisplayBodyEventHandler;
            m_spawnFx               = null;

            Skeleton.GetComponent<MeshRenderer>().enabled = true;

            Actor.EndSpawn();
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                // The death animation blocks other animations; when it ends,
                // onAnimationEndEventHandler calls EndDespawn.
                ++BlockingAnimationCount;
                
                PlayAnimation(DEATH, Loop: false); 
                Skeleton.state.ClearTrack(1);
            }
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent evt = args.Event as AttackStartEvent;

            // Own event
            if (evt.Weapon.Owner == Actor)
            {
                // The main weapon plays the attack animation and holds BlockingAnimationCount
                // until an AttackEnd for the same weapon arrives.
                if (evt.Weapon == m_actor.Weapon)
                {
                    ++BlockingAnimationCount;

                    PlayAnimation(ATTACK_ANIMATION, Loop: false); 
                }
                else
                {
                    // Other owned weapons show a throw effect instead; an aegis outside the three
                    // cases shows none.
                    switch(m_actor.Aegis)
                    {
                        case EAegisType.Undefined:
                            NeutralThrow.gameObject.SetActive(true);
                            break;

                        case EAegisType.Bravery:
                            BraveryThrow.gameObject.SetActive(true);
                            break;

                        case EAegisType.Faith:
                            FaithThrow.gameObject.SetActive(true);
                            break;
                    }
                }
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent evt = args.Event as AttackEndEvent;

            // Own event
            if (evt.Weapon.Owner == Actor && evt.Weapon == m_actor.Weapon)
            {
                // Balances the increment made at attack start for the same weapon.
                --BlockingAnimationCount;
            }
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            PlayAnimation(STATIC, Loop: false);
        }

        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            switch (trackEntry.Animation.Name)
            {
                case DEATH:
                    Actor.EndDespawn();
                    break;

                case ATTACK_ANIMATION:
                    // Finishing the attack animation is what ends the main weapon's attack.
                    m_actor.Weapon.EndAttack(false);
                    break;
            }
        }
        #endregion
    }
}
