/*
 * Changes the maximum value of a target's life points or action points for the length of the
 * action. Start queues a new max value change event carrying Modifier, and stop queues another
 * carrying the negated Modifier, so an Add of 20 is later met by -20. Any other feature type
 * throws when either set of events is built.
 */
using UnityEngine;

namespace Pankapu
{
	public class FeatureMaxValueChangeAction : AbstractAction
	{
		#region Properties
		public override EActionType Type{ get { return EActionType.FeatureMaxValueChange; } }
		public override bool IsInstant{ get { return false; } }
		
		public GameElement Target { get; private set; }
		public EFeatureType FeatureType{ get; set; }
		public EOperationType Operation { get; set; }
		public int Modifier { get; set; }
		public EFeatureChangeReason Reason { get; set; }
        #endregion
		
		//-------------------------------------------------------------------------
		#region Constructors
		public FeatureMaxValueChangeAction(GameElement target)
		{
			Target = target;
			// Reason stays Undefined unless a caller sets it before the start events are built.
			Reason = EFeatureChangeReason.Undefined;
		}
		#endregion
		
		//-------------------------------------------------------------------------
		protected override void CreateStartEvents ()
		{
			base.CreateStartEvents ();
			
			AbstractFeatureMaxValueChangeEvent result = null;
			switch (FeatureType)
			{
				case EFeatureType.LifePoints:
					result = new LifePointsMaxValueChangeEvent();
					break;
					
				case EFeatureType.ActionPoints:
					result = new ActionPointsMaxValueChangeEvent();
					break;
					
				default:
					throw new System.NotImplementedException ();
			}
			
			result.Target = Target;
			result.Modifier = Modifier;
			result.Operation = Operation;
			// Reason is set only on the start event; the stop event is built without it.
			result.Reason = Reason;
			
			StartEvents.Add (result);
		}
		
		protected override void CreateStopEvents ()
		{
			base.CreateStopEvents ();
			
			AbstractFeatureMaxValueChangeEvent result = null;
			switch (FeatureType)
			{
			case EFeatureType.LifePoints:
				result = new LifePointsMaxValueChangeEvent();
				break;
				
			case EFeatureType.ActionPoints:
				result = new ActionPointsMaxValueChangeEvent();
				break;
				
			default:
				throw new System.NotImplementedException ();
			}
			
			result.Target = Target;
			result.Modifier = -Modifier;
			result.Operation = Operation;
			
			StopEvents.Add (result);
		}
	}
}
