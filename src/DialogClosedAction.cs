namespace Pankapu
{
	/// <summary>
	/// Instant action that sends a DialogClosedEvent with DialogID, once the dialog box has closed that dialog.
	/// </summary>
	public class DialogClosedAction : AbstractAction
	{
		#region Properties
		public override EActionType Type{ get{ return EActionType.DialogClosed; } }
		public override bool IsInstant{ get{ return true; } }

		public string DialogID { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		protected override void CreateStartEvents ()
		{
			base.CreateStartEvents ();

			DialogClosedEvent dialogClosedEvent = new DialogClosedEvent();
			dialogClosedEvent.DialogID = DialogID;
			StartEvents.Add(dialogClosedEvent);
		}
	}
}
