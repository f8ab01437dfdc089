// Stand-in for the CinemaDirector plug-in (cutscene player): plays its items at their times on frame steps and raises CutsceneFinished at its Duration.
using System;
using System.Collections.Generic;
using CinemaDirector.Helpers;
using UnityEngine;

namespace CinemaDirector
{
	public class Cutscene : MonoBehaviour
	{
		private readonly List<TimelineItem> m_items = new List<TimelineItem>();
		private readonly HashSet<TimelineItem> m_initialized = new HashSet<TimelineItem>();
		private readonly List<RevertInfo> m_revertInfos = new List<RevertInfo>();

		public float Duration { get; set; } = 30f;
		public float RunningTime { get; private set; }
		public CutsceneState State { get; private set; }

		public event CutsceneHandler CutsceneFinished;

		/// <summary>Adds an item; items on child objects are also found when a play starts.</summary>
		public void AddItem(TimelineItem item)
		{
			if (!m_items.Contains(item))
			{
				m_items.Add(item);
			}
			item.Cutscene = this;
		}

		/// <summary>Starts from the beginning, or resumes when paused. Time advances on the next frame steps.</summary>
		public void Play()
		{
			if (State == CutsceneState.Paused)
			{
				State = CutsceneState.Playing;
				return;
			}
			if (State == CutsceneState.Playing)
			{
				return;
			}
			foreach (TimelineItem item in GetComponentsInChildren<TimelineItem>())
			{
				AddItem(item);
			}
			RunningTime = 0f;
			m_revertInfos.Clear();
			foreach (TimelineItem item in m_items)
			{
				IRevertable revertable = item as IRevertable;
				if (revertable != null && revertable.RuntimeRevertMode == RevertMode.Revert)
				{
					m_revertInfos.AddRange(revertable.CacheState());
				}
			}
			State = CutsceneState.Playing;
			foreach (TimelineItem item in m_items.ToArray())
			{
				if (m_initialized.Add(item))
				{
					item.Initialize();
				}
			}
		}

		public void Pause()
		{
			if (State == CutsceneState.Playing)
			{
				State = CutsceneState.Paused;
			}
		}

		/// <summary>Stops the running items, restores what revertable items changed and rewinds; no finished event.</summary>
		public void Stop()
		{
			if (State == CutsceneState.Inactive)
			{
				return;
			}
			State = CutsceneState.Inactive;
			RunningTime = 0f;
			foreach (TimelineItem item in m_items.ToArray())
			{
				item.Halt();
			}
			foreach (RevertInfo info in m_revertInfos)
			{
				info.Revert();
			}
			m_revertInfos.Clear();
		}

		private void Update()
		{
			if (State != CutsceneState.Playing)
			{
				return;
			}
			float deltaTime = Time.deltaTime;
			RunningTime = Math.Min(RunningTime + deltaTime, Duration);
			float runningTime = RunningTime;
			// An item may pause the cutscene (the others at this time still fire) or stop it.
			foreach (TimelineItem item in m_items.ToArray())
			{
				item.Step(runningTime, deltaTime);
				if (State == CutsceneState.Inactive)
				{
					return;
				}
			}
			if (State == CutsceneState.Playing && runningTime >= Duration)
			{
				Stop();
				if (CutsceneFinished != null)
				{
					CutsceneFinished(this, new CutsceneEventArgs());
				}
			}
		}
	}
}
