using System;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Moves Body along the quadratic bezier curve from StartPosition through ControlPosition to
	/// TargetPosition (local positions) in Duration seconds, from each enable, and raises
	/// EndReached once on arrival. The points may change on the way: the body follows the new curve.
	/// </summary>
	public class BezierCurveFollower : GameElement
	{
		#region Inspector fields

		/// <summary>The moved transform; the first child when not set.</summary>
		public Transform Body;
		public float Duration = 1f;
		public Helper.Math.EEasingType Easing = Helper.Math.EEasingType.Linear;

		#endregion

		public event EventHandler EndReached;

		private float m_timer;
		private bool m_endReached;
		private EventArgs m_eventArgs = new EventArgs();

		#region Properties

		public Vector3 StartPosition { get; set; }
		public Vector3 ControlPosition { get; set; }
		public Vector3 TargetPosition { get; set; }

		#endregion

		#region MonoBehaviour methods

		protected override void Awake()
		{
			base.Awake();

			if (Body == null && m_transform.childCount > 0)
			{
				Body = m_transform.GetChild(0);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			m_timer = 0f;
			m_endReached = false;
			place(0f);
		}

		public override void Run()
		{
			base.Run();

			if (m_endReached)
			{
				return;
			}

			m_timer += Time.deltaTime;
			float t = Helper.Math.Ease(Easing, m_timer, 0f, 1f, Duration, true);
			place(t);

			if (m_timer >= Duration)
			{
				m_endReached = true;
				if (EndReached != null)
				{
					EndReached(this, m_eventArgs);
				}
			}
		}

		#endregion

		private void place(float t)
		{
			if (Body != null)
			{
				Body.localPosition = Helper.Math.GetBezierPoint(StartPosition, ControlPosition, TargetPosition, t);
			}
		}
	}
}
