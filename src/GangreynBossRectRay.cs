/*
 * Moves two ray transforms toward each other while their weapon is active. Awake records the
 * starting positions, and each AttackStart restores them. WeaponActivation starts the movement in
 * Run and WeaponDesactivation stops it, through dispatcher handlers registered in OnEnable and
 * removed in OnDisable.
 */
using UnityEngine;

namespace Pankapu
{
	public class GangreynBossRectRay : GameElement
	{
		public AbstractWeapon Weapon;
		public Transform LeftRay;
		public Transform RightRay;
		public float Speed = 2.5f;

		private Vector3 m_startPositionLeft;
		private Vector3 m_startPositionRight;
		private bool m_movementEnabled;

		protected override void Awake()
		{
			base.Awake();

			// Recorded only once, so the positions the rays have at Awake are the reset point for
			// every attack.
			m_startPositionLeft = LeftRay.position;
			m_startPositionRight = RightRay.position;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Weapon = null;
			LeftRay = null;
			RightRay = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, onWeaponActivationEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, onWeaponDesactivationEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, onWeaponActivationEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, onWeaponDesactivationEventHandler);
		}

		public override void Run()
		{
			base.Run();

			if (m_movementEnabled)
			{
				// Speed is in units per second along x: at Speed 2.5, each ray covers 5 units in 2
				// seconds, the left one moving right and the right one moving left.
				LeftRay.position += Vector3.right * Speed * Time.deltaTime;
				RightRay.position += Vector3.left * Speed * Time.deltaTime;
			}
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			var evt = args.Event as AttackStartEvent;
			if (evt.Weapon == Weapon)
			{
				LeftRay.transform.position = m_startPositionLeft;
				RightRay.transform.position = m_startPositionRight;
			}
		}

		private void onWeaponActivationEventHandler(PankapuEventArgs args)
		{
			var evt = args.Event as WeaponActivationEvent;
			if (evt.Weapon == Weapon)
			{
				m_movementEnabled = true;
			}
		}

		private void onWeaponDesactivationEventHandler(PankapuEventArgs args)
		{
			var evt = args.Event as WeaponDesactivationEvent;
			if (evt.Weapon == Weapon)
			{
				m_movementEnabled = false;
			}
		}
	}
}
