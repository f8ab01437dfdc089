// Stand-in for the engine's UI (UnityEngine.UI): controls holding their values and raising their events (no input handling of their own).
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Selectable : EventSystems.UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		private bool m_isOn;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public bool isOn { get { return m_isOn; } set { if (m_isOn == value) return; m_isOn = value; onValueChanged.Invoke(value); } }
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		private float m_minValue, m_maxValue = 1f, m_value;
		private bool m_wholeNumbers;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		public float minValue { get { return m_minValue; } set { m_minValue = value; Set(m_value); } }
		public float maxValue { get { return m_maxValue; } set { m_maxValue = value; Set(m_value); } }
		public bool wholeNumbers { get { return m_wholeNumbers; } set { m_wholeNumbers = value; Set(m_value); } }
		public float value { get { return m_value; } set { Set(value); } }

		private void Set(float input)
		{
			float v = Mathf.Clamp(input, m_minValue, m_maxValue);
			if (m_wholeNumbers) v = Mathf.Round(v);
			if (v == m_value) return;
			m_value = v;
			onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
		public class ScrollEvent : UnityEvent<float> { }

		private float m_value, m_size = 0.2f;
		private int m_numberOfSteps;

		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
		public float size { get { return m_size; } set { m_size = Mathf.Clamp01(value); } }
		public int numberOfSteps { get { return m_numberOfSteps; } set { m_numberOfSteps = value; Set(m_value); } }
		public float value { get { return m_value; } set { Set(value); } }

		// Clamped to 0..1 and, with more than one step, snapped to the nearest step.
		private void Set(float input)
		{
			float v = Mathf.Clamp01(input);
			if (m_numberOfSteps > 1) v = Mathf.Round(v * (m_numberOfSteps - 1)) / (m_numberOfSteps - 1);
			if (v == m_value) return;
			m_value = v;
			onValueChanged.Invoke(v);
		}
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public class SubmitEvent : UnityEvent<string> { }

		private string m_text = "";
		public int characterLimit { get; set; }
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

		public string text
		{
			get { return m_text; }
			set
			{
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (v == m_text) return;
				m_text = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class CanvasScaler : EventSystems.UIBehaviour
	{
		public float scaleFactor { get; set; } = 1f;
	}

	public class GridLayoutGroup : EventSystems.UIBehaviour
	{
		public int constraintCount { get; set; } = 2;
	}
}
