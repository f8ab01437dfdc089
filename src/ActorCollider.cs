/*
 * Ties a 2D hitbox to its owning actor and tags it as body, weapon or blocking. The shape is a
 * fixed Collider2D when one is assigned, otherwise whatever collider the Spine bounding-box
 * follower currently exposes, and Bounds reads from that choice.
 */
using System;

using UnityEngine;

namespace Pankapu
{
	#region ActorCollider

	public class ActorCollider : MonoBehaviour
	{
		#region Serialize Fields

		[SerializeField]
		private Collider2D Collider;

		[SerializeField]
		private Spine.Unity.BoundingBoxFollower BoundingBoxFollower;

		#endregion

		#region Fields

		public const string ActorColliderTag = "ActorCollider";

		public Actor Actor;

		private bool m_movableActorCached;

		private MovableActor m_movableActor;

		public EType Type;

		[HideInInspector]
		public bool SendBackProjectile;

		#endregion

		#region Properties

		public MovableActor MovableActor
		{
			get
			{
				// The cast runs once and its result is cached, including null for a non-movable
				// actor, so a later change to Actor is not picked up here.
				if ( !m_movableActorCached )
				{
					m_movableActorCached = true;
					m_movableActor       = Actor as MovableActor;
				}
				return m_movableActor;
			}
		}

		public Collider2D CurrentCollider
		{
			get
			{
				// The fixed collider wins whenever it is set; the follower is consulted only when
				// Collider is null.
				return Collider != null ? Collider : BoundingBoxFollower.CurrentCollider;
			}
		}

		public Bounds Bounds
		{
			get
			{
				return CurrentCollider.bounds;
			}
		}

		#endregion
		#region Methods

		private void OnDestroy()
		{
			Actor              = null;
			m_movableActor     = null;
			Collider           = null;
			BoundingBoxFollower = null;
		}

		#endregion

		#region Enums

		public enum EType
		{
			BodyHit,
			WeaponHit,
			Blocking
		}

		#endregion
	}

	#endregion
}
