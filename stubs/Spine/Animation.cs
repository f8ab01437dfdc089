// Stand-in for the Spine runtime (spine-csharp): an animation (name, length, keyed events) and its events.
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public string name;
		public float duration;
		// The events keyed on this animation, in time order (no other timelines: nothing is drawn).
		public readonly List<Event> events = new List<Event>();

		public Animation(string name, float duration, IEnumerable<Event> events = null)
		{
			this.name = name;
			this.duration = duration;
			if (events != null) this.events.AddRange(events);
			this.events.Sort((a, b) => a.Time.CompareTo(b.Time));
		}

		public string Name { get { return name; } }
		public float Duration { get { return duration; } set { duration = value; } }
		public List<Event> Events { get { return events; } }

		public override string ToString() { return name; }
	}

	public class EventData
	{
		public string name;

		public EventData(string name) { this.name = name; }

		public string Name { get { return name; } }
		public int Int { get; set; }
		public float Float { get; set; }
		public string String { get; set; }

		public override string ToString() { return name; }
	}

	public class Event
	{
		public readonly EventData data;

		public Event(float time, EventData data)
		{
			Time = time;
			this.data = data;
			Int = data.Int;
			Float = data.Float;
			String = data.String;
		}

		public EventData Data { get { return data; } }
		public float Time { get; private set; }
		public int Int { get; set; }
		public float Float { get; set; }
		public string String { get; set; }

		public override string ToString() { return Data.Name; }
	}
}
