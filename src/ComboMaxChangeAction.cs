/*
 * An instant action that raises one new MaxComboChangeEvent on each start, carrying an aegis type,
 * the Air flag, an integer modifier and the operation type.
 */
namespace Pankapu
{
	public class ComboMaxChangeAction : AbstractAction
	{
		public ComboMaxChangeAction() { }

		#region Variables
		public override EActionType Type { get { return EActionType.ComboMaxChange; } }
		public override bool IsInstant { get { return true; } }

		public EAegisType Aegis { get; set; }
		public bool Air { get; set; }
		public int Modifier { get; set; }
		public EOperationType Operation { get; set; }

		#endregion//Variables

		#region Methods

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			MaxComboChangeEvent evt = new MaxComboChangeEvent();
			evt.Aegis = this.Aegis;
			evt.Air = this.Air;
			evt.Modifier = this.Modifier;
			evt.Operation = this.Operation;
			this.StartEvents.Add(evt);
		}

		#endregion//Methods
	}
}
