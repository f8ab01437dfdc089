/*
 * Runs a timed flame-thrower attack. The attack-start indicator arms a warning timer. Activation
 * shakes the camera, shows the circle and splash effects and throws a first flame. Run then throws
 * another pooled flame display each tick until the attack duration passes and EndAttack is called.
 * Flame displays come from a pool of the display prefab, which is built in Awake and destroyed in
 * OnDestroy, so Awake must run before any flame is thrown.
 */
using UnityEngine;
using FMODUnity;

namespace Pankapu {
	public class FoxFlameThrower : HittingWeapon {
		[HeaderAttribute("FXs")]
		public GameObject					Circle;
		public GameObject					Splash;

		private GameObjectPool				m_pool;

		public FoxFlameArea					FlameArea;
		public GameObject					ThrowerDisplayPrefab;

		private float						m_flameTimer;
		private int							m_flameIndex;
		private float						m_attackTimer;

		public bool							WarningTimerEnabled { get; private set; }
		public float						WarningTimer { get; private set; }
		public float						WarningDuration = 1.333f;

		public float						AttackDuration = 2;
		public float						ThrowerFlameTick = 0.25f;

		//**********************************************************

		#region Main

		//**********************************************************

		protected override void Awake() {
			base.Awake();

			m_pool = new GameObjectPool(ThrowerDisplayPrefab, 2, true);
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			FlameArea				= null;
			ThrowerDisplayPrefab	= null;
			Circle					= null;
			Splash					= null;

			if (m_pool != null) {
				m_pool.Destroy();
				m_pool = null;
			}
		}

		//**********************************************************

		public override void Run() {
			base.Run();

			// WarningTimer counts up from 0 once the indicator starts; with the default 1.333 the
			// flag clears on the first frame whose running total goes past 1.333 seconds.
			if (WarningTimerEnabled) {
				WarningTimer += Time.deltaTime;
				if (WarningTimer > WarningDuration) {
					WarningTimerEnabled = false;
				}
			}

			if (IsActivated) {
				m_flameTimer += Time.deltaTime;

				// Subtracting the tick instead of zeroing keeps the leftover time: at 0.25, a
				// frame that brings the timer to 0.3 throws a flame and carries 0.05 toward the
				// next. At most one flame is thrown per frame, even when a long frame spans
				// several ticks.
				if (m_flameTimer > ThrowerFlameTick) {
					m_flameTimer -= ThrowerFlameTick;
					throwFlame();
				}

				m_attackTimer += Time.deltaTime;
				if (m_attackTimer > AttackDuration) {
					EndAttack();	
				}

				FlameArea.enabled = true;
			}
		}
		#endregion

		//**********************************************************

		#region Implementation

		//**********************************************************

		protected override void onAttackStartIndicatorImpl() {
			base.onAttackStartIndicatorImpl();
			WarningTimerEnabled = true;
			WarningTimer		= 0;
		}
		//**********************************************************

		protected override void onWeaponActivationImpl() {
			base.onWeaponActivationImpl();

			CameraShakeAction shake = ActionPool<CameraShakeAction>.GetAction();
			shake.Target	= GameManager.Singleton.MainCamera;
			shake.Amount	= new Vector2(0.2f, 0);
			shake.Duration	= 2;
			shake.Start();

			Circle.SetActive(true);
			Splash.SetActive(true);
			// Resetting all three counters here gives each activation a full attack duration, a
			// fresh tick and an even flame index for the first flame.
			m_attackTimer	= 0;
			m_flameTimer	= 0;
			m_flameIndex	= 0;
			throwFlame();
		}
		//**********************************************************

		private void throwFlame() {
			GameObject obj = m_pool.GetObject();
			Transform objTransform = obj.GetComponent<Transform>();
			objTransform.position = CachedTransform.position;
			objTransform.localScale = CachedTransform.lossyScale;

			// Odd-indexed flames move 2 units along the facing direction (the sign of the x scale)
			// and are flipped vertically. Index 0 sits at the weapon, index 1 is offset and
			// flipped, index 2 is back at the weapon, so consecutive flames alternate between two
			// mirrored placements.
			if (m_flameIndex % 2 == 1) {
				objTransform.position +=  new Vector3(Mathf.Sign(objTransform.localScale.x),0,0) * 2f;
				Vector3 scale = objTransform.localScale;
				scale.y *= -1;
				objTransform.localScale = scale;
			}
			m_flameIndex++;
			obj.SetActive(true);
		}
		#endregion

		//**********************************************************
		public void ClearFlames() {
			FlameArea.Clear();
		}
	}
}
