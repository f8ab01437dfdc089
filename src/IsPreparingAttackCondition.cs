/*
 * An ongoing condition that holds while any listed weapon is preparing an attack. Each
 * AttackPreparationStart for a listed weapon adds one to FulfilledCount, each AttackPreparationEnd
 * removes one, and IsFulfilled is true while the count is above zero. Example: two weapons start
 * preparing (count 2), one ends (count 1, still fulfilled), then the other ends (count 0, not
 * fulfilled).
 */
using System;
using System.Collections.Generic;

namespace Pankapu
{
	public class IsPreparingAttackCondition : SimpleCondition
	{
		public IsPreparingAttackCondition()
		{
			Weapons = new List<AbstractWeapon>();
		}
		public override EConditionType Type
		{ 
			get
			{
				return EConditionType.IsPreparingAttack;
			}
		}
		public override bool IsInstant { get { return false; } }
		public List<AbstractWeapon> Weapons { get; protected set; }
		
		public override void Start ()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, OnAttackPreparationStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition, OnAttackPreparationEndEventHandler);
		}
		public override void Stop ()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, OnAttackPreparationStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition, OnAttackPreparationEndEventHandler);
		}
		
		protected void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as AttackPreparationStartEvent);
			// Unlisted weapons and dispatches at a priority other than Condition leave the count
			// unchanged.
			if (!Weapons.Contains(evnt.Weapon)) { return; }
			if (args.Priority != EventDispatcher.EPriority.Condition) { return; }
			
			FulfilledCount ++;
		}
		
		protected void OnAttackPreparationEndEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as AttackPreparationEndEvent);
			if (!Weapons.Contains(evnt.Weapon)) { return; }
			if (args.Priority != EventDispatcher.EPriority.Condition) { return; }
			
			FulfilledCount --;
		}
		
		/// <summary>
		/// Empty; the handlers drive IsFulfilled through FulfilledCount.
		/// </summary>
		protected override void CheckFulfilled(){ }
	}
}
