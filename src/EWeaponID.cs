/*
 * Names each weapon of the main character, one member per weapon, prefixed by aegis (Ardour,
 * Bravery, Faith); values are implicit, so they follow declaration order from 0.
 */
namespace Pankapu
{
	/// <summary>
	/// Identifies a weapon of the main character.
	/// </summary>
	public enum EWeaponID
	{
		ArdourBowAir,
		ArdourBowAirInyan,
		ArdourBowGround,
		ArdourBowGroundInyan,
		ArdourBowLaserAir,
		ArdourBowLaserGround,
		ArdourBowProjectileIynan,
		ArdourChargedBow,
		ArdourProximityMine,
		ArdourSpecialAir,
		ArdourSpecialAirInyan,
		ArdourSuwataProximityMine,
		ArdourSuwataProximityMineThrower,
		BraveryExplosion,
		BraveryInyanLaserBeam,
		BraveryInyanMine,
		BraveryInyanMineThrower,
		BraveryInyanRodeoCrystalThrower,
		BraveryRodeo,
		BraverySuwataSatellite,
		BraverySwordAir,
		BraverySwordGround,
		BraverySwordThrow,
		FaithSpecialGroundWeaponProjectile,
	}
}
