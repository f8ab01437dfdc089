using System;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Grid of Rows by Cols items stored row after row in Items, so the item below index i is at
	/// i + Cols. Length counts the cells of the grid that Items holds.
	/// </summary>
	[Serializable]
	public class MultidimensionalArray<T>
	{
		public int Cols = 1;
		public int Rows = 1;
		public T[] Items = new T[0];

		public int Length
		{
			get { return Mathf.Min(Items.Length, Rows * Cols); }
		}

		public T this[int index]
		{
			get { return Items[index]; }
			set { Items[index] = value; }
		}

		/// <summary>Index of the element in Items, or -1.</summary>
		public int GetElementIndex(T element)
		{
			return Array.IndexOf(Items, element);
		}
	}
}
