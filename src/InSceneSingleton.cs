/*
 * Keeps one instance of T: the property finds a scene object on first use, and extra instances
 * destroy themselves in Awake. OnDestroy clears the cached reference, so the next lookup searches
 * the scene again.
 */
using UnityEngine;

namespace Pankapu
{
    public abstract class InSceneSingleton<T> : MonoBehaviour
        where T : MonoBehaviour
    {
        protected static T s_singleton;
        public static T Singleton
        {
            get
            {
                if (s_singleton == null)
                    s_singleton = FindObjectOfType<T>();
                return s_singleton;
            }
        }

        protected virtual void Awake()
        {
            if (this != Singleton)
            {
                Destroy(gameObject);
            }
            else
            {
                // DontDestroyOnLoad applies only to root objects, so a parented instance lives
                // only as long as its scene.
                if (transform.parent == null)
                {
                    DontDestroyOnLoad(gameObject);
                }
                AwakeImpl();
            }
        }

        protected virtual void OnDestroy()
        {
            if (this == s_singleton)
            {
                s_singleton = null;
            }
        }

        public abstract void AwakeImpl();
    }
}
