namespace Pankapu
{
	/// <summary>
	/// States an actor can be in. Actor counts each state in an array of 6, so every value stays below 6; Burn and Freeze are the names the weapons and the freeze copy use for the same states.
	/// </summary>
	public enum EState
	{
		Burning = 0,
		Freezing = 1,
		VulnerabilityToBravery = 2,
		VulnerabilityToArdour = 3,
		VulnerabilityToFaith = 4,
		Burn = Burning,
		Freeze = Freezing,
	}
}
