/*
 * An instant condition that watches life point or action point changes on a list of target game
 * elements. Each change sets IsFulfilled from comparing the new value with CompareWith. Start
 * subscribes to the event type derived from FeatureType and Stop unsubscribes from that same type,
 * so FeatureType must not change between the two calls.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Pankapu
{
	[Serializable]
	public class FeatureChangedCondition : SimpleCondition
	{
		[SerializeField]
		public EFeatureType FeatureType;
		[SerializeField]
		public EComparisonType Comparison = EComparisonType.LowerEqual;
		[SerializeField]
		public int CompareWith;
		[SerializeField]
		protected List<IGameElement> m_targets;

		public FeatureChangedCondition()
		{
			Targets = new List<IGameElement>();
		}

		public override EConditionType Type 
		{ 
			get
			{
				return EConditionType.FeatureChanged;
			}
		}
		public override bool IsInstant { get { return true; } }
		public List<IGameElement> Targets
		{ 
			get
			{
				return m_targets;
			}
			protected set 
			{ 
				m_targets = value;
			}
		}
		
		/// <summary>
		/// Only LifePoints and ActionPoints map to an event; any other feature type throws, which
		/// makes Start and Stop throw too.
		/// </summary>
		protected EEventType getEventType()
		{
			switch (FeatureType)
			{
				case EFeatureType.LifePoints:
					return EEventType.LifePointsChange;
				case EFeatureType.ActionPoints:
					return EEventType.ActionPointsChange;
				default:
					throw new NotImplementedException();
			}
		}

		public override void Start ()
		{
			EventDispatcher.Singleton.addEventHandler(getEventType(), EventDispatcher.EPriority.Condition, OnFeatureChangedEventHandler);
		}
		public override void Stop ()
		{
			EventDispatcher.Singleton.removeEventHandler(getEventType(), EventDispatcher.EPriority.Condition, OnFeatureChangedEventHandler);
		}

		private void OnFeatureChangedEventHandler(PankapuEventArgs args)
		{
			var evnt = args.Event as AbstractFeatureChangeEvent;
			if (args.Priority != EventDispatcher.EPriority.Condition)
			{
				return;
			}
			
			// Every matching change recomputes IsFulfilled, so a later change can set it back to
			// false.
			if (Targets.Contains(evnt.Target))
			{
				IsFulfilled = Comparison<int>.Compare(evnt.NewValue, Comparison, CompareWith);
			}
		}
	}
}
