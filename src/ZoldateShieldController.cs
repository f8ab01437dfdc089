/*
 * Controls an enemy with a shield. It uses a melee strike at close range, a charge at a target it
 * can see on the same ground, and otherwise a patrol that turns at ledges and obstacles. compute
 * runs each tick, reads the enemy target's weapon-hit bounds, and sets facing, speed factor and
 * weapon use. Melee and charge are limited by timers whose random durations are set when an attack
 * fires or ends, and dispatcher events reset them. Patrol steps depend on a non-looping "OK_run"
 * animation, whose startMoving and endMoving events start and stop movement and whose end clears
 * IsRunning.
 */
namespace Pankapu
{
   public class ZoldateShieldController : RunnerBasicController<ZoldateShield>
   {
      private const string EVENT_NAME_START_MOVING = "startMoving";
      private const string EVENT_NAME_END_MOVING = "endMoving";

      public float MeleeMinInterval = 2.5f;
      public float MeleeMaxInterval = 3f;
      public float ChargeSpeedFactor = 2.0f;
      public float ChargeMinInterval = 4f;
      public float ChargeMaxInterval = 5f;
      public float VisionLength = 12;
      public float VisionMaxAngle = 60;
      //
      public UnityEngine.Renderer Renderer;
      public ZoldateShieldAnimator Animator;
      public UnityEngine.LayerMask ObstacleLayer;
      /// <summary>
      /// Both rects are converted to world space from the transform before use, so they move with
      /// the actor.
      /// </summary>
      public UnityEngine.Rect ShieldMeleeRange; // Relative to Collider
      public UnityEngine.Rect ShieldChargeRange; // Relative to Collider

      [UnityEngine.Header("Vision")]
      public UnityEngine.Transform Eye;

      /// <summary>
      /// True from when a patrol step animation starts until it ends, so no new step starts while
      /// one is playing.
      /// </summary>
      public bool IsRunning { get; private set; }
      //
      private float m_meleeTimer = 0;
      private float m_meleeTimerDuration = 0;
      private float m_chargeTimer = 0;
      private float m_chargeTimerDuration = 0;
      /// <summary>
      /// Set when this actor is hit while blocking, and used once in the next compute pass to face
      /// the player.
      /// </summary>
      private bool m_turnToTarget = false;
      //
      private DizzinessAction m_dodgeDizzinessAction;

      protected override void initializeVars()
      {
         m_meleeTimer = 0;
         m_meleeTimerDuration = 0;
         m_turnToTarget = false;
         IsRunning = false;
      }

      protected override void Awake()
      {
         base.Awake();
         AutoChangeDirection = false;
         Animator.AnimationEnd += onAnimationEndedEventHandler;
         Animator.AnimationEvent += onAnimationEventHandler;

         // Configured here as a five-second dodge dizziness for the target that still allows the
         // actor to be hit.
         m_dodgeDizzinessAction = new DizzinessAction();
         m_dodgeDizzinessAction.Target = Target;
         m_dodgeDizzinessAction.Reason = EDizzinessReason.Dodge;
         m_dodgeDizzinessAction.DisableActorHit = false;
         m_dodgeDizzinessAction.Duration = 5f;
      }

      protected override void OnDestroy()
      {
         base.OnDestroy();
         Renderer = null;
         // The cast uses Unity's overloaded bool test, so an animator that was already destroyed
         // is skipped.
         if ((UnityEngine.Object)Animator)
         {
            Animator.AnimationEnd -= onAnimationEndedEventHandler;
            Animator.AnimationEvent -= onAnimationEventHandler;
         }
         Animator = null;
         Eye = null;

         m_dodgeDizzinessAction = null;
      }

      protected override void OnEnable()
      {
         base.OnEnable();
         EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Display, OnDizzinessStartEventHandler);
         EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
         EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
      }

      protected override void OnDisable()
      {
         base.OnDisable();
         EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Display, OnDizzinessStartEventHandler);
         EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
         EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
      }

      /// <summary>
      /// Both timers advance every tick, including while dizzy or airborne, so an interval can
      /// already be past when the actor recovers.
      /// </summary>
      protected override void compute(float deltaTime)
      {
         m_meleeTimer += deltaTime;
         m_chargeTimer += deltaTime;

         if (!Actor.IsDizzy)
         {
            if (Actor.IsBlocking)
            {
               Actor.EndMovement();
               Behaviour.SpeedFactor = 0f;
            }

            if (Actor.IsGrounded)
            {
               Actor oActor = InSceneSingleton<GameManager>.Singleton.EnemyTarget;
               // Ranges and vision are measured against the target weapon-hit collider, not its
               // position.
               UnityEngine.Bounds bounds = oActor.MainWeaponHitCollider.Bounds;

               bool bInMeleeShieldRange = false;
               if (!Actor.ShieldCharge.IsAttacking && !Actor.ShieldCharge.IsPreparing)
               {
                  UnityEngine.Rect meleeRange = Pankapu.Helper.Math.ConvertFromLocalToWorldSpace(m_transform, ShieldMeleeRange, true);
                  // Builds a rect from the bounds' minimum corner; for example, center (10,2) and
                  // size (1,2) give x 9.5, y 1, width 1 and height 2.
                  UnityEngine.Rect rect = new UnityEngine.Rect(bounds.center.x - bounds.size.x / 2f, bounds.center.y - bounds.size.y / 2f, bounds.size.x, bounds.size.y);
                  bInMeleeShieldRange = meleeRange.Overlaps(rect);
                  if (bInMeleeShieldRange)
                  {
                     Actor.EndMovement();
                     if (!Actor.ShieldMelee.IsAttacking && (m_meleeTimer > m_meleeTimerDuration))
                     {
                        m_meleeTimer = 0;
                        // With the defaults, the next melee is possible 2.5 to 3 s after this one.
                        m_meleeTimerDuration = UnityEngine.Random.Range(MeleeMinInterval, MeleeMaxInterval);
                        Actor.ShieldMelee.Use();
                     }
                  }
               }

               // The target is seen if it is within VisionLength, within VisionMaxAngle of
               // horizontal toward its own side, and no ObstacleLayer collider is in between.
               UnityEngine.Vector3 direction = bounds.center - Eye.position;
               bool bInViewRange = direction.magnitude <= VisionLength;
               if (bInViewRange)
               {
                  // The angle is measured against right or left depending on which side the target
                  // is on, so facing does not matter; for example, (3,4) gives about 53 degrees
                  // and is in view, while (1,4) gives about 76 degrees and is not.
                  float fAngle = UnityEngine.Vector3.Angle(direction, direction.x > 0 ? UnityEngine.Vector3.right : UnityEngine.Vector3.left);
                  bInViewRange = fAngle < VisionMaxAngle;
                  if (bInViewRange)
                  {
                     bInViewRange = !UnityEngine.Physics2D.Linecast(Eye.position, bounds.center, ObstacleLayer);
                  }
               }

               // Facing at the start of the tick, compared later to spot a turn made this tick.
               bool bLookingToTheRight = LookingToTheRight;

               // The enemy only turns toward a visible target when it is idle, not charging,
               // striking or moving.
               if (!Actor.ShieldCharge.IsAttacking && !Actor.ShieldCharge.IsPreparing && !Animator.IsCharging && !Actor.ShieldMelee.IsAttacking && !Actor.IsMoving && bInViewRange)
               {
                  LookingToTheRight = oActor.Position.x > Position.x;
               }

               if (!Actor.ShieldCharge.IsAttacking && !Actor.ShieldCharge.IsPreparing)
               {
                  if (!Actor.ShieldMelee.IsAttacking && !bInMeleeShieldRange && bInViewRange)
                  {
                     if ((LookingToTheRight && !Behaviour.WillFallForward) ||
                         (!LookingToTheRight && !Behaviour.WillFallForward))
                     {
                        // The same-ground test applies in both directions, and Renderer.isVisible
                        // applies only when facing left.
                        bool bInRange = (oActor.Ground == Actor.Ground) && (LookingToTheRight ? (oActor.Position.x > Position.x) : ((oActor.Position.x < Position.x) && Renderer.isVisible));
                        // m_chargeTimerDuration is set when a charge ends, so with the defaults a
                        // new charge waits 4 to 5 s.
                        if (bInRange && (m_chargeTimer > m_chargeTimerDuration))
                        {
                           Actor.ShieldCharge.Use();
                        }
                        if (Actor.ShieldCharge.IsAttacking)
                        {
                           Actor.StartMovement();
                        }
                     }
                  }
               }
               else if (Actor.ShieldCharge.IsAttacking)
               {
                  // During a charge, the charge ends early at a ledge ahead or when the target is
                  // more than 2 units behind the way it faces.
                  bool bActorBehind = LookingToTheRight ?
                     Behaviour.WillFallForward || (oActor.Position.x < (Position.x - 2)) :
                     Behaviour.WillFallForward || (oActor.Position.x > (Position.x + 2));

                  if (bActorBehind) //Target is behind the Actor
                  {
                     Actor.ShieldCharge.EndAttack(false);
                  }
               }

               // The whole movement block is skipped during a melee strike or a block animation,
               // and speed is left as it was.
               if (!Actor.ShieldMelee.IsAttacking && !Animator.IsBlocking)
               {
                  if(m_turnToTarget)
                  {
                     LookingToTheRight = Player.Singleton.Position.x > Position.x;
                     m_turnToTarget = false;
                  }

                  if (Actor.ShieldCharge.IsAttacking)
                  {
                     // ChargeSpeedFactor, 2 by default, makes the charge faster than a normal step
                     // at 1.
                     UnsignedSpeedFactor = ChargeSpeedFactor;
                     Move();
                  }
                  else if (!bInMeleeShieldRange && !Actor.ShieldCharge.IsPreparing)
                  {
                     // A new step is not started in the same tick the enemy turned, so the turn
                     // and the obstacle check do not happen together.
                     if (!IsRunning && !Animator.IsCharging && LookingToTheRight == bLookingToTheRight)
                     {
                        // The obstacle ray starts one unit above the feet and is as long as the
                        // collider's width.
                        bool bHasToTurn = Behaviour.WillFallForward ||
                            (LookingToTheRight ?
                                UnityEngine.Physics2D.Raycast(Position + UnityEngine.Vector3.up, UnityEngine.Vector2.right, Actor.PositionCollider.Bounds.size.x, ObstacleLayer) :
                                UnityEngine.Physics2D.Raycast(Position + UnityEngine.Vector3.up, UnityEngine.Vector2.left, Actor.PositionCollider.Bounds.size.x, ObstacleLayer));

                        // If the target is not seen, a blocked path makes the enemy turn around;
                        // if the target is seen, it stays facing the target and just stops.
                        if (!bInViewRange && bHasToTurn)
                        {
                           LookingToTheRight = !LookingToTheRight;
                        }
                        if (!bHasToTurn) // Do Running animation
                        {
                           // This animation's events start and end movement, and its end clears
                           // IsRunning.
                           Animator.PlayAnimation("OK_run", false);
                           IsRunning = true;
                        }
                        else
                        {
                           Behaviour.SpeedFactor = 0f;
                        }
                     }
                     else if (Actor.IsMoving)
                     {
                        // During a step, a ledge ahead sets speed to zero instead of ending the
                        // movement.
                        UnsignedSpeedFactor = Behaviour.WillFallForward ? 0.0f : 1.0f;
                        Move();
                     }
                     else
                     {
                        Behaviour.SpeedFactor = 0f;
                     }
                  }
                  else
                  {
                     Behaviour.SpeedFactor = 0f;
                  }
               }
            }
         }
      }

      private void onAnimationEventHandler(Spine.TrackEntry trackEntry, Spine.Event e)
      {
         // Called from the run animation's events, so movement follows the animation timing.
         if (e.Data.Name == EVENT_NAME_START_MOVING)
         {
            Actor.StartMovement();
         }
         else if (e.Data.Name == EVENT_NAME_END_MOVING)
         {
            Behaviour.SpeedFactor = 0f;
            Actor.EndMovement();
         }
      }

      private void onAnimationEndedEventHandler(Spine.TrackEntry trackEntry)
      {
         string sAnimation = trackEntry.Animation.Name;
         if (sAnimation == "OK_run")
         {
            IsRunning = false;
         }
      }

      private void OnAttackEndEventHandler(PankapuEventArgs args)
      {
         AttackEndEvent ev = args.Event as AttackEndEvent;

         if (ev.Weapon == Actor.ShieldCharge)
         {
            // Sets the wait before the next charge, so the charge interval counts from when a
            // charge ends, not when it starts.
            m_chargeTimer = 0;
            m_chargeTimerDuration = UnityEngine.Random.Range(ChargeMinInterval, ChargeMaxInterval);
            Actor.EndMovement();
         }
      }

      private void OnDizzinessStartEventHandler(PankapuEventArgs args)
      {
         DizzinnessStartEvent ev = args.Event as DizzinnessStartEvent;

         if (ev.Actor == Actor && ev.Reason == EDizzinessReason.Dodge)
         {
            // Only the elapsed times are reset; the durations stay, so both attacks wait their
            // full intervals after a dodge.
            m_chargeTimer = 0;
            m_meleeTimer = 0;
         }
      }

      private void OnWeaponHitEventHandler(PankapuEventArgs args)
      {
         WeaponHitEvent ev = args.Event as WeaponHitEvent;
         if (ev.Target == Actor) // This shield is blocking
         {
            // Being hit while blocking makes the enemy face the player on the next tick with
            // movement enabled.
            m_turnToTarget = true;
         }
         else if (ev.Weapon == Actor.ShieldCharge)
         {
            m_meleeTimer = 0;
            // A charge that hits allows a melee strike 0.5 s later, which is shorter than the
            // usual interval.
            m_meleeTimerDuration = 0.5f;
         }
      }
   }
}
