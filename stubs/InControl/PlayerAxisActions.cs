// Stand-in for InControl (input devices): one- and two-axis actions made of a negative and a positive action per axis.
using UnityEngine;

namespace InControl
{
	public class PlayerOneAxisAction : OneAxisInputControl
	{
		private readonly PlayerAction m_negative;
		private readonly PlayerAction m_positive;

		internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction)
		{
			m_negative = negativeAction;
			m_positive = positiveAction;
		}

		internal override float ReadValue(bool previous) { return m_positive.ReadValue(previous) - m_negative.ReadValue(previous); }
	}

	public class PlayerTwoAxisAction : TwoAxisInputControl
	{
		private readonly PlayerOneAxisAction m_x;
		private readonly PlayerOneAxisAction m_y;

		internal PlayerTwoAxisAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
		{
			m_x = new PlayerOneAxisAction(negativeXAction, positiveXAction);
			m_y = new PlayerOneAxisAction(negativeYAction, positiveYAction);
		}

		internal override Vector2 ReadVector(bool previous)
		{
			var v = new Vector2(m_x.ReadValue(previous), m_y.ReadValue(previous));
			// Diagonals keep a length of at most one.
			return v.sqrMagnitude > 1f ? v.normalized : v;
		}
	}
}
