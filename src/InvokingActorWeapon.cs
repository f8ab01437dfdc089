/*
 * Spawns actors through an actor manager at set times during each attack. At attack start,
 * Condition priority, it clears the record of spawned entries, resets the timer and checks at
 * once, so entries at time 0 spawn on the same call. Run then advances the timer each frame and
 * spawns each InvokeTimers entry once, passing how far the timer overshot its time to the
 * subclass. Attack end stops the timer. When MaxSimultaneousActor is positive, spawned actors are
 * tracked and removed on despawn, and an attack start is cancelled at Validator priority while the
 * count is at the limit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu {
	public abstract class InvokingActorWeapon : ComboWeapon {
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
		
		/// <summary>
		/// Zero or less disables the limit. OnEnable and OnDisable both read it to decide whether
		/// the limit handlers are added and removed.
		/// </summary>
		public int MaxSimultaneousActor;
		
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
		
		/// <summary>
		/// Count of invoked actors
		/// </summary>
		/// <value>The count of invoked actors.</value>
		public int CurrentInvokedActorCount {
			get;
			private set;
		}

		public ComboInfoList Combos;
		
		/// <summary>
		/// Indexes into InvokeTimers already spawned during the current attack.
		/// </summary>
		private HashSet<int> m_invokedActorsIndexes = new HashSet<int>();
		/// <summary>
		/// Only filled when MaxSimultaneousActor is positive; used for the limit check at attack
		/// start.
		/// </summary>
		private List<Actor> m_invokedActors = new List<Actor> ();
		
		// Object invoked
		private IActorManager m_actorManager;

		private bool m_invokeTimerEnabled;
		private float m_invokeTimer;
		protected abstract IActorManager GetActorManager();
		protected abstract void getSpawnInfo(out Vector3 actorPosition, out bool actorLookingToTheRight, out bool actorInstantSpawn,out string actorSpawnID,out bool actorWarpOnGround);
		protected abstract void initializeActor(Actor invokedObject, float timeElapsedSinceThrow);
		protected override AbstractComboInfo GetComboAt(int index) {
			return Combos [index];
		}
		
		protected override void Start() {
			base.Start();
			// The manager is fetched once, the first time Start runs.
			if(m_actorManager == null) {
				m_actorManager = GetActorManager();
			}
		}
		protected override void OnEnable() {
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler (EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
			if(MaxSimultaneousActor > 0) {
				EventDispatcher.Singleton.addEventHandler (EEventType.AttackStart, EventDispatcher.EPriority.Validator, onAttackStartEventHandler);
				EventDispatcher.Singleton.addEventHandler (EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
			}
		}

		protected override void OnDisable() {
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler (EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
			if(MaxSimultaneousActor > 0) {
				EventDispatcher.Singleton.removeEventHandler (EEventType.AttackStart, EventDispatcher.EPriority.Validator, onAttackStartEventHandler);
				EventDispatcher.Singleton.removeEventHandler (EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
			}
		}
		public override void Run ()
		{
			base.Run ();
			CheckInvokeTimer();
		}
		
		private void CheckInvokeTimer() {
			if(m_invokeTimerEnabled) {		
				m_invokeTimer += Time.deltaTime;
				// Example: InvokeTimers {0, 0.5}. Index 0 spawns at attack start with 0 elapsed.
				// When the timer first reaches 0.52, index 1 spawns with 0.02 elapsed.
				for(int i = 0; i < CurrentCombo.InvokeTimers.Length; ++i) {
					float time = CurrentCombo.InvokeTimers[i];
					if(!m_invokedActorsIndexes.Contains(i) && m_invokeTimer >= time) {
						InvokeActor(i, m_invokeTimer - time);
					}
				}
			}
		}
		
		protected void InvokeActor(int index, float timeElapsedSinceThrow) {
			Vector3 actorPosition;
			bool actorLookingToTheRight;
			bool actorInstantSpawn;
			string actorSpawnID;
			bool actorWarpOnGround;
			getSpawnInfo(out actorPosition,out actorLookingToTheRight,out actorInstantSpawn,out actorSpawnID,out actorWarpOnGround);
			var invokedObject = m_actorManager.Spawn(actorPosition,actorLookingToTheRight,actorInstantSpawn,actorSpawnID,actorWarpOnGround,true);
			initializeActor(invokedObject,timeElapsedSinceThrow);
			if(MaxSimultaneousActor > 0) {
				m_invokedActors.Add(invokedObject);
			}
			// Marking the index stops the same entry from spawning again before the next attack
			// start clears the set.
			m_invokedActorsIndexes.Add(index);
		}
		
		
		private void onDespawnStartEventHandler(PankapuEventArgs args) {
			var e = args.Event as DespawnStartEvent;
			// Despawns of actors this weapon did not spawn leave the list unchanged.
			m_invokedActors.Remove(e.Target);
		}
		
		private void onAttackStartEventHandler(PankapuEventArgs args) {
			var e = args.Event as AttackStartEvent;
			if(e.Weapon == this) {
				switch(args.Priority) {
				case EventDispatcher.EPriority.Validator:
					// Example: with a limit of 2 and two tracked actors, the attack is cancelled.
					e.IsCancelled = (MaxSimultaneousActor > 0 && m_invokedActors.Count >= MaxSimultaneousActor);
					break;
				case EventDispatcher.EPriority.Condition:

					// The subclass hook runs before the timer state is reset.
					onAttackStartConditionImpl();
					m_invokedActorsIndexes.Clear();
					m_invokeTimer = 0;
					m_invokeTimerEnabled = true;
					CheckInvokeTimer();
					break;
				}
			}
		} 
		
		protected virtual void onAttackStartConditionImpl() {
		}

		private void onAttackEndEventHandler(PankapuEventArgs args) {
			var e = args.Event as AttackEndEvent;
			if(e.Weapon == this) {
				OnAttackEndImpl();
				// Spawn times not yet reached are skipped for this attack.
				m_invokeTimerEnabled = false;
			}
		}
		
		protected virtual void OnAttackEndImpl() {
		}
	}
}
