using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Movement of an actor that walks and jumps under gravity. The selected gravity behaviour
	/// (straight or circle gravity) does the collisions and the ground; this behaviour gives it
	/// the velocity each frame, in local space (x along the ground, y away from it):
	/// - x is Speed times SpeedFactor (times the quicksand's SpeedModifier) while the actor moves,
	///   turning it to face that way, or the eased offset of a horizontal override (dodge, charge, push);
	/// - y comes from gravity (its fall limited by MaxFallSpeed, FloatFallSpeed while floating or the
	///   quicksand's FallingVelocity), from the jump impulse the actor's jump start asks for (its height
	///   is JumpHeight, or the one the event overrides), cut short when the jump key is released
	///   unless held, or from an eased vertical override (stomp, boss jumps);
	/// - applied external force zones add their velocity, or replace it when they override.
	/// </summary>
	public class GravityActorMovementBehaviour : AbstractActorMovementBehaviour
	{
		#region Inspector fields

		public GravityBehaviourSelector GravityBehaviourSelector;
		/// <summary>Walking speed at a speed factor of 1, in units per second.</summary>
		public float Speed = 8f;
		/// <summary>Height of a regular jump, in units.</summary>
		public float JumpHeight = 3f;
		/// <summary>Share of the rising speed kept when the jump key is released early.</summary>
		[Range(0f, 1f)]
		public float JumpCutFactor = 0.5f;
		/// <summary>Fastest fall, in units per second.</summary>
		public float MaxFallSpeed = 20f;
		/// <summary>Fastest fall while floating, in units per second.</summary>
		public float FloatFallSpeed = 2f;

		#endregion

		#region Events

		public event EventHandler OverrideHorizontalMovementEnd;
		public event EventHandler OverrideVerticalMovementEnd;

		#endregion

		#region Private fields

		private AbstractGravityBehaviour m_initializedBehaviour;
		private List<float> m_jumpHeightModifiers = new List<float>();
		private float m_pendingJumpHeight;
		private bool m_forceHoldJump;
		private bool m_jumpCut;

		private float m_horizontalTimer;
		private float m_horizontalDuration;
		private float m_horizontalOffset;
		private float m_horizontalDone;
		private bool m_horizontalStopOnCollision;
		private Helper.Math.EEasingType m_horizontalEasing;
		private AbstractAction m_moveToTargetPositionAction;

		private float m_verticalTimer;
		private float m_verticalDuration;
		private float m_verticalStartSpeed;
		private float m_verticalEndSpeed;
		private bool m_verticalStopOnGround;
		private Helper.Math.EEasingType m_verticalEasing;

		private EventArgs m_eventArgs = new EventArgs();

		#endregion

		#region Properties

		public override EType Type
		{
			get { return EType.Gravity; }
		}

		/// <summary>The gravity behaviour in use, set up for the actor.</summary>
		public AbstractGravityBehaviour GravityBehaviour
		{
			get
			{
				AbstractGravityBehaviour behaviour = GravityBehaviourSelector.SelectedBehaviour;
				if (behaviour != m_initializedBehaviour && Actor != null)
				{
					m_initializedBehaviour = behaviour;
					behaviour.Initialize(Actor);
				}
				return behaviour;
			}
		}

		/// <summary>Walking direction and strength: -1 full speed backward (left), 1 forward.</summary>
		public float SpeedFactor { get; set; }
		/// <summary>The jump key is held: the jump keeps rising to its full height.</summary>
		public bool HoldJump { get; set; }
		/// <summary>The actor may bounce off what it stomps.</summary>
		public bool BounceAllowed { get; set; }
		/// <summary>Height of a regular jump with the current changes (quicksand, ...) applied.</summary>
		public float AppliedJumpHeight
		{
			get
			{
				float height = JumpHeight;
				for (int i = 0; i < m_jumpHeightModifiers.Count; i++)
				{
					height *= m_jumpHeightModifiers[i];
				}
				return height;
			}
		}

		/// <summary>A jump was asked for and is applied at the next movement step.</summary>
		public bool WillApplyJump { get; private set; }

		public bool OverrideHorizontalMovement { get; private set; }
		public int HorizontalMovementID { get; private set; }
		public bool OverrideVerticalMovement { get; private set; }
		public int VerticalMovementID { get; private set; }

		public bool WillFallForward { get { return GravityBehaviour.WillFallForward; } }
		public bool CollisionForward { get { return GravityBehaviour.CollisionForward; } }
		public bool CollisionAbove { get { return GravityBehaviour.CollisionAbove; } }

		public Vector2 DefaultGravityDirection
		{
			get { return GravityBehaviour.DefaultGravityDirection; }
		}

		public override Vector2 GravityDirection
		{
			get { return GravityBehaviour.GravityDirection; }
			set { GravityBehaviour.SetGravityDirection(value); }
		}

		public override Vector2 GravityPerpendicularDirection
		{
			get { return GravityBehaviour.GravityPerpendicularDirection; }
		}

		public override Vector2 LocalVelocity
		{
			get { return GravityBehaviour.LocalVelocity; }
			set { GravityBehaviour.LocalVelocity = value; }
		}

		#endregion

		#region MonoBehaviour methods

		private void OnEnable()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Indicator, onJumpStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.JumpHeightChangeStart, EventDispatcher.EPriority.Indicator, onJumpHeightChangeStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.JumpHeightChangeEnd, EventDispatcher.EPriority.Indicator, onJumpHeightChangeEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.ActorMoveToTargetPosition, EventDispatcher.EPriority.Indicator, onActorMoveToTargetPositionEventHandler);
		}

		private void OnDisable()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Indicator, onJumpStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.JumpHeightChangeStart, EventDispatcher.EPriority.Indicator, onJumpHeightChangeStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.JumpHeightChangeEnd, EventDispatcher.EPriority.Indicator, onJumpHeightChangeEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.ActorMoveToTargetPosition, EventDispatcher.EPriority.Indicator, onActorMoveToTargetPositionEventHandler);
			WillApplyJump = false;
			m_jumpHeightModifiers.Clear();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			GravityBehaviourSelector = null;
			m_initializedBehaviour = null;
		}

		#endregion

		#region Ground

		/// <summary>Drops the actor straight onto the ground under it.</summary>
		public void WarpToGround()
		{
			GravityBehaviour.WarpToGround();
		}

		/// <summary>World movement of a local vertical velocity over deltaTime.</summary>
		public Vector2 ComputeWorldVerticalDeltaMovement(float deltaTime, bool fromMovingGround)
		{
			return GravityBehaviour.ComputeWorldVerticalDeltaMovement(LocalVelocity * deltaTime);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Moves the actor by offset along the ground in duration seconds, eased; returns the id of
		/// this move (see HorizontalMovementID). With stopOnCollision, a wall ahead ends it.
		/// </summary>
		public int StartOverrideHorizontalMovement(float offset, float duration, bool stopOnCollision, Helper.Math.EEasingType easing)
		{
			StopOverrideHorizontalMovement();
			HorizontalMovementID++;
			OverrideHorizontalMovement = true;
			m_horizontalOffset = offset;
			m_horizontalDuration = duration;
			m_horizontalTimer = 0f;
			m_horizontalDone = 0f;
			m_horizontalStopOnCollision = stopOnCollision;
			m_horizontalEasing = easing;
			return HorizontalMovementID;
		}

		public void StopOverrideHorizontalMovement()
		{
			if (OverrideHorizontalMovement)
			{
				OverrideHorizontalMovement = false;
				if (OverrideHorizontalMovementEnd != null)
				{
					OverrideHorizontalMovementEnd(this, m_eventArgs);
				}
				if (m_moveToTargetPositionAction != null)
				{
					m_moveToTargetPositionAction.Stop();
					m_moveToTargetPositionAction = null;
				}
			}
		}

		/// <summary>
		/// Replaces gravity by a vertical speed eased from startSpeed to endSpeed over duration
		/// seconds (positive goes up); with stopOnGround, landing ends it. Returns the move's id.
		/// </summary>
		public int StartOverrideVerticalMovement(float startSpeed, float endSpeed, float duration, bool stopOnGround, Helper.Math.EEasingType easing)
		{
			StopOverrideVerticalMovement();
			VerticalMovementID++;
			OverrideVerticalMovement = true;
			m_verticalStartSpeed = startSpeed;
			m_verticalEndSpeed = endSpeed;
			m_verticalDuration = duration;
			m_verticalTimer = 0f;
			m_verticalStopOnGround = stopOnGround;
			m_verticalEasing = easing;
			if (stopOnGround && startSpeed > 0f)
			{
				Actor.ClearGround();
			}
			return VerticalMovementID;
		}

		public void StopOverrideVerticalMovement()
		{
			if (OverrideVerticalMovement)
			{
				OverrideVerticalMovement = false;
				if (OverrideVerticalMovementEnd != null)
				{
					OverrideVerticalMovementEnd(this, m_eventArgs);
				}
			}
		}

		#endregion

		#region Movement

		public override void ComputeMovement(float deltaTime)
		{
			AbstractGravityBehaviour gravity = GravityBehaviour;
			Vector2 velocity = gravity.LocalVelocity;
			MovableActor actor = Actor;
			Quicksand sand = actor.QuicksandWithHighestFallSpeed;

			// Horizontal
			if (OverrideHorizontalMovement)
			{
				m_horizontalTimer += deltaTime;
				float done = Helper.Math.Ease(m_horizontalEasing, m_horizontalTimer, 0f, m_horizontalOffset, m_horizontalDuration, true);
				velocity.x = deltaTime > 0f ? (done - m_horizontalDone) / deltaTime : 0f;
				m_horizontalDone = done;
			}
			else
			{
				bool walking = Actor.IsMoving && !Actor.IsDizzy && !Actor.IsDead;
				velocity.x = walking ? Speed * SpeedFactor * (sand != null ? sand.SpeedModifier : 1f) : 0f;
				// Walking turns the actor to its direction, unless the orientation is refused (held on a wall).
				if (walking && SpeedFactor != 0f && SpeedFactor > 0f != actor.LookingToTheRight)
				{
					actor.SetOrientation(SpeedFactor > 0f);
				}
			}

			// Vertical
			if (OverrideVerticalMovement)
			{
				m_verticalTimer += deltaTime;
				velocity.y = Helper.Math.Ease(m_verticalEasing, m_verticalTimer, m_verticalStartSpeed, m_verticalEndSpeed - m_verticalStartSpeed, m_verticalDuration, true);
			}
			else if (WillApplyJump)
			{
				WillApplyJump = false;
				m_jumpCut = false;
				// Speed reaching the height under gravity: v = sqrt(2 g h).
				velocity.y = Mathf.Sqrt(2f * gravity.Gravity * Mathf.Max(0f, m_pendingJumpHeight));
				Actor.ClearGround();
			}
			else
			{
				// Gravity is already in the velocity: the gravity behaviour's Move integrated it.
				// Releasing the jump key while rising cuts the jump short, once.
				if (Actor.IsJumping && !HoldJump && !m_forceHoldJump && !m_jumpCut && velocity.y > 0f)
				{
					velocity.y *= JumpCutFactor;
					m_jumpCut = true;
				}
				velocity.y = Mathf.Max(velocity.y, sand != null ? sand.FallingVelocity : actor.IsFloating ? -FloatFallSpeed : -MaxFallSpeed);
			}

			// External forces
			if (actor.HasOverrideExternalForceZonesApplied)
			{
				Vector2 force = Vector2.zero;
				for (int i = 0; i < actor.AppliedOverrideExternalForceZones.Count; i++)
				{
					force += toLocal(actor.AppliedOverrideExternalForceZones[i].GetVelocity(actor));
				}
				velocity = force;
			}
			Vector2 additive = Vector2.zero;
			for (int i = 0; i < actor.AppliedAdditiveExternalForceZones.Count; i++)
			{
				additive += toLocal(actor.AppliedAdditiveExternalForceZones[i].GetVelocity(actor));
			}

			gravity.LocalVelocity = velocity;
			gravity.Move((velocity + additive) * deltaTime, deltaTime);

			// The gravity behaviour may have stopped the actor (ground, ceiling).
			if (actor.IsGrounded && gravity.LocalVelocity.y < 0f)
			{
				gravity.LocalVelocity = new Vector2(gravity.LocalVelocity.x, 0f);
			}

			// In the air, falling and pressing toward the wall of its wall jump zone holds the actor on that wall,
			// from where it may jump; landing, rising or letting go ends the hold.
			WallJumpZone.EWallDirection wall;
			if (actor.IsInWallJumpZone(out wall) && actor.AffectedByWallZone)
			{
				bool held = !actor.IsGrounded && actor.IsMoving && gravity.LocalVelocity.y <= 0f
					&& (wall == WallJumpZone.EWallDirection.Left ? SpeedFactor < 0f : SpeedFactor > 0f);
				if (held != actor.GetWallJumpEnabled(wall))
				{
					actor.SetWallJumpEnabled(wall, held);
				}
			}

			// End of overrides
			if (OverrideHorizontalMovement && (m_horizontalTimer >= m_horizontalDuration || (m_horizontalStopOnCollision && gravity.CollisionForward)))
			{
				StopOverrideHorizontalMovement();
			}
			if (OverrideVerticalMovement && (m_verticalTimer >= m_verticalDuration || (m_verticalStopOnGround && actor.IsGrounded && m_verticalTimer > 0f)))
			{
				StopOverrideVerticalMovement();
			}
		}

		private Vector2 toLocal(Vector3 worldVelocity)
		{
			Vector2 world = worldVelocity;
			return new Vector2(Vector2.Dot(world, GravityPerpendicularDirection), -Vector2.Dot(world, GravityDirection));
		}

		private void onJumpStartEventHandler(PankapuEventArgs args)
		{
			JumpStartEvent e = args.Event as JumpStartEvent;
			if (e.Target == Actor)
			{
				m_pendingJumpHeight = e.OverrideJumpHeight ? e.JumpHeight : AppliedJumpHeight;
				m_forceHoldJump = e.ForceHoldJump;
				WillApplyJump = true;
			}
		}

		/// <summary>
		/// Walks the actor along the ground (x only, gravity keeps acting) to the destination, facing it,
		/// over the event's duration or distance / Speed; the action stops when the walk ends.
		/// </summary>
		private void onActorMoveToTargetPositionEventHandler(PankapuEventArgs args)
		{
			ActorMoveToTargetPositionEvent e = args.Event as ActorMoveToTargetPositionEvent;
			if (e.Actor == Actor)
			{
				float offset = toLocal(e.Destination - Actor.Position).x;
				if ((offset < 0f && Actor.LookingToTheRight) || (offset > 0f && !Actor.LookingToTheRight))
				{
					Actor.LookingToTheRight = !Actor.LookingToTheRight;
				}
				StartOverrideHorizontalMovement(offset, e.DurationSetted ? e.Duration : Mathf.Abs(offset) / Speed, false, e.Easing);
				// Kept after the start, which stops any previous action; the timer resumes a move already under way.
				m_moveToTargetPositionAction = e.Action;
				m_horizontalTimer = e.TimeEplapsed;
			}
		}

		/// <summary>A jump height change (a multiplier) on the actor lasts from its start to its end.</summary>
		private void onJumpHeightChangeStartEventHandler(PankapuEventArgs args)
		{
			JumpHeightChangeStartEvent e = args.Event as JumpHeightChangeStartEvent;
			if (e.Target == (IGroundedGameElement)Actor)
			{
				m_jumpHeightModifiers.Add(e.Modifier);
			}
		}

		private void onJumpHeightChangeEndEventHandler(PankapuEventArgs args)
		{
			JumpHeightChangeEndEvent e = args.Event as JumpHeightChangeEndEvent;
			if (e.Target == (IGroundedGameElement)Actor)
			{
				m_jumpHeightModifiers.Remove(e.Modifier);
			}
		}

		#endregion
	}
}
