/*
 * Keeps strong references to Unity objects in a set until they are cleared. The static Add and
 * Clear go through a CacheManager found in the scene. They do nothing when none exists.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Pankapu {
    public class CacheManager : MonoBehaviour
    {
        protected static CacheManager s_singleton;

        /// <summary>
        /// A HashSet ignores an object that is added twice.
        /// </summary>
        private HashSet<Object> m_items = new HashSet<Object>();

		public static CacheManager Singleton
		{
			get
			{
				if (s_singleton == null)
				{
                    // This search runs again on every access while none is found; it never creates
                    // a CacheManager.
                    s_singleton = Object.FindObjectOfType<CacheManager>();
				}

				return s_singleton;
			}
		}

        void OnDestroy()
        {
            ClearCache();
            // Only the registered instance clears the static field, so destroying a second
            // CacheManager leaves the first one in place.
            if (s_singleton == this)
            {
                s_singleton = null;
            }
        }

        public void AddItem(Object item) {
            m_items.Add(item);
        }

        public void ClearCache() {
            m_items.Clear();
        }

        public static void Add(Object item)
        {
            CacheManager singleton = CacheManager.Singleton;

            // Unity's bool conversion is false for a null or destroyed CacheManager.
            if (singleton)
            {
                singleton.AddItem(item);
            }
        }

        public static void Clear()
        {
            CacheManager singleton = CacheManager.Singleton;

            if (singleton)
            {
                singleton.ClearCache();
            }
        }
    }
}
