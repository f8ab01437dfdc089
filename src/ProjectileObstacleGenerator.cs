/*
 * Sequencer item that launches a pooled projectile on an arc each time the sequence enables it,
 * once BeforeEnabledDuration has passed. Each enable queues a timer holding the sequence's elapsed
 * time, its duration and the current frame. Timers are checked at once and then on every Run. A
 * due timer sets the projectile's start, arc, landing point and duration, calls
 * initializeProjectile, and initializes it with the overshoot so it catches up. Timer records are
 * recycled through a queue, and subclasses hook the enable and the projectile setup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	public class ProjectileObstacleGenerator : SequencerItem
	{
		/// <summary>
		/// One pending launch waiting for BeforeEnabledDuration to pass.
		/// </summary>
		public class TimerInfoProjectile
		{
			public float Timer;
			public float Duration;
			/// <summary>
			/// Frame of creation; no deltaTime is added during that frame because TimeElapsed
			/// already covers it.
			/// </summary>
			public int Frame;
			
			public void Clear()
			{
				Timer = 0f;
				Duration = 0f;
				Frame = 0;
			}
		}
		
		public ProjectileObstacle Prefab;
		
		public Vector3 TargetPosition = Vector3.up * 3;
		
		private MonoBehaviourPool<ProjectileObstacle> m_pool;

		private List<TimerInfoProjectile> m_timers = new List<TimerInfoProjectile>();
		private Queue<TimerInfoProjectile> m_timersPool = new Queue<TimerInfoProjectile>();
		
		public override bool IsGenerator { get { return true; } }

		private TimerInfoProjectile getTimer()
		{
			TimerInfoProjectile timerInfo;
			if(m_timersPool.Count == 0)
			{
				timerInfo = new TimerInfoProjectile();
			}
			else
			{
				timerInfo = m_timersPool.Dequeue();
			}
			
			return timerInfo;
		}
		private void freeTimer(TimerInfoProjectile timer)
		{
			timer.Clear();
			m_timersPool.Enqueue(timer);
		}
		
		protected override void Awake ()
		{
			base.Awake ();
			
			EnabledFromSequence += onEnabledFromSequenceEventHandler;

			m_pool = new MonoBehaviourPool<ProjectileObstacle>(Prefab, 1, true, m_transform);
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			Prefab = null;
			
			if(m_pool != null)
			{
				m_pool.Destroy();
				m_pool = null;
			}

			m_timers = null;
			m_timersPool = null;
		}
		
		private void onEnabledFromSequenceEventHandler(SequencerItem source, EnabledEventArgs args)
		{			
			// Read before Add so it equals the new timer's position, which checkTimer needs for
			// RemoveAt.
			int index = m_timers.Count;
			
			TimerInfoProjectile timer = getTimer();
			timer.Timer = args.TimeElapsed;
			timer.Duration = args.SequenceDuration;
			timer.Frame = Time.frameCount;
			m_timers.Add(timer);

			// Checked immediately so a launch already due fires this frame.
			checkTimer(timer, index);
			
			enabledFromSequenceImpl(source, args);
		}

		protected virtual void enabledFromSequenceImpl(SequencerItem source, EnabledEventArgs args)
		{
		}
		
		public override void Run()
		{
			base.Run();
			
			checkTimers();
		}
		
		private void checkTimers()
		{
			// The pool is cleared in OnDestroy, after which nothing is launched.
			if(m_pool == null)
			{
				return;
			}

			int count = m_timers.Count;
			// Walks backwards so RemoveAt inside checkTimer does not shift entries not yet
			// visited.
			for(int i=count-1; i>=0; --i)
			{
				TimerInfoProjectile timer = m_timers[i];
				
				checkTimer(timer, i);
			}
		}
		private void checkTimer(TimerInfoProjectile tip, int index)
		{
			if(tip.Frame != Time.frameCount)
			{
				tip.Timer += Time.deltaTime;
			}
			
			if(tip.Timer > BeforeEnabledDuration)
			{
				// The overshoot: with BeforeEnabledDuration 0.5 and Timer 0.7, the projectile
				// starts 0.2 s into its arc.
				float elapsed = tip.Timer - BeforeEnabledDuration;
				
				ProjectileObstacle projectile = m_pool.GetObject();
				
				Vector3 cachedTransformPosition = CachedTransform.position;
				projectile.StartPosition = cachedTransformPosition;
				
				// TargetPosition is treated as the arc's apex relative to the launch point.
				ComputeVelocityAndGravity(tip.Duration, TargetPosition, out projectile.StartVelocity, out projectile.Gravity);
				
				projectile.Velocity = projectile.StartVelocity;
				// A symmetric arc lands twice the apex's x away at launch height: TargetPosition
				// (2, 3) lands 4 units right.
				projectile.EndPosition.x = cachedTransformPosition.x + (TargetPosition.x * 2f);
				projectile.EndPosition.y = cachedTransformPosition.y;
				projectile.Duration = tip.Duration;
				
				// The subclass hook runs before Initialize and activation, so its settings are in
				// place when the projectile appears.
				initializeProjectile(projectile);
				projectile.Initialize(elapsed);
				projectile.gameObject.SetActive(true);
				
				m_timers.RemoveAt(index);
				freeTimer(tip);
			}
		}
		
		/// <summary>
		/// Launch velocity and gravity of the arc that peaks at apex (relative to the launch) halfway
		/// through duration and lands back at the launch height; e.g. apex (2, 3) over 1 s gives
		/// velocity (4, 12) and gravity -24.
		/// </summary>
		public static void ComputeVelocityAndGravity(float duration, Vector3 apex, out Vector3 velocity, out float gravity)
		{
			// duration must be nonzero; at zero these divisions produce infinities or NaN.
			float halfDuration = duration * 0.5f;
			velocity = new Vector3(apex.x / halfDuration, 2f * apex.y / halfDuration, 0f);
			// Vertical speed reaches zero exactly at halfDuration; the example's values peak at
			// 12·0.5 − 12·0.25 = 3.
			gravity = -velocity.y / halfDuration;
		}
		
		protected virtual void initializeProjectile(ProjectileObstacle projectile)
		{
		}
	}
}
