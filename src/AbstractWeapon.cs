/*
 * Drives a weapon through an optional preparation phase and then an attack, using an
 * AttackPreparationAction and an AttackAction whose start and end events come back through the
 * shared EventDispatcher. Each event is handled at several priorities: Validator handlers mark an
 * event cancelled, Indicator handlers set IsPreparing or IsAttacking and start or stop a
 * WeaponActorLocker, and Condition handlers start or stop invulnerabilities and react to other
 * weapons of the same owner. Use calls StartAttackPreparation or StartAttack, and a preparation
 * that ends without being cancelled starts the attack itself. The owner's other activity
 * (movement, jumping, blocking, dodging, dizziness, death, aegis change and similar) cancels the
 * preparation or ends the attack as the PreparationInfo and CurrentCombo flags allow.
 */
using UnityEngine;
using System;
using static Pankapu.Helper.Math;
using Spine.Unity;
using Spine;

namespace Pankapu
{
	public abstract class AbstractWeapon : GameElement
	{
		public const string WeaponTag = "Weapon";

		/// <summary>
		/// Identifier of this weapon; nothing in this class reads it.
		/// </summary>
		public EWeaponID WeaponID;
		/// <summary>
		/// Actor this weapon belongs to. Events are matched against it, and Awake copies it into
		/// the invulnerability actions, so a later reassignment does not retarget those actions.
		/// </summary>
		public Actor Owner;
		/// <summary>
		/// Optional Spine skeleton whose animation events can make the current attack interruptible
		/// by dizziness.
		/// </summary>
		public SkeletonAnimation Skeleton;
		public bool BraveryCrystalDestructorAnimythGain;
		public bool BraveryCrystalDestructor;
		/// <summary>
		/// When false, Use does nothing.
		/// </summary>
		public bool IsUnlocked = true;
		public PreparationInfo Preparation = new PreparationInfo();

		public float AttackPreparationDuration { get { return m_attackPreparationAction.PreparationDuration; } }
		public float AttackPreparationTimer { get { return m_attackPreparationAction.Timer; } }
		/// <summary>
		/// Write-only pass-through to the running preparation action's elapsed time.
		/// </summary>
		public float AttackPreparationTimeElapsed { set { m_attackPreparationAction.TimeElapsed = value; } }

		/// <summary>
		/// Combo settings for the current attack. Preparation and attack start read it without a
		/// null check, so a subclass must set it before Use.
		/// </summary>
		public AbstractComboInfo CurrentCombo { get; protected set; }
		public virtual bool IsProjectile { get { return false; } }
		public EAegisType AttackAegisType { get; protected set; }
		/// <summary>
		/// When set, the attack is ended in the same Condition handler that sees it start, before
		/// any combo invulnerability is started.
		/// </summary>
		public bool InstantAttack { get; set; }
		public bool IsAttacking { get; protected set; }
		public bool IsPreparing { get; protected set; }
		public DamagePointsFeature RelativeDamagesSource { get; set; }

		/// <summary>
		/// Records whether the nebula and lure handlers were added in OnEnable, so OnDisable
		/// removes only what was added even if Owner has changed since.
		/// </summary>
		bool						m_listenToNebulaChange;
		/// <summary>
		/// Exposes PreparationDuration and Timer through the properties above; configured afresh by
		/// each StartAttackPreparation.
		/// </summary>
		AttackPreparationAction		         m_attackPreparationAction;
		/// <summary>
		/// Applies the Preparation lock flags while IsPreparing is true. The attack uses the
		/// separate m_attackActorLocker so the two phases never share lock state.
		/// </summary>
		WeaponActorLocker			m_attackPreparationLocker;
		protected AttackAction		         m_attackAction;
		protected WeaponActorLocker	         m_attackActorLocker;
		/// <summary>
		/// Counter for attack IDs. The first attack gets 1, the next 2, and so on, which lets
		/// EndAttackById ignore requests that belong to an earlier attack.
		/// </summary>
		int					         m_nextAttackId = 1;
		/// <summary>
		/// Copied from CurrentCombo when this weapon's attack starts and never reset, so movement
		/// and jump handlers act on the settings of the last attack that started.
		/// </summary>
		protected bool				         m_attackInterruptedByMovement;
		protected bool				         m_attackInterruptedByJump;
		WeaponHitInvulnerabilityAction	         m_weaponHitInvulnerabilityAction;
		ActorHitInvulnerabilityAction	         m_actorHitInvulnerabilityAction;
		DizzinessInvulnerabilityAction	         m_dizzinessInvulnerabilityAction;
		/// <summary>
		/// Reset from CurrentCombo.InterruptedByDizziness at each attack start; a Spine event can
		/// later switch it to true mid-attack.
		/// </summary>
		bool					m_attackCanBeInterruptedByDizziness;

		/// <summary>
		/// Spine event name that makes the current attack interruptible by dizziness from that
		/// frame on.
		/// </summary>
		const string				ATTACK_CAN_BE_INTERRUPTED_BY_DIZZINESS = "attackCanBeInterruptedByDizziness";

		/// <summary>
		/// Creates the actions and lockers that every other method uses. OnEnable handlers and
		/// public methods rely on them being non-null, so Awake must run first.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			if (Skeleton != null)
			{
				// The Spine state may not exist yet. In that case the handler is attached later
				// through StateCreated, so animation events are heard either way.
				if(Skeleton.state != null)
				{
					AddSkeletonStateEventHandler();
				}
				else 
				{
					Skeleton.StateCreated += OnSkeletonStateCreated;
				}
			}

			InstantAttack = false;

			IsPreparing = false;
			IsAttacking = false;
			// One attack action and one preparation action are reused for the whole life of the
			// weapon; each start just reconfigures them.
			m_attackAction       = new AttackAction();
			m_attackAction.Weapon = this;

			m_attackPreparationAction = new AttackPreparationAction();
			m_attackPreparationAction.Weapon = this;

			m_weaponHitInvulnerabilityAction = new WeaponHitInvulnerabilityAction();
			m_weaponHitInvulnerabilityAction.Target = Owner;

			m_actorHitInvulnerabilityAction = new ActorHitInvulnerabilityAction();
			m_actorHitInvulnerabilityAction.Target = Owner;

			m_dizzinessInvulnerabilityAction = new DizzinessInvulnerabilityAction();
			m_dizzinessInvulnerabilityAction.Target = Owner;

			// Each locker is bound to this weapon and only gets its flags when the matching start
			// event reaches its Indicator handler.
			m_attackPreparationLocker = new WeaponActorLocker(this);
			m_attackActorLocker       = new WeaponActorLocker(this);
		}

		/// <summary>
		/// Drops every reference when the object is destroyed. Any call into the weapon after this
		/// point would dereference null actions.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			Owner = null;
			Skeleton = null;
			RelativeDamagesSource = null;
			m_attackPreparationAction = null;
			m_attackPreparationLocker = null;
			m_attackAction = null;
			m_attackActorLocker = null;
			m_weaponHitInvulnerabilityAction = null;
			m_actorHitInvulnerabilityAction = null;
			m_dizzinessInvulnerabilityAction = null;
			m_attackPreparationLocker = null;
			m_attackActorLocker = null;
		}

		/// <summary>
		/// Most events are registered at more than one priority with the same handler, which then
		/// branches on args.Priority. Add and remove calls must stay paired with OnDisable.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Indicator, OnAttackPreparationStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, OnAttackPreparationStartEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Validator, OnAttackPreparationEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Indicator, OnAttackPreparationEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition,OnAttackPreparationEndEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart,  EventDispatcher.EPriority.Indicator, OnAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart,  EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Validator, OnAttackEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Indicator, OnAttackEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Condition, OnCutSceneStartEventHandler);

			// Projectile weapons skip throw, dizziness, despawn and state handlers, so those owner
			// events never end a projectile's attack.
			if(!IsProjectile)
			{
				EventDispatcher.Singleton.addEventHandler(EEventType.ActorThrowStart, EventDispatcher.EPriority.Condition, OnActorThrowStartEventHandler);
				EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart,  EventDispatcher.EPriority.Validator, OnDizzinessStartEventHandler);
				EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart,  EventDispatcher.EPriority.Condition, OnDizzinessStartEventHandler);
				EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
				EventDispatcher.Singleton.addEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Condition, onStateChangeEventHandler);
			}

			EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Condition, OnMovementStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, OnJumpStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Condition, OnBlockStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Condition, OnDodgeStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Modifier, OnAegisChangeStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, OnAegisChangeStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Condition, OnGrappleActorStartEventHandler);

			// Only non-projectile weapons owned by Pankapu block nebula changes and react to lure
			// invocation. Owner is dereferenced here only when IsProjectile is false.
			if (!IsProjectile && Owner.ActorID == EActorID.Pankapu) 
			{
				m_listenToNebulaChange = true;
				EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange,   EventDispatcher.EPriority.Validator, OnNebulaChangeEventHandler);
				EventDispatcher.Singleton.addEventHandler(EEventType.LureInvokeStart, EventDispatcher.EPriority.Validator, onLureInvokeStartEventHandler);
			}
		}

		/// <summary>
		/// Cancels the preparation and ends the attack while the handlers are still registered, so
		/// any end events that Stop raises can still reach this weapon and release its locker and
		/// invulnerabilities.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();

			if (IsPreparing) {
				CancelAttackPreparation();
			}
			if (IsAttacking) {
				EndAttack(false);
			}

			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Indicator, OnAttackPreparationStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, OnAttackPreparationStartEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Validator, OnAttackPreparationEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Indicator, OnAttackPreparationEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition, OnAttackPreparationEndEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart,  EventDispatcher.EPriority.Indicator, OnAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart,  EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Validator, OnAttackEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Indicator, OnAttackEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Condition, OnCutSceneStartEventHandler);

			if(!IsProjectile)
			{
				EventDispatcher.Singleton.removeEventHandler(EEventType.ActorThrowStart, EventDispatcher.EPriority.Condition, OnActorThrowStartEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart,  EventDispatcher.EPriority.Validator, OnDizzinessStartEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, OnDizzinessStartEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Condition, onStateChangeEventHandler);
			}

			EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart,  EventDispatcher.EPriority.Condition, OnMovementStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, OnJumpStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange,  EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Condition, OnBlockStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Condition, OnDodgeStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Modifier, OnAegisChangeStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart,  EventDispatcher.EPriority.Condition, OnAegisChangeStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Condition, OnGrappleActorStartEventHandler);

			// Relies on the flag rather than re-testing Owner, so removal matches exactly what
			// OnEnable added.
			if (m_listenToNebulaChange) 
			{
				m_listenToNebulaChange = false;
				EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Validator, OnNebulaChangeEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.LureInvokeStart, EventDispatcher.EPriority.Validator, onLureInvokeStartEventHandler);
			}
		}

		private void OnSkeletonStateCreated(object sender, EventArgs args)
		{
			AddSkeletonStateEventHandler();
		}

		private void AddSkeletonStateEventHandler()
		{
			Skeleton.state.Event += onAnimationEvent;
		}

		/// <summary>
		/// Subclasses can override to react to other Spine events; an override should call the base
		/// so the dizziness marker still works.
		/// </summary>
		protected virtual void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			if (e.Data.Name == ATTACK_CAN_BE_INTERRUPTED_BY_DIZZINESS)
			{
				m_attackCanBeInterruptedByDizziness = true;
			}
		}

		/// <summary>
		/// Entry point for using the weapon. With Preparation.Needed the attack only begins once
		/// the preparation ends without being cancelled.
		/// </summary>
		public void Use()
		{
			if (!IsUnlocked) 
			{
				return;
			}

			if (Preparation.Needed) 
			{
				StartAttackPreparation();
			} 
			else 
			{
				StartAttack ();
			}
		}

		/// <summary>
		/// Does nothing while a preparation is already running, so repeated Use calls do not
		/// restart the timer.
		/// </summary>
		public void StartAttackPreparation()
		{
			if (!m_attackPreparationAction.IsRunning) 
			{
				m_attackPreparationAction.PreparationDuration = Preparation.Duration;
				// Duration is assigned only when AutoEnd is set. Otherwise the preparation lasts
				// until EndAttackPreparation or a cancellation, with PreparationDuration used for
				// the timer.
				if (Preparation.AutoEnd) 
				{
					m_attackPreparationAction.Duration = Preparation.Duration;
				}
				m_attackPreparationAction.ActionPointsCost = CurrentCombo.ActionPointsCost;
				m_attackPreparationAction.Start();
			}
		}

		/// <summary>
		/// The cancelled flag is set before Stop so the stop can report a cancellation. The end
		/// handler starts the attack only when e.PreparationCanceled is false.
		/// </summary>
		public void CancelAttackPreparation()
		{
			if (m_attackPreparationAction.IsRunning) 
			{
				m_attackPreparationAction.PreparationHasBeenCancelled = true;
				m_attackPreparationAction.Stop();
			}
		}

		/// <summary>
		/// Stops without marking a cancellation, so the end handler goes on to start the attack.
		/// There is no IsRunning check; the Validator branch of the end handler marks the event
		/// cancelled when IsPreparing is false.
		/// </summary>
		public void EndAttackPreparation()
		{
			m_attackPreparationAction.Stop();
		}

		/// <summary>
		/// Ignores preparations by weapons of other owners. Handles both this weapon's own
		/// preparation and a sibling weapon of the same owner.
		/// </summary>
		void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
		{
			AttackPreparationStartEvent e = args.Event as AttackPreparationStartEvent;

			if (e.Weapon.Owner != Owner) 
			{
				return;
			}
			
			switch(args.Priority)
			{
				case EventDispatcher.EPriority.Indicator :
					if(e.Weapon == this)
					{
						IsPreparing = true;
						// During preparation the locker never locks aegis change or dodge,
						// whatever the Preparation flags say.
						m_attackPreparationLocker.LockAegisChange = false;
						m_attackPreparationLocker.LockAttack = Preparation.LockAttack;
						m_attackPreparationLocker.LockAttackPreparation = Preparation.LockAttackPreparation;
						m_attackPreparationLocker.LockBlock = Preparation.LockBlock;
						m_attackPreparationLocker.LockDodge = false;
						m_attackPreparationLocker.LockJump = Preparation.LockJump;
						m_attackPreparationLocker.LockMovement = Preparation.LockMovement;
						m_attackPreparationLocker.Start();
					}
					break;
				case EventDispatcher.EPriority.Condition :
					// A sibling weapon's preparation can end this weapon's attack, but only if the
					// sibling locks attacks and the current combo allows that interruption.
					if(e.Weapon != this)
					{
						if(e.Weapon.Preparation.LockAttack && CurrentCombo.InterruptedByAttackPreparation)
						{
							EndAttack();
						}
						if(e.Weapon.Preparation.LockAttackPreparation)
						{
							CancelAttackPreparation();
						}
					}
					else
					{
						// Preparation is read again when the preparation ends, so these flags must
						// not change in between or an invulnerability could be left running.
						if (Preparation.Invulnerability) 
						{
							m_weaponHitInvulnerabilityAction.Start();
							m_actorHitInvulnerabilityAction.Start();
						}
						if (Preparation.DizzinessInvulnerability) 
						{
							m_dizzinessInvulnerabilityAction.Start();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Handles only this weapon's own preparation end.
		/// </summary>
		void OnAttackPreparationEndEventHandler(PankapuEventArgs args)
		{
			AttackPreparationEndEvent e = args.Event as AttackPreparationEndEvent;
			
			if (e.Weapon != this) 
			{
				return;
			}
			
			switch (args.Priority) 
			{
				case EventDispatcher.EPriority.Validator :
					// Marks the end event cancelled if no preparation is recorded, so a second
					// stop or a stop with nothing prepared has no effect.
					if (IsPreparing == false) {
						e.IsCancelled = true;
					}
					break;
				case EventDispatcher.EPriority.Indicator :
					IsPreparing = false;
					m_attackPreparationLocker.Stop();
					break;
				case EventDispatcher.EPriority.Condition :
					if (Preparation.Invulnerability) 
					{
						m_weaponHitInvulnerabilityAction.Stop();
						m_actorHitInvulnerabilityAction.Stop();
					}
					// Stops the invulnerabilities started for the preparation before the attack
					// starts and possibly starts its own.
					if (Preparation.DizzinessInvulnerability) 
					{
						m_dizzinessInvulnerabilityAction.Stop();
					}

					if (!e.PreparationCanceled) 
					{
						StartAttack();
					}
					break;
			}
		}

		/// <summary>
		/// Each call takes a fresh ID and the combo's action point cost. Subclasses overriding it
		/// take on that bookkeeping.
		/// </summary>
		public virtual void StartAttack()
		{
			m_attackAction.ID = m_nextAttackId++;
			m_attackAction.ActionPointsCost = CurrentCombo.ActionPointsCost;
			m_attackAction.Start();
		}

		/// <summary>
		/// The combo flag is stored on the action before Stop so it travels with that stop.
		/// </summary>
		public void EndAttack(bool interruptedByCombo = false)
		{
			m_attackAction.InterruptedByCombo = interruptedByCombo;
			m_attackAction.Stop();
		}

		/// <summary>
		/// Example: a delayed request for attack 3 arrives while attack 4 runs (m_attackAction.ID
		/// is 4), so the IDs differ and attack 4 continues.
		/// </summary>
		public void EndAttackById(int ID)
		{
			if(m_attackAction.ID == ID)
			{
				EndAttack(false);
			}
		}
		
		/// <summary>
		/// Mirrors the preparation start handler: the Indicator branch sets state and locks for
		/// this weapon, and the Condition branch either sets up this attack or lets a sibling's
		/// attack interrupt it.
		/// </summary>
		void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent e = args.Event as AttackStartEvent;
		
			if (e.Weapon.Owner != Owner) 
			{
				return;
			}

			switch (args.Priority) 
			{
				case EventDispatcher.EPriority.Indicator :
					if(e.Weapon == this)
					{
						IsAttacking = true;
						// Restores the combo's dizziness setting at each start, undoing any Spine
						// marker from the previous attack.
						m_attackCanBeInterruptedByDizziness = CurrentCombo.InterruptedByDizziness;
						m_attackActorLocker.LockAegisChange = CurrentCombo.LockAegisChange;
						m_attackActorLocker.LockAttack = CurrentCombo.LockAttack;
						m_attackActorLocker.LockAttackPreparation = CurrentCombo.LockAttackPreparation;
						m_attackActorLocker.LockBlock = CurrentCombo.LockBlock;
						m_attackActorLocker.LockDodge = CurrentCombo.LockDodge;
						m_attackActorLocker.LockJump = CurrentCombo.LockJump;
						m_attackActorLocker.LockMovement = CurrentCombo.LockMovement;
						m_attackActorLocker.Start();
						onAttackStartIndicatorImpl();
					}
					break;
				case EventDispatcher.EPriority.Condition :
					if(e.Weapon == this)
					{
						// An instant attack is ended at once, so it starts no invulnerability. The
						// attack end handler still stops whichever invulnerabilities the combo
						// flags name.
						if(InstantAttack)
						{
							EndAttack(false);
						}
						else 
						{
							if (CurrentCombo.InvulnerabilityToActorHit) 
							{
								m_actorHitInvulnerabilityAction.Start();
							}
							if (CurrentCombo.InvulnerabilityToWeaponHit) 
							{
								m_weaponHitInvulnerabilityAction.Start();
							}
							if (CurrentCombo.DizzinessInvulnerability) 
							{
								m_dizzinessInvulnerabilityAction.Start();
							}
						}

						m_attackInterruptedByMovement = CurrentCombo.InterruptedByMovement;
						m_attackInterruptedByJump = CurrentCombo.InterruptedByJump;
						// The aegis type is captured at attack start; owners that are not
						// IAegisActor give Undefined.
						IAegisActor aegisActor = Owner as IAegisActor;
						AttackAegisType = aegisActor != null ? aegisActor.CurrentAegisType : EAegisType.Undefined;
					}
					else
					{
						// Same rule as for a sibling's preparation, using the sibling's combo lock
						// flags and this combo's InterruptedByAttack.
						if(e.Weapon.CurrentCombo.LockAttack && CurrentCombo.InterruptedByAttack)
						{
							EndAttack();
						}
						if(e.Weapon.CurrentCombo.LockAttackPreparation)
						{
							CancelAttackPreparation();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Hook run after IsAttacking is set and the locker started, for subclass-specific start
		/// work.
		/// </summary>
		protected virtual void onAttackStartIndicatorImpl()
		{
		}

		void OnAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent e = args.Event as AttackEndEvent;
			
			if(e.Weapon != this) 
			{
				return;
			}
			
			switch (args.Priority) 
			{
				case EventDispatcher.EPriority.Validator :
					// Marks the end event cancelled when no attack is recorded. Handlers can
					// therefore call EndAttack without checking IsAttacking first.
					if (IsAttacking == false) {
						e.IsCancelled = true;
					}
					break;
				case EventDispatcher.EPriority.Indicator :
					IsAttacking = false;
					m_attackActorLocker.Stop();
					onAttackEndIndicatorImpl();
					break;
				case EventDispatcher.EPriority.Condition :
					// Reads CurrentCombo again, so changing the combo while an attack runs can
					// leave the start-time invulnerabilities running.
					if (CurrentCombo.InvulnerabilityToActorHit) {
						m_actorHitInvulnerabilityAction.Stop();
					}
					if (CurrentCombo.InvulnerabilityToWeaponHit) {
						m_weaponHitInvulnerabilityAction.Stop();
					}
					if (CurrentCombo.DizzinessInvulnerability) {
						m_dizzinessInvulnerabilityAction.Stop();
					}
					break;
			}
		}

		protected virtual void onAttackEndIndicatorImpl()
		{
		}

		/// <summary>
		/// A thrown owner loses both the preparation and the attack.
		/// </summary>
		void OnActorThrowStartEventHandler(PankapuEventArgs args)
		{
			ActorThrowStartEvent e = args.Event as ActorThrowStartEvent;
			
			if (e.Actor == Owner) 
			{
				if (IsPreparing) 
				{
					CancelAttackPreparation();
				}
				if (IsAttacking) 
				{
					EndAttack();
				}
			}
		}
		
		void OnDizzinessStartEventHandler(PankapuEventArgs args)
		{
			DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;
			
			if (e.Actor == Owner) 
			{
				switch (args.Priority) 
				{
					case EventDispatcher.EPriority.Validator :
						// Marks the dizziness event cancelled only when all hold: an attack is
						// running, the event does not force a cancel, the attack is not currently
						// interruptible, and the reason is not in the combo's exceptions. Example:
						// InterruptedByDizziness false with reason X listed lets X-dizziness
						// through while others are marked cancelled.
						if (IsAttacking && e.CancelAttack == false && m_attackCanBeInterruptedByDizziness == false && Array.IndexOf(CurrentCombo.InterruptedByDizzinessExceptions, e.Reason) == -1) 
						{
							e.IsCancelled = true;
						}
						break;
					case EventDispatcher.EPriority.Condition :
						// The preparation is always cancelled here; CancelAttackPreparation does
						// nothing when none is running.
						if (m_attackCanBeInterruptedByDizziness || e.CancelAttack) 
						{
							EndAttack();
						}
						CancelAttackPreparation();
						break;
				}
			}
		}

		void onDespawnStartEventHandler(PankapuEventArgs args)
		{
			DespawnStartEvent e = args.Event as DespawnStartEvent;
			
			if (Owner == e.Target) 
			{
				if (IsPreparing) 
				{
					CancelAttackPreparation();
				}
				if (IsAttacking) 
				{
					EndAttack();
				}
			}
		}

		void OnBlockStartEventHandler(PankapuEventArgs args)
		{
			BlockStartEvent e = args.Event as BlockStartEvent;
			
			if (e.Actor == Owner) 
			{
				switch (args.Priority) 
				{
					case EventDispatcher.EPriority.Condition :
						if (CurrentCombo.InterruptedByBlock) 
						{
							EndAttack();
						}
						CancelAttackPreparation();
						break;
				}
			}
		}
		
		void OnDodgeStartEventHandler(PankapuEventArgs args)
		{
			DodgeStartEvent e = args.Event as DodgeStartEvent;
			
			if (e.Actor == Owner) 
			{
				switch (args.Priority) 
				{
					case EventDispatcher.EPriority.Condition :
						if (CurrentCombo.InterruptedByDodge) 
						{
							EndAttack();
						}
						CancelAttackPreparation();
						break;
				}
			}
		}

		void OnLifePointsChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;
			
			// An owner death ends everything. Otherwise, when this weapon caused the change, a hit
			// on an Actor grants ActionPointsGainOnHit to the owner.
			if (IsProjectile == false && e.Target.Equals (Owner) && Owner.IsDead) 
			{
				EndAttack();
				CancelAttackPreparation();
			} 
			else if (e.Weapon == this) 
			{
				Actor target = e.Target as Actor;
				
				// The Unity bool conversion of target is false when the target is not an Actor, so
				// only actor hits grant points, and a gain of 0 skips the action.
				if(target && CurrentCombo.ActionPointsGainOnHit != 0)
				{
					// A pooled FeatureChangeAction adds the gain to the owner's action points,
					// with the hit target as source.
					FeatureChangeAction action = ActionPool<FeatureChangeAction>.GetAction ();
					action.Target = Owner;
					action.FeatureType = EFeatureType.ActionPoints;
					action.BaseModifier = CurrentCombo.ActionPointsGainOnHit;
					action.Operation = EOperationType.Add;
					action.Source = e.Target;
					action.Weapon = this;
					action.Reason = EFeatureChangeReason.ActorKilled;
					action.Start ();
				}
			}
		}

		void OnMovementStartEventHandler(PankapuEventArgs args)
		{
			MovementStartEvent e = args.Event as MovementStartEvent;

			if (e.Target == Owner) 
			{
				switch (args.Priority) 
				{
					case EventDispatcher.EPriority.Condition :
						// Uses the snapshot from attack start, whereas the preparation flag is
						// read live from Preparation.
						if (m_attackInterruptedByMovement ) 
						{
							EndAttack();
						}
						if (Preparation.InterruptedByMovement) 
						{
							CancelAttackPreparation();
						}
						break;
				}
			}
		}
		
		void OnJumpStartEventHandler(PankapuEventArgs args)
		{
			JumpStartEvent e = args.Event as JumpStartEvent;
			
			if (e.Target == Owner) 
			{
				switch (args.Priority) 
				{
					case EventDispatcher.EPriority.Condition :
						// Any owner jump cancels a preparation; only the attack honors the combo
						// setting captured at start.
						if (m_attackInterruptedByJump == true) 
						{
							EndAttack();
						}
						CancelAttackPreparation();
						break;
				}
			}
		}
		
		void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent e = args.Event as GroundChangeEvent;
			
			// Ends the attack only when the owner lands on a different ground and the combo asks
			// for it.
			if (e.Target.Equals(Owner) && IsAttacking && CurrentCombo.InterruptedByNewGround && e.NewGround) 
			{
				EndAttack();
			}
		}

		void OnAegisChangeStartEventHandler(PankapuEventArgs args)
		{
			AegisChangeStartEvent e = args.Event as AegisChangeStartEvent;
			
			if (e.Target == Owner) 
			{
				switch (args.Priority) 
				{
					// Marks on the event that a preparation was running; the Condition branch then
					// cancels it.
					case EventDispatcher.EPriority.Modifier :
						if (IsPreparing) 
						{
							e.WasPreparingAttack = true;
						}
						break;
					case EventDispatcher.EPriority.Condition :
						if (IsPreparing) 
						{
							CancelAttackPreparation();
						}
						if (IsAttacking && CurrentCombo.InterruptedByAegisChange) 
						{
							EndAttack();
						}
						break;
				}
			}
		}

		void OnGrappleActorStartEventHandler(PankapuEventArgs args)
		{
			WeaponGrappleActorStartEvent e = args.Event as WeaponGrappleActorStartEvent;

			if (e.Target == Owner)
			{
				if (IsPreparing) 
				{
					CancelAttackPreparation();
				}
				if (IsAttacking) 
				{
					EndAttack();
				}
			}
		}

		/// <summary>
		/// Only added for Pankapu-owned, non-projectile weapons; marks the nebula change cancelled
		/// while this weapon prepares or attacks.
		/// </summary>
		void OnNebulaChangeEventHandler(PankapuEventArgs args)
		{
			if (IsAttacking || IsPreparing) 
			{
				args.Event.IsCancelled = true;
			}
		}

		void onLureInvokeStartEventHandler(PankapuEventArgs args)
		{
			LureInvokeStartEvent e = args.Event as LureInvokeStartEvent;
			
			if (e.Actor == Owner) 
			{
				if (IsPreparing) 
				{
					CancelAttackPreparation();
				}
				if (IsAttacking) 
				{
					EndAttack();
				}
			}
		}

		void OnCutSceneStartEventHandler(PankapuEventArgs args)
		{
			// Reads Owner even for projectiles, so a projectile's Owner must be set too.
			if (Owner.TargetedByCutScene && IsProjectile == false) 
			{
				if (IsPreparing) 
				{
					CancelAttackPreparation();
				}
				if (IsAttacking) 
				{
					EndAttack();
				}
			}
		}

		/// <summary>
		/// A freezing owner ends the attack; the preparation is not touched here.
		/// </summary>
		void onStateChangeEventHandler(PankapuEventArgs args)
		{
			if (Owner.IsFreezing) 
			{
				EndAttack();
			}
		}

		/// <summary>
		/// Inspector settings for the preparation phase. The lock and invulnerability flags are
		/// read when the preparation starts and the invulnerability flags again when it ends.
		/// </summary>
		[Serializable]
		public class PreparationInfo
		{
			public bool Needed;
			[Header("Lock")]
			public bool LockMovement;
			public bool LockJump;
			public bool LockBlock;
			public bool LockAttack;
			public bool LockAttackPreparation;
			[Header("Invulnerability")]
			public bool Invulnerability;
			public bool DizzinessInvulnerability;
			[Header("Duration")]
			public float Duration = 1;
			public bool AutoEnd = true;
			public bool InterruptedByMovement = true;
			[Header("Mics.")]
			public bool MustBeGrounded = true;
		}
		
		/// <summary>
		/// Per-combo attack settings. This class reads the lock, interruption, invulnerability and
		/// action point fields when attacks start, end or are interrupted.
		/// </summary>
		[Serializable]
		public abstract class AbstractComboInfo
		{
			public bool InterruptedByNewGround;
			public bool InvulnerabilityToActorHit;
			public bool InvulnerabilityToWeaponHit;
			public bool DizzinessInvulnerability;
			public bool Bounce;
			public bool FreezeMovement;
			public bool CauseHorizontalMovement;
			public int ActionPointsCost;
			public int ActionPointsGainOnHit;

			public bool LockAttack = true;
			public bool LockAttackPreparation = true;
			public bool LockBlock = true;
			public bool LockDodge = true;
			public bool LockJump = true;
			public bool LockJumpAfterComboStart = true;
			public bool LockMovement = true;
			public bool LockMovementAfterComboStart = true;
			public bool LockAegisChange = true;
			public bool InterruptedByAttack = true;
			public bool InterruptedByAttackPreparation = true;
			public bool InterruptedByBlock = true;
			public bool InterruptedByDizziness = true;
			/// <summary>
			/// Defaults to an empty array so the dizziness check can call Array.IndexOf without a
			/// null check; an empty list never matches.
			/// </summary>
			public EDizzinessReason[] InterruptedByDizzinessExceptions = new EDizzinessReason[]{};
			public bool InterruptedByDodge = true;
			public bool InterruptedByJump = true;
			public bool InterruptedByJumpAfterComboStart = true;
			public bool InterruptedByMovement = true;
			public bool InterruptedByMovementAfterComboStart = true;
			public bool InterruptedByAegisChange = true;
			public float BounceValue = 0.5f;
			public float HorizontalMovementDistance = 0.2f;
			public float HorizontalMovementDuration = 0.1f;
			public bool HorizontalMovementStopOnfall = true;
			public EEasingType HorizontalMovementEasing = EEasingType.ExponentialOut;
			public bool LockableByAttack = true;
			public bool CanBeBlocked = true;
		}
	}
}
