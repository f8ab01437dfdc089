namespace Pankapu
{
	/// <summary>
	/// Kind of a loot.
	/// </summary>
	public enum ELootType
	{
		Feature,
		Lutanite,
		LutaniteFragment,
		Mudjin,
		Nagito,
		Nebula,
		KeyObject,
		Animyth,
		Forge,
	}
}
