/*
 * Defines an enemy actor that cannot be made dizzy. Whether it is dead is read from a life points
 * feature that is created in Awake, set up in Initialize and released in OnDestroy.
 */
using UnityEngine;

namespace Pankapu
{
	public class GangreynNPC : MovableActor {

		//----------
		public override EActorType ActorType { get { return EActorType.Enemy; } }
		
		public override EActorID ActorID { get { return EActorID.GangreynNPC; } }
		
		public LifePointsFeature				LifePointsFeature { get; protected set; }
		//----------

		//INSPECTOR_BEGIN
		//---------------
		//INSPECTOR_END
		//-------------
		

		public override bool IsDead
		{
			get
			{
				// This reads LifePointsFeature, so it fails if read before Awake or after
				// OnDestroy, where the feature is null.
				return LifePointsFeature.Value <= 0;
			}
		}

		override protected void Awake()
		{
			base.Awake();

			InvulnerabilityToDizziness = true;

			LifePointsFeature = new LifePointsFeature(this);
			LifePointsFeature.Unit = 1;
		}
		override protected void OnDestroy()
		{
			base.OnDestroy();

			LifePointsFeature.Uninitialize();
			LifePointsFeature = null;
		}
		//INIT_BEGIN
		//----------
		override protected void Initialize()
		{
			LifePointsFeature.Initialize(10000, int.MinValue, 10000);
		}
		//----------
		//INIT_END
		//--------

	}
}
