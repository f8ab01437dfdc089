/*
 * Generic per-type manager that owns a pool built from one actor prefab and hands out configured
 * instances. Awake creates the pool, initializes the Spine skeletons of its first item's
 * activator, caches the transform and registers the prefab with CacheManager. Spawn takes a pooled
 * object, writes the spawn settings onto its activator and then activates it. The static Singleton
 * is found lazily by a scene search and cleared when that instance is destroyed.
 */
using Pankapu;

namespace Pankapu
{
	#region ActorManager

	public abstract class ActorManager<T> : UnityEngine.MonoBehaviour, IActorManager where T : UnityEngine.MonoBehaviour
	{
		#region Fields
		public Actor Actor;
		protected static T s_singleton;
		#endregion

		#region Properties
		public static T Singleton
		{
			get
			{
				// A scene search runs only while the cache is null, so the first access after the
				// held instance is destroyed searches again.
				if ( s_singleton == null )
				{
					s_singleton = UnityEngine.Object.FindObjectOfType<T>();
				}
				return s_singleton;
			}
		}

		public UnityEngine.Vector3 Position
		{
			get
			{
				return m_transform.position;
			}
		}

		#endregion

		#region Methods
		public void Awake ()
		{
			m_pool = new MonoBehaviourPool<Actor>( Actor, 1, true );
			var act = m_pool.Items[0].Activator;
            if ( act )
            {
                for ( var i = 0; i < act.Animators.Count; ++i )
                {
                    act.Animators[ i ].Skeleton.Initialize( false );
                }
            }

			m_transform = GetComponent<UnityEngine.Transform>();
			CacheManager.Singleton.AddItem( Actor );
		}

		private void OnDestroy()
		{
			// The cache is cleared only if this instance is the one held, so destroying a
			// duplicate keeps the live singleton.
			if ( s_singleton == this )
			{
				s_singleton = null;
			}
			Actor      = null;
			m_transform = null;
			if ( m_pool != null )
			{
				m_pool.Destroy();
				m_pool = null;
			}
		}

		public Actor Spawn(UnityEngine.Vector3 position, bool LookingToTheRight, bool instantSpawn, string spawnID, bool warpToGround = true, bool autoActivation = true)
		{
			var actor = m_pool.GetObject();
			actor.Activator.AutoActivation = autoActivation;
            actor.Activator.SetSpawnPosition( actor, position );
			actor.Activator.SpawnID      = spawnID;
			actor.Activator.InstantSpawn = instantSpawn;
			actor.Activator.WarpToGround = warpToGround;
			actor.LookingToTheRight      = LookingToTheRight;
			// Activation comes after every activator setting is written, so code that runs on
			// enable sees the final spawn configuration.
			actor.gameObject.SetActive( true );

			return actor;
		}
		#endregion

		#region Vars
		private MonoBehaviourPool<Actor> m_pool;
		private UnityEngine.Transform    m_transform;
        #endregion
    }

	#endregion
}
