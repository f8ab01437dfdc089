/*
 * Moves a flying actor each step in one of three ways: a timed eased override movement toward an
 * offset, following a track through its TrackFollower, or free flight where velocity eases toward
 * Speed scaled by SpeedFactor, optionally kept inside the camera view. Override movements are
 * started by move-to-target events, by blocked hits on enemies, and internally to glide back onto
 * the track. Stopping one raises OverrideMovementEnd and stops any linked action. Dispatcher
 * handlers added in OnEnable are removed in OnDisable with the same event type and priority.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    public class FlyingActorBehaviour : AbstractActorMovementBehaviour
    {
        public TrackFollower TrackFollower;
        public Vector2 Speed = new Vector2(1f, 1f);
        public float HorizontalDamping = 2f;
        public float VerticalDamping = 2f;
        public bool LockedInCamera;

        /// <summary>
        /// Set by a blocked hit so that, after the knockback, the next track step glides back to
        /// the nearest track point instead of resuming at once.
        /// </summary>
        private bool m_goToTrackClosestPoint;
        /// <summary>
        /// Filled by FindClosestPoint and the edge-progress field below, then reused by
        /// SetToTrackClosestPoint once the glide back has ended.
        /// </summary>
        private int m_closestPointEdge;
        private float m_closestPointEdgeProgess;
        /// <summary>
        /// During override movements this is recomputed from displacement. It is zeroed when the
        /// actor is dizzy or dead and whenever an override stops.
        /// </summary>
        private Vector3 m_velocity;
        private Vector2 m_gravityPerpendicularDirection;
        private float m_movementTimer;
        private float m_movementDuration;
        private Vector2 m_movementStartPosition;
        private Vector2 m_movementOffset;
        private Helper.Math.EEasingType m_movementEasing;
        private AbstractAction m_moveToTargetPositionAction;
        private EventArgs m_eventArgs = new EventArgs();

        public override EType Type
        {
            get { return EType.Flying; }
        }

        public Vector3 Velocity
        {
            get { return m_velocity; }
        }
        public Vector2 SpeedFactor
        {
            get;
            set;
        }
        public Vector2 DefaultGravityDirection
        {
            get { return Vector2.down; }
        }

        public override Vector2 GravityPerpendicularDirection
        {
            get { return m_gravityPerpendicularDirection; }
        }
        public bool OverrideMovement
        {
            get;
            protected set;
        }
        public event EventHandler OverrideMovementEnd;
        /// <summary>
        /// Incremented on every start, so a caller can compare the returned ID to tell whether its
        /// movement is still the current one.
        /// </summary>
        public int CurrentOverrideMovementID
        {
            get;
            private set;
        }

        /// <summary>
        /// Any running override is stopped first, raising its end event and stopping its linked
        /// action, before the new one records the actor's current position as its start.
        /// </summary>
        public int StartOverrideMovement(Vector2 offset, float duration, Helper.Math.EEasingType easing = Helper.Math.EEasingType.ExponentialOut)
        {
            StopOverrideMovement();
            ++CurrentOverrideMovementID;
            OverrideMovement = true;
            m_movementStartPosition = Actor.Position;
            m_movementOffset = offset;
            m_movementTimer = 0f;
            m_movementDuration = duration;
            m_movementEasing = easing;
            return CurrentOverrideMovementID;
        }
        public void StopOverrideMovement()
        {
            // Guarded so OverrideMovementEnd fires once per movement, even if stop is called
            // again.
            if (OverrideMovement)
            {
                OverrideMovement = false;
                m_velocity = Vector3.zero;
                if (OverrideMovementEnd != null)
                    OverrideMovementEnd(this, m_eventArgs);
                if (m_moveToTargetPositionAction != null)
                {
                    m_moveToTargetPositionAction.Stop();
                    m_moveToTargetPositionAction = null;
                }
            }
        }

        void Awake()
        {
            GravityDirection = DefaultGravityDirection;
            // With the default down gravity (0, -1) this yields (1, 0), pointing right.
            m_gravityPerpendicularDirection = new Vector2(Mathf.Abs(GravityDirection.y), GravityDirection.x);
        }

        public override void ComputeMovement(float deltaTime)
        {
            if ((!Actor.IsDizzy) && (!Actor.IsDead))
            {
                if (OverrideMovement)
                {
                    // The timer is clamped, then advanced only after sampling. The first step
                    // samples time zero, and the step that samples the full duration places the
                    // actor at start plus offset and ends the movement.
                    m_movementTimer = Mathf.Min(m_movementDuration, m_movementTimer);
                    // Weight that scales the offset, so position is interpolated from the recorded
                    // start rather than accumulated.
                    float ponderate = Helper.Math.Ease(m_movementEasing, m_movementTimer, 0f, 1f, m_movementDuration, true);
                    Vector3 oldPosition = Actor.Position;
                    Actor.Position = m_movementStartPosition + ponderate * m_movementOffset;
                    // Skipped for a zero time step, such as a paused or zero time scale, to avoid
                    // dividing by zero; the previous velocity is kept.
                    if (deltaTime > 0)
                        m_velocity = (Actor.Position - oldPosition) / deltaTime;
                    if (m_movementTimer >= m_movementDuration)
                        StopOverrideMovement();
                    m_movementTimer += deltaTime;
                }
                else if ((TrackFollower) && (TrackFollower.Track))
                {
                    // Track mode moves only while SpeedFactor.x is nonzero; its sign is ignored
                    // through Mathf.Abs below.
                    if (SpeedFactor.x != 0f)
                    {
                        if (m_goToTrackClosestPoint)
                        {
                            var closestPosition = TrackFollower.Track.FindClosestPoint(Actor.Position, out m_closestPointEdge, out m_closestPointEdgeProgess);
                            var movement = (Vector2)(closestPosition - Actor.Position);
                            if (movement.magnitude > 0f)
                            {
                                // This branch only runs with no override active, so the stop
                                // inside StartOverrideMovement cannot raise the end event before
                                // the glide begins. Subscribing first is therefore harmless.
                                OverrideMovementEnd += OnGoToTrackClosetPointEndEventHandler;
                                // The duration comes from distance over speed. For example, a
                                // distance of 3 with Speed (1,1) and SpeedFactor (2,2) gives a
                                // speed of about 2.83 and a duration of about 1.06 seconds.
                                StartOverrideMovement(movement, movement.magnitude / new Vector2(Speed.x * SpeedFactor.x, Speed.y * SpeedFactor.y).magnitude, Helper.Math.EEasingType.Linear);
                            }
                            else
                                SetToTrackClosestPoint();
                            // Cleared whether the actor glides or snaps, so the closest-point
                            // search runs once per blocked hit.
                            m_goToTrackClosestPoint = false;
                        }
                        else
                        {
                            var newPosition = TrackFollower.ComputePosition(deltaTime * Mathf.Abs(SpeedFactor.x));
                            // The actor flips only when the track carries it more than 0.01 units
                            // against its facing, so tiny jitter does not flip it.
                            if ((Actor.LookingToTheRight) && (newPosition.x < Actor.Position.x - 0.01f) ||
                                (!Actor.LookingToTheRight) && (newPosition.x > Actor.Position.x + 0.01f))
                            {
                                Actor.LookingToTheRight = !Actor.LookingToTheRight;
                            }
                            Actor.Position = newPosition;
                        }
                    }
                }
                else //normal behaviour
                {
                    // Mathf.Lerp with t = deltaTime * damping closes part of the gap each step:
                    // deltaTime 0.1 and damping 2 close 20%. Since t is clamped to 1, a large step
                    // reaches the target speed at once.
                    m_velocity.x = Mathf.Lerp(m_velocity.x, SpeedFactor.x * Speed.x, deltaTime * HorizontalDamping);
                    m_velocity.y = Mathf.Lerp(m_velocity.y, SpeedFactor.y * Speed.y, deltaTime * VerticalDamping);

                    Vector3 movement = m_velocity * deltaTime;
                    // The movement is trimmed so the collider bounds stay inside the orthographic
                    // view. For example, with the camera at x 0, size 5 and aspect 2, the right
                    // edge is 10. Bounds max x of 9.8 plus a movement of 0.5 gives a diff of -0.3,
                    // leaving a movement of 0.2.
                    if (LockedInCamera)
                    {
                        GameCamera camera = InSceneSingleton<GameManager>.Singleton.MainCamera;
                        Camera mainCamera = camera.Camera;
                        float rightTarget = camera.Position.x + mainCamera.orthographicSize * mainCamera.aspect;
                        float rightDiff = rightTarget - (Actor.PositionColliderBounds.max.x + movement.x);
                        if (rightDiff < 0f)
                            movement.x += rightDiff;
                        float leftTarget = camera.Position.x - mainCamera.orthographicSize * mainCamera.aspect;
                        float leftDiff = Actor.PositionColliderBounds.min.x + movement.x - leftTarget;
                        if (leftDiff < 0f)
                            movement.x -= leftDiff;
                        float upTarget = camera.Position.y + mainCamera.orthographicSize;
                        float upDiff = upTarget - (Actor.PositionColliderBounds.max.y + movement.y);
                        if (upDiff < 0f)
                            movement.y += upDiff;
                        float bottomTarget = camera.Position.y - mainCamera.orthographicSize;
                        float bottomDiff = Actor.PositionColliderBounds.min.y + movement.y - bottomTarget;
                        if (bottomDiff < 0f)
                            movement.y -= bottomDiff;
                    }
                    Actor.Position += movement;
                }
            }
            else
            {
                // A dizzy or dead actor does not move here, and its velocity restarts from zero
                // afterwards.
                m_velocity = Vector3.zero;
            }
        }

        void OnEnable()
        {
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.ActorMoveToTargetPosition, EventDispatcher.EPriority.Indicator, OnActorSetTargetPositionEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Indicator, OnSpawnStartEventHandler);
            // The ActorHit registration depends on ActorType, so OnDisable repeats the same check
            // to remove exactly what was added.
            if (Actor.ActorType == EActorType.Enemy)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Condition, OnActorHitEventHandler);
            }
        }
        void OnDisable()
        {
            EventDispatcher.Singleton.removeEventHandler(EEventType.ActorMoveToTargetPosition, EventDispatcher.EPriority.Indicator, OnActorSetTargetPositionEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Indicator, OnSpawnStartEventHandler);
            if (Actor.ActorType == EActorType.Enemy)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Condition, OnActorHitEventHandler);
            }
        }

        void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            var attack = args.Event as AttackStartEvent;
            // Only this actor's own attacks whose combo freezes movement zero the velocity, so
            // free flight eases back up from rest.
            if ((attack.Weapon.Owner == Actor) && (attack.Weapon.CurrentCombo.FreezeMovement))
            {
                m_velocity.x = 0f;
                m_velocity.y = 0f;
            }
        }

        void OnActorSetTargetPositionEventHandler(PankapuEventArgs args)
        {
            var actorSetTargetPositionEvent = args.Event as ActorMoveToTargetPositionEvent;
            if (actorSetTargetPositionEvent.Actor == Actor)
            {
                Vector2 movement = actorSetTargetPositionEvent.Destination - Actor.Position;
                if ((movement.x < 0f) && (Actor.LookingToTheRight) ||
                    (movement.x > 0f) && (!Actor.LookingToTheRight))
                {
                    Actor.LookingToTheRight = !Actor.LookingToTheRight;
                }
                // Without an explicit duration, this uses distance over Speed magnitude, ignoring
                // SpeedFactor.
                float duration = actorSetTargetPositionEvent.DurationSetted ? actorSetTargetPositionEvent.Duration : movement.magnitude / Speed.magnitude;
                StartOverrideMovement(movement, duration, actorSetTargetPositionEvent.Easing);
                // These are assigned after StartOverrideMovement, because starting resets the
                // timer and stops and clears any previous action. Copying the elapsed time lets
                // the movement resume partway through.
                m_moveToTargetPositionAction = actorSetTargetPositionEvent.Action;
                m_movementTimer = actorSetTargetPositionEvent.TimeEplapsed;
            }
        }

        void OnActorHitEventHandler(PankapuEventArgs args)
        {
            var actorHitEvent = args.Event as ActorHitEvent;
            // A blocked hit pushes the enemy one unit away from its facing over 0.3 seconds, then
            // flags the return to the track.
            if ((actorHitEvent.IsBlocked) && (actorHitEvent.Actors.Contains(Actor)))
            {
                m_goToTrackClosestPoint = true;
                StartOverrideMovement(new Vector2((Actor.LookingToTheRight) ? -1f : 1f, 0f), 0.3f);
            }
        }

        void OnSpawnStartEventHandler(PankapuEventArgs args)
        {
            var spawnStartEvent = args.Event as SpawnStartEvent;
            if ((spawnStartEvent.Target == Actor))
            {
                // Only x and y come from the spawn event; the actor's z depth is kept.
                Actor.Position = new Vector3(spawnStartEvent.Position.x, spawnStartEvent.Position.y, Actor.Position.z);
            }
        }

        void OnGoToTrackClosetPointEndEventHandler(object sender, EventArgs e)
        {
            SetToTrackClosestPoint();
            // The handler unsubscribes itself, so the snap onto the track happens once per glide.
            OverrideMovementEnd -= OnGoToTrackClosetPointEndEventHandler;
        }

        /// <summary>
        /// Puts the follower at the stored edge and progress, so track following continues from the
        /// nearest point instead of the track's start.
        /// </summary>
        void SetToTrackClosestPoint()
        {
            TrackFollower.StartEdge = m_closestPointEdge;
            TrackFollower.StartEdgeDistanceProgress = m_closestPointEdgeProgess;
            TrackFollower.SetAtInitialPosition();
        }
    }
}
