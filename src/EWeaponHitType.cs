namespace Pankapu
{
	/// <summary>
	/// What a weapon hit.
	/// </summary>
	public enum EWeaponHitType
	{
		Actor,
		HitableObstacle,
		Obstacle,
		Projectile,
		Slash,
	}
}
