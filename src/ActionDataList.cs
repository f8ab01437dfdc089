/*
 * Lets Unity store a list of polymorphic action data. Before serialization each entry is written
 * to its own byte array, and after deserialization each array is read back through the factory
 * into a fresh data object. The byte arrays are what Unity saves; m_data is the live list used at
 * runtime.
 */
using UnityEngine;
using System;
using System.IO;

namespace Pankapu
{
	[Serializable]
	public class ActionDataList : ISerializationCallbackReceiver
	{
		[SerializeField]
		private SerializedActionData[] m_serializedActions = new SerializedActionData[0];
		/// <summary>
		/// Not serialized by Unity; rebuilt from m_serializedActions in OnAfterDeserialize.
		/// </summary>
		protected IAbstractActionData[] m_data = new IAbstractActionData[0];

		public IAbstractActionData this[int index]
		{
			get { return m_data[index]; }
			set { m_data[index] = value; }
		}

		public int Length
		{
			get 
			{
				if (m_data == null)
					return 0;
				return m_data.Length;
			}
		}

		public void OnBeforeSerialize()
		{
			m_serializedActions = new SerializedActionData[m_data.Length];
			for (int i = 0; i < m_data.Length; ++i)
			{
				// Each entry gets its own stream so that one array holds exactly one entry's
				// header and fields, which the factory reads from the start.
				var memoryStream = new MemoryStream();
				var writer = new BinaryWriter(memoryStream);
				m_data[i].Write(writer);

				var serializedData = new SerializedActionData();
				serializedData.Bytes = memoryStream.ToArray();
				m_serializedActions[i] = serializedData;

				memoryStream.Close();
			}
		}

		public void OnAfterDeserialize()
		{
			m_data = new IAbstractActionData[m_serializedActions.Length];
			for (int i = 0; i < m_serializedActions.Length; ++i)
			{
				var serializedData = m_serializedActions[i];

				var memoryStream = new MemoryStream(serializedData.Bytes);
				var reader = new BinaryReader(memoryStream);
				var data = AbstractActionDataFactory.Factory(reader);
				m_data[i] = data;

				memoryStream.Close();
			}
		}

		[Serializable]
		private class SerializedActionData
		{
			public byte[] Bytes;
		}
	}
}
