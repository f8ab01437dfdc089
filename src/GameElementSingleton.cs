/*
 * Gives a GameElement subclass one instance that persists: the first lookup finds a scene object
 * of type T and keeps it across scene loads. Any other instance destroys itself in Awake, and only
 * the kept one runs the base Awake and then AwakeImpl.
 */
using UnityEngine;

namespace Pankapu
{
    public abstract class GameElementSingleton<T> : GameElement
        where T : MonoBehaviour
    {
        protected static T s_singleton;
        static object s_lock = new object();
        public static T Singleton
        {
            get
            {
                lock (s_lock)
                {
                    if (s_singleton == null)
                    {
                        s_singleton = FindObjectOfType<T>();
                        DontDestroyOnLoad(s_singleton.gameObject);
                    }
                    return s_singleton;
                }
            }
        }

        protected override void Awake()
        {
            if (this != GameElementSingleton<T>.Singleton)
            {
                Destroy(gameObject);
            }
            else
            {
                base.Awake();
                AwakeImpl();
            }
        }

        public abstract void AwakeImpl();
    }
}
