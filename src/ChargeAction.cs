/*
 * Implements a timed charge that pushes an actor forward and locks it into the rush. Starting
 * records the actor's position, ends its current movement and registers event handlers. The
 * handlers cancel the actor's attacks, attack preparations and movement starts, and reject aegis
 * changes that are not forced. The charge stops on a jump, dizziness, leaving the ground, an aegis
 * change that reaches the condition stage, or a forward collision seen in Run. A blocked hit
 * involving the charger damages the other actor and grapples it if it survives, and Run carries
 * grappled actors along by the charger's displacement. Stopping releases every grapple and removes
 * the same handlers.
 */
namespace Pankapu
{
	using System.Collections.Generic;

	using UnityEngine;
	
	public class ChargeAction : TimedAction
	{
		/// <summary>
		/// Target position as of the previous Run, or of the start; Run uses the difference to move
		/// grappled actors by the same amount.
		/// </summary>
		private Vector3 m_previousPosition;
		/// <summary>
		/// Set in StartImpl from the target's behaviour; Run reads CollisionForward from it each
		/// frame.
		/// </summary>
		private GravityActorMovementBehaviour m_behaviour;

		/// <summary>
		/// Both event objects are reused across starts, and their fields are overwritten each time
		/// the events are created.
		/// </summary>
		private ChargeStartEvent m_chargeStartEvent = new ChargeStartEvent();
		private ChargeEndEvent m_chargeEndEvent = new ChargeEndEvent();

		/// <summary>
		/// Filled by the grapple start handler for grapples whose SourceAction is this charge, and
		/// emptied by the grapple end handler; the two lists are kept in step.
		/// </summary>
		private List<MovableActor> m_grappledActors = new List<MovableActor>();
		private List<WeaponGrappleActorAction> m_grappleActions = new List<WeaponGrappleActorAction>();

		public override EActionType Type { get { return EActionType.Charge; } }
		public override bool IsInstant { get { return false; } }

		public MovableActor Target { get; set; }
		public float Speed { get; set; }
		public bool Block { get; set; }
		public float Damages { get; set; }

		/// <summary>
		/// Only Target and Speed are reset here (Speed to 16); Block and Damages keep whatever
		/// values they had.
		/// </summary>
		public override void InitializeVars()
		{
			this.Target = null;
			this.Speed = 16;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			this.m_chargeStartEvent.Speed = this.Speed;
			this.m_chargeStartEvent.Target = this.Target;
			this.m_chargeStartEvent.Duration = this.Duration;
			this.StartEvents.Add(this.m_chargeStartEvent);
		}

		protected override void CreateStopEvents()
		{
			base.CreateStopEvents();
			this.m_chargeEndEvent.Speed = this.Speed;
			this.m_chargeEndEvent.Target = this.Target;
			this.StopEvents.Add(this.m_chargeEndEvent);
		}

		protected override void StartImpl()
		{
			base.StartImpl();

			// Taken before the first Run, so the first delta covers the movement since the charge
			// began.
			this.m_previousPosition = this.Target.Position;
			this.m_behaviour = this.Target.Behaviour as GravityActorMovementBehaviour;
			this.Target.EndMovement();
			// The same handler is registered at two priorities and branches on args.Priority: the
			// validator pass may cancel the change, and the condition pass stops the charge.
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisChangeStartEventhHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, OnAegisChangeStartEventhHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Condition, this.onActorHitEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, onAttackPreparationStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, onMovementStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, onJumpStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);
			// Grapple start and end are tracked at Indicator priority, only to learn which
			// grapples this charge created.
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Indicator, onWeaponGrappleStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorEnd, EventDispatcher.EPriority.Indicator, onWeaponGrappleEndEventHandler);
		}

		protected override void StopImpl()
		{
			base.StopImpl();
			// Grapples are released while the grapple end handler is still registered, so any end
			// events they raise are still seen and acted on by this charge.
			this.releaseActors();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisChangeStartEventhHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, OnAegisChangeStartEventhHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Condition, this.onActorHitEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, onAttackPreparationStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, onMovementStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, onJumpStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Indicator, onWeaponGrappleStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorEnd, EventDispatcher.EPriority.Indicator, onWeaponGrappleEndEventHandler);
		}

		public override void Run()
		{
			base.Run();
			// A forward collision ends the charge at once, and grappled actors are not moved on
			// that frame.
			if (this.m_behaviour.CollisionForward)
			{
				this.Stop();
			}
			else
			{
				if (this.m_grappledActors.Count > 0)
				{
					// Example: if the charger moved from x=2 to x=2.5 since the last frame, delta
					// is (0.5,0,0) and each grappled actor moves 0.5 too, so it keeps the same
					// offset.
					Vector3 delta = this.Target.Position - this.m_previousPosition;
					for (int i = 0; i < this.m_grappledActors.Count; i++)
					{
						MovableActor actor = this.m_grappledActors[i];
						actor.Position += delta;
					}
				}
				// Updated even with no grapples, so the delta always spans one frame when a
				// grapple begins.
				this.m_previousPosition = this.Target.Position;
			}
		}

		private void OnAegisChangeStartEventhHandler(PankapuEventArgs args)
		{
			AegisChangeStartEvent evt = args.Event as AegisChangeStartEvent;
			if (this.Target == evt.Target)
			{
				switch (args.Priority)
				{
					// Forced aegis changes of the target pass this stage; others are cancelled.
					case EventDispatcher.EPriority.Validator:
						if (!evt.IsForced)
						{
							evt.IsCancelled = true;
						}
						break;
					case EventDispatcher.EPriority.Condition:
						this.Stop();
						break;
				}
			}
		}

		private void onActorHitEventHandler(PankapuEventArgs args)
		{
			ActorHitEvent evt = args.Event as ActorHitEvent;
			// Only blocked hits that include the charging actor matter.
			if (evt.Actors.Contains(this.Target) && evt.IsBlocked)
			{
				MovableActor hittedActor = null;
				// The last actor in the list other than the target wins. Example: [Target, A, B]
				// gives B, and if B is not a MovableActor the result is null, even when A was
				// movable.
				for (int i = 0; i < evt.Actors.Count; i++)
				{
					Actor actor = evt.Actors[i];
					if (actor != this.Target)
					{
						hittedActor = actor as MovableActor;
					}
				}
				if (hittedActor)
				{
					FeatureChangeAction featureAction = ActionPool<FeatureChangeAction>.GetAction();
					featureAction.FeatureType = EFeatureType.LifePoints;
					featureAction.Operation = EOperationType.Add;
					featureAction.Target = hittedActor;
					// Adding the negated Damages lowers life points, e.g. Damages 2 gives a change
					// of -2.
					featureAction.BaseModifier = -this.Damages;
					featureAction.Source = this.Target;
					featureAction.Reason = EFeatureChangeReason.AttackHit;
					featureAction.CauseDizziness = true;
					featureAction.Start();

					// Checked after the damage action has started, so an actor killed by this hit
					// is not grappled.
					if (!hittedActor.IsDead)
					{
						WeaponGrappleActorAction grappleAction = ActionPool<WeaponGrappleActorAction>.GetAction();
						grappleAction.Target = hittedActor;
						// SourceAction is what the grapple start and end handlers match against
						// this charge.
						grappleAction.SourceAction = this;
						grappleAction.ClearGround = false;
						grappleAction.Start();
					}
				}
			}
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent evt = args.Event as AttackStartEvent;
			// Attacks whose weapon belongs to the charging actor are cancelled for as long as the
			// charge runs.
			if (this.Target == evt.Weapon.Owner)
			{
				evt.IsCancelled = true;
			}
		}

		private void onAttackPreparationStartEventHandler(PankapuEventArgs args)
		{
			AttackPreparationStartEvent evt = args.Event as AttackPreparationStartEvent;
			// Attack preparation is cancelled too, so an attack cannot even be prepared during the
			// charge.
			if (this.Target == evt.Weapon.Owner)
			{
				evt.IsCancelled = true;
			}
		}

		private void onMovementStartEventHandler(PankapuEventArgs args)
		{
			MovementStartEvent evt = args.Event as MovementStartEvent;
			// Any other movement the charger tries to start is cancelled while charging.
			if (evt.Target == this.Target)
			{
				evt.IsCancelled = true;
			}
		}
		
		private void onJumpStartEventHandler(PankapuEventArgs args)
		{
			JumpStartEvent evt = args.Event as JumpStartEvent;
			if (this.Target == evt.Target)
			{
				this.Stop();
			}
		}

		private void onDizzinessStartEventHandler(PankapuEventArgs args)
		{
			DizzinnessStartEvent evt = args.Event as DizzinnessStartEvent;
			if (evt.Actor == this.Target)
			{
				this.Stop();
			}
		}

		private void onGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent evt = args.Event as GroundChangeEvent;
			// Only ground changes that leave the target in the air stop the charge; landing events
			// are ignored.
			if (this.Target.Equals(evt.Target) && !this.Target.IsGrounded)
			{
				this.Stop();
			}
		}

		private void onWeaponGrappleStartEventHandler(PankapuEventArgs args)
		{
			WeaponGrappleActorStartEvent evt = args.Event as WeaponGrappleActorStartEvent;
			if (evt.SourceAction == this)
			{
				m_grappledActors.Add(evt.Target);
				m_grappleActions.Add(evt.Action as WeaponGrappleActorAction);
			}
		}

		private void onWeaponGrappleEndEventHandler(PankapuEventArgs args)
		{
			WeaponGrappleActorEndEvent evt = args.Event as WeaponGrappleActorEndEvent;
			if (evt.SourceAction == this)
			{
				m_grappledActors.Remove(evt.Target);
				m_grappleActions.Remove(evt.Action as WeaponGrappleActorAction);
				// Dead actors are only dropped from tracking. A living one is thrown with 15 or
				// -15 depending on which way the charger faces, and the charger gets hit
				// invulnerability with Duration 0.25.
				if (!evt.Target.IsDead)
				{
					evt.Target.StartThrow(this.Target.LookingToTheRight ? 15f : -15f, 0f, true);
					ActorHitInvulnerabilityAction invulnerabilityAction = ActionPool<ActorHitInvulnerabilityAction>.GetAction();
					invulnerabilityAction.Target = this.Target;
					invulnerabilityAction.Duration = 0.25f;
					invulnerabilityAction.Start();
				}
			}
		}

		private void releaseActors()
		{
			// Walks backwards because each Stop may raise a grapple end that removes the entry
			// from m_grappleActions, which would skip items in a forward loop.
			for (int i = m_grappleActions.Count - 1; i >= 0; i--)
			{
				m_grappleActions[i].Stop();
			}
		}
	}
}
