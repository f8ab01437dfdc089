/*
 * Drives the boss's Spine animations and effects from attack events, dizziness end, animation
 * events and its own per-frame Run. BlockingAnimationCount rises when a ray, projectile,
 * phase-change, repel or death sequence starts. It falls when the ray or projectile attack ends,
 * or when the phase-change or repel animation ends. A ray attack plays startup and loop, then the
 * end animation on a timer. The projectile attack shows a separate FX skeleton and queues a throw
 * animation whose end ends the thrower's attack. Death runs an FX chain through PlayDeathFX and
 * EndDeathFX, and EndDespawn is called when the final dissolve completes.
 */
using UnityEngine;
using Spine.Unity;

namespace Pankapu {
	public class GangreynBossAnimator : DizzyActorAnimator {
		//**********************************************************

		private GangreynBoss m_actor;
		public BoxCollider2D				RepelCollider;

		[HeaderAttribute("ProjectileFX")]
		public SkeletonAnimation			ProjectileFXSkeleton;
		public GameObject					ProjectileThrowFX;

		[HeaderAttribute("BurstFX")]
		public GameObject					BurstFX;

		[HeaderAttribute("Death")]
		public SkeletonAnimation			DeathFX;

		public const string					RAY_STARTUP_ANIMATION = "OK_ray_01_startup";
		public const string					RAY_LOOP_ANIMATION = "OK_ray_02_loop";
		public const string					RAY_END_ANIMATION = "OK_ray_03_end";
		public const string					PROJECTILE_STARTUP_ANIMATION = "OK_hadoken_01_startup";
		public const string					PROJECTILE_LOOP_ANIMATION = "OK_hadoken_02_loop";
		public const string					PROJECTILE_THROW_ANIMATION = "OK_hadoken_03_throw";
		public const string					PROJECTILE_REPEL_ANIMATION = "OK_hadoken_repell";
		public const string					PHASE_CHANGE_ANIMATION = "OK_phasechange";
		public const string					LOOP_WINGS_CLOTHES_FLAMES_ANIMATION = "OK_loop_wingsClothesFlames";

		public const string					PROJECTILE_FX_STARTUP_ANIMATION = "OK_01_startup";
		public const string					PROJECTILE_FX_LOOP_ANIMATION = "OK_02_loop";

		public float						RayEndPreThrow = 0.3f;
		public float						ProjectilePreRepel = 0.27f;
		public float						DespawnCheckPankapuPosition = 0.5f;

		private ActorAnimator.AnimationInfo [] m_rayAnimations = new ActorAnimator.AnimationInfo[] {
			new ActorAnimator.AnimationInfo(GangreynBossAnimator.RAY_STARTUP_ANIMATION,false,0,0),
			new ActorAnimator.AnimationInfo(GangreynBossAnimator.RAY_LOOP_ANIMATION,true,0,0)
		};
		private bool						m_rayTimerEnabled;
		private float						m_rayTimer;
		private float						m_rayTimerDuration;

		private ActorAnimator.AnimationInfo [] m_projectileAnimations = new ActorAnimator.AnimationInfo[] {
			new ActorAnimator.AnimationInfo(GangreynBossAnimator.PROJECTILE_STARTUP_ANIMATION,false,0,0),
			new ActorAnimator.AnimationInfo(GangreynBossAnimator.PROJECTILE_LOOP_ANIMATION,true,0,0)
		};

		private bool						m_playPhaseChange;
		private bool						m_hasPlayedPhaseChange;

		public const string					BURST_EVENT = "burst";

		private int							m_repelAnimationCount;

		private const string				DEATH_FX_00 = "Gangreyn_00_start";
		private const string				DEATH_FX_01 = "Gangreyn_01_prepop";
		private const string				DEATH_FX_02 = "Gangreyn_02_pop";
		private const string				DEATH_FX_03 = "Gangreyn_03_loop";
		private const string				DEATH_FX_04 = "Gangreyn_04_dissolve";

		//**********************************************************

		#region Main

		//**********************************************************

		protected override void Awake() {
			base.Awake();

			m_actor		= Actor as GangreynBoss;
			// The first skeleton is the body; spawn also sets a looping flames animation on its
			// track 1, so the body animations on track 0 don't replace it.
			Skeleton	= Skeletons[0];
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			m_actor							= null;
			RepelCollider					= null;
			ProjectileFXSkeleton			= null;
			ProjectileThrowFX				= null;
			BurstFX							= null;
			DeathFX							= null;
			m_rayAnimations					= null;
			m_projectileAnimations			= null;
		}

		//**********************************************************

		protected override void OnEnable() {
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart,		EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd,			EventDispatcher.EPriority.Display, onAttackEndEventHandler);
		}

		//**********************************************************

		protected override void OnDisable() {
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart,	EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd,		EventDispatcher.EPriority.Display, onAttackEndEventHandler);
		}
		#endregion

		//**********************************************************

		#region Run

		//**********************************************************

		public override void Run() {
			base.Run();

			if (m_rayTimerEnabled) {
				m_rayTimer += Time.deltaTime;
				// The duration is the ray's WarningDuration minus RayEndPreThrow: with a 2 second
				// warning and the default 0.3, the end animation starts at 1.7 seconds, before the
				// warning is over.
				if (m_rayTimer >= m_rayTimerDuration) {
					PlayAnimation(GangreynBossAnimator.RAY_END_ANIMATION);
					m_rayTimerEnabled = false;
				}
			}

			// The flag is set by endDizziness and consumed on the next Run, so each dizziness end
			// plays the phase change once. m_hasPlayedPhaseChange records that this increment must
			// be undone when that animation ends.
			if (m_playPhaseChange) {
				m_hasPlayedPhaseChange = true;
				m_playPhaseChange = false;
				BlockingAnimationCount++;
				PlayAnimation(GangreynBossAnimator.PHASE_CHANGE_ANIMATION);
			}

			//Repel
			if (m_actor.ProjectileThrower.ProjectileThrowed 
			&&	m_actor.ProjectileThrower.ProjectileThrowed.IsActivated) {
				var proj = m_actor.ProjectileThrower.ProjectileThrowed;

				if (proj.SendBackCount 	< m_actor.SendBackCount) {
					// The aim point is the repel collider's left edge at its vertical centre.
					var difference = new Vector3(RepelCollider.bounds.min.x, RepelCollider.bounds.center.y) - proj.Position;

					// A positive dot product means the projectile is still moving toward that
					// point; once it has passed, no repel is started.
					if (Vector3.Dot(difference, proj.Direction) > 0) {
						// Only the x distance is divided by speed. For example, 2.7 units at speed
						// 10 gives 0.27 seconds, equal to the default ProjectilePreRepel, so the
						// repel fires with a third argument of 0. A check that fires later, with
						// less time left, passes a larger value.
						var timeToImpact = difference.x / proj.Speed;

						if (timeToImpact <= ProjectilePreRepel) {
							// Each trigger adds one to both counters. The animation-end handler
							// takes one from each when a repel animation ends, and only while
							// m_repelAnimationCount is above zero.
							BlockingAnimationCount++;
							m_repelAnimationCount++;
							PlayAnimation(GangreynBossAnimator.PROJECTILE_REPEL_ANIMATION, false, ProjectilePreRepel - timeToImpact);
						}
					}	
				}

			}
		}
		#endregion

		//**********************************************************

		#region Implementation

		//**********************************************************

		//**********************************************************

		protected override void initializeVars() {
			
		}

		//**********************************************************

		protected override void startSpawnImpl(SpawnStartEvent e) {
			base.startSpawnImpl(e);

			Skeleton.state.SetAnimation(1, LOOP_WINGS_CLOTHES_FLAMES_ANIMATION, true);
		}

		//**********************************************************

		protected override void despawnStartImpl(DespawnStartEvent e) {
			base.despawnStartImpl(e);

			// Only for a death despawn: a player below DespawnCheckPankapuPosition is raised to it
			// (with the default, y 0.2 becomes 0.5) after ClearGround is called, then the blocking
			// death animation plays.
			if (e.DespawnID == DESPAWN_ID_DEATH) {
				var pos = Player.Singleton.Position;
				if (pos.y < DespawnCheckPankapuPosition) {
					Player.Singleton.ClearGround();
					pos.y = DespawnCheckPankapuPosition;
					Player.Singleton.Position = pos;
				}

				BlockingAnimationCount++;
				PlayAnimation(DEATH);

			}
		}
			
		//**********************************************************

		public void PlayDeathFX() {
			DeathFX.gameObject.SetActive(true);
			// Start, prepop and pop play once in order, then the fourth animation loops, so the FX
			// stays in that loop until EndDeathFX replaces it.
			DeathFX.state.SetAnimation(0, DEATH_FX_00, false);
			DeathFX.state.AddAnimation(0, DEATH_FX_01, false, 0);
			DeathFX.state.AddAnimation(0, DEATH_FX_02, false, 0);
			DeathFX.state.AddAnimation(0, DEATH_FX_03, true, 0);

			GamePadManager.Singleton.SetVibration(1f, 1f, 6f);
			// A 6 second vibration and a 6.5 second shake run alongside a 2.5 second tint from
			// transparent white to white.
			GameManager.Singleton.MainCamera.ShakeShakeShake(new Vector2(0f,0f), 6.5f, true, new Vector2(0.3f,0.3f), Pankapu.Helper.Math.EEasingType.Linear);
			TweenTint(new Color(1f,1f,1f,0f), Color.white, 2.5f, Pankapu.Helper.Math.EEasingType.Linear, 100000, false,Pankapu.Helper.Math.EEasingType.Linear,0f);
		}

		//**********************************************************

		public void EndDeathFX() {
			// Hides the body skeleton and swaps the FX loop for the one-shot dissolve, then waits
			// for a completion on the FX state.
			Skeleton.gameObject.SetActive(false);
			DeathFX.state.SetAnimation(0, DEATH_FX_04, false);
			DeathFX.state.Complete += new Spine.AnimationState.TrackEntryDelegate(onDeathFXAnimationCompleteEventHandler);
		}
		//**********************************************************

		private void onDeathFXAnimationCompleteEventHandler(Spine.TrackEntry trackEntry) {
			// The handler removes itself first, so any later completion on the FX skeleton does
			// not call EndDespawn a second time.
			DeathFX.state.Complete -= onDeathFXAnimationCompleteEventHandler;

			Actor.EndDespawn();
		}
		//**********************************************************

		protected override void PlayAppropriateAnimationImpl() {
			PlayAnimation(STATIC);	
		}
		#endregion

		//**********************************************************

		#region Events

		//**********************************************************

		private void onAttackStartEventHandler(PankapuEventArgs args){
			var e =args.Event as AttackStartEvent;

			// Only weapons owned by this boss are handled; all six ray weapons share the same
			// animation path.
			if (Actor.Equals(e.Weapon.Owner)) {
				if (	e.Weapon == m_actor.BottomRay
				|| 		e.Weapon == m_actor.TopRay
				|| 		e.Weapon == m_actor.BottomTopRay
				|| 		e.Weapon == m_actor.CrossRay
				|| 		e.Weapon == m_actor.RectRay
				|| 		e.Weapon == m_actor.VerticalRay.Weapon) {
					BlockingAnimationCount++;
					PlayAnimations(m_rayAnimations);

					m_rayTimerEnabled	= true;
					m_rayTimer			= 0;

					// Each ray weapon must carry a GangreynBossRay component, whose
					// WarningDuration sets the timer.
					m_rayTimerDuration	= e.Weapon.GetComponent<GangreynBossRay>().WarningDuration - RayEndPreThrow;
				} else if (e.Weapon == m_actor.ProjectileThrower) {
					ProjectileFXSkeleton.gameObject.SetActive(true);
					ProjectileFXSkeleton.state.SetAnimation(0, GangreynBossAnimator.PROJECTILE_FX_STARTUP_ANIMATION, false);
					ProjectileFXSkeleton.state.AddAnimation(0,  GangreynBossAnimator.PROJECTILE_FX_LOOP_ANIMATION, true, 0f);
					// Updating right after setting the FX animations applies them at once instead
					// of waiting for the skeleton's next update.
					ProjectileFXSkeleton.Update();

					BlockingAnimationCount++;
					PlayAnimations(m_projectileAnimations);

					// The throw animation is queued on track 0 with a delay equal to the thrower's
					// WarningDuration. When it ends, the animation-end handler calls EndAttack on
					// the thrower.
					Skeleton.state.AddAnimation(0, PROJECTILE_THROW_ANIMATION, false, m_actor.ProjectileThrower.WarningDuration);
				} else if (e.Weapon.IsProjectile) {
					var p = e.Weapon as Projectile;
					// When the projectile fired by this thrower starts its own attack, the charge
					// FX is swapped for the throw FX.
					if (p.SourceWeapon == m_actor.ProjectileThrower) {
						ProjectileThrowFX.SetActive(true);
						ProjectileFXSkeleton.gameObject.SetActive(false);
					}
				} 
			}
		}

		//**********************************************************

		private void onAttackEndEventHandler(PankapuEventArgs args){
			var e =args.Event as AttackEndEvent;

			if (Actor.Equals(e.Weapon.Owner)) {
				if (	e.Weapon == m_actor.BottomRay
				|| 		e.Weapon == m_actor.TopRay
				|| 		e.Weapon == m_actor.BottomTopRay
				|| 		e.Weapon == m_actor.CrossRay
				|| 		e.Weapon == m_actor.RectRay
				|| 		e.Weapon == m_actor.VerticalRay.Weapon) {
					
					// Stopping the timer here means a ray that ends early never plays the end
					// animation; the decrement undoes the one made at attack start.
					m_rayTimerEnabled	= false;
					BlockingAnimationCount--;
				} else if (e.Weapon == m_actor.ProjectileThrower) {
					ProjectileFXSkeleton.gameObject.SetActive(false);
					BlockingAnimationCount--;
				}
			} 
		}
		#endregion

		//**********************************************************

		#region Callbacks

		//**********************************************************

		protected override void endDizziness(DizzinnessEndEvent e) {
			base.endDizziness(e);

			// Consumed by Run on the next frame to play the phase-change animation.
			m_playPhaseChange = true;
		}
		//**********************************************************

		protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent(trackEntry, e);

			if (e.Data.Name == BURST_EVENT) {
				BurstFX.SetActive(true);
				// Invoke calls by method name after 0.2 seconds, so renaming burstShake would
				// silently stop the shake.
				Invoke("burstShake", 0.2f);
			}
		}

		//**********************************************************

		private void burstShake() {
			CameraShakeAction shake = ActionPool<CameraShakeAction>.GetAction();
			shake.Target	= GameManager.Singleton.MainCamera;
			shake.Amount	= Vector2.one;
			shake.Duration	= 0.3f;
			shake.Start();
		}
		//**********************************************************

		protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry) {
			base.onAnimationEndEventHandler(trackEntry);

			switch (trackEntry.Animation.Name) {
			case PROJECTILE_THROW_ANIMATION:
				m_actor.ProjectileThrower.EndAttack();
				break;
			case PHASE_CHANGE_ANIMATION:
				// The count is decremented only when the phase change was started from Run; a
				// phase change started any other way leaves the count alone.
				if(m_hasPlayedPhaseChange){
					m_hasPlayedPhaseChange = false;
					BlockingAnimationCount--;
				}
				break;
			case PROJECTILE_REPEL_ANIMATION:
				if (m_repelAnimationCount > 0) {
					m_repelAnimationCount--;
					BlockingAnimationCount--;
				}
				break;
			}
		}
		#endregion
	}
}
