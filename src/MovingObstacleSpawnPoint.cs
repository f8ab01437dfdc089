/*
 * Spawns pooled MovingObstacles on a repeating schedule: SpawnTimers lists spawn times within a
 * cycle of RepeatTimer seconds, and the first cycle begins after InitialDelay. Run advances a
 * single timer, spawns once for each scheduled time it has passed, and subtracts one cycle when
 * the list wraps. A long frame can therefore produce several spawns at once.
 */
using Pankapu;
using UnityEngine;

namespace Pankapu
{
	[AddComponentMenu("")]
	public class MovingObstacleSpawnPoint : GameElement
	{
		public float InitialDelay;
		public float RepeatTimer = 1f;
		public bool SpawnTimerEnabled = true;
		public float[] SpawnTimers = new float[1];
		
		public MovingObstacle Prefab;
		public Vector2 EndPosition = Vector2.down * 5;
		public float MoveDuration = 1;
		public int BaseItemCount = 1;
		
		private int NextSpawnIndex
		{
			get { return m_nextSpawnIndex; }
			set 
			{ 
				// Wraps to index 0 past the end and caches that entry's spawn time; += 1 below
				// goes through this setter.
				m_nextSpawnIndex = (value >= SpawnTimers.Length) ? 0 : value;
				m_nextSpawn = SpawnTimers[m_nextSpawnIndex];
			}
		}
		
		private float m_spawnTimerProgress;
		private float m_nextSpawn;
		private int m_nextSpawnIndex;
		
		public MonoBehaviourPool<MovingObstacle> m_objectPool;

		protected override void Awake()
		{
			base.Awake();
			
			m_objectPool = new MonoBehaviourPool<MovingObstacle>(Prefab, BaseItemCount, true, null);
			
			if(SpawnTimerEnabled == true)
			{
				// Starting negative delays the first cycle: InitialDelay 2 and SpawnTimers {0.5}
				// give a first spawn at 2.5 s.
				m_spawnTimerProgress = -InitialDelay;
			}
			NextSpawnIndex = 0;
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy();
			
			Prefab = null;
			
			if(m_objectPool != null)
			{
				m_objectPool.Destroy();
				m_objectPool = null;
			}
		}
		public override void Run ()
		{
			base.Run ();
			
			if(SpawnTimerEnabled == true)
			{
				m_spawnTimerProgress += Time.deltaTime;
				
				do
				{
					while (m_spawnTimerProgress > m_nextSpawn)
					{
						Spawn(
							m_nextSpawn - m_spawnTimerProgress
							);
						
						NextSpawnIndex += 1;
						// Wrapped to the start: one cycle is removed, and the outer loop repeats
						// while at least another whole cycle is still pending. With RepeatTimer 1,
						// timers {0, 0.5} and progress 1.2, both spawn, progress becomes 0.2 and
						// the loop ends.
						if(NextSpawnIndex == 0)
						{
							m_spawnTimerProgress -= RepeatTimer;
							break;
						}
					}
				}
				while(m_spawnTimerProgress > RepeatTimer);
			}
		}
		
		public void Spawn(float timeElapsedSinceSpawn = 0f)
		{
			MovingObstacle block = m_objectPool.GetObject();
			block.gameObject.SetActive(true);
			
			block.Position = this.Position;
			
			block.StartPosition = this.Position;
			block.EndPosition = this.Position + (Vector3)EndPosition;
			block.Duration = MoveDuration;
			
			block.Initialize(timeElapsedSinceSpawn);
		}
	}
}
