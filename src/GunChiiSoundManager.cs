/*
 * Plays this enemy's attack sounds: on AttackStart from a weapon owned by this actor, a projectile
 * weapon triggers ProjectileEmitter and any other weapon triggers SpinEmitter.
 */
using FMODUnity;
using UnityEngine;

namespace Pankapu
{
	public class GunChiiSoundManager : EnemySoundManager<GunChii>
	{
		public FMODUnity.StudioEventEmitter SpinEmitter;
		public FMODUnity.StudioEventEmitter ProjectileEmitter;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			SpinEmitter = null;
			ProjectileEmitter = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent ase = (args.Event as AttackStartEvent);
			// The handler receives AttackStart for every weapon, so events from other owners are
			// ignored.
			if (ase.Weapon.Owner == Actor)
			{
				if (ase.Weapon.IsProjectile)
				{
					ProjectileEmitter.Play();
				}
				else
				{
					SpinEmitter.Play();
				}
			}
		}
	}
}
