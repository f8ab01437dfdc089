using System.Collections.Generic;

namespace Pankapu
{
	/// <summary>
	/// List of reference types with reference-equality overlap tests.
	/// </summary>
	public class CustomList<T> : List<T> where T : class
	{
		public CustomList() : base()
		{}

		public CustomList(IEnumerable<T> collection)
			: base(collection)
		{
		}

		/// <summary>
		/// Intersect the specified otherList and returns whether the other list and this one share anything in common or not.
		/// </summary>
		/// <param name="otherList">Other list.</param>
		public bool Intersect(List<T> otherList)
		{
			// Nested scan costs Count times otherList.Count; true at the first shared reference,
			// false when either list is empty.
			for (int i = 0; i < this.Count; i++)
				for (int j = 0; j < otherList.Count; j++)
					if (this [i] == otherList [j])
						return true;

			return false;
		}

		/// <summary>
		/// Intersect the specified otherList and returns whether the other list and this one share anything in common or not.
		/// </summary>
		/// <typeparam name="T2">The type of the other list's items.</typeparam>
		/// <param name="otherList">Other list.</param>
		public bool Intersect<T2>(List<T2> otherList) where T2 : class
		{
			for (int i = 0; i < this.Count; i++)
				for (int j = 0; j < otherList.Count; j++)
					if ((object)this [i] == (object)otherList [j])
						return true;

			return false;
		}
	}
}
