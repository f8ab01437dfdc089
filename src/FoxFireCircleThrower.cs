/*
 * A throwing weapon that releases its fire-circle projectile when its animation emits the
 * colliderActive event during an attack. The projectile starts at the weapon's position and
 * facing, and Jump and Quick are set by the Fox's projectile-thrower action before Use.
 */
using Spine;

namespace Pankapu {
	public class FoxFireCircleThrower : ThrowingWeapon {
		
		public float ProjectileSpeed		=	8.0f;
		public float ProjectileQuickSpeed	=	16.0f;

		public bool Jump { get; set; }
		public bool Quick { get; set; }

		public override void InitializeProjectile( Projectile projectile, float timeElapsedSinceThrow, int index ) {
			FoxCircleThrowerProjectile fireCircleProjectile	=	projectile as FoxCircleThrowerProjectile;

			fireCircleProjectile.Position			= this.Position;
			fireCircleProjectile.LookingToTheRight	= this.LookingToTheRight;
			
			// Quick selects the 16 speed, otherwise 8.
			fireCircleProjectile.Speed	=	this.Quick ? ProjectileQuickSpeed : ProjectileSpeed;
		}

		protected override void onAnimationEvent( TrackEntry trackEntry, Event e ) {
			base.onAnimationEvent( trackEntry, e );

			// Events arriving outside an attack throw nothing.
			if ( IsAttacking && e.Data.Name == "colliderActive" ) {
				ThrowProjectile( 0 );
			}
		}
	
	}
}
