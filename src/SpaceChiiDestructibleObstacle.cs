/*
 * The obstacle counts down hits from player-owned weapons. On the hit that reaches zero, it
 * disables its collider, hides its body and activates the explosion. When the explosion raises
 * Disabled, the whole object is deactivated.
 */
namespace Pankapu
{
	///<summary> Destructible disc of Space Chii (with health points) </summary>
	public class SpaceChiiDestructibleObstacle : HitableObstacle
	{
		public UnityEngine.GameObject Body;
		public AnimatorController Explosion;
		public int HitBeforeExplosion = 1;

		protected override void Awake()
		{
			base.Awake();
			this.Explosion.Disabled += onExplosionDisabledEventHandler;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			this.Body = null;

			if(this.Explosion)
			{
				this.Explosion.Disabled -= onExplosionDisabledEventHandler;
			}
			this.Explosion = null;
		}

		protected override void Hit(WeaponHitEvent e)
		{
			if(e.Weapon.Owner.ActorType == EActorType.Player)
			{
				// With the default of 1, the first player hit explodes it. A start value of 0 or
				// less goes negative and never reaches 0.
				if(--this.HitBeforeExplosion == 0)
				{
					this.Collider.enabled = false;
					this.Body.SetActive(false);
					this.Explosion.gameObject.SetActive(true);
				}
			}
		}

		private void onExplosionDisabledEventHandler(object sender, System.EventArgs e)
		{
			this.gameObject.SetActive(false);
		}
	}
}
