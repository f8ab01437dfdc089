/*
 * Drives the Faith aegis: it regenerates the owner's action points over time, swaps the ground and
 * air base weapons to match the equipped Faith nebula, and spawns brambles when the owner jumps
 * with a Suwata nebula. Awake caches the default base weapons so checkNebula can restore them.
 * OnEnable applies the equipped nebula and subscribes to action-point, jump and nebula-change
 * events; OnDisable unsubscribes and stops regeneration. The action-point handler switches the
 * regeneration timer on or off, and Run turns each elapsed second into a FeatureChangeAction.
 */
using UnityEngine;

namespace Pankapu
{
	public class FaithAegis : Aegis
	{
		/// <summary>
		/// Action points granted per regeneration second, indexed by the owner's current action
		/// points divided by 1200 and floored; e.g. 2500 points reads entry 2, so the array needs
		/// an entry for every band the value can reach.
		/// </summary>
		public int[] ActionPointsGeneration;

		[Header("Inyan")]
		public FaithBaseWeapon InyanBaseGroundWeapon;
		public FaithBaseWeapon InyanBaseAirWeapon;

		[Header("Nebula3")]
		public FaithBaseWeapon Nebula3BaseGroundWeapon;
		public FaithBaseWeapon Nebula3BaseAirWeapon;

		/// <summary>
		/// Default weapons captured in Awake, kept so checkNebula can switch back to them after a
		/// nebula weapon has replaced them.
		/// </summary>
		private ComboWeapon m_baseGroundWeapon;
		private ComboWeapon m_baseAirWeapon;

		[Header("Suwata")]
		public float SuwataRelativeDamages = 1.0f;
		/// <summary>
		/// Buffer of five spawn descriptions, allocated on the first Suwata jump and overwritten on
		/// each later one.
		/// </summary>
		private SuwataBrambleManager.SpawnInfo[] m_suwataSpawnInfos;

		/// <summary>
		/// Seconds accumulated toward the next action-point grant, advanced in Run only while the
		/// timer is enabled.
		/// </summary>
		private float m_actionPointsTimer;
		private bool m_actionPointsTimerEnabled;

		public bool ActionPointsTimerEnabled
		{
			get { return m_actionPointsTimerEnabled; }
			set
			{
				bool oldValue = m_actionPointsTimerEnabled;
				m_actionPointsTimerEnabled = value;
				// Resetting only on a real change keeps partial progress when the same value is
				// assigned again, as every action-point event may do.
				if (oldValue != m_actionPointsTimerEnabled)
				{
					m_actionPointsTimer = 0.0f;
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();

			// Read after base.Awake and before any UpdateBaseWeapon call, so these hold the
			// weapons the component starts with.
			m_baseGroundWeapon = BaseWeapon;
			m_baseAirWeapon = BaseAirWeapon;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			ActionPointsGeneration = null;

			InyanBaseGroundWeapon = null;
			InyanBaseAirWeapon = null;

			Nebula3BaseGroundWeapon = null;
			Nebula3BaseAirWeapon = null;

			m_baseGroundWeapon = null;
			m_baseAirWeapon = null;

			m_suwataSpawnInfos = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Without current save data the nebula is not checked and the current base weapons
			// stay in place.
			if (GameDataManager.Singleton.CurrentData != null)
			{
				checkNebula(NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(EAegisType.Faith)));
			}

			EventDispatcher.Singleton.addEventHandler(EEventType.ActionPointsChange, EventDispatcher.EPriority.Condition, OnActionPointsChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, onJumpStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Condition, onNebulaChangeEventHandler);

			if (Owner.ActionPointsFeature != null)
			{
				// Regeneration runs only below the maximum; e.g. 3000 of 3600 enables it, while
				// 3600 of 3600 disables it and resets the timer.
				ActionPointsTimerEnabled = Owner.ActionPointsFeature.Value < Owner.ActionPointsFeature.MaxValue;
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.ActionPointsChange, EventDispatcher.EPriority.Condition, OnActionPointsChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, onJumpStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Condition, onNebulaChangeEventHandler);

			// Switching off resets the accumulated time, so a later enable starts a fresh second.
			ActionPointsTimerEnabled = false;
		}
		
		private void OnActionPointsChangeEventHandler(PankapuEventArgs args)
		{
			ActionPointsChangeEvent apce = args.Event as ActionPointsChangeEvent;
			if (apce.Target.Equals(Owner))
			{
				ActionPointsTimerEnabled = Owner.ActionPointsFeature.Value < Owner.ActionPointsFeature.MaxValue;
			}
		}

		private void onJumpStartEventHandler(PankapuEventArgs args)
		{
			JumpStartEvent jse = (args.Event as JumpStartEvent);
			// Only a jump by the owner that starts on the ground can spawn brambles; the nebula is
			// read from save data again on each jump.
			if (jse.Target.Equals(Owner) && Owner.IsGrounded)
			{
				NebulaData nebula = NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(EAegisType.Faith));
				if (nebula && nebula.Group == NebulaData.ENabulaGroup.Suwata)
				{
					if (m_suwataSpawnInfos == null)
					{
						m_suwataSpawnInfos = new SuwataBrambleManager.SpawnInfo[5];
					}
					// e.g. 12 damage points with SuwataRelativeDamages 1.5 gives 18 damage per
					// bramble.
					int damages = Mathf.RoundToInt(DamagePointsFeature.Value * SuwataRelativeDamages);
					// One centered bramble plus two on each side at 1.1 and 2.2 units, the side
					// ones typed ToRight or ToLeft to match their side.
					m_suwataSpawnInfos[0] = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.Centered, 0.0f, Owner.Position, 1.0f, damages, Owner, EAegisType.Faith, null);
					m_suwataSpawnInfos[1] = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.ToRight, 0.0f, Owner.Position + Vector3.right * 1.1f, 1.0f, damages, Owner, EAegisType.Faith, null);
					m_suwataSpawnInfos[2] = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.ToRight, 0.0f, Owner.Position + Vector3.right * 2.2f, 1.0f, damages, Owner, EAegisType.Faith, null);
					m_suwataSpawnInfos[3] = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.ToLeft, 0.0f, Owner.Position + Vector3.left * 1.1f, 1.0f, damages, Owner, EAegisType.Faith, null);
					m_suwataSpawnInfos[4] = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.ToLeft, 0.0f, Owner.Position + Vector3.left * 2.2f, 1.0f, damages, Owner, EAegisType.Faith, null);
					SuwataBrambleManager.Singleton.SpawnOnGround(Owner.GroundCollider, Owner.Ground, Owner.Position, m_suwataSpawnInfos);
				}
			}
		}
		
		private void onNebulaChangeEventHandler(PankapuEventArgs args)
		{
			NebulaChangeEvent nce = args.Event as NebulaChangeEvent;
			checkNebula(nce.NewNebula);
		}

		public override void Run()
		{
			base.Run();

			if (ActionPointsTimerEnabled)
			{
				m_actionPointsTimer += Time.deltaTime;

				// Strictly greater, so exactly 1.0 s waits for a later frame; a 2.3 s backlog
				// grants twice and leaves 0.3 s.
				while (m_actionPointsTimer > 1.0f)
				{
					m_actionPointsTimer -= 1.0f;
					FeatureChangeAction pb = ActionPool<FeatureChangeAction>.GetAction();
					pb.Target = Owner;
					pb.FeatureType = EFeatureType.ActionPoints;
					pb.Operation = EOperationType.Add;
					pb.Reason = EFeatureChangeReason.Undefined;
					pb.Source = Owner;
					// The band is read from the owner's current action points on each iteration of
					// the loop.
					pb.BaseModifier = ActionPointsGeneration[Mathf.FloorToInt(Owner.ActionPointsFeature.Value / 1200)];
					pb.Start();
				}
			}
		}

		/// <summary>
		/// Enables the Inyan pair only for Inyan and the Nebula3 pair only for Timako, then hands
		/// the active pair to UpdateBaseWeapon and UpdateBaseAirWeapon; any other group, or a null
		/// nebula, reactivates the cached default weapons.
		/// </summary>
		private void checkNebula(NebulaData nebula)
		{
			NebulaData.ENabulaGroup nebulaGroup = nebula ? nebula.Group : NebulaData.ENabulaGroup.Undefined;
			InyanBaseGroundWeapon.gameObject.SetActive(nebulaGroup == NebulaData.ENabulaGroup.Inyan);
			InyanBaseAirWeapon.gameObject.SetActive(nebulaGroup == NebulaData.ENabulaGroup.Inyan);
			Nebula3BaseGroundWeapon.gameObject.SetActive(nebulaGroup == NebulaData.ENabulaGroup.Timako);
			Nebula3BaseAirWeapon.gameObject.SetActive(nebulaGroup == NebulaData.ENabulaGroup.Timako);
			switch (nebulaGroup)
			{
				case NebulaData.ENabulaGroup.Inyan:
					// The default weapons are hidden so only the nebula pair is active.
					m_baseGroundWeapon.gameObject.SetActive(false);
					m_baseAirWeapon.gameObject.SetActive(false);
					UpdateBaseWeapon(InyanBaseGroundWeapon);
					UpdateBaseAirWeapon(InyanBaseAirWeapon);
				break;
				case NebulaData.ENabulaGroup.Timako:
					m_baseGroundWeapon.gameObject.SetActive(false);
					m_baseAirWeapon.gameObject.SetActive(false);
					UpdateBaseWeapon(Nebula3BaseGroundWeapon);
					UpdateBaseAirWeapon(Nebula3BaseAirWeapon);
				break;
				default:
					m_baseGroundWeapon.gameObject.SetActive(true);
					m_baseAirWeapon.gameObject.SetActive(true);
					UpdateBaseWeapon(m_baseGroundWeapon);
					UpdateBaseAirWeapon(m_baseAirWeapon);
				break;
			}
		}
	}
}
