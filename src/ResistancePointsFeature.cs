/*
 * Feature that reduces damage-type life-point changes to a target element, taking its own value as
 * a percentage. Initialize subscribes to LifePointsChange at Invulnerability priority, and
 * Uninitialize removes that subscription.
 */
using UnityEngine;
using System;

namespace Pankapu
{
	public class ResistancePointsFeature : AbstractFeature
	{
		public ResistancePointsFeature(GameElement owner, GameElement target)
			: base(owner)
		{
			ResistanceTarget = target;
			// Resistance starts active; callers can switch it off through ResistanceEnabled
			// without unsubscribing.
			ResistanceEnabled = true;
		}

		/* STATIC AREA */

		/* CLASS AREA */

		#region Validation methods

		public override EFeatureType FeatureType
		{
			get { return EFeatureType.ResistancePoints; }
		}

		public override EEventType ChangeEvent
		{
			get { return EEventType.ResistancePointsChange; }
		}

		#endregion

		#region Shortened access properties

		public LifePointsFeature LifePointsFeature { get; protected set; }

		#endregion

		#region Object reference area

		public GameElement ResistanceTarget { get; private set; }

		#endregion

		#region Property area

		public bool ResistanceEnabled { get; set; }

		#endregion

		#region Initialization methods

		public override void Initialize(int baseValue, int minValue = Int32.MinValue, int maxValue = Int32.MaxValue)
		{
			base.Initialize(baseValue, minValue, maxValue);

			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Invulnerability, this.OnLifePointsChangeEventHandler);
		}

		public override void Uninitialize()
		{
			base.Uninitialize();

			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Invulnerability, this.OnLifePointsChangeEventHandler);
		}

		#endregion

		#region Event handlers

		private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsChangeEvent lifePointsChangeEvent = args.Event as LifePointsChangeEvent;
			// All three must hold: the event targets ResistanceTarget, resistance is switched on,
			// and the event allows resistance.
			if (lifePointsChangeEvent.Target.Equals(ResistanceTarget) && ResistanceEnabled && lifePointsChangeEvent.AllowResistance)
			{
				switch (args.Priority)
				{
					case EventDispatcher.EPriority.Invulnerability:
						switch (lifePointsChangeEvent.Reason)
						{
							case EFeatureChangeReason.AttackHit:
							case EFeatureChangeReason.ActorHit:
							// Only these three reasons are reduced; a change for any other reason
							// passes through untouched.
							case EFeatureChangeReason.LethalZone:
								// Division by 100f keeps the percentage fractional. With Modifier
								// -20 and Value 25, -20 * -0.25 gives 5, which is passed to
								// Modify.
								lifePointsChangeEvent.Modify(lifePointsChangeEvent.Modifier * (-Value / 100f));
								break;
						}
						break;
				}
			}
		}

		#endregion
	}
}
