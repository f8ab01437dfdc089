namespace Pankapu
{
	/// <summary>
	/// Holder of data conditions, told to re-check whenever one of them is recomputed.
	/// </summary>
	public interface IDataConditionOwner
	{
		void Check();
	}
}
