/*
 * Drives the exploding enemy's running, turning and delayed self-explosion. compute acts only
 * while the actor is grounded, not dizzy and not in landing recovery, which the animator's start
 * and end events track. There it faces the enemy target, every frame when immobile and set to
 * turn, or once after a weapon hit while not running. It also moves the actor while it is moving,
 * and restarts the run animation when the actor can move. When the actor dies other than by the
 * bravery explosion, Run counts ExplosionDelay seconds, then plays an end animation, enables the
 * Explosion lethal zone and shakes the camera once.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace Pankapu
{
	public class ExplosynController : RunnerBasicController<Explosyn>
	{
        public bool IsRunning { get; private set; }

        public bool IsGrounded
        {
            get
            {
                // Reporting false during recovery holds compute until the landing animation has
                // finished.
                if (m_isPlayingRecover)
                    return false;
                return Actor.IsGrounded;
            }
        }

		public bool Immobile;
        public bool ImmobileTurnToTarget;
        public ExplosynAnimator Animator;
        public LethalZone Explosion;
        public float ExplosionDelay = 1;
        
        private bool m_turnToTarget;
		private bool m_willExplode;
		// EXPLODING LOGIC
		private float m_willExplodeTimer;
		private bool m_isPlayingRecover;

		protected override void initializeVars()
		{
            IsRunning = false;
            m_turnToTarget = false;
			m_willExplode = false;
			m_willExplodeTimer = 0;
		}

		protected override void Awake()
		{
			base.Awake();
			// The recovery flag is kept only through these two events, so any start or end of an
			// animation can change it.
			Animator.AnimationStart += OnAnimationStarted;
			Animator.AnimationEnd += OnAnimationEnded;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
		}

		protected override void compute(float deltaTime)
		{
			if (!Actor.IsDizzy && IsGrounded)
			{
                if (Immobile)
                {
                    if (ImmobileTurnToTarget)
                    {
                        // Immobile turning faces the target every grounded frame, and clearing the
                        // queued hit turn stops it from applying later.
                        LookingToTheRight = (Pankapu.GameManager.Singleton.EnemyTarget.Position.x > Position.x);
                        m_turnToTarget = false;
                    }
                }
                else if (m_turnToTarget && !IsRunning)
                {
                    LookingToTheRight = (Pankapu.GameManager.Singleton.EnemyTarget.Position.x > Position.x);
                    m_turnToTarget = false;
                }
                if (Actor.IsMoving)
				{
					Move();
				}
                // IsRunning stays true until OK_run ends, so the run animation is not restarted
                // every frame.
                if (!IsRunning && Actor.CanMove() && !Immobile)
                {
                    Animator.PlayAnimation("OK_run");
                    IsRunning = true;
                }
            }
		}

		public override void Run()
		{
			base.Run();
			if (m_willExplode)
			{
				// Counts frame time from Time.deltaTime; with ExplosionDelay 1 at 60 fps, the sum
				// first exceeds 1 around the 61st frame.
				m_willExplodeTimer += Time.deltaTime;
				if (m_willExplodeTimer > ExplosionDelay)
				{
					if (Actor.IsGrounded)
					{
						Animator.PlayAnimation("OK_death_03_end", false, -0.05f);
					}
					else
					{
						Animator.PlayAnimation("OK_death_air_03_end", false, -0.05f);
					}
					Explosion.gameObject.SetActive(true);
					Pankapu.GameManager.Singleton.MainCamera.ShakeShakeShake( new Vector2( 0.3f, 0.3f ), 0.15f, false );
					// Cleared so the explosion fires only once per arming.
					m_willExplode = false;
				}
			}
		}

        void OnLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            var ev = args.Event as LifePointsChangeEvent;
            // Only deaths not caused by the bravery explosion arm the delayed explosion.
            if (ev.Target.Equals(Actor) && Actor.IsDead && !Actor.KilledByExplosion)
            {
                m_willExplode = true;
            }
        }

		void OnWeaponHitEventHandler( PankapuEventArgs args )
		{
			WeaponHitEvent ev = args.Event as WeaponHitEvent;
			if (ev.Target == Actor)
			{
                // Any hit queues a turn, which compute applies on the next grounded frame in which
                // the actor is not running.
                m_turnToTarget = true;
			}
		}

		void OnAnimationStarted( Spine.TrackEntry trackEntry )
		{
            var name = trackEntry.Animation.Name;
			// Any other animation starting clears the flag, for example when the run begins after
			// landing.
			m_isPlayingRecover = name == "OK_jump_04_recover";
		}

		void OnAnimationEnded( Spine.TrackEntry trackEntry )
		{
            var name = trackEntry.Animation.Name;
            if(name == "OK_run")
            {
                // Clearing this lets compute start the run animation again on its next grounded
                // frame.
                IsRunning = false;
            }
            if (name == "OK_jump_04_recover")
            {
				m_isPlayingRecover = false;
			}
		}
	}
}
