/*
 * Singleton that spawns pooled LavaPuddle objects onto a ground collider. For colliders with paths
 * it picks, among segments spanning the spawn x and no steeper than MaxAngle, the one nearest the
 * position, then checkGround walks the path left and right from there, collecting points until
 * half the size is covered on each side or a steep edge or open end stops it. Circle colliders get
 * points along an arc instead. On success the puddle is positioned at the origin, configured,
 * activated and its terrain colliders rebuilt; the pool is created on first spawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Pankapu.Helper;
using Math = Pankapu.Helper.Math;

namespace Pankapu
{
	public class LavaPuddleManager : GameElement
	{
		public LavaPuddle Prefab;
		public LayerMask ObstacleLayer;
		/// <summary>
		/// Steepest slope in degrees that lava may rest on.
		/// </summary>
		public const float MaxAngle = 60f;

		private static LavaPuddleManager s_singleton;
		/// <summary>
		/// Set in Awake and cleared in OnDestroy; the most recent Awake wins.
		/// </summary>
		public static LavaPuddleManager Singleton { get { return s_singleton; } }

		private MonoBehaviourPool<LavaPuddle> m_pool;

		#region Unity Methods
		protected override void Awake()
		{
			base.Awake();

			s_singleton = this;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
	
			Prefab = null;

			if(m_pool != null)
			{
				m_pool.Destroy();
				m_pool = null;
			}

			s_singleton = null;
		}
		#endregion

		private void createPool()
		{
			if(m_pool == null)
			{
				m_pool = new MonoBehaviourPool<LavaPuddle>(Prefab, 4, true, null);
			}
		}

		public void SpawnOnGround(Collider2D groundCollider, Vector3 position, float size, int damages, float duration = 5f, Actor sourceActor = null, EAegisType sourceAegis = EAegisType.Undefined, EActorType target = EActorType.Enemy)
		{
			// Borrowed from a shared pool and returned at the end of the method on every branch.
			ColliderUtils.ColliderPaths colliderPaths = ColliderUtils.GetColliderPathsInstance();


			createPool();

			bool closed;
			bool spawnSucceed = false;
			LavaPuddle puddle = m_pool.GetObject();
			// When no paths are returned the method falls back to the circle-collider branch.
			if(ColliderUtils.GetColliderPaths(groundCollider, ref colliderPaths, out closed))
			{
				bool found = false;
				float distance = Mathf.Infinity;
				Vector3 startPos = Vector2.zero;
				int startPath = -1;
				int ptStartLeftIndex = -1;
				int ptStartRightIndex = -1;

				// find point floors
				for(int i = 0; i < colliderPaths.Count; i++)
				{
					var points = colliderPaths.GetPath(i);
					// Closed paths also test the wrap segment from last point to first; open paths
					// stop one segment early.
					for(int j = 0, max = closed ? points.Count : points.Count - 1; j < max; ++j)
					{
						int nextPointIndex = j + 1;
						if(closed && nextPointIndex == max) { nextPointIndex = 0; }
						Vector2 point = points[j];
						Vector2 nextPoint = points[nextPointIndex];
						if(point != nextPoint)
						{
							int leftPtIndex;
							int rightPtIndex;
							// Ordering endpoints by x lets the range test work whichever way the
							// path runs.
							if(point.x < nextPoint.x)
							{
								leftPtIndex = j;
								rightPtIndex = nextPointIndex;
							}
							else
							{
								leftPtIndex = nextPointIndex;
								rightPtIndex = j;
							}

							Vector2 leftPoint = points[leftPtIndex];
							Vector2 rightPoint = points[rightPtIndex];

							if((leftPoint.x <= position.x) && (rightPoint.x >= position.x))
							{
								// Segments narrower than 0.01 in x are skipped, which also keeps
								// the slope division away from near-zero.
								bool vertical = Mathf.Abs(point.x - nextPoint.x) < 0.01f;

								if(!vertical)
								{
									// angle
									float a = (point.y - nextPoint.y) / (point.x - nextPoint.x);
									// Rise 1 over run 1 gives 45° and is accepted; rise 2 over run
									// 1 gives about 63.4° and is rejected.
									float angle = Mathf.Abs(Mathf.Atan(a)) * Mathf.Rad2Deg;

									if(angle <= MaxAngle)
									{
										// lava on this ground
										
										float newDistance = Math.DistanceFromPointToLine(position, leftPoint, rightPoint);
										if(newDistance < distance)
										{
											found = true;
											distance = newDistance;

											startPath = i;
											ptStartLeftIndex = leftPtIndex;
											ptStartRightIndex = rightPtIndex;

											startPos = Math.GetClosestPointOnLineV2(leftPoint, rightPoint, position, true);
										}
									}
								}
							}
						}
					}
				}

				if(found)
				{
					// lets find lenght

					// set target to max line length
					// and clamp / cut lines such that
					// we lose as few lava as possible
					// on slopes above 60 °

					var puddlePoints = puddle.Ferr2DPaths[0].pathVerts;
					// The puddle's existing vertex list is cleared and refilled in place.
					puddlePoints.Clear();
					var puddlePath = colliderPaths.GetPath(startPath);
					checkGround(size * 0.5f, startPos, false, puddlePath, closed, ptStartLeftIndex, ptStartRightIndex, ref puddlePoints);
					Vector2 leftPoint = puddlePoints[puddlePoints.Count - 1];
					if(puddlePoints.Count > 1)
					{
						Vector2 lastPoint = puddlePoints[puddlePoints.Count - 2];
						Vector2 newVec = leftPoint - lastPoint;
						// Drops a final left point that stepped back rightward, as after
						// checkGround's 0.64 pull-back, or that lies under 0.64 from its
						// predecessor.
						if((newVec.x > 0f) || (newVec.magnitude < 0.64f)) // x is increasing, same if going on the same direction
						{
							puddlePoints.RemoveAt(puddlePoints.Count - 1);
							leftPoint = lastPoint;
						}
					}

					if(puddlePoints.Count > 0)
					{
						// The right walk appends to the same list as the left walk.
						checkGround(size * 0.5f, startPos, true, puddlePath, closed, ptStartLeftIndex, ptStartRightIndex, ref puddlePoints);
						Vector2 rightPoint = puddlePoints[puddlePoints.Count - 1];
						if(puddlePoints.Count > 1)
						{
							Vector2 lastPoint = puddlePoints[puddlePoints.Count - 2];
							Vector2 newVec = rightPoint - lastPoint;
							if((newVec.x < 0f) || (newVec.magnitude < 0.64f)) // x is decreasing, same if going on the same direction
							{
								puddlePoints.RemoveAt(puddlePoints.Count - 1);
								rightPoint = lastPoint;
							}
						}

						if(leftPoint.x < rightPoint.x)
						{
							// Sorting by x merges the leftward and rightward walks into one
							// left-to-right strip.
							puddlePoints.Sort((Vector2 x, Vector2 y) => { return x.x < y.x ? -1 : 1; });

							// set lava over that ground
							if(puddlePoints.Count > 1)
							{
								spawnSucceed = true;
								for(int i =1; i < puddle.Ferr2DPaths.Length; ++i)
								{
									// Paths after the first share the same list instance as path
									// 0.
									puddle.Ferr2DPaths[i].pathVerts = puddlePoints;
								}

								// set lava to ground
								puddle.GravityGameElement.SetGround(groundCollider.gameObject, groundCollider, 0f, Vector2.down, false);
							}
						}
					}
				}
			}
			else
			{
				CircleCollider2D circleCollider = groundCollider as CircleCollider2D;
				if(circleCollider)
				{
					Transform t = circleCollider.GetComponent<Transform>();
					Vector3 dif = position - t.position;
					float angle = Mathf.Atan2(dif.y, dif.x);
					for(int i =0; i < puddle.Ferr2DPaths.Length; ++i)
					{
						// A list shared with path 0 is replaced first so clearing it cannot wipe
						// path 0's points.
						if(i > 0 && puddle.Ferr2DPaths[i].pathVerts == puddle.Ferr2DPaths[0].pathVerts)
						{
							puddle.Ferr2DPaths[i].pathVerts = new List<Vector2>();
						}
						puddle.Ferr2DPaths[i].pathVerts.Clear();
					}
					// One point per unit of size, at least 2, e.g. size 3 gives 3 points.
					int count = Mathf.Max(2, Mathf.RoundToInt(size / 1f));
					float initAngle = size * 0.5f;
					float addValue = - size / (count - 1);
					for(int i =0; i < count; ++ i)
					{
						float r = circleCollider.radius;
						// Arc length over radius gives radians: size 3, radius 2 puts points at
						// +0.75, 0 and -0.75 rad around the contact angle.
						float moduloAngle = initAngle / r;
						float newAngle = angle + moduloAngle;
						for(int j =0; j < puddle.Ferr2DPaths.Length; ++j)
						{
							puddle.Ferr2DPaths[j].pathVerts.Add(t.position + new Vector3(Mathf.Cos(newAngle) * r,  Mathf.Sin(newAngle) * r, 0f));
						}
						initAngle += addValue;
					}

					spawnSucceed = true;
					puddle.GravityGameElement.SetGround(groundCollider.gameObject, groundCollider, 0f, Vector2.down, false);
				}
			}

			if(spawnSucceed)
			{
				// The path points already carry the location, so the puddle object sits at the
				// origin.
				puddle.Position = Vector3.zero;
				puddle.Duration = duration;
				for(int i =0; i < puddle.Ferr2DPaths.Length; ++i)
				{
					puddle.Ferr2DPaths[i].UpdateDependants();
				}
				puddle.gameObject.SetActive(true);
				puddle.LethalZone.SourceActor = sourceActor;
				puddle.LethalZone.SourceAegis = sourceAegis;
				puddle.LethalZone.Target = target;
				puddle.LethalZone.DamagesPerHit = damages;

				for(int i =0; i < puddle.Terrains.Length; ++i)
				{
					puddle.Terrains[i].RecreateCollider();
				}
			}

			ColliderUtils.FreeColliderPathsInstance(colliderPaths);
		}

		/// <summary>
		/// Walks a collider path from startPosition in one direction, appending points to the list
		/// until distance is covered, a segment steeper than MaxAngle is met, an open path ends, or
		/// path.Count steps have passed.
		/// </summary>
		private void checkGround(float distance, Vector3 startPosition, bool goRight, List<Vector2> path, bool groundClosedCollider, int startLeftPtIndex, int startRightPtIndex, ref List<Vector2> points)
		{
			float oldLength = 0f;

			int ptIndexParse = goRight ? startLeftPtIndex : startRightPtIndex;
			int nextPointIndexParse = goRight ? startRightPtIndex : startLeftPtIndex;
			// Direction is the index step from the start segment, +1 or -1.
			int dchangeSense = goRight ? startRightPtIndex - startLeftPtIndex : startLeftPtIndex - startRightPtIndex;
			if(Mathf.Abs(dchangeSense) > 1)
			{
				// Closing segment of a closed path: indices wrap between last and first.
				dchangeSense = dchangeSense > 0 ? -1 : 1;
			}

			bool lenghtMatched = true;

			int i = 0;
			do
			{
				// The first step starts from the spawn point rather than a segment endpoint.
				Vector2 point = i == 0 ? (Vector2)startPosition : path[ptIndexParse];
				Vector2 nextPoint = path[nextPointIndexParse];
				if(point != nextPoint)
				{
					Vector2 vec = nextPoint - point;
					float angle = goRight ? Vector2.Angle(Vector2.right, vec) : Vector2.Angle(Vector2.left, vec);
					if(angle > MaxAngle)
					{
						// A steep segment ends the walk and pulls the last point 0.64 back
						// horizontally toward the start.
						if(points.Count > 0)
						{
							// modify end.x to stay on same line
							Vector3 lastPoint = points[points.Count - 1];
							lastPoint.x += goRight ? -0.64f : 0.64f; // 1 is to small in some situation
							points[points.Count - 1] = lastPoint;
						}

						lenghtMatched = false;
					}
					if(lenghtMatched)
					{
						float newLength = vec.magnitude;
						if(oldLength + newLength > distance)
						{
							// A partial segment ends the walk, e.g. distance 1.5, 1 covered,
							// segment length 2 puts the point 0.5 along it.
							points.Add(point + (vec.normalized * (distance - oldLength)));
							lenghtMatched = false;
						}
						else
						{
							oldLength += newLength;
							points.Add(nextPoint);
						}
					}
				}

				ptIndexParse += dchangeSense;
				// Indices wrap both ways so closed paths can be walked through their seam.
				if(ptIndexParse == path.Count)
				{
					ptIndexParse = 0;
				}
				if(ptIndexParse == -1)
				{
					ptIndexParse = path.Count - 1;
				}
				nextPointIndexParse += dchangeSense;
				if(nextPointIndexParse == path.Count)
				{
					// On an open path, running past an end stops the walk and pulls the last point
					// back like a steep edge.
					if(!groundClosedCollider)
					{
						Vector3 lastPoint = points[points.Count - 1];
						lastPoint.x += goRight ? -0.64f : 0.64f; // 1 is to small in some situation
						points[points.Count - 1] = lastPoint;

						lenghtMatched = false;
					}
					nextPointIndexParse = 0;
				}
				if(nextPointIndexParse == -1)
				{
					if(!groundClosedCollider)
					{
						Vector3 lastPoint = points[points.Count - 1];
						lastPoint.x += goRight ? -0.64f : 0.64f; // 1 is to small in some situation
						points[points.Count - 1] = lastPoint;

						lenghtMatched = false;
					}
					nextPointIndexParse = path.Count - 1;
				}

				i++;
			} while(lenghtMatched && i < path.Count);
		}
	}
}
