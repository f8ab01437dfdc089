/*
 * Wind corridor along a polyline of local Points. UpdateDisplay turns the points into a strip mesh
 * MeshHeight thick, a closed collider outline ColliderHeight thick and one particle emitter per
 * segment, optionally cutting the path LockPoint units from its start. Run scrolls three texture
 * layers while the renderer is visible and, during a lock point tween, rebuilds all of that every
 * frame. GetVelocity carries an actor along the nearest segment at Speed while steering it toward
 * the centerline at up to CenterSpeed, with Backward reversing the flow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// ExecuteInEditMode makes Awake run in the editor too, so the geometry is built while editing.
    /// </summary>
    [RequireComponent(typeof(PolygonCollider2D))]
    [ExecuteInEditMode]
    public class WindTrack : AbstractExternalForceZone
    {
        //== Public members ==//
        public float Speed;
        public float CenterSpeed;
        public bool Backward;
        public float ColliderHeight;
        public List<Vector2> Points;
        public PolygonCollider2D PolygonCollider;
        [Header("LockPoint")]
        public bool LockPointEnabled;
        public float LockPoint;
        public Transform LockPointMarker;
        [Header("Body")]
        public MeshFilter MeshFilter;
        public MeshRenderer MeshRenderer;
        public float MeshHeight;
        public float BodySize;
        public Vector2 MainTextureOffset;
        public Vector2 MainTextureOffsetSpeed;
        public Vector2 SecondaryTextureOffset;
        public Vector2 SecondaryTextureOffsetSpeed;
        public Vector2 ThirdTextureOffset;
        public Vector2 ThirdTextureOffsetSpeed;
        [Header("Particles")]
        public ParticleSystem ParticleEmitter;
        public float ParticlesSpeed;

        //== Private members ==//
        ParticleSystem[] m_particleSystems;
        Mesh m_mesh;
        float m_length;
        /// <summary>
        /// Shader properties whose offsets Run scrolls; the material needs all three.
        /// </summary>
        const string MAIN_TEX_NAME = "_MainTex";
        const string SECOND_TEX_NAME = "_SecondTex";
        const string THIRD_TEX_NAME = "_ThirdTex";
        //== For Tween
        bool m_tweenLockPointEnabled;
        float m_tweenLockPointProgress;
        float m_tweenLockPointDuration;
        float m_tweenLockPointStartValue;
        float m_tweenLockPointModifier;
        Helper.Math.EEasingType m_tweenLockPointEasing;


        //== Public core methods ==//
        public override EExternalForceZoneType ZoneType
        { 
            get { return EExternalForceZoneType.Wind; } 
        }


        /// <summary>
        /// The defaults give one segment, one unit long, starting at the origin.
        /// </summary>
        public WindTrack()
        {
            Speed = 8f;
            CenterSpeed = 4f;
            ColliderHeight = 2f;
            Points = new List<Vector2>
            {
                Vector2.zero,
                Vector2.right
            };
            LockPoint = 10f;
            MeshHeight = 2f;
            BodySize = 4f;
            MainTextureOffset = Vector2.zero;
            MainTextureOffsetSpeed = Vector2.left;
            SecondaryTextureOffset = Vector2.zero;
            SecondaryTextureOffsetSpeed = Vector2.left * 2;
            ThirdTextureOffset = Vector2.zero;
            ThirdTextureOffsetSpeed = Vector2.left * 2;
            ParticlesSpeed = 15f;
        }

        protected override void Awake()
        {
            base.Awake();

            // Moves the object by the first point and shifts the others back by the same amount,
            // so the shape stays put in world space but starts at the local origin. For example,
            // points (2, 1) and (5, 1) become (0, 0) and (3, 0), and Position moves by (2, 1).
            // Points[0] is zeroed only after the loop because the loop reads it.
            if (Points[0] != Vector2.zero)
            {
                Position += (Vector3)Points[0];
                for (int i = 1; i < Points.Count; ++i)
                {
                    Points[i] -= Points[0];
                }
                Points[0] = Vector2.zero;
            }

            // Existing child emitters are adopted here so UpdateDisplay reuses them instead of
            // cloning new ones.
            m_particleSystems = GetComponentsInChildren<ParticleSystem>();
            UpdateDisplay();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The mesh is created in code, so it is destroyed explicitly with the component.
            if (m_mesh != null)
            {
                Destroy(m_mesh);
                m_mesh = null;
            }
        }


        public override void Run()
        {
            base.Run();

            // Scrolling is skipped while offscreen, so the offsets stay where they were.
            if (MeshRenderer.isVisible)
            {
                if (Backward)
                {
                    MainTextureOffset -= Time.deltaTime * MainTextureOffsetSpeed;
                    SecondaryTextureOffset -= Time.deltaTime * SecondaryTextureOffsetSpeed;
                    ThirdTextureOffset -= Time.deltaTime * ThirdTextureOffsetSpeed;
                }
                else
                {
                    MainTextureOffset += Time.deltaTime * MainTextureOffsetSpeed;
                    SecondaryTextureOffset += Time.deltaTime * SecondaryTextureOffsetSpeed;
                    ThirdTextureOffset += Time.deltaTime * ThirdTextureOffsetSpeed;
                }

                MeshRenderer.material.SetTextureOffset(MAIN_TEX_NAME, MainTextureOffset);
                MeshRenderer.material.SetTextureOffset(SECOND_TEX_NAME, SecondaryTextureOffset);
                MeshRenderer.material.SetTextureOffset(THIRD_TEX_NAME, ThirdTextureOffset);
            }
            
            if (m_tweenLockPointEnabled)
            {
                m_tweenLockPointProgress += Time.deltaTime;

                // LockPoint is recomputed from the start value, modifier, elapsed time and
                // duration with the chosen easing, then the geometry is rebuilt; the tween stops
                // on the first frame whose elapsed time exceeds the duration.
                LockPoint = Helper.Math.Ease(m_tweenLockPointEasing, m_tweenLockPointProgress, m_tweenLockPointStartValue, m_tweenLockPointModifier, m_tweenLockPointDuration, true);
                UpdateDisplay();

                if (m_tweenLockPointProgress > m_tweenLockPointDuration)
                {
                    m_tweenLockPointEnabled = false;
                }
            }
        }
        /// <summary>
        /// Takes the current LockPoint as the start and restarts any tween in progress; Run
        /// advances it.
        /// </summary>
        public void TweenLockPoint(float modifier, float duration, Helper.Math.EEasingType easing = Helper.Math.EEasingType.Linear)
        {
            m_tweenLockPointEnabled = true;
            m_tweenLockPointStartValue = LockPoint;
            m_tweenLockPointModifier = modifier;
            m_tweenLockPointProgress = 0f;
            m_tweenLockPointDuration = duration;
            m_tweenLockPointEasing = easing;
        }

        public void UpdateDisplay()
        {
            // Each point contributes two vertices, colors and uvs, one on each side of the line.
            // The collider path walks one side forward and the other side back, so it also has two
            // entries per point.
            Vector2[] collisionPoints = new Vector2[Points.Count * 2];
            Vector3[] vertices = new Vector3[Points.Count * 2];
            Vector2[] uv = new Vector2[Points.Count * 2];
            int[] triangles = new int[Points.Count * 6];
            Color32[] colors = new Color32[Points.Count * 2];

            if (m_mesh == null)
            {
                m_mesh = new Mesh();
                MeshFilter.mesh = m_mesh;
            }

            LockPointMarker.gameObject.SetActive(LockPointEnabled);

            m_length = 0f;
            int vi = 0;
            int index = 0;
            int tri = 0;
            float offsetY = 0f;
            // Becomes true once the cumulative length passes LockPoint. Every later point then
            // collapses onto the cut point with zero alpha, so the vertex count stays tied to
            // Points.Count while the tail has no area.
            bool lockPointEnabled = false; // finded lock point
            Vector2 beforeLockPoint = Vector2.zero;
            Color32 white = new Color32(255, 255, 255, 255);
            bool lockAngleIndexEnabled = false;
            float lockAngle = 0f;
            // Index of the point where the cut happened; it stays int.MaxValue without a cut, so
            // every particle segment keeps emitting.
            int lockAngleIndex = int.MaxValue;

            for (int i = 0; i < Points.Count; i++)
            {
                Vector2 currPoint = Points[i];
                // The first and last points are transparent, fading both ends of the strip.
                white.a = (byte)((i == 0 || i == Points.Count - 1) ? 0 : 255);

                if (lockPointEnabled)
                {
                    currPoint = beforeLockPoint;
                    white.a = 0;
                }

                if (i > 0 && !lockPointEnabled)
                {
                    Vector2 prevPoint = Points[i - 1];
                    float prevLength = m_length;
                    float distBetweenPoints = Vector2.Distance(prevPoint, currPoint);
                    m_length += distBetweenPoints;

                    // Cut example: points (0, 0), (4, 0), (10, 0) with LockPoint 7 reach length 10
                    // on the second segment. The end moves 3 units past (4, 0) to (7, 0), the
                    // length becomes 7, and the marker is placed there.
                    if (LockPointEnabled && m_length > LockPoint)
                    {
                        Vector2 line = currPoint - prevPoint;
                        Vector2 newEnd = prevPoint + (line.normalized * (LockPoint - prevLength));
                        m_length = prevLength + (LockPoint - prevLength);
                        LockPointMarker.localPosition = newEnd;
                        lockPointEnabled = true;

                        // The previous iteration already advanced offsetY by this whole segment,
                        // so the full length is swapped for the cut length: with BodySize 4, 6/4
                        // is removed and 3/4 is added.
                        offsetY -= Vector2.Distance(currPoint, prevPoint) / BodySize;
                        offsetY += Vector2.Distance(newEnd, prevPoint) / BodySize;

                        currPoint = newEnd;
                        beforeLockPoint = currPoint;
                        lockAngleIndex = i;
                    }
                }

                float angle = 0f;
                // After the cut, the collapsed points reuse the angle computed at the cut so their
                // edge vertices coincide with it.
                if (lockPointEnabled && lockAngleIndexEnabled)
                {
                    angle = lockAngle;
                }
                else
                {
                    // The angle is that of a vector pointing back along the path. For the first
                    // point it runs from the next point, for the last toward the previous one, and
                    // for inner points it is previous minus next, a chord between the two
                    // neighbouring segments. (sin, -cos) scaled by half a thickness is
                    // perpendicular to it.
                    if (i == 0)
                    {
                        Vector2 nextPoint = Points[i + 1];
                        angle = Mathf.Atan2(currPoint.y - nextPoint.y, currPoint.x - nextPoint.x);
                    }
                    else if (i == Points.Count - 1)
                    {
                        Vector2 prevPoint = Points[i - 1];
                        angle = Mathf.Atan2(prevPoint.y - currPoint.y, prevPoint.x - currPoint.x);
                    }
                    else
                    {
                        Vector2 nextPoint = Points[i + 1];
                        Vector2 prevPoint = Points[i - 1];
                        Vector2 vector = prevPoint - currPoint - (nextPoint - currPoint);
                        angle = Mathf.Atan2(vector.y, vector.x);
                    }

                    if (lockPointEnabled)
                    {
                        lockAngle = angle;
                        lockAngleIndexEnabled = true;
                    }
                }

                // On a horizontal track with ColliderHeight 2, the two outline points sit 1 unit
                // above and below each point; filling from both ends of the array closes the
                // polygon.
                collisionPoints[i] = new Vector2(
                    currPoint.x + Mathf.Sin(angle) * ColliderHeight / 2,
                    currPoint.y - Mathf.Cos(angle) * ColliderHeight / 2
                );
                collisionPoints[collisionPoints.Length - 1 - i] = new Vector2(
                    currPoint.x - Mathf.Sin(angle) * ColliderHeight / 2,
                    currPoint.y + Mathf.Cos(angle) * ColliderHeight / 2
                );

                vertices[vi] = new Vector3(
                    currPoint.x + Mathf.Sin(angle) * MeshHeight / 2,
                    currPoint.y - Mathf.Cos(angle) * MeshHeight / 2
                );
                colors[vi] = white;
                // u is the distance along the path divided by BodySize, so the texture repeats
                // every BodySize units; v is 0 on one edge and 1 on the other.
                uv[vi++] = new Vector2(offsetY, 0);
                vertices[vi] = new Vector3(
                     currPoint.x - Mathf.Sin(angle) * MeshHeight / 2,
                    currPoint.y + Mathf.Cos(angle) * MeshHeight / 2
                );
                colors[vi] = white;
                uv[vi++] = new Vector2(offsetY, 1);
                
                if (i < Points.Count - 1)
                {
                    offsetY += (Points[i + 1] - currPoint).magnitude / BodySize;
                }
                
                // Each segment adds two triangles joining the previous vertex pair (tri, tri + 1)
                // to the current pair (tri + 2, tri + 3).
                if (i > 0)
                {
                    triangles[index++] = tri;
                    triangles[index++] = tri + 1;
                    triangles[index++] = tri + 2;

                    triangles[index++] = tri + 1;
                    triangles[index++] = tri + 3;
                    triangles[index++] = tri + 2;

                    tri += 2;
                }
            }
            
            // Set mesh for display
            m_mesh.Clear();
            m_mesh.vertices = vertices;
            m_mesh.triangles = triangles;
            m_mesh.colors32 = colors;
            m_mesh.uv = uv;

            // Upade collider
            PolygonCollider.SetPath(0, collisionPoints);

            // Updating particle
            int before;
            // One emitter per segment, or none with fewer than two points. Surplus emitters are
            // destroyed and the array shrunk, and missing ones are cloned from ParticleEmitter
            // under this transform. The array is null only until Awake fills it.
            int count = Mathf.Max(0, Points.Count - 1);
            if (m_particleSystems == null)
            {
                before = 0;
                m_particleSystems = new ParticleSystem[count];
            }
            else
            {
                before = m_particleSystems.Length;
                for (int i = count; i < before; i++)
                {
                    Destroy(m_particleSystems[i].gameObject);
                }
                Array.Resize(ref m_particleSystems, count);
            }

            for (int i = before; i < m_particleSystems.Length; ++i)
            {
                m_particleSystems[i] = (ParticleSystem)Instantiate(ParticleEmitter, transform);
            }

            for (int i = 0; i < m_particleSystems.Length; ++i)
            {
                Vector2 line = Points[i + 1] - Points[i];
                ParticleSystem particle = m_particleSystems[i];
                particle.gameObject.transform.localPosition = Points[i];
                // Rotating by the segment angle minus 90 degrees points the emitter's local up
                // axis along the segment toward the next point.
                particle.gameObject.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(line.y, line.x) * Mathf.Rad2Deg - 90f);

                var main = particle.main;
                // Lifetime lets particles at ParticlesSpeed cover the segment, with a floor of 0.3
                // s: a 6-unit segment at speed 15 gives 0.4 s. The cut segment uses the distance
                // from its start to the cut, and segments past the cut stop emitting.
                main.startLifetime = Mathf.Max(0.3f, ((i + 1 < lockAngleIndex ? line.magnitude : Vector2.Distance(beforeLockPoint, Points[i])) / ParticlesSpeed));
                main.startSpeed = ParticlesSpeed;

                var emission = particle.emission;
                emission.enabled = i < lockAngleIndex;
            }
        }


        //== Protected methods ==//
        protected override bool checkImpl(MovableActor actor)
        {
            return true;
        }

        /// <summary>
        /// CheckJumpNeeded and CheckDirectionNeeded return true here, unlike in the sand, treadmill
        /// and additive wind zones.
        /// </summary>
        public override bool CheckJumpNeeded
        {
            get { return true; }
        }

        public override bool CheckDirectionNeeded
        {
            get { return true; }
        }


        public override Vector3 GetVelocity(MovableActor actor)
        {
            Vector3 position = actor.PositionCollider.Bounds.center;

            float closestDist = float.PositiveInfinity;
            Vector3 closestVec = Vector2.zero;
            int startIndex = -1;
            int firstIndex;
            int increment;
            // With Backward the walk starts from the last point, so each segment direction, second
            // minus first, points against the drawn order.
            if (Backward)
            {
                firstIndex = Points.Count - 1;
                increment = -1;
            }
            else
            {
                firstIndex = 0;
                increment = 1;
            }
            int secondIndex = firstIndex + increment;

            // Finds the segment nearest the actor's collider centre, using world positions offset
            // by Position. Because of the strict comparison, the first of equally near segments in
            // flow order wins, and its direction becomes the flow.
            for (int i = 0; i < Points.Count - 1; ++i)
            {
                Vector2 first = (Vector2)Position + Points[firstIndex];
                Vector2 second = (Vector2)Position + Points[secondIndex];
                Vector3 point = Helper.Math.GetClosestPointOnLine(first, second, position, true);
                float dist = Vector2.Distance(point, position);
                if (dist < closestDist)
                {
                    closestVec = (second - first).normalized;
                    closestDist = dist;
                    startIndex = firstIndex;
                }
                firstIndex += increment;
                secondIndex += increment;
            }

            // This is where the flow alone would carry the actor this frame; it is then projected
            // onto the line through the nearest segment to find the way back to the centerline.
            Vector3 ideal = position + closestVec * Speed * Time.deltaTime * actor.TimeScale;
            Vector3 ideal2 = Helper.Math.GetClosestPointOnLine(
                (Vector2)Position + Points[startIndex],
                (Vector2)Position + Points[startIndex + increment],
                ideal,
                false
            );

            Vector3 diff = ideal2 - ideal;
            Vector3 dir = diff.normalized;
            Vector3 ideal3CenterOffset = ideal + dir * CenterSpeed * Time.deltaTime * actor.TimeScale;
            // If a full CenterSpeed step would overshoot the line (dot below zero), the speed
            // drops to what reaches it exactly in one frame. An offset of 0.05 with deltaTime 0.02
            // and TimeScale 1 gives 2.5 instead of CenterSpeed 4. On the line the offset is zero,
            // its normalized direction is zero, and no correction is added.
            float dot2 = Vector3.Dot(dir, ideal2 - ideal3CenterOffset);
            float speed2 = dot2 < 0
                ? (diff.magnitude / (Time.deltaTime * actor.TimeScale))
                : CenterSpeed;

            return closestVec * Speed + dir * speed2;
        }
        public override Vector3 GetDirection(MovableActor actor)
        {
            // The direction includes the centering pull, not just the segment direction.
            return GetVelocity(actor).normalized;
        }
    }
}
