// Stand-in for the CinemaDirector plug-in (cutscene player): items whose changes the cutscene can undo, and the saved values it restores.
using System.Reflection;
using UnityEngine;

namespace CinemaDirector
{
	public enum RevertMode
	{
		Revert,
		Finalize
	}

	public interface IRevertable
	{
		RevertMode EditorRevertMode { get; set; }
		RevertMode RuntimeRevertMode { get; set; }
		Helpers.RevertInfo[] CacheState();
	}
}

namespace CinemaDirector.Helpers
{
	/// <summary>A field or property value of an object, saved so that Revert can write it back.</summary>
	public class RevertInfo
	{
		private readonly object m_instance;
		private readonly string m_memberName;
		private readonly object m_value;

		public RevertInfo(MonoBehaviour monoBehaviour, object obj, string memberName, object value)
		{
			m_instance = obj;
			m_memberName = memberName;
			m_value = value;
		}

		public void Revert()
		{
			if (m_instance == null)
			{
				return;
			}
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			PropertyInfo property = m_instance.GetType().GetProperty(m_memberName, flags);
			if (property != null)
			{
				property.SetValue(m_instance, m_value);
				return;
			}
			FieldInfo field = m_instance.GetType().GetField(m_memberName, flags);
			if (field != null)
			{
				field.SetValue(m_instance, m_value);
			}
		}
	}
}
