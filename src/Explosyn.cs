/*
 * Holds life and death bookkeeping for the exploding enemy. Initialize restores life to LifePoints
 * and clears KilledByExplosion. The life handler sets KilledByExplosion once the actor is dead,
 * recording whether the killing change came from the bravery explosion weapon, and
 * ExplosynAnimator and ExplosynController both read it. After a death despawn, a kill by the main
 * character increments the stat named by DeathVar.
 */
using UnityEngine;

namespace Pankapu
{

	public class Explosyn : MovableActor
	{
		[GameDataVar( GameDataVarList.Var.EType.Int )]
		public string DeathVar;

		public int LifePoints = 100;

		public override EActorType ActorType
		{
			get { return EActorType.Enemy; }
		}

		public override EActorID ActorID
		{
			get { return EActorID.Explosyn; }
		}

		public LifePointsFeature LifePointsFeature { get; protected set; }

		public bool KilledByExplosion { get; protected set; }

		public override bool IsDead
		{
			// Dead at zero or below, because life is allowed down to int.MinValue.
			get { return LifePointsFeature.Value <= 0; }
		}

		protected override void Awake()
		{
			base.Awake();
			LifePointsFeature = new LifePointsFeature(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			LifePointsFeature.Uninitialize();
			LifePointsFeature = null;
		}

		protected override void Initialize()
		{
			LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
			KilledByExplosion = false;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Display priority runs after the damage is applied (the life feature applies it at
			// Indicator), so IsDead already reflects the new value.
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, OnLifePointsChangeEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, OnLifePointsChangeEventHandler);
		}

		private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsChangeEvent ev = args.Event as LifePointsChangeEvent;
			if (ev.Target.Equals(this) && IsDead)
			{
				// A change with no weapon, such as one from a lethal zone, fails Unity's bool
				// check on Weapon and records false.
				KilledByExplosion = ev.Weapon && ev.Weapon.WeaponID == EWeaponID.BraveryExplosion;
			}
		}

		protected override void despawnEndImpl(DespawnEndEvent e)
		{
			base.despawnEndImpl(e);
			if (IsDead)
			{
				LifePointsFeature.Uninitialize();
				if (IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
				{
					GameDataVarIncrementIntAction incrementStat = new GameDataVarIncrementIntAction(DeathVar, 1);
					incrementStat.Start();
				}
			}
		}
	}
}
