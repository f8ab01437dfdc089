/*
 * Moves a projectile along a circle around CircleColliderTransform, keeping the radius and angle
 * it had when initialized and turning it to face along its path. On impact it shows the impact
 * object and hides the body, trail and particle emission, which also stops the motion. It then
 * disables itself after DisableDelay seconds.
 */
using UnityEngine;

namespace Pankapu
{
    // le projectil de main qui se révolution autour du boss
    public class IketomiHandCircleProjectile : Projectile
    {
        public Renderer Body;
        public ParticleSystem ParticlesEmitter;
        public TrailRenderer TrailRenderer;
        public GameObject Impact;

        public Transform CircleColliderTransform;
        public CircleCollider2D CircleCollider;

        public float Speed = 12;
        public float DisableDelay = 2.5f;
        private float m_verticalDistance;
        private float m_currentAngle;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Body = null;
            ParticlesEmitter = null;
            TrailRenderer = null;
            Impact = null;
            CircleColliderTransform = null;
            CircleCollider = null;
        }

        public override void Initialize()
        {
            base.Initialize();

            Body.enabled = true;

            {
                var emission = ParticlesEmitter.emission;
                emission.enabled = true;
            }

            TrailRenderer.enabled = true;

            // Radius and starting angle in radians, measured from the circle centre at
            // initialization.
            m_verticalDistance = (Position - CircleColliderTransform.position).magnitude;
            m_currentAngle = Mathf.Atan2(Position.y - CircleColliderTransform.position.y, Position.x - CircleColliderTransform.position.x);
        }

        public override void RunImpl(float deltaTime)
        {
            // Body.enabled acts as the in-flight flag: Initialize sets it and impactImpl clears
            // it.
            if (Body.enabled)
            {
                float targetTranslation = Speed * deltaTime;
                // Converts the arc length into an angle on the collider's radius, negated to turn
                // clockwise: Speed 12, a 0.02 s step and radius 6 give -0.04 rad. On an orbit
                // larger than the collider radius, the path speed grows by the ratio of the two.
                float targetAngle = -targetTranslation / CircleCollider.radius;
                float currentAngle = m_currentAngle + targetAngle;
                Vector3 targetPos = new Vector3(Mathf.Cos(currentAngle) * m_verticalDistance, Mathf.Sin(currentAngle) * m_verticalDistance, 0);
                Position = CircleColliderTransform.position + targetPos;
                m_currentAngle = currentAngle;

                var eulerAngles = CachedTransform.eulerAngles;
                // Subtracting 90 degrees points the local x axis along the clockwise tangent,
                // which is the direction of travel.
                eulerAngles.z = m_currentAngle * Mathf.Rad2Deg - 90;
                CachedTransform.eulerAngles = eulerAngles;
            }
        }

        protected override void sendBackImpl(Vector3 normal)
        {

        }

        protected override void impactImpl()
        {
            Impact.SetActive(true);

            Body.enabled = false;
            TrailRenderer.enabled = false;

            {
                var emission = ParticlesEmitter.emission;
                emission.enabled = false;
            }

            // Invoke looks up disable by name, so renaming that method would quietly stop this
            // delayed call.
            Invoke("disable", DisableDelay);
        }
    }
}
