/*
 * A meteor projectile that travels along Direction at Speed and is also carried by any movement of
 * the ground collider. When it touches that collider, it ends its attack. On impact it may leave a
 * puddle on the circle's surface, then hides its body, plays a sound and an impact animation, and
 * disables itself when that animation completes. GroundColliderTransform must be set before
 * Initialize.
 */
using UnityEngine;
using Spine.Unity;
using FMODUnity;

namespace Pankapu
{
	public class IketomiHandMeteor : Projectile
	{
		// Ref.
		public GameObject Body;
		public SkeletonAnimation Impact;
		public Vector3 Direction;
		public IketomiHandMeteorPuddle PuddlePrefab;
		private Vector3 m_groundColliderPreviousPosition;
		private bool m_groundReached;
		private MonoBehaviourPool<IketomiHandMeteorPuddle> m_puddlePool;
		[Header("Sounds")]
		public StudioEventEmitter ImpactEmitter;

		// Params.
		public bool GeneratePuddle { get; set; }
		public float Speed { get; set; }
		public int PuddleDamages = 300;
		public Transform GroundColliderTransform { get; set; }
		public Collider2D GroundCollider { get; set; }

		protected override void Awake()
		{
			base.Awake();

			// Puddles come from a pool that starts with one object.
			m_puddlePool = new MonoBehaviourPool<IketomiHandMeteorPuddle>(PuddlePrefab, 1, true, null);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Body = null;
			Impact = null;
			PuddlePrefab = null;
			ImpactEmitter = null;
			GroundColliderTransform = null;
			GroundCollider = null;
			if (m_puddlePool != null)
			{
				m_puddlePool.Destroy();
				m_puddlePool = null;
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			m_groundReached = false;
			// Stores the ground position, so each step can add how far the ground has moved since.
			m_groundColliderPreviousPosition = GroundColliderTransform.position;

			Body.SetActive(true);

			float angle = Mathf.Atan2(Direction.y, Direction.x);
			Vector3 eulerAngles = CachedTransform.eulerAngles;
			// Subtracting 90 degrees points local up along Direction: a Direction of (0, -1) gives
			// -90, which becomes -180.
			eulerAngles.z = angle * Mathf.Rad2Deg - 90f;
			CachedTransform.eulerAngles = eulerAngles;
		}

		protected override void impactImpl()
		{
			// Puddle.
			if (GeneratePuddle && m_groundReached)
			{
				IketomiHandMeteorPuddle puddle = m_puddlePool.GetObject();
				CircleCollider2D circleCollider = GroundCollider as CircleCollider2D;
				if (circleCollider)
				{
					Transform surfaceTransform = circleCollider.GetComponent<Transform>();
					Vector3 direction = Position - surfaceTransform.position;
					float angle = Mathf.Atan2(direction.y, direction.x);
					float radius = circleCollider.radius;
					// Projects the meteor onto the circle surface along the line from the centre:
					// with centre (0,0), meteor (3,4) and radius 2, the puddle goes to (1.2, 1.6).
					puddle.Position = surfaceTransform.position + new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
					// Rotates the puddle so its local up points away from the centre.
					puddle.EulerAngles = new Vector3(0f, 0f, angle * Mathf.Rad2Deg - 90f);
					puddle.LethalZone.DamagesPerHit = PuddleDamages;
					puddle.gameObject.SetActive(true);
				}
			}

			// Body.
			Body.SetActive(false);

			// Sound.
			ImpactEmitter.Play();

			// Animation.
			Impact.gameObject.SetActive(true);
			// The handler unsubscribes itself, so a pooled meteor never adds a second handler.
			Impact.state.Complete += onImpactAnimationCompleteEventHandler;
		}

		public override void RunImpl(float deltaTime)
		{
			// The hidden body marks an impacted meteor, so it stops moving after impact.
			if (Body.activeSelf)
			{
				Position += GroundColliderTransform.position - m_groundColliderPreviousPosition;
				m_groundColliderPreviousPosition = GroundColliderTransform.position;
				Position += Direction * Speed * deltaTime;
			}
		}

		private void onImpactAnimationCompleteEventHandler(Spine.TrackEntry trackEntry)
		{
			Impact.state.Complete -= onImpactAnimationCompleteEventHandler;
			Impact.gameObject.SetActive(false);
			disable();
		}

		protected override void sendBackImpl(Vector3 normal)
		{

		}

		private void OnTriggerEnter2D(Collider2D collider)
		{
			// Only the assigned ground collider ends the attack; other triggers are ignored.
			if (collider == GroundCollider)
			{
				m_groundReached = true;
				EndAttack(false);
			}
		}
	}
}
