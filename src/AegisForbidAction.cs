/*
 * Pooled, non-instant action that forbids a list of aegis types for one aegis actor. Its start
 * event and its end event carry the same target and list. InitializeVars clears both so a pooled
 * instance starts empty.
 */
using System.Collections.Generic;

namespace Pankapu
{
    public class AegisForbidAction : PooledAbstractAction
    {
        private AegisForbidStartEvent m_startEvent = new AegisForbidStartEvent();
        private AegisForbidEndEvent m_endEvent = new AegisForbidEndEvent();

        public AegisForbidAction()
        {

        }


        public override EActionType Type
        {
            get { return EActionType.AegisForbid; }
        }

        public override bool IsInstant
        {
            get { return false; }
        }


        public IAegisActor Target { get; set; }
        public List<EAegisType> Aegises { get; set; }


        public override void InitializeVars()
        {
            Target = null;
            // The list is created once and only cleared on later reuse, so a pooled instance keeps
            // a single list. Both events receive that list by reference, not a copy.
            if (Aegises == null)
            {
                Aegises = new List<EAegisType>();
            }
            else
            {
                Aegises.Clear();
            }
        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            m_startEvent.Target = Target;
            m_startEvent.Aegises = Aegises;
            StartEvents.Add(m_startEvent);
        }

        protected override void CreateStopEvents()
        {
            base.CreateStopEvents();
            m_endEvent.Target = Target;
            m_endEvent.Aegises = Aegises;
            StopEvents.Add(m_endEvent);
        }
    }
}
