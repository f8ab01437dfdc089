/*
 * A non-instant action that applies a damage modifier to one combo index of a weapon while it runs
 * and reverts it on stop. The start event carries the modifier as given, and the stop event
 * carries it negated with the same operation. For example, +0.5 at start becomes -0.5 at stop.
 * Only Add can be reverted this way.
 */
namespace Pankapu
{
	public class ComboDamagesChangeAction : AbstractAction
	{
		public ComboDamagesChangeAction(AbstractWeapon weapon)
		{
			this.Weapon = weapon;
		}

		#region Variables

		public override EActionType Type { get { return EActionType.ComboDamagesChange; } }
		public override bool IsInstant { get { return false; } }
		public AbstractWeapon Weapon { get; private set; }
		public int ComboIndex { get; set; }
		public float Modifier { get; set; }
		public EOperationType Operation { get; set; }

		#endregion//Variables

		#region Methods

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			ComboDamagesChangeEvent evt = new ComboDamagesChangeEvent();
			evt.Weapon = this.Weapon;
			evt.ComboIndex = this.ComboIndex;
			evt.Operation = this.Operation;
			evt.Modifier = this.Modifier;
			this.StartEvents.Add(evt);
		}

		protected override void CreateStopEvents()
		{
			base.CreateStopEvents();

			ComboDamagesChangeEvent evt = new ComboDamagesChangeEvent();
			evt.Weapon = this.Weapon;
			evt.ComboIndex = this.ComboIndex;
			evt.Operation = this.Operation;
			// Any operation other than Add throws here, when the stop events are created.
			switch (this.Operation)
			{
				case EOperationType.Add:
					evt.Modifier = -this.Modifier;
					break;
				default:
					throw new System.NotImplementedException("Operation not implemented");
			}
			this.StopEvents.Add(evt);
		}

		#endregion//Methods
	}
}
