/*
 * Lays a conveyor belt along the ground beneath it and scrolls the belt's texture. updateDisplay
 * runs from Awake, including in edit mode. It finds the nearest point on the Ferr2D ground's
 * collider edges and snaps the treadmill there. It then walks the ground vertices in the belt's
 * direction, collecting PathPoints until a segment is too steep, MaxLength is reached, an open
 * path ends or one lap is done. The points become a strip mesh MeshHeight tall and a polygon
 * collider ColliderHeight tall, and the two arrows are aimed along the first and last segments.
 * Run moves the texture offset in step with TreadmillZone.Speed.
 */
using System;
using System.Collections.Generic;
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class ItopiaTreadmill : GameElement 
	{
		public TreadmillZone TreadmillZone;
		public PolygonCollider2D Collider;
		
		[Header("Mesh")]
		public MeshFilter MeshFilter;
		public MeshRenderer MeshRenderer;
		public Transform MeshTransform;
		public float MeshOffset;
		
		[Header("Arrows")]
		public Transform StartArrow;
		public Transform EndArrow;

		[Header("PathPoints")]
		public List<Vector2> PathPoints;
		
		/// <summary>
		/// Created once by updateDisplay, assigned to MeshFilter, then rebuilt in place.
		/// </summary>
		private Mesh m_mesh;
		
		private const string MAIN_TEX_NAME = "_MainTex";
		
		public float MaxLength = 100;
		public float MaxAngle = 60f;
		
		[Header("Collider")]
		public float ColliderHeight = 2f;

		public float MeshHeight = 2f;
		public float BodySize = 4f;

		public Vector2 MainTextureOffset = Vector2.zero;
		public Vector2 MainTextureOffsetSpeedRatio = Vector2.left;

		protected override void Awake()
		{
			base.Awake();
			updateDisplay();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			TreadmillZone = null;
			Collider = null;
			MeshFilter = null;
			MeshRenderer = null;
			MeshTransform = null;
			StartArrow = null;
			EndArrow = null;
			PathPoints = null;
			m_mesh = null;
		}

		public override void Run()
		{
			base.Run();
			// The uv x coordinate grows by 1 per BodySize world units, so advancing the offset by
			// Speed/BodySize per second scrolls the texture at Speed units per second. For
			// example, Speed 2 and BodySize 4 give 0.5 per second.
			MainTextureOffset += Time.deltaTime * MainTextureOffsetSpeedRatio * TreadmillZone.Speed / BodySize;
			// Reading MeshRenderer.material gives this renderer its own material instance, so only
			// this belt scrolls.
			MeshRenderer.material.SetTextureOffset(MAIN_TEX_NAME, MainTextureOffset);
		}

		private void updateDisplay()
		{
			if (m_mesh == null)
			{
				m_mesh = new Mesh();
				MeshFilter.mesh = m_mesh;
			}
			
			var rightArrow = EndArrow;
			// Both arrows are mirrored on x when the belt does not run right.
			var arrowScale = TreadmillZone.Direction == TreadmillZone.EDirection.Right 
				? Vector3.one 
				: new Vector3(-1, 1, 1);
			StartArrow.localScale = arrowScale;
			rightArrow.localScale = arrowScale;

			MeshTransform.localPosition = Vector3.zero + Vector3.up * MeshOffset;
			
			// Without a ground the mesh and collider keep their previous shape.
			if (!TreadmillZone.Ground)
			{
				return;
			}
			
			var path = TreadmillZone.Ground.GetComponent<Ferr2D_Path>();
			var pathMesh = TreadmillZone.Ground.GetComponent<Ferr2DT_PathTerrain>();
			if (pathMesh && path)
			{
				// find closest point of ground from this position
				bool found = false;
				int closestLine = 0;
				int closestPoint = 0;
				float closestDistance = float.PositiveInfinity;
				Vector2 closestPointPos = Vector2.zero;
				var colliderVerts = pathMesh.GetColliderVerts();
				var scpos = (Vector2)pathMesh.transform.position;
				// for each line
				for (var line = 0; line < (path.closed ? colliderVerts.Count : colliderVerts.Count - 1); line++)
				{
					var lineVerts = colliderVerts[line];
					for (var p = 0; p < lineVerts.Count; p++)
					{
						// The segment end wraps to index 0, so each vertex list is also tested on
						// its closing segment from the last vertex back to the first.
						var lp = p + 1 == lineVerts.Count ? 0 : p + 1;
						var b = (Vector2)Helper.Math.GetClosestPointOnLine(scpos + lineVerts[p], scpos + lineVerts[lp], Position, true);
						var d = (b - (Vector2)Position).magnitude;
						if (d < closestDistance)
						{
							found = true;
							closestDistance = d;
							closestLine = line;
							closestPoint = p;
							closestPointPos = b;
						}
					}
				}
				
				if (found)
				{
					var lineVerts = colliderVerts[closestLine];
					
					// The treadmill moves onto the nearest ground point, which becomes the first
					// path point and the origin the mesh vertices are measured from.
					Position = closestPointPos;

					int addInc;
					var nextClosestPoint = closestPoint + 1 == lineVerts.Count ? 0 : closestPoint + 1;
					// addInc is the index step that walks the ground in the belt's x direction: +1
					// when the next vertex lies further right and the belt runs right.
					if (lineVerts[nextClosestPoint].x > lineVerts[closestPoint].x)
					{
						addInc = TreadmillZone.Direction == TreadmillZone.EDirection.Right ? 1 : -1;
					}
					else
					{
						addInc = TreadmillZone.Direction == TreadmillZone.EDirection.Right ? -1 : 1;
					}
					// When walking backwards, the walk starts at the segment's far index so that
					// the first segment covered is the one holding the snap point. For example,
					// with 5 vertices and closestPoint 0, the walk goes from index 1 to index 0.
					if (addInc == -1)
					{
						closestPoint = nextClosestPoint;
					}
					nextClosestPoint = (closestPoint + addInc + lineVerts.Count) % lineVerts.Count;
					
					PathPoints.Clear();

					PathPoints.Add(closestPointPos);
					
					var currentIndex = closestPoint;
					var ok = true;
					
					var loops = 0;
					
					var totalLength = 0f;
					
					do
					{
						var lineStart = scpos + lineVerts[currentIndex];
						var lineEnd = scpos + lineVerts[nextClosestPoint];
						
						// Repeated vertices give zero-length segments, which are skipped.
						if (lineStart != lineEnd)
						{
							var direction = lineEnd - lineStart;
							var angle = TreadmillZone.Direction == TreadmillZone.EDirection.Right
							                  ? Vector2.Angle(Vector2.right, direction)
							                  : Vector2.Angle(Vector2.left, direction);
							// A segment steeper than MaxAngle relative to the belt direction ends
							// the path before it is added.
							if (angle > MaxAngle)
							{
								ok = false;
							}
							if (ok)
							{
								var lastPoint = PathPoints[PathPoints.Count-1];
								// Distance is taken from the last added point, so the first
								// segment counts only the part beyond the snap point. If the next
								// vertex would pass MaxLength, a final point is placed at the
								// remaining distance, for example 5 units along the segment when
								// 95 of 100 are used.
								var dist = Vector2.Distance(lineEnd, lastPoint);
								if (totalLength + dist > MaxLength)
								{
									PathPoints.Add(lastPoint + direction.normalized * (MaxLength - totalLength));
									ok = false;
								}
								else
								{
									totalLength += dist;
									PathPoints.Add(lineEnd);
								}
							}
						}
						
						currentIndex += addInc;
						if (currentIndex == lineVerts.Count)
						{
							currentIndex = 0;
						}
						if (currentIndex == -1)
						{
							currentIndex = lineVerts.Count-1;
						}
						nextClosestPoint += addInc;
						
						// Running off the end of the vertex list ends an open path but wraps on a
						// closed one; loops caps the walk at one lap.
						if (nextClosestPoint == lineVerts.Count)
						{
							if (!path.closed)
							{
								ok = false;
							}
							nextClosestPoint = 0;
						}
						if (nextClosestPoint == -1)
						{
							if (!path.closed)
							{
								ok = false;
							}
							nextClosestPoint = lineVerts.Count - 1;
						}
						
						++loops;
					} while (ok && loops < lineVerts.Count);
					
					if (PathPoints.Count > 1)
					{
						var newVertices = new Vector2[PathPoints.Count * 2];
						var vertices = new Vector3[PathPoints.Count * 2];
						var uv = new Vector2[PathPoints.Count * 2];
						var colors = new Color[PathPoints.Count * 2];
						var triangles = new int[PathPoints.Count * 6];
						
						var localPos = (Vector2)Position;
						var localPos3 = Position;
						
						var vi = 0;
						
						var ti = 0;
						var df = 0;
						
						var totalDistance = 0f;
						for (var index = 0; index < PathPoints.Count; index++)
						{
							var currentPoint = PathPoints[index];
							// End points use their single segment and inner points use the chord
							// from the previous to the next point. For a rightward belt on flat
							// ground the angle is π, which puts the first vertex of each pair
							// MeshHeight/2 above the point.
							var angle = 0f;
							if (index == 0)
							{
								var nextPoint = PathPoints[index + 1];
								angle = Mathf.Atan2(currentPoint.y - nextPoint.y, currentPoint.x - nextPoint.x);
							}
							else if (index == PathPoints.Count - 1)
							{
								var prevPoint = PathPoints[index - 1];
								angle = Mathf.Atan2(prevPoint.y - currentPoint.y, prevPoint.x - currentPoint.x);
							}
							else
							{
								var nextPoint = PathPoints[index + 1];
								var prevPoint = PathPoints[index - 1];

								var axis = prevPoint - currentPoint - (nextPoint - currentPoint);
								
								angle = Mathf.Atan2(axis.y, axis.x);
							}
							
							if (index < PathPoints.Count)
							{
								// The collider outline lists one side forward from the start of
								// the array and the other side backward from its end, forming one
								// closed loop.
								newVertices[index] = new Vector2(currentPoint.x + Mathf.Sin(angle) * ColliderHeight / 2,
																 currentPoint.y - Mathf.Cos(angle) * ColliderHeight / 2)
															 - localPos;
								newVertices[newVertices.Length - 1 - index] = new Vector2(currentPoint.x - Mathf.Sin(angle) * ColliderHeight / 2,
																						  currentPoint.y + Mathf.Cos(angle) * ColliderHeight / 2)
																			  - localPos;
							}
							
							var color = Color.white;
							vertices[vi] = new Vector3(currentPoint.x + Mathf.Sin(angle) * MeshHeight/2,
											   currentPoint.y - Mathf.Cos(angle) * MeshHeight/2)
									- localPos3;
							colors[vi] = color;
							// The uv x coordinate is distance along the path in BodySize units,
							// and v is 1 on the first vertex of each pair and 0 on the second.
							uv[vi++] = new Vector2(totalDistance, 1f);
							vertices[vi] = new Vector3(currentPoint.x - Mathf.Sin(angle) * MeshHeight/2,
											   currentPoint.y + Mathf.Cos(angle) * MeshHeight/2)
									- localPos3;
							colors[vi] = color;
							uv[vi++] = new Vector2(totalDistance, 0f);

							if (index < PathPoints.Count - 1)
							{
								totalDistance += (PathPoints[index + 1] - currentPoint).magnitude / BodySize;
							}
							
							// Each point after the first adds a quad of two triangles joining its
							// vertex pair to the previous pair.
							if (index > 0)
							{
								triangles[df++] = ti;
								triangles[df++] = ti + 1;
								triangles[df++] = ti + 2;

								triangles[df++] = ti + 1;
								triangles[df++] = ti + 3;
								triangles[df++] = ti + 2;
								
								ti += 2;
							}
						}

						// Clearing first keeps the old triangle indices from being checked against
						// a shorter new vertex array.
						m_mesh.Clear();
						m_mesh.vertices = vertices;
						m_mesh.triangles = triangles;
						m_mesh.colors = colors;
						m_mesh.uv = uv;
						
						Collider.SetPath(0, newVertices);

						// The start arrow sits at the origin, which is the first path point after
						// the snap, and is turned along the first segment, less 180 degrees for
						// leftward belts.
						StartArrow.localPosition = Vector3.zero + Vector3.up * MeshOffset;
						Vector3 startPos = PathPoints[0];
						Vector3 startNext = PathPoints[1];
						var startDir = startNext - startPos;
						StartArrow.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(startDir.y, startDir.x) * Mathf.Rad2Deg - (TreadmillZone.Direction == TreadmillZone.EDirection.Right ? 0 : 180));
						Vector3 endPos = PathPoints[PathPoints.Count - 1];
						Vector3 endPrev = PathPoints[PathPoints.Count - 2];
						var endDir = endPos - endPrev;
						EndArrow.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(endDir.y, endDir.x) * Mathf.Rad2Deg - (TreadmillZone.Direction == TreadmillZone.EDirection.Right ? 0 : 180));
						// The end arrow is placed with a world-space position because path points
						// are in world coordinates.
						EndArrow.position = (Vector3)PathPoints[PathPoints.Count - 1] + (Vector3)Vector2.up * MeshOffset;
					}
					else
					{
						// With fewer than two points no strip can be built, so the mesh and
						// collider are emptied.
						m_mesh.Clear();
						Collider.SetPath(0, new Vector2[0]);
					}
				}
			}
		}
	}
}
