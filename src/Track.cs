using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// A path for platforms, effects and flying actors: points (relative to the track) joined by
	/// edges that are straight lines, circle arcs or quadratic bezier curves. Each edge's length
	/// and shape are computed on Awake; followers walk the edges by distance.
	/// </summary>
	public class Track : MonoBehaviour
	{
		#region Inner Types

		[Serializable]
		public class Point
		{
			public Vector2 Position;
		}

		[Serializable]
		public class Edge
		{
			public enum EType
			{
				Line,
				ArcCircle,
				Bezier,
			}

			public EType Type = EType.Line;
			public int Point1;
			public int Point2;
			/// <summary>Arc swept from Point1 to Point2, in degrees (counterclockwise when positive).</summary>
			public float CircleAngle = 180f;
			/// <summary>Control point of a bezier edge, relative to the track.</summary>
			public Vector2 ControlPoint;
			public int BezierPrecision = 20;

			public float Distance { get; private set; }
			public Vector2 CircleCenter { get; private set; }
			public float CircleRadius { get; private set; }
			public Vector2[] BezierPoints { get; private set; }

			private Vector2[] m_polyline;
			private float[] m_lengths;

			/// <summary>Computes the edge's shape and length from the track's points.</summary>
			public void Initialize(List<Point> points)
			{
				Vector2 p1 = points[Point1].Position;
				Vector2 p2 = points[Point2].Position;

				switch (Type)
				{
					case EType.ArcCircle:
					{
						float angle = Mathf.Clamp(Mathf.Abs(CircleAngle), 0.01f, 359.99f) * Mathf.Sign(CircleAngle == 0f ? 1f : CircleAngle) * Mathf.Deg2Rad;
						Vector2 chord = p2 - p1;
						float chordLength = chord.magnitude;
						Vector2 left = chordLength > 0f ? new Vector2(-chord.y, chord.x) / chordLength : Vector2.zero;
						CircleCenter = (p1 + p2) * 0.5f + left * (chordLength * 0.5f / (float)System.Math.Tan(angle * 0.5f));
						CircleRadius = Vector2.Distance(CircleCenter, p1);
						int count = 16;
						m_polyline = new Vector2[count + 1];
						float start = Mathf.Atan2(p1.y - CircleCenter.y, p1.x - CircleCenter.x);
						for (int i = 0; i <= count; i++)
						{
							float a = start + angle * i / count;
							m_polyline[i] = CircleCenter + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * CircleRadius;
						}
						break;
					}
					case EType.Bezier:
						BezierPoints = Helper.Math.GetBezierPointsV2(p1, ControlPoint, p2, BezierPrecision);
						m_polyline = BezierPoints;
						break;
					default:
						m_polyline = new Vector2[] { p1, p2 };
						break;
				}

				m_lengths = new float[m_polyline.Length];
				for (int i = 1; i < m_polyline.Length; i++)
				{
					m_lengths[i] = m_lengths[i - 1] + Vector2.Distance(m_polyline[i - 1], m_polyline[i]);
				}
				Distance = m_lengths[m_lengths.Length - 1];
			}

			/// <summary>Position (relative to the track) at distance from Point1, kept on the edge.</summary>
			public Vector2 ComputePosition(float distance)
			{
				distance = Mathf.Clamp(distance, 0f, Distance);
				for (int i = 1; i < m_polyline.Length; i++)
				{
					if (distance <= m_lengths[i] || i == m_polyline.Length - 1)
					{
						float segment = m_lengths[i] - m_lengths[i - 1];
						float t = segment > 0f ? (distance - m_lengths[i - 1]) / segment : 0f;
						return Vector2.Lerp(m_polyline[i - 1], m_polyline[i], t);
					}
				}
				return m_polyline[0];
			}

			/// <summary>Point of the edge nearest to localPosition, and its distance from Point1.</summary>
			public Vector2 FindClosestPoint(Vector2 localPosition, out float distance)
			{
				Vector2 best = m_polyline[0];
				float bestSqr = float.MaxValue;
				distance = 0f;
				for (int i = 1; i < m_polyline.Length; i++)
				{
					Vector2 p = Helper.Math.GetClosestPointOnLineV2(m_polyline[i - 1], m_polyline[i], localPosition, true);
					float sqr = (p - localPosition).sqrMagnitude;
					if (sqr < bestSqr)
					{
						bestSqr = sqr;
						best = p;
						distance = m_lengths[i - 1] + Vector2.Distance(m_polyline[i - 1], p);
					}
				}
				return best;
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
			InitializeEdges();
		}

		#region Methods

		public void InitializeEdges()
		{
			for (int i = 0; i < Edges.Count; i++)
			{
				Edges[i].Initialize(Points);
			}
		}

		/// <summary>
		/// World point of the track nearest to position, with the edge holding it and the distance
		/// along that edge from its Point1.
		/// </summary>
		public Vector3 FindClosestPoint(Vector3 position, out int edgeIndex, out float edgeDistance)
		{
			Vector2 origin = Position;
			Vector2 local = (Vector2)position - origin;
			Vector2 best = Vector2.zero;
			float bestSqr = float.MaxValue;
			edgeIndex = -1;
			edgeDistance = 0f;

			for (int i = 0; i < Edges.Count; i++)
			{
				float distance;
				Vector2 p = Edges[i].FindClosestPoint(local, out distance);
				float sqr = (p - local).sqrMagnitude;
				if (sqr < bestSqr)
				{
					bestSqr = sqr;
					best = p;
					edgeIndex = i;
					edgeDistance = distance;
				}
			}

			return new Vector3(origin.x + best.x, origin.y + best.y, position.z);
		}

		#endregion
	}
}
