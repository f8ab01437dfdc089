/*
 * Changes one feature of a target (life, action, damage or resistance points) through feature
 * change events. Action point and life point changes are instant. Damage point and resistance
 * point changes are timed: on stop, they queue an event that negates BaseModifier for Add or
 * AddPercent, and Set throws. createFeatureEvent picks one cached event object per feature type,
 * creating it on first use, and copies all shared settings onto it.
 */
using UnityEngine;

namespace Pankapu
{
	public class FeatureChangeAction : TimedAction
	{
		//-------------------------------------------------------------------------
		private LifePointsChangeEvent m_lifePointsChangeEvent;
		/// <summary>
		/// Each of these is created on first use in createFeatureEvent and then reused. For a timed
		/// change, the stop event is the same object as the start event, refilled with the negated
		/// modifier.
		/// </summary>
		private ActionPointsChangeEvent m_actionPointsChangeEvent;
		private DamagePointsChangeEvent m_damagePointsChangeEvent;
		private ResistancePointsChangeEvent m_resistancePointsChangeEvent;
		
		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type{ get { return EActionType.FeatureChange; } }
		/// <summary>
		/// Action point and life point changes are instant, so CreateStopEvents adds no reversing
		/// event for them; the other feature types are timed.
		/// </summary>
		public override bool IsInstant { get { return FeatureType == EFeatureType.ActionPoints || FeatureType == EFeatureType.LifePoints; } }
		
		public IGameElement Target { get; set; }
		public Collider2D TargetCollider { get; set; }
		public float BaseModifier { get; set; }
		public EOperationType Operation { get; set; }
		public int MinimumModifier { get; set; }
		public int MaximumModifier { get; set; }
		public EFeatureChangeReason Reason { get; set; }
		public EFeatureType FeatureType { get; set; }
		public bool CauseDizziness { get; set; }
		public IGameElement Source { get; set; }
		public EAegisType SourceAegis { get; set; }
		public AbstractWeapon Weapon { get; set; }
		
		public int AttackID { get; set; }
		
		public int Combo { get; set; }
		
		public bool TextOverlayPositionSetted { get; set; }
		public Vector2 TextOverlayPosition{ get; set; }
		public int StealGain { get; set; }
		#endregion
		
		//-------------------------------------------------------------------------
		#region Constructors
		public FeatureChangeAction ()
		{
			
		}
		#endregion
		
		//-------------------------------------------------------------------------
		public override void InitializeVars ()
		{
			SourceAegis = EAegisType.Undefined;
			Source = null;
			Weapon = null;
			AttackID = 0;
			Reason = EFeatureChangeReason.Undefined;
			Target = null;
			TargetCollider = null;
			CauseDizziness = false;
			// The defaults span the whole int range until a caller narrows the bounds.
			MinimumModifier = int.MinValue;
			MaximumModifier = int.MaxValue;
            TextOverlayPositionSetted = false;
			StealGain = 0;
        }
		
		protected override void CreateStartEvents ()
		{
			base.CreateStartEvents ();
			
			AbstractFeatureChangeEvent abstractFeatureChangeEvent = createFeatureEvent (Target);
			abstractFeatureChangeEvent.BaseModifier = BaseModifier;
			abstractFeatureChangeEvent.MinimumModifier = MinimumModifier;
			abstractFeatureChangeEvent.MaximumModifier = MaximumModifier;
			
			StartEvents.Add (abstractFeatureChangeEvent);
		}
		
		protected override void CreateStopEvents ()
		{
			base.CreateStopEvents ();
			
			if (!IsInstant)
			{
				AbstractFeatureChangeEvent abstractFeatureChangeEvent = createFeatureEvent (Target);
				switch (Operation)
				{
				case EOperationType.Add:
					// For Add, a modifier of 5 on start is answered with -5 on stop.
					abstractFeatureChangeEvent.BaseModifier = -BaseModifier;
					break;
					
				case EOperationType.Set:
					// Set has no negation here, so a timed Set change throws when its stop events
					// are built.
					throw new System.NotImplementedException ("Set operation not impletemented");
					
				case EOperationType.AddPercent:
					// AddPercent is negated the same way, with 10 becoming -10.
					abstractFeatureChangeEvent.BaseModifier = -BaseModifier;
					break;
				}
				
				StopEvents.Add (abstractFeatureChangeEvent);
			}
		}
		
		//-------------------------------------------------------------------------
		private AbstractFeatureChangeEvent createFeatureEvent (IGameElement target)
		{
			AbstractFeatureChangeEvent result = null;
			// Any other FeatureType throws, so FeatureType must be one of these four before events
			// are built.
			switch (FeatureType)
			{
			case EFeatureType.ActionPoints:
				if (m_actionPointsChangeEvent == null)
				{
					m_actionPointsChangeEvent = new ActionPointsChangeEvent ();
				}
				result = m_actionPointsChangeEvent;
				
				break;
				
			case EFeatureType.LifePoints:
				if (m_lifePointsChangeEvent == null)
				{
					m_lifePointsChangeEvent = new LifePointsChangeEvent ();
				}
				result = m_lifePointsChangeEvent;
				break;
				
			case EFeatureType.DamagePoints:
				if (m_damagePointsChangeEvent == null )
				{
					m_damagePointsChangeEvent = new DamagePointsChangeEvent ();
				}
				result = m_damagePointsChangeEvent;
				break;

			case EFeatureType.ResistancePoints:
				if (m_resistancePointsChangeEvent == null )
				{
					m_resistancePointsChangeEvent = new ResistancePointsChangeEvent ();
				}
				result = m_resistancePointsChangeEvent;
				break;
				
			default:
				throw new System.NotImplementedException ();
			}

			// All shared fields are copied on every call, overwriting whatever the cached event
			// held from earlier runs.
			result.Source = Source;
			result.SourceAegis = SourceAegis;
			result.Target = target;
			result.TargetCollider = TargetCollider;
			result.Weapon = Weapon;
			result.AttackID = AttackID;
			result.Combo = Combo;
			result.Operation = Operation;
			result.Reason = Reason;
			result.CauseDizziness = CauseDizziness;
            result.TextOverlayPositionSetted = TextOverlayPositionSetted;
            result.TextOverlayPosition = TextOverlayPosition;
			result.StealGain = StealGain;
			return result;
		}
	}
}
