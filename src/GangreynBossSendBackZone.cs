/*
 * Returns a player-owned boss projectile to the boss when it enters this trigger, up to the boss's
 * SendBackCount times per shot.
 */
using UnityEngine;

namespace Pankapu
{
	public class GangreynBossSendBackZone : MonoBehaviour
	{
		public GangreynBoss Target;

		private void OnDestroy()
		{
			Target = null;
		}

		private void OnTriggerEnter2D(Collider2D collider)
		{
			WeaponCollider weaponCollider;
			if (Pankapu.Helper.ColliderUtils.TryGetWeaponCollider(collider, out weaponCollider))
			{
				var projectile = weaponCollider.Weapon as GangreynBossProjectile;
				if (projectile && projectile.Owner != Target)
				{
					// The post-increment compares the old count: with a limit of 2, the first two
					// entries return the shot, and later entries only raise the counter.
					if (projectile.SendBackCount++ < Target.SendBackCount)
					{
						var action = ActionPool<ProjectileSendBackAction>.GetAction();
						action.Weapon = projectile;
						action.SendBackSource = Target;
						action.Start();
					}
				}
			}
		}
	}
}
