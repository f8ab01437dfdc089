// Stand-in for InControl (input devices): binding sources (keys of the engine's Input, controls of the active device).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace InControl
{
	public abstract class BindingSource : IEquatable<BindingSource>
	{
		public abstract string Name { get; }
		public abstract BindingSourceType BindingSourceType { get; }

		/// <summary>Value now, or at the previous frame when previous is true.</summary>
		internal abstract float GetValue(bool previous);
		/// <summary>
		/// Saved as a text such as "Key:..." or "Device:..." in this stub and read back by Load,
		/// unlike InControl, which writes and reads bindings with a BinaryWriter and BinaryReader.
		/// </summary>
		internal abstract string Save();

		internal static BindingSource Load(string text)
		{
			int colon = text.IndexOf(':');
			if (colon < 0) return null;
			string kind = text.Substring(0, colon), value = text.Substring(colon + 1);
			if (kind == "Key") return KeyCombo.TryParse(value, out var combo) ? new KeyBindingSource(combo) : null;
			if (kind == "Device" && Enum.TryParse(value, out InputControlType control)) return new DeviceBindingSource(control);
			return null;
		}

		public abstract bool Equals(BindingSource other);
		public override bool Equals(object obj) { return Equals(obj as BindingSource); }
		public override int GetHashCode() { return Save().GetHashCode(); }
		public static bool operator ==(BindingSource a, BindingSource b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b)); }
		public static bool operator !=(BindingSource a, BindingSource b) { return !(a == b); }
		public override string ToString() { return Name; }
	}

	/// <summary>One key or a key held with others (all must be held).</summary>
	public struct KeyCombo : IEquatable<KeyCombo>
	{
		private static Dictionary<Key, KeyCode[]> s_codes;
		private Key[] m_keys;

		public KeyCombo(params Key[] keys) { m_keys = keys == null ? new Key[0] : (Key[])keys.Clone(); }

		private int IncludeCount { get { return m_keys == null ? 0 : m_keys.Length; } }

		public string Name
		{
			get
			{
				var sb = new StringBuilder();
				for (int i = 0; i < IncludeCount; i++)
				{
					if (i > 0) sb.Append(" + ");
					sb.Append(KeyName(m_keys[i]));
				}
				return sb.ToString();
			}
		}

		internal bool IsHeld(bool previous)
		{
			if (IncludeCount == 0) return false;
			foreach (Key key in m_keys)
				if (!IsKeyHeld(key, previous)) return false;
			return true;
		}

		internal static bool IsKeyHeld(Key key, bool previous)
		{
			foreach (KeyCode code in Codes(key))
			{
				// The previous frame's state follows from this frame's: held and not just down, or just released.
				bool held = previous ? (UnityEngine.Input.GetKey(code) && !UnityEngine.Input.GetKeyDown(code)) || UnityEngine.Input.GetKeyUp(code) : UnityEngine.Input.GetKey(code);
				if (held) return true;
			}
			return false;
		}

		internal static bool IsKeyDown(Key key)
		{
			foreach (KeyCode code in Codes(key))
				if (UnityEngine.Input.GetKeyDown(code)) return true;
			return false;
		}

		/// <summary>The engine key codes of a key: the same name, except digits, pad keys and the either-side modifiers.</summary>
		internal static KeyCode[] Codes(Key key)
		{
			if (s_codes == null)
			{
				var codes = new Dictionary<Key, KeyCode[]>();
				foreach (Key k in Enum.GetValues(typeof(Key)))
				{
					string n = k.ToString();
					string[] names;
					if (k == Key.Shift || k == Key.Alt || k == Key.Command || k == Key.Control) names = new[] { "Left" + n, "Right" + n };
					else if (n.Length == 4 && n.StartsWith("Key")) names = new[] { "Alpha" + n[3] };
					else if (n.StartsWith("Pad")) names = new[] { "Keypad" + n.Substring(3) };
					else names = new[] { n };
					var list = new List<KeyCode>();
					foreach (string name in names)
						if (k != Key.None && Enum.TryParse(name, true, out KeyCode code)) list.Add(code);
					codes[k] = list.ToArray();
				}
				s_codes = codes;
			}
			return s_codes[key];
		}

		internal static string KeyName(Key key)
		{
			string n = key.ToString();
			if (n.Length == 4 && n.StartsWith("Key")) return n.Substring(3);
			var sb = new StringBuilder();
			for (int i = 0; i < n.Length; i++)
			{
				if (i > 0 && char.IsUpper(n[i]) && !char.IsUpper(n[i - 1])) sb.Append(' ');
				sb.Append(n[i]);
			}
			return sb.ToString();
		}

		internal static bool TryParse(string text, out KeyCombo combo)
		{
			var keys = new List<Key>();
			foreach (string part in text.Split('+'))
			{
				if (!Enum.TryParse(part, out Key key)) { combo = default(KeyCombo); return false; }
				keys.Add(key);
			}
			combo = new KeyCombo(keys.ToArray());
			return true;
		}

		public override string ToString() { return m_keys == null ? "" : string.Join("+", m_keys); }
		public bool Equals(KeyCombo other) { return ToString() == other.ToString(); }
		public override bool Equals(object obj) { return obj is KeyCombo && Equals((KeyCombo)obj); }
		public override int GetHashCode() { return ToString().GetHashCode(); }
	}

	public class KeyBindingSource : BindingSource
	{
		public KeyCombo Control { get; private set; }

		public KeyBindingSource(KeyCombo keyCombo) { Control = keyCombo; }
		public KeyBindingSource(params Key[] keys) { Control = new KeyCombo(keys); }

		public override string Name { get { return Control.Name; } }
		public override BindingSourceType BindingSourceType { get { return BindingSourceType.KeyBindingSource; } }
		internal override float GetValue(bool previous) { return Control.IsHeld(previous) ? 1f : 0f; }
		internal override string Save() { return "Key:" + Control; }
		public override bool Equals(BindingSource other) { var o = other as KeyBindingSource; return !ReferenceEquals(o, null) && o.Control.Equals(Control); }
	}

	public class DeviceBindingSource : BindingSource
	{
		public InputControlType Control { get; private set; }

		public DeviceBindingSource(InputControlType control) { Control = control; }

		public override string Name { get { return Control.ToString(); } }
		public override BindingSourceType BindingSourceType { get { return BindingSourceType.DeviceBindingSource; } }

		/// <summary>
		/// This stub always reads InputManager.ActiveDevice, unlike InControl, where the device is
		/// passed to GetValue and a null device gives 0.
		/// </summary>
		internal override float GetValue(bool previous)
		{
			InputControl control = InputManager.ActiveDevice.GetControl(Control);
			return previous ? control.LastValue : control.Value;
		}

		internal override string Save() { return "Device:" + Control; }
		public override bool Equals(BindingSource other) { var o = other as DeviceBindingSource; return !ReferenceEquals(o, null) && o.Control == Control; }
	}
}
