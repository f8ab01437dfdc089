/*
 * Base for projectiles that follow a gravity arc from StartPosition with StartVelocity, recomputed
 * each frame from the total running time rather than by integrating. Initialize places the
 * projectile and records the frame. Run advances it from the next frame on, derives Velocity from
 * the frame's displacement, and calls end once the projectile is at or below EndPosition.y.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public abstract class ProjectileObstacle : GameElement
	{
		public SpriteRenderer	Renderer;
		public Collider2D		Collider;

		[NonSerialized]
		public Vector3	StartPosition;
		[NonSerialized]
		public Vector3	EndPosition;
		[NonSerialized]
		public float	Duration;
		[NonSerialized]
		public Vector3	Velocity;
		[NonSerialized]
		public Vector3	StartVelocity;
		[NonSerialized]
		public float	Gravity;

		private bool	m_running;
		protected float	m_runningTime;
		private int m_initializeFrame;
		
		public virtual void Initialize(float timeEplased)
		{
			// Places the projectile where the arc would be after timeEplased. m_runningTime
			// starts from timeEplased.
			Position = new Vector3(
				StartPosition.x + StartVelocity.x * timeEplased,
				StartPosition.y + StartVelocity.y * timeEplased + Gravity * timeEplased * timeEplased * 0.5f,
				0f
				);
			
			m_running = true;
			m_runningTime = timeEplased;

			m_initializeFrame = Time.frameCount;
		}
		public override void Run()
		{
			base.Run ();
			
			if(m_running == true)
			{
				// Skips the frame of Initialize, whose elapsed time already includes it, so that
				// frame is not counted twice.
				if(Time.frameCount > m_initializeFrame)
				{
					Vector3 oldPosition = CachedTransform.position;
					
					m_runningTime += Time.deltaTime;
					
					Vector3 newPosition = new Vector3(
						StartPosition.x + StartVelocity.x * m_runningTime,
						StartPosition.y + StartVelocity.y * m_runningTime + Gravity * m_runningTime * m_runningTime * 0.5f,
						0f
						);
					Position = newPosition;
					
					// A zero delta, as when paused, would divide by zero, so Velocity keeps its
					// last value.
					if(Time.deltaTime != 0f)
					{
						Velocity = (newPosition - oldPosition) / Time.deltaTime;
					}
					
					// Only the height is tested, so the projectile ends wherever it crosses the
					// landing line.
					if(newPosition.y <= EndPosition.y)
					{
						m_running = false;
						
						end();
					}
				}
			}
		}
		
		protected abstract void end();
	}
}
