using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Older track of straight edges between points, for the older platforms. A point gives the
	/// speed a platform has when it passes there (and going back) and how long it pauses there;
	/// an edge's duration comes from its length and its ends' speeds (constant acceleration).
	/// </summary>
	public class TrackDeprecated : MonoBehaviour
	{
		#region Inner Types

		[Serializable]
		public class Point
		{
			public Vector2 Position;
			public float Speed = 1f;
			public float SpeedReverse = 1f;
			public float Pause = 0f;
			public float PauseReverse = 0f;
		}

		[Serializable]
		public class Edge
		{
			/// <summary>Which way the edge is walked when going forward.</summary>
			public enum EDirection
			{
				OneTwo,
				TwoOne,
			}

			public int Point1;
			public int Point2;
			public EDirection Direction = EDirection.OneTwo;

			public float Distance { get; private set; }
			public float Duration { get; private set; }
			public float DurationReverse { get; private set; }

			private Vector2 m_position1;
			private Vector2 m_position2;

			public void Initialize(List<Point> points)
			{
				Point point1 = points[Point1];
				Point point2 = points[Point2];
				m_position1 = point1.Position;
				m_position2 = point2.Position;
				Distance = Vector2.Distance(m_position1, m_position2);

				// With a constant acceleration the mean speed is the mean of both ends' speeds.
				Duration = computeDuration(point1.Speed, point2.Speed);
				DurationReverse = computeDuration(point1.SpeedReverse, point2.SpeedReverse);
			}

			/// <summary>
			/// Position (relative to the track) at percent of the way from the source end, the
			/// source being the end the walk starts from in that direction.
			/// </summary>
			public Vector2 ComputePosition(float percent, bool goForward)
			{
				bool fromOne = goForward == (Direction == EDirection.OneTwo);
				return fromOne ? Vector2.Lerp(m_position1, m_position2, percent) : Vector2.Lerp(m_position2, m_position1, percent);
			}

			private float computeDuration(float startSpeed, float endSpeed)
			{
				float meanSpeed = (startSpeed + endSpeed) * 0.5f;
				return meanSpeed > 0f ? Distance / meanSpeed : float.MaxValue;
			}
		}

		#endregion

		#region Inspector fields

		public bool IsActive = true;
		public List<Point> Points = new List<Point>();
		public List<Edge> Edges = new List<Edge>();

		#endregion

		private Transform m_transform;

		public Transform CachedTransform
		{
			get
			{
				if (m_transform == null)
				{
					m_transform = GetComponent<Transform>();
				}
				return m_transform;
			}
		}

		/// <summary>Where the track is; its points are relative to it.</summary>
		public Vector2 Position
		{
			get { return CachedTransform.position; }
		}

		private void Awake()
		{
			for (int i = 0; i < Edges.Count; i++)
			{
				Edges[i].Initialize(Points);
			}
		}
	}
}
