// Stand-in for the CinemaDirector plug-in (cutscene player): base of a cutscene's items, fired by the cutscene at their time.
using UnityEngine;

namespace CinemaDirector
{
	public abstract class TimelineItem : MonoBehaviour
	{
		private Cutscene m_cutscene;

		internal bool m_triggered;

		public float Firetime { get; set; }

		public Cutscene Cutscene
		{
			get
			{
				if (m_cutscene == null)
				{
					m_cutscene = GetComponentInParent<Cutscene>();
				}
				return m_cutscene;
			}
			internal set { m_cutscene = value; }
		}

		/// <summary>Called once by the cutscene before the item first plays.</summary>
		public virtual void Initialize() { }

		/// <summary>Brings the item to the cutscene's running time.</summary>
		internal virtual void Step(float runningTime, float deltaTime) { }

		/// <summary>The cutscene stopped or ended: the item is ready to fire again.</summary>
		internal virtual void Halt()
		{
			m_triggered = false;
		}
	}

	/// <summary>An item lasting Duration: triggered at Firetime, updated while running, ended at EndTime.</summary>
	public abstract class TimelineAction : TimelineItem
	{
		internal bool m_ended;

		public float Duration { get; set; } = 1f;
		public float EndTime { get { return Firetime + Duration; } }

		internal abstract void TriggerAll();
		internal abstract void UpdateAll(float time, float deltaTime);
		internal abstract void EndAll();
		internal virtual void StopAll() { }

		internal override void Step(float runningTime, float deltaTime)
		{
			if (!m_triggered)
			{
				if (runningTime < Firetime)
				{
					return;
				}
				m_triggered = true;
				TriggerAll();
				if (runningTime < EndTime)
				{
					return;
				}
			}
			if (m_ended)
			{
				return;
			}
			if (runningTime >= EndTime)
			{
				m_ended = true;
				EndAll();
			}
			else
			{
				UpdateAll(runningTime - Firetime, deltaTime);
			}
		}

		internal override void Halt()
		{
			if (m_triggered && !m_ended)
			{
				StopAll();
			}
			m_ended = false;
			base.Halt();
		}
	}
}
