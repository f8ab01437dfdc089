using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Specific platform acting like a trampoline.
	/// </summary>
	public class BumperPlatform : Ground
	{
		/// <summary>
		/// Flag to enable or disable the bumper.
		/// </summary>
		public bool BumperEnabled = true;

		/// <summary>
		/// Height in tiles of the jump triggered by the bumper.
		/// </summary>
		public float BumpHeight = 10;

		/// <summary>
		/// A list of actors to jump on the next run.
		/// </summary>
		private List<Actor> m_actorsToJump = new List<Actor>();

		/// <summary>
		/// The start jump action.
		/// </summary>
		private JumpStartAction m_jumpAction;

		/// <summary>
		/// Called on awake.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			m_jumpAction = new JumpStartAction();
			m_jumpAction.ForceHoldJump = true;
			m_jumpAction.OverrideJumpHeight = true;
			m_jumpAction.JumpHeight = BumpHeight;
		}

		/// <summary>
		/// Called on destroy.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			m_jumpAction = null;
			m_actorsToJump = null;
		}

		/// <summary>
		/// Called on enabled.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			// The handler is registered at two priorities. Modifier marks the landing as causing a
			// jump; Condition queues the actor for the next Run.
			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Modifier, OnGroundChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
		}

		/// <summary>
		/// Called when disabled.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Modifier, OnGroundChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
		}

		/// <summary>
		/// Run this instance.
		/// </summary>
		public override void Run()
		{
			base.Run();

			if (m_actorsToJump.Count > 0)
			{            
				// This hook runs once per Run in which at least one actor is queued, before the
				// jumps start.
				causeJumpImpl();
			}

			for (int i = 0; i < m_actorsToJump.Count; i++)
			{            
				// Cause jump.
				m_jumpAction.Target = m_actorsToJump[i];
				// A single jump action is reused by retargeting it. Its height was captured at
				// Awake, so later changes to BumpHeight have no effect.
				m_jumpAction.Start();
			}

			// The queue is emptied each Run, so each landing gives exactly one bump.
			m_actorsToJump.Clear();
		}

		/// <summary>
		/// Called on ground change event handler.
		/// </summary>
		/// <param name="args">Arguments.</param>
		private void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent groundChangeEvent = args.Event as GroundChangeEvent;
			Actor actor = groundChangeEvent.Target as Actor;

			if (actor)
			{
				// If target just touched the platform, make the target jump.
				if (groundChangeEvent.NewGround == gameObject && BumperEnabled)
				{
					switch (args.Priority)
					{
						case EventDispatcher.EPriority.Modifier:
							groundChangeEvent.NewGroundCauseJump = true;
							break;
						case EventDispatcher.EPriority.Condition:
							m_actorsToJump.Add(actor);
							break;
					}
				}
				else if (groundChangeEvent.PreviousGround == gameObject)
				{
					// An actor that leaves before the next Run does not get bumped.
					m_actorsToJump.Remove(actor);
				}
			}
		}

		/// <summary>
		/// Causes the jump impl.
		/// </summary>
		protected virtual void causeJumpImpl()
		{
		}
	}    
}
