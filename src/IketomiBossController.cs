/*
 * Controls the boss's final phase. After DelayAfterSpawn, compute fires the Laser. Laser
 * activation starts the thrower's area shooting. Once the laser is active and area shooting has
 * stopped, EndProjectileDuration later the laser is ended, auto-shoot starts and StompDialog is
 * shown. When the laser's attack ends, the delay restarts with DelayBetweenAttack. A BraveryRodeo
 * attack while the dialog is visible, with the player's z-rotation more than 100° from the boss's,
 * starts the stomp: after StompCutsceneDelay it plays the cutscene, catches DeathMytholith, sets
 * DeathVar and ends the level.
 */
using UnityEngine;

namespace Pankapu
{
	public class IketomiBossController : ActorController
	{
		#region Variables

		public float DelayAfterSpawn = 5f;
		public float DelayBetweenAttack = 10f;
		public float AttackDuration = 15f;
		public float ProjectileStartInterval = 3f;
		public float ProjectileEndInterval = 2f;
		public float EndProjectileDuration = 3f;

		public GameObject StompDialog;
		public float StompCutsceneDelay = 0.1f;

		private IketomiBoss m_actor;
		/// <summary>
		/// Delay before the next laser use; its length is DelayAfterSpawn at first and
		/// DelayBetweenAttack after each laser end.
		/// </summary>
		private bool m_delayTimerEnabled;
		private float m_delayTimerProgress;
		private float m_delayDuration;

		/// <summary>
		/// Countdown from the end of area shooting to the laser being ended and the stomp window
		/// opening.
		/// </summary>
		private bool m_endProjectileTimerEnabled;
		private float m_endProjectileTimer;

		[Header( "On Death" )]
		public MytholithData DeathMytholith;
		[GameDataVar( GameDataVarList.Var.EType.Bool )]
		public string DeathVar;

		/// <summary>
		/// Once set, compute only runs the stomp branch.
		/// </summary>
		private bool m_stompEnabled;
		private float m_stompTimer;
		private CutSceneAction m_stompCutscene;
		#endregion


		#region MonoBehaviour methods

		protected override void Awake()
		{
			base.Awake();

			this.m_actor = this.Target as IketomiBoss;
			this.m_delayTimerEnabled = true;
			this.m_delayTimerProgress = 0f;
			this.m_delayDuration = this.DelayAfterSpawn;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			this.StompDialog = null;
			this.DeathMytholith = null;
			this.m_actor = null;
			this.m_stompCutscene = null;
		}
		#endregion


		#region ActorController methods

		protected override void initializeVars()
		{
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler( EEventType.WeaponActivation, EventDispatcher.EPriority.Condition, onWeaponActivationEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler );
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			if( this.m_stompCutscene != null )
			{
				this.m_stompCutscene.Stop();
			}

			EventDispatcher.Singleton.removeEventHandler( EEventType.WeaponActivation, EventDispatcher.EPriority.Condition, onWeaponActivationEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler );
		}

		protected override void compute( float deltaTime )
		{
			if( this.m_stompEnabled )
			{
				this.m_stompTimer += deltaTime;
				// The null check makes the cutscene, mytholith catch, death flag and level end run
				// only once, even though the timer keeps counting.
				if( this.m_stompTimer >= this.StompCutsceneDelay && this.m_stompCutscene == null )
				{
					this.m_stompCutscene = new CutSceneAction();
					this.m_stompCutscene.DisableForcedZoomAtEnd = false;
					this.m_stompCutscene.Start();

					var mytholithCatchAction = ActionPool<MytholithCatchAction>.GetAction();
					mytholithCatchAction.Mytholith = this.DeathMytholith;
					mytholithCatchAction.Start();

					GameDataManager.Singleton.CurrentData.SetBoolVariable( this.DeathVar, true );

					var LevelEndAction = ActionPool<LevelEndAction>.GetAction();
					LevelEndAction.DespawnType = EndPoint.EDespawnType.Undefined;
					LevelEndAction.EndReason = ELevelEndReason.EndReached;
					LevelEndAction.EndType = ELevelEndType.EndLevel;
					LevelEndAction.NextPart = -1;
					LevelEndAction.EntryPoint = -1;
					LevelEndAction.ForceNextScene = true;
					LevelEndAction.ForceNextSceneName = "C04_L10_IketomiEnd";
					LevelEndAction.Start();
				}

				// Returning here stops all laser and projectile logic once the stomp has begun.
				return;
			}

			if( this.m_delayTimerEnabled )
			{
				this.m_delayTimerProgress += deltaTime;
				if( this.m_delayTimerProgress > this.m_delayDuration )
				{
					this.m_delayTimerEnabled = false;
				}
			}

			if( this.m_endProjectileTimerEnabled )
			{
				this.m_endProjectileTimer += deltaTime;
				// The check is strictly greater than, so with the default 3 s the switch happens
				// on the first frame past 3 s.
				if( this.m_endProjectileTimer > this.EndProjectileDuration )
				{
					this.m_endProjectileTimerEnabled = false;
					this.m_actor.Laser.EndAttack( false );
					this.m_actor.ProjectileThrower.StartAutoShoot( offset: 1, projectileCount: 1, interval: 0.4f );
					this.StompDialog.SetActive( true );
				}
			}

			// This runs on every frame where the delay is over and the laser is not attacking; it
			// also hides the dialog, which closes the stomp window.
			if( !this.m_actor.Laser.IsAttacking && !m_delayTimerEnabled )
			{
				this.m_actor.ProjectileThrower.EndAutoShoot();
				this.StompDialog.SetActive( false );
				this.m_actor.Laser.Use();
			}

			// The timer flag keeps this from restarting the countdown on every frame while the
			// laser stays active.
			if( this.m_actor.Laser.IsActivated && !this.m_actor.ProjectileThrower.AreaShootEnabled && !this.m_endProjectileTimerEnabled )
			{
				this.m_endProjectileTimerEnabled = true;
				this.m_endProjectileTimer = 0f;
			}
		}
		#endregion


		#region Events

		private void onAttackStartEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as AttackStartEvent;

			// The stomp counts only while StompDialog is visible.
			if( this.StompDialog.activeSelf && e.Weapon.WeaponID == EWeaponID.BraveryRodeo )
			{
				// DeltaAngle gives the shortest signed difference; for example, with the boss at
				// 0°, a player at 170° passes, while one at 90° or -90° does not.
				if( Mathf.Abs( Mathf.DeltaAngle( this.EulerAngles.z, Player.Singleton.EulerAngles.z ) ) > 100f )
				{
					this.m_stompEnabled = true;
				}
			}
		}

		private void onAttackEndEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as AttackEndEvent;

			if( e.Weapon == this.m_actor.Laser )
			{
				this.m_delayTimerEnabled = true;
				this.m_delayTimerProgress = 0f;
				// From now on the gap between lasers uses DelayBetweenAttack instead of
				// DelayAfterSpawn.
				this.m_delayDuration = this.DelayBetweenAttack;
				this.m_actor.ProjectileThrower.EndAreaShoot();
			}
		}

		private void onWeaponActivationEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as WeaponActivationEvent;

			if( e.Weapon == this.m_actor.Laser )
			{
				// The thrower's rotation is reset before area shooting so each volley starts from
				// the same orientation.
				this.m_actor.ProjectileThrower.EulerAngles = Vector3.zero;
				this.m_actor.ProjectileThrower.StartAreaShoot( this.ProjectileStartInterval, this.ProjectileEndInterval, this.AttackDuration );
			}
		}
		#endregion
	}
}
