// Stand-in for the Spine runtime (spine-csharp): tracks of playing animations, their timing and their callbacks.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

		private enum EventType { Start, Interrupt, End, Dispose, Complete, Event }

		private readonly List<(EventType type, TrackEntry entry, Spine.Event e)> m_queue = new List<(EventType, TrackEntry, Spine.Event)>();
		private bool m_draining;

		public AnimationState(AnimationStateData data) { Data = data; }

		public event TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
		public event TrackEntryEventDelegate Event;

		public AnimationStateData Data { get; private set; }
		public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();
		public float TimeScale { get; set; } = 1f;

		// Advances every track's time; a queued entry takes over once its delay has passed, an entry
		// past its track end is removed.
		public void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < Tracks.Count; i++)
			{
				var current = Tracks.Items[i];
				if (current == null) continue;
				current.animationLast = current.nextAnimationLast;
				current.trackLast = current.nextTrackLast;
				float currentDelta = delta * current.TimeScale;
				if (current.Delay > 0)
				{
					current.Delay -= currentDelta;
					if (current.Delay > 0) continue;
					currentDelta = -current.Delay;
					current.Delay = 0;
				}
				var next = current.Next;
				if (next != null)
				{
					float nextTime = current.trackLast - next.Delay;
					if (nextTime >= 0)
					{
						next.Delay = 0;
						next.TrackTime = nextTime + delta * next.TimeScale;
						current.TrackTime += currentDelta;
						SetCurrent(i, next, true);
						continue;
					}
				}
				else if (current.trackLast >= current.TrackEnd)
				{
					Tracks.Items[i] = null;
					Queue(EventType.End, current);
					continue;
				}
				current.TrackTime += currentDelta;
			}
			Drain();
		}

		// Fires the events keyed between the last applied time and now, and Complete at each loop end
		// or at the end of a one-shot. Nothing is posed (no drawing).
		public bool Apply(Skeleton skeleton)
		{
			bool applied = false;
			for (int i = 0; i < Tracks.Count; i++)
			{
				var current = Tracks.Items[i];
				if (current == null || current.Delay > 0) continue;
				applied = true;
				float animationTime = current.AnimationTime;
				QueueEvents(current, animationTime);
				current.nextAnimationLast = animationTime;
				current.nextTrackLast = current.TrackTime;
			}
			Drain();
			return applied;
		}

		private void QueueEvents(TrackEntry entry, float animationTime)
		{
			float duration = entry.AnimationEnd - entry.AnimationStart;
			float last = entry.animationLast;
			var events = entry.Animation.Events;
			if (last > animationTime)
			{
				foreach (var e in events) if (e.Time > last && e.Time <= entry.AnimationEnd) Queue(EventType.Event, entry, e);
				last = -1f;
			}
			bool complete = entry.Loop
				? duration == 0 || (entry.trackLast >= 0 && entry.trackLast % duration > entry.TrackTime % duration)
				: animationTime >= entry.AnimationEnd && entry.animationLast < entry.AnimationEnd;
			// A loop's Complete comes between the events before and after its wrap; a one-shot's after its events.
			if (complete && entry.Loop) Queue(EventType.Complete, entry);
			foreach (var e in events) if (e.Time > last && e.Time <= animationTime && e.Time >= entry.AnimationStart) Queue(EventType.Event, entry, e);
			if (complete && !entry.Loop) Queue(EventType.Complete, entry);
		}

		// An unknown name plays an animation of SkeletonData.DefaultAnimationDuration (see SkeletonData.FindAnimation).
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			// spine-csharp throws an ArgumentException when no animation has the name. Here
			// whatever FindAnimation gives is passed on.
			return SetAnimation(trackIndex, Data.SkeletonData.FindAnimation(animationName), loop);
		}

		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			if (animation == null) throw new ArgumentNullException("animation");
			bool interrupt = true;
			var current = ExpandToIndex(trackIndex);
			if (current != null)
			{
				if (current.nextTrackLast == -1)
				{
					// Never applied: it is simply replaced.
					Tracks.Items[trackIndex] = null;
					Queue(EventType.Interrupt, current);
					Queue(EventType.End, current);
					DisposeNext(current);
					interrupt = false;
				}
				else DisposeNext(current);
			}
			// Each call makes a new entry. spine-csharp takes entries from a pool and reuses them
			// once disposed, so there a reference kept past Dispose may later belong to another
			// animation.
			var entry = new TrackEntry(trackIndex, animation, loop);
			SetCurrent(trackIndex, entry, interrupt);
			Drain();
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			return AddAnimation(trackIndex, Data.SkeletonData.FindAnimation(animationName), loop, delay);
		}

		// A delay <= 0 counts from the end of the previous entry's current loop.
		public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			if (animation == null) throw new ArgumentNullException("animation");
			var last = ExpandToIndex(trackIndex);
			if (last != null) while (last.Next != null) last = last.Next;
			var entry = new TrackEntry(trackIndex, animation, loop);
			if (last == null)
			{
				SetCurrent(trackIndex, entry, true);
				Drain();
			}
			else
			{
				last.Next = entry;
				if (delay <= 0)
				{
					// spine-csharp also subtracts the mix duration between the two animations from
					// this delay. This stub has no mixing, so it does not.
					float duration = last.AnimationEnd - last.AnimationStart;
					if (duration != 0)
					{
						if (last.Loop) delay += duration * (1 + (int)(last.TrackTime / duration));
						else delay += Math.Max(duration, last.TrackTime);
					}
					else delay = last.TrackTime;
				}
			}
			entry.Delay = delay;
			return entry;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < Tracks.Count ? Tracks.Items[trackIndex] : null;
		}

		// The End listeners run once every track is cleared.
		public void ClearTracks()
		{
			bool draining = m_draining;
			m_draining = true;
			for (int i = 0; i < Tracks.Count; i++) ClearTrack(i);
			Tracks.Clear();
			m_draining = draining;
			Drain();
		}

		public void ClearTrack(int trackIndex)
		{
			var current = GetCurrent(trackIndex);
			if (current == null) return;
			Queue(EventType.End, current);
			DisposeNext(current);
			Tracks.Items[trackIndex] = null;
			Drain();
		}

		private TrackEntry ExpandToIndex(int index)
		{
			if (index < Tracks.Count) return Tracks.Items[index];
			while (Tracks.Count <= index) Tracks.Add(null);
			return null;
		}

		// The replaced entry is interrupted, and ends after the new one starts (no mixing: nothing is posed).
		private void SetCurrent(int index, TrackEntry current, bool interrupt)
		{
			var from = ExpandToIndex(index);
			Tracks.Items[index] = current;
			if (from != null && interrupt) Queue(EventType.Interrupt, from);
			Queue(EventType.Start, current);
			// In spine-csharp the replaced entry becomes the new one's mixingFrom, and it is ended
			// only in a later Update, once its mix is done.
			if (from != null) Queue(EventType.End, from);
		}

		private void DisposeNext(TrackEntry entry)
		{
			for (var next = entry.Next; next != null; next = next.Next) Queue(EventType.Dispose, next);
			entry.Next = null;
		}

		private void Queue(EventType type, TrackEntry entry, Spine.Event e = null)
		{
			m_queue.Add((type, entry, e));
		}

		// Listeners run in order, the entry's own before the state's; a listener that changes the state
		// adds to the queue being drained.
		private void Drain()
		{
			if (m_draining) return;
			m_draining = true;
			for (int i = 0; i < m_queue.Count; i++)
			{
				var (type, entry, e) = m_queue[i];
				switch (type)
				{
					case EventType.Start: entry.OnStart(); Start?.Invoke(entry); break;
					case EventType.Interrupt: entry.OnInterrupt(); Interrupt?.Invoke(entry); break;
					case EventType.End:
						entry.OnEnd(); End?.Invoke(entry);
						entry.OnDispose(); Dispose?.Invoke(entry);
						break;
					case EventType.Dispose: entry.OnDispose(); Dispose?.Invoke(entry); break;
					case EventType.Complete: entry.OnComplete(); Complete?.Invoke(entry); break;
					case EventType.Event: entry.OnEvent(e); Event?.Invoke(entry, e); break;
				}
			}
			m_queue.Clear();
			m_draining = false;
		}
	}

	/// <summary>
	/// Lacks spine-csharp's mixing and blending members, such as MixDuration, Alpha and MixingFrom.
	/// </summary>
	public class TrackEntry
	{
		internal float animationLast = -1f, nextAnimationLast = -1f, trackLast = -1f, nextTrackLast = -1f;
		public Animation animation;

		public TrackEntry(int trackIndex, Animation animation, bool loop)
		{
			TrackIndex = trackIndex;
			this.animation = animation;
			Loop = loop;
			AnimationEnd = animation.Duration;
		}

		public event AnimationState.TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
		public event AnimationState.TrackEntryEventDelegate Event;

		public int TrackIndex { get; private set; }
		public Animation Animation { get { return animation; } }
		public TrackEntry Next { get; internal set; }
		public bool Loop { get; set; }
		public float Delay { get; set; }
		public float TrackTime { get; set; }
		public float TrackEnd { get; set; } = float.MaxValue;
		public float AnimationStart { get; set; }
		public float AnimationEnd { get; set; }
		public float TimeScale { get; set; } = 1f;

		// The time within the animation: wrapped for a loop, held at the end for a one-shot.
		public float AnimationTime
		{
			get
			{
				float duration = AnimationEnd - AnimationStart;
				if (Loop) return duration == 0 ? AnimationStart : TrackTime % duration + AnimationStart;
				return Math.Min(TrackTime + AnimationStart, AnimationEnd);
			}
		}

		public bool IsComplete { get { return TrackTime >= AnimationEnd - AnimationStart; } }

		internal void OnStart() { Start?.Invoke(this); }
		internal void OnInterrupt() { Interrupt?.Invoke(this); }
		internal void OnEnd() { End?.Invoke(this); }
		internal void OnDispose() { Dispose?.Invoke(this); }
		internal void OnComplete() { Complete?.Invoke(this); }
		internal void OnEvent(Spine.Event e) { Event?.Invoke(this, e); }

		public override string ToString() { return animation == null ? "<none>" : animation.Name; }
	}
}
