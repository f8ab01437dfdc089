/*
 * Finds the nearest platform surface in a given direction from a box collider, for placing
 * shadows. ComputeProjection turns the box and direction into a search rectangle reaching past the
 * box's leading face, plus a two-point foot on that face. projection gathers overlapping platform
 * colliders, reads their outline paths and keeps the hit with the smallest distance from
 * obstacleDetection. One-way platforms count only when checkIfAbovePlatform accepts the edge. Each
 * hit's ShadowSortingOrder and GroundType are cached per GameObject in static dictionaries that
 * all instances share until ClearCache.
 */
using System;

using UnityEngine;
using System.Collections.Generic;
using Pankapu.Helper;

namespace Pankapu
{
    public class ShadowProjection : MonoBehaviour
    {  
        /// <summary>
        /// Colliders on these layers or the one-way layers are candidates; one-way hits get an
        /// extra side test.
        /// </summary>
        public LayerMask PlatformLayers;

        public LayerMask OneWayPlatformLayers;

        /// <summary>
        /// Only its world bounds are used, as the box to project from.
        /// </summary>
        public BoxCollider2D PositionCollider;

        /// <summary>
        /// A nearest hit carrying this tag makes the query return no projection.
        /// </summary>
        private const string HIDE_SHADOW = "HideShadow";
         
        /// <summary>
        /// Fixed buffer: at most five overlapping colliders are considered per query.
        /// </summary>
        private Collider2D[] m_collisionResults = new Collider2D[5];

        /// <summary>
        /// A missing component is cached as null as well, and entries leave only through
        /// ClearCache.
        /// </summary>
        private static Dictionary<GameObject, ShadowSortingOrder> s_shadowSortingOrderCache = new Dictionary<GameObject, ShadowSortingOrder>();
        private static Dictionary<GameObject, GroundType> s_groundTypeCache = new Dictionary<GameObject, GroundType>();

        private void OnDestroy()
        {
            PositionCollider = null;

            m_collisionResults = null;
        }

        public bool ComputeProjection(Vector2 projectionDirection, float maxLength, out Vector2 result, out GroundType groundType, out ShadowSortingOrder shadowSortingOrder)
        {
            var boxBounds = PositionCollider.bounds;

            Vector2 position2D = PositionCollider.bounds.center;
             
            Vector2 ptA = Vector2.zero; 
            Vector2 ptB = Vector2.zero;

            Vector2 footPt1 = Vector2.zero;
            Vector2 footPt2 = Vector2.zero;

            // Any nonzero y selects the vertical case; x matters only when y is exactly 0.
            if (projectionDirection.y != 0)
            {

                float dirSign = Mathf.Sign(projectionDirection.y);

                // E.g. centre y 0, half height 1, direction (0,-1), maxLength 8: the face is at -1
                // and the far edge at -9, so the rectangle spans y -9 to 0; a non-unit direction
                // scales the reach.
                float bottomBoxPosition = position2D.y + boxBounds.extents.y * dirSign;

                float bottomOrTopOffset = bottomBoxPosition + projectionDirection.y * maxLength;

                float ptSize = boxBounds.extents.x - 0.01f;

                ptA = new Vector2(position2D.x - ptSize, Mathf.Min(position2D.y, bottomOrTopOffset));  // Bottom left
                ptB = new Vector2(position2D.x + ptSize, Mathf.Max(position2D.y, bottomOrTopOffset)); // Top right
                               
                // The foot is the box's leading face, spanning the rectangle's width; hits are
                // measured from it.
                footPt1 = new Vector2(ptA.x, bottomBoxPosition);
                footPt2 = new Vector2(ptB.x, bottomBoxPosition);
            }
            else
            {
                // A zero direction lands here with Mathf.Sign(0) = 1, so the rectangle only
                // reaches from the centre to the right face.
                float dirSign = Mathf.Sign(projectionDirection.x);

                float extremBoxPosition = position2D.x + boxBounds.extents.x * dirSign;

                float leftOrRightOffset = extremBoxPosition + projectionDirection.x * maxLength;
               
                float ptSize = boxBounds.extents.y - 0.01f; // small offset
                
                ptA = new Vector2(Mathf.Min(position2D.x, leftOrRightOffset), position2D.y - ptSize);  // Bottom left
                ptB = new Vector2(Mathf.Max(position2D.x, leftOrRightOffset), position2D.y + ptSize); // Top right

                footPt1 = new Vector2(extremBoxPosition, (ptA.y));
                footPt2 = new Vector2(extremBoxPosition, (ptB.y)); 
            }
             
            Rect collisionRectangle = new Rect(ptA.x, ptA.y, ptB.x - ptA.x, ptB.y - ptA.y);
            return projection(collisionRectangle, footPt1, footPt2, projectionDirection, maxLength, out result, out groundType, out shadowSortingOrder);
        }
         
        protected bool projection(Rect collisionRectangle, Vector2 footPt1, Vector2 footPt2, Vector2 projectionDirection, float maxLength, out Vector2 result, out GroundType groundType, out ShadowSortingOrder shadowSortingOrder)
        { 
            // Both masks go into one overlap query, whose results fill m_collisionResults up to
            // its length.
            int collisionCount = Physics2D.OverlapAreaNonAlloc(collisionRectangle.min, collisionRectangle.max, m_collisionResults, PlatformLayers.value | OneWayPlatformLayers.value);
             
            bool found = false;

            float minSqrDistance = float.PositiveInfinity;

            Vector2 closePoint = Vector2.zero;

            GameObject closestGameObject = null;

            for (int t = 0; t < collisionCount; t++)
            {
                var collider = m_collisionResults[t];

                GameObject go = collider.gameObject;

                // The object carrying this component is ignored, so its own collider never counts
                // as ground.
                if (go != gameObject)
                {
                    // Handle one way platform
                    bool oneWayPlatform = (OneWayPlatformLayers.value & (1 << go.layer)) > 0;

                    // Acquired here and released by FreeColliderPathsInstance below, whether or
                    // not paths were read.
                    ColliderUtils.ColliderPaths cPaths = ColliderUtils.GetColliderPathsInstance();

                    bool foundPath = false; 

                    // foundPath is passed on as the closed flag, deciding whether the last outline
                    // point links back to the first.
                    if (ColliderUtils.GetColliderPaths(collider, ref cPaths, out foundPath, null))
                    {
                        for (int i = 0; i < cPaths.Count; i++)
                        {
                            var cPathPoints = cPaths.GetPath(i);

                            Vector2 point;

                            float dist;

                            // The foot points are passed swapped, so inside obstacleDetection the
                            // first foot point is the right end (vertical) or top end
                            // (horizontal).
                            if (obstacleDetection(collisionRectangle, footPt2, footPt1, projectionDirection, cPathPoints, foundPath, oneWayPlatform, out point, out dist))
                            {
                                // Compares the Vector2.Distance values from getClosestPoint; the
                                // smallest across all colliders and paths wins.
                                if (dist < minSqrDistance)
                                {
                                    found = true;
                                    closePoint = point;
                                    minSqrDistance = dist;
                                    closestGameObject = go;
                                }
                            }
                        } 
                    }

                    ColliderUtils.FreeColliderPathsInstance(cPaths);
                }
            }
             
            if (found)
            { 
                // A tagged nearest hit suppresses the shadow even when other hits lie behind it.
                if(closestGameObject.CompareTag(HIDE_SHADOW))
                {
                    result = Vector2.zero;
                    shadowSortingOrder = null;
                    groundType = null;
                    return false;
                }


                // Result runs from the foot line point given by GetClosestPointOnLineV2 to the
                // hit; GroundedElementShadow uses its y and its magnitude.
                Vector2 footPoint = Helper.Math.GetClosestPointOnLineV2(footPt2, footPt1, closePoint, false);

                result = closePoint - footPoint;



                // Component lookups happen once per ground object for all instances; later hits
                // read the cache.
                if (!s_shadowSortingOrderCache.TryGetValue(closestGameObject, out shadowSortingOrder))
                {
                    shadowSortingOrder = closestGameObject.GetComponent<ShadowSortingOrder>();
                    s_shadowSortingOrderCache.Add(closestGameObject, shadowSortingOrder);
                }

                if (!s_groundTypeCache.TryGetValue(closestGameObject, out groundType))
                {
                    groundType = closestGameObject.GetComponent<GroundType>();
                    s_groundTypeCache.Add(closestGameObject, groundType);
                }

                return true;
            } 
             
            result = Vector2.zero;
            shadowSortingOrder = null;
            groundType = null;
            return false;
        }

        /// <summary>
        /// Empties both shared caches; nothing else in the class removes entries.
        /// </summary>
        public static void ClearCache()
        {
            s_shadowSortingOrderCache.Clear();
            s_groundTypeCache.Clear();
        }

        /// <summary>
        /// Tests each outline edge against the search rectangle and returns the nearest usable
        /// point; open paths drop the closing edge, and closed ones wrap j to 0.
        /// </summary>
        private bool obstacleDetection(Rect collisionRectangle, Vector2 footPt1, Vector2 footPt2, Vector2 projectionDirection, List<Vector2> points, bool closedCollider, bool oneWayPlatform, out Vector2 result, out float distance)
        { 
            int length = closedCollider ? points.Count : points.Count - 1;

            bool found = false;

            result = Vector2.zero;

            distance = float.PositiveInfinity;

            for (int i = 0; i < length; i++)
            {
                Vector2 point1 = points[i];

                int j = i + 1;

                if (closedCollider && j == length)
                {
                    j = 0;
                }

                Vector2 point2 = points[j]; 

                // Zero-length edges are skipped.
                if (point1 != point2 && Helper.Math.LineIntersectsRect(point1, point2, collisionRectangle))
                {
                    // Ordinary platforms always count; one-way ones only when checkIfAbovePlatform
                    // accepts the edge.
                    bool oneWayHit = !oneWayPlatform;

                    if (oneWayPlatform)
                    {
                        oneWayHit = checkIfAbovePlatform(point1, point2, footPt1, footPt2, projectionDirection);
                    }

                    if (oneWayHit)
                    { 
                        Vector2 pt;

                        float sqrDist;

                        getClosestPoint(footPt1, footPt2, projectionDirection, point1, point2, out pt, out sqrDist);

                        if (sqrDist < distance)
                        { 
                            found = true; 
                            result = pt;
                            distance = sqrDist;
                        }
                    }
                }
            }
             
            return found;
        }

        /// <summary>
        /// Pairs each edge end with its GetClosestPointOnSegment point on the foot; when that is on
        /// the segment, the end is replaced by the edge's intersection with the ray from it along
        /// projectionDirection. The edge passes only if both resulting offsets have a non-negative
        /// dot with projectionDirection; an offset of zero normalizes to zero and passes.
        /// </summary>
        private bool checkIfAbovePlatform(Vector2 pt1, Vector2 pt2, Vector2 footPt1, Vector2 footPt2, Vector2 projectionDirection)
        {
            bool foundHit = false;

            bool pointOnSegment;

            Vector2 closestPoint1 = Helper.Math.GetClosestPointOnSegment(footPt1, footPt2, pt1, out pointOnSegment); 

            Vector2 localPoint1; 
            if (pointOnSegment)
            {
                Helper.Math.LinesIntersection(pt1, pt2, closestPoint1, closestPoint1 + projectionDirection, false, out localPoint1);

            }
            else
            {
                localPoint1 = pt1;
            }


            Vector2 closestPoint2 = Helper.Math.GetClosestPointOnSegment(footPt1, footPt2, pt2, out pointOnSegment);
             
            Vector2 localPoint2; 

            if (pointOnSegment)
            {
                Helper.Math.LinesIntersection(pt1, pt2, closestPoint2, closestPoint2 + projectionDirection, false, out localPoint2);

            }
            else
            {
                localPoint2 = pt2;
            }

             
            Vector2 realSegment = localPoint1 - closestPoint1;

            Vector2 realSegment2 = localPoint2 - closestPoint2;

            Vector2 ptSegment1Normalized = realSegment.normalized;
            Vector2 ptSegment2Normalized = realSegment2.normalized;

            if (((Vector2.Dot(ptSegment1Normalized, projectionDirection) >= 0) && (Vector2.Dot(ptSegment2Normalized, projectionDirection) >= 0)))
            {
                foundHit = true;
            }

            return foundHit;
        }

        /// <summary>
        /// If the ray from backFoot meets the edge line, it ranks the two ends, replaces an end
        /// whose foot point is off the segment by the ray hit from backFoot or frontFoot, and
        /// returns the nearer candidate.
        /// </summary>
        private void getClosestPoint(Vector2 backFoot, Vector2 frontFoot, Vector2 projectionDirection, Vector2 pt1, Vector2 pt2, out Vector2 result, out float distance)
        {
            Vector2 ptOnFoot;
            if (Helper.Math.LinesIntersection(backFoot, backFoot + projectionDirection, pt1, pt2, false, out ptOnFoot))
            {
                Vector2 nptOnFoot;
                Helper.Math.LinesIntersection(frontFoot, frontFoot + projectionDirection, pt1, pt2, false, out nptOnFoot);


                Vector2 cPoint1Sp;
                Vector2 cPoint1DSp;
                bool cPtBelongsToSeg;

                Vector2 cPoint2Sp;
                Vector2 cPoint2DSp;
                bool cPt2BelongsToSeg;

                Vector2 closestPoint2;
                Vector2 closestPoint1;

                bool hasFoundPointOnSegment = Helper.Math.GetClosestPointOnSegment(backFoot, frontFoot, pt1, out closestPoint1);

                bool hasFoundPoint2OnSegment = Helper.Math.GetClosestPointOnSegment(backFoot, frontFoot, pt2, out closestPoint2); 

                Vector2 reverseProjectionDirection = (backFoot - frontFoot).normalized;

                Vector2 closestPoint1Direction = closestPoint1 - frontFoot;
                Vector2 closestPoint2Direction = closestPoint2 - frontFoot;


                float closestPoint1DotDirection = Vector2.Dot(reverseProjectionDirection, closestPoint1Direction.normalized);
                float closestPoint2DotDirection = Vector2.Dot(reverseProjectionDirection, closestPoint2Direction.normalized);


                // Score is the squared distance from frontFoot times its alignment toward
                // backFoot, e.g. a foot point 2 units toward backFoot scores 4, and one at
                // frontFoot scores 0.
                if (closestPoint1Direction.sqrMagnitude * closestPoint1DotDirection > closestPoint2Direction.sqrMagnitude * closestPoint2DotDirection)
                {
                    cPoint1Sp = pt1;
                    cPoint1DSp = closestPoint1;
                    cPtBelongsToSeg = hasFoundPointOnSegment;

                    cPoint2Sp = pt2;
                    cPoint2DSp = closestPoint2;
                    cPt2BelongsToSeg = hasFoundPoint2OnSegment;
                }
                else
                {
                    cPoint1Sp = pt2;
                    cPoint1DSp = closestPoint2;
                    cPtBelongsToSeg = hasFoundPoint2OnSegment;

                    cPoint2Sp = pt1;
                    cPoint2DSp = closestPoint1;
                    cPt2BelongsToSeg = hasFoundPointOnSegment;
                }

                // Clips the edge to the foot's width by using the ray hit from the matching foot
                // end.
                if (!cPtBelongsToSeg)
                {
                    cPoint1Sp = ptOnFoot;
                    cPoint1DSp = backFoot;
                }

                if (!cPt2BelongsToSeg)
                {
                    cPoint2Sp = nptOnFoot;
                    cPoint2DSp = frontFoot;
                }
                float dist1 = Vector2.Distance(cPoint1DSp, cPoint1Sp);
                float dist2 = Vector2.Distance(cPoint2DSp, cPoint2Sp);


                if (dist1 < dist2)
                {
                    distance = dist1;
                    result = cPoint1Sp;
                }
                else
                { 
                    distance = dist2;
                    result = cPoint2Sp;
                }
            }
            else
            {
                // Otherwise it returns the edge end nearer the foot line, with that distance.
                Vector2 closestPt1 = Helper.Math.GetClosestPointOnLine(backFoot, frontFoot, pt1, false);

                Vector2 closestPt2 = Helper.Math.GetClosestPointOnLine(backFoot, frontFoot, pt2, false);

                float dist1 = Vector2.Distance(closestPt1, pt1);
                float dist2 = Vector2.Distance(closestPt2, pt2);

                if (dist1 < dist2)
                {
                    distance = dist1;
                    result = pt1;
                }
                else
                {
                    distance = dist2;
                    result = pt2;
                }
            }
        }
    }
}
