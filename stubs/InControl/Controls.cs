// Stand-in for InControl (input devices): one- and two-axis controls, their pressed state now and at the previous frame.
using UnityEngine;

namespace InControl
{
	public abstract class OneAxisInputControl
	{
		/// <summary>Value now, or at the previous frame when previous is true.</summary>
		internal abstract float ReadValue(bool previous);

		public float Value { get { return ReadValue(false); } }
		public float LastValue { get { return ReadValue(true); } }
		public bool IsPressed { get { return Mathf.Abs(Value) >= 0.5f; } }
		public bool LastState { get { return Mathf.Abs(LastValue) >= 0.5f; } }
		public bool WasPressed { get { return IsPressed && !LastState; } }
	}

	public abstract class TwoAxisInputControl
	{
		internal abstract Vector2 ReadVector(bool previous);

		public Vector2 Value { get { return ReadVector(false); } }
		public Vector2 LastValue { get { return ReadVector(true); } }
		public float X { get { return Value.x; } }
		public float Y { get { return Value.y; } }
		public bool IsPressed { get { return Value != Vector2.zero; } }
		public bool WasPressed { get { return IsPressed && LastValue == Vector2.zero; } }
	}

	/// <summary>A control of a device; a test sets its state, which holds until set again.</summary>
	public class InputControl : OneAxisInputControl
	{
		private float m_value;
		private float m_lastValue;
		private int m_frame = -1;

		public InputControl(InputControlType target) { Target = target; }

		public InputControlType Target { get; private set; }

		public void UpdateWithState(bool state, ulong updateTick, float deltaTime) { UpdateWithValue(state ? 1f : 0f, updateTick, deltaTime); }

		public void UpdateWithValue(float value, ulong updateTick, float deltaTime)
		{
			if (Time.frameCount != m_frame)
			{
				m_lastValue = m_value;
				m_frame = Time.frameCount;
			}
			m_value = value;
		}

		internal override float ReadValue(bool previous)
		{
			// Unchanged since an earlier frame: the previous frame held the same value.
			return previous && Time.frameCount == m_frame ? m_lastValue : m_value;
		}
	}
}
