/*
 * Non-instant block for one actor that lasts until Stop is called. While it runs, it cancels the
 * actor's attack and attack preparation starts and vetoes the actor's non-forced aegis changes. It
 * stops itself on an aegis change that reaches Condition priority or when the actor becomes dizzy.
 * For the Pankapu actor it also cancels every nebula change. StartImpl and StopImpl add and remove
 * handlers with the same type, priority and ActorID test, so the two must change together.
 */
namespace Pankapu
{
    public class BlockAction : AbstractAction
    {
        public BlockAction(Actor target)
        {
            Target = target;
        }

        public override EActionType Type
        {
            get { return EActionType.Block; }
        }

        public override bool IsInstant
        {
            get { return false; }
        }

        public Actor Target { get; private set; }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();

            var evt = new BlockStartEvent();
            evt.Actor = Target;
            StartEvents.Add(evt);


        }

        protected override void StartImpl()
        {
            base.StartImpl();

            // One handler is registered at two priorities and branches on args.Priority: at
            // Validator it vetoes, and at Condition it stops the block.
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisChangeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, OnAegisChangeStartEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);

            // StopImpl repeats this ActorID test. Both must give the same answer, or the nebula
            // handler is left attached.
            if (Target.ActorID == EActorID.Pankapu)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Validator, OnNebulaChangeEventHandler); 
            }

            EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);

        }

        protected override void CreateStopEvents()
        {

            base.CreateStopEvents();

            var evt = new BlockEndEvent();
            evt.Actor = Target;
            StopEvents.Add(evt);
        }

        protected override void StopImpl()
        {
            base.StopImpl();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisChangeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, OnAegisChangeStartEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);

            if (Target.ActorID == EActorID.Pankapu)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Validator, OnNebulaChangeEventHandler); 
            }

            EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);
        }

        private void OnAegisChangeStartEventHandler(PankapuEventArgs args)
        {
            AegisChangeStartEvent evt = args.Event as AegisChangeStartEvent;

            if (Target == evt.Target)
            {
                switch(args.Priority)
                {
                case EventDispatcher.EPriority.Validator:
                     // Forced changes are not vetoed, so a forced aegis change can happen while
                     // the actor is blocking.
                     if(evt.IsForced == false)
                    {
                        evt.IsCancelled = true;
                    }
                        break;
                case EventDispatcher.EPriority.Condition:
                        // Any AegisChangeStart for Target that reaches Condition priority ends the
                        // block.
                        Stop();
                        break;
                }                
            }
        }

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent evt = args.Event as AttackStartEvent;

            // Matches on the weapon owner, so attacks by other actors are left alone.
            if (Target == evt.Weapon.Owner)
            {
                evt.IsCancelled = true;
            }
        }

        private void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent evt = args.Event as AttackPreparationStartEvent;

            if (Target == evt.Weapon.Owner)
            {
                evt.IsCancelled = true;
            }
        }

        private void onDizzinessStartEventHandler(PankapuEventArgs args)
        {
            DizzinnessStartEvent evt = args.Event as DizzinnessStartEvent;

            // Only Target's dizziness ends the block; dizziness of other actors is ignored.
            if (Target == evt.Actor)
            {
                Stop();
            }
        }

        private void OnNebulaChangeEventHandler(PankapuEventArgs args)
        {
            // There is no actor test here. While Pankapu blocks, every NebulaChange event is
            // cancelled whoever it concerns.
            args.Event.IsCancelled = true;
        }
    }
}
