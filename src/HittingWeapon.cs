/*
 * Turns contacts between this weapon's colliders and other colliders into weapon hits, then checks
 * and applies each hit through the event dispatcher. TriggerEnter and TriggerStay pass contacts to
 * the protected Hit, which sorts the contact into opponent actor, obstacle or projectile and
 * starts a pooled WeaponHitAction. The resulting WeaponHit event comes back to
 * OnWeaponHitEventHandler twice. At Validator priority repeat targets, allies, targets not in game
 * and an inactive weapon are cancelled. At Condition priority the target is recorded and damage,
 * dizziness, state effects and throws are started. Recorded targets are pooled TargetHitInfo
 * objects, released by timer in Run, on trigger exit, or all at once on weapon deactivation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu {
	public class HittingWeapon:ActivableWeapon {
		public LayerMask Collision;
		/// <summary>
		/// Built in Awake with a single Burn entry. Each entry is rolled on every unblocked actor
		/// hit, and the Burn entry is adjusted by BurnInfoChange events that target the owner.
		/// </summary>
		public Dictionary<EState,StateActionData> OpponentStatesOnHit {
			get;
			protected set;
		}
		public ComboInfoList Combos;
		protected override AbstractComboInfo GetComboAt(int index) {
			return Combos [index];
		}
		
		/// <summary>
		/// Return the current combo.
		/// </summary>
		public new ComboInfo CurrentCombo {
			get {
				// The as cast yields null when the base combo is not this class's ComboInfo.
				return base.CurrentCombo as ComboInfo;
			}
			protected set {
				base.CurrentCombo = value;
			}
		}
		
		// Override is hitting
		public virtual bool OverrideHit {
			get {
				return false;
			}
		}
		/// <summary>
		/// Records one target already hit, the collider it was hit through, and the time since
		/// then. Timer only grows through Run.
		/// </summary>
		protected class TargetHitInfo {
			public TargetHitInfo() {
				Clear ();
			}
			
			public GameElement Target {
				get;
				set;
			}

			public Collider2D Collider {
				get;
				set;
			}
			
			public float Timer {
				get;
				protected set;
			}
			public void Clear() {
				Timer = 0;
				Target = null;
				Collider = null;
			}
			public void Run(float deltaTime) {
				Timer += deltaTime;
			}
		}
		/// <summary>
		/// Freed TargetHitInfo objects kept for reuse by GetTargetHit.
		/// </summary>
		private Queue<TargetHitInfo> m_targetHitAvailable = new Queue<TargetHitInfo> ();
		/// <summary>
		/// Targets hit during the current activation; the Validator check rejects further hits on
		/// any target listed here.
		/// </summary>
		protected List<TargetHitInfo> TargetsHit {
			get;
			set;
		}
		// Collider inside
		protected List<Collider2D> m_collidersInside = new List<Collider2D>();

		[System.Serializable]
		public class ComboInfoList {
			public ComboInfo[] Items = new ComboInfo[0];
			public ComboInfo this [int index] {
				get {
					return Items[index];
				}
			}
		}
		[System.Serializable]
		public class ComboInfo:AbstractComboInfo {
			public bool RelativeDamages = false;
			/// <summary>
			/// Multiplies RelativeDamagesSource.Value when RelativeDamages is set; otherwise the
			/// flat Damages value is used.
			/// </summary>
			public float RelativeDamagesValue = 1;
			public int Damages = 1;
			public bool CanHitSameTargetMultipleTimes = false;
			/// <summary>
			/// With CanHitSameTargetMultipleTimes, a target is freed for another hit once its timer
			/// is strictly greater than HitDelay.
			/// </summary>
			public float HitDelay = 0;
			/// <summary>
			/// When set, leaving a trigger frees that collider's targets so that entering again can
			/// hit again.
			/// </summary>
			public bool HitOnEveryTriggerEnter = false;
			/// <summary>
			/// A listed target may be hit again only if this is set and the new hit is not blocked.
			/// </summary>
			public bool HitAgainAfterBlock = false;
			public bool CauseDizziness = false;
			public bool CancelAttack = false;
			public bool CausePushBack = false;
			public float PushBackDistance = 0f;
			public float PushBackDuration = 0.2f;
			public bool CauseThrow = false;
			public float ThrowPower = 10;
			public bool CauseThrowIfBlocked = false;
			public float ThrowAngle = 30;
			public bool HitObstacle = false;
			/// <summary>
			/// Checked against the contact's layer bit in Hit; only used when HitObstacle is set.
			/// </summary>
			public LayerMask ObstacleLayer;
			public bool DestroyProjectile = false;
			public bool StopOnHit = false;
		}
		
		/// <summary>
		/// Return TargetHit object instaniated and available.
		/// </summary>
		/// <returns>The target hit.</returns>
		private TargetHitInfo GetTargetHit() {
			// Reused entries still hold their old target, collider and time, so Clear resets them
			// before they are handed out.
			TargetHitInfo ret;
			if(m_targetHitAvailable.Count > 0) {
				ret = m_targetHitAvailable.Dequeue();
				ret.Clear();
			} else {
				ret = new TargetHitInfo();
			}
			return ret;
		}

		/// <summary>
		/// Frees the target hit and prepare its reuse.
		/// </summary>
		/// <param name="targetHit">Target hit.</param>
		private void FreeTargetHit(TargetHitInfo targetHit) {
			// Does not remove the entry from TargetsHit; each caller does that itself.
			m_targetHitAvailable.Enqueue(targetHit);
		}
		
		private void Reset() {
			// Unity calls Reset when the component is added or reset in the editor; this turns the
			// layer index into a single-bit mask.
			Collision = 1 << LayerMask.NameToLayer("CharacterWeaponHit");
		}
		protected override void Awake() {
			base.Awake();
			TargetsHit = new List<TargetHitInfo> ();

			// fill state components
			OpponentStatesOnHit = new Dictionary<EState, StateActionData>();
	
			// OnBurnInfoChangeEventHandler indexes this key directly, so the entry must exist
			// before any BurnInfoChange event arrives.
			OpponentStatesOnHit.Add(EState.Burn,new BurnStateActionData());
		}
		protected override void OnDestroy() {
			base.OnDestroy();
			Combos = null;
			TargetsHit = null;
			m_targetHitAvailable = null;
			OpponentStatesOnHit = null;
			m_collidersInside = null;
		}
		protected override void OnEnable() {
			base.OnEnable();
			// The same WeaponHit handler is registered at two priorities and branches on
			// args.Priority; both registrations are removed in OnDisable.
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Indicator, OnWeaponDesactivationEventHander);
			EventDispatcher.Singleton.addEventHandler (EEventType.WeaponHit, EventDispatcher.EPriority.Validator, OnWeaponHitEventHandler);
			EventDispatcher.Singleton.addEventHandler (EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
			EventDispatcher.Singleton.addEventHandler (EEventType.BurnInfoChange, EventDispatcher.EPriority.Indicator, OnBurnInfoChangeEventHandler);
		}
		protected override void OnDisable() {
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Indicator, OnWeaponDesactivationEventHander);
			EventDispatcher.Singleton.removeEventHandler (EEventType.WeaponHit, EventDispatcher.EPriority.Validator, OnWeaponHitEventHandler);
			EventDispatcher.Singleton.removeEventHandler (EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
			EventDispatcher.Singleton.removeEventHandler (EEventType.BurnInfoChange, EventDispatcher.EPriority.Indicator, OnBurnInfoChangeEventHandler);
		}

		public override void Run() {
			base.Run ();
			// The loop runs backwards because entries are removed while it iterates. Example:
			// HitDelay 0.25 with 0.25 s frames gives timers 0.25, 0.5. The entry is freed on the
			// second frame, since 0.5 > 0.25.
			if (IsAttacking && CurrentCombo.CanHitSameTargetMultipleTimes) {
				for(int i = TargetsHit.Count-1; i >= 0; --i) {
					var targetHit = TargetsHit[i];
					targetHit.Run(Time.deltaTime);
					if(targetHit.Timer > CurrentCombo.HitDelay) {
						TargetsHit.Remove(targetHit);
						FreeTargetHit(targetHit);
					}
				}
			}

			// Set by the Condition handler when the combo has StopOnHit. The attack ends on the
			// next Run, and the flag is cleared so it ends only once.
			if (m_stopAfterHits) {
				EndAttack(false);
				m_stopAfterHits = false;
			}
		}		
		public void TriggerEnter(WeaponCollider sourceCollider, Collider2D otherCollider) {
			// Colliders are tracked even while inactive. A hit needs IsActivated, and the actor
			// and obstacle permissions come from the source collider's HitType bits.
			if(!m_collidersInside.Contains(otherCollider)) {
				m_collidersInside.Add (otherCollider);
			}
			if (IsActivated) {
				Hit(otherCollider, sourceCollider, ((sourceCollider.HitType & WeaponCollider.EHitType.HitActor) != 0), ((sourceCollider.HitType & WeaponCollider.EHitType.HitObstacle) != 0), true);
			}
		}

		/// <summary>
		/// A staying contact calls Hit every physics step. Repeats on the same target are stopped
		/// by the TargetsHit check in the Validator branch.
		/// </summary>
		public void TriggerStay(WeaponCollider sourceCollider, Collider2D otherCollider) {
			if (IsActivated) {
				Hit (otherCollider, sourceCollider, ((sourceCollider.HitType & WeaponCollider.EHitType.HitActor) != 0), ((sourceCollider.HitType & WeaponCollider.EHitType.HitObstacle) != 0), true);
			}
		}

		public void TriggerExit(WeaponCollider sourceCollider, Collider2D otherCollider) {
			m_collidersInside.Remove(otherCollider);

			// Only frees entries hit through the exiting collider; other colliders of the same
			// target keep their entries.
			if (IsActivated && CurrentCombo.HitOnEveryTriggerEnter) {
				for(int i = TargetsHit.Count-1; i >= 0; --i) {
					var targetHit = TargetsHit[i];
					if(targetHit.Collider == otherCollider) {
						TargetsHit.Remove(targetHit);
						FreeTargetHit(targetHit);
					}
				}
			}
		}
		
		
		/// <summary>
		/// The categories are tried in order: opponent actor, then obstacle, then projectile. A
		/// contact that matches a category it is not allowed for returns at once without trying the
		/// later ones. For an obstacle, a layer-8 contact gives bit 256, which must be set in
		/// ObstacleLayer.
		/// </summary>
		protected void Hit(Collider2D other, WeaponCollider sourceCollider, bool actorAllowed, bool obstacleAllowed, bool projectileAllowed) {
			Actor target;
			ActorCollider collider;
			if (Helper.ColliderUtils.IsAnOpponent(Owner, other, ActorCollider.EType.WeaponHit,out target,out collider)) {
				if(!actorAllowed) {
					return;
				}
				Hit(EWeaponHitType.Actor, target, other,sourceCollider, collider, other.gameObject);
			} else if (CurrentCombo.HitObstacle && (CurrentCombo.ObstacleLayer.value & (1 << other.gameObject.layer)) > 0) {
				if(!obstacleAllowed) {
					return;
				}
				HitableObstacle obstacle = other.GetComponent<HitableObstacle>();
				if(obstacle) {
					Hit(EWeaponHitType.HitableObstacle, obstacle, other, sourceCollider, null, other.gameObject);
				} else {
					// An obstacle-layer collider with no HitableObstacle is still hit as a plain
					// obstacle, unless it is an ActorCollider of this weapon's own owner.
					ActorCollider actorCollider = other.GetComponent<ActorCollider>();
					if(!actorCollider || actorCollider.Actor != Owner) {
						Hit (EWeaponHitType.Obstacle, null, other,sourceCollider, null, other.gameObject);
					}
				}
			} else if(CurrentCombo.DestroyProjectile && other.CompareTag(WeaponTag)) {
				if(!projectileAllowed) {
					return;
				}
				WeaponCollider weaponCollider = other.GetComponent<WeaponCollider>();
				if(weaponCollider && weaponCollider.Weapon.IsProjectile) {
					// A projectile hit passes no obstacle object, so ObstacleIsFakeGround ends up
					// false.
					Hit (EWeaponHitType.Projectile,weaponCollider.Weapon as Projectile, other, sourceCollider, null, null);
				}
			}
		}

		/// <summary>
		/// Fills a pooled WeaponHitAction with this weapon, the current attack id and the contact
		/// data. Starting that action leads to the WeaponHit event that this class handles.
		/// </summary>
		public void Hit(EWeaponHitType weaponHitType, GameElement target, Collider2D collider, WeaponCollider sourceCollider, ActorCollider actorCollider, GameObject obstacle) {
			var action = ActionPool<WeaponHitAction>.GetAction();
			action.WeaponHitType = weaponHitType;
			action.Weapon = this;
			action.WeaponCollider = sourceCollider;
			action.SourceAegis = AttackAegisType;
			action.AttackId = m_attackAction.ID;
			action.Target = target;
			action.Collider = collider;
			action.ActorCollider = actorCollider;
			action.Obstacle = obstacle;
			if(obstacle) {
				GroundType groundType = obstacle.GetComponent<GroundType>();
				// False when the obstacle has no GroundType component.
				action.ObstacleIsFakeGround = groundType ? groundType.FakeGround : false;
			} else {
				action.ObstacleIsFakeGround = false;
			}
			action.Start();
		}
		
		private void OnWeaponDesactivationEventHander(PankapuEventArgs args) {
			var e = args.Event as WeaponDesactivationEvent;
			// Only the Indicator priority is registered. All entries go back to the pool so the
			// next activation starts with an empty list.
			if(e.Weapon == this) {
				switch(args.Priority) {
				case EventDispatcher.EPriority.Indicator:
					for(int i = 0; i < TargetsHit.Count; ++i) {
						FreeTargetHit(TargetsHit[i]);
					}
					TargetsHit.Clear();
					break;
				}
			}
		}

		private void OnWeaponHitEventHandler(PankapuEventArgs args) {
			var e = args.Event as WeaponHitEvent;
			if(e.Weapon == this) {
				switch(args.Priority) {
				case EventDispatcher.EPriority.Validator:
					{
						// Repeats are matched by Target, not by collider. A second collider on an
						// already hit target is cancelled unless HitAgainAfterBlock is set and
						// this hit is not blocked.
						if(TargetsHit.Find(x=>x.Target == e.Target) != null) {
							if(!CurrentCombo.HitAgainAfterBlock || e.IsBlocked) {
								e.IsCancelled = true;
							}
						}
						// Check for ally
						Actor targetActor = e.Target as Actor;
						if(targetActor != null) {
							// A target of the owner's own ActorType, or one that is not in game,
							// is cancelled.
							if(targetActor.ActorType == Owner.ActorType) {
								e.IsCancelled = true;
							}
							if(!targetActor.IsInGame) {
								e.IsCancelled = true;
							}
						}
						if(!IsActivated) {
							e.IsCancelled = true;
						}
					}
					break;
				case EventDispatcher.EPriority.Condition:
				{
						// add target to hit
						var targetHit = GetTargetHit();
						targetHit.Target = e.Target;
						targetHit.Collider = e.Collider;			
						// Recorded even when the hit is blocked, so later hits on this target fail
						// validation until the entry is freed.
						TargetsHit.Add(targetHit);
					
						if(!e.IsBlocked) {
							// for the moment only ActorCollider is target
							Actor targetToChangeLPActor = e.Target as Actor;
							if(targetToChangeLPActor) {
								// No damage action is started when the value in use is zero, for
								// either damage mode.
								if( (CurrentCombo.RelativeDamages && CurrentCombo.RelativeDamagesValue != 0) || (!CurrentCombo.RelativeDamages && CurrentCombo.Damages != 0)) {
									var action = ActionPool<FeatureChangeAction>.GetAction();
									action.Target = e.Target;
									action.TargetCollider = e.Collider;
									action.Source = Owner;
									action.SourceAegis = e.SourceAegis;
									action.Weapon = this;
									action.AttackID = e.AttackID;
									action.FeatureType = EFeatureType.LifePoints;
									action.TextOverlayPositionSetted = e.WeaponHitPositionSetted;
									action.TextOverlayPosition = e.WeaponHitPosition;
									action.Operation = EOperationType.Add;
									if(CurrentCombo.RelativeDamages) {
										// Example: a source value of 12 with RelativeDamagesValue
										// 0.5 gives 6, applied as an Add of -6 to life points.
										action.BaseModifier = -Mathf.RoundToInt(RelativeDamagesSource.Value * CurrentCombo.RelativeDamagesValue);
									} else {
										action.BaseModifier = -CurrentCombo.Damages;
									}
									if(targetToChangeLPActor.ActorType == EActorType.Player){
										// MaximumModifier is only set when the target is a Player
										// actor.
										action.MaximumModifier = -25;
									}
									action.Reason = EFeatureChangeReason.AttackHit;
									action.Start();
								}
								// Dizziness carries the combo's cancel and push-back settings to
								// the target.
								if(CurrentCombo.CauseDizziness) {
									var action = ActionPool<DizzinessAction>.GetAction();
									action.Target = targetToChangeLPActor;
									action.Source = Owner;
									action.Weapon = this;
									action.Reason = EDizzinessReason.AttackHit;
									action.CancelAttack = CurrentCombo.CancelAttack;
									action.CausePushBack = CurrentCombo.CausePushBack;
									action.PushBackDistance = CurrentCombo.PushBackDistance;
									action.PushBackDuration = CurrentCombo.PushBackDuration;
									action.Start();
								}
		
								foreach (var kvp in OpponentStatesOnHit) {
									StateActionData data = kvp.Value as StateActionData;
									// Each state is rolled on its own. It needs a positive
									// Duration, and Random.value must fall below Chances, so
									// Chances 0.3 applies it on roughly three hits in ten.
									if(data.Duration > 0 && Random.value < data.Chances) {
										StateAction action = data.CreateAction(Owner) as StateAction;
										action.Target = targetToChangeLPActor;
										action.Start();
									}
								}
							}
						}
						
						if(CurrentCombo.CauseThrow) {
							// Blocked hits are thrown only with CauseThrowIfBlocked, and only
							// MovableActor targets are thrown.
							if(!e.IsBlocked || CurrentCombo.CauseThrowIfBlocked) {
								Actor targetActor = e.Target as Actor;
								MovableActor targetMovableActor = targetActor as MovableActor;
								if(targetMovableActor) {
									ActorThrowAction action = new ActorThrowAction();
									action.Target = targetMovableActor;
									action.StopWhenGrounded = true;
									// The power's sign follows this weapon's facing, and the angle
									// goes from degrees to radians, e.g. 30 becomes about 0.524.
									action.Power = LookingToTheRight ? CurrentCombo.ThrowPower : -CurrentCombo.ThrowPower;
									action.Angle = CurrentCombo.ThrowAngle * Mathf.Deg2Rad;
									action.Start();
								}
							}
						}
						if(CurrentCombo.StopOnHit) {
							m_stopAfterHits = true;
						}
						break;
					}
				}
			}
			
		}
		
		private void OnBurnInfoChangeEventHandler(PankapuEventArgs args) {
			var e = args.Event as BurnInfoChangeEvent;
			// The modifiers are added to the stored values, so repeated events for the owner stack
			// on the Burn data.
			if (e.Target == Owner) {
				BurnStateActionData data = OpponentStatesOnHit[EState.Burn] as BurnStateActionData;
				
				data.Damages += e.DamagesModifier;
				data.Duration += e.DurationModifier;
				data.Interval += e.DamagesIntervalModifier;
				data.Chances += e.ChancesModifier;
			}
		}
		private bool m_stopAfterHits;
	}
}
