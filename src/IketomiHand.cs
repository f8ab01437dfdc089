/*
 * An enemy body part whose death follows the boss's life points and which stays in step with other
 * hands. When another hand starts despawning, this one starts its death despawn too. When another
 * hand is frozen by something other than a hand, a copy of that freeze runs on this hand and is
 * stopped when the original ends. Weapon hits on it get the closest point on its hit collider as
 * their hit position.
 */
using System.Collections.Generic;
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu
{
    // la main de iketomi boss
    public class IketomiHand : MovableActor
    {
        public IketomiBoss IketomiBoss;
        public IketomiHandCircleProjectileThrower CircleProjectileThrower;
        public HittingWeapon CircleProjectileLaser;
        public IketomiHandMeteorThrower MeteorThrower;
        public IketomiHandStompProjectileThrower StompProjectileThrower;


        public override EActorType ActorType
        {
            get
            {
                return EActorType.Enemy;
            }
        }

        public override EActorID ActorID
        {
            get
            {
                return EActorID.IketomiHand;
            }
        }

        public override bool IsDead
        {
            get
            {
                return IketomiBoss.LifePointsFeature.Value <= 0;
            }
        }

        /// <summary>
        /// Maps each freeze action on another hand to the copy started here, so the copy can be
        /// stopped when the original is removed.
        /// </summary>
        private Dictionary<AbstractAction, AbstractAction> m_duplicateStates = new Dictionary<AbstractAction, AbstractAction>();

        protected override void Awake()
        {
            base.Awake();
            InvulnerabilityToDizziness = true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            IketomiBoss = null;
            CircleProjectileThrower = null;
            CircleProjectileLaser = null;
            MeteorThrower = null;
            StompProjectileThrower = null;
            m_duplicateStates = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Condition, onStateChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, onWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Condition, onStateChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, onWeaponHitEventHandler);
        }

        protected override void Initialize()
        {
        }

        private void onDespawnStartEventHandler(PankapuEventArgs args)
        {
            var despawnStartEvent = args.Event as DespawnStartEvent;

            // Any despawn start of a different hand triggers this, whatever its despawn kind.
            if (despawnStartEvent.Target != this && despawnStartEvent.Target.ActorID == EActorID.IketomiHand)
            {
                StartDeathDespawn();
            }
        }

        private void onStateChangeEventHandler(PankapuEventArgs args)
        {
            var stateChangeEvent = args.Event as StateChangeEvent;

            if (stateChangeEvent.Target != this && stateChangeEvent.Target.ActorID == EActorID.IketomiHand)
            {
                if (stateChangeEvent.State == EState.Freeze)
                {
                    var freezeState = stateChangeEvent.Action as FreezeStateAction;
                    var actor = freezeState.Source as Actor;

                    // Freezes whose source is a hand are skipped, which stops copies bouncing
                    // back: the copy on this hand has the other hand as its source, so that hand
                    // ignores it.
                    if (actor == null || actor.ActorID != EActorID.IketomiHand)
                    {
                        if (stateChangeEvent.Add)
                        {
                            var copiedAction = ActionPool<FreezeStateAction>.GetAction();
                            copiedAction.Duration = freezeState.Duration;
                            copiedAction.Target = this;
                            copiedAction.Source = stateChangeEvent.Target;
                            copiedAction.Start();

                            // Dictionary.Add throws on a key already present, so an original
                            // freeze must be removed before it can be added again.
                            m_duplicateStates.Add(freezeState, copiedAction);
                        }
                        else
                        {
                            AbstractAction actionToStop;

                            if (m_duplicateStates.TryGetValue(freezeState, out actionToStop))
                            {
                                actionToStop.Stop();
                                m_duplicateStates.Remove(freezeState);
                            }
                        }
                    }
                }
            }
        }

        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            var weaponHitEvent = args.Event as WeaponHitEvent;

            if (weaponHitEvent.Target == this)
            {
                Vector3 closestPoint;

                // The hit position is set only when a closest point is found; otherwise the event
                // keeps its own position.
                if (ColliderUtils.GetClosestPointOnCollider(MainWeaponHitCollider.CurrentCollider, weaponHitEvent.Weapon.Position, out closestPoint))
                {
                    weaponHitEvent.WeaponHitPositionSetted = true;
                    weaponHitEvent.WeaponHitPosition = closestPoint;
                }
            }
        }
    }
}
