/*
 * Instant action whose only effect is to add a new BraveryCrystalDestructorEvent, which carries no
 * data, to its start events each time they are built.
 */
namespace Pankapu
{
    public class BraveryCrystalDestructorAction : AbstractAction
    {
        public BraveryCrystalDestructorAction()
        {
        }

        public override EActionType Type
        {
            get { return EActionType.BraveryCrystalDestructor; }
        }

        public override bool IsInstant
        {
            get { return true; }
        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();

            BraveryCrystalDestructorEvent evt = new BraveryCrystalDestructorEvent();
            StartEvents.Add(evt);
        }

    }
}
