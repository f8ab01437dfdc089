/*
 * Game element whose movement is delegated to the gravity behaviour chosen by a
 * GravityBehaviourSelector, with ground contact kept in a GroundHelper. Most members forward to
 * the selector's current SelectedBehaviour, so they follow whatever behaviour was selected last.
 * Awake creates the GroundHelper after the base caching; OnEnable initializes the selected
 * behaviour with this element, and OnDisable clears the ground before uninitializing it. In the
 * physics phase, gravity and movement are applied over Time.deltaTime, and velocity is zeroed
 * while a ground is set.
 */
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// RequireComponent only makes Unity add the selector component; this code never fetches it
	/// into the field below, so the field must be assigned.
	/// </summary>
	[RequireComponent(typeof(GravityBehaviourSelector))]
	public class GravityGameElement : GameElement, IGroundedGameElement
	{
		public GravityBehaviourSelector GravityBehaviourSelector;
		/// <summary>
		/// Created in Awake and nulled in OnDestroy; ground members used outside that window find
		/// no helper.
		/// </summary>
		public GroundHelper GroundHelper { get; private set; }

		public void ClearGround() { this.GroundHelper.ClearGround(); }

		public void SetGround(GameObject ground, Collider2D groundCollider, float groundSlope, Vector2 groundSlopeGravityDirection, bool fromAnotherGround = false)
		{
			this.GroundHelper.SetGround(ground, groundCollider, groundSlope, groundSlopeGravityDirection, fromAnotherGround);
		}

		// IGravityElement
		public bool AffectedByGravitySwitch { get { return false; } }
		public Vector2 GravityDirection { get { return this.GravityBehaviour.GravityDirection; } }

		public bool InteractWithPlatforms { get { return false; } }
		/// <summary>
		/// The property returns a copy of the Vector2, so the ref update changes only the local
		/// value. The result is the vertical world movement predicted for one frame.
		/// </summary>
		public virtual Vector2 ComputeWorldVerticalDeltaMovement(bool fromMovingGround)
		{
			Vector2 localVelocity = this.GravityBehaviour.LocalVelocity;
			this.GravityBehaviour.UpdateVelocityWithGravity(ref localVelocity, Time.deltaTime);
			return this.GravityBehaviour.ComputeWorldVerticalDeltaMovement(localVelocity);
		}

		public void CheckMovingGround(Collider2D movingGroundCollider, Vector2 movingGroundMovement)
		{
			this.GravityBehaviour.CheckMovingPlatformAsGround(movingGroundCollider, movingGroundMovement);
		}
		public void MoveWithGround(Vector3 movingGroundMovement)
		{
			this.GravityBehaviour.MoveWithGround(movingGroundMovement);
		}
		public void PushedByGround(MovingGround ground, Collider2D groundCollider, Vector3 groundMovement)
		{
			this.GravityBehaviour.PushedByGround(ground, groundCollider, groundMovement);
		}

		public AbstractGravityBehaviour GravityBehaviour { get { return this.GravityBehaviourSelector.SelectedBehaviour; } }
		/// <summary>
		/// Goes through the current selection, so it changes whenever SelectBehaviour picks another
		/// behaviour.
		/// </summary>
		public BoxCollider2D PositionCollider { get { return this.GravityBehaviourSelector.SelectedBehaviour.PositionCollider; } }
		public Vector2 LocalVelocity
		{
			get { return this.GravityBehaviourSelector.SelectedBehaviour.LocalVelocity; }
			set { this.GravityBehaviourSelector.SelectedBehaviour.LocalVelocity = value; }
		}

		public void CopyBehaviour(AbstractGravityBehaviour behaviour)
		{
			// Selecting first makes GravityBehaviour refer to the newly selected behaviour before
			// any values are copied into it.
			this.GravityBehaviourSelector.SelectBehaviour(behaviour.BehaviourType);
			this.GravityBehaviour.GravityDirection = behaviour.GravityDirection;
			if (behaviour.BehaviourType == AbstractGravityBehaviour.EGravityBehaviourType.Circle)
			{
				CircleGravityBehaviour circleSource = behaviour as CircleGravityBehaviour;
				CircleGravityBehaviour circleTarget = this.GravityBehaviour as CircleGravityBehaviour;
				// The circle's collider and its transform are shared by reference with the source
				// behaviour.
				circleTarget.CircleColliderTransform = circleSource.CircleColliderTransform;
				circleTarget.CircleCollider = circleSource.CircleCollider;
			}
		}

		// IGroundedGameElement
		public bool IsGrounded { get { return this.GroundHelper.Ground; } }

		public GameObject Ground { get { return this.GroundHelper.Ground; } }
		/// <summary>
		/// Because this is false, GroundHelper never flags IntangibleGround for this element.
		/// </summary>
		public bool IntangibleGroundAllowed { get { return false; } }
		public bool IntangibleGround { get { return this.GroundHelper.IntangibleGround; } }
		public GroundType.EID GroundType { get { return this.GroundHelper.GroundType; } }
		public Collider2D GroundCollider { get { return this.GroundHelper.GroundCollider; } }
		public float GroundSlope { get { return this.GroundHelper.GroundSlope; } set { this.GroundHelper.GroundSlope = value; } }
		public Vector2 GroundSlopeGravityDirection { get { return this.GroundHelper.GroundSlopeGravityDirection; } set { this.GroundHelper.GroundSlopeGravityDirection = value; } }

		public Bounds PositionColliderBounds { get { return this.PositionCollider.bounds; } }

		#region MonoBehaviour methods

		protected override void Awake()
		{
			base.Awake();
			// Runs after base.Awake, so the transform and manager are cached before the helper is
			// built.
			this.GroundHelper = new GroundHelper(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.GroundHelper = null;
			this.GravityBehaviourSelector = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Unity calls OnEnable after Awake, so the helper already exists here.
			this.GravityBehaviour.Initialize(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Clearing the ground first starts a GroundChangeAction with a null new ground while
			// the behaviour is still initialized.
			this.ClearGround();
			this.GravityBehaviour.Uninitialize();
		}

		#endregion

		public override bool HasPhysicRun { get { return true; } }

		public override void PhysicRun()
		{
			base.PhysicRun();
			// The grounded check that follows uses Unity's GameObject-to-bool conversion and sees
			// the ground as it stands after this move.
			this.GravityBehaviour.ApplyGravityAndMove(Time.deltaTime);
			if (IsGrounded)
			{
				LocalVelocity = Vector2.zero;
			}
		}
	}
}
