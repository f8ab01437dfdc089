using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Dictionary that the engine can save: its pairs are copied to a key list and a value list
	/// before saving and rebuilt from them after loading.
	/// </summary>
	[Serializable]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
	{
		[SerializeField]
		private List<TKey> m_keys = new List<TKey>();
		[SerializeField]
		private List<TValue> m_values = new List<TValue>();

		// save the dictionary to lists
		public void OnBeforeSerialize()
		{
			m_keys.Clear();
			m_values.Clear();

			foreach (KeyValuePair<TKey, TValue> kvp in this)
			{
				m_keys.Add(kvp.Key);
				m_values.Add(kvp.Value);
			}
		}

		// load dictionary from lists
		public void OnAfterDeserialize()
		{
			Clear();

			// Uses the shorter list's length; a duplicate key keeps the last value.
			for (int i = 0; i != System.Math.Min(m_keys.Count, m_values.Count); i++)
			{
				this[m_keys[i]] = m_values[i];
			}
		}
	}
}
