// Stand-in for the engine (UnityEngine): bit mask of layers, and the project's layer names.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		int m_mask;

		public int value { get { return m_mask; } set { m_mask = value; } }

		public static implicit operator int(LayerMask mask) => mask.m_mask;
		public static implicit operator LayerMask(int mask) => new LayerMask { m_mask = mask };

		// Built-in layers plus the layers the game's code names.
		static readonly Dictionary<int, string> s_names = new Dictionary<int, string>
		{
			{ 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" },
			{ 8, "ObjectNegative" }, { 9, "Position" }, { 10, "Obstacle" }, { 11, "Projectile" }, { 12, "CharacterBodyHit" },
			{ 13, "CharacterWeaponHit" }, { 14, "InGameMenuRTT" }, { 15, "InGameMenuRTTPage" }, { 29, "NegativeBody" }
		};

		public static int NameToLayer(string name)
		{
			foreach (var kv in s_names)
				if (kv.Value == name) return kv.Key;
			return -1;
		}

		public static int GetMask(params string[] names)
		{
			int mask = 0;
			foreach (string n in names)
			{
				int l = NameToLayer(n);
				if (l >= 0) mask |= 1 << l;
			}
			return mask;
		}
	}
}
