/*
 * An instant action whose only effect is to add a new dialog close event, carrying no data, to the
 * start events each time they are built.
 */
namespace Pankapu
{
	public class DialogCloseAction : AbstractAction
	{
		#region Properties
		public override EActionType Type{ get{ return EActionType.DialogClose; } }
		public override bool IsInstant{ get{ return true; } }
		#endregion
		
		//-------------------------------------------------------------------------
		#region Constructors
		public DialogCloseAction () : base()
		{

		}
		#endregion
		
		//-------------------------------------------------------------------------
		protected override void CreateStartEvents ()
		{
			base.CreateStartEvents ();

			DialogCloseEvent dialogCloseEvent = new DialogCloseEvent();
			StartEvents.Add(dialogCloseEvent);
		}
	}
}
