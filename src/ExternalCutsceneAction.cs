/*
 * Plays an external cutscene as a non-instant action. Start and stop each queue a new cutscene
 * event naming Scene, and a pause action of the ExternalCutscene type is held while the action
 * runs. On start, the action subscribes to the Panoply controller's EndReached event and stops
 * itself when that event fires. Stopping unsubscribes the handler and stops the pause.
 */
using System;
using Opertoon.Panoply;

namespace Pankapu
{
	public class ExternalCutsceneAction : AbstractAction
	{
		//--------------------------------------------------
		#region Private & Protected Attributes
		private PauseAction m_pauseAction = new PauseAction();
		#endregion

		//--------------------------------------------------
		#region Properties
		public override EActionType Type{ get { return EActionType.ExternalCutscene; } }
		public override bool IsInstant{ get { return false; } }
		
		public string Scene { get; set; }
		#endregion
		
		//------------------------------------------------------------
		#region Constructors
		public ExternalCutsceneAction (string scene)
		{
			Scene = scene;
			// One pause action is created with each instance and is started and stopped again on
			// every run of this action.
			m_pauseAction.PauseType = EPauseType.ExternalCutscene;
		}
		#endregion
		
		//------------------------------------------------------------
		protected override void CreateStartEvents ()
		{
			base.CreateStartEvents ();

			ExternalCutsceneStartEvent externalCutsceneEvent = new ExternalCutsceneStartEvent();
			externalCutsceneEvent.Scene = Scene;
			StartEvents.Add(externalCutsceneEvent);
		}
		
		protected override void CreateStopEvents ()
		{
			base.CreateStopEvents ();
			
			ExternalCutsceneEndEvent externalCutsceneEvent = new ExternalCutsceneEndEvent();
			externalCutsceneEvent.Scene = Scene;
			StopEvents.Add(externalCutsceneEvent);
		}
		
		protected override void StartImpl ()
		{
			base.StartImpl ();
			
			// Without this subscription the action would have nothing in this class that stops it,
			// since it is not instant.
			PanoplyController.EndReached += OnCutsceneEndReachedEventHandler;
			
			m_pauseAction.Start ();
		}
		
		protected override void StopImpl ()
		{
			base.StopImpl ();
			
			PanoplyController.EndReached -= OnCutsceneEndReachedEventHandler;
			
			m_pauseAction.Stop ();
		}

		private void OnCutsceneEndReachedEventHandler (object sender, EventArgs e)
		{
			Stop ();
		}
	}
}
