/*
 * A companion body circles an offset point every frame and, when an AttackStart event reports
 * either Ardour laser bow weapon, fires its own Weapon and shows a pooled shoot effect. Start
 * builds a one-item effect pool and loops the idle animation on track 0. OnEnable and OnDisable
 * add and remove the event handler, so the companion only reacts while active. Run moves two
 * separate phase angles along a sine/cosine path and switches the sorting order for part of each
 * cycle, so the body draws behind or in front.
 */
using UnityEngine;
using Event = Spine.Event;

namespace Pankapu
{
	public class ArdourChiiCompanion : GameElement
	{
		public Renderer				Body;
		public Spine.Unity.SkeletonAnimation		BodyAnimation;
		public AbstractWeapon		Weapon;
		public Transform			ShootFxPosition;
		public SpaceChiiShootFX		ShootFxPrefab;
		public Vector2				Distance								= new Vector2(1f, 1f);
		public Vector2				Speed									= new Vector2(2f, 3f);
		public Vector3				Offset									= Vector3.zero;
		public int					FrontSortingOrder						= 11;
		public int					BackSortingOrder						= 9;

		private MonoBehaviourPool<SpaceChiiShootFX>		m_shootFxPool;
		/// <summary>
		/// Phase angles in radians for the horizontal (x) and vertical (y) motion; they grow
		/// without bound while Run is called.
		/// </summary>
		private Vector2					m_currentAngle							= Vector2.zero;

		private const string ATTACK_ANIMATION = "OK_attack";

		protected override void Start ()
		{
			base.Start();
			m_shootFxPool = new MonoBehaviourPool<SpaceChiiShootFX> (ShootFxPrefab, 1);
			BodyAnimation.state.SetAnimation(0, "OK_static", true);
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy();
			Body = null;
			BodyAnimation = null;
			Weapon = null;
			ShootFxPosition = null;
			ShootFxPrefab = null;
			if (m_shootFxPool != null)
			{
				m_shootFxPool.Destroy();
				m_shootFxPool = null;
			}

		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
		}

		public override void Run()
		{
			base.Run();

			// The guard avoids a division by zero; a zero or negative distance freezes that axis.
			// With Speed.x 2, Distance.x 1 and deltaTime 0.02, the x phase grows by 0.04 rad per
			// frame.
			if (Distance.x > 0f)
				m_currentAngle.x += Speed.x * Time.deltaTime / Distance.x;
			if (Distance.y > 0f)
				m_currentAngle.y += Speed.y * Time.deltaTime / Distance.y;

			// The check uses the sine of the y phase, while the position uses its cosine. When the
			// sine is positive the body uses BackSortingOrder (default 9); otherwise it uses
			// FrontSortingOrder (default 11).
			Body.sortingOrder = Mathf.Sin (m_currentAngle.y) > 0f ? BackSortingOrder : FrontSortingOrder;

			LocalPosition = Offset + new Vector3 (Mathf.Sin (m_currentAngle.x) * Distance.x, Mathf.Cos (m_currentAngle.y) * Distance.y);
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent attackStartEvent = args.Event as AttackStartEvent;

			if (attackStartEvent.Weapon.WeaponID == EWeaponID.ArdourBowLaserGround ||
				attackStartEvent.Weapon.WeaponID == EWeaponID.ArdourBowLaserAir)
			{
				// Launch attack animation & FX
				BodyAnimation.state.SetAnimation(1, ATTACK_ANIMATION, false);
				Weapon.Use();

				// The pool was created with a size of one; each attack takes an effect and sets
				// its skin, position and facing before activating it.
				var shootFx = m_shootFxPool.GetObject();
				shootFx.CacheTransform();
				shootFx.Skin = "Blue";
				shootFx.Position = ShootFxPosition.position;
				shootFx.LookingToTheRight = this.LookingToTheRight;
				shootFx.gameObject.SetActive(true);
			}
		}

	}
}
