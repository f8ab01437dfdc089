// Stand-in for the engine (UnityEngine): a data asset.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			Created(so);
			return so;
		}

		internal static void Created(ScriptableObject so)
		{
			Simulation.s_scriptables.Add(so);
			Messages.Call(so, "Awake");
			Messages.Call(so, "OnEnable");
		}
	}
}
