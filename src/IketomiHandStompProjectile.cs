/*
 * A stomp projectile that slides around a circle centre at a fixed distance, tracking its angle in
 * a field instead of reading it back from its position. On impact it hides its body, trail and
 * particle emission, shows the impact object, and disables itself after DisableDelay.
 * CircleColliderTransform and CircleCollider must be set before Initialize.
 */
using UnityEngine;

namespace Pankapu
{
	public class IketomiHandStompProjectile : Projectile
	{
		// Ref.
		public Renderer Body;
		public ParticleSystem ParticlesEmitter;
		public TrailRenderer TrailRenderer;
		public GameObject Impact;
		public Transform CircleColliderTransform;
		public CircleCollider2D CircleCollider;
		private float m_verticalDistance;
		private float m_currentAngle;

		// Params.
		public float Speed = 12f;
		public float DisableDelay = 2.5f;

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
			ParticleSystem.EmissionModule emission = ParticlesEmitter.emission;
			emission.enabled = true;
			TrailRenderer.enabled = true;
			// Distance and angle are captured once at launch. Each step rebuilds the position from
			// the centre, so the projectile follows a moving centre.
			m_verticalDistance = (Position - CircleColliderTransform.position).magnitude;
			m_currentAngle = Mathf.Atan2(Position.y - CircleColliderTransform.position.y, Position.x - CircleColliderTransform.position.x);
		}

		public override void RunImpl(float deltaTime)
		{
			// Body.enabled marks a live projectile, so motion stops once impactImpl turns it off.
			if (Body.enabled)
			{
				// Compute new angle.
				float deltaMove = Speed * deltaTime; // m
				// The step is negative, so a positive Speed turns clockwise. It divides by the
				// collider radius, not by the stored distance: 12 * 0.02 / 4 gives 0.06 rad.
				float deltaAngle = -deltaMove / CircleCollider.radius; // rad
				float newAngle = m_currentAngle + deltaAngle; // rad

				// Apply new angle.
				Vector3 newDirection = new Vector3(Mathf.Cos(newAngle) * m_verticalDistance, Mathf.Sin(newAngle) * m_verticalDistance, 0f);
				Position = CircleColliderTransform.position + newDirection;
				// Rotates the projectile so its local up points away from the centre.
				EulerAngles = new Vector3(0f, 0f, newAngle * Mathf.Rad2Deg - 90f);

				// Save angle.
				m_currentAngle = newAngle;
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
			ParticleSystem.EmissionModule emission = ParticlesEmitter.emission;
			emission.enabled = false;

			// Disabling by name after a delay keeps the impact object visible for DisableDelay
			// seconds.
			Invoke("disable", DisableDelay);
		}
	}
}
