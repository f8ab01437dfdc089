namespace Pankapu
{
	/// <summary>
	/// How a modifier is applied to a value.
	/// </summary>
	public enum EOperationType
	{
		Set,
		Add,
		AddPercent,
		AddPercentRelativeToMaxValue,
	}
}
