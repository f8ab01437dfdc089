/*
 * An instant action that opens a dialog. Each time its start events are built, it adds a new
 * dialog open event carrying DialogID, so the ID must be assigned before the action starts.
 */
namespace Pankapu
{
	public class DialogOpenAction : AbstractAction 
	{
		#region Properties
		public override EActionType Type{ get{ return EActionType.DialogOpen; } }
		public override bool IsInstant{ get{ return true; } }

		public string DialogID { get; set; }
        #endregion
		
		//-------------------------------------------------------------------------
		#region Constructors
		public DialogOpenAction () :base()
		{

		}
		#endregion
		
		//-------------------------------------------------------------------------
		protected override void CreateStartEvents ()
		{
			base.CreateStartEvents ();
			
			DialogOpenEvent dialogOpenEvent = new DialogOpenEvent();
			dialogOpenEvent.DialogID = DialogID;
			StartEvents.Add(dialogOpenEvent);
		}
	}
}
