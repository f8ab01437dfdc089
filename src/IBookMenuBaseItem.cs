namespace Pankapu
{
	/// <summary>
	/// An item of a book menu list, whose list picks the background matching its place in a row.
	/// </summary>
	public interface IBookMenuBaseItem
	{
		EBookMenuBaseItemImageType ImageType { get; set; }
		bool VisibleIfNoData { get; }
	}
}
