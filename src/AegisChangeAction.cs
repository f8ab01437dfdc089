/*
 * Runs a timed aegis switch for one actor. StartImpl hooks the validator handlers, Run counts up
 * to ApplyAt and dispatches the apply event once, and StopImpl unhooks everything. Until the apply
 * event fires, the handlers cancel the target's attack, attack preparation, float, block, dodge
 * and lure starts. After that the action runs for the rest of Duration without blocking them. A
 * life-points change that leaves the target dead stops the action early, and no end event is built
 * then.
 */
using UnityEngine;

namespace Pankapu
{
    public class AegisChangeAction : TimedAction
    {
        public AegisChangeAction()
        {
        }

        /// <summary>
        /// True from start until the apply event is dispatched. Every cancel handler checks it, so
        /// it marks the window in which the target cannot begin other actions.
        /// </summary>
        private bool m_applyTimerEnabled;

        /// <summary>
        /// Seconds accumulated from Time.deltaTime since start and compared against ApplyAt. It is
        /// kept apart from the base Timer.
        /// </summary>
        private float m_applyTimerProgress;

        public override EActionType Type
        {
            get { return EActionType.AegisChange; }
        }

        public Actor Target { get; set; }

        public EAegisType PreviousAegisType { get; set; }

        public EAegisType AegisType { get; set; }

        /// <summary>
        /// Seconds after start at which the apply event is dispatched, measured by the apply timer.
        /// </summary>
        public float ApplyAt { get; set; }
        
        public bool IsForced { get; set; }

        /// <summary>
        /// These three event objects are kept for the life of the action and refilled on each
        /// start, apply and stop rather than allocated per use.
        /// </summary>
        AegisChangeStartEvent m_startEvent = new AegisChangeStartEvent();
        AegisChangeEndEvent m_endEvent = new AegisChangeEndEvent();
        AegisChangeApplyEvent m_applyEvent = new AegisChangeApplyEvent();

        public bool ApplyTimerEnabled
        {
            get { return m_applyTimerEnabled; }
        }

        /// <summary>
        /// Defaults are a 0.35 s transition, the aegis applied 0.1 s in, and not forced. IsForced
        /// matters to BlockAction, which cancels only non-forced changes of the actor it blocks
        /// for.
        /// </summary>
        public override void InitializeVars()
        {
            Duration = 0.35f;
            ApplyAt = 0.1f;
            IsForced = false;
        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            
            m_startEvent.Target = Target;
            m_startEvent.PreviousAegisType = PreviousAegisType;
            m_startEvent.AegisType = AegisType;
            m_startEvent.IsForced = IsForced;
            StartEvents.Add(m_startEvent);
        }

        protected override void StartImpl()
        {
            base.StartImpl();

            //Cannot interrupt an Aegis transition with cancel 
            AffectedByPause &= ~EPauseType.Player;

            // Reset on every start so a reused action counts ApplyAt from zero again and blocks
            // the target until then.
            m_applyTimerEnabled = true;
            m_applyTimerProgress = 0;

            // All six start handlers run at Validator priority and cancel an event only when its
            // actor is Target and the apply timer is still on.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.FloatStart, EventDispatcher.EPriority.Validator, onFloatStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, onBlockStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Validator, onDodgeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.LureInvokeStart, EventDispatcher.EPriority.Validator, onLureInvokeStartEventHandler);

            // Life-point changes are watched at Condition priority so the action can stop itself
            // when Target dies during the transition.
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
        }

        public override void Run()
        {
            if (m_applyTimerEnabled)
            {
                // With 0.04 s frames and ApplyAt 0.1, progress reads 0.04, then 0.08, then 0.12,
                // so the apply event goes out on the third frame.
                m_applyTimerProgress += Time.deltaTime;
                if (m_applyTimerProgress >= ApplyAt)
                {
                    m_applyEvent.PreviousAegisType = PreviousAegisType;
                    m_applyEvent.AegisType = AegisType;
                    m_applyEvent.Target = Target;
                    EventDispatcher.Singleton.Dispatch(m_applyEvent);
                    
                    // Cleared after dispatch so the apply event fires once per start and the
                    // cancel handlers stop blocking the target.
                    m_applyTimerEnabled = false;
                }
            }

            base.Run();
        }

        protected override void CreateStopEvents()
        {
            base.CreateStopEvents();

            // A dead target gets no end event. This matches the early stop from
            // OnLifePointsChangeEventHandler, where the target has just died.
            if (!Target.IsDead)
            {
                m_endEvent.Target = Target;
                m_endEvent.AegisType = AegisType;
                StopEvents.Add(m_endEvent);
            }
        }

        protected override void StopImpl()
        {
            base.StopImpl();

            // Each removal mirrors a registration in StartImpl with the same type and priority. A
            // pair that no longer matches leaves a handler attached after the action ends.
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.FloatStart, EventDispatcher.EPriority.Validator, onFloatStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, onBlockStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Validator, onDodgeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LureInvokeStart, EventDispatcher.EPriority.Validator, onLureInvokeStartEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);

        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent evt = args.Event as AttackStartEvent;

            // Attack events are matched on the weapon's owner, since they carry a weapon rather
            // than an actor.
            if (Target == evt.Weapon.Owner && m_applyTimerEnabled)
            {
                evt.IsCancelled = true;
            }
        }

        private void onAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent evt = args.Event as AttackPreparationStartEvent;

            if (Target == evt.Weapon.Owner && m_applyTimerEnabled)
            {
                evt.IsCancelled = true;
            }
        }

        private void onBlockStartEventHandler(PankapuEventArgs args)
        {
            BlockStartEvent evt = args.Event as BlockStartEvent;

            if (Target == evt.Actor && m_applyTimerEnabled)
            {
                evt.IsCancelled = true;
            }
        }

        private void onDodgeStartEventHandler(PankapuEventArgs args)
        {
            DodgeStartEvent evt = args.Event as DodgeStartEvent;

            if (Target == evt.Actor && m_applyTimerEnabled)
            {
                evt.IsCancelled = true;
            }
        }

        private void onFloatStartEventHandler(PankapuEventArgs args)
        {
            FloatStartEvent evt = args.Event as FloatStartEvent;

            if (Target == evt.Actor && m_applyTimerEnabled)
            {
                evt.IsCancelled = true;
            }
        }

        private void onLureInvokeStartEventHandler(PankapuEventArgs args)
        {
            LureInvokeStartEvent evt = args.Event as LureInvokeStartEvent;

            if (Target == evt.Actor && m_applyTimerEnabled)
            {
                evt.IsCancelled = true;
            }
        }

        private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            // This handler runs for every life-point change of any actor. Only Target's death
            // matters, and the event's own data is not read.
            if (Target.IsDead)
            {
                Stop();
            }
        }
    }
}
