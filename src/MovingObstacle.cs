/*
 * Base for obstacles that move from StartPosition to EndPosition over Duration along an easing
 * curve, with the required LethalZone enabled only while moving. Callers set the positions and
 * Duration, then call Initialize. Run advances the timer and calls progress. Once eased progress
 * reaches 1, it calls End, which subclasses extend. disable moves the object 10000 units up and
 * left and deactivates it one second later.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
	[RequireComponent (typeof (LethalZone))]
	public abstract class MovingObstacle : GameElement
	{
		public LethalZone LethalZone;
		
		public float Duration { get; set; }
		public Vector3 StartPosition { get; set; }
		public Vector2 EndPosition { get; set; }
		public bool IsFalling { get; protected set; }
		
		public Pankapu.Helper.Math.EEasingType Easing = Pankapu.Helper.Math.EEasingType.CubicIn;
		private float m_fallTimer;
		private bool m_disabled;
		
		public override void Run()
		{
			base.Run();
	
			if(IsFalling == true)
			{				
				m_fallTimer += Time.deltaTime;
				
				// Eased progress from 0 to 1 over Duration, measured from the fall timer.
				float p = Pankapu.Helper.Math.Ease(Easing, m_fallTimer, 0f, 1f, Duration, true);
				
				progress(p);
				
				if(p >= 1f)
				{
					// Cleared before End so End runs only once per fall.
					IsFalling = false;
					
					End();
				}
			}
		}
		
		public virtual void Initialize(float alreadyElapsedTime)
		{
			// Starting from the already elapsed time lets a late spawn begin partway along its
			// path.
			m_fallTimer = alreadyElapsedTime;
			IsFalling = true;
			
			LethalZone.enabled = true;
			
			m_disabled = false;
		}
		
		protected virtual void progress(float p)
		{
			Vector3 position = Vector3.Lerp(StartPosition, EndPosition, p);
			
			Position = position;
		}
		
		protected virtual void End()
		{
			LethalZone.enabled = false;
		}
	
		protected void disable()
		{
			// Repeated calls do nothing until Initialize clears the flag.
			if(m_disabled == false)
			{
				m_disabled = true;
				
				Position += Vector3.up * 10000 + Vector3.left * 10000;
				
				// Invoked by name, so the string must match the method name below.
				Invoke("disableGameObject", 1.0f);
			}
		}
		
		private void disableGameObject()
		{
			gameObject.SetActive(false);
		}
	}
}
