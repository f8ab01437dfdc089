/*
 * An instant action that raises one new ComboChangeEvent on each start. The event carries the
 * weapon fixed at construction, an integer modifier and the operation type.
 */
namespace Pankapu
{
	public class ComboChangeAction : AbstractAction
	{
		public ComboChangeAction(AbstractWeapon weapon)
		{
			this.Weapon = weapon;
		}

		#region Variables

		public override EActionType Type { get { return EActionType.ComboChange; } }
		public override bool IsInstant { get { return true; } }
		
		/// <summary>
		/// Set only by the constructor, so one instance always targets the same weapon.
		/// </summary>
		public AbstractWeapon Weapon { get; private set; }
		public int Modifier { get; set; }
		public EOperationType Operation { get; set; }

		#endregion//Variables

		#region Methods

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			ComboChangeEvent evt = new ComboChangeEvent();
			evt.Weapon = this.Weapon;
			evt.Modifier = this.Modifier;
			evt.Operation = this.Operation;
			this.StartEvents.Add(evt);
		}

		#endregion//Methods
	}
}
