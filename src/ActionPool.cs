/*
 * Pooled actions reset their fields through InitializeVars, which runs at construction and again
 * on every reuse. ActionPool<T> keeps one static list for each closed T. It hands out the first
 * instance that is not running, and builds and stores a new one when every pooled instance is
 * running.
 */
using System.Collections.Generic;
using System;
using System.Reflection;

namespace Pankapu
{
	public abstract class PooledAbstractAction : AbstractAction
	{
		#region PUBLIC METHODS
		public PooledAbstractAction()
			: base()
		{
			InitializeVars();
		}
		#endregion
		#region PROTECTED VIRTUAL METHODS
		public abstract void InitializeVars();
		#endregion
	}

	public abstract class ActionPool<T> where T : PooledAbstractAction
	{
		#region PROTECTED VARS
		private static List<T> m_pool = new List<T>();
		#endregion
		#region PROTECTED METHODS
		protected ActionPool() { }
		#endregion
		#region INTERFACE METHODS
		public static T GetAction()
		{
			T action = null;
			for (int cptAction = 0; cptAction < m_pool.Count; cptAction++)
			{
				T pooledAction = m_pool[cptAction];
				if (!pooledAction.IsRunning)
				{
					action = pooledAction;
					action.InitializeVars();
					break;
				}
			}

			if (action == null)
			{
				Type actionType = typeof(T);
				// This needs a public parameterless constructor on T; without one, GetConstructor
				// returns null and the Invoke call throws.
				ConstructorInfo constructor = actionType.GetConstructor(new Type[0]);
				action = constructor.Invoke(new object[0]) as T;
				m_pool.Add(action);
			}

			return action;
		}
		#endregion
	}
}
