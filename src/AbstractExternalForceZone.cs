using System;
using System.Collections.Generic;
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
	/// <summary>
	/// Trigger zone that pushes the movable actors inside it (wind, treadmill, sand fall). An actor
	/// whose position collider is inside and passes checkImpl is entered in the zone through an
	/// ActorExternalForceZoneAction, which the actor turns into an applied force; the action stops
	/// when the actor leaves, stops passing the check, or the zone is disabled.
	/// </summary>
	public abstract class AbstractExternalForceZone : GameElement
	{
		#region Inner Types

		/// <summary>Kinds of zones, as flags: actors and aegises list those they are affected by.</summary>
		[Flags]
		public enum EExternalForceZoneType
		{
			Wind = 1 << 0,
			Treadmill = 1 << 1,
			SandFall = 1 << 2,
		}

		/// <summary>Additive zones add their velocity to the actor's; override zones replace it.</summary>
		public enum EMode
		{
			Additive,
			Override,
		}

		#endregion

		#region Inspector fields

		public EMode Mode = EMode.Additive;
		/// <summary>Applies even to a jumping actor, and cancels its jump.</summary>
		public bool CancelJump = false;
		/// <summary>Lets the actor jump again from scratch when the zone applies.</summary>
		public bool ResetJumpCount = false;
		public bool JumpAsGrounded = false;
		public bool ComboAsGrounded = false;

		#endregion

		#region Protected fields

		protected HashSet<MovableActor> m_actorsInside = new HashSet<MovableActor>();
		private Dictionary<MovableActor, ActorExternalForceZoneAction> m_actions = new Dictionary<MovableActor, ActorExternalForceZoneAction>();
		private List<MovableActor> m_actorsBuffer = new List<MovableActor>();

		#endregion

		#region Abstract members

		public abstract EExternalForceZoneType ZoneType { get; }
		/// <summary>The zone waits for a jumping actor to fall before it applies.</summary>
		public abstract bool CheckJumpNeeded { get; }
		/// <summary>The zone does not apply to a grounded actor when it pushes towards the ground.</summary>
		public abstract bool CheckDirectionNeeded { get; }
		public abstract Vector3 GetDirection(MovableActor actor);
		public abstract Vector3 GetVelocity(MovableActor actor);
		protected abstract bool checkImpl(MovableActor actor);

		#endregion

		#region MonoBehaviour methods

		protected override void OnDisable()
		{
			base.OnDisable();

			// Every actor still inside leaves the zone.
			m_actorsBuffer.Clear();
			m_actorsBuffer.AddRange(m_actions.Keys);
			for (int i = 0; i < m_actorsBuffer.Count; i++)
			{
				exit(m_actorsBuffer[i]);
			}
			m_actorsBuffer.Clear();
			m_actorsInside.Clear();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			m_actorsInside.Clear();
			m_actions.Clear();
		}

		#endregion

		#region Zone

		/// <summary>Enters or leaves the actor according to checkImpl.</summary>
		protected void check(MovableActor actor)
		{
			if (actor == null)
			{
				return;
			}

			if (m_actorsInside.Contains(actor) && checkImpl(actor))
			{
				enter(actor);
			}
			else
			{
				exit(actor);
			}
		}

		private void enter(MovableActor actor)
		{
			if (m_actions.ContainsKey(actor))
			{
				return;
			}

			ActorExternalForceZoneAction action = ActionPool<ActorExternalForceZoneAction>.GetAction();
			action.Target = actor;
			action.Zone = this;
			m_actions.Add(actor, action);
			if (!action.Start())
			{
				m_actions.Remove(actor);
			}
		}

		private void exit(MovableActor actor)
		{
			ActorExternalForceZoneAction action;
			if (actor != null && m_actions.TryGetValue(actor, out action))
			{
				m_actions.Remove(actor);
				action.Stop();
			}
		}

		#endregion

		#region Physics Events

		private void OnTriggerEnter2D(Collider2D collider)
		{
			if (!this.triggerEnterEnabled) return;

			MovableActor actor;
			if (ColliderUtils.TryGetPositionCollider<MovableActor>(collider, out actor))
			{
				m_actorsInside.Add(actor);
				check(actor);
			}
		}

		private void OnTriggerExit2D(Collider2D collider)
		{
			if (!this.triggerExitEnabled) return;

			MovableActor actor;
			if (ColliderUtils.TryGetPositionCollider<MovableActor>(collider, out actor))
			{
				m_actorsInside.Remove(actor);
				exit(actor);
			}
		}

		#endregion
	}
}
