/*
 * Plays this enemy's spawn, despawn, death and attack animations and ends each spawn or despawn
 * when its effect signals completion. Teleport spawns and despawns run the TeleportTarget or
 * TeleportSource effect and wait for its first event, invoked spawns hide the body until the spawn
 * effect shows it, and death plays DEATH and then runs DeathFX until FXEnd. Attack start and end
 * events from the actor's non-projectile weapons raise and lower BlockingAnimationCount, and the
 * end of an attack animation closes the matching ground or air weapon attack.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

namespace Pankapu
{
    public class GhostFaithAnimator : GravityActorAnimator
    {
        /// <summary>
        /// The spawn and despawn IDs share the same text but are compared against different event
        /// fields.
        /// </summary>
        public const string SPAWN_ID_TELEPORT = "Teleport";
		public const string DESPAWN_ID_TELEPORT = "Teleport";

		// *** INSPECTOR
		public AnimatorController TeleportSource;
		public AnimatorController TeleportTarget;
		public Vector3 SpawnFxScale = Vector3.one;
		public DeathFX DeathFX;
		[Header("SpawnFX")]
		public Transform SpawnFxPosition;

		/// <summary>
		/// Held only between an invoked spawn starting and its DisplayBody event.
		/// </summary>
		private EnemySpawnFx m_spawnFx; //currently spawning effect
		private GhostFaith m_actor;

		protected override void Awake()
		{
			base.Awake();
            // Only the first skeleton's renderer is used to hide and show the body.
            Skeleton = Skeletons[0];
			m_actor = Actor as GhostFaith;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
            TeleportSource = null;
            TeleportTarget = null;
            DeathFX = null;
			SpawnFxPosition = null;
			m_spawnFx = null;
			m_actor = null;
		}
        protected override void initializeVars()
        {
			base.initializeVars();
        }

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler); 
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler); 
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler); 
		}

		protected override void startSpawnImpl(SpawnStartEvent e)
		{
			base.startSpawnImpl(e);
			if(e.SpawnID == SPAWN_ID_TELEPORT)
			{
				TeleportTarget.OnEvent += onTeleportTargetEvent;
				// Deactivating and then reactivating makes the effect's OnEnable run again even if
				// it was still active from an earlier teleport.
				TeleportTarget.gameObject.SetActive(false);
				TeleportTarget.gameObject.SetActive(true);
			}
			else if(e.SpawnID == SPAWN_ID_INVOKED)
			{
				Skeleton.gameObject.GetComponent<MeshRenderer>().enabled = false;
				m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
				m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
				m_spawnFx.gameObject.SetActive(true);
			}
			else //by default
			{
				Skeleton.gameObject.GetComponent<MeshRenderer>().enabled = true;
			}
		}

		private void onTeleportTargetEvent(AnimatorController sender, AnimatorController.AnimatorEvent e)
		{
			// Handlers unsubscribe on their first call, so one teleport's event does not end a
			// later spawn.
			TeleportTarget.OnEvent -= onTeleportTargetEvent;
			Actor.EndSpawn();
		}
		private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
		{
			m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
			m_spawnFx = null;
			Skeleton.gameObject.GetComponent<MeshRenderer>().enabled = true;
			Actor.EndSpawn();
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			base.despawnStartImpl(e);
            if(e.DespawnID == DESPAWN_ID_DEATH)
            {
                BlockingAnimationCount++;
                PlayAnimation(DEATH);
            }
			else if(e.DespawnID == DESPAWN_ID_TELEPORT)
			{
				TeleportSource.OnEvent += onTeleportSourceEvent;
				TeleportSource.gameObject.SetActive(false);
				TeleportSource.gameObject.SetActive(true);
			}
		}

		private void OnDeathFXHideBodyventHandler(object sender, System.EventArgs args)
		{
			DeathFX.HideBody -= OnDeathFXHideBodyventHandler;
			Skeleton.gameObject.GetComponent<MeshRenderer>().enabled = false;
		}

		private void OnDeathFXEndEventHandler(object sender, System.EventArgs args)
		{
			DeathFX.FXEnd -= OnDeathFXEndEventHandler;
			Actor.EndDespawn();
		}

		private void onTeleportSourceEvent(AnimatorController sender, AnimatorController.AnimatorEvent e)
		{
			TeleportSource.OnEvent -= onTeleportSourceEvent;
			Actor.EndDespawn();
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent e = args.Event as AttackStartEvent;
			// Projectile weapons get no attack animation and no count change, matching the check
			// in onAttackEndEventHandler.
			if(e.Weapon.Owner == Actor && !e.Weapon.IsProjectile)
			{
				BlockingAnimationCount++;
				PlayBaseAttack(e.AttackId, e.Combo, !Actor.IsGrounded);
			}
		}
		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent e = args.Event as AttackEndEvent;
			if(e.Weapon.Owner == Actor && !e.Weapon.IsProjectile)
			{
				BlockingAnimationCount--;
			}
		}

		protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);
			string name = trackEntry.Animation.Name;
            if(name == DEATH)
            {
                // DeathFX starts only once the DEATH animation has finished; HideBody hides the
                // mesh and FXEnd ends the despawn.
                DeathFX.HideBody += OnDeathFXHideBodyventHandler;
                DeathFX.FXEnd += OnDeathFXEndEventHandler;
                DeathFX.gameObject.SetActive(true);
            }
			else if(name == RESPAWN)
			{
				Actor.EndSpawn();
			}
			else if(name.StartsWith(ATTACK_PREFIX) && m_actor.GroundWeapon.IsAttacking)
			{
				m_actor.GroundWeapon.EndAttackById(GetBaseAttackId());
			}
			else if(name.StartsWith(ATTACK_AIR_PREFIX) && m_actor.AirWeapon.IsAttacking)
			{
				m_actor.AirWeapon.EndAttackById(GetBaseAttackId(true));
			}
		}
    }
}
