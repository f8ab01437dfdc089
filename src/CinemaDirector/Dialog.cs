/*
 * Opens a dialog from a cutscene and holds playback until the dialog closes. Trigger subscribes to
 * the dialog-closed event, starts the open action and pauses, and the handler later resumes the
 * cutscene.
 */
using UnityEngine;
using Pankapu;

namespace CinemaDirector
{
	[CutsceneItem("Pankapu", "Dialog", CutsceneItemGenre.GlobalItem)]
	public class Dialog : CinemaGlobalEvent
	{
		public DialogID DialogID;
		
		/// <summary>
		/// One action per event instance; its DialogID is set again on each trigger.
		/// </summary>
		private DialogOpenAction m_action = new DialogOpenAction();
		
		public override void Trigger()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.DialogClosed, EventDispatcher.EPriority.Condition, OnDialogClosedEventHandler);
			
			m_action.DialogID = DialogID.Value;
			m_action.Start();

			Cutscene.Pause();
		}
		
		void OnDialogClosedEventHandler(PankapuEventArgs args)
		{
			// Unsubscribes before resuming, so each trigger resumes playback only once.
			EventDispatcher.Singleton.removeEventHandler(EEventType.DialogClosed, EventDispatcher.EPriority.Condition, OnDialogClosedEventHandler);
			
			this.Cutscene.Play();
		}
	}
}
