// Stand-in for InControl (input devices): a named action of a set, pressed while any of its bindings is held; listens for a new binding.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	public class PlayerAction : OneAxisInputControl
	{
		private readonly List<BindingSource> m_defaultBindings = new List<BindingSource>();
		private readonly List<BindingSource> m_bindings = new List<BindingSource>();
		private BindingSourceType m_lastInputType;
		private int m_listenFrame = -1;

		public PlayerAction(string name, PlayerActionSet owner)
		{
			Name = name;
			Owner = owner;
			owner.AddPlayerAction(this);
		}

		public string Name { get; private set; }
		public PlayerActionSet Owner { get; private set; }
		public BindingListenOptions ListenOptions { get; set; }
		public bool IsListeningForBinding { get { Owner.Tick(); return m_listenFrame >= 0; } }
		public ReadOnlyCollection<BindingSource> Bindings { get { return m_bindings.AsReadOnly(); } }
		public ReadOnlyCollection<BindingSource> UnfilteredBindings { get { return m_bindings.AsReadOnly(); } }

		/// <summary>The kind of binding that last pressed this action.</summary>
		public BindingSourceType LastInputType { get { ReadValue(false); return m_lastInputType; } }

		internal override float ReadValue(bool previous)
		{
			Owner.Tick();
			// The value is worked out from the bindings at each read, after Tick. InControl
			// instead computes it once per frame in its own update, and reads give that stored
			// value.
			if (!Owner.Enabled || m_listenFrame >= 0) return 0f;
			float value = 0f;
			foreach (BindingSource binding in m_bindings)
			{
				float v = binding.GetValue(previous);
				if (Mathf.Abs(v) > Mathf.Abs(value))
				{
					value = v;
					if (!previous) m_lastInputType = binding.BindingSourceType;
				}
			}
			return value;
		}

		#region Bindings
		public void AddDefaultBinding(params Key[] keys) { AddDefaultBinding(new KeyBindingSource(keys)); }
		public void AddDefaultBinding(KeyCombo keyCombo) { AddDefaultBinding(new KeyBindingSource(keyCombo)); }
		public void AddDefaultBinding(InputControlType control) { AddDefaultBinding(new DeviceBindingSource(control)); }

		public void AddDefaultBinding(BindingSource binding)
		{
			if (m_defaultBindings.Contains(binding)) return;
			m_defaultBindings.Add(binding);
			AddBinding(binding);
		}

		public bool AddBinding(BindingSource binding)
		{
			if (binding == null || HasBinding(binding)) return false;
			m_bindings.Add(binding);
			return true;
		}

		public bool HasBinding(BindingSource binding) { return binding != null && m_bindings.Contains(binding); }

		public void RemoveBinding(BindingSource binding)
		{
			int index = m_bindings.IndexOf(binding);
			if (index >= 0) m_bindings.RemoveAt(index);
		}

		public void ClearBindings() { m_bindings.Clear(); }

		public void ResetBindings()
		{
			ClearBindings();
			foreach (BindingSource binding in m_defaultBindings) AddBinding(binding);
		}
		#endregion

		#region Listening
		public void ListenForBinding()
		{
			Owner.StopListening();
			// Keys already going down in this frame are not taken: the next key pressed is.
			m_listenFrame = Time.frameCount;
		}

		public void StopListeningForBinding() { m_listenFrame = -1; }

		/// <summary>Takes the first key or control pressed after the frame the listen began, by the listen options.</summary>
		internal void TickListening()
		{
			if (m_listenFrame < 0 || Time.frameCount == m_listenFrame) return;
			BindingListenOptions options = ListenOptions ?? Owner.ListenOptions;
			BindingSource found = Detect(options);
			if (found == null) return;

			if (options.OnBindingFound != null && !options.OnBindingFound(this, found)) return;
			if (HasBinding(found))
			{
				Reject(options, found, BindingSourceRejectionType.DuplicateBindingOnAction);
				return;
			}
			if (!options.AllowDuplicateBindingsPerSet)
			{
				foreach (PlayerAction other in Owner.Actions)
				{
					if (other == this || !other.HasBinding(found)) continue;
					if (!options.UnsetDuplicateBindingsOnSet)
					{
						Reject(options, found, BindingSourceRejectionType.DuplicateBindingOnActionSet);
						return;
					}
					other.RemoveBinding(found);
				}
			}

			StopListeningForBinding();
			// Past the limits, the oldest binding (of the same kind) gives way.
			if (options.MaxAllowedBindingsPerType > 0)
				while (CountOfType(found.BindingSourceType) >= options.MaxAllowedBindingsPerType)
					m_bindings.Remove(m_bindings.Find(b => b.BindingSourceType == found.BindingSourceType));
			if (options.MaxAllowedBindings > 0)
				while (m_bindings.Count >= options.MaxAllowedBindings)
					m_bindings.RemoveAt(0);
			AddBinding(found);
			if (options.OnBindingAdded != null) options.OnBindingAdded(this, found);
		}

		private void Reject(BindingListenOptions options, BindingSource found, BindingSourceRejectionType reason)
		{
			if (options.OnBindingRejected != null) options.OnBindingRejected(this, found, reason);
		}

		private int CountOfType(BindingSourceType type) { return m_bindings.FindAll(b => b.BindingSourceType == type).Count; }

		/// <summary>
		/// Only single keys and the active device's controls are detected here. InControl's
		/// listeners also take key combinations with modifiers and, when the options ask for it,
		/// mouse buttons and the scroll wheel.
		/// </summary>
		private static BindingSource Detect(BindingListenOptions options)
		{
			if (options.IncludeKeys)
			{
				foreach (Key key in Enum.GetValues(typeof(Key)))
				{
					if (key == Key.None || key == Key.Shift || key == Key.Alt || key == Key.Command || key == Key.Control) continue;
					if (KeyCombo.IsKeyDown(key)) return new KeyBindingSource(key);
				}
			}
			if (options.IncludeControllers)
			{
				foreach (InputControl control in InputManager.ActiveDevice.Controls)
					if (control.WasPressed) return new DeviceBindingSource(control.Target);
			}
			return null;
		}
		#endregion
	}
}
