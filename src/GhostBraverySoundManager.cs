/*
 * Plays this enemy's sounds from dispatcher events registered at Display priority while enabled:
 * AttackEmitter when a weapon owned by the actor starts an attack, and BlockEmitter when the actor
 * is the target of a hit that was blocked.
 */
using FMODUnity;

namespace Pankapu
{
	public class GhostBraverySoundManager : EnemySoundManager<GhostBravery>
	{
		// *** CONSTANTS
		// *** INSPECTOR
		public StudioEventEmitter AttackEmitter;
		public StudioEventEmitter BlockEmitter;
		// *** MEMBERS
		// *** PROPERTIES
		// *** CONSTRUCTORS
		// *** MONOBEHAVIOUR CALLBACKS
		protected override void OnDestroy()
		{
			base.OnDestroy();
			AttackEmitter = null;
			BlockEmitter = null;
		}
		// *** PUBLIC
		// *** PROTECTED
		protected override void OnEnable()
		{
			base.OnEnable();
			// Registration here and removal in OnDisable use the same event type, priority and
			// handler, so a disabled instance plays nothing.
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, onWeaponHitEventHandler);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, onWeaponHitEventHandler);
		}
		// *** PRIVATE
		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent e = args.Event as AttackStartEvent;
			if(e.Weapon.Owner == Actor)
			{
				AttackEmitter.Play();
			}
		}
		private void onWeaponHitEventHandler(PankapuEventArgs args)
		{
			WeaponHitEvent e = args.Event as WeaponHitEvent;
			// Hits on this actor that were not blocked play nothing here.
			if(e.Target == Actor && e.IsBlocked)
			{
				BlockEmitter.Play();
			}
		}
	}
}
