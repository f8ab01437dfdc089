using System;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Walks a Track at Speed units per second, from StartEdge at StartEdgeDistanceProgress along
	/// it. Going forward it goes from an edge's Point1 to its Point2 and then takes the first other
	/// edge leaving that point (backward, the reverse). With no edge left it turns back if
	/// ReverseDirectionAtEnd, else it stops there and raises EndReached.
	/// </summary>
	public class TrackFollower : MonoBehaviour
	{
		#region Inspector fields

		public Track Track;
		public float Speed = 1f;
		public int StartEdge = 0;
		public float StartEdgeDistanceProgress = 0f;
		public bool GoForward = true;
		public bool ReverseDirectionAtEnd = false;

		#endregion

		public event EventHandler EndReached;

		private int m_edgeIndex;
		private float m_edgeDistance;
		private bool m_goForward;
		private bool m_endReached;
		private EventArgs m_eventArgs = new EventArgs();

		#region Methods

		// A follower placed in a scene starts where it is told to; a generator places it again on reuse.
		private void Awake()
		{
			SetAtInitialPosition();
		}

		/// <summary>Places the follower at its start, then moves it on by timeElapsed seconds.</summary>
		public void Initialize(float timeElapsed)
		{
			SetAtInitialPosition();
			if (timeElapsed > 0f)
			{
				ComputePosition(timeElapsed);
			}
		}

		public void SetAtInitialPosition()
		{
			m_edgeIndex = StartEdge;
			m_edgeDistance = StartEdgeDistanceProgress;
			m_goForward = GoForward;
			m_endReached = false;
		}

		/// <summary>Turns back where the follower stands.</summary>
		public void Reverse()
		{
			GoForward = !GoForward;
			m_goForward = !m_goForward;
			m_endReached = false;
		}

		/// <summary>Moves on by deltaTime and returns the new world position.</summary>
		public Vector3 ComputePosition(float deltaTime)
		{
			if (Track == null || Track.Edges.Count == 0)
			{
				return transform.position;
			}

			Track.Edge edge = Track.Edges[m_edgeIndex];
			float step = Speed * deltaTime;

			// A loop so a long step can cross several short edges.
			while (step > 0f && !m_endReached)
			{
				float left = m_goForward ? edge.Distance - m_edgeDistance : m_edgeDistance;
				if (step <= left)
				{
					m_edgeDistance += m_goForward ? step : -step;
					step = 0f;
				}
				else
				{
					step -= left;
					m_edgeDistance = m_goForward ? edge.Distance : 0f;
					if (!selectNextEdge())
					{
						if (ReverseDirectionAtEnd)
						{
							m_goForward = !m_goForward;
							GoForward = m_goForward;
						}
						else
						{
							m_endReached = true;
							if (EndReached != null)
							{
								EndReached(this, m_eventArgs);
							}
						}
					}
					edge = Track.Edges[m_edgeIndex];
				}
			}

			Vector2 local = edge.ComputePosition(m_edgeDistance);
			Vector2 origin = Track.Position;
			return new Vector3(origin.x + local.x, origin.y + local.y, Track.CachedTransform.position.z);
		}

		private bool selectNextEdge()
		{
			Track.Edge current = Track.Edges[m_edgeIndex];
			int point = m_goForward ? current.Point2 : current.Point1;

			for (int i = 0; i < Track.Edges.Count; i++)
			{
				Track.Edge edge = Track.Edges[i];
				if (i != m_edgeIndex && ((m_goForward && edge.Point1 == point) || (!m_goForward && edge.Point2 == point)))
				{
					m_edgeIndex = i;
					m_edgeDistance = m_goForward ? 0f : edge.Distance;
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
