// Stand-in for the Spine runtime (spine-csharp): a list whose backing array is exposed as Items.
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
	public class ExposedList<T> : IEnumerable<T>
	{
		public T[] Items = new T[4];
		public int Count;

		public T this[int index] { get { return Items[index]; } set { Items[index] = value; } }

		public void Add(T item)
		{
			EnsureCapacity(Count + 1);
			Items[Count++] = item;
		}

		public void EnsureCapacity(int size)
		{
			if (Items.Length < size) System.Array.Resize(ref Items, System.Math.Max(size, Items.Length * 2));
		}

		public void Clear()
		{
			System.Array.Clear(Items, 0, Items.Length);
			Count = 0;
		}

		/// <summary>
		/// Changes during enumeration are not detected here, unlike spine-csharp, which throws.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++) yield return Items[i];
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
