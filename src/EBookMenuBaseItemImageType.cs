namespace Pankapu
{
	/// <summary>
	/// Which background image a book menu item shows, from its place in a list.
	/// </summary>
	public enum EBookMenuBaseItemImageType
	{
		Middle,
		SideLeft,
		SideLeftEnd,
		SideRight,
	}
}
