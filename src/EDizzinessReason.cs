namespace Pankapu
{
	/// <summary>
	/// Why an actor became dizzy.
	/// </summary>
	public enum EDizzinessReason
	{
		Undefined,
		ActorHit,
		AttackHit,
		Dodge,
		FootStomp,
		LethalZone,
		Lit,
	}
}
