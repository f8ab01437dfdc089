/*
 * Sequencer item that spawns one pooled MovingObstacle each time the sequence enables it. The
 * block starts at this generator's position and moves to that position offset by TargetPosition.
 * It uses the sequence duration as its fall time, or FallDuration when that is zero. The time
 * already elapsed in the sequence goes to Initialize so the fall catches up.
 */
using UnityEngine;

namespace Pankapu
{
	public class MovingObstacleGenerator : SequencerItem
	{
		public MovingObstacle Prefab;
		
		public Vector3 TargetPosition = Vector3.down * 5;
		public float FallDuration = 1.0f;
		
		public MonoBehaviourPool<MovingObstacle> m_pool;
		
		public override bool IsGenerator { get { return true; } }

		protected override void Awake ()
		{
			base.Awake ();
			
			EnabledFromSequence += onEnabledFromSequenceEventHandler;

			m_pool = new MonoBehaviourPool<MovingObstacle>(Prefab, 1, true, m_transform);
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			EnabledFromSequence -= onEnabledFromSequenceEventHandler;
			
			Prefab = null;
			
			if(m_pool != null)
			{
				m_pool.Destroy();
				m_pool = null;
			}
		}
		
		private void onEnabledFromSequenceEventHandler(SequencerItem source, EnabledEventArgs args)
		{
			Spawn(args.TimeElapsed, args.SequenceDuration);
		}
		
		public void Spawn(float timeElapsedSinceSpawn = 0f, float duration = 0f)
		{
			MovingObstacle block = m_pool.GetObject();
			block.gameObject.SetActive(true);
			
			block.Position = this.Position;
			
			block.StartPosition = this.Position;
			block.EndPosition = this.Position + TargetPosition;
			// A sequence duration of 0 falls back to FallDuration, 1 s by default.
			block.Duration = (duration == 0.0f) ? FallDuration : duration;
			
			// Called last because it starts the fall using the positions and duration set above.
			block.Initialize(timeElapsedSinceSpawn);
		}
	}
}
