using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
	/// <summary>
	/// Menu button that selects one value of its option list; while selected, pushing left or
	/// right steps to the previous or next option (wrapping around). Each option's Value text is
	/// read as a T, and its label (localized or not) is shown in Label.
	/// </summary>
	public class SimpleRadioMenuButton<T> : AbstractMenuButton
	{
		public event EventHandler ValueChanged;

		public Text Label;
		public List<SimpleRadioButtonOption> Options = new List<SimpleRadioButtonOption>();

		private int m_selectedIndex;
		private bool m_inputHeld;
		private EventArgs m_eventArgs = new EventArgs();

		public int SelectedIndex
		{
			get
			{
				return m_selectedIndex;
			}
			set
			{
				int index = value < 0 || Options.Count == 0 ? 0 : (value >= Options.Count ? Options.Count - 1 : value);
				bool changed = index != m_selectedIndex;
				m_selectedIndex = index;
				updateLabel();

				if (changed && ValueChanged != null)
				{
					ValueChanged(this, m_eventArgs);
				}
			}
		}

		/// <summary>Value of the selected option; setting it selects the first option holding it.</summary>
		public T SelectedValue
		{
			get
			{
				return Options.Count > 0 ? parse(Options[m_selectedIndex].Value) : default(T);
			}
			set
			{
				for (int i = 0; i < Options.Count; i++)
				{
					if (EqualityComparer<T>.Default.Equals(parse(Options[i].Value), value))
					{
						SelectedIndex = i;
						return;
					}
				}
			}
		}

		protected override void IsSelectedChanged()
		{
			m_inputHeld = false;
		}

		private void Start()
		{
			updateLabel();
		}

		private void Update()
		{
			if (!IsSelected || Options.Count == 0)
			{
				return;
			}

			float horizontalInput = PlayerPreferences.InterfaceInput.Move.X;
			if (Mathf.Abs(horizontalInput) > 0.8f)
			{
				// One step per push: the stick must come back before the next step.
				if (!m_inputHeld)
				{
					m_inputHeld = true;
					int step = horizontalInput > 0 ? 1 : -1;
					SelectedIndex = (m_selectedIndex + step + Options.Count) % Options.Count;
				}
			}
			else
			{
				m_inputHeld = false;
			}
		}

		private void updateLabel()
		{
			if (Label == null || Options.Count == 0)
			{
				return;
			}

			SimpleRadioButtonOption option = Options[m_selectedIndex];
			Label.text = option.Localized ? LocalizationManager.Singleton[option.Localization] : option.Label;
		}

		private static T parse(string value)
		{
			if (typeof(T).IsEnum)
			{
				return (T)Enum.Parse(typeof(T), value);
			}
			return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
