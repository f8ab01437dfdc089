/*
 * Defines an enemy target whose only state is its life points: it counts as dead once Value is at
 * or below zero, and it ignores dizziness.
 */
using UnityEngine;

namespace Pankapu
{
	public class MudjinShoot : MovableActor
	{
		public int LifePoints = 100;

		public override EActorType ActorType => EActorType.Enemy;
		public override EActorID ActorID => EActorID.MudjinShoot;
		public LifePointsFeature LifePointsFeature { get; protected set; }

		public override bool IsDead => LifePointsFeature.Value <= 0;

		protected override void Awake()
		{
			base.Awake();
			InvulnerabilityToDizziness = true;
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
			// Runs on each Initialize call, so life is set up again from LifePoints every time.
			LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
		}

		protected override void despawnEndImpl(DespawnEndEvent e)
		{
			base.despawnEndImpl(e);
			LifePointsFeature.Uninitialize();
		}
	}
}
