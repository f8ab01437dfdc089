/*
 * Plays FMOD Studio event emitters for the player's sounds. OnEnable hooks dispatcher events at
 * Condition priority and the Spine animation events from PlayerAnimator. Most handlers check that
 * the event targets this Player, or match a weapon, spawn or despawn ID, and then play one
 * emitter. The Suwata satellite loop is the only sound with state: a counter of running satellite
 * attacks starts the loop on the first and stops it when the last one ends. OnDisable removes
 * exactly what OnEnable added.
 */
using UnityEngine;
using Spine;
using FMODUnity;

namespace Pankapu
{
    public class PlayerSoundManager : MonoBehaviour
    {
        // ------------------------------------------------------
        //
        //  Properties
        //
        // ------------------------------------------------------
        public Player Player;
        /// <summary>
        /// Its AnimationEvent is subscribed in OnEnable, so it must be assigned before the
        /// component is enabled.
        /// </summary>
        public PlayerAnimator PlayerAnimator;

        // Jump
        [Header("Jump")]
        public StudioEventEmitter JumpEmitter;
        public StudioEventEmitter LandEmitter;

        // Misc
        [Header("Misc")]
        public StudioEventEmitter AegisSwitchEmitter;
        public StudioEventEmitter FootEmitter;
        public StudioEventEmitter ChargeReadyEmitter;
        public StudioEventEmitter ActionPointsNeededEmitter;

        // Spawn / Despawn
        [Header("Spawn / Despawn")]
        public StudioEventEmitter SpawnEmitter;
        public StudioEventEmitter DeathEmitter;

        // Nebula change
        [Header("Nebula Change")]
        public StudioEventEmitter SuwataEmitter;
        public StudioEventEmitter InyanEmitter;
        public StudioEventEmitter TimakoEmitter;
        public StudioEventEmitter UspewaEmitter;

        // Suwata
        [Header("Suwata Satellites")]
        public StudioEventEmitter SuwataSatelliteLoopEmitter;
        /// <summary>
        /// Number of satellite attacks started and not yet ended; the loop plays while this is
        /// above zero.
        /// </summary>
        private int m_suwataSatelliteLoopCount = 0;

        // ------------------------------------------------------
        //
        //  Initialization
        //
        // ------------------------------------------------------
        private void OnDestroy()
        {
            this.Player = null;
            this.PlayerAnimator = null;
            this.JumpEmitter = null;
            this.LandEmitter = null;
            this.AegisSwitchEmitter = null;
            this.FootEmitter = null;
            this.ChargeReadyEmitter = null;
            this.ActionPointsNeededEmitter = null;
            this.SpawnEmitter = null;
            this.DeathEmitter = null;
            this.SuwataEmitter = null;
            this.InyanEmitter = null;
            this.TimakoEmitter = null;
            this.UspewaEmitter = null;
            this.SuwataSatelliteLoopEmitter = null;
        }

        private void OnEnable()
        {
            this.PlayerAnimator.AnimationEvent += OnAnimationEvent;
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, onAegisChangeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationReady, EventDispatcher.EPriority.Condition, onAttackPreparationReadyEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, this.OnDespawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.FeatureChangeCancelled, EventDispatcher.EPriority.Condition, this.OnFeatureChangeCancelledEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, this.onGroundChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, onJumpStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Condition, this.onNebulaChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, this.OnSpawnStartEventHandler);
        }

        private void OnDisable()
        {
            this.PlayerAnimator.AnimationEvent -= OnAnimationEvent;

            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, onAegisChangeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationReady, EventDispatcher.EPriority.Condition, onAttackPreparationReadyEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, this.OnDespawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.FeatureChangeCancelled, EventDispatcher.EPriority.Condition, this.OnFeatureChangeCancelledEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, this.onGroundChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, onJumpStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Condition, this.onNebulaChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, this.OnSpawnStartEventHandler);
        }

        private void onAegisChangeStartEventHandler(PankapuEventArgs args)
        {
            AegisChangeStartEvent e = args.Event as AegisChangeStartEvent;
            // Aegis switches of other actors are ignored.
            if (e.Target == this.Player)
            {
                this.AegisSwitchEmitter.Play();
            }
        }

        private void onAttackPreparationReadyEventHandler(PankapuEventArgs args)
        {
            AttackPreparationReadyEvent e = args.Event as AttackPreparationReadyEvent;
            // Only a charge that becomes ready on this player's weapon plays the ready sound.
            if (e.Weapon.Owner == this.Player)
            {
                this.ChargeReadyEmitter.Play();
            }
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            if (e.Weapon.WeaponID == EWeaponID.BraverySuwataSatellite)
            {
                // Post-increment: the loop starts only when the count goes from 0 to 1. Example:
                // two satellites start, giving a count of 2 and one Play; the first end leaves 1
                // and the loop continues; the second brings it to 0 and Stop runs.
                if (m_suwataSatelliteLoopCount++ == 0)
                {
                    this.SuwataSatelliteLoopEmitter.Play();
                }
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;
            if (e.Weapon.WeaponID == EWeaponID.BraverySuwataSatellite)
            {
                // Pre-decrement, so Stop runs only on the end that brings the count back to zero.
                if (--m_suwataSatelliteLoopCount == 0)
                {
                    this.SuwataSatelliteLoopEmitter.Stop();
                }
            }
        }

        private void OnFeatureChangeCancelledEventHandler(PankapuEventArgs args)
        {
            FeatureChangeCancelledEvent e = args.Event as FeatureChangeCancelledEvent;
            // Only a cancelled change of the ActionPoints feature on this player plays this sound.
            if (this.Player.Equals(e.Target) && e.Feature == EFeatureType.ActionPoints)
            {
                this.ActionPointsNeededEmitter.Play();
            }
        }

        private void onGroundChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent e = args.Event as GroundChangeEvent;
            // A non-null NewGround means the player arrived on ground. Changes to null ground and
            // those raised on a spawn frame make no sound.
            if (e.Target.Equals(this.Player) && e.NewGround != null && !e.FromSpawnFrame)
            {
                this.LandEmitter.Play();
            }
        }

        private void onJumpStartEventHandler(PankapuEventArgs args)
        {
            JumpStartEvent e = args.Event as JumpStartEvent;
            if (e.Target == this.Player)
            {
                this.JumpEmitter.Play();
            }
        }

        private void OnSpawnStartEventHandler(PankapuEventArgs args)
        {
            SpawnStartEvent e = args.Event as SpawnStartEvent;
            if (e.Target == this.Player)
            {
                // Backup for every other cases of respawn than actual death
                if (e.SpawnID == "Respawn" || e.SpawnID == "Teleport")
                {
                    // Only the Respawn and Teleport spawn IDs play the spawn sound; other spawn
                    // IDs are silent here.
                    this.SpawnEmitter.Play();
                }
            }
        }

        private void OnDespawnStartEventHandler(PankapuEventArgs args)
        {
            DespawnStartEvent e = args.Event as DespawnStartEvent;
            // Only a despawn with the ID Death plays the death sound.
            if (e.Target == this.Player && e.DespawnID == "Death")
            {
                this.DeathEmitter.Play();
            }
        }

        private void onNebulaChangeEventHandler(PankapuEventArgs args)
        {
            NebulaChangeEvent e = args.Event as NebulaChangeEvent;
            // A change to no nebula evaluates false and plays nothing. Each of the four groups has
            // its own emitter, and any other group is silent.
            if (e.NewNebula)
            {
                switch (e.NewNebula.Group)
                {
                    case NebulaData.ENabulaGroup.Inyan: this.InyanEmitter.Play(); break;
                    case NebulaData.ENabulaGroup.Suwata: this.SuwataEmitter.Play(); break;
                    case NebulaData.ENabulaGroup.Timako: this.TimakoEmitter.Play(); break;
                    case NebulaData.ENabulaGroup.Uspewa: this.UspewaEmitter.Play(); break;
                }
            }
        }

        // ------------------------------------------------------
        //
        //  Events
        //
        // ------------------------------------------------------
        private void OnAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            // Footstep sounds are driven by the Spine event named footSoundFX in the animation
            // data, not by movement code.
            if (e.Data.Name == "footSoundFX")
            {
                this.FootEmitter.Play();
            }
        }
    }
}
