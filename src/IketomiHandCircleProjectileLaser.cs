/*
 * Adds visuals to a laser weapon. When the weapon's activation event arrives, it spawns a ray
 * display parented to this object and emits a first impact. While Weapon.IsActivated is true, Run
 * emits one more pooled impact effect every ImpactInterval seconds. On the weapon's attack end,
 * the ray is deactivated and detached. Both event handlers are registered in OnEnable and removed
 * in OnDisable, so this object reacts only while enabled.
 */
using UnityEngine;

namespace Pankapu
{
	public class IketomiHandCircleProjectileLaser : GameElement
	{
		// Ref.
		public HittingWeapon Weapon;
		[Header("Impact")]
		public GameObject ImpactPrefab;
		public Transform ImpactPosition;
		private IketomiBossRayDisplay m_rayDisplay;
		/// <summary>
		/// Impact effects are pooled, starting with two objects, so repeated impacts reuse
		/// instances.
		/// </summary>
		private GameObjectPool m_impactPool;

		// Params.
		public float ImpactInterval = 0.3f;
		public Vector2 ImpactMinScale = Vector2.one;
		public Vector2 ImpactMaxScale = Vector2.one;
		public bool ImpactRandomizeNegativeScale = true;
		/// <summary>
		/// Seconds accumulated since the last impact. The activation handler resets it to zero.
		/// </summary>
		private float m_impactTimer;

		protected override void Awake()
		{
			base.Awake();

			m_impactPool = new GameObjectPool(ImpactPrefab, 2, true, null);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Weapon = null;
			ImpactPrefab = null;
			ImpactPosition = null;
			m_rayDisplay = null;
			if (m_impactPool != null)
			{
				m_impactPool.Destroy();
				m_impactPool = null;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, onWeaponActivationEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, onWeaponActivationEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler);
		}

		public override void Run()
		{
			base.Run();

			// Run reads Time.deltaTime and emits at most one impact per frame. Subtracting the
			// interval keeps the overshoot: with interval 0.3 and a timer of 0.32, one impact is
			// emitted and 0.02 carries over.
			if (Weapon.IsActivated)
			{
				m_impactTimer += Time.deltaTime;
				if (m_impactTimer > ImpactInterval)
				{
					generateImpact();
					m_impactTimer -= ImpactInterval;
				}
			}
		}

		private void generateImpact()
		{
			GameObject impact = m_impactPool.GetObject();
			Transform impactTransform = impact.GetComponent<Transform>();
			// The effect is parented to ImpactPosition first, so scale, position and rotation are
			// set relative to that point.
			impactTransform.SetParent(ImpactPosition);
			impactTransform.localScale = new Vector3(Random.Range(ImpactMinScale.x, ImpactMaxScale.x), Random.Range(ImpactMinScale.y, ImpactMaxScale.y), 1f);
			impactTransform.localPosition = Vector3.zero;
			impactTransform.localEulerAngles = Vector3.zero;
			if (ImpactRandomizeNegativeScale)
			{
				Vector3 impactScale = impactTransform.localScale;
				// Mathf.Sign returns 1 for zero, so the x scale keeps its sign unless the random
				// value is negative, which mirrors it about half the time.
				impactScale.x = Mathf.Sign(Random.Range(-1f, 1f)) * impactScale.x;
				impactTransform.localScale = impactScale;
			}
			// Unparenting keeps the world transform, so the effect stays where it spawned instead
			// of following ImpactPosition.
			impactTransform.SetParent(null, true);
			impact.SetActive(true);
		}

		private void onWeaponActivationEventHandler(PankapuEventArgs args)
		{
			WeaponActivationEvent ev = args.Event as WeaponActivationEvent;
			if (ev.Weapon == Weapon)
			{
				m_rayDisplay = IketomiBossRayDisplayManager.Singleton.Spawn(Position, Weapon.Owner.GravityDirection, new Vector2(8f, 2f), 0f, 0, 1f);
				// The ray is parented to this object while active. The attack end handler detaches
				// it again.
				m_rayDisplay.CachedTransform.SetParent(CachedTransform, true);
				m_rayDisplay.Activate();
				m_impactTimer = 0f;
				generateImpact();
			}
		}

		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent ev = args.Event as AttackEndEvent;
			if (ev.Weapon == Weapon)
			{
				m_rayDisplay.Deactivate();
				// The ray is detached only while this object is active in the hierarchy; otherwise
				// it stays parented.
				if (gameObject.activeInHierarchy)
				{
					m_rayDisplay.CachedTransform.SetParent(null, true);
				}
			}
		}
	}
}
