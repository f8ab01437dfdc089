namespace Pankapu
{
	/// <summary>
	/// Holder of a group of data conditions, told when every condition of the group is fulfilled.
	/// </summary>
	public interface IDataConditionGroupOwner
	{
		void DataConditionGroupFulfilled(DataConditionGroup group);
	}
}
