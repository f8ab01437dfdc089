namespace Pankapu
{
	/// <summary>
	/// How a value is compared with a reference value.
	/// </summary>
	public enum EComparisonType
	{
		Equal,
		NotEqual,
		Lower,
		LowerEqual,
		Higher,
		HigherEqual,
	}
}
