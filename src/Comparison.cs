namespace Pankapu
{
	/// <summary>
	/// Generic class for checking comparison between 2 values.
	/// </summary>
	public class Comparison<T> where T : System.IComparable
	{
		/// <summary>
		/// Compare the specified values and operation.
		/// </summary>
		/// <param name="value1">Value of left operand.</param>
		/// <param name="comparison">Operator.</param>
		/// <param name="value2">Value of right operand.</param>
		public static bool Compare(T value1, EComparisonType comparison, T value2)
		{
			// Any IComparable works here; a null value1 throws when CompareTo is called.
			switch (comparison)
			{
			case EComparisonType.Lower: 
				return value1.CompareTo(value2) < 0;
			case EComparisonType.LowerEqual: 
				return value1.CompareTo(value2) <= 0;
			case EComparisonType.Equal: 
				return value1.CompareTo(value2) == 0;
			case EComparisonType.NotEqual: 
				return value1.CompareTo(value2) != 0;
			case EComparisonType.Higher: 
				return value1.CompareTo(value2) > 0;
			case EComparisonType.HigherEqual: 
				return value1.CompareTo(value2) >= 0;
			default:
				// An undefined enum value raises this exception rather than returning false.
				throw new System.ArgumentOutOfRangeException("comparison");
			}
		}
	}
}
