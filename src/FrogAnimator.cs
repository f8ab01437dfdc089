/*
 * Drives a frog's Spine animations from its jump motion and lifecycle events. Each LateRun copies
 * the behaviour's vertical velocity into VerticalVelocity, whose setter maps it to a jump phase. A
 * phase change sets NeedAppropriateAnimation, and PlayAppropriateAnimationImpl then picks the
 * rise, zenith, fall or idle clip. Jump startup, landing and death raise BlockingAnimationCount;
 * the animation-end handler lowers it again for the startup and recover clips, and ends the
 * despawn after a death clip. An invoked spawn hides the body until the spawn fx raises
 * DisplayBody, which shows the body and ends the spawn.
 */
using System;
using UnityEngine;
using Spine;

namespace Pankapu
{
    public class FrogAnimator : DizzyActorAnimator
    {
        /// <summary>
        /// Undefined is the phase whenever the actor is not jumping.
        /// </summary>
        public enum EJumpState
        {
            Undefined,

            Rise,
            Zenith,
            Fall
        }

        #region Attributes

        #region Const

        public const string DEATH_AIR_ANIMATION = "OK_death_air";
        public const string DEATH_FX_EVENT = "deathFX";

        #endregion

        #region Protected

        /// <summary>
        /// False until JumpState is first assigned, so that first assignment always counts as a
        /// change, even when it equals the Undefined start value.
        /// </summary>
        private bool m_jumpStateSetted = false;
        private EJumpState m_jumpState = EJumpState.Undefined;
        /// <summary>
        /// Updated in LateRun()
        /// </summary>
        protected float m_verticalVelocity;

        private EnemySpawnFx m_spawnFx;

        #endregion

        #region Public

        #region Skeletons and Animations

        public JumpActorBehaviour Behaviour;

        #endregion

        #region Fxs

        [Header("FXs")]
        public GameObject LandFX;
        public GameObject DeathSmokeFX;

        #endregion

        #region Spawn

        [Header("SpawnFX")]
        public Transform SpawnFxPosition;

        public Vector3 SpawnFxScale = Vector3.one;

        #endregion

        #endregion

        public FrogAnimator()
        {
        }

        #endregion

        #region Properties

        /// Public

        public EJumpState JumpState
        {
            get { return m_jumpState; }
            set
            {
                // Example: the first set to Undefined while m_jumpState is already Undefined still
                // flags a change, because m_jumpStateSetted is still false.
                bool _isDifferent = m_jumpState != value || !m_jumpStateSetted;
                m_jumpState = value;
                m_jumpStateSetted = true;

                if (_isDifferent)
                {
                    NeedAppropriateAnimation = true;
                }
            }
        }

        public float VerticalVelocity
        {
            get { return m_verticalVelocity; }
            set
            {
                // Exact float comparison: any change, however small, re-evaluates the phase.
                // Repeating the same value does nothing.
                bool _isDifferent = m_verticalVelocity != value;
                m_verticalVelocity = value;

                if (_isDifferent)
                {
                    if (MovableActor.IsJumping)
                    {
                        // Thresholds while jumping: above 6 is Rise, below -2 is Fall, and
                        // anything from -2 to 6 inclusive is Zenith. For example, 3.5 gives
                        // Zenith, -2 gives Zenith and -2.5 gives Fall.
                        if (m_verticalVelocity > 6f)
                        {
                            JumpState = EJumpState.Rise;
                        }
                        else if (m_verticalVelocity < -2f)
                        {
                            JumpState = EJumpState.Fall;
                        }
                        else
                        {
                            JumpState = EJumpState.Zenith;
                        }
                    }
                    else
                    {
                        JumpState = EJumpState.Undefined;
                    }
                }
            }
        }

        #endregion

        protected override void Awake()
        {
            base.Awake();

            // The first entry of Skeletons is the one animated, so the list must not be empty.
            Skeleton = Skeletons[0];
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Behaviour = null;

            LandFX = null;
            DeathSmokeFX = null;

            SpawnFxPosition = null;
            m_spawnFx = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Added in OnEnable and removed in OnDisable with the same event type and priority, so
            // a disabled frog reacts to no landings.
            EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, onGroundChangeEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, onGroundChangeEventHandler);
        }

        #region General Methods

        protected override void initializeVars()
        {
        }

        #region Animation

        protected override void PlayAppropriateAnimationImpl()
        {
            if (MovableActor.IsJumping)
            {
                // There is no case for Undefined, so a jumping actor whose phase is Undefined gets
                // no new clip here.
                switch (JumpState)
                {
                    case EJumpState.Rise:
                        PlayAnimation(JUMP_RISE, true);
                        Skeleton.Update(0f);
                        break;
                    case EJumpState.Zenith:
                        PlayAnimation(JUMP_ZENITH, true);
                        break;
                    case EJumpState.Fall:
                        PlayAnimation(JUMP_FALL, true);
                        break;
                }
            }
            else
            {
                PlayAnimation(IdleAnimation, true);
            }
        }
        
        public void PlayJumpStartup()
        {
            // The block added here is released in onAnimationEndEventHandler when JUMP_STARTUP
            // ends.
            ++BlockingAnimationCount;
            PlayAnimation(JUMP_STARTUP);
        }

        #endregion

        #region Behaviour

        public override void LateRun()
        {
            // Velocity is only sampled while spawning or spawned. It is set before base.LateRun is
            // called.
            if (Actor.IsSpawning || Actor.HasSpawned)
            {
                VerticalVelocity = Behaviour.LocalVelocity.y;
            }

            base.LateRun();
        }

        #endregion
        
        #region Spawn and Despawn

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            // Only invoked spawns hide the body and wait for the fx. Other spawn IDs leave the
            // body visible and do not call EndSpawn here.
            if (e.SpawnID == SPAWN_ID_INVOKED)
            {
                // Hide body
                Skeleton.GetComponent<MeshRenderer>().enabled = false;

                // Display spawn fx
                m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
                // Subscribed before the fx object is activated, so a DisplayBody raised as soon as
                // it becomes active still reaches this handler.
                m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
                m_spawnFx.gameObject.SetActive(true);
            }
        }

        private void onSpawnFxDisplayBodyEventHandler(object sender, EventArgs e)
        {
            // Unsubscribes and drops the reference, so the handler runs once per spawn fx.
            m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
            m_spawnFx = null;

            // Show body
            Skeleton.GetComponent<MeshRenderer>().enabled = true;
            
            // End of spawn
            Actor.EndSpawn();
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);

            // The clip depends on grounded state: DEATH on the ground, DEATH_AIR_ANIMATION in the
            // air. Both end the despawn when they finish.
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                ++BlockingAnimationCount;

                if (Actor.IsGrounded)
                {
                    PlayAnimation(DEATH);
                }
                else
                {
                    PlayAnimation(DEATH_AIR_ANIMATION);
                }
            }
        }

        #endregion

        protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            // Death FX
            if (e.Data.Name == DEATH_FX_EVENT)
            {
                // The smoke is tied to the "deathFX" key in the death clip, not to the start of
                // the despawn.
                DeathSmokeFX.SetActive(true);
            }
        }

        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            string trackEntryAnimationName = trackEntry.Animation.Name;
            // Death
            if (trackEntryAnimationName == DEATH || trackEntryAnimationName == DEATH_AIR_ANIMATION)
            {
                Actor.EndDespawn();
            }
            else if (trackEntryAnimationName == JUMP_RECOVER || trackEntryAnimationName == JUMP_STARTUP)
            {
                // Only the recover and startup clips release a block; the death block is never
                // released here.
                --BlockingAnimationCount;
            }
        }

        #region GroundChange

        private void onGroundChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent _groundChangeEvent = args.Event as GroundChangeEvent;

            // Reacts only to this frog landing: the event target must be this actor, it must now
            // be grounded, and the event must not come from the spawn frame. This way, being
            // placed on the ground at spawn plays no landing.
            if ((this.Actor).Equals(_groundChangeEvent.Target) && Actor.IsGrounded && !_groundChangeEvent.FromSpawnFrame)
            {
                // Change animation
                ++BlockingAnimationCount;
                PlayAnimation(JUMP_RECOVER);

                // Display Fxs
                Invoke("playLandFX", 0.02f);
            }
        }

        private void playLandFX()
        {
            LandFX.SetActive(true);
        }

        #endregion

        #endregion
    }
}
