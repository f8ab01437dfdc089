/*
 * Changes the minimum value of a target's life points while the action runs. Start queues a new
 * minimum change event carrying Modifier, and stop queues one carrying the negated Modifier, for
 * example 1 and then -1. Life points is the only supported feature type; any other throws when
 * events are built.
 */
using UnityEngine;

namespace Pankapu
{
	public class FeatureMinValueChangeAction : AbstractAction
	{
		#region Properties
		public override EActionType Type{ get{ return EActionType.FeatureMinValueChange; } }
		public override bool IsInstant{ get{ return false; } }
		
		public GameElement Target { get; private set; }
		public EFeatureType FeatureType{ get; set; }
		public EOperationType Operation { get; set; }
		public int Modifier { get; set; }
        #endregion
		
		//-------------------------------------------------------------------------
		#region Constructors
		public FeatureMinValueChangeAction(GameElement target)
		{
			Target = target;
		}
		#endregion
		
		//-------------------------------------------------------------------------
		protected override void CreateStartEvents ()
		{
			base.CreateStartEvents ();
			
			AbstractFeatureMinValueChangeEvent result = null;
			switch (FeatureType)
			{
				case EFeatureType.LifePoints:
					result = new LifePointsMinValueChangeEvent();
					break;
					
				default:
					throw new System.NotImplementedException ();
			}
			
			result.Target = Target;
			result.Modifier = Modifier;
			// Unlike the max value action, no Reason is set on these events.
			result.Operation = Operation;
			
			StartEvents.Add (result);
		}
		
		protected override void CreateStopEvents ()
		{
			base.CreateStopEvents ();
			
			AbstractFeatureMinValueChangeEvent result = null;
			switch (FeatureType)
			{
			case EFeatureType.LifePoints:
				result = new LifePointsMinValueChangeEvent();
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
