/*
 * Plays this enemy's sounds from dispatcher events at Condition priority: the attack sound for its
 * non-projectile attacks, the teleport-in sound when its spawn uses the teleport ID, and the
 * teleport-out sound when its despawn does. The spawn and despawn handlers override the base
 * handlers and call them first, so the base handling runs before the teleport check.
 */
using FMODUnity;

namespace Pankapu
{
	public class GhostFaithSoundManager : EnemySoundManager<GhostFaith>
	{
		// *** CONSTANTS
		// *** INSPECTOR
		public StudioEventEmitter AttackEmitter;
		public StudioEventEmitter TeleportInEmitter;
		public StudioEventEmitter TeleportOutEmitter;
		// *** MEMBERS
		// *** PROPERTIES
		// *** CONSTRUCTORS
		// *** MONOBEHAVIOUR CALLBACKS
		protected override void OnDestroy()
		{
			base.OnDestroy();
			AttackEmitter = null;
			TeleportInEmitter = null;
			TeleportOutEmitter = null;
		}
		// *** PUBLIC
		// *** PROTECTED
		protected override void OnEnable()
		{
			base.OnEnable();
			// Handlers are removed in OnDisable with the same type, priority and method, so a
			// disabled manager hears no events.
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}
		// *** PRIVATE
		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent e = args.Event as AttackStartEvent;
			// Projectile attacks play nothing here.
			if(e.Weapon.Owner == Actor && !e.Weapon.IsProjectile)
			{
				AttackEmitter.Play();
			}
		}
		protected override void onSpawnStartEventHandler(PankapuEventArgs args)
		{
			base.onSpawnStartEventHandler(args);
			SpawnStartEvent e = args.Event as SpawnStartEvent;
			// Only the teleport spawn ID matches; spawns with other IDs get only the base
			// handling.
			if(e.Target == Actor && e.SpawnID == GhostFaithAnimator.SPAWN_ID_TELEPORT)
			{
				TeleportInEmitter.Play();
			}
		}
		protected override void onDespawnStartEventHandler(PankapuEventArgs args)
		{
			base.onDespawnStartEventHandler(args);
			DespawnStartEvent e = args.Event as DespawnStartEvent;
			if(e.Target == Actor && e.DespawnID == GhostFaithAnimator.DESPAWN_ID_TELEPORT)
			{
				TeleportOutEmitter.Play();
			}
		}
	}
}
