/*
 * Gives each component type T a single shared instance that is created on first use. The first
 * read of Singleton looks for an existing T in the scene. If none is found, it adds T to a new
 * GameObject that survives scene loads.
 */
using UnityEngine;

namespace Pankapu
{
	public class AutoCreationSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{

		private static T s_singleton;
		public static T Singleton
		{
			get
			{
				// After OnDestroy has set the flag, every later read returns null and never
				// recreates the instance.
				if (s_applicationIsQuitting)
				{
					return null;
				}

				lock (_lock)
				{
					if (s_singleton == null)
					{
						s_singleton = (T) FindObjectOfType(typeof(T));
						
						if (s_singleton == null)
						{
							var singletonObject = new GameObject();
							s_singleton = singletonObject.AddComponent<T>();
							singletonObject.name = "(singleton) " + typeof (T);
							
							DontDestroyOnLoad(singletonObject);
						}
					}
					
					return s_singleton;
				}
			}
		}

		/// <summary>
		/// Any destroyed instance of this T sets the flag, because it is static per T.
		/// </summary>
		protected virtual void OnDestroy()
		{
			s_applicationIsQuitting = true;
		}


		private static object _lock = new object();
		private static bool s_applicationIsQuitting = false;

	}
}
