/*
 * Builds a scrolling sand strip along the ground of a TreadmillZone, with a matching polygon
 * collider and particle line. updateDisplay runs from Awake, in edit mode too. It snaps the object
 * to the nearest point of the ground's collider outline and walks the outline in the zone's
 * direction while segments stay within MaxAngle. It then appends a ten-point curve bending
 * downward and turns the point list into the mesh, the collider and the particle line. Every
 * frame, Run scrolls four texture offsets and emits particles at random spots along the stored
 * line, at a rate proportional to its length.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Pankapu
{
    [ExecuteInEditMode]
    public class SandTreadmill : GameElement
    {
        /// <summary>
        /// Largest angle, in degrees, between a followed segment and the travel direction; the
        /// first steeper segment ends the strip.
        /// </summary>
        public float MaxAngle = 60;


        /// <summary>
        /// Emission per second is this times ParticlesRateBySecond times the line length, e.g. 5 ×
        /// 10 × length 4 = 200 particles per second.
        /// </summary>
        public float ParticlesRateByUnit = 5;

        public float ParticlesRateBySecond = 10;

        /// <summary>
        /// Speed given to each particle along the segment it spawns on.
        /// </summary>
        public float ParticlesVelocity = 0.3f;

        /// <summary>
        /// Added to every line point when choosing where a particle spawns.
        /// </summary>
        public Vector2 ParticlesOffset = Vector2.zero;


        /// <summary>
        /// Full thickness of the collider band, split evenly on both sides of the point line.
        /// </summary>
        [Header("Collider")]

        public float ColliderHeight = 2;

        public float MeshHeight = 2;

        /// <summary>
        /// World length covered by one texture repeat: U grows by segment length over BodySize, so
        /// a 6-unit segment with BodySize 4 advances U by 1.5.
        /// </summary>
        public float BodySize = 4;

        /// <summary>
        /// Supplies the ground object and the travel direction; without a Ground nothing is built.
        /// </summary>
        public TreadmillZone TreadmillZone;

        public PolygonCollider2D Collider;


        [Header("Particles")]

        public ParticleSystem ParticleEmitter;


        [Header("Mesh")]

        public MeshFilter MeshFilter;

        public MeshRenderer MeshRenderer;

        /// <summary>
        /// Shifts both mesh edges by the same amount along y, scaled by the cosine of the local
        /// angle.
        /// </summary>
        public float MeshOffset;

        /// <summary>
        /// Accumulated offsets, advanced each frame by the matching speed and sent to the
        /// material's four textures.
        /// </summary>
        public Vector2 MainTextureOffset = Vector2.zero;

        public Vector2 MainTextureOffsetSpeed = Vector2.right;

        public Vector2 SecondaryTextureOffset = Vector2.zero;

        public Vector2 SecondaryTextureOffsetSpeed = Vector2.left * 2;

        public Vector2 ThirdTextureOffset = Vector2.zero;

        public Vector2 ThirdTextureOffsetSpeed = Vector2.left * 2;

        public Vector2 FourthTextureOffset = Vector2.zero;

        public Vector2 FourthTextureOffsetSpeed = Vector2.left * 2;

        /// <summary>
        /// Time owed for particles not yet emitted; emitted particles take their share off, so
        /// fractions carry over between frames.
        /// </summary>
        private float m_particleTimer;

        /// <summary>
        /// Sum of all segment lengths of m_particlesLine, filled during mesh building.
        /// </summary>
        private float m_particlesLength;

        private List<Vector2> m_particlesLine = new List<Vector2>();

        /// <summary>
        /// Reused for every emission instead of creating a new parameter set each time.
        /// </summary>
        private ParticleSystem.EmitParams m_emitParam = new ParticleSystem.EmitParams();

        /// <summary>
        /// Created once and given to MeshFilter, then cleared and refilled on each rebuild.
        /// </summary>
        private Mesh m_mesh;

        private const string MAIN_TEX_NAME = "_MainTex";

        private const string SECOND_TEX_NAME = "_SecondTex";

        private const string THIRD_TEX_NAME = "_ThirdTex";

        private const string FOURTH_TEX_NAME = "_FourthTex";

        protected override void Awake()
        {
            base.Awake();
            updateDisplay();
        }

        public override void Run()
        {
            base.Run();

            // Render
            //  Offsets
            Vector2 mainOffsetDelta = Time.deltaTime * MainTextureOffsetSpeed;

            // Offsets grow by speed times frame time and never wrap.
            MainTextureOffset.x += mainOffsetDelta.x;
            MainTextureOffset.y += mainOffsetDelta.y;

            Vector2 secOffsetDelta = Time.deltaTime * SecondaryTextureOffsetSpeed;

            SecondaryTextureOffset.x += secOffsetDelta.x;
            SecondaryTextureOffset.y += secOffsetDelta.y;

            Vector2 thirdOffsetDelta = Time.deltaTime * ThirdTextureOffsetSpeed;

            ThirdTextureOffset.x += thirdOffsetDelta.x;
            ThirdTextureOffset.y += thirdOffsetDelta.y;

            Vector2 fourthOffsetDelta = Time.deltaTime * FourthTextureOffsetSpeed;

            FourthTextureOffset.x += fourthOffsetDelta.x;
            FourthTextureOffset.y += fourthOffsetDelta.y;

            // Pushed every frame under the four shader texture property names.
            MeshRenderer.material.SetTextureOffset(MAIN_TEX_NAME, MainTextureOffset);
            MeshRenderer.material.SetTextureOffset(SECOND_TEX_NAME, SecondaryTextureOffset);
            MeshRenderer.material.SetTextureOffset(THIRD_TEX_NAME, ThirdTextureOffset);
            MeshRenderer.material.SetTextureOffset(FOURTH_TEX_NAME, FourthTextureOffset);

            // Particles
            if (m_particlesLine.Count > 1)
            { 
                // A segment needs two points; with fewer, the timer does not run and nothing is
                // emitted.
                m_particleTimer += Time.deltaTime;

                // Whole particles owed, e.g. a timer of 0.05 s at 200 per second gives 10.
                int particlesCount = Mathf.FloorToInt(m_particleTimer * ParticlesRateBySecond * ParticlesRateByUnit * m_particlesLength);

                for (int i = 0; i < particlesCount; i++)
                {
                    float currentLength = 0;

                    // A uniformly random distance along the whole line; the inner loop finds the
                    // segment that holds it and interpolates inside it.
                    float atLen = UnityEngine.Random.value * m_particlesLength;

                    for (int j = 0; j < m_particlesLine.Count - 1; j++)
                    { 
                        Vector2 start = m_particlesLine[j] + ParticlesOffset;

                        Vector2 end = m_particlesLine[j + 1] + ParticlesOffset;

                        Vector2 segment = end - start;

                        float segLength = segment.magnitude; 

                        // If atLen equals the full length, no segment matches and the previous
                        // particle's position and velocity are used again.
                        if (currentLength + segLength > atLen)
                        {
                            m_emitParam.velocity = segment.normalized * ParticlesVelocity;

                            m_emitParam.position = Vector2.Lerp(start, end, (atLen - currentLength) / segLength);
                            break;
                        }

                        currentLength += segLength;
                    }

                    ParticleEmitter.Emit(m_emitParam, 1);
                }
                // Removes the seconds the emitted particles stand for, e.g. 10 particles at 200
                // per second take off 0.05 s, leaving the remainder.
                m_particleTimer -= particlesCount / (ParticlesRateByUnit * m_particlesLength * ParticlesRateBySecond);
                 
                // The subtraction never exceeds the timer mathematically, so this only absorbs
                // float rounding.
                if(m_particleTimer < 0)
                {  
                    m_particleTimer = 0;
                }
                 
            } 
        }

        /// <summary>
        /// Rebuilds the geometry from the current ground outline and moves this object onto that
        /// ground.
        /// </summary>
        private void updateDisplay()
        {
            // The mesh is created before the ground check, so the filter holds this object's mesh
            // even when nothing is built.
            if (m_mesh == null)
            { 
                m_mesh = new Mesh();
                MeshFilter.mesh = m_mesh;
            }

            // Without a ground, the previous geometry, particle line and collider are left
            // untouched.
            if (!TreadmillZone.Ground)
            {
                return;
            }

            var path = TreadmillZone.Ground.GetComponent<Ferr2D_Path>();

            var terrain = TreadmillZone.Ground.GetComponent<Ferr2DT_PathTerrain>();

            // Reset before the outline search, so a ground without both components stops particle
            // emission.
            m_particlesLine.Clear();

            m_particlesLength = 0;

            if (terrain && path)
            { 
                bool found = false; 

                int lineIndex = 0;

                int insertionIndex = 0;

                float distance = float.PositiveInfinity; 

                Vector2 closestPoint = Vector2.zero;   

                // Outline points in the terrain's local space; the terrain position is added to
                // each point to get world coordinates.
                List<List<Vector2>> lines = terrain.GetColliderVerts();

                Vector2 position = terrain.transform.position;

                // For an open path, the last line of the list is left out of the search.
                for (int l = 0; l < (path.closed ? lines.Count : lines.Count - 1); l++)
                {
                    List<Vector2> line = lines[l];

                    for (int i = 0; i < line.Count; i++)
                    { 
                        // Edges wrap from the last point back to the first, so each searched line
                        // is treated as a loop.
                        int j = i + 1 == line.Count ? 0 : i + 1;

                        // The nearest candidate over all edges fixes the line, the edge start
                        // index and the snap point.
                        Vector2 res = Helper.Math.GetClosestPointOnLine(position + line[i], position + line[j], Position, true);

                        float dist = (res - (Vector2)Position).magnitude;

                        if (dist < distance)
                        {
                            found = true;

                            distance = dist;

                            lineIndex = l;
                            insertionIndex = i;

                            closestPoint = res; 
                        }
                    }
                }

                if (found)
                {
                    List<Vector2> line = lines[lineIndex];

                    // The object is snapped onto the ground, and all vertices and collider points
                    // are later stored relative to this position.
                    Position = closestPoint;

                    int rotationDirection;

                    // Chooses the walking direction: an edge running left to right with Direction
                    // Right walks forward (+1); e.g. an edge going x 0 → 3 with Direction Left
                    // gives -1.
                    int preCheckDeltaIndex = insertionIndex + 1 == line.Count ? 0 : insertionIndex + 1;

                    if(line[preCheckDeltaIndex].x > line[insertionIndex].x)
                    {
                        rotationDirection = TreadmillZone.Direction == TreadmillZone.EDirection.Right ? 1 : -1;
                    }
                    else
                    {
                        rotationDirection = TreadmillZone.Direction == TreadmillZone.EDirection.Right ? -1 : 1;
                    }

                    if (rotationDirection == -1)
                    { 
                        // When walking backwards, the edge's far end becomes the start, so the
                        // first pair is the same edge reversed.
                        insertionIndex = preCheckDeltaIndex;
                    }

                    // Adding line.Count before the modulo keeps the index non-negative when
                    // stepping -1 from 0.
                    int deltaIndex = (insertionIndex + rotationDirection + line.Count) % line.Count;

                    List<Vector2> detectedPointLine = new List<Vector2>();

                    detectedPointLine.Add(closestPoint);

                    // Detect 
                    bool validPath = true;
                    int count = 0;
                    // Covers at most one full loop; it stops at the first segment steeper than
                    // MaxAngle or, on an open path, when an index would wrap.
                    while (validPath && count < line.Count)
                    { 
                        Vector2 insertionWordPos = position + line[insertionIndex];

                        Vector2 deltaWorldPos = position + line[deltaIndex];

                        // Duplicate consecutive points are skipped without ending the walk.
                        if (insertionWordPos != deltaWorldPos)
                        {
                            Vector2 segment = deltaWorldPos - insertionWordPos;

                            // Vector2.Angle is unsigned, so a 45° rise and a 45° fall both pass
                            // when MaxAngle is 60.
                            float angle = TreadmillZone.Direction == TreadmillZone.EDirection.Right ? 
                                            Vector2.Angle(Vector2.right, segment) : Vector2.Angle(Vector2.left, segment);

                            if (angle > MaxAngle)
                            {
                                validPath = false;
                            }

                            if (validPath)
                            {
                                // Only segment ends are added; the snap point already stands for
                                // the start.
                                detectedPointLine.Add(deltaWorldPos);
                            } 
                        }

                        insertionIndex += rotationDirection;

                        if (insertionIndex == line.Count)
                        {
                            insertionIndex = 0;
                        }

                        if(insertionIndex == -1)
                        {
                            insertionIndex = line.Count - 1;
                        }

                        deltaIndex += rotationDirection;

                        if (deltaIndex == line.Count)
                        {
                            if (!path.closed)
                            {
                                validPath = false;
                            }

                            deltaIndex = 0;
                        }
                        if (deltaIndex == -1)
                        {
                            if (!path.closed)
                            {
                                validPath = false;
                            }

                            deltaIndex = line.Count - 1;
                        }

                        count++;
                    } 

                    // Valid path
                    if (detectedPointLine.Count > 1)
                    {
                        // A first segment longer than one unit gets an extra point one unit in, so
                        // the transparent first vertex fades over one unit only.
                        Vector2 firstSegment = detectedPointLine[1] - detectedPointLine[0];

                        if (firstSegment.magnitude > 1)
                        {
                            detectedPointLine.Insert(1, detectedPointLine[0] + firstSegment.normalized);
                        }


                        // Tail: ten points one unit apart bend from the last segment's heading
                        // toward -90° with a cubic ease-out.
                        Vector2 lastCheckPoint = detectedPointLine[detectedPointLine.Count - 2];

                        Vector2 lastPoint = detectedPointLine[detectedPointLine.Count - 1]; 
                         
                        Vector2 lastSegment = lastPoint - lastCheckPoint;
                         
                        Vector2 lastSegmentNormalized = lastSegment.normalized;

                        float normalizedLastSegmentAngle = Mathf.Atan2(lastSegmentNormalized.y, lastSegmentNormalized.x) * Mathf.Rad2Deg;

                        Vector2 lastPointDown = lastPoint;
                         
                        for (int i = 0; i < 10; i++)
                        {

                            float progress = i / 9f;

                            float easedT = Helper.Math.EaseOutCubic(progress, 0, 1, 1, true);

                            float deltaRotation = Mathf.LerpAngle(normalizedLastSegmentAngle, -90, easedT) * Mathf.Deg2Rad;

                            // Real Down Position
                            lastPointDown += new Vector2(Mathf.Cos(deltaRotation), Mathf.Sin(deltaRotation));

                            detectedPointLine.Add(lastPointDown);

                        }


                        // Mesh generation
                        // Collider generation
                        Vector2[] colliderPath = new Vector2[(detectedPointLine.Count - 10) * 2 ];

                        // Every point gives two vertices, one on each side, with a UV and a colour
                        // each; the collider uses only the points before the ten-point tail, two
                        // per point.
                        Vector3[] meshVertice = new Vector3[detectedPointLine.Count * 2];

                        Vector2[] meshUV = new Vector2[detectedPointLine.Count * 2];

                        Color[] colors = new Color[detectedPointLine.Count * 2];

                        int[] meshTriangles = new int[detectedPointLine.Count * 6];

                        // Subtracting the snapped position makes vertices local to this
                        // transform's origin.
                        Vector2 currentPosition2 = Position;

                        Vector3 currentPosition = Position;


                        int verticeIndex = 0;

                        int triangleIndex = 0;

                        int topRightIndex = 0;


                        float uvPeriodPosition = 0;
                          
                        for (int i = 0; i < detectedPointLine.Count; i++)
                        {     
                            Vector2 currentUsedPoint = detectedPointLine[i];
                             
                            m_particlesLine.Add(currentUsedPoint); 

                            float angle = 0;

                            // The angle is always the backward tangent (next toward current,
                            // previous minus current at the end, previous minus next inside);
                            // edges are offset along (sin a, -cos a) from it.
                            if (i == 0)
                            {
                                Vector2 postPoint = detectedPointLine[i + 1];

                                angle = Mathf.Atan2(currentUsedPoint.y - postPoint.y, currentUsedPoint.x - postPoint.x);
                            }
                            else if(i == detectedPointLine.Count - 1)
                            {
                                Vector2 prePoint = detectedPointLine[i - 1];

                                angle = Mathf.Atan2(prePoint.y - currentUsedPoint.y, prePoint.x - currentUsedPoint.x);

                                // Each segment is summed once, at its end point, so the length
                                // covers the whole line including the tail.
                                m_particlesLength += Vector2.Distance(currentUsedPoint, prePoint);
                            }
                            else
                            {
                                Vector2 prePoint = detectedPointLine[i - 1];

                                Vector2 postPoint = detectedPointLine[i + 1];

                                Vector2 dir = prePoint - currentUsedPoint - (postPoint - currentUsedPoint);

                                angle = Mathf.Atan2(dir.y, dir.x);
                                 
                                m_particlesLength += Vector2.Distance(currentUsedPoint, prePoint);
                            }


                            // Handle mesh Collider separately
                            if (i < detectedPointLine.Count - 10)
                            {
                                // Point i fills slot i on one side and its mirror slot from the
                                // end on the other, so the polygon runs out along one edge and
                                // back along the other; with 8 slots, point 0 fills slots 0 and 7.
                                colliderPath[i] = new Vector2(currentUsedPoint.x + Mathf.Sin(angle) * ColliderHeight / 2, currentUsedPoint.y - Mathf.Cos(angle) * ColliderHeight / 2) - currentPosition2;

                                colliderPath[(colliderPath.Length - 1) - i] = new Vector2(currentUsedPoint.x - Mathf.Sin(angle) * ColliderHeight / 2,
                                                              currentUsedPoint.y + Mathf.Cos(angle) * ColliderHeight / 2) - currentPosition2;
                            }

                            // Color
                            Color color = i >= detectedPointLine.Count - 2 ? new Color(1, 1, 1, (detectedPointLine.Count - (i + 1)) / 2f) : i == 0 ? new Color(1, 1, 1, 0) : Color.white;

                            // Vertex
                            meshVertice[verticeIndex] = 
                                new Vector3(currentUsedPoint.x + Mathf.Sin(angle) * MeshHeight / 2, currentUsedPoint.y - Mathf.Cos(angle) * (MeshHeight / 2 + MeshOffset)) - currentPosition;

                            // Alpha: the first point is transparent, the last two get (Count - (i
                            // + 1)) / 2, that is 0.5 then 0, and the rest are opaque white.
                            colors[verticeIndex] = color;

                            // U follows the distance along the strip; V is 0 on one edge and 1 on
                            // the other.
                            meshUV[verticeIndex++] = new Vector2(uvPeriodPosition, 0);

                            meshVertice[verticeIndex] = new Vector3(currentUsedPoint.x - Mathf.Sin(angle) * MeshHeight / 2
                                                                , currentUsedPoint.y + Mathf.Cos(angle) * (MeshHeight / 2 - MeshOffset)) - currentPosition;  

                            colors[verticeIndex] = color;

                            meshUV[verticeIndex++] = new Vector2(uvPeriodPosition, 1);

                            if (i < detectedPointLine.Count - 1)
                            {
                                uvPeriodPosition += (detectedPointLine[i + 1] - currentUsedPoint).magnitude / BodySize;
                            }
                               
                            // Each point after the first closes a quad with the previous pair:
                            // vertices k and k+1 (previous) with k+2 and k+3 (current) make two
                            // triangles.
                            if (i > 0)
                            {
                                // Triangle 1
                                meshTriangles[triangleIndex++] = topRightIndex;
                                meshTriangles[triangleIndex++] = topRightIndex + 1;
                                meshTriangles[triangleIndex++] = topRightIndex + 2;

                                // Triangle 2
                                meshTriangles[triangleIndex++] = topRightIndex + 1;
                                meshTriangles[triangleIndex++] = topRightIndex + 3;
                                meshTriangles[triangleIndex++] = topRightIndex + 2;

                                topRightIndex += 2;
                            }
                        }                        

                        // Building the mesh
                        m_mesh.Clear();

                        // After the clear, vertices go in before triangles, so every index refers
                        // to an existing vertex.
                        m_mesh.vertices = meshVertice;

                        m_mesh.triangles = meshTriangles;

                        m_mesh.colors = colors;

                        m_mesh.uv = meshUV; 

                        // Only path 0 of the collider is written.
                        Collider.SetPath(0, colliderPath);
                    }
                    else
                    {
                        // A walk that kept no segment clears both the mesh and the collider.
                        m_mesh.Clear();

                        Collider.SetPath(0, new Vector2[] { });
                    }
                }
            }
        }
    }
}
