/*
 * A PlayMaker action that builds a DialogOpenAction for DialogID. With Wait false, the instant
 * action finishes the state automatically. With Wait true, the state stays active until a
 * DialogClosed event arrives; the handler for it is added on enter and removed on exit.
 */
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class OpenDialog : AbstractPlaymakerAction
	{
		//---------------------------------------------------------------------
		#region PlaymakerVariables
		public string DialogID;
        public bool Wait;

        public int Chapter = -1;
        public int Level = -1;
		#endregion

        //---------------------------------------------------------------------
        #region Properties
        public override bool AutoFinishInstantAction { get { return !Wait; } }
        #endregion

        //---------------------------------------------------------------------
		public override void OnEnter ()
		{
			base.OnEnter ();

			// OnExit tests Wait again before removing the handler, so Wait must keep the same
			// value for as long as the state is active.
			if (Wait)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.DialogClosed, EventDispatcher.EPriority.Condition, OnDialogClosedEventHandler);
            }
        }

        public override void OnExit ()
		{
			base.OnExit ();

            if (Wait)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.DialogClosed, EventDispatcher.EPriority.Condition, OnDialogClosedEventHandler);
            }
        }
		
		//---------------------------------------------------------------------
		public override IAbstractAction CreateAction ()
		{
            DialogOpenAction openDialogAction = new DialogOpenAction();
			openDialogAction.DialogID = DialogID;

            return openDialogAction;
		}

        //---------------------------------------------------------------------
        private void OnDialogClosedEventHandler(PankapuEventArgs args)
		{
			// Any dialog close ends the state, not only the close of the dialog opened here.
			Finish ();
		}
	}
}
