namespace Pankapu
{
	/// <summary>
	/// Why a feature (life, action, damage or resistance points) changed.
	/// </summary>
	public enum EFeatureChangeReason
	{
		Undefined,
		ActorHit,
		ActorKilled,
		Anima,
		AttackHit,
		AttackLaunch,
		Checkpoint,
		Crushed,
		Dodge,
		LethalZone,
		Loot,
		Lutanite,
		LutaniteFragment,
		Nagito,
		Quicksand,
		Respawn,
		SadhilSeed,
		Steal,
		Suicide,
		ThreatClear,
	}
}
