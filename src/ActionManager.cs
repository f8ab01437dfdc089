/*
 * Holds the running non-instant actions in a lazily created singleton. AbstractAction adds and
 * removes itself in StartImpl and StopImpl. Run calls each listed action's Run unless that
 * action's pause mask overlaps the pause types GameManager has enabled.
 */
using System.Collections.Generic;

namespace Pankapu
{
	public class ActionManager
	{
		#region PUBLIC VARS
		#endregion
		#region PROTECTED VARS
		private static ActionManager s_singleton;
		#endregion
		#region PUBLIC METHODS
		#region PROTECTED METHODS
		private ActionManager()
		{
			ThrowedActions = new List<IAbstractAction>();
		}
		#endregion
		#endregion
		#region INTERFACE METHODS
		public static ActionManager Singleton
		{
			get
			{
				if(s_singleton == null)
					s_singleton = new ActionManager();

				return s_singleton;
			}
		}
		public List<IAbstractAction> ThrowedActions
		{
			get;
			protected set;
		}
		public void AddAction(IAbstractAction action)
		{
			ThrowedActions.Add(action);
		}
		public void RemoveAction(IAbstractAction action)
		{
			ThrowedActions.Remove(action);
		}
		public void Run()
		{
			for(int cptAction = 0; cptAction < ThrowedActions.Count; cptAction++)
			{
				IAbstractAction action = ThrowedActions[cptAction];
				// Example: an action whose mask is only CutScene is skipped while a cut-scene
				// pause is enabled and runs while only other pause types are on.
				if((action.AffectedByPause & InSceneSingleton<GameManager>.Singleton.PauseEnabled) != 0)
					continue;

				action.Run();
			}
		}

		public void ClearActions()
		{
			ThrowedActions.Clear();
		}		
		#endregion
		#region PROTECTED VIRTUAL METHODS
		#endregion
		#region PRIVATE METHODS
		#endregion
	}
}
