/*
 * Drives a separate MovingGround Target each physics step. While any element standing on it
 * interacts with platforms, it sinks at FallSpeed, clamped to MaxFall below its start height. Once
 * vacated, it rises at ResetSpeed back to the start height. Independently, X sways sinusoidally
 * around the start X with amplitude xOffset.
 */
using UnityEngine;

namespace Pankapu
{
	public class FallingPlatform
		: GameElement 
	{
		public float FallSpeed = 2f;
		public float ResetSpeed = 1f;
		public float xOffset = 0.1f;
		public float MaxFall = 10f;
		public MovingGround Target;

		private Vector3 m_initialPosition;
		private bool m_goBackToInitialPosition;
		private float m_offsetProgress;

		protected override void Start()
		{
			base.Start();
			this.m_initialPosition = Target.Position;
			// A random phase between 0 and 2π keeps several platforms from swaying in step.
			this.m_offsetProgress = Random.Range(0f, Mathf.PI * 2 );
		}

		protected override void OnEnable()
		{
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
		}

		#region Inherited member(s)

		public override bool HasPhysicRun
		{
			get{ return true; }
		}

		public override void PhysicRun()
		{
			base.PhysicRun();

			Vector3 currentPosition = this.Target.Position;

			if (this.Target.GroundElements.Count > 0
				&& this.Target.GroundElements.Find(x => x.InteractWithPlatforms) != null)
			{
						currentPosition += Vector3.down * this.FallSpeed * Time.deltaTime;
						float minHeight = this.m_initialPosition.y - this.MaxFall;
						// Example: a start Y of 5 with MaxFall 10 clamps Y at -5.
						currentPosition.y = Mathf.Max(minHeight, currentPosition.y);
						this.m_goBackToInitialPosition = true;       
            }
			else if (this.m_goBackToInitialPosition)
			{
				currentPosition += Vector3.up * ResetSpeed * Time.deltaTime;
				if (currentPosition.y > this.m_initialPosition.y)
				{
					// Snapping to the start height ends the rise, so later frames stop moving Y
					// until someone lands again.
					currentPosition.y = this.m_initialPosition.y;       
					this.m_goBackToInitialPosition = false;
				}
            }

			this.m_offsetProgress += Time.deltaTime;
			// The accumulated time is used as radians, so one full swing takes about 2π seconds
			// whatever xOffset is.
			currentPosition.x = this.m_initialPosition.x + Mathf.Sin(this.m_offsetProgress) * this.xOffset;

			this.Target.Position = currentPosition;
		}

		#endregion
	}
}
