// Stand-in for the engine (UnityEngine): 2D physics queries answered from the live colliders, and the trigger messages of a frame step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = -1;
		const float MaxCastLength = 1E+06f;

		// Active, enabled colliders of the scene on the mask's layers, with their world shapes.
		static List<(Collider2D, Shape2D)> Live(int layerMask)
		{
			var result = new List<(Collider2D, Shape2D)>();
			foreach (var c in Object.FindObjectsOfType<Collider2D>())
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) result.Add((c, c.WorldShape()));
			return result;
		}

		#region Overlap
		static List<Collider2D> Area(Vector2 a, Vector2 b, int layerMask)
		{
			var area = Shape2D.Box(new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y)), new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y)));
			var found = new List<Collider2D>();
			foreach (var (c, s) in Live(layerMask))
				if (area.Overlaps(s)) found.Add(c);
			return found;
		}

		public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
		{
			var found = Area(pointA, pointB, layerMask);
			return found.Count > 0 ? found[0] : null;
		}

		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers) => Area(pointA, pointB, layerMask).ToArray();

		public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = DefaultRaycastLayers) => Fill(Area(pointA, pointB, layerMask), results);
		#endregion

		#region Casts
		// One hit per collider, nearest first.
		static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			var hits = new List<RaycastHit2D>();
			Vector2 dir = direction.normalized;
			float length = Math.Min(distance, MaxCastLength);
			if (dir == Vector2.zero || length < 0f) return hits;
			foreach (var (c, s) in Live(layerMask))
				if (s.Raycast(origin, dir, length, out float d, out Vector2 n))
					hits.Add(new RaycastHit2D { collider = c, point = origin + dir * d, normal = n, distance = d, fraction = length > 0f ? d / length : 0f });
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = Cast(origin, direction, distance, layerMask);
			return hits.Count > 0 ? hits[0] : new RaycastHit2D();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Cast(origin, direction, distance, layerMask).ToArray();

		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Fill(Cast(origin, direction, distance, layerMask), results);

		public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) => Raycast(start, end - start, (end - start).magnitude, layerMask);
		#endregion

		static int Fill<T>(List<T> found, T[] results)
		{
			int n = Math.Min(found.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = found[i];
			return n;
		}

		#region Triggers
		static HashSet<(Collider2D, Collider2D)> s_touching = new HashSet<(Collider2D, Collider2D)>();

		static Physics2D() { Simulation.Resetting += () => s_touching.Clear(); }

		// Colliders of one object or of an object and its descendants make one body, which never triggers itself.
		static bool SameBody(Collider2D a, Collider2D b) => Within(a.transform, b.transform) || Within(b.transform, a.transform);

		static bool Within(Transform t, Transform ancestor)
		{
			for (; t != null; t = t.parent) if (t == ancestor) return true;
			return false;
		}

		// Called once a frame by the frame step: pairs (at least one a trigger) that begin, keep or stop overlapping get
		// OnTriggerEnter2D / OnTriggerStay2D / OnTriggerExit2D on both objects, with the other collider as argument.
		public static void UpdateTriggers()
		{
			var live = Live(AllLayers);
			var now = new HashSet<(Collider2D, Collider2D)>();
			var entered = new List<(Collider2D, Collider2D)>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					var (a, sa) = live[i];
					var (b, sb) = live[j];
					// Any overlapping pair with a trigger counts here, even when neither object
					// has a Rigidbody2D, unlike Unity, which reports trigger contacts only when at
					// least one of the two colliders has a Rigidbody2D.
					if (!a.isTrigger && !b.isTrigger) continue;
					// Colliders are grouped into one body by the transform hierarchy alone. In
					// Unity, colliders form one body when they are attached to the same
					// Rigidbody2D, so a child collider with its own Rigidbody2D still triggers
					// against its parent there.
					if (SameBody(a, b) || !sa.Overlaps(sb)) continue;
					var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
					now.Add(pair);
					if (!s_touching.Contains(pair)) entered.Add(pair);
				}
			var previous = s_touching;
			s_touching = now;
			foreach (var pair in previous)
				if (!now.Contains(pair)) Send("OnTriggerExit2D", pair);
			foreach (var pair in entered)
				if (now.Contains(pair)) Send("OnTriggerEnter2D", pair);
			foreach (var pair in previous)
				if (now.Contains(pair)) Send("OnTriggerStay2D", pair);
		}

		internal static void EndContacts(Collider2D collider)
		{
			var ended = new List<(Collider2D, Collider2D)>();
			foreach (var pair in s_touching)
				if (ReferenceEquals(pair.Item1, collider) || ReferenceEquals(pair.Item2, collider)) ended.Add(pair);
			foreach (var pair in ended)
			{
				s_touching.Remove(pair);
				Send("OnTriggerExit2D", pair);
			}
		}

		static void Send(string message, (Collider2D, Collider2D) pair)
		{
			var (a, b) = pair;
			if (a && !a.gameObject.m_destroying && a.gameObject.activeInHierarchy) a.gameObject.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
			if (b && !b.gameObject.m_destroying && b.gameObject.activeInHierarchy) b.gameObject.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
		}
		#endregion
	}
}
