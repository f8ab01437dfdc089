// Stand-in for InControl (input devices): a set of player actions, found by name, saved to and loaded from text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using UnityEngine;

namespace InControl
{
	public class PlayerActionSet
	{
		private readonly List<PlayerAction> m_actions = new List<PlayerAction>();
		private int m_tickFrame = -1;

		public PlayerActionSet()
		{
			Enabled = true;
			ListenOptions = new BindingListenOptions();
			InputManager.AddSet(this);
		}

		public bool Enabled { get; set; }
		public BindingListenOptions ListenOptions { get; set; }
		public ReadOnlyCollection<PlayerAction> Actions { get { return m_actions.AsReadOnly(); } }

		public PlayerAction this[string actionName]
		{
			get { return m_actions.Find(a => a.Name == actionName); }
		}

		public PlayerAction CreatePlayerAction(string name) { return new PlayerAction(name, this); }

		public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
		{
			return new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
		}

		internal void AddPlayerAction(PlayerAction action)
		{
			if (this[action.Name] != null) throw new InvalidOperationException("Action '" + action.Name + "' already exists in this set.");
			m_actions.Add(action);
		}

		public void Reset()
		{
			foreach (PlayerAction action in m_actions) action.ResetBindings();
		}

		/// <summary>One line per action: its name, then its bindings, tab-separated (e.g. "Jump\tKey:Space\tDevice:Action1").</summary>
		public string Save()
		{
			var sb = new StringBuilder();
			foreach (PlayerAction action in m_actions)
			{
				sb.Append(action.Name);
				foreach (BindingSource binding in action.UnfilteredBindings) sb.Append('\t').Append(binding.Save());
				sb.Append('\n');
			}
			return sb.ToString();
		}

		/// <summary>Actions named in the data get exactly its bindings; others keep theirs.</summary>
		public void Load(string data)
		{
			if (string.IsNullOrEmpty(data)) return;
			foreach (string line in data.Split('\n'))
			{
				string[] parts = line.TrimEnd('\r').Split('\t');
				PlayerAction action = this[parts[0]];
				if (action == null) continue;
				action.ClearBindings();
				for (int i = 1; i < parts.Length; i++) action.AddBinding(BindingSource.Load(parts[i]));
			}
		}

		/// <summary>On a reset of the simulation: frames count again from zero and no action listens.</summary>
		internal void ResetState()
		{
			m_tickFrame = -1;
			StopListening();
		}

		internal void StopListening()
		{
			foreach (PlayerAction action in m_actions) action.StopListeningForBinding();
		}

		/// <summary>Once a frame: the action listening for a binding checks the input.</summary>
		internal void Tick()
		{
			if (m_tickFrame == Time.frameCount) return;
			m_tickFrame = Time.frameCount;
			foreach (PlayerAction action in m_actions.ToArray()) action.TickListening();
		}
	}
}
