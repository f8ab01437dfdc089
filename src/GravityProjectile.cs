/*
 * A projectile that falls and lands, delegating motion to whichever gravity behaviour its
 * GravityBehaviourSelector currently selects and ground state to a GroundHelper built in Awake.
 * Most IGroundedGameElement members simply forward to one of these two objects, and
 * GravityBehaviour is re-read from the selector on every access. Initialize wires the behaviour to
 * this projectile and enables movement, OnDisable uninitializes it, and PhysicRun applies gravity
 * each physics step, stopping the projectile once grounded and ending its attack on a lethal fake
 * ground.
 */
using Pankapu.Helper;
using UnityEngine;
using UnityEngine.Serialization;

namespace Pankapu
{
    [RequireComponent(typeof(GravityBehaviourSelector))]
    public abstract class GravityProjectile : Projectile, IGroundedGameElement
    {

        public GravityBehaviourSelector GravityBehaviourSelector;

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old IntangibleGroundAllowed name; the
        /// property with that name now returns this field.
        /// </summary>
        [FormerlySerializedAs("IntangibleGroundAllowed")]
        public bool AffectedByIntangibleGround;

        public AbstractGravityBehaviour GravityBehaviour
        {
            get
            {
                return GravityBehaviourSelector.SelectedBehaviour;
            }
        }

        public Vector2 LocalVelocity
        {
            get
            {
                return GravityBehaviour.LocalVelocity;
            }
            set
            {
                GravityBehaviour.LocalVelocity = value;
            }
        }

        public BoxCollider2D PositionCollider
        {
            get
            {
                return GravityBehaviour.PositionCollider;
            }
        }

        /// <summary>
        /// Set to true by Initialize; while false, PhysicRun zeroes the velocity and skips gravity.
        /// </summary>
        public bool MovementEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Selects the other behaviour's type first, because GravityBehaviour then refers to the
        /// newly selected behaviour; gravity direction is copied for every type, circle collider
        /// references only for Circle behaviours.
        /// </summary>
        public void CopyBehaviour(AbstractGravityBehaviour behaviour)
        {
            GravityBehaviourSelector.SelectBehaviour(behaviour.BehaviourType);

            GravityBehaviour.GravityDirection = behaviour.GravityDirection;

            if (behaviour.BehaviourType == AbstractGravityBehaviour.EGravityBehaviourType.Circle)
            {
                CircleGravityBehaviour circleBehaviour = behaviour as CircleGravityBehaviour;
                CircleGravityBehaviour myCircleBehaviour = GravityBehaviour as CircleGravityBehaviour;

                myCircleBehaviour.CircleColliderTransform = circleBehaviour.CircleColliderTransform;
                myCircleBehaviour.CircleCollider = circleBehaviour.CircleCollider;
            }
        }

        public bool IsGrounded
        {
            get
            {
                // Grounded simply means the GroundHelper currently holds a ground object.
                return (GroundHelper.Ground != null);
            }
        }

        public GameObject Ground
        {
            get
            {
                return GroundHelper.Ground;
            }
        }

        public bool IntangibleGroundAllowed
        {
            get
            {
                return AffectedByIntangibleGround;
            }
        }

        public bool IntangibleGround
        {
            get
            {
                return GroundHelper.IntangibleGround;
            }
        }

        public GroundType.EID GroundType
        {
            get
            {
                return GroundHelper.GroundType;
            }
        }

        public Collider2D GroundCollider
        {
            get
            {
                return GroundHelper.GroundCollider;
            }
        }

        public float GroundSlope
        {
            get
            {
                return GroundHelper.GroundSlope;
            }
            set
            {
                GroundHelper.GroundSlope = value;
            }
        }

        public Vector2 GroundSlopeGravityDirection
        {
            get
            {
                return GroundHelper.GroundSlopeGravityDirection;
            }
            set
            {
                GroundHelper.GroundSlopeGravityDirection = value;
            }
        }

        public Bounds PositionColliderBounds
        {
            get
            {
                return PositionCollider.bounds;
            }
        }

        public GroundHelper GroundHelper
        {
            get;
            private set;
        }

        public void ClearGround()
        {
            GroundHelper.ClearGround();
        }

        public void SetGround(GameObject ground, Collider2D groundCollider, float groundSlope, Vector2 groundSlopeGravityDirection, bool fromAnotherGround = false)
        {

            GroundHelper.SetGround(ground, groundCollider, groundSlope, groundSlopeGravityDirection, fromAnotherGround);

        }

        /// <summary>
        /// Projectiles opt out of gravity switches and platform interaction; both properties are
        /// constant false.
        /// </summary>
        public bool AffectedByGravitySwitch
        {
            get { return false; }
        }

        public float Gravity
        {
            get
            {
                return GravityBehaviour.Gravity;
            }
        }

        public Vector2 GravityDirection
        {
            get
            {
                return GravityBehaviour.GravityDirection;
            }
            set
            {
                GravityBehaviour.GravityDirection = value;
            }
        }

        public bool InteractWithPlatforms
        {
            get { return false; }
        }

        public virtual Vector2 ComputeWorldVerticalDeltaMovement(bool fromMovingGround)
        {

            // Vector2 is a value type, so gravity is applied to a copy: the result previews this
            // step's vertical movement without changing LocalVelocity.
            Vector2 localVel = GravityBehaviour.LocalVelocity;

            GravityBehaviour.UpdateVelocityWithGravity(ref localVel, ScaledDeltaTime);

            return GravityBehaviour.ComputeWorldVerticalDeltaMovement(localVel);

        }

        public void CheckMovingGround(Collider2D movingGroundCollider, Vector2 movingGroundMovement)
        {

            GravityBehaviour.CheckMovingPlatformAsGround(movingGroundCollider, movingGroundMovement);

        }

        public void MoveWithGround(Vector3 movingGroundMovement)
        {

            GravityBehaviour.MoveWithGround(movingGroundMovement);

        }

        public virtual void PushedByGround(MovingGround ground, Collider2D groundCollider, Vector3 groundMovement)
        {

            GravityBehaviour.PushedByGround(ground, groundCollider, groundMovement);

        }

        public override void Initialize()
        {
            base.Initialize();

            // The behaviour is initialized only after base initialization; OnDisable undoes it
            // with Uninitialize.
            GravityBehaviour.Initialize(this);

            MovementEnabled = true;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            GravityBehaviour.Uninitialize();
        }

        protected override void Awake()
        {
            base.Awake();

            GroundHelper = new GroundHelper(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            GravityBehaviourSelector = null;
        }

        public override void PhysicRun()
        {

            base.PhysicRun();

            // base.PhysicRun has already run, so it still executes when movement is disabled.
            if (!MovementEnabled)
            {

                LocalVelocity = Vector2.zero;

                return;

            }

            GravityBehaviour.ApplyGravityAndMove(ScaledDeltaTime);

            if (IsGrounded)
            {
                // Landing removes all velocity, so the projectile stays where it touched down; on
                // a lethal fake ground it also ends its attack with false.
                LocalVelocity = Vector2.zero;

                if (GroundHelper.FakeGround && GroundHelper.FakeGroundIsLethal)
                {
                    EndAttack(false);
                }
            }

        }

        protected override void sendBackImpl(Vector3 normal)
        {
            // Mirrors only the horizontal component of local velocity: (3, -2) becomes (-3, -2),
            // so the projectile reverses direction but keeps its vertical motion.
            LocalVelocity = new Vector2(-LocalVelocity.x, LocalVelocity.y);
        }
    }
}
