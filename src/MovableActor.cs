/*
 * Gives an Actor movement, jumps with air and wall jumps, dodges, floating, throws and reactions
 * to external force zones, quicksands and gravity switch zones. Public Start and End methods
 * launch action objects, and the handlers registered in OnEnable answer the events those actions
 * dispatch. The same handler is often registered at several priorities (Validator, Modifier,
 * Condition, Indicator): it cancels, adjusts or records the event depending on args.Priority, and
 * flags such as IsMoving and IsJumping are set in the Indicator branches. Actual motion is
 * delegated to the Behaviour object, which PhysicRun executes each physics step; moving-ground and
 * gravity queries reach it only when it is a gravity behaviour. Zone memberships live in per-actor
 * lists and counters fed by enter and exit events and re-evaluated when ground, jump or aegis
 * state changes.
 */
namespace Pankapu
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// This class manages an Actor's movements and jumps
    /// </summary>
    public abstract class MovableActor : Actor
    {
        #region Inspector Properties

        /// <summary>
        /// Behaviour supplies the gravity direction and performs the movement. Most switches in
        /// this class only act when its Type is Gravity, so any other behaviour type makes those
        /// paths no-ops.
        /// </summary>
        [Header("Movement Behaviour")]
        /// <summary>
        /// The Actor's movement behaviour
        /// </summary>
        public AbstractActorMovementBehaviour Behaviour;

        /// <summary>
        /// Read by OnJumpStartEventHandler's Validator branch. When false, a jump is refused once
        /// the actor has been off the ground for more than 0.15 s, unless a wall jump is enabled or
        /// air jumps remain.
        /// </summary>
        [Header("Jump")]
        /// <summary>
        /// Tells whether the actor can jump if it's not grounded
        /// </summary>
        public bool AllowJumpIfNotGrounded;

        /// <summary>
        /// Tells whether the actor can dodge if it's not grounded
        /// </summary>
        public bool AllowDodgeIfNotGrounded;

        /// <summary>
        /// Both dodge settings are used by the dodge code further down. The cost is copied into the
        /// DodgeAction once in Awake, so changing DodgeActionPointsCost afterwards has no effect on
        /// that action.
        /// </summary>
        [Header("Dodge")]
        /// <summary>
        /// The time in seconds to wait after a dodge to do another one
        /// </summary>
        public float DodgeCooldown = 1.0f;

        /// <summary>
        /// The number of actions points the actor will consume when dodging
        /// </summary>
        public int DodgeActionPointsCost = 100;

        #endregion

        #region Properties

        /// <summary>
        /// Backing field for InstantBreakPlatform; it is compared with the incoming value so the
        /// setter can detect a false-to-true transition.
        /// </summary>
        private bool m_instantBreakPlatform;
        /// <summary>
        /// Tells whether ground platforms must be instantly broken
        /// </summary>
        public bool InstantBreakPlatform
        {
            // The getter only reports the stored flag; any breaking happens in the setter.
            get { return m_instantBreakPlatform; }
            set
            {
                // Breaking is triggered only on a transition to true. For example, setting true,
                // then true again while standing on the same platform calls TryToBreak once, and
                // setting false never does.
                bool valueChanged = value != m_instantBreakPlatform;
                m_instantBreakPlatform = value;
                // The platform is reached through Ground and its tag, so the actor must already be
                // grounded on an object tagged InstantBreakingPlatform for the flag to act
                // immediately.
                if (IsGrounded && value && valueChanged && Ground.CompareTag("InstantBreakingPlatform"))
                {
                    // TryToBreak receives this actor, so the platform can decide based on who
                    // stands on it.
                    Ground.GetComponent<AbstractInstantBreakingPlatform>().TryToBreak(this);
                }
            }
        }

        /// <summary>
        /// Tells whether the actor can perform a stomp attack
        /// </summary>
        public virtual bool StompEnabled
        {
            // Base movable actors cannot stomp; subclasses override this getter to enable it.
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the direction of the gravity
        /// </summary>
        public override Vector2 GravityDirection
        {
            // Gravity is owned by the movement behaviour, so reads and writes go straight through
            // to it and the actor keeps no copy of its own.
            get
            {
                return Behaviour.GravityDirection;
            }

            set
            {
                // Writing here changes the behaviour directly and raises no event.
                // onGravityDirectionChangeEventHandler uses this setter after validation and also
                // clears ground and vertical velocity.
                Behaviour.GravityDirection = value;
            }
        }

        /// <summary>
        /// Computes the vertical delta position of the actor for the current frame
        /// With the projection of the world position of the collider
        /// </summary>
        /// <returns>The normalized movement in the vertical axis</returns>
        public override Vector2 ComputeWorldVerticalDeltaMovement(bool fromMovingGround)
        {
            // Only a gravity behaviour can compute a vertical delta; it uses its own
            // CurrentDeltaTime, so the result matches the step the behaviour is running.
            switch (Behaviour.Type)
            {
                case AbstractActorMovementBehaviour.EType.Gravity:
                    GravityActorMovementBehaviour behaviour = Behaviour as GravityActorMovementBehaviour;
                    return behaviour.ComputeWorldVerticalDeltaMovement(behaviour.CurrentDeltaTime, fromMovingGround);
            }
            // Any other behaviour type reports no vertical movement.
            return Vector2.zero;
        }

        /// <summary>
        /// Checks if the actor is colliding with a moving ground
        /// If it is aligns the actor with the ground
        /// </summary>
        /// <param name="movingGroundMovement"> The movement vector of the moving ground</param>
        public override void CheckMovingGround(Collider2D movingGroundCollider, Vector2 movingGroundMovement)
        {
            // Moving ground cannot affect Actors not in game or despawning
            if ((!IsInGame && (!IsDespawning || DespawnDisableBehaviour))
                && (!IsSpawning || SpawnDisableBehaviour))
            {
                // Together with the condition above, this return lets moving ground act only when
                // the actor is in game, despawning with its behaviour kept, or spawning with its
                // behaviour kept. For example, an actor out of game that is spawning with
                // SpawnDisableBehaviour false passes, because the second operand is false.
                return;
            }

            if (IsInsideWindZone)
            {
                // While any wind zone is applied (m_windZoneCount above 0), moving platforms are
                // not checked as ground, so the wind is not overridden by platform snapping.
                return;
            }

            switch (Behaviour.Type)
            {
                case AbstractActorMovementBehaviour.EType.Gravity:
                    GravityActorMovementBehaviour behaviour = Behaviour as GravityActorMovementBehaviour;
                    // Only the gravity sub-behaviour decides whether the moving platform counts as
                    // ground; other behaviour types ignore the call.
                    behaviour.GravityBehaviour.CheckMovingPlatformAsGround(movingGroundCollider, movingGroundMovement);
                    break;
            }
        }

        /// <summary>
        /// Moves the actor with the moving ground it's on
        /// </summary>
        /// <param name="movingGroundMovement">The movement of the moving ground in the current frame</param>
        public override void MoveWithGround(Vector3 movingGroundMovement)
        {
            // Moving ground cannot affect Actors not in game or despawning
            if ((!IsInGame && (!IsDespawning || DespawnDisableBehaviour))
                && (!IsSpawning || SpawnDisableBehaviour))
            {
                // Same in-game, spawning and despawning gate as CheckMovingGround, but without the
                // wind-zone exemption, so an actor already on a platform still follows it inside
                // wind.
                return;
            }

            switch (Behaviour.Type)
            {
                case AbstractActorMovementBehaviour.EType.Gravity:
                    GravityActorMovementBehaviour behaviour = Behaviour as GravityActorMovementBehaviour;
                    behaviour.GravityBehaviour.MoveWithGround(movingGroundMovement);
                    break;
                default:
                    // A behaviour type that cannot ride ground only logs a warning, and the actor
                    // stays where it is.
                    Debug.LogWarning(Behaviour.Type + " cannot move with ground");
                    break;
            }
        }

        /// <summary>
        /// Moves the actor according to the given ground movement
        /// </summary>
        /// <param name="groundMovement">The movement undergone by the ground</param>
        public override void PushedByGround(MovingGround ground, Collider2D groundCollider, Vector3 groundMovement)
        {
            // Moving ground cannot affect Actors not in game or despawning
            if ((!IsInGame && (!IsDespawning || DespawnDisableBehaviour))
                && (!IsSpawning || SpawnDisableBehaviour))
            {
                // Same spawning and despawning gate as the other moving-ground entry points.
                return;
            }

            switch (Behaviour.Type)
            {
                case AbstractActorMovementBehaviour.EType.Gravity:
                    GravityActorMovementBehaviour behaviour = Behaviour as GravityActorMovementBehaviour;
                    // The push is applied first, so the collision flags tested below reflect the
                    // state after the ground tried to move the actor.
                    behaviour.GravityBehaviour.PushedByGround(ground, groundCollider, groundMovement);

                    // The signs of these dot products give the push direction relative to the
                    // actor's facing and to gravity. For example, with gravity (0,-1) and ground
                    // movement (0,-0.1), dotGravity is 0.1, so the push points along gravity.
                    float dotForward = Vector2.Dot(ForwardDirection, groundMovement);
                    float dotGravity = Vector2.Dot(groundMovement, GravityDirection);

                    // The actor counts as crushed when the ground pushes it forward into a forward
                    // collision, backward into a backward collision, or along gravity while it is
                    // grounded. In each of these cases it is squeezed between the ground and
                    // something it cannot pass through.
                    if ((dotForward > 0.0f && behaviour.GravityBehaviour.CollisionForward)
                        || (dotForward < 0.0f && behaviour.GravityBehaviour.CollisionBackward)
                        || (dotGravity > 0.0f && IsGrounded)
                       )
                    {
                        // The pooled action sets life points to 0 with reason Crushed and the
                        // ground as source, so listeners of that life-point change can tell a
                        // crush from other damage.
                        FeatureChangeAction action = ActionPool<FeatureChangeAction>.GetAction();
                        action.Source = ground;
                        action.Target = this;
                        action.FeatureType = EFeatureType.LifePoints;
                        action.BaseModifier = 0;
                        action.Operation = EOperationType.Set;
                        action.Reason = EFeatureChangeReason.Crushed;
                        action.Start();
                    }
                    break;
            }
        }
        #endregion

        #region Jump

        /// <summary>
        /// Indicates whether the actor is jumping at the moment.
        /// </summary>
        public bool IsJumping { get; protected set; }

        /// <summary>
        /// Gets or sets the current index of the air jump number the actor is in
        /// </summary>
        public int CurrentAirJumpIndex { get; protected set; }

        /// <summary>
        /// Gets or sets the maximum number of air jumps the actor can do
        /// </summary>
        public int MaxAirJump { get; set; }

        /// <summary>
        /// Whether the actor is affected by wall zones
        /// </summary>
        public virtual bool AffectedByWallZone
        {
            // Base movable actors ignore wall zones. When an aegis change leaves this false, wall
            // jumps are disabled in onAegisChangeApplyEventHandler.
            get { return false; }
        }

        /// <summary>
        /// Adds a wall jump zone to the actor
        /// </summary>
        public void AddWallJumpZone(WallJumpZone zone)
        {
            // Zones are grouped per wall direction; each list holds every overlapping zone on that
            // side, so leaving one of two overlapping zones keeps the side active.
            List<WallJumpZone> l;
            if (!m_wallJumpZones.TryGetValue(zone.WallDirection, out l))
            {
                l = new List<WallJumpZone>();
                m_wallJumpZones.Add(zone.WallDirection, l);
            }
            // The same zone added twice appears twice in the list, and each copy needs its own
            // RemoveWallJumpZone call before the side counts as empty.
            m_wallJumpZones[zone.WallDirection].Add(zone);
        }

        /// <summary>
        /// Removes a wall jump zone to the actor
        /// </summary>
        public void RemoveWallJumpZone(WallJumpZone zone)
        {
            // A direction that has never had a zone is ignored; otherwise one occurrence is
            // removed.
            if (m_wallJumpZones.ContainsKey(zone.WallDirection))
            {
                m_wallJumpZones[zone.WallDirection].Remove(zone);
                // Wall jump for a side is turned off only when no zone remains on that side.
                // Exiting one of two overlapping left zones keeps left wall jump enabled.
                if (!IsInWallJumpZone(zone.WallDirection))
                {
                    SetWallJumpEnabled(zone.WallDirection, false);
                }
            }
        }

        /// <summary>
        /// Whether the actor is moving in a wall zone
        /// </summary>
        /// <param name="direction">The direction of the wall zone the actor's in</param>
        public bool IsInWallJumpZone(out WallJumpZone.EWallDirection direction)
        {
            // Returns the first direction met in dictionary enumeration whose list is non-empty;
            // which side wins when both have zones is not decided here.
            foreach (KeyValuePair<WallJumpZone.EWallDirection, List<WallJumpZone>> entry in m_wallJumpZones)
            {
                if (entry.Value.Count > 0)
                {
                    direction = entry.Key;
                    return true;
                }
            }
            // The out parameter must be assigned, so Left is a placeholder here; callers should
            // only read it when the method returns true.
            direction = WallJumpZone.EWallDirection.Left;
            return false;
        }

        /// <summary>
        /// Whether the actor is moving in a wall zone on a wall direction
        /// </summary>
        public bool IsInWallJumpZone(WallJumpZone.EWallDirection wallDirection)
        {
            if (m_wallJumpZones.ContainsKey(wallDirection))
            {
                // An empty list left behind by RemoveWallJumpZone counts as not being in the zone.
                return m_wallJumpZones[wallDirection].Count > 0;
            }
            return false;
        }

        /// <summary>
        /// Set wall jump enabled in any direction
        /// </summary>
        public void SetWallJumpEnabled(bool value)
        {
            // Clearing the per-direction flags makes both GetWallJumpEnabled overloads return
            // false until a direction is set again; no repositioning or jump reset happens on this
            // path.
            m_wallJumpEnabled.Clear();
        }

        /// <summary>
        /// Set wall jump enabled in a specific direction
        /// </summary>
        public void SetWallJumpEnabled(WallJumpZone.EWallDirection wallDirection, bool value)
        {
            // The per-direction flag is created on first use and overwritten afterwards, so the
            // dictionary holds at most one entry per direction.
            if (!m_wallJumpEnabled.ContainsKey(wallDirection))
            {
                m_wallJumpEnabled.Add(wallDirection, value);
            }
            else
            {
                m_wallJumpEnabled[wallDirection] = value;
            }

            if (value)
            {
                // Move the actor to the wall 
                Vector3 actorPosition = PositionCollider.Bounds.center;
                // GetWallJumpZone returns the most recently added zone for the side. Enabling a
                // side that has no zone leaves zone null, so callers should enable only sides
                // returned by IsInWallJumpZone.
                WallJumpZone zone = GetWallJumpZone(wallDirection);
                // The wall line runs through the zone along gravity. Example: gravity (0,-1) gives a
                // vertical line at the zone's x, and only the offset to the closest point on it is
                // added to the position.
                Vector3 projectedPosition = Helper.Math.GetClosestPointOnLine(zone.Position, zone.Position + (Vector3)GravityDirection, actorPosition, false) - actorPosition;
                Position += projectedPosition;

                // Clinging to a wall restores every air jump and ends any current jump, so the
                // next jump starts from the wall as a fresh jump.
                CurrentAirJumpIndex = 0;
                EndJump();
            }
        }

        /// <summary>
        /// Whether wall jump is enabled in any direction
        /// </summary>
        /// <returns></returns>
        public bool GetWallJumpEnabled()
        {
            // An empty dictionary, for example right after a jump cleared it, means no wall jump
            // in either direction.
            if (m_wallJumpEnabled.Count > 0)
            {
                bool enabled = false;
                // A direction missing from the dictionary yields false through TryGetValue, and
                // Left is checked before Right.
                m_wallJumpEnabled.TryGetValue(WallJumpZone.EWallDirection.Left, out enabled);
                if (enabled)
                {
                    return true;
                }
                m_wallJumpEnabled.TryGetValue(WallJumpZone.EWallDirection.Right, out enabled);
                if (enabled)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Whether wall jump is enabled in a specific direction
        /// </summary>
        public bool GetWallJumpEnabled(WallJumpZone.EWallDirection wallDirection)
        {
            bool enabled = false;
            // A direction that was never set reads as false.
            m_wallJumpEnabled.TryGetValue(wallDirection, out enabled);
            return enabled;
        }

        /// <summary>
        /// Returns a wall jump zone given a wall jump direction
        /// </summary>
        public WallJumpZone GetWallJumpZone(WallJumpZone.EWallDirection wallDirection)
        {
            List<WallJumpZone> l;
            if (m_wallJumpZones.TryGetValue(wallDirection, out l))
            {
                if (l.Count > 0)
                {
                    // The most recently added zone is chosen, so it is the one the actor is
                    // snapped against when wall jump is enabled.
                    return l[l.Count - 1];
                }
            }
            
            return null;
        }

        #endregion

        #region Float
        /// <summary>
        /// Whether the actor is floating
        /// </summary>
        public bool IsFloating
        {
            // All three float properties read live state from the single FloatAction created in
            // Awake.
            get { return m_floatAction.IsRunning; }
        }

        /// <summary>
        /// The time the actor has been floating so far
        /// </summary>
        public float FloatingTime
        {
            get { return m_floatAction.Timer; }
        }

        /// <summary>
        /// The number of seconds an actor can float for
        /// </summary>
        public float FloatingDuration
        {
            // Duration is set to 2 s in Awake. StartFloat compares Timer with it to decide whether
            // a float can resume.
            get { return m_floatAction.Duration; }
        }

        #endregion

        #region Move
        /// <summary>
        /// Indicates whether the actor is moving at the moment.
        /// </summary>
        public bool IsMoving { get; protected set; }

        /// <summary>
        /// Whether the actor is grappled by a weapon
        /// </summary>
        public bool IsGrappled { get; private set; }

        /// <summary>
        /// Whether the actor is dodging
        /// </summary>
        public bool IsDodging
        {
            get
            {
                // Dodging lasts exactly as long as the dodge action runs; there is no separate
                // flag.
                return m_dodgeAction.IsRunning;
            }
        }

        #endregion

        #region External Forces

        /// <summary>
        /// The enum is used as flags. The default ~default(...) sets every bit, so a new actor is
        /// affected by all zone types until the mask is narrowed.
        /// </summary>
        [Header("External Forces")]
        /// <summary>
        /// The types of external forces the actor can be affected by
        /// </summary>
        [EnumFlag]
        public AbstractExternalForceZone.EExternalForceZoneType AffectedByExternalForceZones = ~default(AbstractExternalForceZone.EExternalForceZoneType);

        /// <summary>
        /// Returns the type of the external forces the actor can be affected by
        /// </summary>
        /// <returns></returns>
        public virtual AbstractExternalForceZone.EExternalForceZoneType GetAffectedByExternalForceZones
        {
            // checkExternalForceZone reads this virtual getter rather than the field, so
            // subclasses can change the mask at runtime, for example on an aegis change, and have
            // the re-check pick it up.
            get
            {
                return AffectedByExternalForceZones;
            }
        }

        /// <summary>
        /// Zones the actor is currently inside, whether or not their force applies; this is the set
        /// that checkExternalForceZones re-evaluates.
        /// </summary>
        private List<AbstractExternalForceZone> m_externalForceZones = new List<AbstractExternalForceZone>();
        /// <summary>
        /// Zones whose force is applied, mapped to the action that applies it. Entries are added
        /// and removed only by the apply event handler, and stopping the mapped action removes the
        /// force.
        /// </summary>
        private Dictionary<AbstractExternalForceZone, AbstractAction> m_appliedExternalForceZones = new Dictionary<AbstractExternalForceZone, AbstractAction>();
        /// <summary>
        /// Wall jump zones the actor overlaps, grouped by wall side.
        /// </summary>
        private Dictionary<WallJumpZone.EWallDirection, List<WallJumpZone>> m_wallJumpZones = new Dictionary<WallJumpZone.EWallDirection, List<WallJumpZone>>();
        /// <summary>
        /// Per-side wall jump state. It is cleared when a jump starts and filled by
        /// SetWallJumpEnabled.
        /// </summary>
        private Dictionary<WallJumpZone.EWallDirection, bool> m_wallJumpEnabled = new Dictionary<WallJumpZone.EWallDirection, bool>();
        /// <summary>
        /// Applied zones whose mode is Additive, kept in apply order for whatever combines their
        /// forces.
        /// </summary>
        private List<AbstractExternalForceZone> m_appliedAdditiveExternalForceZones = new List<AbstractExternalForceZone>();

        /// <summary>
        /// Gets the list of additive external force zones that are applied on this actor
        /// </summary>
        public List<AbstractExternalForceZone> AppliedAdditiveExternalForceZones
        {
            get
            {
                return m_appliedAdditiveExternalForceZones;
            }
        }

        /// <summary>
        /// Count of applied wind zones; a count rather than a bool so overlapping zones stay
        /// correct. For example, entering two wind zones gives 2, and leaving one leaves 1, so
        /// IsInsideWindZone stays true.
        /// </summary>
        private int m_windZoneCount;

        /// <summary>
        /// Indicates whether the actor is inside a wind zone
        /// </summary>
        public bool IsInsideWindZone
        {
            get
            {
                return m_windZoneCount > 0;
            }
        }

        /// <summary>
        /// Keep tracks of the override external force zones applied on this actor
        /// </summary>
        public bool HasOverrideExternalForceZonesApplied
        {
            get;
            private set;
        }

        /// <summary>
        /// Applied Override-mode zones. HasOverrideExternalForceZonesApplied mirrors whether this
        /// list is non-empty.
        /// </summary>
        private List<AbstractExternalForceZone> m_appliedOverrideExternalForceZones = new List<AbstractExternalForceZone>();

        /// <summary>
        /// Returns the list of override external forces zones applied on this actor
        /// </summary>
        public List<AbstractExternalForceZone> AppliedOverrideExternalForceZones
        {
            get
            {
                return m_appliedOverrideExternalForceZones;
            }
        }

        /// <summary>
        /// Count of applied treadmill zones, raised and lowered by the apply event handler.
        /// </summary>
        private int m_treadmillCount;

        /// <summary>
        /// Indicates whether the actor is currently on a treadmill
        /// </summary>
        public bool IsOnTreadmill
        {
            get
            {
                return m_treadmillCount > 0;
            }
        }

        /// <summary>
        /// Number of applied zones flagged JumpAsGrounded. While above 0, the jump Modifier does
        /// not mark an airborne jump as an air jump.
        /// </summary>
        private int m_externalForceJumpAsGroundedCount;

        /// <summary>
        /// Are jumps considered as grounded when this actor enters external force zones
        /// </summary>
        public bool ExternalForceJumpAsGrounded
        {
            get
            {
                return m_externalForceJumpAsGroundedCount > 0;
            }
        }

        /// <summary>
        /// Number of applied zones flagged ComboAsGrounded, exposed through
        /// ExternalForceComboAsGrounded.
        /// </summary>
        private int m_externalForceComboAsGroundedCount;

        /// <summary>
        /// Are combos considered as grounded when this actor enters external force zones
        /// </summary>
        public bool ExternalForceComboAsGrounded
        {
            get
            {
                return m_externalForceComboAsGroundedCount > 0;
            }
        }

        /// <summary>
        /// Quicksands the actor is inside, kept sorted by FallingVelocity from highest to lowest so
        /// index 0 is the fastest.
        /// </summary>
        private List<Quicksand> m_quicksands = new List<Quicksand>();

        /// <summary>
        /// Returns the quicksand with the hightest falling speed
        /// </summary>
        public Quicksand QuicksandWithHighestFallSpeed { get; private set; }

        /// <summary>
        /// Returns the number of quicksands in which the actor is inside
        /// </summary>
        public int QuicksandCount { get; private set; }

        /// <summary>
        /// Adds an external force zone the actor has entered.
        /// </summary>
        /// <param name="zone"></param>
        private void AddExternalForceZone(AbstractExternalForceZone zone)
        {
            // The zone is always remembered, even when it does not apply yet, so a later re-check
            // can apply it once the actor's state changes.
            m_externalForceZones.Add(zone);
            if (checkExternalForceZone(zone))
            {
                addAppliedExternalForceZone(zone);
            }
        }

        private void addAppliedExternalForceZone(AbstractExternalForceZone zone)
        {
            // A zone already in the applied dictionary is not started twice. The dictionary is
            // filled by the apply event handler, not here, so this guard relies on that handler
            // having run for a previous start.
            if (!m_appliedExternalForceZones.ContainsKey(zone))
            {
                ActorApplyExternalForceZoneAction action = ActionPool<ActorApplyExternalForceZoneAction>.GetAction();
                action.Target = this;
                action.Zone = zone;
                // Starting the action is expected to dispatch ActorExternalForceZoneApply;
                // onActorExternalForceZoneApplyEventHandler then records the zone, the action and
                // the counters.
                action.Start();
            }
        }

        /// <summary>
        /// Removes an external force zone the actor has exited.
        /// </summary>
        /// <param name="zone"></param>
        public void RemoveExternalForceZone(AbstractExternalForceZone zone)
        {
            // The zone is forgotten first and then its force is stopped, so a re-check can no
            // longer re-apply it.
            m_externalForceZones.Remove(zone);
            removeAppliedExternalForceZone(zone);
        }

        private void removeAppliedExternalForceZone(AbstractExternalForceZone zone)
        {
            AbstractAction action;
            if (m_appliedExternalForceZones.TryGetValue(zone, out action))
            {
                // Stopping the applying action dispatches the un-apply that the event handler uses
                // to undo counters and lists; a zone that was never applied is skipped.
                action.Stop();
            }
        }

        private void checkExternalForceZones()
        {
            // Each zone the actor is in is re-tested: it is applied if it now qualifies and
            // removed if it no longer does. This runs every physics step while jumping, on ground
            // changes and on aegis changes.
            for (int i = 0; i < m_externalForceZones.Count; ++i)
            {
                AbstractExternalForceZone zone = m_externalForceZones[i];

                if (checkExternalForceZone(zone))
                {
                    addAppliedExternalForceZone(zone);
                }
                else
                {
                    removeAppliedExternalForceZone(zone);
                }
            }
        }

        private bool checkExternalForceZone(AbstractExternalForceZone zone)
        {
            // The first filter is the zone type against the actor's mask. For example, a mask with
            // only Wind set rejects a Treadmill zone, and no further test runs.
            bool isAffected = (GetAffectedByExternalForceZones & zone.ZoneType) != 0;

            // Zones flagged CancelJump and actors without a gravity behaviour skip the jump and
            // direction refinements, so only the type mask decides for them.
            if (isAffected && !zone.CancelJump && Behaviour.Type == AbstractActorMovementBehaviour.EType.Gravity)
            {
                GravityActorMovementBehaviour behaviour = Behaviour as GravityActorMovementBehaviour;
                // A jump-checking zone is ignored while the actor is jumping and still rising,
                // that is, while the jump is about to apply or local vertical velocity is not
                // negative. Once it falls, the zone applies. A direction-checking zone is ignored
                // while grounded if its push points along gravity: with gravity (0,-1) and
                // direction (0,-1) the dot is 1, so it does not apply.
                isAffected = !((zone.CheckJumpNeeded && IsJumping && (behaviour.WillApplyJump || !(behaviour.LocalVelocity.y < 0.0f))))
                    && (!zone.CheckDirectionNeeded || (!IsGrounded || (IsGrounded && Vector3.Dot(zone.GetDirection(this), GravityDirection) <= 0.0f)));
            }

            return isAffected;
        }

        /// <summary>
        /// Called when an external force zone gets applied to or removed from an actor
        /// </summary>
        /// <param name="args"></param>
        private void onActorExternalForceZoneApplyEventHandler(PankapuEventArgs args)
        {
            // One event carries both apply and un-apply, told apart by e.Applied, and every actor
            // receives it, so the target test filters out other actors.
            ActorExternalForceZoneApplyEvent e = args.Event as ActorExternalForceZoneApplyEvent;
            if (e.Target == this)
            {
                AbstractExternalForceZone zone = e.Zone;
                bool isTreadmill = zone.ZoneType == AbstractExternalForceZone.EExternalForceZoneType.Treadmill;
                bool isWind = zone.ZoneType == AbstractExternalForceZone.EExternalForceZoneType.Wind;

                if (e.Applied)
                {
                    // Add throws on a duplicate key, so each zone must be applied at most once
                    // before being removed.
                    m_appliedExternalForceZones.Add(zone, e.Action);

                    if (isTreadmill)
                    {
                        m_treadmillCount++;
                    }
                    if (isWind)
                    {
                        // Treadmill and wind membership are counted by exact zone type, which
                        // keeps IsOnTreadmill and IsInsideWindZone correct for overlapping zones.
                        m_windZoneCount++;
                    }

                    // Zone lets the actor jump again from scratch
                    if (zone.ResetJumpCount)
                    {
                        // EndJump runs before the index reset, so the jump end is processed before
                        // the air jump count is given back.
                        EndJump();
                        CurrentAirJumpIndex = 0;
                    }

                    // The grounded-jump and grounded-combo effects are counted per zone and undone
                    // one by one on removal.
                    if (zone.JumpAsGrounded)
                    {
                        m_externalForceJumpAsGroundedCount++;
                    }
                    if (zone.ComboAsGrounded)
                    {
                        m_externalForceComboAsGroundedCount++;
                    }

                    // Mode decides which public list receives the zone; an unknown mode is logged
                    // and added to neither list.
                    switch (zone.Mode)
                    {
                        case AbstractExternalForceZone.EMode.Additive:
                            m_appliedAdditiveExternalForceZones.Add(zone);
                            break;
                        case AbstractExternalForceZone.EMode.Override:
                            m_appliedOverrideExternalForceZones.Add(zone);
                            // One override zone is enough to set the flag; it is recomputed from
                            // the list on removal.
                            HasOverrideExternalForceZonesApplied = true;
                            break;
                        default:
                            Debug.LogError("External force's mode not implemented");
                            break;
                    }
                }
                else
                {
                    // Removal mirrors the apply branch field by field, so each counter returns to
                    // its value before this zone applied.
                    m_appliedExternalForceZones.Remove(zone);

                    if (isTreadmill)
                    {
                        m_treadmillCount--;
                    }
                    if (isWind)
                    {
                        m_windZoneCount--;
                    }
                    if (zone.JumpAsGrounded)
                    {
                        m_externalForceJumpAsGroundedCount--;
                    }
                    if (zone.ComboAsGrounded)
                    {
                        m_externalForceComboAsGroundedCount--;
                    }

                    switch (zone.Mode)
                    {
                        case AbstractExternalForceZone.EMode.Additive:
                            m_appliedAdditiveExternalForceZones.Remove(zone);
                            break;
                        case AbstractExternalForceZone.EMode.Override:
                            m_appliedOverrideExternalForceZones.Remove(zone);
                            // The flag is derived from the remaining count, so leaving one of two
                            // override zones keeps it true.
                            HasOverrideExternalForceZonesApplied = m_appliedOverrideExternalForceZones.Count > 0;
                            break;
                        default:
                            Debug.LogError("External force's mode not implemented");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Called when an actor enters an external force zone
        /// </summary>
        /// <param name="args"></param>
        private void onActorEnterExternalForceZoneEventHandler(PankapuEventArgs args)
        {
            // Enter and exit events are broadcast; only the targeted actor updates its zone list.
            ActorEnterExternalForceZoneEvent e = args.Event as ActorEnterExternalForceZoneEvent;
            if (e.Target == this)
            {
                // Entering adds the zone and applies it at once if the current state allows.
                AddExternalForceZone(e.Zone);
            }
        }

        /// <summary>
        /// Called when an actor exits an external force zone
        /// </summary>
        /// <param name="args"></param>
        private void onActorExitExternalForceZoneEventHandler(PankapuEventArgs args)
        {
            ActorExitExternalForceZoneEvent e = args.Event as ActorExitExternalForceZoneEvent;
            if (e.Target == this)
            {
                RemoveExternalForceZone(e.Zone);
            }
        }
        #endregion

        #region Dodge

        private float m_lastDodgeTimer;

        #endregion

        /// <summary>
        /// Every action is created per actor here. Handlers and public methods later assume these
        /// fields are non-null, so they must not be used before Awake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            m_movementAction = new MovementAction(this);
            // The second MovementAction has IsChecking set, so CanMove can run validation through
            // it without touching the real movement action.
            m_movementCheckAction = new MovementAction(this);
            m_movementCheckAction.IsChecking = true;
            m_dodgeAction = new DodgeAction(this);
            m_dodgeAction.ActionPointsCost = DodgeActionPointsCost;
            m_jumpAction = new JumpStartAction(this);
            m_floatAction = new FloatAction();
            m_floatAction.Target = this;
            // Fixed float length of 2 s. StartFloat compares the action's Timer with this value to
            // resume a partial float.
            m_floatAction.Duration = 2.0f;
            m_throwAction = new ActorThrowAction();
            m_throwAction.Target = this;

            // Initial state is idle, on no jump, with no air jumps allowed; subclasses or other
            // code can raise MaxAirJump later.
            IsJumping = false;
            MaxAirJump = 0;
            IsMoving = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Every applied zone's action is stopped so the force no longer acts once the actor is
            // gone; the collections are then released.
            foreach (KeyValuePair<AbstractExternalForceZone, AbstractAction> pair in m_appliedExternalForceZones)
            {
                pair.Value.Stop();
            }
            m_appliedExternalForceZones = null;
            m_movementAction = null;
            m_movementCheckAction = null;
            m_dodgeAction = null;
            m_jumpAction = null;
            m_floatAction = null;
            m_throwAction = null;
            Behaviour = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Aegis changes are only listened for on actors implementing IAegisActor; OnDisable
            // mirrors this check so the handler is removed exactly when it was added.
            if (this is IAegisActor)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Condition, onAegisChangeApplyEventHandler);
            }
            // Every registration here has a matching removal in OnDisable with the same event type
            // and priority. A handler added here without its removal stays subscribed to the
            // singleton dispatcher after the actor is disabled.
            EventDispatcher.Singleton.addEventHandler(EEventType.ActorExternalForceZoneApply, EventDispatcher.EPriority.Indicator, onActorExternalForceZoneApplyEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.ActorEnterExternalForceZone, EventDispatcher.EPriority.Indicator, onActorEnterExternalForceZoneEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.ActorExitExternalForceZone, EventDispatcher.EPriority.Indicator, onActorExitExternalForceZoneEventHandler);
            // The jump start handler is registered at three priorities and switches on
            // args.Priority, so it validates, then fills in wall or air jump details, then commits
            // state.
            EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Modifier, OnJumpStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Indicator, OnJumpStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.JumpEnd, EventDispatcher.EPriority.Validator, OnJumpEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.JumpEnd, EventDispatcher.EPriority.Indicator, OnJumpEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Indicator, OnMovementStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.MovementEnd, EventDispatcher.EPriority.Validator, OnMovementEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.MovementEnd, EventDispatcher.EPriority.Indicator, OnMovementEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, OnAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Indicator, OnBlockStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Indicator, OnSpawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Indicator, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Validator, OnDodgeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Indicator, OnDodgeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, OnDizzinessStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Modifier, OnWeaponGrappleTryEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Validator, OnWeaponGrappleActorStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Indicator, OnWeaponGrappleActorStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorEnd, EventDispatcher.EPriority.Indicator, OnWeaponGrappleActorEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Indicator, onGroundChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Condition, OnCutSceneStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.QuicksandEnter, EventDispatcher.EPriority.Indicator, onQuicksandEnterEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.QuicksandExit, EventDispatcher.EPriority.Indicator, onQuicksandExitEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.GravityDirectionChange, EventDispatcher.EPriority.Validator, onGravityDirectionChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.GravityDirectionChange, EventDispatcher.EPriority.Indicator, onGravityDirectionChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.GravityCircleChange, EventDispatcher.EPriority.Indicator, onGravityCircleChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.GravitySwitchZoneEnter, EventDispatcher.EPriority.Indicator, onGravitySwitchZoneEnterEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.GravitySwitchZoneExit, EventDispatcher.EPriority.Indicator, onGravitySwitchZoneExitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Removals mirror the registrations in OnEnable one for one, including the conditional
            // aegis handler.
            if (this is IAegisActor)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Condition, onAegisChangeApplyEventHandler);
            }
            EventDispatcher.Singleton.removeEventHandler(EEventType.ActorExternalForceZoneApply, EventDispatcher.EPriority.Indicator, onActorExternalForceZoneApplyEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.ActorEnterExternalForceZone, EventDispatcher.EPriority.Indicator, onActorEnterExternalForceZoneEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.ActorExitExternalForceZone, EventDispatcher.EPriority.Indicator, onActorExitExternalForceZoneEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Modifier, OnJumpStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Indicator, OnJumpStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.JumpEnd, EventDispatcher.EPriority.Validator, OnJumpEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.JumpEnd, EventDispatcher.EPriority.Indicator, OnJumpEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Indicator, OnMovementStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.MovementEnd, EventDispatcher.EPriority.Validator, OnMovementEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.MovementEnd, EventDispatcher.EPriority.Indicator, OnMovementEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, OnAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Indicator, OnBlockStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Indicator, OnSpawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Indicator, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Validator, OnDodgeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Indicator, OnDodgeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, OnDizzinessStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Modifier, OnWeaponGrappleTryEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Validator, OnWeaponGrappleActorStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Indicator, OnWeaponGrappleActorStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorEnd, EventDispatcher.EPriority.Indicator, OnWeaponGrappleActorEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Indicator, onGroundChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Condition, OnCutSceneStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.QuicksandEnter, EventDispatcher.EPriority.Indicator, onQuicksandEnterEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.QuicksandExit, EventDispatcher.EPriority.Indicator, onQuicksandExitEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.GravityDirectionChange, EventDispatcher.EPriority.Validator, onGravityDirectionChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.GravityDirectionChange, EventDispatcher.EPriority.Indicator, onGravityDirectionChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.GravityCircleChange, EventDispatcher.EPriority.Indicator, onGravityCircleChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.GravitySwitchZoneEnter, EventDispatcher.EPriority.Indicator, onGravitySwitchZoneEnterEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.GravitySwitchZoneExit, EventDispatcher.EPriority.Indicator, onGravitySwitchZoneExitEventHandler);
        }

        #region Tick

        /// <summary>
        /// Whether the actor is ready to do a physic run
        /// </summary>
        public override bool HasPhysicRun
        {
            // Movable actors always take part in physics runs.
            get { return true; }
        }

        /// <summary>
        /// Function calls every fixed updates
        /// </summary>
        public override void PhysicRun()
        {
            // The base physics run goes first, so base state is updated before the behaviour moves
            // the actor.
            base.PhysicRun();

            // Dodge cooldown timer
            m_lastDodgeTimer += Time.deltaTime;

            // Execute movement behaviour
            if ((!IsSpawning || !SpawnDisableBehaviour)
                && (!IsDespawning || !DespawnDisableBehaviour))
            {
                // While jumping, zones are re-tested every step, because checkExternalForceZone
                // depends on whether the actor is still rising: a jump-checking zone starts
                // applying once it falls.
                if (IsJumping)
                {
                    this.checkExternalForceZones();
                }
                Behaviour.Execute();
            }

        }
        #endregion

        #region Spawn
        /// <summary>
        /// Gravity switch zones are re-checked as spawning ends, so the actor takes the gravity of
        /// any switch zone it spawned inside.
        /// </summary>
        protected override void onSpawnEndIndicatorImpl()
        {
            base.onSpawnEndIndicatorImpl();
            CheckGravityZones();
        }

        /// <summary>
        /// Whether the actor is spawning without his spawn behaviour
        /// </summary>
        public bool SpawnDisableBehaviour { get; private set; }
        #endregion

        #region Despawn

        /// <summary>
        /// Whether the actor is despawning without his despawn behaviour
        /// </summary>
        public bool DespawnDisableBehaviour { get; private set; }

        /// <summary>
        /// A despawning actor stops dodging and floating on top of the base despawn handling.
        /// </summary>
        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);
            EndDodge();
            EndFloat();
        }
        #endregion

        #region Movement
        /// <summary>
        /// m_movementAction performs the real start and stop; m_movementCheckAction only runs the
        /// MovementStart checks.
        /// </summary>
        private MovementAction m_movementAction;
        private MovementAction m_movementCheckAction;

        /// <summary>
        /// Check if the actor can move
        /// </summary>
        public bool CanMove()
        {
            // The check action's Start result answers whether movement would be accepted,
            // presumably false when a validator such as the one in OnMovementStartEventHandler
            // cancels it.
            return m_movementCheckAction.Start();
        }

        /// <summary>
        /// Tells the actor to start his movement
        /// </summary>
        public void StartMovement()
        {
            // The outcome is not returned; IsMoving becomes true only if the MovementStart
            // Indicator runs.
            m_movementAction.Start();
        }

        /// <summary>
        /// Tells the actor to stop his movement
        /// </summary>
        public void EndMovement()
        {
            m_movementAction.Stop();
        }

        /// <summary>
        /// Called on start of a movement.
        /// </summary>
        /// <param name="args"></param>
        private void OnMovementStartEventHandler(PankapuEventArgs args)
        {
            // Movement events are broadcast to every actor, so only the target reacts.
            MovementStartEvent e = args.Event as MovementStartEvent;
            if (e.Target == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // Cancel movement if it's already moving
                        if (IsMoving)
                        {
                            e.IsCancelled = true;
                        }

                        // Cancel movement if actor is blocking
                        if (IsBlocking)
                        {
                            e.IsCancelled = true;
                        }

                        // Cancel movement if actor is dizzy
                        if (IsDizzy)
                        {
                            e.IsCancelled = true;
                        }

                        // Cancel movement if actor is not in game
                        if (!IsInGame)
                        {
                            e.IsCancelled = true;
                        }
                        break;
                    case EventDispatcher.EPriority.Indicator:
                        // Start the movement
                        IsMoving = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Called on end of a movement.
        /// </summary>
        /// <param name="args"></param>
        private void OnMovementEndEventHandler(PankapuEventArgs args)
        {
            MovementEndEvent e = args.Event as MovementEndEvent;
            if (e.Target == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // Cancel movement end if it's not moving
                        if (!IsMoving)
                        {
                            e.IsCancelled = true;
                        }
                        break;
                    case EventDispatcher.EPriority.Indicator:
                        // Stop the movement
                        IsMoving = false;
                        break;
                }
            }
        }

        protected override void orientationValidationImpl(OrientationEvent e)
        {
            base.orientationValidationImpl(e);
            // While a wall jump is enabled on either side, orientation changes are refused, so the
            // actor keeps facing as it was when it was snapped to the wall.
            if (GetWallJumpEnabled())
            {
                e.IsCancelled = true;
            }
        }
        #endregion

        #region Jump
        /// <summary>
        /// One JumpStartAction is reused for checks and real jumps; IsChecking switches it between
        /// the two.
        /// </summary>
        private JumpStartAction m_jumpAction;
        public bool CanJump()
        {
            // CanJump leaves IsChecking true. StartJump(bool) sets it back to false, so a real
            // jump does not inherit the check mode.
            m_jumpAction.IsChecking = true;
            return m_jumpAction.Start();
        }
        /// <summary>
        /// Starts the jump process.
        /// </summary>
        /// <param name="forceHoldJump">Tells whether the jump should hold its force until the entity reaches its maximum jump height.</param>
        public void StartJump(bool forceHoldJump = false)
        {
            m_jumpAction.IsChecking = false;
            // ForceHoldJump is stored on the shared action, so it stays as set for later starts
            // that do not change it.
            m_jumpAction.ForceHoldJump = forceHoldJump;
            m_jumpAction.Start();
        }

        public void StartJump(Vector2 parabolaTopPosition, float parabolaTargetDisplacement)
        {
            // This overload sets a target parabola on the shared action and starts it without
            // touching IsChecking or ForceHoldJump, so those keep whatever values the last calls
            // left.
            m_jumpAction.ParabolaTopPosition = parabolaTopPosition;
            m_jumpAction.ParabolaTargetDisplacement = parabolaTargetDisplacement;
            m_jumpAction.Start();
        }

        /// <summary>
        /// Ends the jump process.
        /// </summary>
        public void EndJump()
        {
            // A new JumpEndAction is created on each call. When the actor is not jumping, the
            // JumpEnd validator cancels it, so calling EndJump defensively changes nothing.
            JumpEndAction action = new JumpEndAction(this);
            action.Start();
        }

        /// <summary>
        /// Called on start of a jump.
        /// </summary>
        /// <param name="args"></param>
        private void OnJumpStartEventHandler(PankapuEventArgs args)
        {
            JumpStartEvent e = args.Event as JumpStartEvent;
            if (e.Target == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // Cancel jump if it's already jumping or if it's not grounded
                        // if the Actor is not set to allow jump when not grounded,
                        // unless air jumps remain
                        if ((IsJumping
                            || (!AllowJumpIfNotGrounded
                                && !IsGrounded
                                && m_timeWithoutGround > 0.15f
                                && !GetWallJumpEnabled()))
                            && CurrentAirJumpIndex >= MaxAirJump)
                        {
                            e.IsCancelled = true;
                        }

                        // Cancel jump if the jumper is on deadly FakeGround such as traps
                        if (IsGrounded && FakeGround && FakeGroundIsLethal)
                        {
                            e.IsCancelled = true;
                        }

                        // Cancel jump if it's locked
                        if (BlockLockJump)
                        {
                            e.IsCancelled = true;
                        }

                        // Cancel jump if actor is dizzy
                        if (IsDizzy)
                        {
                            e.IsCancelled = true;
                        }

                        // Cancel jump if not in game
                        if (!IsInGame)
                        {
                            e.IsCancelled = true;
                        }
                        break;
                    case EventDispatcher.EPriority.Modifier:
                        // Left is checked before Right, so if both sides were enabled the jump is
                        // reported as from the left wall.
                        if (GetWallJumpEnabled(WallJumpZone.EWallDirection.Left))
                        {
                            e.FromWallJump = true;
                            e.FromWallJumpDirection = WallJumpZone.EWallDirection.Left;
                        }
                        else if (GetWallJumpEnabled(WallJumpZone.EWallDirection.Right))
                        {
                            e.FromWallJump = true;
                            e.FromWallJumpDirection = WallJumpZone.EWallDirection.Right;
                        }
                        else
                        {
                            // A jump is an air jump when the actor is already jumping, or when it
                            // has been off the ground for more than 0.15 s and no applied zone
                            // grants grounded jumps. A wall jump never counts as an air jump.
                            e.AirJump = IsJumping || (!IsGrounded && !ExternalForceJumpAsGrounded && m_timeWithoutGround > 0.15f);
                        }
                        break;
                    case EventDispatcher.EPriority.Indicator:
                        // Start the jump
                        IsJumping = true;
                        // Starting any jump clears both wall jump flags, so the actor leaves the
                        // wall and can turn and attack again.
                        SetWallJumpEnabled(false);

                        if (e.AirJump)
                        {
                            // Only air jumps use up an air jump; the index is given back on
                            // landing, by a ResetJumpCount zone or when clinging to a wall.
                            CurrentAirJumpIndex++;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Called on end of a jump.
        /// </summary>
        /// <param name="args"></param>
        private void OnJumpEndEventHandler(PankapuEventArgs args)
        {
            JumpEndEvent e = args.Event as JumpEndEvent;
            if (e.Target == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // Cancel jump end event if the actor isn't jumping.
                        if (!IsJumping)
                        {
                            e.IsCancelled = true;
                        }
                        break;
                    case EventDispatcher.EPriority.Indicator:
                        // Tells that the jump is over.
                        IsJumping = false;
                        break;
                }
            }
        }

        #endregion

        #region Dodge

        /// <summary>
        /// Single dodge action reused for every dodge; its action point cost comes from the
        /// inspector at Awake.
        /// </summary>
        private DodgeAction m_dodgeAction;

        public void StartDodge(bool goForward)
        {
            // The direction is stored on the action before starting, because DodgeStart validation
            // may still cancel the start.
            m_dodgeAction.GoForward = goForward;
            m_dodgeAction.Start();
        }

        /// <summary>
        /// Tells the actor to stop dodging
        /// </summary>
        public void EndDodge()
        {
            // Stopping is also used by despawn and cutscene code, so it must be harmless when no
            // dodge is running.
            m_dodgeAction.Stop();
        }

        /// <summary>
        /// Called when the actor is about to dodge
        /// </summary>
        /// <param name="args"></param>
        private void OnDodgeStartEventHandler(PankapuEventArgs args)
        {
            DodgeStartEvent e = args.Event as DodgeStartEvent;
            // Dodge events identify the actor through e.Actor rather than e.Target.
            if (e.Actor == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // Cancel dodge if the actor is dizzyy
                        if (IsDizzy)
                        {
                            e.IsCancelled = true;
                        }

                        // Cancel dodge if the actor is not in game
                        if (!IsInGame)
                        {
                            e.IsCancelled = true;
                        }

                        // Without AllowDodgeIfNotGrounded, a dodge needs the actor on the ground
                        // and not in a jump; a grounded actor whose jump has not ended yet is also
                        // refused.
                        if (!AllowDodgeIfNotGrounded
                            && (!IsGrounded || IsJumping))
                        {
                            e.IsCancelled = true;
                        }

                        // Cooldown check: with DodgeCooldown 1.0 and 0.4 s since the last dodge,
                        // the dodge is cancelled. It is accepted once m_lastDodgeTimer reaches
                        // 1.0.
                        if (m_lastDodgeTimer < DodgeCooldown)
                        {
                            e.IsCancelled = true;
                        }
                        break;
                    case EventDispatcher.EPriority.Indicator:
                        // The cooldown restarts only when a dodge really starts, not when it is
                        // cancelled.
                        m_lastDodgeTimer = 0.0f;
                        break;
                }
            }
        }
        #endregion

        #region Float
        /// <summary>
        /// Tells the actor to float
        /// </summary>
        public void StartFloat()
        {
            // A float resumes where it stopped only when resuming is armed and time remains. For
            // example, after 1.5 s of floating and a release, the next StartFloat in the air
            // starts at 1.5, leaving 0.5 s of the 2 s. After landing clears m_resumeFloat, it
            // starts at 0.
            m_floatAction.TimeElapsed = m_resumeFloat && m_floatAction.Timer < m_floatAction.Duration ? m_floatAction.Timer : 0.0f;
            m_floatAction.Start();
            // Resuming is armed only when the float really started, so a refused start does not
            // arm it.
            if (m_floatAction.IsRunning)
            {
                m_resumeFloat = true;
            }
        }

        /// <summary>
        /// Tells the actor to stop flotting
        /// </summary>
        public void EndFloat()
        {
            // Stopping keeps the action's Timer, which lets the next StartFloat resume from it
            // before the actor lands.
            m_floatAction.Stop();
        }

        private FloatAction m_floatAction;
        /// <summary>
        /// Set when a float starts and cleared when the actor lands, in onGroundChangeEventHandler.
        /// While set, floats share one time budget per airborne phase.
        /// </summary>
        private bool m_resumeFloat;

        #endregion

        #region Throw

        /// <summary>
        /// Single reusable throw action; StartThrow reconfigures it for each throw.
        /// </summary>
        private ActorThrowAction m_throwAction;

        /// <summary>
        /// Starts the throw process
        /// </summary>
        /// <param name="power">The power of the force applied to throw the Actor.</param>
        /// <param name="angleInRadians">The angle of the force applied to throw the Actor.</param>
        /// <param name="stopWhenGrounded">Indicates whether or not the throw should stop automatically when the Actor touches the ground.</param>
        /// <param name="duration">The maximum duration of the throw in seconds.</param>
        public void StartThrow(float power, float angleInRadians, bool stopWhenGrounded, float duration = 0.0f)
        {
            // The running throw is stopped before the parameters are overwritten, so the old throw
            // finishes its stop with its own settings and only one throw runs at a time.
            if (m_throwAction.IsRunning)
            {
                // Throw is already running, force it to stop to launch a new one.
                m_throwAction.Stop();
            }

            m_throwAction.Power = power;
            m_throwAction.Angle = angleInRadians;
            m_throwAction.StopWhenGrounded = stopWhenGrounded;
            m_throwAction.Duration = duration;
            m_throwAction.Start();
        }

        /// <summary>
        /// Stops the throw process
        /// </summary>
        public void StopThrow()
        {
            m_throwAction.Stop();
        }

        #endregion

        #region Dizzyness
        /// <summary>
        /// Called when the actor get stunned
        /// </summary>
        /// <param name="args"></param>
        private void OnDizzinessStartEventHandler(PankapuEventArgs args)
        {
            // Dizziness stops movement at Condition priority, and the movement validator keeps
            // refusing new movement while IsDizzy holds.
            DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;
            if (e.Actor == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Condition:
                        EndMovement();
                        break;
                }
            }
        }
        #endregion

        #region Attack

        protected override void onAttackStartValidatorImpl(AttackStartEvent e)
        {
            base.onAttackStartValidatorImpl(e);
            // Attacks are refused while clinging to a wall, in addition to the base class rules.
            if (this.GetWallJumpEnabled())
            {
                e.IsCancelled = true;
            }
        }

        /// <summary>
        /// Called when the actor start an attack
        /// </summary>
        /// <param name="args"></param>
        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // Attack events are matched through the weapon owner, so only attacks by this actor
            // are handled.
            if (e.Weapon.Owner == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Condition:
                        // The current combo decides whether the attack also stops walking.
                        if (e.Weapon.CurrentCombo.LockMovement)
                        {
                            EndMovement();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Called when the actor start an attack preperation
        /// </summary>
        /// <param name="args"></param>
        private void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent e = args.Event as AttackPreparationStartEvent;
            if (e.Weapon.Owner == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // A preparation that must be made on the ground is refused in the air; the
                        // Condition branch then handles movement locking only for preparations
                        // that got through.
                        if (e.Weapon.Preparation.MustBeGrounded && !IsGrounded)
                        {
                            e.IsCancelled = true;
                        }
                        break;

                    case EventDispatcher.EPriority.Condition:
                        if (e.Weapon.Preparation.LockMovement)
                        {
                            EndMovement();
                        }
                        break;
                }
            }
        }
        #endregion

        #region Block
        /// <summary>
        /// Called when the actor start a block sequence
        /// </summary>
        /// <param name="args"></param>
        private void OnBlockStartEventHandler(PankapuEventArgs args)
        {
            BlockStartEvent e = args.Event as BlockStartEvent;
            if (e.Actor == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // Cancel block if actor is not grounded
                        if (!IsGrounded || IsJumping)
                        {
                            e.IsCancelled = true;
                        }
                        break;
                    case EventDispatcher.EPriority.Indicator:
                        // Disable movement
                        EndMovement();
                        break;
                }
            }
        }

        #endregion
        #region Quicksand

        private void onQuicksandEnterEventHandler(PankapuEventArgs args)
        {
            QuicksandEnterEvent e = args.Event as QuicksandEnterEvent;
            if (this.Equals(e.Target))
            {
                // Only the first quicksand entered snaps the actor. Its world y is set just under
                // the quicksand collider's top, for example top 5.0 gives y 4.99; the x and z
                // parts of the position are kept.
                if (QuicksandCount == 0)
                {
                    Vector3 position = Position;
                    position.y = e.Source.PositionCollider.bounds.max.y - 0.01f;
                    Position = position;
                }

                // Each insertion re-sorts the list from highest to lowest FallingVelocity. With
                // velocities 2 and 5, 5 comes first and becomes QuicksandWithHighestFallSpeed.
                m_quicksands.Add(e.Source);
                m_quicksands.Sort(delegate (Quicksand x, Quicksand y)
                {
                    return y.FallingVelocity.CompareTo(x.FallingVelocity);
                });
                QuicksandWithHighestFallSpeed = m_quicksands[0];
                // QuicksandCount counts enter events, while the list holds the quicksands
                // themselves; they stay equal as long as every enter has a matching exit.
                QuicksandCount++;
            }
        }

        private void onQuicksandExitEventHandler(PankapuEventArgs args)
        {
            QuicksandExitEvent e = args.Event as QuicksandExitEvent;
            if (this.Equals(e.Target))
            {
                QuicksandCount--;
                // If the quicksand being left was the actor's ground, the ground is dropped, so
                // the actor does not stay grounded on sand it no longer touches.
                if (Ground == e.Source.gameObject)
                {
                    ClearGround();
                }

                // List.Remove keeps the order of the rest, so index 0 is still the fastest
                // remaining quicksand without re-sorting.
                m_quicksands.Remove(e.Source);
                if (m_quicksands.Count > 0)
                {
                    QuicksandWithHighestFallSpeed = m_quicksands[0];
                }
                else
                {
                    QuicksandWithHighestFallSpeed = null;
                }
            }
        }
        #endregion

        #region Jump Behaviours

        /// <summary>
        /// Called when the gravity direction of the actor changes.
        /// </summary>
        /// <param name="args"></param>
        void onGravityDirectionChangeEventHandler(PankapuEventArgs args)
        {
            GravityDirectionChangeEvent e = args.Event as GravityDirectionChangeEvent;
            if (this.Equals(e.Target))
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // A change to the current direction is cancelled, so ground and vertical
                        // velocity are only reset on a real change.
                        if (e.Direction == this.GravityDirection)
                        {
                            e.IsCancelled = true;
                        }
                        break;
                    case EventDispatcher.EPriority.Indicator:
                        // After the direction changes, the old ground no longer applies and the
                        // vertical velocity in the old local frame is dropped. Horizontal local
                        // velocity is kept, so the actor keeps its sideways motion.
                        GravityDirection = e.Direction;
                        ClearGround();
                        Behaviour.LocalVelocity = new Vector2(Behaviour.LocalVelocity.x, 0.0f);
                        break;
                }
            }
        }

        void onGravityCircleChangeEventHandler(PankapuEventArgs args)
        {
            GravityCircleChangeEvent e = args.Event as GravityCircleChangeEvent;
            if (this.Equals(e.Target))
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Indicator:
                        // A new gravity circle gets the same reset as a direction change: ground
                        // cleared and local vertical velocity zeroed.
                        ClearGround();
                        Behaviour.LocalVelocity = new Vector2(Behaviour.LocalVelocity.x, 0.0f);
                        break;
                }
            }
        }


        void onGravitySwitchZoneEnterEventHandler(PankapuEventArgs args)
        {
            GravitySwitchZoneEnterEvent e = args.Event as GravitySwitchZoneEnterEvent;
            if (this.Equals(e.Target))
            {
                // Switch zones are kept in entry order, and the last one entered decides gravity
                // in CheckGravityZones.
                m_gravitySwitchZones.Add(e.Source);
                CheckGravityZones();
            }
        }


        void onGravitySwitchZoneExitEventHandler(PankapuEventArgs args)
        {
            GravitySwitchZoneExitEvent e = args.Event as GravitySwitchZoneExitEvent;
            if (this.Equals(e.Target))
            {
                // On exit the zone is removed and gravity is re-derived, falling back to the
                // previous zone or to the defaults.
                m_gravitySwitchZones.Remove(e.Source);
                CheckGravityZones();
            }
        }

        /// <summary>
        /// Gravity switch zones the actor is inside, oldest first.
        /// </summary>
        List<GravitySwitchZone> m_gravitySwitchZones = new List<GravitySwitchZone>();

        /// <summary>
        /// Rebuilds the desired gravity from the behaviour's defaults, applies the most recent
        /// switch zone over them, and fires change actions only for values that differ. For
        /// example, entering zone A then zone B makes B govern; leaving B returns to A; leaving A
        /// returns to the defaults.
        /// </summary>
        public void CheckGravityZones()
        {
            if (Behaviour.Type == AbstractActorMovementBehaviour.EType.Gravity)
            {
                GravityActorMovementBehaviour behaviour = Behaviour as GravityActorMovementBehaviour;

                // Starting from the default direction means leaving every zone restores normal
                // gravity.
                Vector2 gravityDirection = behaviour.DefaultGravityDirection;

                // The circle settings are considered only when the gravity sub-behaviour is a
                // circle one; otherwise just the direction is managed.
                CircleGravityBehaviour circleGravityBehaviour = behaviour.GravityBehaviour as CircleGravityBehaviour;
                CircleCollider2D circleCollider = null;
                Transform circleColliderTransform = null;
                bool inside = false;

                if (circleGravityBehaviour)
                {
                    circleCollider = circleGravityBehaviour.DefaultCircleCollider;
                    circleColliderTransform = circleGravityBehaviour.DefaultCircleColliderTransform;
                    inside = circleGravityBehaviour.DefaultInsideCircle;
                }

                // Actors not affected by gravity switches keep the defaults even while inside
                // zones.
                if (AffectedByGravitySwitch)
                {
                    if (m_gravitySwitchZones.Count > 0)
                    {
                        GravitySwitchZone switchZone = m_gravitySwitchZones[m_gravitySwitchZones.Count - 1];

                        // A zone may change the direction, the circle or both; anything it does
                        // not change keeps its default value, not the value of an older zone.
                        if (switchZone.ChangeGravityDirection)
                        {
                            gravityDirection = switchZone.GravityDirection;
                        }

                        if (switchZone.ChangeCircleCollider)
                        {
                            circleCollider = switchZone.CircleCollider;
                            circleColliderTransform = switchZone.CircleColliderTransform;
                            inside = switchZone.InsideCircle;
                        }
                    }
                }
                

                // The change goes through a pooled action, so the GravityDirectionChange
                // validators and indicators run, including onGravityDirectionChangeEventHandler
                // here.
                if (gravityDirection != GravityDirection)
                {
                    GravityDirectionChangeAction gravityAction = ActionPool<GravityDirectionChangeAction>.GetAction();
                    gravityAction.Target = this;
                    gravityAction.Direction = gravityDirection;
                    gravityAction.Start();
                }

                if (circleGravityBehaviour)
                {
                    // Any difference among collider, collider transform or inside flag triggers
                    // one change carrying both the old and the new values.
                    if (circleCollider != circleGravityBehaviour.CircleCollider
                        || circleColliderTransform != circleGravityBehaviour.CircleColliderTransform
                        || inside != circleGravityBehaviour.InsideCircle)
                    {
                        GravityCircleChangeAction gravityCircleChangeAction = ActionPool<GravityCircleChangeAction>.GetAction();
                        gravityCircleChangeAction.Target = this;

                        gravityCircleChangeAction.PreviousCollider = circleGravityBehaviour.CircleCollider;
                        gravityCircleChangeAction.PreviousColliderTransform = circleGravityBehaviour.CircleColliderTransform;
                        gravityCircleChangeAction.PreviousInside = circleGravityBehaviour.InsideCircle;

                        gravityCircleChangeAction.Collider = circleCollider;
                        gravityCircleChangeAction.ColliderTransform = circleColliderTransform;
                        gravityCircleChangeAction.Inside = inside;
                        gravityCircleChangeAction.Start();
                    }
                }
            }
           
        }
        #endregion

        private void onAegisChangeApplyEventHandler(PankapuEventArgs args)
        {
            AegisChangeApplyEvent e = args.Event as AegisChangeApplyEvent;
            if (e.Target == this)
            {
                // An aegis change can alter which zones affect the actor, so external force zones
                // and gravity zones are re-evaluated, and wall jumping is dropped when wall zones
                // no longer apply.
                checkExternalForceZones();
                CheckGravityZones();
                if (!AffectedByWallZone)
                {
                    SetWallJumpEnabled(false);
                }
            }
        }

        void OnSpawnStartEventHandler(PankapuEventArgs args)
        {
            SpawnStartEvent e = args.Event as SpawnStartEvent;
            if (e.Target == this)
            {
                // Without a spawn type the behaviour stays active during spawning.
                if (e.SpawnType != null)
                {
                    SpawnDisableBehaviour = e.SpawnType.DisableBehaviour;
                }
                else
                {
                    SpawnDisableBehaviour = false;
                }
            }
        }

        void OnDespawnStartEventHandler(PankapuEventArgs args)
        {
            DespawnStartEvent e = args.Event as DespawnStartEvent;
            if (e.Target == this)
            {
                // Any dodge is stopped as despawning starts, before the despawn flag is recorded.
                m_dodgeAction.Stop();
                if (e.DespawnType != null)
                {

                    DespawnDisableBehaviour = e.DespawnType.DisableBehaviour;
                }
                else
                {
                    // Unlike spawning, a despawn without a type disables the behaviour by default,
                    // so PhysicRun stops executing it and moving ground stops affecting the actor.
                    DespawnDisableBehaviour = true;
                }
            }
        }

        void OnLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;
            switch (args.Priority)
            {
                case EventDispatcher.EPriority.Condition:
                    if (e.Target.Equals(this))
                    {
                        // Life point changes are only read at Condition priority; an actor found
                        // dead there stops moving and ends its jump.
                        if (IsDead)
                        {
                            EndMovement();
                            EndJump();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when something is trying to grapple the actor
        /// </summary>
        /// <param name="args"></param>
        void OnWeaponGrappleTryEventHandler(PankapuEventArgs args)
        {
            WeaponGrappleTryEvent e = args.Event as WeaponGrappleTryEvent;
            // Grapple attempts may target several actors; this one reacts only if listed.
            if (e.Targets.Contains(this))
            {
                // Check if the actor can be grappled
                if (IsBlocking)
                {
                    // Check if the attacker is on the front side
                    Actor grappler = e.Weapon.Owner;
                    // A block stops the grapple when it covers both sides or when the grappler is
                    // in front. For example, a grappler at x 2 and this actor at x 5 looking left
                    // is in front, so the grapple is blocked.
                    if (BlockBothSide
                        || ((grappler.Position.x < Position.x && !LookingToTheRight)
                            || (grappler.Position.x > Position.x && LookingToTheRight)))
                    {
                        e.IsBlocked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Called when an actor succesfully grapple the actor
        /// </summary>
        /// <param name="args"></param>
        void OnWeaponGrappleActorStartEventHandler(PankapuEventArgs args)
        {
            WeaponGrappleActorStartEvent e = args.Event as WeaponGrappleActorStartEvent;
            if (e.Target == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // A second grapple on an already grappled actor is refused.
                        if (IsGrappled)
                        {
                            e.IsCancelled = true;
                        }
                        break;
                    case EventDispatcher.EPriority.Indicator:
                        IsGrappled = true;
                        // End jump to allow a forced jump on the actor that cannot interrupt
                        EndJump();
                        // The grapple event itself decides whether the actor loses its ground.
                        if (e.ClearGround)
                        {
                            ClearGround();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Called when an actor succesfully ended the grapple of the actor
        /// </summary>
        /// <param name="args"></param>
        void OnWeaponGrappleActorEndEventHandler(PankapuEventArgs args)
        {
            WeaponGrappleActorEndEvent e = args.Event as WeaponGrappleActorEndEvent;
            if (e.Target == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Indicator:
                        // Ending a grapple has no validation; the flag is simply cleared.
                        IsGrappled = false;
                        break;
                }
            }
        }

        private void onGroundChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent e = args.Event as GroundChangeEvent;
            if (this.Equals(e.Target))
            {
                // Landing is handled in two passes: Indicator resets air jumps and the float
                // resume flag, and the later Condition pass ends the jump and re-checks zones.
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Indicator:
                        // Landing during a jump gives back every air jump. This runs at Indicator,
                        // before the Condition phase ends the jump.
                        if (IsGrounded && IsJumping)
                        {
                            CurrentAirJumpIndex = 0;
                        }

                        if (IsGrounded)
                        {
                            // Any landing disarms float resuming, so the next float after touching
                            // ground gets the full duration.
                            m_resumeFloat = false;
                        }
                        break;

                    case EventDispatcher.EPriority.Condition:
                        // The jump is ended only when the actor lands while jumping; merely losing
                        // ground does not end it.
                        if (IsGrounded && IsJumping)
                        {
                            EndJump();
                        }
                        // Zones are re-checked on every ground change, since direction-checking
                        // zones depend on being grounded.
                        checkExternalForceZones();
                        break;
                }

            }
        }

        void OnCutSceneStartEventHandler(PankapuEventArgs args)
        {
            CutSceneStartEvent e = args.Event as CutSceneStartEvent;
            // Cutscene targets are keys of a dictionary; only listed actors stop their actions.
            if (e.TargetedActors.ContainsKey(this))
            {
                onCutsceneStart();
            }
        }

        /// <summary>
        /// Virtual so subclasses can stop further actions at cutscene start; an override should
        /// call this base version to keep dodge, movement, block and float stopped.
        /// </summary>
        protected virtual void onCutsceneStart()
        {
            EndDodge();
            EndMovement();
            EndBlock();
            EndFloat();
        }
    }
}
