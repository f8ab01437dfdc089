using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Settings asset of which the game has one, loaded on first use from the resources under its
	/// type's name.
	/// </summary>
	public abstract class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject
	{
		private static T s_singleton;

		public static T Singleton
		{
			get
			{
				if (s_singleton == null)
				{
					s_singleton = Resources.Load<T>(typeof(T).Name);
				}
				return s_singleton;
			}
		}
	}
}
