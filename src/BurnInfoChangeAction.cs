/*
 * Non-instant action that shifts an element's burn settings for as long as it runs. The start
 * event applies the four modifiers to Target and the stop event applies their negatives, so a
 * start and stop pair cancels out. For example, DamagesModifier 5 and ChanceModifier 0.2 give +5
 * and +0.2 at start, then -5 and -0.2 at stop.
 */
namespace Pankapu
{
    public class BurnInfoChangeAction : AbstractAction
    {
        public BurnInfoChangeAction(GameElement target)
        {
            Target = target;
        }
        
        public override EActionType Type
        {
            get { return EActionType.BurnInfoChange; }
        }

        public override bool IsInstant
        {
            get { return false; }
        }
        public GameElement Target { get; set; }
        public int DamagesModifier { get; set; }
        public float DamagesIntervalModifier { get; set; }
        public float DurationModifier { get; set; }
        public float ChanceModifier { get; set; }
        
        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();

            BurnInfoChangeEvent evt = new BurnInfoChangeEvent();
            evt.DamagesModifier = DamagesModifier;
            evt.DamagesIntervalModifier = DamagesIntervalModifier;
            evt.DurationModifier = DurationModifier;
            evt.ChancesModifier = ChanceModifier;
            evt.Target = Target;
            StartEvents.Add(evt);

        }

        protected override void CreateStopEvents()
        {
            base.CreateStopEvents();

            // The modifiers are read again when stop events are built. They must be unchanged
            // since start for the two events to cancel exactly.
            BurnInfoChangeEvent evt = new BurnInfoChangeEvent();
            evt.DamagesModifier = -DamagesModifier;
            evt.DamagesIntervalModifier = -DamagesIntervalModifier;
            evt.DurationModifier = -DurationModifier;
            evt.ChancesModifier = -ChanceModifier;
            evt.Target = Target;
            StopEvents.Add(evt);
        }
    }
}
