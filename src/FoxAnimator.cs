/*
 * Drives the Fox's Spine animations and effects for its attacks, charge, phase change and death.
 * Attack start and end events from the dispatcher start the flame-thrower and fire-circle
 * animations. Spine animation events and animation-end callbacks then trigger camera shakes, FX
 * objects, gravity-switch disabling and the release of blocking animations. BlockingAnimationCount
 * goes up when a blocking animation starts and comes down in a matching end handler or clear
 * method, so every increment needs its paired decrement. FoxController and its state actions call
 * the public Play and Clear methods and poll IsPlayingChargeEnd and IsPlayingChargeCollision to
 * step through a charge. Death waits for an airborne fire circle to finish, then plays the death
 * animation and a chained death FX that ends the despawn.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using static Pankapu.Helper.Math;


namespace Pankapu {
	public class FoxAnimator:GravityActorAnimator {
		/// <summary>
		/// Animation names in the Fox skeleton; onAnimationEndEventHandler and FoxController
		/// compare finished track names against them.
		/// </summary>
		public const string CHARGE_STARTUP_ANIMATION = "OK_rushslow_01_warning";
		public const string CHARGE_END_ANIMATION = "OK_rushslow_03_recover";
		public const string CHARGE_QUICK_STARTUP_ANIMATION = "OK_rushquick_01_warning";
		public const string CHARGE_ANIMATION = "OK_run";
		public const string CHARGE_COLLISION_ANIMATION = "OK_rushquick_02_jump";
		public const string CHARGE_COLLISION_RECOVER_ANIMATION = "OK_rushquick_03_recover";
		public const string FLAME_THROWER_WARNING_ANIMATION = "OK_flamethrow_01_warning";
		public const string FLAME_THROWER_WARNING_LOOP_ANIMATION = "OK_flamethrow_02_warning_loop";
		public const string FLAME_THROWER_WARNING_END_ANIMATION = "OK_flamethrow_03_warning_end";
		public const string FLAME_THROWER_LOOP_ANIMATION = "OK_flamethrow_04_loop";
		public const string FLAME_THROWER_RECOVER_ANIMATION = "OK_flamethrow_05_recover";
		public const string FIRE_CIRCLE_GROUND_ANIMATION = "OK_firearc";
		public const string FIRE_CIRCLE_JUMP_ANIMATION = "OK_firearc_air";
		public const string SWITCH_STATE_ANIMATION = "OK_phaseChange";
		/// <summary>
		/// Animation names played on the separate WarningFX and BurstFX skeletons, not on the Fox
		/// itself.
		/// </summary>
		public const string WARNING_FX_STARTUP_ANIMATION = "OK_01_startup";
		public const string WARNING_FX_LOOP_ANIMATION = "OK_02_loop";
		public const string BURST_FX_ANIMATION = "animation";
		/// <summary>
		/// Death FX animations, queued in this order on track 0 by playDeathFX.
		/// </summary>
		private const string DEATH_FX_00 = "Fox_00_start";
		private const string DEATH_FX_01 = "Fox_01_prepop";
		private const string DEATH_FX_02 = "Fox_02_pop";
		private const string DEATH_FX_03 = "Fox_03_loop";
		private const string DEATH_FX_04 = "Fox_04_dissolve";

		/// <summary>
		/// Spine event names that onAnimationEvent reacts to.
		/// </summary>
		public const string JUMP_END_EVENT = "jumpEnd";
		public const string DISABLE_GRAVITY_SWITCH_EVENT = "disableGravitySwitch";
		public const string RUN_SMOKE_EVENT = "runSmoke";
		public const string FALL_SMOKE_EVENT = "fallSmoke";
		public const string BURST_EVENT = "burst";
		public const string FOOTSTEP_EVENT = "footstep";
		
		public FoxController Controller;

		[Header( "FXs" )]
		public GameObject	StompFX;
		public GameObject	RunSmokeFX;
		public GameObject	BrakeFX;
		public GameObject	ChargeImpactFX;
		public GameObject	FallFX;

		public SkeletonAnimation	BurstFX;
		public SkeletonAnimation	WarningFX;
		public SkeletonAnimation	DeathFX;

		/// <summary>
		/// Speed factor at or above which PlayChargeStartup picks the quick wind-up; with the
		/// default 3.0, a factor of 2.0 gets the slow one and 3.0 the quick one.
		/// </summary>
		public float			QuickChargeSpeedFactor		= 3.0f;
		/// <summary>
		/// Absolute local x that a normal charge must pass, in its facing direction, before it
		/// starts braking.
		/// </summary>
		public float 			ChargeFlipPosition		= 9.0f;
		/// <summary>
		/// Absolute local x that a wall-hitting charge must pass, in its facing direction, before
		/// the collision jump plays.
		/// </summary>
		public float			ChargeCollisionPosition		= 7.0f;

		/// <summary>
		/// True from PlayChargeEnd until the charge-end animation finishes.
		/// </summary>
		public bool 			IsPlayingChargeEnd		{ get; private set; }
		/// <summary>
		/// True from PlayChargeCollision until the collision recover animation finishes;
		/// FoxControllerState polls it to know when a wall charge is over.
		/// </summary>
		public bool				IsPlayingChargeCollision	{ get; private set; }


		private Fox m_actor;
		/// <summary>
		/// Makes LateRun queue the warning-end animation only once per flame throw; reset at attack
		/// start.
		/// </summary>
		private bool m_isPlayingFlameThrowerWarningEnd;
		/// <summary>
		/// Length in seconds of the warning-end animation, cached so LateRun can start it that long
		/// before the warning runs out.
		/// </summary>
		private float m_flameThrowerWarningEndAnimationDuration;
		/// <summary>
		/// Set when the collision recover ends; LateRun then re-applies the skeleton once with a
		/// zero time step after the facing change.
		/// </summary>
		private bool m_updateSkeleton;
        /// <summary>
        /// Set when death arrives during the airborne fire circle; the fire-circle end handler
        /// turns it into m_playDeath, which LateRun consumes.
        /// </summary>
        private bool m_playDeathAfterJump;
        private bool m_playDeath;

		protected override void Awake() {
			base.Awake();

			this.m_actor = this.Actor as Fox;
			// The first entry of Skeletons is taken as the main skeleton, so the array needs at
			// least one element.
			this.Skeleton = this.Skeletons[ 0 ];
			
            // FindAnimation gives null for a missing name, so the skeleton data must contain the
            // warning-end animation or Awake throws here.
            m_flameThrowerWarningEndAnimationDuration = this.Skeleton.SkeletonDataAsset.GetSkeletonData( true ).FindAnimation( FLAME_THROWER_WARNING_END_ANIMATION ).Duration;
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			this.Controller	= null;
		
			this.StompFX			= null;
			this.RunSmokeFX			= null;
			this.BrakeFX			= null;
			this.ChargeImpactFX		= null;
			this.FallFX				= null;

			this.BurstFX	= null;
			this.WarningFX	= null;
			this.DeathFX	= null;

			this.m_actor	= null;
		}

		protected override void initializeVars() {
			base.initializeVars();
			
			IsPlayingChargeEnd		=	false;
			IsPlayingChargeCollision	=	false;
			m_updateSkeleton		=	false;
            m_playDeathAfterJump    =   false;
		}

		#region Event Handlers Related
		
		protected override void OnEnable() {
			base.OnEnable();

			// Removed in OnDisable with the same type, priority and handler.
			EventDispatcher.Singleton.addEventHandler( EEventType.AttackStart, EventDispatcher.EPriority.Display, this.onAttackStartEventHandler );
            EventDispatcher.Singleton.addEventHandler( EEventType.AttackEnd, EventDispatcher.EPriority.Display, this.onAttackEndEventHandler );
		}

		protected override void OnDisable() {
			base.OnDisable();
			
			EventDispatcher.Singleton.removeEventHandler( EEventType.AttackStart, EventDispatcher.EPriority.Display, this.onAttackStartEventHandler );
            EventDispatcher.Singleton.removeEventHandler( EEventType.AttackEnd, EventDispatcher.EPriority.Display, this.onAttackEndEventHandler );
		}

		/// <summary>
		/// Flame thrower: blocks, then plays the warning followed by its looping warning. Fire
		/// circle: blocks and picks the air or ground version from the Jump flag that the
		/// projectile-thrower action set.
		/// </summary>
		private void onAttackStartEventHandler( PankapuEventArgs args ) {
			AttackStartEvent attackStart = args.Event as AttackStartEvent;

			if ( attackStart.Weapon == this.m_actor.FlameThrower ) {
				this.BlockingAnimationCount++;
				this.m_isPlayingFlameThrowerWarningEnd = false;

				PlayAnimation( FLAME_THROWER_WARNING_ANIMATION, false );
				AddAnimation( FLAME_THROWER_WARNING_LOOP_ANIMATION, true );
			} else if ( attackStart.Weapon == this.m_actor.CircleFireThrower ) {
				this.BlockingAnimationCount++;

				PlayAnimation( this.m_actor.CircleFireThrower.Jump ? FIRE_CIRCLE_JUMP_ANIMATION : FIRE_CIRCLE_GROUND_ANIMATION, false );
			}
		}

		/// <summary>
		/// With no freeze, the recover animation plays and its end handler releases the block. When
		/// frozen, no recover plays, so the block is released here. The fire circle's block is
		/// always released here.
		/// </summary>
		private void onAttackEndEventHandler( PankapuEventArgs args ) {
			AttackEndEvent attackEnd = args.Event as AttackEndEvent;

			if ( attackEnd.Weapon == this.m_actor.FlameThrower ) {
				this.WarningFX.gameObject.SetActive( false );

				if ( !this.Actor.IsFreezing ) {
					PlayAnimation( FLAME_THROWER_RECOVER_ANIMATION, false );
				} else {
					this.BlockingAnimationCount--;
				}
			} else if ( attackEnd.Weapon == this.m_actor.CircleFireThrower ) {
				this.BlockingAnimationCount--;
			}
		}

		#endregion

		#region Animations Logic

		/// <summary>
		/// While charging, the run animation is requested. Otherwise the idle animation is started
		/// only if it is not already on the current track, so it is not restarted.
		/// </summary>
		protected override void PlayAppropriateAnimationImpl() {
			if ( this.Controller.IsCharging ) {
				PlayAnimation( CHARGE_ANIMATION );
			} else {
				string animationName = this.IdleAnimation;

				if ( this.CurrentTrackEntry == null || this.CurrentTrackEntry.Animation.Name != animationName ) {
					PlayAnimation( animationName );
				}
			}
		}

		protected override void despawnStartImpl( DespawnStartEvent e ) {
			base.despawnStartImpl( e );

			// A death during the airborne fire circle is postponed until that animation ends; any
			// other death starts at once.
			if ( e.DespawnID == DESPAWN_ID_DEATH ) {
                if ( this.CurrentTrackEntry.Animation.Name == FIRE_CIRCLE_JUMP_ANIMATION ) {
                    m_playDeathAfterJump = true;
                } else {
                    this.playDeath();
                }
			}
		}

        /// <summary>
        /// The block taken here is not released in this class; the DEATH animation's end starts the
        /// death FX.
        /// </summary>
        private void playDeath() {
			BlockingAnimationCount++;
			PlayAnimation( DEATH, false );
		}

		/// <summary>
		/// The five FX animations play back to back with zero delay. The Complete handler hides the
		/// main skeleton after the fourth and ends the despawn after the fifth. Vibration, camera
		/// shake and a tint from transparent white to white run alongside.
		/// </summary>
		private void playDeathFX() {
			this.DeathFX.gameObject.SetActive( true );
			
			this.DeathFX.state.SetAnimation( 0, DEATH_FX_00, false );
			this.DeathFX.state.AddAnimation( 0, DEATH_FX_01, false, 0 );
			this.DeathFX.state.AddAnimation( 0, DEATH_FX_02, false, 0 );
			this.DeathFX.state.AddAnimation( 0, DEATH_FX_03, false, 0 );
			this.DeathFX.state.AddAnimation( 0, DEATH_FX_04, false, 0 );
			this.DeathFX.state.Complete += this.onDeathFXAnimationCompleteEventHandler;

			AutoCreationSingleton<GamePadManager>.Singleton.SetVibration( 1.0f, 1.0f, 6.0f );

			InSceneSingleton<GameManager>.Singleton.MainCamera.ShakeShakeShake( new Vector2( 0, 0 ), 6.5f, true, new Vector2( 0.3f,0.3f ), EEasingType.Linear );
			this.TweenTint( new Color( 1.0f, 1.0f, 1.0f, 0.0f ), Color.white, 2.5f, EEasingType.Linear, 3.0f, true, EEasingType.Linear, 1.0f );
		}

		private void onDeathFXAnimationCompleteEventHandler( TrackEntry trackEntry ) {
			string animationName = trackEntry.Animation.Name;

			// Complete fires for each queued entry, so the animation name picks the step.
			if ( animationName.Equals( DEATH_FX_03 ) ) {
				this.Skeleton.gameObject.SetActive( false );
			} else if ( animationName == DEATH_FX_04 ) {
				this.DeathFX.state.Complete -= this.onDeathFXAnimationCompleteEventHandler;

				this.Actor.EndDespawn();
			}
		}

		public override void LateRun() {
			base.LateRun();

            // Requested by the fire-circle end handler, then cleared so death starts once.
            if ( this.m_playDeath ) {
                this.playDeath();
                this.m_playDeath = false;
            }
            
			// Starts the warning end while the flame thrower is still warning, once per throw,
			// when the timer passes WarningDuration minus the cached animation length. With
			// WarningDuration 2.0 and a 0.5 s animation, it fires once WarningTimer exceeds 1.5,
			// so the end animation finishes around when the warning does, and the flame loop
			// follows.
			if ( this.m_actor.FlameThrower.IsAttacking && !this.m_actor.FlameThrower.IsActivated && !this.m_isPlayingFlameThrowerWarningEnd && this.m_actor.FlameThrower.WarningTimer > this.m_actor.FlameThrower.WarningDuration - this.m_flameThrowerWarningEndAnimationDuration ) {
                this.m_isPlayingFlameThrowerWarningEnd = true;

				PlayAnimation( FLAME_THROWER_WARNING_END_ANIMATION, false );
				AddAnimation( FLAME_THROWER_LOOP_ANIMATION );
			}

			if ( this.m_updateSkeleton ) {
				this.Skeleton.Update( 0 );
				this.m_updateSkeleton = false;
			}
		}

		/// <summary>
		/// The -1 x scale mirrors the skeleton while braking. The block is released by
		/// ClearChargeEnd, and IsPlayingChargeEnd is cleared by the animation end.
		/// </summary>
		public void PlayChargeEnd() {
			this.IsPlayingChargeEnd = true;

			this.Skeleton.transform.localScale = new Vector3( -1.0f, 1.0f, 1.0f );

			this.BrakeFX.SetActive( true );

			this.BlockingAnimationCount++;
			PlayAnimation( CHARGE_END_ANIMATION, false );
		}

		/// <summary>
		/// Called by the charge action when braking finishes. It faces toward x = 0, so at x =
		/// -12.5 the Fox looks right, and it restores the unmirrored scale.
		/// </summary>
		public void ClearChargeEnd() {
			this.BlockingAnimationCount--;
			this.LookingToTheRight = this.LocalPosition.x < 0;
			this.Skeleton.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
		}

		/// <summary>
		/// The recover animation is queued after the jump. Its end clears IsPlayingChargeCollision,
		/// releases the block and refaces the Fox.
		/// </summary>
		public void PlayChargeCollision() {
			this.IsPlayingChargeCollision = true;

			this.BlockingAnimationCount++;
			PlayAnimation( CHARGE_COLLISION_ANIMATION, false );
			AddAnimation( CHARGE_COLLISION_RECOVER_ANIMATION, false );
		}

		/// <summary>
		/// The block is released when either startup animation ends; FoxController starts the
		/// movement at that same point.
		/// </summary>
		public void PlayChargeStartup( float speedFactor ) {
			this.BlockingAnimationCount++;

			PlayAnimation( speedFactor >= this.QuickChargeSpeedFactor ? CHARGE_QUICK_STARTUP_ANIMATION : CHARGE_STARTUP_ANIMATION, false );
		}

		/// <summary>
		/// Called by FoxController when a phase switch begins; the end of this animation releases
		/// the block, and the controller then moves to the next state.
		/// </summary>
		public void PlaySwitchState() {
			this.BlockingAnimationCount++;
			PlayAnimation( SWITCH_STATE_ANIMATION, false );
		}

		protected override void enableFreezeState() {
			base.enableFreezeState();

			this.WarningFX.gameObject.SetActive( false );
		}

		#endregion

		#region AnimationStateHandlers related

		/// <summary>
		/// jumpEnd gives a vertical shake and the stomp FX, and disables the gravity switches if
		/// the last projectile-thrower action asked for it. burst gives a full shake and a one-shot
		/// burst FX whose Complete handler removes itself.
		/// </summary>
		protected override void onAnimationEvent( Spine.TrackEntry trackEntry, Spine.Event e ) {
			base.onAnimationEvent( trackEntry, e );

			if ( e.Data.Name == JUMP_END_EVENT ) {
				CameraShakeAction cameraAction = ActionPool<CameraShakeAction>.GetAction();
				cameraAction.Target		= InSceneSingleton<GameManager>.Singleton.MainCamera;
				cameraAction.Amount		= new Vector2( 0.0f, 1.0f );
				cameraAction.Duration	= 0.3f;
				cameraAction.Start();

				this.StompFX.SetActive( true );

				if ( this.Controller.JumpDisableGravitySwitch ) {
					this.Controller.DisableGravitySwitch();
				}
			} else if ( e.Data.Name == DISABLE_GRAVITY_SWITCH_EVENT ) {
				this.Controller.DisableGravitySwitch();
			} else if ( e.Data.Name == RUN_SMOKE_EVENT ) {
				this.RunSmokeFX.SetActive( true );
			} else if ( e.Data.Name == FALL_SMOKE_EVENT ) {
				this.FallFX.SetActive( true );
			} else if ( e.Data.Name == BURST_EVENT ) {
				CameraShakeAction cameraAction = ActionPool<CameraShakeAction>.GetAction();
				cameraAction.Target		= InSceneSingleton<GameManager>.Singleton.MainCamera;
				cameraAction.Amount		= Vector2.one;
				cameraAction.Duration	= 0.3f;
				cameraAction.Start();

				this.BurstFX.gameObject.SetActive( true );

				this.BurstFX.state.SetAnimation( 0, BURST_FX_ANIMATION, false );
				this.BurstFX.state.Complete	+= this.onBurstAnimationComplete;
			} 
		}

		private void onBurstAnimationComplete( TrackEntry trackEntry ) {
			this.BurstFX.state.Complete	-= this.onBurstAnimationComplete;
			this.BurstFX.gameObject.SetActive( false );
		}

		/// <summary>
		/// Most branches release the block taken by the matching Play method. The charge-end branch
		/// only clears its flag, since ClearChargeEnd releases that block.
		/// </summary>
		protected override void onAnimationEndEventHandler( Spine.TrackEntry trackEntry ) {
			base.onAnimationEndEventHandler( trackEntry );

			string animName = trackEntry.animation.Name;

			if ( animName == FLAME_THROWER_RECOVER_ANIMATION ) {
				this.BlockingAnimationCount--;
			} else if ( animName == FLAME_THROWER_WARNING_ANIMATION ) {
				// The attack may have ended during the warning, so the warning FX starts only if
				// it is still running. Update applies it at once.
				if ( this.m_actor.FlameThrower.IsAttacking ) {
					this.WarningFX.gameObject.SetActive( true );
					this.WarningFX.state.SetAnimation( 0, WARNING_FX_STARTUP_ANIMATION, false );
					this.WarningFX.state.AddAnimation( 0, WARNING_FX_LOOP_ANIMATION, true, 0 );
					this.WarningFX.Update();
				}
			} else if ( animName == FLAME_THROWER_WARNING_END_ANIMATION ) {
				this.WarningFX.gameObject.SetActive( false );
			} else if ( animName == FIRE_CIRCLE_JUMP_ANIMATION || animName == FIRE_CIRCLE_GROUND_ANIMATION ) {
				// Ending the fire-circle attack here leads to the AttackEnd handler releasing its
				// block, and any postponed death is handed to LateRun.
				this.m_actor.CircleFireThrower.EndAttack( false );

                if ( m_playDeathAfterJump ) {
                    m_playDeathAfterJump = false;
                    m_playDeath = true;
                }
			} else if ( animName == CHARGE_STARTUP_ANIMATION || animName == CHARGE_QUICK_STARTUP_ANIMATION || animName == SWITCH_STATE_ANIMATION ) {
				this.BlockingAnimationCount--;
			} else if ( animName == CHARGE_END_ANIMATION ) {
				this.IsPlayingChargeEnd	= false;
			} else if ( animName == CHARGE_COLLISION_RECOVER_ANIMATION ) {
				this.IsPlayingChargeCollision = false;

				this.BlockingAnimationCount--;
				this.LookingToTheRight = this.LocalPosition.x < 0;
				this.m_updateSkeleton = true;
			} else if ( animName == DEATH ) {
				this.playDeathFX();
			}
 		}

		#endregion

	}
}
