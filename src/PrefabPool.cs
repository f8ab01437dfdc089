using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Pool of copies of a prefab (an object or one of its components). Copies are made inactive; GetObject
	/// hands out one that is inactive (the caller activates it) and a copy comes back to the pool by being
	/// deactivated. When every copy is out, a growable pool makes a new one, otherwise the oldest is reused.
	/// </summary>
	public abstract class PrefabPool<T> where T : Object
	{
		#region Fields

		private T m_prefab;
		private bool m_growable;
		private Transform m_parent;
		private int m_nextReused;

		#endregion

		#region Properties

		public List<T> Items { get; private set; }

		#endregion

		#region Constructors

		protected PrefabPool(T prefab, int count, bool growable, Transform parent)
		{
			m_prefab = prefab;
			m_growable = growable;
			m_parent = parent;
			Items = new List<T>(Mathf.Max(0, count));

			for (int i = 0; i < count; i++)
			{
				createItem();
			}
		}

		#endregion

		#region Methods

		public T GetObject()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				T item = Items[i];
				if (item && !GetGameObject(item).activeSelf)
				{
					return item;
				}
			}

			if (m_growable || Items.Count == 0)
			{
				return createItem();
			}

			// Every copy is out and the pool may not grow: the oldest handed out is taken back.
			T reused = Items[m_nextReused % Items.Count];
			m_nextReused++;
			GetGameObject(reused).SetActive(false);
			return reused;
		}

		/// <summary>Destroys every copy; the pool is empty afterwards.</summary>
		public void Destroy()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i])
				{
					Object.Destroy(GetGameObject(Items[i]));
				}
			}
			Items.Clear();
		}

		/// <summary>The object a copy is or belongs to.</summary>
		protected abstract GameObject GetGameObject(T item);

		private T createItem()
		{
			T item = Object.Instantiate(m_prefab);
			GetGameObject(item).SetActive(false);
			if (m_parent)
			{
				GetGameObject(item).transform.SetParent(m_parent, false);
			}
			Items.Add(item);
			return item;
		}

		#endregion
	}
}
