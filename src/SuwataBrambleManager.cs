/*
 * Queues pooled bramble lethal zones and spawns them after a delay, optionally snapped onto the
 * surface of a ground collider. Spawn queues entries as given, while SpawnOnGround first moves
 * each position onto the ground's outline or circle, stores it relative to the ground and drops
 * those that cannot be placed. Run advances each queued entry's timer every frame and, once its
 * delay has passed, takes a zone from the pool, copies the entry's settings onto it, parents it
 * and activates it. Every queuing path calls createPool first, which also caches the bramble hit
 * box used for obstacle checks.
 */
using Pankapu.Helper;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public class SuwataBrambleManager : GameElement
    {
        #region Members & Properties

        public SuwataLethalZone SuwataBramblePrefab;

        public LayerMask ObstacleLayer;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy; the last instance to wake replaces any earlier
        /// one.
        /// </summary>
        private static SuwataBrambleManager s_singleton;
        private List<SpawnInfo> m_spawnsInfo = new List<SpawnInfo>();

        private MonoBehaviourPool<SuwataLethalZone> m_pool;
        /// <summary>
        /// Fixed buffers of 3 for the non-allocating queries; hits beyond the third are not seen.
        /// </summary>
        private RaycastHit2D[] m_raycastResults;
        private Collider2D[] m_obstacleResults;
        /// <summary>
        /// Offset and size of the prefab's hit box, read once in createPool and used to test spawn
        /// spots against obstacles.
        /// </summary>
        private Vector2 m_brambleColliderOffset;
        private Vector2 m_brambleColliderSize;

        #endregion

        #region Getters

        public static SuwataBrambleManager Singleton
        {
            get { return s_singleton; }
        }

        #endregion

        #region Game Element

        protected override void Awake()
        {
            base.Awake();
            s_singleton = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            s_singleton = null;
            SuwataBramblePrefab = null;
            m_spawnsInfo.Clear();
            m_spawnsInfo = null;
            if (m_pool != null)
            {
                m_pool.Destroy();
                m_pool = null;
            }
            m_raycastResults = null;
            m_obstacleResults = null;
        }

        /// <summary>
        /// Builds the pool and caches only on first use; later calls do nothing because m_pool is
        /// already set.
        /// </summary>
        private void createPool()
        {
            if (m_pool == null)
            {
                m_pool = new MonoBehaviourPool<SuwataLethalZone>(SuwataBramblePrefab, 1);
                // One pooled instance is fetched only to read its BoxCollider2D offset and size,
                // which are stored as Vector2 values.
                BoxCollider2D lethalZoneCollider = m_pool.GetObject().HitCollider;
                m_brambleColliderOffset = lethalZoneCollider.offset;
                m_brambleColliderSize = lethalZoneCollider.size;
                m_raycastResults = new RaycastHit2D[3];
                m_obstacleResults = new Collider2D[3];
            }
        }

        #endregion


        #region Members & Properties

        /// <summary>
        /// One pending bramble: how and where it spawns, whom it damages and after what delay.
        /// SpawnOnGround replaces Position with a point local to Ground, which Run applies as the
        /// zone's local position.
        /// </summary>
        public class SpawnInfo
        {
            public SpawnInfo(SuwataLethalZone.EType type, float delay,
                Vector3 position, float sizeFactor, int damages,
                Actor sourceActor, EAegisType sourceAegis, AbstractWeapon sourceWeapon)
            {
                Type = type;
                Delay = delay;
                Position = position;
                SizeFactor = sizeFactor;
                Damages = damages;
                SourceActor = sourceActor;
                SourceAegis = sourceAegis;
                SourceWeapon = sourceWeapon;
            }

            public SuwataLethalZone.EType Type;
            /// <summary>
            /// Set only by SpawnOnGround; when it stays null, Run unparents the zone and uses
            /// Position as given.
            /// </summary>
            public Transform Ground;
            public float Delay;
            public Vector3 Position;
            public Vector3 EulerAngles = Vector3.zero;
            public float SizeFactor;
            public int Damages;
            public AbstractWeapon SourceWeapon;
            public Actor SourceActor;
            public EAegisType SourceAegis;

            /// <summary>
            /// Seconds added up by Run since the entry was queued, compared against Delay.
            /// </summary>
            public float Timer { get; set; }
        }

        #endregion

        #region Public Methods

        public void Spawn(params SpawnInfo[] spawnInfos)
        {
            createPool();
            m_spawnsInfo.AddRange(spawnInfos);
        }

        /// <summary>
        /// When the collider yields paths, spawns are split left and right of the source, the
        /// outline edge under the source is found, and each side is walked outward along the
        /// outline; otherwise the collider is treated as a circle and each spawn's horizontal
        /// offset is wrapped around it as arc length.
        /// </summary>
        public void SpawnOnGround(Collider2D groundCollider, GameObject ground, Vector3 sourcePosition, params SpawnInfo[] spawnInfos)
        {
            ColliderUtils.ColliderPaths colliderPaths = ColliderUtils.GetColliderPathsInstance();
            bool colliderIsClosed;
            if (ColliderUtils.GetColliderPaths(groundCollider, ref colliderPaths, out colliderIsClosed))
            {
                createPool();
                // The ray starts 2 units above the source and runs 4 units down, covering ground
                // from 2 above to 2 below the source.
                Vector2 raycastOrigin = new Vector2(sourcePosition.x, sourcePosition.y + 2f);
                int colliderHitCount = Physics2D.RaycastNonAlloc(raycastOrigin, Vector2.down, m_raycastResults, 4f, 1 << ground.layer);
                bool validHitCollider = false;
                for (int i = 0; i < colliderHitCount; i++)
                {
                    RaycastHit2D rayCastHit = m_raycastResults[i];
                    if (rayCastHit.collider == groundCollider)
                    {
                        // A fraction of 0 puts the hit at the ray's origin, meaning the origin is
                        // already inside the ground, and nothing is spawned; only the first hit on
                        // this collider is judged.
                        if (rayCastHit.fraction > 0f)
                        {
                            validHitCollider = true;
                        }
                        break;
                    }
                }
                if (validHitCollider)
                {
                    List<SpawnInfo> spawnLeft = new List<SpawnInfo>();
                    List<SpawnInfo> spawnRight = new List<SpawnInfo>();
                    for (int i = 0; i < spawnInfos.Length; i++)
                    {
                        SpawnInfo info = spawnInfos[i];
                        info.Ground = groundCollider.transform;
                        if (info.Position.x < sourcePosition.x)
                        {
                            spawnLeft.Add(info);
                        }
                        else
                        {
                            spawnRight.Add(info);
                        }
                    }
                    // Both lists are ordered outward from the source so each walk continues from
                    // the edge the previous spawn used. E.g. source x 5 with spawns at 2, 4, 6, 9
                    // gives left [4, 2] and right [6, 9].
                    spawnLeft.Sort((x, y) => { return x.Position.x > y.Position.x ? -1 : 1; });
                    spawnRight.Sort((x, y) => { return x.Position.x < y.Position.x ? -1 : 1; });

                    List<StartEdge> startEdges = new List<StartEdge>();
                    for (int j = 0; j < colliderPaths.Count; j++)
                    {
                        List<Vector2> path = colliderPaths.GetPath(j);
                        // A closed path has one edge per point, including the wrap from the last
                        // point back to 0; an open path has one fewer. E.g. 4 points give edges
                        // 0-1, 1-2, 2-3, 3-0 when closed and 0-1, 1-2, 2-3 when open.
                        int pathIterateEnd = colliderIsClosed ? path.Count : path.Count - 1;
                        for (int i = 0; i < pathIterateEnd; i++)
                        {
                            int nextIndex = i + 1;
                            if (colliderIsClosed && nextIndex == pathIterateEnd)
                            {
                                nextIndex = 0;
                            }
                            Vector2 pointA = path[i];
                            Vector2 pointB = path[nextIndex];
                            if (pointA != pointB)
                            {
                                int pointLeft;
                                int pointRight;
                                // Endpoints are ordered by x so StartEdge stores the left point
                                // first, whichever way the path runs.
                                if (pointA.x < pointB.x)
                                {
                                    pointLeft = i;
                                    pointRight = nextIndex;
                                }
                                else
                                {
                                    pointLeft = nextIndex;
                                    pointRight = i;
                                }
                                Vector2 leftPoint = path[pointLeft];
                                Vector2 rightPoint = path[pointRight];
                                // Only edges whose x range contains the source are candidates; an
                                // edge ending exactly at the source x qualifies together with its
                                // neighbour.
                                if (leftPoint.x <= sourcePosition.x && rightPoint.x >= sourcePosition.x)
                                {
                                    bool isVertical = Mathf.Abs(pointA.x - pointB.x) < 0.01f;
                                    if (!isVertical)
                                    {
                                        // Edges steeper than 60 degrees are not walkable. E.g. a
                                        // rise of 1 over 1 gives 45 degrees and is kept, a rise of
                                        // 2 over 1 gives about 63.4 degrees and is rejected; a dx
                                        // under 0.01 counts as vertical and is skipped before
                                        // dividing.
                                        float slope = (pointA.y - pointB.y) / (pointA.x - pointB.x);
                                        float angle = Mathf.Abs(Mathf.Atan(slope)) * Mathf.Rad2Deg;
                                        if (angle <= 60f)
                                        {
                                            startEdges.Add(new StartEdge(j, pointLeft, pointRight));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (startEdges.Count > 0)
                    {
                        float distance = float.PositiveInfinity;
                        List<Vector2> path = null;
                        int pathLoop = 0;
                        int startLeftPtIndex = 0;
                        int startRightPtIndex = 0;
                        for (int i = 0; i < startEdges.Count; i++)
                        {
                            StartEdge startEdge = startEdges[i];
                            List<Vector2> hitPath = colliderPaths.GetPath(startEdge.PathIndex);
                            int currentPathLoop = colliderIsClosed ? hitPath.Count : hitPath.Count - 1;
                            int currentStartLeftPtIndex = startEdge.LeftPointIndex;
                            int currentStartRightPtIndex = startEdge.RightPointIndex;
                            Vector2 leftPt = hitPath[currentStartLeftPtIndex];
                            Vector2 rightPt = hitPath[currentStartRightPtIndex];
                            // slopeFactor places the source across the edge, 0 at its left end and
                            // 1 at its right. E.g. edge (0,0)-(4,2) and source (1,3) give factor
                            // 0.25, surface y 0.5 and distance 2.5; the edge with the smallest
                            // vertical distance wins.
                            float slopeFactor = (sourcePosition.x - leftPt.x) / (rightPt.x - leftPt.x);
                            float currentDistance = Mathf.Abs(sourcePosition.y - Vector2.Lerp(leftPt, rightPt, slopeFactor).y);
                            if (currentDistance < distance)
                            {
                                path = hitPath;
                                pathLoop = currentPathLoop;
                                startLeftPtIndex = currentStartLeftPtIndex;
                                startRightPtIndex = currentStartRightPtIndex;
                                distance = currentDistance;
                            }
                        }

                        checkGroundSpawns(spawnLeft, false, groundCollider, path, pathLoop, colliderIsClosed, startLeftPtIndex, startRightPtIndex);
                        checkGroundSpawns(spawnRight, true, groundCollider, path, pathLoop, colliderIsClosed, startLeftPtIndex, startRightPtIndex);
                    }
                }
            }
            else
            {
                // rond
                createPool();
                // Reached whenever GetColliderPaths returns false; the collider is then used as a
                // CircleCollider2D.
                CircleCollider2D circleCollider = groundCollider as CircleCollider2D;
                Transform transform = circleCollider.GetComponent<Transform>();
                Vector3 sourceDirection = sourcePosition - transform.position;
                float sourceAngleInRad = Mathf.Atan2(sourceDirection.y, sourceDirection.x);
                for (int i = 0; i < spawnInfos.Length; i++)
                {
                    SpawnInfo info = spawnInfos[i];
                    info.Ground = transform;
                    float radius = circleCollider.radius;
                    // The horizontal distance from the source is taken as arc length, angle =
                    // length / radius, negated so positive x moves clockwise. E.g. radius 2,
                    // source on top at 90 degrees, spawn 1 unit right: -0.5 rad, giving about 61.4
                    // degrees, a point down the right side.
                    float relativeAngleInRad = -(info.Position.x - sourcePosition.x) / radius;
                    float currentAngleInRad = sourceAngleInRad + relativeAngleInRad;
                    Vector3 position = transform.position + new Vector3(
                        Mathf.Cos(currentAngleInRad) * radius,
                        Mathf.Sin(currentAngleInRad) * radius);
                    info.Position = transform.InverseTransformPoint(position);
                    // Subtracting 90 degrees stands the zone along the circle's outward normal; at
                    // the top (90 degrees) the rotation is 0.
                    info.EulerAngles = new Vector3(0f, 0f, ((currentAngleInRad) * Mathf.Rad2Deg) - 90f);
                    m_spawnsInfo.Add(info);
                }
            }
            // Hands back the paths instance taken at the start, on both branches.
            ColliderUtils.FreeColliderPathsInstance(colliderPaths);
        }

        /// <summary>
        /// Walks one side's spawns, already sorted outward, along path from the start edge, setting
        /// each to the surface y under its x. The current edge carries over between spawns, and the
        /// first spawn that cannot be placed ends the walk, dropping it and every farther spawn on
        /// that side: an open path running out, a next edge that is vertical or steeper than 60
        /// degrees, or an obstacle other than the ground in the spawn box.
        /// </summary>
        private void checkGroundSpawns(List<SpawnInfo> spawns, bool goRight,
            Collider2D groundCollider, List<Vector2> path, int pathLoop, bool groundClosedCollider,
            int startLeftPtIndex, int startRightPtIndex)
        {
            int currentLeftPtIndex = startLeftPtIndex;
            int currentRightPtIndex = startRightPtIndex;
            for (int i = 0; i < spawns.Count; i++)
            {
                SpawnInfo info = spawns[i];
                bool isValid = true;
                int n = 0;
                // Moves one edge at a time while the spawn lies beyond the current edge's outer
                // end; n caps the steps per spawn at pathLoop, the edge count.
                while (isValid
                    && ((goRight ?
                        info.Position.x > path[currentRightPtIndex].x
                        : info.Position.x < path[currentLeftPtIndex].x) && n++ < pathLoop))
                {
                    // Picks the index direction that leads outward: if the outer point is the
                    // inner point's successor, both indices are incremented, otherwise
                    // decremented. E.g. going right from left 2 and right 3, 3 follows 2, so the
                    // next edge is 3-4.
                    if ((goRight && currentRightPtIndex == (currentLeftPtIndex + 1) % path.Count)
                        || (!goRight && currentLeftPtIndex == (currentRightPtIndex + 1) % path.Count))
                    {
                        currentLeftPtIndex++;
                        currentRightPtIndex++;
                        // On a closed path index path.Count wraps to 0; on an open path it means
                        // the ground ends on this side.
                        if (currentLeftPtIndex == path.Count)
                        {
                            if (groundClosedCollider)
                            {
                                currentLeftPtIndex = 0;
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                        if (currentRightPtIndex == path.Count)
                        {
                            if (groundClosedCollider)
                            {
                                currentRightPtIndex = 0;
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                    }
                    else
                    {
                        currentLeftPtIndex--;
                        currentRightPtIndex--;
                        if (currentLeftPtIndex < 0)
                        {
                            if (groundClosedCollider)
                            {
                                // pathLoop equals path.Count for a closed path, so pathLoop - 1 is
                                // its last index.
                                currentLeftPtIndex = pathLoop - 1;
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                        if (currentRightPtIndex < 0)
                        {
                            if (groundClosedCollider)
                            {
                                currentRightPtIndex = pathLoop - 1;
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                    }
                    if (isValid)
                    {
                        Vector2 leftPt = path[currentLeftPtIndex];
                        Vector2 rightPt = path[currentRightPtIndex];
                        // Zero-length edges are passed through without the slope check.
                        if (leftPt != rightPt)
                        {
                            bool isVertical = Mathf.Abs(leftPt.x - rightPt.x) < 0.01f;
                            if (!isVertical)
                            {
                                float slope = (leftPt.y - rightPt.y) / (leftPt.x - rightPt.x);
                                float angle = Mathf.Abs(Mathf.Atan(slope)) * Mathf.Rad2Deg;
                                if (angle > 60f)
                                {
                                    isValid = false;
                                }
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                    }
                }
                if (isValid)
                {
                    Vector2 leftPt = path[currentLeftPtIndex];
                    Vector2 rightPt = path[currentRightPtIndex];
                    // Same interpolation as for the start edge, now giving the spawn's own surface
                    // y at its x.
                    float slopeFactor = (info.Position.x - leftPt.x) / (rightPt.x - leftPt.x);
                    info.Position.y = Vector2.Lerp(leftPt, rightPt, slopeFactor).y;

                    // The box is the prefab hit box placed at the spawn. E.g. position (5,1),
                    // offset (0,0.5) and size (2,1) give min (4,0.5) and max (6,1.5).
                    Vector2 minPt = new Vector2(info.Position.x + m_brambleColliderOffset.x - m_brambleColliderSize.x / 2f, info.Position.y + m_brambleColliderOffset.y - m_brambleColliderSize.y / 2f);
                    Vector2 maxPt = new Vector2(info.Position.x + m_brambleColliderOffset.x + m_brambleColliderSize.x / 2f, info.Position.y + m_brambleColliderOffset.y + m_brambleColliderSize.y / 2f);
                    int obstacleHit = Physics2D.OverlapAreaNonAlloc(minPt, maxPt, m_obstacleResults, (int)ObstacleLayer);
                    bool valid = false;
                    for (int j = 0; j < obstacleHit; j++)
                    {
                        Collider2D hitCollider = m_obstacleResults[j];
                        // The ground itself may overlap the box; any other obstacle collider
                        // blocks this spawn.
                        if (hitCollider != groundCollider)
                        {
                            isValid = false;
                            valid = true;
                            break;
                        }
                    }
                    if (!valid)
                    {
                        // Stored relative to the ground so Run can parent the zone to it and apply
                        // this as its local position.
                        info.Position = info.Ground.InverseTransformPoint(info.Position);
                        m_spawnsInfo.Add(info);
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Candidate start edge: the path it belongs to and its endpoint indices, ordered by x.
        /// </summary>
        private class StartEdge
        {
            public StartEdge(int pathIndex, int leftPointIndex, int rightPointIndex)
            {
                PathIndex = pathIndex;
                LeftPointIndex = leftPointIndex;
                RightPointIndex = rightPointIndex;
            }

            public int PathIndex { get; set; }
            public int LeftPointIndex { get; set; }
            public int RightPointIndex { get; set; }
        }

        #endregion

        #region GameElement

        /// <summary>
        /// Entries whose delay has passed are spawned and removed in the same pass; a Delay of 0
        /// spawns on the next Run.
        /// </summary>
        public override void Run()
        {
            base.Run();
            for (int i = 0; i < m_spawnsInfo.Count; i++)
            {
                SpawnInfo info = m_spawnsInfo[i];
                info.Timer += Time.deltaTime;
                if (info.Timer >= info.Delay)
                {
                    SuwataLethalZone bramble = m_pool.GetObject();
                    bramble.Type = info.Type;
                    bramble.SizeFactor = info.SizeFactor;
                    // Zones from a player source hit enemies; for any other source type they hit
                    // the player.
                    bramble.LethalZone.Target = info.SourceActor.ActorType == EActorType.Player
                        ? EActorType.Enemy : EActorType.Player;
                    bramble.LethalZone.DamagesPerHit = info.Damages;
                    bramble.LethalZone.SourceActor = info.SourceActor;
                    bramble.LethalZone.SourceAegis = info.SourceAegis;
                    bramble.LethalZone.SourceWeapon = info.SourceWeapon;
                    if (info.Ground != null)
                    {
                        // Parenting happens before LocalPosition is set, so the stored local
                        // position alone decides where the zone ends up.
                        bramble.CachedTransform.SetParent(info.Ground, true);
                    }
                    else
                    {
                        bramble.CachedTransform.SetParent(null);
                    }
                    bramble.LocalPosition = info.Position;
                    bramble.EulerAngles = info.EulerAngles;
                    bramble.gameObject.SetActive(true);

                    // Stepping i back after RemoveAt keeps the next entry, now shifted into slot
                    // i, from being skipped.
                    m_spawnsInfo.RemoveAt(i);
                    i--;
                }
            }
        }

        #endregion
    }
}
