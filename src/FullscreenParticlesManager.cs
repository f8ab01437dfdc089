/*
 * Keeps particle systems filling the camera view. Each LateRun moves the emitter to the camera
 * position, optionally pinned to an edge, and resizes every system's box shape to the view size.
 * Live particles that leave the view rectangle widened by Margin wrap to the opposite side.
 * Particles are also shifted by the camera's movement since the previous frame times SpeedRatio
 * minus one: the shift is zero at 1 and equals the camera's own movement at 0. Horizontal and
 * Vertical turn the following and wrapping on for each axis.
 */
using UnityEngine;

namespace Pankapu
{
    public class FullscreenParticlesManager : ParticleSystemController
    {
        public Vector2 Margin = new Vector2(0.25f, 0.25f);
        public Vector2 SpeedRatio = Vector2.one;
        /// <summary>
        /// Size of the buffer shared by all systems; at most this many particles per system are
        /// read, moved and written back each frame.
        /// </summary>
        public int MaxParticles = 30;

        public enum EHorizontalAlignment
        {
            Left,
            Center,
            Right
        }

        public enum EVerticalAlignment
        {
            Top,
            Center,
            Bottom
        }

        public bool Horizontal = true;
        public EHorizontalAlignment HorizontalAlignment = EHorizontalAlignment.Center;
        public bool Vertical = true;
        public EVerticalAlignment VerticalAlignment = EVerticalAlignment.Center;
        public bool DebugParticleCount;

        private float m_marginMid;
        private ParticleSystem.Particle[] m_particles;
        private Vector2 m_previousCameraPosition;
        private Vector2 m_positionMultiplier;

        protected override void Awake()
        {
            base.Awake();
            m_particles = new ParticleSystem.Particle[MaxParticles];
            // Zero on an axis whose SpeedRatio is 1, so that axis gets no camera-motion shift.
            m_positionMultiplier = new Vector2(SpeedRatio.x - 1, SpeedRatio.y - 1);
            // Seeded from Camera.main, so the first frame's shift is measured from that camera's
            // position.
            m_previousCameraPosition = Camera.main.transform.position;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            m_particles = null;
        }

        public override bool HasLateRun
        {
            get
            {
                return true;
            }
        }

        public override void LateRun()
        {
            base.LateRun();

            GameCamera gameCamera = GameManager.Singleton.MainCamera;
            Camera camera = gameCamera.Camera;
            float height = camera.orthographicSize * 2f;
            float width = height * camera.aspect;
            // The orthographic view widened by Margin on every side: size 10 at aspect 1.6 with
            // 0.25 margins gives 32.5 by 20.5 units.
            Rect boundaries = new Rect(gameCamera.Position.x - (Margin.x + width * 0.5f), gameCamera.Position.y - (Margin.y + height * 0.5f), width + Margin.x * 2f, height + Margin.y * 2f);
            float boundariesWidth = boundaries.width;
            float boundariesHeight = boundaries.height;
            Vector2 boundariesMin = boundaries.min;

            Vector3 offset = new Vector3((m_previousCameraPosition.x - gameCamera.Position.x) * m_positionMultiplier.x, (m_previousCameraPosition.y - gameCamera.Position.y) * m_positionMultiplier.y);

            Vector3 newPosition = Position;
            if (Horizontal)
            {
                newPosition.x = gameCamera.Position.x;

                if (HorizontalAlignment == EHorizontalAlignment.Left)
                {
                    // Left and Right move the emitter to the view's edge, half the view width from
                    // the centre.
                    newPosition.x -= camera.orthographicSize * camera.aspect;
                }
                else if (HorizontalAlignment == EHorizontalAlignment.Right)
                {
                    newPosition.x += camera.orthographicSize * camera.aspect;
                }
            }

            if (Vertical)
            {
                newPosition.y = gameCamera.Position.y;

                if (VerticalAlignment == EVerticalAlignment.Top)
                {
                    newPosition.y += camera.orthographicSize;
                }
                else if (VerticalAlignment == EVerticalAlignment.Bottom)
                {
                    newPosition.y -= camera.orthographicSize;
                }
            }

            Position = newPosition;

            for (int i = 0; i < ParticleSystems.Length; i++)
            {
                ParticleSystem ps = ParticleSystems[i];

                ParticleSystem.ShapeModule shapeModule = ps.shape;
                Vector3 shapeBox = shapeModule.box;
                // Written only when the box differs from the view size, so unchanged frames leave
                // the shape module untouched.
                if (shapeBox.x != width || shapeBox.y != height)
                {
                    shapeBox.x = width;
                    shapeBox.y = height;

                    shapeModule.box = shapeBox;
                }

                int numParticlesAlive = ps.GetParticles(m_particles);
                Vector2 distanceVector = Vector2.zero;
                for (int j = 0; j < numParticlesAlive; j++)
                {
                    Vector3 particlePosition = m_particles[j].position;

                    particlePosition.x += offset.x;
                    particlePosition.y += offset.y;

                    distanceVector.x = particlePosition.x - boundariesMin.x;
                    distanceVector.y = particlePosition.y - boundariesMin.y;

                    if (Horizontal)
                    {
                        if (distanceVector.x < 0)
                        {
                            // A particle 1 unit left of a 32.5-wide rect lands at min + 31.5, one
                            // unit in from the right edge.
                            particlePosition.x = boundariesMin.x + (1f + (distanceVector.x / boundariesWidth)) * boundariesWidth;
                        }
                        else if (distanceVector.x > boundariesWidth)
                        {
                            // Past the right edge it wraps by remainder: 33.5 units from min in a
                            // 32.5-wide rect becomes 1.0.
                            particlePosition.x = boundariesMin.x + (distanceVector.x % boundariesWidth);
                        }
                    }

                    if (Vertical)
                    {
                        if (distanceVector.y < 0)
                        {
                            particlePosition.y = boundariesMin.y + (1f + (distanceVector.y / boundariesHeight)) * boundariesHeight;
                        }
                        else if (distanceVector.y > boundariesHeight)
                        {
                            particlePosition.y = boundariesMin.y + (distanceVector.y % boundariesHeight);
                        }
                    }

                    m_particles[j].position = particlePosition;
                }

                // The shared buffer is read and written back with the same count for one system
                // before the next system reuses it.
                ps.SetParticles(m_particles, numParticlesAlive);
            }

            // Stored only after all systems are processed, so every system gets the same shift
            // this frame.
            m_previousCameraPosition = gameCamera.Position;
        }
    }
}
