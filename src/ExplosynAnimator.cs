/*
 * Chooses the exploding enemy's Spine animations for airborne motion, landing, attacks and death.
 * On each LateRun, while the actor is neither despawning nor dizzy, its vertical speed in the air
 * picks fall, zenith or rise. A grounded, stopped actor that is not running returns to idle unless
 * static or landing recovery is playing. Landing plays the recovery animation and ends movement,
 * and startMoving and endMoving events inside the animations start and stop movement. A death
 * despawn raises BlockingAnimationCount and plays one of three sequences, chosen by explosion kill
 * and grounding. EndDespawn comes from the end of the explosion finish or the air death, or from
 * the Explosion object being disabled.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Pankapu
{
	public class ExplosynAnimator : DizzyActorAnimator
	{
		public GravityActorMovementBehaviour Behaviour;
        public ExplosynController Controller;
		public SkeletonAnimation Body;
        public AnimatorController Explosion;
		public Explosyn Explosyn { get; set; }

		/// <summary>
		/// The explosion sequence ends on a one-shot clip whose end completes the despawn, while
		/// the grounded and air sequences end in loops that hold until something else replaces them
		/// or the despawn ends.
		/// </summary>
		private static ActorAnimator.AnimationInfo[] s_explosionDeath = new ActorAnimator.AnimationInfo[2]
		{
			new ActorAnimator.AnimationInfo( "OK_death_01_start", false, 0f, 0f ),
			new ActorAnimator.AnimationInfo( "OK_death_03_end", false, 0f, 0f )
		};

		private static ActorAnimator.AnimationInfo[] s_groundedDeath = new ActorAnimator.AnimationInfo[2]
		{
			new ActorAnimator.AnimationInfo( "OK_death_01_start", false, 0f, 0f ),
			new ActorAnimator.AnimationInfo( "OK_death_02_loop", true, 0f, 0f )
		};

		private static ActorAnimator.AnimationInfo[] s_airDeath = new ActorAnimator.AnimationInfo[2]
		{
			new ActorAnimator.AnimationInfo( "OK_death_air_01_start", false, 0f, 0f ),
			new ActorAnimator.AnimationInfo( "OK_death_air_02_loop", true, 0f, 0f )
		};

		private const string ANIMATION_NAME_DEATH_03_END = "OK_death_03_end";

		private const string EVENT_NAME_START_MOVING = "startMoving";
		private const string EVENT_NAME_END_MOVING = "endMoving";

		protected override void initializeVars()
		{
		}

		protected override void Awake()
		{
			base.Awake();
			Skeleton = Body;
			// Actor must be an Explosyn, because KilledByExplosion is read through this property
			// without a null check.
			Explosyn = Actor as Explosyn;
			// Subscribed once in Awake rather than in OnEnable, so it stays attached across
			// disable and enable.
			Explosion.Disabled += OnExplosionDisabledEventHandler;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Behaviour = null;
            Controller = null;
			Body = null;
			Explosion = null;
			Explosyn = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, OnGroundChangeEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, OnGroundChangeEventHandler);
		}

		public override void LateRun()
		{
			base.LateRun();
			if (!MovableActor.IsDespawning && !MovableActor.IsDizzy) // SPECIAL ANIMATION OVERRIDE
			{
				if (!MovableActor.IsGrounded)
				{
					// For example, a y velocity of -3 plays fall, 0 plays zenith (anything from -2
					// up to but not including 2), and 5 plays rise.
					if (Behaviour.LocalVelocity.y < -2f)
					{
						// Each name check keeps the same animation from restarting every frame.
						if (Skeleton.AnimationName != JUMP_FALL)
						{
							PlayAnimation(JUMP_FALL, true);
						}
					}
					else if (Behaviour.LocalVelocity.y < 2f) // Looping zenith
					{
						if (Skeleton.AnimationName != JUMP_ZENITH)
						{
							PlayAnimation(JUMP_ZENITH);
						}
					}
					else // Rising
					{
						if (Skeleton.AnimationName != JUMP_RISE)
						{
							PlayAnimation(JUMP_RISE);
						}
					}
				}
                else if (Behaviour.LocalVelocity.x == 0)
                {
                    if (!Controller.IsRunning)
                    {
                        // Skipped while static or landing recovery plays, so recovery can finish
                        // before idle takes over.
                        if (CurrentTrackEntry == null || (CurrentTrackEntry.Animation.Name != STATIC && CurrentTrackEntry.Animation.Name != JUMP_RECOVER))
                        {
                            PlayAnimation(IdleAnimation, true);
                        }
                    }
                }
			}
		}

		void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent ev = args.Event as AttackStartEvent;
			if (ev.Weapon.Owner == Actor)
			{
				PlayBaseAttack(ev.AttackId, ev.Combo);
			}
		}

		void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent ev = args.Event as GroundChangeEvent;
			// A null NewGround means the actor left the ground, and ground set on the spawn frame
			// is not treated as a landing.
			if (ev.Target.Equals(Actor) && ev.NewGround != null && !ev.FromSpawnFrame)
			{
				if (!Actor.IsDespawning && !Actor.IsDizzy) // do not play landing animation when dying
                {
                    PlayAnimation(JUMP_RECOVER);
				}
				// Movement ends on every landing, even when the recovery animation is skipped.
				MovableActor.EndMovement();
			}
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			if (e.DespawnID.Equals(ActorAnimator.DESPAWN_ID_DEATH))
			{
				++BlockingAnimationCount;
				// Explosyn sets this flag in its Display life handler during the killing change.
				if (Explosyn.KilledByExplosion)
				{
					if (Actor.IsGrounded) // special explosion death
					{
						PlayAnimations(s_explosionDeath);
					}
					else
					{
						// An airborne explosion kill plays the single DEATH_AIR, whose end
						// completes the despawn.
						PlayAnimation(DEATH_AIR);
					}
				}
				else if (Actor.IsGrounded) // normal death animation
				{
					PlayAnimations(s_groundedDeath);
				}
				else
				{
					PlayAnimations(s_airDeath);
				}
			}
		}

		void OnExplosionDisabledEventHandler(object sender, System.EventArgs e)
		{
			Actor.EndDespawn();
		}

		protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);
			string name = trackEntry.Animation.Name;
			// The explosion kill is required for 03_end because ExplosynController plays
			// OK_death_03_end for its own delayed explosion too, and in that case this end does
			// not finish the despawn.
			if ((Explosyn.KilledByExplosion && name == ANIMATION_NAME_DEATH_03_END) || name == DEATH_AIR)
			{
				Actor.EndDespawn();
			}
		}

		protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent(trackEntry, e);
			if (e.Data.Name == EVENT_NAME_START_MOVING)
			{
				MovableActor.StartMovement();
			}
			else if (e.Data.Name == EVENT_NAME_END_MOVING)
			{
				MovableActor.EndMovement();
			}
		}
	}
}
