/*
 * Boss actor with a life-points feature created in Awake and filled from the LifePoints field when
 * initialized. The minimum is int.MinValue, so life can drop below zero, and the actor counts as
 * dead at zero or below. LifeBarProgress gives life as a fraction of the maximum, for example 100
 * of 400 gives 0.25.
 */
using UnityEngine;

namespace Pankapu
{
	public class ZoldaBilly : MovableActor, IBoss
	{
		public AbstractWeapon Weapon;

        [Space(10f)]
        public int LifePoints = 400;

        public LifePointsFeature LifePointsFeature { get; protected set; }
		public int MaxLifePoints => LifePointsFeature.MaxValue;
		public float LifeBarProgress => (float)LifePointsFeature.Value / (float)LifePointsFeature.MaxValue;

		public override EActorType ActorType => EActorType.Enemy;
		public override EActorID ActorID => EActorID.ZoldaBilly;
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

			Weapon = null;

            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
		}

		protected override void Initialize()
		{
            // Life is only refilled when it is zero or less, so a living boss keeps its current
            // value through another Initialize.
            if (LifePointsFeature.Value <= 0)
                LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			base.despawnStartImpl(e);

			// The feature is only uninitialized on a despawn that finds the boss dead.
			if (IsDead)
				LifePointsFeature.Uninitialize();
		}
	}
}
