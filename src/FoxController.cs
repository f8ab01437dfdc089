/*
 * Runs the Fox boss as a series of FoxControllerState phases, each a looping list of Actions
 * (wait, charge, flame thrower, projectile thrower). compute runs the current phase every frame.
 * When an action finishes and life points are at or below the phase's trigger, it plays the
 * phase-change animation; during that animation weapon hits are blocked and life changes are
 * cancelled. The end of that animation sets a flag, and the next compute moves to the next phase.
 * The controller also owns the two side gravity switches with their crystals and explosions, plus
 * the life-orb pool that wall charges drop from.
 */
using UnityEngine;
using Spine;

namespace Pankapu {
	public class FoxController:RunnerBasicController<Fox> {

		public FoxAnimator		Animator;
	
		public GameObject		LifeOrb;

		public GameObject		LeftCrystals;
		public GameObject[]		LeftCrystalExplosions;
		public GravitySwitchZone	LeftGravitySwitch;
		public Transform		LeftLifeOrbPosition;

		public GameObject		RightCrystals;
		public GameObject[]		RightCrystalExplosions;
		public GravitySwitchZone	RightGravitySwitch;
		public Transform		RightLifeOrbPosition;

		public FoxControllerState[] 	States;
		

		public bool				IsCharging { get; set; }
		public bool				JumpDisableGravitySwitch { get; set; }

		public GameObjectPool 	LifeOrbPool { get; private set; }

		/// <summary>
		/// Index into States; it only increases, stops at the last phase, and is not reset by
		/// initializeVars.
		/// </summary>
		private FoxControllerState	m_currentState;
		private int					m_currenStateIndex;
		/// <summary>
		/// True from the start of the phase-change animation until it ends; hit and life handlers
		/// check it.
		/// </summary>
		private bool				m_isSwitching;
		/// <summary>
		/// Set when the phase-change animation ends and consumed by the next compute, which then
		/// initializes the next phase.
		/// </summary>
		private bool				m_applySwitch;

		protected override void Awake() {
			base.Awake();

			this.LifeOrbPool	= new GameObjectPool( this.LifeOrb, 1, true );
			
			// Animator must be assigned before Awake, since it is used here without a check.
			this.Animator.AnimationEnd += this.onAnimationEndedEventHandler;
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			// Unity's null check, because the animator may already be destroyed.
			if ( this.Animator ) {
				this.Animator.AnimationEnd	-= this.onAnimationEndedEventHandler;
			}

			this.Animator				= null;

			this.LifeOrb				= null;
			
			this.LeftCrystals			= null;
			this.LeftCrystalExplosions	= null;
			this.LeftGravitySwitch		= null;
			this.LeftLifeOrbPosition	= null;
			
			this.RightCrystals			= null;
			this.RightCrystalExplosions	= null;
			this.RightGravitySwitch		= null;
			this.RightLifeOrbPosition	= null;
			
			if ( this.LifeOrbPool != null ) {
				this.LifeOrbPool.Destroy();
				this.LifeOrbPool	= null;
			}
		
			this.States			= null;
			this.m_currentState	= null;
		}
	
		protected override void OnEnable() {
			base.OnEnable();

			// Re-initializes the phase at the current index, so a re-enabled Fox stays in its
			// phase but restarts its first action.
			this.m_currentState	= this.States[ this.m_currenStateIndex ];
			this.m_currentState.Initialize( this.Actor, this.Animator, this );

			EventDispatcher.Singleton.addEventHandler( EEventType.DespawnStart,		EventDispatcher.EPriority.Condition,	this.onDespawnStartEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.LifePointsChange,	EventDispatcher.EPriority.Validator,	this.onLifePointsChangeEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.WeaponHit,		EventDispatcher.EPriority.Modifier,		this.onWeaponHitEventHandler );
		}

		protected override void OnDisable() {
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler( EEventType.DespawnStart,		EventDispatcher.EPriority.Condition,	this.onDespawnStartEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.LifePointsChange,	EventDispatcher.EPriority.Validator,	this.onLifePointsChangeEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.WeaponHit,			EventDispatcher.EPriority.Modifier,		this.onWeaponHitEventHandler );
		}

		protected override void initializeVars() {
			this.IsCharging			= false;
			this.m_isSwitching		= false;
			this.m_applySwitch		= false;
		}

		protected override void compute( float deltaTime ) {
			// Nothing runs while the phase-change animation plays.
			if ( !this.m_isSwitching ) {
				if ( this.m_applySwitch ) {
					this.m_currentState	= this.States[ ++this.m_currenStateIndex ];
					this.m_currentState.Initialize( this.Actor, this.Animator, this );

					this.m_applySwitch	= false;
				}

				// A false result from Run means an action has just finished, the only moment a
				// phase switch is considered.
				bool shouldSwitch = !this.m_currentState.Run( deltaTime );

				// Example: trigger 50, life 40, index 0, three States: the switch starts. The last
				// phase never switches, and a dead Fox does not switch.
				if ( shouldSwitch && !this.Actor.IsDead && this.Actor.LifePointsFeature.Value <= this.m_currentState.LifePointsSwitchTrigger && this.m_currenStateIndex < this.States.Length - 1 ) {
					this.m_isSwitching = true;
					this.Animator.PlaySwitchState();

					// Faces toward x = 0, the same rule the animator uses.
					this.LookingToTheRight = this.LocalPosition.x < 0;

					this.Actor.FlameThrower.ClearFlames();
				}
			}
		}

		/// <summary>
		/// For each side whose switch is enabled, it disables the switch, shows the crystals and
		/// plays the explosions. A side that is already disabled is left as is, so repeated calls
		/// change nothing more. A wall-hitting charge re-enables a side.
		/// </summary>
		public void DisableGravitySwitch() {
			if ( this.LeftGravitySwitch.enabled ) {
				this.LeftGravitySwitch.enabled = false;

				this.LeftCrystals.SetActive( true );
				for ( int i = 0; i < this.LeftCrystalExplosions.Length; i++ ) {
					this.LeftCrystalExplosions[i].SetActive( true );
				}
			}

			if ( this.RightGravitySwitch.enabled ) {
				this.RightGravitySwitch.enabled = false;
				
				this.RightCrystals.SetActive( true );
				for ( int i = 0; i < this.RightCrystalExplosions.Length; i++ ) {
					this.RightCrystalExplosions[i].SetActive( true );
				}
			}
		}

		#region Event Handlers

		private void onDespawnStartEventHandler( PankapuEventArgs args ) {
			DespawnStartEvent despawnStart = args.Event as DespawnStartEvent;

			// Despawn of this Fox turns both switches off.
			if ( this.Actor.Equals( despawnStart.Target ) ) {
				this.DisableGravitySwitch();
			}
		}

		private void onLifePointsChangeEventHandler( PankapuEventArgs args ) {
			LifePointsChangeEvent lifePointsChange = args.Event as LifePointsChangeEvent;

			// Life changes to this Fox are cancelled during the phase change.
			if ( this.Actor.Equals( lifePointsChange.Target ) && this.m_isSwitching ) {
				lifePointsChange.IsCancelled = true;
			}
		}

		private void onWeaponHitEventHandler( PankapuEventArgs args ) {
			WeaponHitEvent weaponHit = args.Event as WeaponHitEvent;
			
			// Weapon hits on this Fox are blocked during the phase change.
			if ( weaponHit.Target == this.Actor && this.m_isSwitching ) {
				weaponHit.IsBlocked = true;
			}
		}

		private void onAnimationEndedEventHandler( TrackEntry trackEntry ) {
			string animationName = trackEntry.animation.Name;

			// The charge movement starts only when the wind-up ends; until then the charge action
			// does not move the Fox.
			if ( animationName == FoxAnimator.CHARGE_STARTUP_ANIMATION || animationName == FoxAnimator.CHARGE_QUICK_STARTUP_ANIMATION ) {
				this.Actor.StartMovement();
			} else if ( animationName == FoxAnimator.SWITCH_STATE_ANIMATION ) {
				this.m_isSwitching	= false;
				this.m_applySwitch	= true;

				this.DisableGravitySwitch();
			}
		}

		#endregion

	}

	/// <summary>
	/// A phase component with a life-point trigger and a list of actions. Initialize resets the
	/// list and injects the Fox references; Run steps through the list and wraps around.
	/// </summary>
	public class FoxControllerState:MonoBehaviour {

		[System.Serializable]
		public class Action {
			public enum EType {
				Wait				= 0,
				Charge				= 1,
				FlameThrower		= 2,
				ProjectileThrower	= 3
			}

			public EType	Type;
			public Fox		Actor { get; set; }
			public FoxAnimator	Animator { get; set; }
			public FoxController	Controller { get; set; }

			public float	SpeedFactor = 2.0f;
			public float	Duration = 1.0f;
			public float	FlameDuration = 5.0f;
			public bool		Jump	=	false;
			public bool		DisableGravitySwitch = false;
			public bool		HitWall = false;

			public bool 	HasStarted { get; set; }

			private float	m_timer;

			private bool 	m_decreaseSpeed;

			public void Start() {
				if ( this.HasStarted ) {
					return;
				}

				this.HasStarted	= true;

				switch ( this.Type ) {
					case EType.Charge:
						this.Animator.PlayChargeStartup( this.SpeedFactor );
														
						this.Controller.IsCharging		= true;
					
						this.m_decreaseSpeed	= false;
						break;
					case EType.FlameThrower:
						// The flame area's lifetime must be set before Use so it applies when the
						// area is enabled.
						this.Actor.FlameThrower.FlameArea.LifeTime	= this.FlameDuration;
						this.Actor.FlameThrower.Use();
						break;
					case EType.ProjectileThrower:
						this.Controller.JumpDisableGravitySwitch = this.DisableGravitySwitch;
						// Non-disabling throws are quick: Quick selects the quicker projectile
						// speed.
						this.Actor.CircleFireThrower.Quick	=	!this.DisableGravitySwitch;
						this.Actor.CircleFireThrower.Jump	=	this.Jump;
						this.Actor.CircleFireThrower.Use();
						break;
					case EType.Wait:
						this.m_timer	= 0.0f;
						break;
				}
			}

			/// <summary>
			/// Charge: once the Fox is moving, it pushes at SpeedFactor until braking starts. A
			/// normal charge brakes past ChargeFlipPosition and ends when the brake movement stops.
			/// A wall charge plays the collision past ChargeCollisionPosition and ends when the Fox
			/// hits the wall.
			/// </summary>
			public bool Run( float deltaTime ) {
				this.Start();

				switch ( this.Type ) {
					case EType.Charge:
						if ( this.Actor.IsMoving ) {
							if ( !this.m_decreaseSpeed ) {
								float speedFactor	= this.SpeedFactor;

								this.Controller.UnsignedSpeedFactor	= speedFactor;
								
								this.Controller.Move();
							} else {
								this.Controller.UnsignedSpeedFactor	= 0.0f;
							}

							if ( !this.HitWall ) {
								if ( !this.m_decreaseSpeed ) {
									if ( ( this.Controller.LookingToTheRight && this.Controller.LocalPosition.x >= this.Animator.ChargeFlipPosition ) || ( !this.Controller.LookingToTheRight && this.Controller.LocalPosition.x <= -this.Animator.ChargeFlipPosition ) ) {
									
										this.m_decreaseSpeed	= true;
										// Brakes toward x = ±12.5 on the current side. At x = 9.2
										// the offset is 12.5 - 9.2 = 3.3; at x = -9.3 it is -12.5
										// + 9.3 = -3.2.
										this.Controller.Behaviour.StartOverrideHorizontalMovement( ( this.Controller.LocalPosition.x > 0.0f ? 12.5f : -12.5f ) - this.Controller.LocalPosition.x, 1.0f, false, Pankapu.Helper.Math.EEasingType.CubicOut );
										this.Animator.PlayChargeEnd();
									} 
								} 
							} else {
								if ( !this.Animator.IsPlayingChargeCollision ) {
									if ( ( this.Controller.LookingToTheRight && this.Controller.LocalPosition.x >= this.Animator.ChargeCollisionPosition ) || ( !this.Controller.LookingToTheRight && this.Controller.LocalPosition.x <= -this.Animator.ChargeCollisionPosition ) ) {
										this.Animator.PlayChargeCollision();
									}
								}
							}

							

							// A forward collision ends either kind of charge; a normal charge also
							// ends when the brake movement has finished.
							if ( this.Controller.Behaviour.CollisionForward || ( this.m_decreaseSpeed && !this.Controller.Behaviour.OverrideHorizontalMovement ) ) {
								this.Actor.EndMovement();
					
								this.Controller.IsCharging = false;

								if ( !this.HitWall ) {
									this.Animator.ClearChargeEnd();

								}

								if ( this.HitWall ) {
									this.Controller.LookingToTheRight = this.Controller.LocalPosition.x > 0.0f;

									this.Animator.ChargeImpactFX.SetActive( true );

									FoxSoundManager soundManager = this.Animator.GetComponentInChildren<FoxSoundManager>();
									soundManager.ChargeHitWallEmitter.Play();
									
									CameraShakeAction cameraAction = ActionPool<CameraShakeAction>.GetAction();
									cameraAction.Target		= InSceneSingleton<GameManager>.Singleton.MainCamera;
									cameraAction.Amount		= Vector2.one;
									cameraAction.Duration	= 0.3f;
									cameraAction.Start();
							
									// Random.Range with int bounds returns 0 or 1, so an orb drops
									// half the time, and only when the player has less than half
									// of max life.
									bool willDropLifeOrb	=	Player.Singleton.LifePointsFeature.Value < Player.Singleton.LifePointsFeature.MaxValue * 0.5f && Random.Range( 0, 2 ) == 0;
								
									// A wall hit at positive x restores the left switch, and at
									// other x the right one. An orb is dropped, the crystals are
									// hidden and the explosions are played only if that switch was
									// off.
									if ( this.Controller.LocalPosition.x > 0 ) {
										if ( !this.Controller.LeftGravitySwitch.enabled ) {
											if ( willDropLifeOrb ) {
												GameObject lifeOrb	=	this.Controller.LifeOrbPool.GetObject();
												lifeOrb.transform.position	=	this.Controller.LeftLifeOrbPosition.position;
												lifeOrb.SetActive( true );
											}

											this.Controller.LeftCrystals.SetActive( false );
											for ( int i = 0; i < this.Controller.LeftCrystalExplosions.Length; i++ ) {
												this.Controller.LeftCrystalExplosions[i].SetActive( true );
											}
											this.Controller.LeftGravitySwitch.enabled = true;
										}
									} else {
										if ( !this.Controller.RightGravitySwitch.enabled ) {
											if ( willDropLifeOrb ) {
												GameObject lifeOrb	=	this.Controller.LifeOrbPool.GetObject();
												lifeOrb.transform.position	=	this.Controller.RightLifeOrbPosition.position;
												lifeOrb.SetActive( true );
											}

											this.Controller.RightCrystals.SetActive( false );
											for ( int i = 0; i < this.Controller.RightCrystalExplosions.Length; i++ ) {
												this.Controller.RightCrystalExplosions[i].SetActive( true );
											}
											this.Controller.RightGravitySwitch.enabled = true;
										}
									}
								}

								// A normal charge is done here. A wall charge keeps running until
								// the collision recover animation ends.
								return this.HitWall;
							}
						} else {
							// After a wall charge stops, the action stays running while the
							// collision animation plays. Before movement starts, the method falls
							// through and returns true.
							if ( HitWall && !Controller.IsCharging ) {
								return this.Animator.IsPlayingChargeCollision;
							}
						}
						break;
					case EType.FlameThrower:
						// These actions last as long as their weapon is attacking.
						return this.Actor.FlameThrower.IsAttacking;
					case EType.ProjectileThrower:
						return this.Actor.CircleFireThrower.IsAttacking;
					case EType.Wait:
						this.m_timer	+= deltaTime;
						
						// With Duration 1.0 and 0.4 s frames, the timer reads 0.4, 0.8, then 1.2,
						// so the third frame ends the wait.
						if ( this.m_timer >= this.Duration ) {
							return false;
						}
						break;
				}

				return true;
			}
		}

		public int					LifePointsSwitchTrigger;

		[HideInInspector]
		public Action[]				Actions;
		
		private int					m_currentActionIndex;

		private void OnDestroy() {
			this.Actions	= null;
		}

		/// <summary>
		/// Called on enable and on each phase switch; it resets to the first action.
		/// </summary>
		public void Initialize( Fox actor, FoxAnimator animator, FoxController controller ) {
			this.m_currentActionIndex	= 0;

			for ( int i = 0; i < this.Actions.Length; i++ ) {
				Action action	= this.Actions[i];
				
				action.Actor		= actor;
				action.Animator		= animator;
				action.Controller	= controller;
			}
		}

		public Action CurrentAction {
			get {
				return this.Actions[this.m_currentActionIndex];
			}
		}

		/// <summary>
		/// Actions must hold at least one element. When an action finishes, its HasStarted is
		/// cleared so it starts fresh next time. The index wraps, so three actions run 0, 1, 2, 0.
		/// False is returned only on that finishing frame.
		/// </summary>
		public bool Run( float deltaTime ) {
			Action currentAction	= this.Actions[ this.m_currentActionIndex ];

			if ( !currentAction.Run( deltaTime ) ) {
				currentAction.HasStarted	= false;

				this.m_currentActionIndex++;

				if ( this.m_currentActionIndex == this.Actions.Length ) {
					this.m_currentActionIndex	= 0;
				}

				return false;
			}

			return true;
		}
	}
}
