/*
 * An enemy that can be hurt only while the enemy target faces it, and that steals the player's
 * current aegis on contact. Run recomputes IsTangible every frame, and the dispatcher handlers
 * cancel life-point and weapon-hit events aimed at the ghost while it is intangible. A contact hit
 * either steals and locks an aegis, which starts a steal despawn, or sets the player's life to
 * zero. When a despawn ends, a stolen aegis type spawns a matching ghost kind at SpawnPosition. A
 * death caused by the main character increments DeathVar.
 */
using UnityEngine;

namespace Pankapu
{
	public class Ghost : MovableActor
	{
		/// <summary>
		/// Optional anchor. When it is assigned, its position at Initialize becomes SpawnPosition
		/// instead of the ghost's own position.
		/// </summary>
		public Transform Stone;
		public int LifePoints = 100;
		/// <summary>
		/// Name of the integer game variable that is incremented by one when the main character
		/// kills this ghost.
		/// </summary>
		[GameDataVar(GameDataVarList.Var.EType.Int)]
		public string DeathVar;
		
		public LifePointsFeature LifePointsFeature { get; private set; }
		/// <summary>
		/// The ghost counts as dead once the life value is zero or lower, not only when it is
		/// exactly zero.
		/// </summary>
		public override bool IsDead { get { return LifePointsFeature.Value <= 0; } }
		public Vector3 SpawnPosition { get; private set; }
		
		/// <summary>
		/// Aegis type taken on the last contact hit. Undefined means nothing was taken, and
		/// despawnEndImpl reads this field to choose which ghost to spawn.
		/// </summary>
		private EAegisType m_aegisStolen;

		public event System.EventHandler IsTangibleChanged;
		private bool m_isTangible;
		/// <summary>
		/// A single args instance is reused for every IsTangibleChanged call.
		/// </summary>
		private System.EventArgs m_eventArgs = new System.EventArgs();

		private float m_isTangibleTimer;
		
		
		public override EActorID ActorID { get { return EActorID.Ghost; } }
		public override EActorType ActorType { get { return EActorType.Enemy; } }

		public bool IsTangible
		{
			get
			{
				return m_isTangible;
			}
			private set
			{
				// Listeners are notified only on a real change, not on each per-frame assignment
				// from Run.
				if (m_isTangible == value)
					return;

				m_isTangible = value;

				if (IsTangibleChanged != null)
					IsTangibleChanged(this, m_eventArgs);
			}
		}



		protected override void Awake()
		{
			base.Awake();
			
			LifePointsFeature = new LifePointsFeature(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			Stone = null;
			
			LifePointsFeature.Uninitialize();
			LifePointsFeature = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			
			// The handlers registered here are removed in OnDisable with the same type, priority
			// and handler, so a disabled ghost neither blocks damage nor steals.
			EventDispatcher.Singleton.addEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Condition, onActorHitEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Modifier, onLifePointsChangeEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, onWeaponHitEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Condition, onActorHitEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Modifier, onLifePointsChangeEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, onWeaponHitEventHandler);
		}



		public override void Run()
		{
			base.Run();
			
			// The ghost is tangible when frozen, or when the target faces it. That means the
			// target looks right with the ghost to its right, or looks left with the ghost to its
			// left. Example: a target at x=2 looking right makes a ghost at x=5 tangible and a
			// ghost at x=0 intangible. At equal x the ghost is tangible only when frozen.
			IsTangible = IsFreezing ||
						(InSceneSingleton<GameManager>.Singleton.EnemyTarget.LookingToTheRight && InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x < Position.x) ||
						(!InSceneSingleton<GameManager>.Singleton.EnemyTarget.LookingToTheRight && InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x);
		}

		protected override void Initialize()
		{
			LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);

			// Unity's bool test on Stone fails when Stone is unassigned or destroyed, and the code
			// then falls back to the current position.
			SpawnPosition = Stone ? Stone.position : Position;

			// Cleared so that a reused ghost does not spawn a ghost for an aegis taken in an
			// earlier life.
			m_aegisStolen = EAegisType.Undefined;
		}

		protected override void despawnEndImpl(DespawnEndEvent e)
		{
			base.despawnEndImpl(e);

			// Each case spawns the ghost kind that matches the stolen aegis at SpawnPosition. It
			// delays that ghost's controller by 1 second, sets a 10-second auto-activation reset,
			// and marks the ghost to give the aegis back. Undefined matches no case and spawns
			// nothing.
			switch (m_aegisStolen)
			{
				case EAegisType.Ardour :
				{
					GhostArdour ghostArdour = ActorManager<GhostArdourManager>.Singleton.Spawn(SpawnPosition, Player.Singleton.Position.x > SpawnPosition.x, false, "Invoked", true, false) as GhostArdour;
					ghostArdour.Activator.DelayControllerActivation = true;
					ghostArdour.Activator.DelayControllerActivationDuration = 1.0f;
					ghostArdour.Activator.ResetAutoActivation = true;
					ghostArdour.Activator.ResetAutoActivationDuration = 10.0f;
					ghostArdour.Activator.ActorsActivated = true;
					ghostArdour.GiveAegis = true;
					break;
				}
					
				case EAegisType.Bravery :
				{
					GhostBravery ghostBravery = ActorManager<GhostBraveryManager>.Singleton.Spawn(SpawnPosition, Player.Singleton.Position.x > SpawnPosition.x, false, "Invoked", true, false) as GhostBravery;
					ghostBravery.Activator.DelayControllerActivation = true;
					ghostBravery.Activator.DelayControllerActivationDuration = 1.0f;
					ghostBravery.Activator.ResetAutoActivation = true;
					ghostBravery.Activator.ResetAutoActivationDuration = 10.0f;
					ghostBravery.Activator.ActorsActivated = true;
					ghostBravery.GiveAegis = true;
					break;
				}
					
				case EAegisType.Faith :
				{
					GhostFaith ghostFaith = ActorManager<GhostFaithManager>.Singleton.Spawn(SpawnPosition, Player.Singleton.Position.x > SpawnPosition.x, false, "Invoked", true, false) as GhostFaith;
					ghostFaith.Activator.DelayControllerActivation = true;
					ghostFaith.Activator.DelayControllerActivationDuration = 1.0f;
					ghostFaith.Activator.ResetAutoActivation = true;
					ghostFaith.Activator.ResetAutoActivationDuration = 10.0f;
					ghostFaith.Activator.ActorsActivated = true;
					ghostFaith.GiveAegis = true;
					break;
				}
			}

			// Reset so that a later despawn does not spawn the same ghost again.
			m_aegisStolen = EAegisType.Undefined;

			if (IsDead)
			{
				LifePointsFeature.Uninitialize();
				
				// Only a death whose source is the main character counts toward DeathVar.
				if (IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
				{
					GameDataVarIncrementIntAction gameDataVarIncrementIntAction = new GameDataVarIncrementIntAction(DeathVar, 1);
					gameDataVarIncrementIntAction.Start();
				}
			}
		}



		private void onActorHitEventHandler(PankapuEventArgs args)
		{
			ActorHitEvent actorHitEvent = args.Event as ActorHitEvent;
			
			// Reacts only to hits that involve both this ghost and the player.
			if (actorHitEvent.Actors.Contains(this) && actorHitEvent.Actors.Contains(Player.Singleton))
			{
				Aegis[] aegis = Player.Singleton.AegisCollection;
				
				int value = 0;
				
				// Counts the unlocked aegis. With 3 unlocked, the current one is stolen. With
				// exactly 1 or none, the player is killed instead.
				for (int i = 0; i < aegis.Length; ++i)
				{
					if (aegis[i].IsUnlocked)
						value++;
				}
				
				if (value > 1)
				{
					Aegis currentAegis = Player.Singleton.CurrentAegis;

					// Recorded before SelectNextAegis changes the current aegis, so the spawned
					// ghost matches the aegis that was taken.
					m_aegisStolen = currentAegis.AegisType;
					
					currentAegis.LockCount++;
					(InSceneSingleton<GameManager>.Singleton.MainCharacter as IAegisActor).SelectNextAegis(true);
					
					// Starts the steal despawn. GhostAnimator flies an effect back to
					// SpawnPosition and then ends the despawn, which leads to despawnEndImpl.
					StartDespawn(GhostAnimator.DESPAWN_ID_STEAL);
				}
				else
				{
					// Sets the player's life points to 0 through a pooled action tagged as a
					// suicide.
					FeatureChangeAction featureChangeAction = ActionPool<FeatureChangeAction>.GetAction();
					featureChangeAction.Target = Player.Singleton;
					featureChangeAction.Reason = EFeatureChangeReason.Suicide;
					featureChangeAction.FeatureType = EFeatureType.LifePoints;
					featureChangeAction.Operation = EOperationType.Set;
					featureChangeAction.BaseModifier = 0.0f;
					featureChangeAction.Start();
				}
			}
		}

		private void onLifePointsChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsChangeEvent lifePointsChangeEvent = args.Event as LifePointsChangeEvent;
			
			// Only changes aimed at this ghost are cancelled, and only while it is intangible.
			if (lifePointsChangeEvent.Target.Equals(this) && !IsTangible)
				lifePointsChangeEvent.IsCancelled = true;
		}

		private void onWeaponHitEventHandler(PankapuEventArgs args)
		{
			WeaponHitEvent weaponHitEvent = args.Event as WeaponHitEvent;
			
			// Weapon hits on this ghost are cancelled the same way while it is intangible.
			if (weaponHitEvent.Target == this && !IsTangible)
				weaponHitEvent.IsCancelled = true;
		}
	}
}
