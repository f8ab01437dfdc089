// Stand-in for the engine (UnityEngine): keyboard, mouse, buttons and axes as pressed by the start program or a test.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>(), s_released = new HashSet<KeyCode>();
		private static HashSet<KeyCode> s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
		private static readonly HashSet<string> s_heldButtons = new HashSet<string>();
		private static readonly HashSet<string> s_pressedButtons = new HashSet<string>(), s_releasedButtons = new HashSet<string>();
		private static HashSet<string> s_downButtons = new HashSet<string>(), s_upButtons = new HashSet<string>();
		private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

		#region Driving (start program and tests)
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed) { if (s_held.Add(key)) s_pressed.Add(key); }
			else if (s_held.Remove(key)) s_released.Add(key);
		}
		public static void SetButton(string buttonName, bool pressed)
		{
			if (pressed) { if (s_heldButtons.Add(buttonName)) s_pressedButtons.Add(buttonName); }
			else if (s_heldButtons.Remove(buttonName)) s_releasedButtons.Add(buttonName);
		}
		public static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }
		public static void SetMousePosition(Vector3 position) { mousePosition = position; }

		// Called by Simulation.Step: what was pressed or released since the last frame is "down"/"up" during this one.
		internal static void NextFrame()
		{
			s_down = new HashSet<KeyCode>(s_pressed); s_pressed.Clear();
			s_up = new HashSet<KeyCode>(s_released); s_released.Clear();
			s_downButtons = new HashSet<string>(s_pressedButtons); s_pressedButtons.Clear();
			s_upButtons = new HashSet<string>(s_releasedButtons); s_releasedButtons.Clear();
		}

		internal static void Reset()
		{
			s_held.Clear(); s_pressed.Clear(); s_released.Clear(); s_down.Clear(); s_up.Clear();
			s_heldButtons.Clear(); s_pressedButtons.Clear(); s_releasedButtons.Clear(); s_downButtons.Clear(); s_upButtons.Clear();
			s_axes.Clear();
			mousePosition = new Vector3();
		}
		#endregion

		#region Keys
		public static bool GetKey(KeyCode key) { return s_held.Contains(key) || s_down.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(ToKeyCode(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(ToKeyCode(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(ToKeyCode(name)); }
		public static bool anyKey { get { return s_held.Count > 0 || s_down.Count > 0 || s_heldButtons.Count > 0; } }
		public static bool anyKeyDown { get { return s_down.Count > 0 || s_downButtons.Count > 0; } }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get; private set; }

		private static readonly Dictionary<string, KeyCode> s_names = new Dictionary<string, KeyCode>
		{
			{ "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow },
			{ "enter", KeyCode.Return }, { "return", KeyCode.Return }, { "escape", KeyCode.Escape }, { "space", KeyCode.Space },
			{ "left shift", KeyCode.LeftShift }, { "right shift", KeyCode.RightShift }, { "left ctrl", KeyCode.LeftControl },
			{ "right ctrl", KeyCode.RightControl }, { "left alt", KeyCode.LeftAlt }, { "right alt", KeyCode.RightAlt },
			{ "backspace", KeyCode.Backspace }, { "tab", KeyCode.Tab }, { "delete", KeyCode.Delete },
		};
		private static KeyCode ToKeyCode(string name)
		{
			var n = name.ToLowerInvariant();
			if (s_names.TryGetValue(n, out var k)) return k;
			if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
			if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
			if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out var m)) return KeyCode.Mouse0 + m;
			if (Enum.TryParse(n.Replace(" ", ""), true, out k)) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
		#endregion

		#region Buttons and axes
		public static bool GetButton(string buttonName) { return s_heldButtons.Contains(buttonName) || s_downButtons.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return s_downButtons.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return s_upButtons.Contains(buttonName); }

		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
		public static float GetAxisRaw(string axisName)
		{
			if (s_axes.TryGetValue(axisName, out var v)) return v;
			if (axisName == "Horizontal") return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
			if (axisName == "Vertical") return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
			return 0f;
		}
		#endregion
	}
}
