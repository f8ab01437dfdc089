/*
 * An ongoing condition that holds while at least one listed weapon is in the middle of an attack.
 * AttackStart for a listed weapon raises FulfilledCount and AttackEnd lowers it, and the base
 * class turns a positive count into IsFulfilled. Start and Stop add and remove both handlers
 * together.
 */
using System;
using System.Collections.Generic;

namespace Pankapu
{
	public class IsAttackingCondition : SimpleCondition
	{
		public IsAttackingCondition()
		{
			Weapons = new List<AbstractWeapon>();
		}
		
		public override EConditionType Type
		{ 
			get
			{
				return EConditionType.IsAttacking;
			}
		}
		public override bool IsInstant { get { return false; } }
		public List<AbstractWeapon> Weapons { get; protected set; }
		
		public override void Start ()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
		}
		public override void Stop ()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
		}

		protected void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as AttackStartEvent);
			// Weapons outside the list are ignored, and so are dispatches at any priority other
			// than Condition.
			if (!Weapons.Contains(evnt.Weapon)) { return; }
			if (args.Priority != EventDispatcher.EPriority.Condition) { return; }
			
			FulfilledCount ++;
		}

		protected void OnAttackEndEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as AttackEndEvent);
			if (!Weapons.Contains(evnt.Weapon)) { return; }
			if (args.Priority != EventDispatcher.EPriority.Condition) { return; }
			
			FulfilledCount --;
		}

		/// <summary>
		/// Left empty; in this class IsFulfilled follows FulfilledCount only.
		/// </summary>
		protected override void CheckFulfilled(){ }
	}
}
