using System.Collections.Generic;
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
	/// <summary>
	/// Movement of an actor stuck on a wall: it crawls along the outline of the Wall collider at
	/// Speed times SpeedFactor units per second (a positive factor goes along the outline's
	/// order, a negative one against it). On an open outline it stops at the ends and Collision
	/// is true for that frame. ComputePath re-reads the outline, e.g. after the wall was moved.
	/// </summary>
	public class StuckOnWallActorMovementBehaviour : AbstractActorMovementBehaviour
	{
		#region Inspector fields

		public Collider2D Wall;
		public float Speed = 2f;

		#endregion

		private List<Vector2> m_path = new List<Vector2>();
		private bool m_closedPath;
		private int m_segment;
		private float m_segmentDistance;

		#region Properties

		public override EType Type
		{
			get { return EType.StuckOnWall; }
		}

		public float SpeedFactor { get; set; }

		/// <summary>True when the last step was stopped by an end of the outline.</summary>
		public bool Collision { get; private set; }

		#endregion

		#region MonoBehaviour methods

		private void Start()
		{
			ComputePath();
		}

		#endregion

		#region Path

		/// <summary>Reads the wall's outline (world points) and puts the actor on its nearest point.</summary>
		public void ComputePath()
		{
			m_path.Clear();
			if (Wall == null)
			{
				return;
			}

			ColliderUtils.ColliderPaths paths = ColliderUtils.GetColliderPathsInstance();
			bool closed;
			if (ColliderUtils.GetColliderPaths(Wall, ref paths, out closed) && paths.Count > 0)
			{
				m_path.AddRange(paths.GetPath(0));
				m_closedPath = closed;
			}
			ColliderUtils.FreeColliderPathsInstance(paths);

			if (m_path.Count > 1 && Actor != null)
			{
				snapToPath(Actor.Position);
			}
		}

		private int segmentCount
		{
			get { return m_closedPath ? m_path.Count : m_path.Count - 1; }
		}

		private Vector2 segmentStart(int segment)
		{
			return m_path[segment];
		}

		private Vector2 segmentEnd(int segment)
		{
			return m_path[(segment + 1) % m_path.Count];
		}

		private void snapToPath(Vector2 position)
		{
			float best = float.MaxValue;
			for (int i = 0; i < segmentCount; i++)
			{
				Vector2 a = segmentStart(i);
				Vector2 p = Helper.Math.GetClosestPointOnLineV2(a, segmentEnd(i), position, true);
				float sqr = (p - position).sqrMagnitude;
				if (sqr < best)
				{
					best = sqr;
					m_segment = i;
					m_segmentDistance = Vector2.Distance(a, p);
				}
			}
		}

		#endregion

		#region Movement

		public override void ComputeMovement(float deltaTime)
		{
			Collision = false;
			if (m_path.Count < 2 || Actor.IsDead)
			{
				LocalVelocity = Vector2.zero;
				return;
			}

			Vector2 previous = Actor.Position;
			float step = Speed * SpeedFactor * deltaTime;

			// A loop so a long step can cross several short segments.
			while (step != 0f)
			{
				float length = Vector2.Distance(segmentStart(m_segment), segmentEnd(m_segment));
				float target = m_segmentDistance + step;
				if (target >= 0f && target <= length)
				{
					m_segmentDistance = target;
					step = 0f;
				}
				else if (target > length)
				{
					step = target - length;
					if (!m_closedPath && m_segment == segmentCount - 1)
					{
						m_segmentDistance = length;
						Collision = true;
						break;
					}
					m_segment = (m_segment + 1) % segmentCount;
					m_segmentDistance = 0f;
				}
				else
				{
					step = target;
					if (!m_closedPath && m_segment == 0)
					{
						m_segmentDistance = 0f;
						Collision = true;
						break;
					}
					m_segment = (m_segment - 1 + segmentCount) % segmentCount;
					m_segmentDistance = Vector2.Distance(segmentStart(m_segment), segmentEnd(m_segment));
				}
			}

			Vector2 a = segmentStart(m_segment);
			Vector2 b = segmentEnd(m_segment);
			Vector2 position = a + (b - a).normalized * m_segmentDistance;
			Actor.Position = new Vector3(position.x, position.y, Actor.Position.z);
			LocalVelocity = deltaTime > 0f ? (position - previous) / deltaTime : Vector2.zero;
		}

		#endregion
	}
}
