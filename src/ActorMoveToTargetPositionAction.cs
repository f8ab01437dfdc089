/*
 * Long-running action that dispatches one event asking for Target to move to Destination. The
 * event also carries the elapsed time, the easing and an optional duration. The action is not
 * pooled, and the easing starts as linear.
 */
using UnityEngine;
using static Pankapu.Helper.Math;

namespace Pankapu
{
	public class ActorMoveToTargetPositionAction : AbstractAction
	{
		private bool m_durationSetted = false;
		private float m_duration;
		public ActorMoveToTargetPositionAction() : base() 
		{
			Easing = EEasingType.Linear;
		}

		public override EActionType Type { get { return EActionType.ActorMoveToTargetPosition; } }
		public override bool IsInstant { get { return false; } }
		public MovableActor Target { get; set; }
		public Vector3 Destination { get; set; }
		public float TimeEplapsed { get; set; }
		public EEasingType Easing { get; set; }
		public bool DurationSetted { get { return m_durationSetted; } }
		/// <summary>
		/// Any assignment, including 0, sets DurationSetted, so the event carries whether a
		/// duration was given at all.
		/// </summary>
		public float Duration 
		{
			get { return m_duration; }
			set 
			{ 
				m_duration = value; 
				m_durationSetted = true; 
			}
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			ActorMoveToTargetPositionEvent e = new ActorMoveToTargetPositionEvent();
			e.Actor = Target;
			e.Destination = Destination;
			e.TimeEplapsed = TimeEplapsed;
			e.DurationSetted = DurationSetted;
			e.Duration = Duration;
			e.Easing = Easing;
			StartEvents.Add(e);
		}
	}
}
