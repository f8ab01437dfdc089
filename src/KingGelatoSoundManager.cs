/*
 * Plays the King Gelato sounds through FMOD Studio event emitters in answer to animation,
 * controller and dispatcher events. Awake hooks Spine animation callbacks and controller events
 * and OnDestroy unhooks them, while OnEnable and OnDisable pair the dispatcher subscriptions. Each
 * dispatcher handler acts only when the event concerns Actor, so other actors' events pass
 * through. setSoundParameters pushes size and color parameters for the controller's current phase,
 * both on enable and on every phase change.
 */
using System;
using UnityEngine;
using FMODUnity;
using Spine;

namespace Pankapu
{
    public class KingGelatoSoundManager : MonoBehaviour
    {
        #region Fields
        public KingGelato Actor;
        public KingGelatoController Controller;
        public ActorAnimator Animator;
        public StudioEventEmitter HitEmitter;
        public StudioEventEmitter DeathEmitter;
        public StudioEventEmitter FootstepEmitter;
        public StudioEventEmitter AmbientEmitter;
        public StudioEventEmitter TransformEmitter;
        public StudioEventEmitter HitBlockedEmitter;
        public StudioEventEmitter LaserBeamEmitter;
        public StudioEventEmitter StunEmitter;
        public StudioEventEmitter CrystalHitEmitter;

        /// <summary>
        /// Animation name prefix that triggers the transform sound.
        /// </summary>
        private const string m_phaseString = "OK_phase";
        /// <summary>
        /// Spine event name that triggers a footstep.
        /// </summary>
        private const string m_footstepEvent = "footstepSFX";

        /// <summary>
        /// Parameter names set on the emitters in setSoundParameters.
        /// </summary>
        public const string PARAM_NAME_SIZE = "size";
        public const string PARAM_NAME_COLOR = "color";
        #endregion

        #region Mono
        private void Awake()
        {
            Animator.AnimationStart += onAnimationStartedEventHandler;
            Animator.AnimationEvent += onAnimationEvent;
            Controller.CurrentPhaseChanged += onPhaseChanged;
            Controller.MudjinStunTimerEnabledChanged += onMudjinsStunTimerEnabledChangedEventHandler;
        }

        private void OnDestroy()
        {
            Actor = null;
            // Unity's null check skips unhooking when the controller is already destroyed;
            // Animator below is handled the same way.
            if (Controller)
            {
                Controller.CurrentPhaseChanged -= onPhaseChanged;
                Controller.MudjinStunTimerEnabledChanged -= onMudjinsStunTimerEnabledChangedEventHandler;
            }
            Controller = null;
            if (Animator)
            {
                Animator.AnimationStart -= onAnimationStartedEventHandler;
                Animator.AnimationEvent -= onAnimationEvent;
            }
            Animator = null;
            HitEmitter = null;
            DeathEmitter = null;
            FootstepEmitter = null;
            AmbientEmitter = null;
            TransformEmitter = null;
            HitBlockedEmitter = null;
            LaserBeamEmitter = null;
            StunEmitter = null;
            CrystalHitEmitter = null;
        }
        #endregion

        #region Callback
        private void onAnimationStartedEventHandler(TrackEntry trackEntry)
        {
            // Prefix match, so every animation whose name begins with m_phaseString plays the
            // transform sound when it starts.
            if (trackEntry.Animation.name.StartsWith(m_phaseString))
            {
                TransformEmitter.Play();
            }
        }

        private void onAnimationEvent
        (TrackEntry trackEntry, Spine.Event e)
        {
            if (e.Data.Name == m_footstepEvent)
            {
                FootstepEmitter.Play();
            }
        }

        private void onPhaseChanged(object sender, EventArgs e)
        {
            setSoundParameters();
        }

        private void onMudjinsStunTimerEnabledChangedEventHandler(object sender, EventArgs e)
        {
            // Plays only when the stun timer turns on; turning it off is silent.
            if (Controller.MudjinStunTimerEnabled)
            {
                StunEmitter.Play();
            }
        }

        private void OnEnable()
        {
            // Applied here so the emitters carry the current phase from the start; later changes
            // come through onPhaseChanged, which stays hooked while disabled because it is added
            // in Awake.
            setSoundParameters();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeapontHitEventHandler);
        }

        private void OnDisable()
        {
            // Stops the ambient sound so it does not go on while this component is off.
            AmbientEmitter.Stop();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeapontHitEventHandler);
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent attackStart = args.Event as AttackStartEvent;
            // Plays only for attacks whose weapon belongs to Actor.
            if (attackStart.Weapon.Owner == Actor)
            {
                LaserBeamEmitter.Play();
            }
        }

        private void onSpawnStartEventHandler(PankapuEventArgs args)
        {
            SpawnStartEvent despawnStart = args.Event as SpawnStartEvent;
            if (despawnStart.Target == Actor)
            {
                AmbientEmitter.Play();
            }
        }

        private void onWeapontHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent despawnStart = args.Event as WeaponHitEvent;
            if (despawnStart.Target == Actor)
            {
                // A blocked hit plays its own sound instead of the normal hit sound.
                if (despawnStart.IsBlocked)
                {
                    HitBlockedEmitter.Play();
                }
                else
                {
                    HitEmitter.Play();
                }
            }
        }

        private void onDespawnStartEventHandler(PankapuEventArgs args)
        {
            DespawnStartEvent despawnStart = args.Event as DespawnStartEvent;
            if (despawnStart.Target == Actor)
            {
                // On despawn the ambience stops before the death and crystal sounds play.
                AmbientEmitter.Stop();
                DeathEmitter.Play();
                CrystalHitEmitter.Play();
            }
        }
        #endregion

        #region Me
        private void setSoundParameters()
        {
            // Indexed by CurrentPhase, so only phases 0 to 2 are valid; e.g. phase 2 sets size 0.4
            // on the hit, footstep and ambient emitters.
            float[] sizes = new float[] { 0f, 0.2f, 0.4f };
            HitEmitter.SetParameter(PARAM_NAME_SIZE, sizes[Controller.CurrentPhase]);
            FootstepEmitter.SetParameter(PARAM_NAME_SIZE, sizes[Controller.CurrentPhase]);
            AmbientEmitter.SetParameter(PARAM_NAME_SIZE, sizes[Controller.CurrentPhase]);

            // Color is 0 in phase 1 and 0.2 in every other phase.
            TransformEmitter.SetParameter(PARAM_NAME_COLOR, Controller.CurrentPhase == 1 ? 0f : 0.2f);
        }
        #endregion
    }
}
