using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// What a stone of destiny shows: its hologram, the kind of stone (which body it has) and its
	/// name and text, also in Chinese.
	/// </summary>
	public class StoneOfDestinyData : ScriptableObject
	{
		#region Inner Types

		/// <summary>Kind of stone; the value is the index of its body sprite.</summary>
		public enum EType
		{
			Default,
		}

		#endregion

		public EType Type = EType.Default;
		public Sprite Visual;
		public string Name;
		public string Text;
		public string ChineseName;
		public string ChineseText;
	}
}
