namespace Pankapu
{
	/// <summary>
	/// Side an actor fights for.
	/// </summary>
	public enum EActorType
	{
		Player,
		Enemy,
	}
}
