/*
 * Instant action that adds one AegisUnlockEvent, carrying the aegis type from the public Aegis
 * field, to its start events. A new event object is built each time start events are created.
 */
namespace Pankapu
{
    public class AegisUnlockAction : AbstractAction
    {
        public AegisUnlockAction()
        {
           
        }


        public override EActionType Type
        {
            get { return EActionType.AegisUnlock; }
        }

        public override bool IsInstant
        {
            get { return true; }
        }
        
        public EAegisType Aegis;

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();

            var evt = new AegisUnlockEvent();
            evt.Aegis = Aegis;
            StartEvents.Add(evt);
        }
    }
}
