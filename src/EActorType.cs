namespace Pankapu
{
	/// <summary>
	/// Side an actor fights for; flags, as a lethal zone's Target masks them.
	/// </summary>
	public enum EActorType
	{
		Player = 1 << 0,
		Enemy = 1 << 1,
	}
}
