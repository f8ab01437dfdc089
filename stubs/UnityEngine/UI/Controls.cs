// Stand-in for the engine's UI (UnityEngine.UI): controls holding their values (no input handling of their own).
namespace UnityEngine.UI
{
	public class Toggle : EventSystems.UIBehaviour
	{
		public bool isOn { get; set; }
	}

	public class Scrollbar : EventSystems.UIBehaviour
	{
		private float m_value, m_size = 0.2f;
		private int m_numberOfSteps;

		public float size { get { return m_size; } set { m_size = Mathf.Clamp01(value); } }
		public int numberOfSteps { get { return m_numberOfSteps; } set { m_numberOfSteps = value; Set(m_value); } }
		public float value { get { return m_value; } set { Set(value); } }

		// Clamped to 0..1 and, with more than one step, snapped to the nearest step.
		private void Set(float input)
		{
			float v = Mathf.Clamp01(input);
			if (m_numberOfSteps > 1) v = Mathf.Round(v * (m_numberOfSteps - 1)) / (m_numberOfSteps - 1);
			m_value = v;
		}
	}

	public class InputField : EventSystems.UIBehaviour
	{
		private string m_text = "";
		public string text { get { return m_text; } set { m_text = value ?? ""; } }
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
