/*
 * Lock action on a moving actor that blocks its abilities while it is thrown. Start dispatches a
 * throw event with Power and Angle, and stop dispatches a throw end event. With StopWhenGrounded,
 * which the pool reset sets to true, the action also listens at condition priority and stops
 * itself when the target lands or an external force zone application names it.
 */
using UnityEngine;
using System;

namespace Pankapu
{
	public class ActorThrowAction : ActorLockAction<MovableActor>
	{
		#region PUBLIC VARS
		#endregion
		#region PRIVATE VARS
		#endregion
		#region PUBLIC METHODS
		public ActorThrowAction() : base() { }
		#endregion
		#region INTERFACE METHODS
		public override EActionType Type { get { return EActionType.ActorThrow; } }
		public float Power { get; set; }
		public float Angle { get; set; }
		public bool StopWhenGrounded { get; set; }
		/// <summary>
		/// The base reset runs first, restoring every lock to true and Target to null. Power and
		/// Angle are not reset, so a reused action keeps its last values unless they are set again.
		/// </summary>
		public override void InitializeVars()
		{
			base.InitializeVars();
			StopWhenGrounded = true;
		}

		protected override void StartImpl()
		{
			base.StartImpl();

			if (StopWhenGrounded)
			{
				EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
				EventDispatcher.Singleton.addEventHandler(EEventType.ActorExternalForceZoneApply, EventDispatcher.EPriority.Condition, onExternalForceZoneApplyEventHandler);
			}
		}

		protected override void StopImpl()
		{
			base.StopImpl();

			// Removal checks StopWhenGrounded as it is at stop time, so it must hold the value it
			// had at start.
			if (StopWhenGrounded)
			{
				EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.ActorExternalForceZoneApply, EventDispatcher.EPriority.Condition, onExternalForceZoneApplyEventHandler);
			}
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			ActorThrowStartEvent e = new ActorThrowStartEvent();
			e.Actor = Target;
			e.Power = Power;
			e.Angle = Angle;
			StartEvents.Add(e);
		}

		protected override void CreateStopEvents()
		{
			base.CreateStopEvents();
			ActorThrowEndEvent e = new ActorThrowEndEvent();
			e.Actor = Target;
			StopEvents.Add(e);
		}
		#endregion
		#region PROTECTED METHODS
		#region PRIVATE METHODS

		private void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent evt = args.Event as GroundChangeEvent;
			// A non-null NewGround means the target landed; leaving the ground with a null
			// NewGround does not stop the throw.
			if (evt.Target.Equals(Target) && evt.NewGround != null)
				Stop();
		}

		private void onExternalForceZoneApplyEventHandler(PankapuEventArgs args)
		{
			ActorExternalForceZoneApplyEvent evt = args.Event as ActorExternalForceZoneApplyEvent;
			// The Applied flag is not checked, so an apply event or a release event for the target
			// both stop the throw.
			if (Target.Equals(evt.Target))
				Stop();
		}

		#endregion
		#endregion	
	}
}
