/*
 * Sends pooled particle emitters along a Track at intervals. Every Tick seconds, Run takes an
 * emitter from the pool, activates it and wraps it in an Item. Each frame every Item moves along
 * the track's edges at constant Speed and places its emitter there. When an Item runs past the
 * last edge, it turns off its emission and is dropped from the active list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
	public class CrystalForestMovingPlatformPathFX : GameElement
	{
		private class Item
		{
			private ParticleSystemController Object;
			private Track Track;
			private float Speed;
			private int m_currentEdgeIndex;
			private Track.Edge m_currentEdge;
			private float m_timer;
			private float m_duration;
			private Vector2 m_startPosition;
			private Vector2 m_targetPosition;

			/// <summary>
			/// Starts at edge 0, so the track needs at least one edge.
			/// </summary>
			public Item(ParticleSystemController obj, Track path, float speed)
			{
				Object = obj;
				Track = path;
				Speed = speed;

				SetCurrentEdge(0);
			}

			public bool Run()
			{
				m_timer += Time.deltaTime;
				// Carries leftover time into the following edges, so a long frame can cross
				// several short edges. Example: duration 1 and timer 2.3 move two edges on and
				// leave 0.3 seconds.
				while (m_timer > m_duration)
				{
					m_timer -= m_duration;
					if (!SelectNextEdge())
					{
						Object.EnableEmission = false;
						return false;
                    }
				}

                Vector2 position = Vector2.zero;
                // Distance travelled along the current edge; dividing by its length gives the 0 to
                // 1 progress used by the line and arc cases.
                var currentDistance = Speed * m_timer;
                var normalizedTime = currentDistance / m_currentEdge.Distance;
                switch (m_currentEdge.Type)
				{
                    case Track.Edge.EType.Line:

                        position = Vector2.Lerp(m_startPosition, m_targetPosition, normalizedTime);
                        break;

                    case Track.Edge.EType.ArcCircle:

                        // Start angle runs from the circle centre to Point1 in track-local space;
                        // the sweep adds CircleAngle degrees scaled by progress, and the track
                        // position is added to get world space.
                        float angle = Mathf.Atan2(Track.Points[m_currentEdge.Point1].Position.y - m_currentEdge.CircleCenter.y, Track.Points[m_currentEdge.Point1].Position.x - m_currentEdge.CircleCenter.x);
                        angle += Mathf.Lerp(0, m_currentEdge.CircleAngle * Mathf.Deg2Rad, normalizedTime);
                        position.x = Track.Position.x + m_currentEdge.CircleCenter.x + (Mathf.Cos(angle) * m_currentEdge.CircleRadius);
                        position.y = Track.Position.y + m_currentEdge.CircleCenter.y + (Mathf.Sin(angle) * m_currentEdge.CircleRadius);
                        break;

                    case Track.Edge.EType.Bezier:
                        // Bezier edges are walked as a polyline of sample points: segment lengths
                        // are summed until the one containing the travelled distance, then the
                        // position is interpolated inside it. If the distance passes the
                        // polyline's end, the position stays at zero.
                        var points = m_currentEdge.BezierPoints;
                        var d = 0f;
						var previousPoint = points[0];
						for (var i = 1; i < points.Length; ++i)
						{
							var currentPoint = points[i];
							var dd = Vector2.Distance(currentPoint, previousPoint);
							if (d + dd > currentDistance)
							{
								var currentNomalizedTime = (currentDistance - d) / dd;
								position = Track.Position + Vector2.Lerp(previousPoint, currentPoint, currentNomalizedTime);
								break;
							}
							d += Vector2.Distance(currentPoint, previousPoint);
							previousPoint = currentPoint;
						}
						break;
				}
				// Snapped with DisplayHelper's pixel-perfect rounding before being applied.
				Object.transform.position = DisplayHelper.PixelPerfectRound(position);
				return true;
			}

			private bool SelectNextEdge()
			{
				// Returns false on the last edge, which ends the item's trip.
				if (m_currentEdgeIndex < Track.Edges.Count - 1)
				{
					SetCurrentEdge(++m_currentEdgeIndex);
					return true;
				}

				return false;
			}

			private void SetCurrentEdge(int index)
			{
				m_currentEdgeIndex = index;
				m_currentEdge = Track.Edges[index];
				m_duration = m_currentEdge.Distance / Speed;
				m_startPosition = this.Track.Position + this.Track.Points[m_currentEdge.Point1].Position;
				m_targetPosition = this.Track.Position + this.Track.Points[m_currentEdge.Point2].Position;
			}
		}

		public Track Track;
		public ParticleSystemController Prefab;
		public float Tick = 3f;
		public float Speed = 3f;
		private MonoBehaviourPool<ParticleSystemController> m_pool;
		private List<Item> m_activeItems = new List<Item>();
		private float m_spawnTimer;

        #region Unity methods.

        protected override void Awake()
        {
            base.Awake();

			m_pool = new MonoBehaviourPool<ParticleSystemController>(Prefab);
		}

		public override void Run()
		{
			base.Run();

			// Iterates backwards so RemoveAt does not shift unvisited items.
			for(int i = m_activeItems.Count - 1; i >= 0; --i)
			{
				var item = m_activeItems[i];
				if(!item.Run())
				{
					m_activeItems.RemoveAt(i);
				}
			}

			m_spawnTimer += Time.deltaTime;
			if(m_spawnTimer > Tick)
			{
				// Reset to 0 rather than reduced by Tick, so spawns are at least Tick seconds
				// apart and drift by up to one frame each time.
				m_spawnTimer = 0;
				var po = m_pool.GetObject();
				po.gameObject.SetActive(true);
				m_activeItems.Add(new Item(po, Track, Speed));
			}
		}

		#endregion
	}
}
