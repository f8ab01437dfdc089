/*
 * Static helpers that map a Collider2D to its ActorCollider, WeaponCollider or PositionCollider
 * component through per-collider dictionaries, and turn edge, polygon and box colliders into
 * world-space vertex paths. Paths travel in pooled ColliderPaths objects: a caller takes one from
 * GetColliderPathsInstance, fills it with GetColliderPaths and returns it with
 * FreeColliderPathsInstance. Geometry queries built on these paths find the closest point on a
 * collider, snap a transform to ground, and search a gravity-aligned box beside a collider for the
 * nearest platform, with a special test for one-way platforms. All caches are static and are
 * emptied only by ClearCache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu.Helper
{
	// Use this class to try to cast a random 2d collider to an actor collider or a weapon collider.
	// I assume that for more performance you will only use colliders with actor colliders or weapon colliders assigned to them
	// and this class tries to get the actor or weapon with the fewest possible calls to save memory on the process.
	public static class ColliderUtils
	{
		/// <summary>
		/// Reusable set of vertex lists; the lists are kept between uses instead of being
		/// reallocated, so more may be stored than Count reports.
		/// </summary>
		public class ColliderPaths
		{
			private int m_count;
			/// <summary>
			/// Grows but never shrinks; lists at or past Count keep their old points until a later
			/// Count assignment reaches and clears them.
			/// </summary>
			private List<List<Vector2>> m_paths = new List<List<Vector2>>();

			public int Count { 
				get {
					return m_count;
				} 
				// Assigning Count is what resets a reused instance: it clears the first Count
				// lists and appends new ones where needed. E.g. with 3 stored lists, Count = 2
				// clears lists 0 and 1 and leaves list 2 untouched.
				set {
					m_count = value;
					for (int i = 0; i < m_count; i++) {
						if (m_paths.Count > i)
							m_paths[i].Clear ();
						else
							m_paths.Add (new List<Vector2>());
					}
				}
			}

			/// <summary>
			/// Indexes the stored lists directly, so callers should stay below Count.
			/// </summary>
			public List<Vector2> GetPath(int index) {
				return m_paths [index];
			}
		}

		/// <summary>
		/// Clears the cache.
		/// </summary>
		public static void ClearCache()
		{
			// Every cache is keyed by collider instance, and stored polygon shapes and component
			// lookups are not refreshed otherwise, so changed polygon points or added components
			// are seen only after this call.
			m_polygonCollidersCache.Clear ();
			m_polygonCollidersPreviousPosition.Clear ();
			m_polygonCollidersWorldCache.Clear ();
			m_weaponColliderCache.Clear ();
			m_actorColliderCache.Clear ();
			m_positionColliderCache.Clear ();
		}

		#region Utils

		/// <summary>
		/// Tries to get the actor with the given collider.
		/// </summary>
		/// <returns><c>true</c>, if the actor was found, <c>false</c> otherwise.</returns>
		/// <param name="collider2d">The collider.</param>
		/// <param name="actor">The Resulting actor.</param>
		public static bool TryGetActor(Collider2D collider2d, out Actor actor)
		{
			ActorCollider actorCollider;
			return TryGetActor(collider2d, out actor, out actorCollider);
		}

		/// <summary>
		/// Succeeds only when the ActorCollider's Type matches; actor is null whenever this returns
		/// false.
		/// </summary>
		public static bool TryGetActor(Collider2D collider2d, ActorCollider.EType type, out Actor actor)
		{
			ActorCollider actorCollider;
			bool success = TryGetActorCollider(collider2d, type, out actorCollider);
			actor = success ? actorCollider.Actor : null;
			return success;
		}

		/// <summary>
		/// Tries to get the actor with the given collider and its associated actor collider component.
		/// </summary>
		/// <returns><c>true</c>, if the actor was found, <c>false</c> otherwise.</returns>
		/// <param name="collider2d">The collider.</param>
		/// <param name="actor">The Resulting actor.</param>
		/// <param name="actorCollider">The Resulting actor collider.</param>
		public static bool TryGetActor(Collider2D collider2d, out Actor actor, out ActorCollider actorCollider)
		{
			// The tag check comes first, so untagged colliders skip both the dictionary and
			// GetComponent.
			if (collider2d.CompareTag("ActorCollider")) 
			{
				// A missing component is cached as null too, so a tagged collider without
				// ActorCollider is looked up with GetComponent only once.
				if (!m_actorColliderCache.TryGetValue (collider2d, out actorCollider)) {
					actorCollider = collider2d.GetComponent<ActorCollider> ();
					m_actorColliderCache.Add (collider2d, actorCollider);	
				}

				actor = actorCollider ? actorCollider.Actor : null;
				// Unity's implicit bool conversion makes this false when the cached component is
				// null or has been destroyed.
				return actorCollider;
			}

			actor = null;
			actorCollider = null;
			return false;
		}

		/// <summary>
		/// Tries to get the actor collider with the given collider.
		/// </summary>
		/// <returns><c>true</c>, if actor collider was found, <c>false</c> otherwise.</returns>
		/// <param name="collider2d">The collider.</param>
		/// <param name="actorCollider">Gives the actor collider.</param>
		public static bool TryGetActorCollider(this Collider2D collider2d, out ActorCollider actorCollider)
		{
			Actor actor;
			return TryGetActor (collider2d, out actor, out actorCollider);
		}

		public static bool TryGetActorCollider(this Collider2D collider, ActorCollider.EType type, out ActorCollider actorCollider)
		{
			// On a Type mismatch, actorCollider still holds the found component while the method
			// returns false.
			if (TryGetActorCollider (collider, out actorCollider) && actorCollider.Type == type)
				return true;

			return false;
		}

		/// <summary>
		/// Tries to get the weapon collider with the given collider.
		/// </summary>
		/// <returns><c>true</c>, if weapon collider was found, <c>false</c> otherwise.</returns>
		/// <param name="collider">The collider.</param>
		/// <param name="weaponCollider">Resulting weapon collider.</param>
		public static bool TryGetWeaponCollider(Collider2D collider, out WeaponCollider weaponCollider)
		{
			weaponCollider = null;

			// Unlike the actor lookup there is no tag filter, so each collider queried gets a
			// cache entry, null when it has no WeaponCollider.
			if (!m_weaponColliderCache.TryGetValue (collider, out weaponCollider)) {
				weaponCollider = collider.GetComponent<WeaponCollider> ();
				m_weaponColliderCache.Add (collider, weaponCollider);
			}

			return weaponCollider;
		}

		public static bool TryGetWeaponCollider(Collider2D collider, WeaponCollider.EHitType hitType, out WeaponCollider weaponCollider)
		{
			// HitType is tested as bit flags: any shared bit counts as a match.
			if (TryGetWeaponCollider (collider, out weaponCollider) && (weaponCollider.HitType & hitType) > 0)
				return true;
			
			return false;
		}

		public static bool TryGetPositionCollider(this Collider2D collider, out PositionCollider positionCollider) 
		{
			// Cached the same way as the weapon lookup, null results included.
			if (!m_positionColliderCache.TryGetValue (collider, out positionCollider)) {
				positionCollider = collider.GetComponent<PositionCollider> ();
				m_positionColliderCache.Add (collider, positionCollider);
			}

			return positionCollider;
		}

		public static bool TryGetPositionCollider<T>(this Collider2D collider, out T result) where T : class
		{
			PositionCollider positionCollider;
			if (TryGetPositionCollider (collider, out positionCollider)) {
				// Target is cast with as, so a Target of another type yields false with result
				// null.
				result = positionCollider.Target as T;
				return result != null;
			}

			result = null;
			return false;
		}

		public static bool IsAnOpponent(Actor source, Collider2D other, ActorCollider.EType type)
		{
			Actor actor;
			ActorCollider actorCollider;
			return IsAnOpponent (source, other, type, out actor, out actorCollider);
		}

		public static bool IsAnOpponent(Actor source, Collider2D other, ActorCollider.EType type, out Actor actor, out ActorCollider actorCollider)
		{
			if (TryGetActor (other, out actor, out actorCollider)) {
				// An opponent is a collider of the requested Type whose actor has a different
				// ActorType from source.
				return actorCollider.Type == type && actor.ActorType != source.ActorType;
			}

			actorCollider = null;
			actor = null;
			return false;
		}

		/// <summary>
		/// WARNING: Polygon collider have to be in world space units, not scaling allowed!
		/// </summary>
		public static bool GetClosestPointOnCollider(Collider2D collider, Vector3 p, out Vector3 result)
		{
			ColliderPaths paths = GetColliderPathsInstance ();

			result = Vector3.zero;
			bool closedCollider;
			bool success = false;

			if (GetColliderPaths (collider, ref paths, out closedCollider)) {
	
				float minDist = float.PositiveInfinity;

				for (int i = 0; i < paths.Count; i++) {
					List<Vector2> points = paths.GetPath (i);
					// Open paths (edge colliders) skip the closing segment from the last point
					// back to the first; closed paths wrap through the index expression below.
					int max = closedCollider ? points.Count : points.Count - 1;
					for (int j = 0; j < max; j++) {
						Vector2 p1 = points [j];
						Vector2 p2 = points [j == points.Count - 1 ? 0 : j + 1];
						// Zero-length segments are skipped.
						if (p1 != p2) {
							Vector2 p0;
							float dist;
							p0 = Math.GetClosestPointOnLineV2 (p1, p2, (Vector2)p, true);

							dist = Vector2.Distance (p0, p);
							// Any finite distance beats the infinite start, so success becomes
							// true on the first segment that is not zero-length.
							if (dist < minDist) {
								success = true;
								minDist = dist;
								result = p0;
							}
						}
					}
				}
			}

			// The pooled instance goes back to the pool whether or not paths were found.
			FreeColliderPathsInstance (paths);

			return success;
		}

		// Memory optimization
		private static Dictionary<PolygonCollider2D, List<Vector2[]>> m_polygonCollidersCache = new Dictionary<PolygonCollider2D, List<Vector2[]>> ();
		/// <summary>
		/// Paired with the world cache below: a world-space entry is reused only while the position
		/// recorded here matches the collider's current x and y.
		/// </summary>
		private static Dictionary<PolygonCollider2D, Vector3> m_polygonCollidersPreviousPosition = new Dictionary<PolygonCollider2D, Vector3>();
		/// <summary>
		/// Per polygon collider, copies of the world-space paths from the last GetColliderPaths
		/// call made without forceTransform.
		/// </summary>
		private static Dictionary<PolygonCollider2D, List<List<Vector2>>> m_polygonCollidersWorldCache = new Dictionary<PolygonCollider2D, List<List<Vector2>>>();
		/// <summary>
		/// Component lookups per collider, null results included, for the weapon, actor and
		/// position helpers.
		/// </summary>
		private static Dictionary<Collider2D, WeaponCollider> m_weaponColliderCache = new Dictionary<Collider2D, WeaponCollider>();
		private static Dictionary<Collider2D, ActorCollider> m_actorColliderCache = new Dictionary<Collider2D, ActorCollider>();
		private static Dictionary<Collider2D, PositionCollider> m_positionColliderCache = new Dictionary<Collider2D, PositionCollider>();
		/// <summary>
		/// Pool of ColliderPaths; a new instance is created only when it is empty.
		/// </summary>
		private static Queue<ColliderPaths> m_colliderPathsPool = new Queue<ColliderPaths>();

		public static ColliderPaths GetColliderPathsInstance()
		{
			ColliderPaths paths = null;
			// A dequeued instance still holds old points; GetColliderPaths clears them when it
			// assigns Count.
			if (m_colliderPathsPool.Count > 0) {
				paths = m_colliderPathsPool.Dequeue ();
			} else {
				paths = new ColliderPaths ();
			}
			return paths;
		}

		public static void FreeColliderPathsInstance(ColliderPaths instance)
		{
			// The pool does not check for duplicates, so an instance must be freed once and not
			// used after freeing.
			m_colliderPathsPool.Enqueue (instance);
		}

		public static bool GetColliderPaths(Collider2D collider, ref ColliderPaths paths, out bool closedCollider, Transform forceTransform = null)
		{
			bool success = false;

			bool isPolygonCollider = false;
			PolygonCollider2D polygonCollider = null;

			// Exact type comparison, so subclasses of these collider types and any other collider
			// type take the failure branch.
			var type = collider.GetType ();

			if (type == typeof(EdgeCollider2D)) {
				EdgeCollider2D edgeCollider = collider as EdgeCollider2D;
				// Assigning Count first clears or creates the list the points are appended to.
				paths.Count = 1;
				List<Vector2> verts = paths.GetPath (0);
				foreach(var v in edgeCollider.points)
				{
					// Points are collected in local space with the offset added; the transform is
					// applied in one pass at the end.
					verts.Add (v + edgeCollider.offset);
				}
				closedCollider = false;
				success = true;

			} else if (type == typeof(PolygonCollider2D)) {
				polygonCollider = collider as PolygonCollider2D;
				isPolygonCollider = true;
				closedCollider = true;
				success = true;

				List<List<Vector2>> pathsFromCache;
				// The world cache is bypassed when forceTransform is given, because those paths
				// are not in the collider's own world space.
				if (forceTransform == null && m_polygonCollidersWorldCache.TryGetValue (polygonCollider, out pathsFromCache)) {
					Vector3 lastPosition;
					if (m_polygonCollidersPreviousPosition.TryGetValue (polygonCollider, out lastPosition))
					{
						// all from cache, yaay!
						Vector3 position = polygonCollider.transform.position;
						// Only position x and y are compared with the recorded position; the cache
						// entry is rebuilt when either differs.
						if (lastPosition.x == position.x && lastPosition.y == position.y)
						{
							paths.Count = pathsFromCache.Count;

							for (int i = 0; i < paths.Count; i++) {
								paths.GetPath (i).AddRange (pathsFromCache [i]);
							}

							// The early return skips the transform pass below, because cached
							// points are already in world space.
							return true;
						}
						else
							m_polygonCollidersPreviousPosition.Remove (polygonCollider);
					}
					// Stale entries are removed here so the Add calls at the end do not throw on a
					// duplicate key.
					m_polygonCollidersWorldCache.Remove (polygonCollider);
				}

				List<Vector2[]> polygonPaths;
				// Local-space polygon paths are read from the collider once and kept until
				// ClearCache.
				if (!m_polygonCollidersCache.TryGetValue (polygonCollider, out polygonPaths)) {
					polygonPaths = new List<Vector2[]> ();
					for (int i = 0; i < polygonCollider.pathCount; i++) {
						polygonPaths.Add (polygonCollider.GetPath (i));
					}
					m_polygonCollidersCache.Add (polygonCollider, polygonPaths);
				}

				paths.Count = polygonPaths.Count;

				for (int i = 0; i < polygonPaths.Count; i++) {
					List<Vector2> pointsList = paths.GetPath (i);
					var pointsArray = polygonPaths [i];

					for (int j = 0; j < pointsArray.Length; j++) {
						pointsList.Add(pointsArray[j] + polygonCollider.offset);
					}
				}
			} 
			else if(type == typeof(BoxCollider2D))
			{
				BoxCollider2D boxCollider = collider as BoxCollider2D;

				// E.g. offset (0,1) and size (2,4) give top 3, bottom -1, left -1, right 1, so the
				// corners run clockwise from the top-left: (-1,3), (1,3), (1,-1), (-1,-1), before
				// transforming.
				float top = boxCollider.offset.y + (boxCollider.size.y / 2);
				float bottom = boxCollider.offset.y - (boxCollider.size.y / 2);
				float left = boxCollider.offset.x - (boxCollider.size.x / 2);
				float right = boxCollider.offset.x + (boxCollider.size.x / 2);

				paths.Count = 1;
				List<Vector2> verts = paths.GetPath (0);
				verts.Add(new Vector2(left, top));
				verts.Add(new Vector2(right, top));
				verts.Add(new Vector2(right, bottom));
				verts.Add(new Vector2(left, bottom));
				closedCollider = true;
				success = true;
			}
			else {
				// Unsupported colliders report failure and leave paths untouched.
				closedCollider = false;
				success = false;
			}

			if (success) {
				// TransformPoint applies position, rotation and scale to each local vertex;
				// storing the result as Vector2 drops z.
				Transform transform = forceTransform ?? collider.GetComponent<Transform> ();
				for (int i = 0; i < paths.Count; i++) {
					List<Vector2> path = paths.GetPath (i);
					for (int j = 0; j < path.Count; j++) {
						var vert = path [j];
						path [j] = transform.TransformPoint (vert);
					}
				}

				// Copies are cached so later reuse of this pooled instance cannot change them; the
				// current position is recorded as the key that keeps them valid.
				if (isPolygonCollider && forceTransform == null) {
					List<List<Vector2>> toCachePaths = new List<List<Vector2>> ();
					for (int i = 0; i < paths.Count; i++) {
						toCachePaths.Add (new List<Vector2> (paths.GetPath (i)));
					}
					m_polygonCollidersWorldCache.Add (polygonCollider, toCachePaths);
					m_polygonCollidersPreviousPosition.Add (polygonCollider, transform.position);
				}
			}

			return success;
		}

		// gets the closest point to a target that lays around 
		public static bool SnapToGround(Transform target, GameObject ground, float maxDistance, out float distance, out Vector2 snapPosition)
		{
			bool success = false;

			// get the closest point around the ground
			distance = maxDistance;
			// distance starts at maxDistance, so only points strictly closer than it succeed.
			snapPosition = Vector2.zero;

			var collider = ground.GetComponent<Collider2D> ();
			ColliderPaths paths = GetColliderPathsInstance ();
			bool closedCollider;

			if (GetColliderPaths (collider, ref paths, out closedCollider)) {
				for (int k = 0; k < paths.Count; k++) {
					List<Vector2> path = paths.GetPath (k);
					// Open paths skip the segment that would close the loop.
					for (int i = 0; i < (closedCollider ? path.Count : path.Count - 1); i++) {
						int nextIndex = (i + 1 == path.Count ? 0 : i + 1);
						// target.position keeps its z in the Vector3 call; it is dropped when the
						// result is cast back to Vector2.
						Vector2 closestPoint = (Vector2)Math.GetClosestPointOnLine ((Vector3)path [i], (Vector3)path [nextIndex], target.position, true);
						float thisDistance = (closestPoint - (Vector2)target.position).magnitude;
						if (thisDistance < distance) {
							success = true;
							snapPosition = closestPoint;
							distance = thisDistance;
						}
					}
				}
			} 
			else {
				// Path used when the ground's collider type is unsupported: vertices come from a
				// Ferr2DT_PathTerrain, shifted only by the terrain's position, and every path is
				// treated as a closed loop.
				Ferr2DT_PathTerrain terrain = ground.GetComponent<Ferr2DT_PathTerrain> ();
				List<List<Vector2>> paths2 = terrain.GetColliderVerts ();

				Vector2 groundPosition = (Vector2)terrain.transform.position;

				for (int k = 0; k < paths2.Count; k++) {
					List<Vector2> path = paths2 [k];
					for (int i = 0; i < path.Count; i++) {
						int nextIndex = (i + 1 == path.Count ? 0 : i + 1);
						Vector2 closestPoint = (Vector2)Math.GetClosestPointOnLine ((Vector3)(groundPosition + path [i]), (Vector3)(groundPosition + path [nextIndex]), target.position, true);
						float thisDistance = (closestPoint - (Vector2)target.position).magnitude;
						if (thisDistance < distance) {
							success = true;
							snapPosition = closestPoint;
							distance = thisDistance;
						}
					}
				}
			}

			// The pooled instance is returned on both branches, even though the terrain branch
			// does not use it.
			FreeColliderPathsInstance (paths);

			return success;
		}

		public static void SnapToGround(Transform target, GameObject ground)
		{
			float distance;
			Vector2 snapPosition;
			// An infinite maxDistance lets any found segment count, so the target moves unless no
			// segment was found.
			if (SnapToGround (target, ground, float.PositiveInfinity, out distance, out snapPosition)) {
				target.position = (Vector3)snapPosition;
			}
		}

		public static bool GetClosestPointOnGround(GameObject sourceGameObject, BoxCollider2D positionCollider, Vector2 gravityDirection, float maxLength, LayerMask platformLayers, LayerMask oneWayPlatformLayers, out Vector2 groundClosestPointPosition, out GameObject ground)
		{
			// Works on the box collider's world-space bounds, so rotation and scale are already
			// folded in.
			Bounds boundsInWorld = positionCollider.bounds;

			Vector2 positionCenter = boundsInWorld.center;

			// calculate the rectangle containing the volume in which we have to look for collisions
			Vector2 min = Vector2.zero ;
			Vector2 max = Vector2.zero;

			Vector2 pt1 = Vector2.zero;
			Vector2 pt2 = Vector2.zero;

			// Any nonzero y in gravity selects the vertical case; x is used only when y is exactly
			// zero.
			if (gravityDirection.y != 0)
			{ 
				float gravityHorSign = Mathf.Sign (gravityDirection.y);

				// The 0.01 inset keeps the search rectangle just inside the box's sides.
				float horizontalOffset = 0.01f;
				float footEdgeHeight = positionCenter.y + boundsInWorld.extents.y * gravityHorSign;
				// The reach is gravityDirection.y times maxLength, so a gravity vector that is not
				// unit length scales the search.
				float finalHeight = footEdgeHeight + gravityDirection.y * maxLength;

				float finalLength = boundsInWorld.extents.x - horizontalOffset;
				// E.g. center (0,0), extents (0.5,1), gravity (0,-1), maxLength 2: footEdgeHeight
				// -1, finalHeight -3, rectangle x from -0.49 to 0.49 and y from -3 to 0, foot
				// segment from (-0.49,-1) to (0.49,-1).
				min = new Vector2((positionCenter.x - finalLength), Mathf.Min(positionCenter.y, finalHeight));
				max = new Vector2 ((positionCenter.x + finalLength), Mathf.Max(positionCenter.y, finalHeight));

				pt1 = new Vector2(min.x, footEdgeHeight);
				pt2 = new Vector2(max.x, footEdgeHeight);
			}
			else
			{
				// x direction
				float gravityHorSign = Mathf.Sign (gravityDirection.x);

				float verticalOffset = 0.01f;
				// Same construction turned sideways: the foot edge is the box side facing
				// gravity's x sign.
				float footEdgeWidth = positionCenter.x + boundsInWorld.extents.x * gravityHorSign;
				float finalWidth = footEdgeWidth + gravityDirection.x * maxLength;

				float finalLength = boundsInWorld.extents.y - verticalOffset;
				min = new Vector2 (Mathf.Min (positionCenter.x, finalWidth), (positionCenter.y - finalLength));
				max = new Vector2 (Mathf.Max (positionCenter.x, finalWidth), (positionCenter.y + finalLength));

				pt1 = new Vector2 (footEdgeWidth, min.y);
				pt2 = new Vector2 (footEdgeWidth, max.y);
			}

			Rect collisionRectangle = new Rect (min.x, min.y, max.x - min.x, max.y - min.y);
				
			return getClosestPointOnGround (sourceGameObject, collisionRectangle, pt1, pt2, gravityDirection, maxLength, platformLayers, oneWayPlatformLayers, out groundClosestPointPosition, out ground);
		}

		/// <summary>
		/// Shared static buffer; OverlapAreaNonAlloc returns at most its 30 slots, and overlaps
		/// beyond that are not seen.
		/// </summary>
		private static Collider2D[] s_closestPointOnGroundResults = new Collider2D[30];

		private static bool getClosestPointOnGround(GameObject sourceGameObject, Rect collisionRectangle, Vector2 footPt1, Vector2 footPt2, Vector2 gravityDirection, float maxLength, LayerMask platformLayers, LayerMask oneWayPlatformLayers, out Vector2 groundClosestPoint, out GameObject ground)
		{
			// One query over both layer masks; whether a hit is a one-way platform is decided per
			// collider afterwards.
			int count = Physics2D.OverlapAreaNonAlloc (collisionRectangle.min, collisionRectangle.max, s_closestPointOnGroundResults, platformLayers.value | oneWayPlatformLayers.value);

			bool success = false;
			float minDistance = float.PositiveInfinity;
			Vector2 bestClosestPoint = Vector2.zero;
			GameObject theGround = null;

			for (int i = 0; i < count; i++)
			{		
				var collider = s_closestPointOnGroundResults [i];

				GameObject go = collider.gameObject;
				// The source object's own colliders are skipped so it never counts as its own
				// ground.
				if (go == sourceGameObject)
					continue;

				ColliderPaths platformPaths = GetColliderPathsInstance ();
				bool closedCollider;

				if (GetColliderPaths (collider, ref platformPaths, out closedCollider)) {
					
					// Layer bit test: a collider on layer 8 is one-way when bit 1<<8, that is 256,
					// is set in the one-way mask.
					bool oneWayPlatform = (oneWayPlatformLayers.value & (1 << go.layer)) > 0;

					for (int k = 0; k < platformPaths.Count; k++) {
						List<Vector2> points = platformPaths.GetPath (k);

						Vector2 result;
						float distance;
						// The foot points go in swapped, footPt2 then footPt1, as the detection's
						// footPt1 and footPt2 parameters.
						if (getClosestPointOnGroundDetection (collisionRectangle, footPt2, footPt1, gravityDirection, points, closedCollider, oneWayPlatform, out result, out distance)) {
							if (distance < minDistance) {
								success = true;
								bestClosestPoint = result;
								minDistance = distance;
								theGround = go;
							}
						}
					}
				}

				// Returned to the pool for every overlap, including those whose paths could not be
				// built.
				FreeColliderPathsInstance (platformPaths);
			}

			if (success) {

				ground = theGround;
				groundClosestPoint = bestClosestPoint;
				return true;
			}

			groundClosestPoint = Vector2.zero;
			ground = null;
			return false;
		}

		private static bool getClosestPointOnGroundDetection(Rect collisionRectangle, Vector2 footPt1, Vector2 footPt2, Vector2 projectionDirection, List<Vector2> points, bool closedCollider, bool oneWayPlatform, out Vector2 result, out float distance)
		{
			// Open paths skip the closing segment.
			int max = (closedCollider ? points.Count : points.Count - 1);

			bool success = false;
			result = Vector2.zero;
			distance = float.PositiveInfinity;
			for (int j = 0; j < max; j++)
			{
				Vector2 pt1 = points [j];
				// For closed paths j + 1 == max happens only on the last point, which wraps to
				// index 0.
				Vector2 pt2 = points [(closedCollider && j + 1 == max) ? 0 : j + 1];

				// Zero-length segments and segments failing the rectangle test are ignored.
				if (pt1 != pt2 && Math.LineIntersectsRect (pt1, pt2, collisionRectangle))
				{	
					bool collisionTest = true;

					// if it is a one-side collider, then if it is not above the platform it doesn't count the collision
					if (oneWayPlatform) {
						// Segments of platforms that are not one-way skip this test and always
						// count.
						collisionTest = CheckIfAbovePlatform (pt1, pt2, footPt1, footPt2, projectionDirection); 
					}

					if (collisionTest) {

						Vector2 closestPoint;
						float thisDistance; 
						// Each segment gets its own distance, and the smallest across the path is
						// kept.
						GetClosestPointOnLineInDirection (footPt1, footPt2, projectionDirection, pt1, pt2, out closestPoint, out thisDistance);

						if (thisDistance < distance) {
							success = true;
							result = closestPoint;
							distance = thisDistance;
						}
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Gets the closest point on line in a given direction
		/// IMPORTANT: TO USE THIS METHOD, INPUT VECTORS CAN'T BE 0
		/// </summary>
		public static void GetClosestPointOnLineInDirection(Vector2 A1, Vector2 A2, Vector2 direction, Vector2 B1, Vector2 B2, out Vector2 result, out float distance)
		{	
			// find if lines intersect in a given direction
			Vector2 intersection = Vector2.zero;
			// If the line from A1 along direction meets line B1B2, the result is picked among the
			// ends of B1B2 and the direction hits from A1 and A2; otherwise the end of B1B2 nearer
			// to line A1A2 is returned.
			bool linesIntersect = Math.LinesIntersection (A1, A1 + direction, B1, B2, false, out intersection);

			if (linesIntersect) {

				// calculate where the B1B2 lays on A1 A2 direction
				Vector2 intersection2 = Vector2.zero;
				// Its success flag is not checked; intersection2 is used only when a projection
				// below fails.
				Math.LinesIntersection (A2, A2 + direction, B1, B2, false, out intersection2);

				Vector2 result1;
				Vector2 result2;
				bool b1Success;
				Vector2 B1f, B2f;
				bool b1SuccessF;

				Vector2 result1closestPoint1;
				// B1 and B2 are projected onto segment A1A2; a failed projection is replaced below
				// by a direction hit.
				bool success1 = Math.GetClosestPointOnSegment (A1, A2, B1, out result1closestPoint1);
				Vector2 result1closestPoint2;
				bool success2 = Math.GetClosestPointOnSegment (A1, A2, B2, out result1closestPoint2);

				// Orders the two projections along the A2-to-A1 axis: each vector from A2 is
				// weighted by squared length times the cosine to that axis. E.g. A1 (0,0), A2
				// (2,0): a projection at (0.5,0) scores 2.25 and one at (1.5,0) scores 0.25, so
				// the one nearer A1 scores higher.
				Vector2 directionNormalized = (A1 - A2).normalized;
				Vector2 point1vector = result1closestPoint1 - A2;
				Vector2 point2vector = result1closestPoint2 - A2;
				float vector1DotResult = Vector2.Dot (directionNormalized, point1vector.normalized);
				float vector2DotResult = Vector2.Dot (directionNormalized, point2vector.normalized);

				// The end of B whose projection lies nearer A1 is paired with the A1 side
				// (result1, result2); the other is paired with the A2 side (B1f, B2f).
				if (point1vector.sqrMagnitude * (vector1DotResult) > point2vector.sqrMagnitude * (vector2DotResult)) {
					result1 = B1;
					result2 = result1closestPoint1;
					b1Success = success1;
					B1f = B2;
					B2f = result1closestPoint2;
					b1SuccessF = success2;
				} else {
					result1 = B2;
					result2 = result1closestPoint2;
					b1Success = success2;
					B1f = B1;
					B2f = result1closestPoint1;
					b1SuccessF = success1;
				}

				// If that end's projection failed, the A1 pair falls back to the direction hit
				// from A1 and A1 itself.
				if (!b1Success)
				{
					result1 = intersection;
					result2 = A1;
				}

				// Likewise the A2 pair falls back to the direction hit from A2 and A2.
				if (!b1SuccessF) {
					B1f = intersection2;
					B2f = A2;
				}

				// The shorter pair wins and its B-side point is returned. E.g. A1 (0,0), A2 (2,0),
				// direction (0,-1), B1 (0,-1), B2 (2,-3), with both projections succeeding: the
				// pairs measure 1 and 3, so the result is (0,-1) at distance 1.
				float distanceToA1 = Vector2.Distance (result2, result1);
				float distanceToA2 = Vector2.Distance (B2f, B1f);
				if (distanceToA1 < distanceToA2) {			
					distance = distanceToA1;
					result = result1;
				}
				else {
					distance = distanceToA2;
					result = B1f;
				}
			} else {
				// No hit along direction: each end of B is measured against its closest point on
				// line A1A2.
				Vector2 resultClosest1 = (Vector2)Math.GetClosestPointOnLine ((Vector3)A1, (Vector3)A2, (Vector3)B1, false);
				Vector2 resultClosest2 = (Vector2)Math.GetClosestPointOnLine ((Vector3)A1, (Vector3)A2, (Vector3)B2, false);

				float B1Result = Vector2.Distance (resultClosest1, B1);
				float B2Result = Vector2.Distance (resultClosest2, B2);

				if (B1Result < B2Result) {
					distance = B1Result;
					result = B1;
				}
				else
				{
					distance = B2Result;
					result = B2;
				}

			}
		}

		// checks if an object can collide or not with a given one-way platform
		public static bool CheckIfAbovePlatform(Vector2 pt1, Vector2 pt2, Vector2 footPt1, Vector2 footPt2, Vector2 gravityDirection)
		{
			// the platform can be colliding with feet if
			// (p1 or p2) is inside (footPt1 or footPt2)
			// or if the lines are intersecting
			// or if feetLine is inside platform

			bool success = false;

			// first, project platform vertices into feet canvas, projected vertices 1 and 2
			// then project vertices footpt1 and footpt2 into platform line, they become projectedFoot1 and projectedFoot2

			// then try to find a direction between pt1 and projectedFoot1 (and pt2 and projectedFoot2)
			// if the direction is equal to the gravity direction, then point has passed the platform

			bool pPt1;
			// Each platform end is projected onto the foot segment; when that succeeds, the
			// projection is carried along gravity back to the platform line, otherwise the end
			// itself is used.
			Vector2 projectedVertex1 = Math.GetClosestPointOnSegment(footPt1, footPt2, pt1, out pPt1);
			Vector2 projectedFoot1;
			if (pPt1) {
				Math.LinesIntersection (pt1, pt2, projectedVertex1, projectedVertex1 + gravityDirection, false, out projectedFoot1);
			} else
				projectedFoot1 = pt1;

			bool pPt2;
			Vector2 projectedVertex2 = Math.GetClosestPointOnSegment(footPt1, footPt2, pt2, out pPt2);
			Vector2 projectedFoot2;
			if (pPt2) {
				Math.LinesIntersection (pt1, pt2, projectedVertex2, projectedVertex2 + gravityDirection, false, out projectedFoot2);
			} else
				projectedFoot2 = pt2;


			// Each vector runs from the feet to the platform; a zero vector normalizes to zero,
			// gives a dot of 0 and so passes.
			Vector2 direction1 = (projectedFoot1 - projectedVertex1);
			Vector2 direction2 = (projectedFoot2 - projectedVertex2);

			Vector2 directionNormalized1 = direction1.normalized;
			Vector2 directionNormalized2 = direction2.normalized;

			// Both ends must lie on the gravity side of the feet. E.g. gravity (0,-1), feet at y
			// 0, level platform at y -0.5: both dots are 1 and it counts; at y 0.5 both are -1 and
			// it is ignored.
			if (Vector2.Dot (directionNormalized1, gravityDirection) >= 0 && Vector2.Dot (directionNormalized2, gravityDirection) >= 0)
				success = true;

			return success;
		}

		#endregion

	}
}
