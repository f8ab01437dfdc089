/*
 * Moves a MovingGround platform in PhysicPreRun in one of two ways: an idle vertical sine float
 * around its start position, with random amplitude and speed for each instance, or a damped spring
 * dip after something lands on it from the air. The GroundChange listener is held between OnEnable
 * and OnDisable. LaunchSpring arms the spring, and PhysicPreRun runs it until it settles. While it
 * is not visible and not springing, the platform stays where it is.
 */
using UnityEngine;


namespace Pankapu
{
	public class SpringPlatform : MovingGround
	{
		public Renderer Renderer;
		public float FloatingMinOffset = 0.05f;
		public float FloatingMaxOffset = 0.1f;
		public float FloatingMinPhaseSpeed = 1;
		public float FloatingMaxPhaseSpeed = 2;
		public float SpringMaxOffset = 1.5f;
		public float SpringSpeed = 10;
		public float SpringDamping = 5;
		public float SpringStopTimer = 1;

		protected Vector2 m_startPosition;
		protected float m_floatingOffset;
		protected float m_floatingPhaseSpeed;
		protected float m_floatingCurrentPhase;
		protected bool m_springEnabled;
		protected float m_springTimer;
		protected float m_springProgress;
		protected bool m_needSpringStartPosition;
		protected Vector2 m_springStartPosition;

		#region Unity API

		protected override void Start()
		{
			base.Start();

			m_startPosition = this.LocalPosition;

			// Each instance picks its own float amplitude and phase speed within the configured
			// ranges.
			m_floatingOffset = Mathf.Lerp( this.FloatingMinOffset, this.FloatingMaxOffset, Random.Range( 0, 1f ) );
			m_floatingPhaseSpeed = Mathf.Lerp( this.FloatingMinPhaseSpeed, this.FloatingMaxPhaseSpeed, Random.Range( 0, 1f ) );
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler( EEventType.GroundChange, EventDispatcher.EPriority.Condition, this.OnGroundChangeEventHandler );
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler( EEventType.GroundChange, EventDispatcher.EPriority.Condition, this.OnGroundChangeEventHandler );
		}

		#endregion Unity API


		#region IGameElement

		public override bool HasPhysicPreRun { get { return true; } }
		public override void PhysicPreRun()
		{
			base.PhysicPreRun();

			Vector3 position = Vector3.zero;
			if( m_springEnabled )
			{
				if( m_needSpringStartPosition )
				{
					m_springStartPosition = this.LocalPosition;
					m_needSpringStartPosition = false;
				}

				
				Vector2 newPosition = m_springStartPosition;
				m_springTimer += Time.deltaTime;
				m_springProgress += Time.deltaTime * this.SpringSpeed;

				// Damped dip: offset = SpringMaxOffset * sin(p) / (1 + p * SpringDamping), with p
				// growing at SpringSpeed per second. Example: p = π/2 with damping 5 gives 1.5 /
				// 8.85, about 0.17 below the rest point.
				newPosition.y -= SpringMaxOffset * ( Mathf.Sin( m_springProgress ) / ( 1 + m_springProgress * SpringDamping ) );
				position = newPosition;

				// Stops only after SpringStopTimer has passed and the offset is under 0.02, then
				// snaps to the rest point.
				if( m_springTimer >= SpringStopTimer && Mathf.Abs( position.y - m_springStartPosition.y ) < 0.02f )
				{
					m_springEnabled = false;
					position = m_springStartPosition;
				}
				
			}
			else if( Renderer == null || Renderer.isVisible )
			{
				// Float phase advances only while visible and not springing.
				position = m_startPosition + new Vector2( 0, Mathf.Sin( m_floatingCurrentPhase ) * m_floatingOffset );
				m_floatingCurrentPhase += m_floatingPhaseSpeed * Time.deltaTime;
			}
			else
			{
				position = m_transform.localPosition;
			}

			this.LocalPosition = position;
		}

		#endregion IGameElement


		#region Events Handler

		private void OnGroundChangeEventHandler( PankapuEventArgs args )
		{
			GroundChangeEvent groundEvent = args.Event as GroundChangeEvent;
			// Only landings from the air trigger the spring, not moves over from another ground.
			if( groundEvent.NewGround == this.gameObject && !groundEvent.FromAnotherGround )
			{
				LaunchSpring();
			}
		}

		#endregion Events Handler


		#region Private Methods

		protected void LaunchSpring()
        {
            // Ignored while a spring is running or while the renderer is not visible.
            if (m_springEnabled) return;
            if (Renderer != null && !Renderer.isVisible) return;

			m_springEnabled = true;
			m_needSpringStartPosition = true;
			m_springTimer = 0;
			m_springProgress = 0;

			m_springStartPosition = this.LocalPosition;
		}

		#endregion Private Methods
	}
}
