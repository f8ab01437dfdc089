// Stand-in for InControl (input devices): the device list, the active device and the per-frame update of the action sets.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	public class InputDevice
	{
		public static readonly InputDevice Null = new InputDevice("None");

		private readonly Dictionary<InputControlType, InputControl> m_controls = new Dictionary<InputControlType, InputControl>();

		public InputDevice(string name) { Name = name; }

		public string Name { get; protected set; }
		public float LeftVibration { get; private set; }
		public float RightVibration { get; private set; }

		/// <summary>
		/// InControl gives InputControl.Null for a control the device does not have. This stub
		/// instead makes the control on first request and keeps it. On InputDevice.Null, each call
		/// gets a new control that is not kept.
		/// </summary>
		public InputControl GetControl(InputControlType controlType)
		{
			InputControl control;
			if (!m_controls.TryGetValue(controlType, out control))
			{
				control = new InputControl(controlType);
				if (this != Null) m_controls[controlType] = control;
			}
			return control;
		}

		internal IEnumerable<InputControl> Controls { get { return m_controls.Values; } }

		public void Vibrate(float leftMotor, float rightMotor)
		{
			LeftVibration = leftMotor;
			RightVibration = rightMotor;
		}
	}

	public static class InputManager
	{
		private static readonly List<InputDevice> s_devices = new List<InputDevice>();
		private static readonly List<PlayerActionSet> s_sets = new List<PlayerActionSet>();
		private static InputDevice s_activeDevice;

		static InputManager()
		{
			Simulation.Updating += dt => Update();
			Simulation.Resetting += () =>
			{
				foreach (PlayerActionSet set in s_sets) set.ResetState();
			};
		}

		public static ReadOnlyCollection<InputDevice> Devices { get { return s_devices.AsReadOnly(); } }

		public static InputDevice ActiveDevice
		{
			get { return s_activeDevice ?? InputDevice.Null; }
			set { s_activeDevice = value; }
		}

		public static void AttachDevice(InputDevice device)
		{
			if (s_devices.Contains(device)) return;
			s_devices.Add(device);
			s_activeDevice = device;
		}

		public static void DetachDevice(InputDevice device)
		{
			if (!s_devices.Remove(device)) return;
			if (s_activeDevice == device) s_activeDevice = s_devices.Count > 0 ? s_devices[s_devices.Count - 1] : null;
		}

		/// <summary>Runs once a frame (after the scripts' Update, or at the first query of an action): bindings being listened for are taken.</summary>
		public static void Update()
		{
			foreach (PlayerActionSet set in s_sets.ToArray())
				set.Tick();
		}

		internal static void AddSet(PlayerActionSet set) { s_sets.Add(set); }
	}
}
