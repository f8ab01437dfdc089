/*
 * Instant action, given its animyth data at construction, that adds one new AnimythCatchEvent
 * holding that data to its start events. The private setter means the data cannot be changed after
 * the action is built.
 */
namespace Pankapu
{
    public class AnimythCatchAction : AbstractAction
    {
		public AnimythCatchAction(AnimythData animyth)
		{
			Animyth = animyth;
		}
		
        public override EActionType Type
        {
            get { return EActionType.AnimythCatch; }
        }

        public override bool IsInstant
        {
            get { return true; }
        }
		
		public AnimythData Animyth { get; private set; }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();

            var evt = new AnimythCatchEvent();
            evt.Animyth = Animyth;
            StartEvents.Add(evt);
        }
    }
}
