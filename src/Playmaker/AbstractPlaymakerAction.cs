using System;

namespace Pankapu.Playmaker
{
	/// <summary>
	/// Default implementation of Playmaker action using the internal action system.
	/// </summary>
	public abstract class AbstractPlaymakerAction : HutongGames.PlayMaker.FsmStateAction
	{
		private IAbstractAction m_actionThrowed;

		/// <summary>
		/// Overridden to implement how to create the action.
		/// </summary>
		/// <returns>The action.</returns>
		public abstract IAbstractAction CreateAction();

		public virtual bool AutoFinishInstantAction
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Event executed when entered the playmaker state
		/// </summary>
		public override void OnEnter()
		{
			IAbstractAction action = CreateAction();

			// Instant actions have no stop event, so the state finishes right after Start unless
			// AutoFinishInstantAction is overridden.
			if (action.IsInstant)
			{
				action.Start();

				if (AutoFinishInstantAction)
				{
					// Done
					Finish();
				}
			}
			else
			{
                // The action is kept so the handler can unsubscribe. The subscription comes before
                // Start so that a stop raised during Start is still seen.
                m_actionThrowed = action;
				action.OnStopped += OnActionStoppedEventHandler;
				action.Start();
			}
		}

        void OnActionStoppedEventHandler (object sender, EventArgs e)
        {
            m_actionThrowed.OnStopped -= OnActionStoppedEventHandler;
            m_actionThrowed = null;

			Finish();
        }

		public override void OnExit()
		{
			if (m_actionThrowed != null)
			{
				m_actionThrowed.OnStopped -= OnActionStoppedEventHandler;
				m_actionThrowed = null;
			}
		}
    }
}
