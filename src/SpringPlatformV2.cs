/*
 * Drives a separate MovingGround, Platform, with an idle vertical sine float around its start
 * position and a damped spring dip when something lands on it from the air. Amplitude and phase
 * speed are picked at random per instance in Start. The GroundChange listener lives between
 * OnEnable and OnDisable. LaunchSpring arms the spring and PhysicPreRun computes and writes the
 * platform's position every physics pre-run.
 */
using UnityEngine;


namespace Pankapu
{
	public class SpringPlatformV2 : GameElement
	{
		/// <summary>
		/// The platform being moved; its gameObject identifies landings in the ground-change
		/// handler.
		/// </summary>
		public MovingGround Platform;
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

			m_startPosition = this.Platform.LocalPosition;

			// Each instance picks its own amplitude and phase speed within the configured ranges.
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
					m_springStartPosition = this.Platform.LocalPosition;
					m_needSpringStartPosition = false;
				}


				Vector2 newPosition = m_springStartPosition;
				m_springTimer += Time.deltaTime;
				m_springProgress += Time.deltaTime * this.SpringSpeed;

				// Damped dip: offset = SpringMaxOffset * sin(p) / (1 + p * SpringDamping), p =
				// elapsed * SpringSpeed. Example: p = π, the first return to zero, comes after
				// about 0.31 s at speed 10.
				newPosition.y -= SpringMaxOffset * ( Mathf.Sin( m_springProgress ) / ( 1 + m_springProgress * SpringDamping ) );
				position = newPosition;

				// Ends only when SpringStopTimer has passed and the platform is within 0.02 of
				// rest, then snaps to rest.
				if( m_springTimer >= SpringStopTimer && Mathf.Abs( position.y - m_springStartPosition.y ) < 0.02f )
				{
					m_springEnabled = false;
					position = m_springStartPosition;
				}

			}
			else if( this.Renderer == null || Renderer.isVisible )
			{
				// The float is measured from Platform's position at Start; the phase advances only
				// while visible and not springing.
				position = m_startPosition + new Vector2( 0, Mathf.Sin( m_floatingCurrentPhase ) * m_floatingOffset );
				m_floatingCurrentPhase += m_floatingPhaseSpeed * Time.deltaTime;
			}
			else
			{
				// The platform keeps its current position while it is not visible.
				position = this.Platform.LocalPosition;
			}

			this.Platform.LocalPosition = position;
		}

		#endregion IGameElement


		#region Events Handler

		private void OnGroundChangeEventHandler( PankapuEventArgs args )
		{
			GroundChangeEvent groundEvent = args.Event as GroundChangeEvent;
			// The spring starts only for landings from the air on Platform, not moves over from
			// another ground.
			if( groundEvent.NewGround == this.Platform.gameObject && !groundEvent.FromAnotherGround )
			{
				LaunchSpring();
			}
		}

		#endregion Events Handler


		#region Private Methods

		protected void LaunchSpring()
        {
            // A second landing during a spring does not restart it; unlike SpringPlatform,
            // visibility is not checked here.
            if (m_springEnabled) return;

			m_springEnabled = true;
			m_needSpringStartPosition = true;
			m_springTimer = 0;
			m_springProgress = 0;

			m_springStartPosition = this.LocalPosition;
		}

		#endregion Private Methods
    }
}
