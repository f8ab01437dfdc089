/*
 * Pulls pooled copies of InvokePrefab at set times during each attack. At attack start, Condition
 * priority, it clears the record of used entries, resets the timer and checks at once. Run then
 * advances the timer and, for each InvokeTimers entry whose time has passed, takes an object from
 * the pool, lets the subclass set it up with the overshoot time, and activates it. Attack end
 * stops the timer, and OnDestroy destroys the pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu {
	public abstract class InvokingWeapon : ComboWeapon {
		[System.Serializable]
		public class ComboInfoList {
			public ComboInfo[] Items = new ComboInfo[0];
			public ComboInfo this [int index] {
				get {
					return Items[index];
				}
			}
		}
		[System.Serializable]
		public class ComboInfo:AbstractComboInfo {
			public float[] InvokeTimers = new float[0];
		}
		public ComboInfoList Combos;
		public GameElement InvokePrefab;
		/// <summary>
		/// Indexes into InvokeTimers already used this attack, not object ids.
		/// </summary>
		private HashSet<int> m_invokedObjects = new HashSet<int>();
		
		/// <summary>
		/// Return the current combo.
		/// </summary>
		public new ComboInfo CurrentCombo {
			get {
				return base.CurrentCombo as ComboInfo;
			}
			protected set {
				base.CurrentCombo = value;
			}
		}
		private MonoBehaviourPool<GameElement> m_pool;


		private bool m_invokeTimerEnabled;
		private float m_invokeTimer;
		protected override AbstractComboInfo GetComboAt(int index) {
			return Combos [index];
		}
		protected override void Awake ()
		{
			base.Awake ();
			// Built in Awake from InvokePrefab, so the prefab must be assigned before Awake runs.
			m_pool = new MonoBehaviourPool<GameElement>(InvokePrefab,0,true,null);
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			InvokePrefab = null;
			if(m_pool != null) {
				m_pool.Destroy();
				m_pool = null;
			}
		}
		
		protected override void OnEnable() {
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler (EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
		}

		protected override void OnDisable() {
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler (EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
		}
		
		public override void Run() {
			base.Run ();
			CheckProjectilesToThrow();
		}
		
		private void CheckProjectilesToThrow() {
			if(m_invokeTimerEnabled) {		
				m_invokeTimer += Time.deltaTime;
				for(int i = 0; i < CurrentCombo.InvokeTimers.Length; ++i) {
					float throwTime = CurrentCombo.InvokeTimers[i];
					// Example: timers {0.2} with a timer of 0.25 invokes index 0 with 0.05
					// elapsed.
					if(!m_invokedObjects.Contains(i) && m_invokeTimer >= throwTime) {
						InvokeObject(i, m_invokeTimer - throwTime);
					}
				}
			}
		}
		
		protected void InvokeObject(int index, float timeElapsedSinceThrow = 0f) {
			var invokedObject = m_pool.GetObject();
			// The object is set up before SetActive, so its activation runs with the new state.
			initializeObject(invokedObject,timeElapsedSinceThrow);
			invokedObject.gameObject.SetActive(true);
			m_invokedObjects.Add(index);
		}
		
		protected abstract void initializeObject(GameElement invokedObject, float timeElapsedSinceThrow);
		
		private void OnAttackStartEventHandler(PankapuEventArgs args) {
			var e = args.Event as AttackStartEvent;
			if(e.Weapon == this) {
				switch(args.Priority) {
				case EventDispatcher.EPriority.Condition:

					OnAttackStartImpl();
					// The subclass hook runs before the invoke state is reset.
					m_invokedObjects.Clear();
					m_invokeTimer = 0;
					m_invokeTimerEnabled = true;
					CheckProjectilesToThrow();
					break;
				}
			}
		} 
		
		protected virtual void OnAttackStartImpl() {
		}

		private void OnAttackEndEventHandler(PankapuEventArgs args) {
			var e = args.Event as AttackEndEvent;
			if(e.Weapon == this) {
				OnAttackEndImpl();
				// Entries whose time has not come are dropped for this attack.
				m_invokeTimerEnabled = false;
			}
		}
		
		protected virtual void OnAttackEndImpl() {
		}
	}
}
