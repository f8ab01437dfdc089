/*
 * Pooled, non-instant action that keeps an actor busy invoking a lure until something stops it. On
 * start it ends the target's movement if the target can move. It then registers handlers that
 * cancel the target's attacks, attack preparations, jumps, movement and non-forced aegis changes;
 * a Pankapu target also blocks every nebula change. An aegis change of the target seen at
 * Condition priority, or the target's despawn, stops the action. A despawn also flags the
 * invocation as cancelled, and the end event reports that flag. Stop removes the same handlers.
 */
using UnityEngine;

namespace Pankapu
{
    public class LureInvokeAction : PooledAbstractAction
    {
        /// <summary>
        /// Set by the despawn handler and read when the end event is built; reset on each start so
        /// a reused instance begins uncancelled.
        /// </summary>
        bool m_invokeIsCancelled = false;
        
        /// <summary>
        /// Created once per instance and refilled on each start and stop rather than allocated
        /// again.
        /// </summary>
        LureInvokeStartEvent m_startEvent = new LureInvokeStartEvent();
        LureInvokeEndEvent m_endEvent = new LureInvokeEndEvent();

        public override EActionType Type { get { return EActionType.LureInvoke; } }

        public override bool IsInstant { get { return false; } }

        public Actor Target { get; set; }

        /// <summary>
        /// Only Target is cleared here, while the cancel flag is reset in StartImpl. Target must be
        /// set before starting, because StartImpl reads its ActorID.
        /// </summary>
        public override void InitializeVars()
        {
            Target = null;
        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            m_startEvent.Actor = Target;
            StartEvents.Add(m_startEvent);
        }

        protected override void StartImpl()
        {
            base.StartImpl();

            m_invokeIsCancelled = false;

            // Only a MovableActor has its current movement ended; other actors go straight to
            // handler registration.
            MovableActor movableTarget = Target as MovableActor;
            if (movableTarget)
            {
                movableTarget.EndMovement();
            }

            // The same aegis handler is registered at two priorities and branches on
            // args.Priority: it vetoes at Validator and stops the lure at Condition.
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, onAegisChangeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, onAegisChangeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, onJumpStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, onMovementStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventhandler);

            // The nebula lock depends on Target's ActorID, so Target must not change between start
            // and stop, or the removal in StopImpl would not match this registration.
            if (Target.ActorID == EActorID.Pankapu)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Validator, onNebulaChangeEventHandler);
            }
        }

        protected override void CreateStopEvents()
        {
            base.CreateStopEvents();
            m_endEvent.Actor = Target;
            // True only when a despawn of the target ended the invocation; false otherwise.
            m_endEvent.InvokeIsCancelled = m_invokeIsCancelled;
            StopEvents.Add(m_endEvent);
        }

        protected override void StopImpl()
        {
            base.StopImpl();

            // Every registration from StartImpl is undone here with the same event type, priority
            // and method, so no handler outlives the action.
            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, onAegisChangeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, onAegisChangeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, onJumpStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, onMovementStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventhandler);
            if (Target.ActorID == EActorID.Pankapu)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Validator, onNebulaChangeEventHandler);
            }
        }

        void onAegisChangeStartEventHandler(PankapuEventArgs args)
        {
            AegisChangeStartEvent aegisChangeEvent = args.Event as AegisChangeStartEvent;
            if (Target == aegisChangeEvent.Target)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // Forced aegis changes are let through at the Validator stage.
                        if (aegisChangeEvent.IsForced == false)
                        {
                            aegisChangeEvent.IsCancelled = true;
                        }
                        break;
                    case EventDispatcher.EPriority.Condition:
                        // Any aegis change of the target that reaches the Condition handler ends
                        // the lure.
                        Stop();
                        break;
                    default:
                        break;
                }
            }
        }

        void onDespawnStartEventhandler(PankapuEventArgs args)
        {
            DespawnStartEvent despawnStartEvent = args.Event as DespawnStartEvent;
            if (despawnStartEvent.Target == Target)
            {
                // Set before Stop() so the flag is already true if the stop events are built
                // during that call.
                m_invokeIsCancelled = true;
                Stop();
            }
        }

        void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent attackStartEvent = args.Event as AttackStartEvent;
            if (Target == attackStartEvent.Weapon.Owner)
            {
                attackStartEvent.IsCancelled = true;
            }
        }
        void onAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent attackStartEvent = args.Event as AttackPreparationStartEvent;
            if (Target == attackStartEvent.Weapon.Owner)
            {
                attackStartEvent.IsCancelled = true;
            }
        }

        void onJumpStartEventHandler(PankapuEventArgs args)
        {
            JumpStartEvent jumpStartEvent = args.Event as JumpStartEvent;
            if (jumpStartEvent.Target == Target)
            {
                jumpStartEvent.IsCancelled = true;
            }
        }

        void onMovementStartEventHandler(PankapuEventArgs args)
        {
            MovementStartEvent movementStartEvent = args.Event as MovementStartEvent;
            if (movementStartEvent.Target == Target)
            {
                movementStartEvent.IsCancelled = true;
            }
        }

        void onNebulaChangeEventHandler(PankapuEventArgs args)
        {
            // Cancels every nebula change, whoever it targets; this handler is registered only for
            // a Pankapu target.
            args.Event.IsCancelled = true;
        }
    }
}
