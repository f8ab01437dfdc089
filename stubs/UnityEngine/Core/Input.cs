// Stand-in for the engine (UnityEngine): keyboard, buttons and axes as pressed by the start program or a test.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>(), s_released = new HashSet<KeyCode>();
		private static HashSet<KeyCode> s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
		private static readonly HashSet<string> s_heldButtons = new HashSet<string>(), s_pressedButtons = new HashSet<string>();
		private static HashSet<string> s_downButtons = new HashSet<string>();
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
			else s_heldButtons.Remove(buttonName);
		}
		public static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }

		// Called by Simulation.Step: what was pressed or released since the last frame is "down"/"up" during this one.
		internal static void NextFrame()
		{
			s_down = new HashSet<KeyCode>(s_pressed); s_pressed.Clear();
			s_up = new HashSet<KeyCode>(s_released); s_released.Clear();
			s_downButtons = new HashSet<string>(s_pressedButtons); s_pressedButtons.Clear();
		}

		internal static void Reset()
		{
			s_held.Clear(); s_pressed.Clear(); s_released.Clear(); s_down.Clear(); s_up.Clear();
			s_heldButtons.Clear(); s_pressedButtons.Clear(); s_downButtons.Clear();
			s_axes.Clear();
		}
		#endregion

		#region Keys
		public static bool GetKey(KeyCode key) { return s_held.Contains(key) || s_down.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
		public static bool anyKeyDown { get { return s_down.Count > 0 || s_downButtons.Count > 0; } }
		#endregion

		#region Buttons and axes
		/// <summary>
		/// An unknown button gives false here; Unity throws an ArgumentException for a button not
		/// set up in its input settings.
		/// </summary>
		public static bool GetButtonDown(string buttonName) { return s_downButtons.Contains(buttonName); }

		public static float GetAxisRaw(string axisName)
		{
			if (s_axes.TryGetValue(axisName, out var v)) return v;
			if (axisName == "Horizontal") return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
			if (axisName == "Vertical") return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
			// Any other unset axis reads 0 here, where Unity throws an ArgumentException for an
			// axis not set up.
			return 0f;
		}
		#endregion
	}
}
