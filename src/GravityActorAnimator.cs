/*
 * Chooses and plays the Spine animation for an actor under switchable gravity, from state read
 * each frame out of its movement behaviour. LateRun copies horizontal motion, vertical velocity
 * and grounding into properties whose setters raise NeedAppropriateAnimation only on a real
 * change, and the base class then calls PlayAppropriateAnimationImpl. Gravity direction and
 * gravity circle events only set a flag, and the next LateRun flips the sprite vertically and
 * shifts it before base.LateRun runs. initializeVars clears the "setted" flags so that the first
 * assignment of each property always counts as a change.
 */
namespace Pankapu
{
   public abstract class GravityActorAnimator : DizzyActorAnimator
   {
      public enum EJumpState
      {
         Undefined = 0,
         Rise,
         Zenith,
         Fall
      }

      /// <summary>
      /// Gives the local velocity, speed factor, horizontal override and gravity direction that
      /// LateRun reads, so it must be assigned before LateRun runs.
      /// </summary>
      public GravityActorMovementBehaviour Behaviour;

      /// <summary>
      /// Each "Setted" flag is false until the first assignment, so the initial value raises an
      /// animation refresh even if it equals the default.
      /// </summary>
      private bool m_actorIsMovingSetted;
      private bool m_actorIsMoving;
      private bool m_actorIsMovingTimerEnabled;
      private float m_actorIsMovingTimer;

      private bool m_jumpStateSetted;
      private EJumpState m_jumpState;

      protected float m_verticalVelocity;

      private bool m_actorIsGroundedSetted;
      private bool m_actorIsGrounded;

      /// <summary>
      /// Set by the gravity event handlers and cleared after one use in LateRun, so each event
      /// flips the sprite at most once.
      /// </summary>
      private bool m_invertVerticalScale;

      public override Spine.Unity.SkeletonAnimation Skeleton
      {
         get { return base.Skeleton; }
         set { base.Skeleton = value; }
      }

      public bool ActorIsMoving
      {
         get { return m_actorIsMoving; }
         // Switching to true takes effect at once, but switching to false is only accepted after
         // it has been requested for 0.08 s, which filters out one-frame stops.
         set
         {
            if (m_actorIsMovingSetted)
            {
               if (m_actorIsMoving == value)
               {
                  m_actorIsMovingTimerEnabled = false;
                  return;
               }
               else if (!value)
               {
                  // The timer is advanced in LateRun; for example, at 60 fps about five frames of
                  // false pass before the value actually changes.
                  if (m_actorIsMovingTimerEnabled && m_actorIsMovingTimer < 0.08f)
                  {
                     return;
                  }
                  else if (!m_actorIsMovingTimerEnabled)
                  {
                     // The first false request only starts the timer, so the value stays true this
                     // frame.
                     m_actorIsMovingTimerEnabled = true;
                     m_actorIsMovingTimer = 0f;
                     return;
                  }
               }
            }

            // Reached on the first assignment, when switching to true, or when the 0.08 s delay
            // has passed.
            m_actorIsMoving = value;
            m_actorIsMovingSetted = true;
            m_actorIsMovingTimerEnabled = false;
            NeedAppropriateAnimation = true;
         }
      }

      public EJumpState JumpState
      {
         get { return m_jumpState; }
         set
         {
            bool bValueChanged = m_jumpState != value || !m_jumpStateSetted;
            m_jumpState = value;
            m_jumpStateSetted = true;
            if (bValueChanged)
            {
               NeedAppropriateAnimation = true;
            }
         }
      }

      public float VerticalVelocity
      {
         get { return m_verticalVelocity; }
         set
         {
            // The jump phase is recomputed only when the velocity changes, so a constant velocity
            // keeps its last phase.
            bool bValueChanged = m_verticalVelocity != value;
            m_verticalVelocity = value;
            if (bValueChanged)
            {
               if (MovableActor.IsJumping)
               {
                  // With a threshold of 4, for example, 5 gives Rise, -1 gives Zenith and -6 gives
                  // Fall.
                  if (m_verticalVelocity > 4f)
                  {
                     JumpState = EJumpState.Rise;
                  }
                  else if (m_verticalVelocity < -4f)
                  {
                     JumpState = EJumpState.Fall;
                  }
                  else
                  {
                     JumpState = EJumpState.Zenith;
                  }
               }
               else
               {
                  JumpState = EJumpState.Undefined;
               }
            }
         }
      }

      public bool ActorIsGrounded
      {
         get { return m_actorIsGrounded; }
         set
         {
            // Unlike ActorIsMoving, this has no delay here; the grace period is applied by the
            // caller in LateRun.
            bool bValueChanged = value != m_actorIsGrounded || !m_actorIsGroundedSetted;
            m_actorIsGrounded = value;
            m_actorIsGroundedSetted = true;
            if (bValueChanged)
            {
               NeedAppropriateAnimation = true;
            }
         }
      }

      protected override void OnDestroy()
      {
         base.OnDestroy();
         Behaviour = null;
      }

      protected override void OnEnable()
      {
         base.OnEnable();
         // Both handlers only set m_invertVerticalScale, so the visual flip always waits for the
         // next LateRun.
         EventDispatcher.Singleton.addEventHandler(EEventType.GravityDirectionChange, EventDispatcher.EPriority.Display, onGravityDirectionChangeEventHandler);
         EventDispatcher.Singleton.addEventHandler(EEventType.GravityCircleChange, EventDispatcher.EPriority.Display, onGravityCircleChangeEventHandler);
      }

      protected override void OnDisable()
      {
         base.OnDisable();
         EventDispatcher.Singleton.removeEventHandler(EEventType.GravityDirectionChange, EventDispatcher.EPriority.Display, onGravityDirectionChangeEventHandler);
         EventDispatcher.Singleton.removeEventHandler(EEventType.GravityCircleChange, EventDispatcher.EPriority.Display, onGravityCircleChangeEventHandler);
      }

      /// <summary>
      /// Behaviour and m_invertVerticalScale are not reset here.
      /// </summary>
      protected override void initializeVars()
      {
         m_actorIsMovingSetted = false;
         m_actorIsMoving = false;
         m_actorIsMovingTimerEnabled = false;
         m_actorIsMovingTimer = 0f;

         m_jumpStateSetted = false;
         m_jumpState = EJumpState.Undefined;

         m_actorIsGroundedSetted = false;
         m_actorIsGrounded = false;
      }

      public override void LateRun()
      {
         // State is copied only once spawning has started, but a pending flip below is applied in
         // either case.
         if (Actor.IsSpawning || Actor.HasSpawned)
         {
            if (m_actorIsMovingTimerEnabled)
            {
               m_actorIsMovingTimer += UnityEngine.Time.deltaTime;
            }
            // A treadmill counts as moving even with little local velocity, as long as the speed
            // factor is not near zero.
            ActorIsMoving = (Behaviour.OverrideHorizontalMovement ||MovableActor.IsMoving) &&
                     (UnityEngine.Mathf.Abs(Behaviour.LocalVelocity.x) > 0.01f ||
                      (MovableActor.IsOnTreadmill && UnityEngine.Mathf.Abs(Behaviour.SpeedFactor) > 0.01f));

            VerticalVelocity = Behaviour.LocalVelocity.y;

            // The actor counts as grounded for 0.05 s after leaving the ground, so short gaps do
            // not switch it to the fall animation.
            ActorIsGrounded = MovableActor.IsGrounded || MovableActor.TimeWithoutGround < 0.05f;
         }

         if (m_invertVerticalScale)
         {
            UnityEngine.Vector3 tempScale = CachedTransform.localScale;
            tempScale.y = -CachedTransform.localScale.y;
            CachedTransform.localScale = tempScale;

            UnityEngine.Vector3 tempPos = Position;
            // Moves the actor by one collider height along gravity so that the flipped sprite
            // stays over the collider and does not jump off it.
            tempPos += (UnityEngine.Vector3)Behaviour.GravityDirection * Actor.PositionCollider.Collider.size.y;
            Position = tempPos;

            m_invertVerticalScale = false;
         }
         // Runs after the properties are set, so an animation refresh they request can be handled
         // in this same frame.
         base.LateRun();
      }

      protected override void PlayAppropriateAnimationImpl()
      {
         // An empty name means nothing is chosen, which happens when the actor is jumping but the
         // jump state is Undefined.
         string sAnimationToPlay = string.Empty;
         bool bLoop = true;
         if (MovableActor.IsJumping)
         {
            switch (JumpState)
            {
               case EJumpState.Rise:
                  sAnimationToPlay = JUMP_RISE;
                  break;
               case EJumpState.Zenith:
                  sAnimationToPlay = JUMP_ZENITH;
                  // Zenith plays once, while Rise and Fall loop until the phase changes.
                  bLoop = false;
                  break;
               case EJumpState.Fall:
                  sAnimationToPlay = JUMP_FALL;
                  break;
            }
         }
         else if (ActorIsGrounded)
         {
            if (ActorIsMoving)
            {
               sAnimationToPlay = RUN;
            }
            else
            {
               sAnimationToPlay = IdleAnimation;
            }
         }
         else
         {
            // Airborne but not jumping, for example after walking off a ledge past the grounding
            // grace period, uses the falling animation.
            sAnimationToPlay = JUMP_FALL;
         }

         if (sAnimationToPlay != string.Empty)
         {
            // Only track 0 is checked, and the animation restarts only if a different one is
            // playing, so repeated refreshes do not restart it.
            Spine.TrackEntry animationTrack = Skeleton.state.GetCurrent(0);
            if (animationTrack == null || animationTrack.Animation == null ||
                 animationTrack.Animation.Name != sAnimationToPlay)
            {
               PlayAnimation(sAnimationToPlay, bLoop);
            }
         }
      }

      private void onGravityDirectionChangeEventHandler(PankapuEventArgs args)
      {
         GravityDirectionChangeEvent ev = args.Event as GravityDirectionChangeEvent;
         if (Actor.Equals(ev.Target))
         {
            // A flip is requested when the new gravity points the same way, by sign, as the
            // current y scale.
            m_invertVerticalScale = UnityEngine.Mathf.Sign(ev.Direction.y) == UnityEngine.Mathf.Sign(CachedTransform.localScale.y);
         }
      }

      private void onGravityCircleChangeEventHandler(PankapuEventArgs args)
      {
         GravityCircleChangeEvent ev = args.Event as GravityCircleChangeEvent;
         if (Actor.Equals(ev.Target))
         {
            // A flip is requested only when the actor crosses the circle boundary in either
            // direction.
            m_invertVerticalScale = !(ev.Inside == ev.PreviousInside);
         }
      }
   }
}
