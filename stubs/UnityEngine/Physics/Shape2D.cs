// Stand-in for the engine (UnityEngine): world-space outline of a 2D collider and the geometry tests behind Physics2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal sealed class Shape2D
	{
		public bool IsCircle;
		public Vector2 Center;
		public float Radius;
		public readonly List<Vector2[]> Paths = new List<Vector2[]>();
		public bool Closed;
		public Vector2 Min;
		public Vector2 Max;

		public static Shape2D Circle(Vector2 center, float radius)
		{
			var s = new Shape2D { IsCircle = true, Center = center, Radius = radius, Closed = true };
			s.Min = center - new Vector2(radius, radius);
			s.Max = center + new Vector2(radius, radius);
			return s;
		}

		public static Shape2D Outline(bool closed, params Vector2[][] paths)
		{
			var s = new Shape2D { Closed = closed };
			float x0 = float.PositiveInfinity, y0 = float.PositiveInfinity, x1 = float.NegativeInfinity, y1 = float.NegativeInfinity;
			foreach (var p in paths)
			{
				if (p == null || p.Length == 0) continue;
				s.Paths.Add(p);
				foreach (var v in p) { x0 = Math.Min(x0, v.x); y0 = Math.Min(y0, v.y); x1 = Math.Max(x1, v.x); y1 = Math.Max(y1, v.y); }
			}
			s.Min = new Vector2(x0, y0);
			s.Max = new Vector2(x1, y1);
			return s;
		}

		public static Shape2D Box(Vector2 min, Vector2 max) => Outline(true, new[] { min, new Vector2(max.x, min.y), max, new Vector2(min.x, max.y) });

		public bool Empty => !IsCircle && Paths.Count == 0;

		IEnumerable<(Vector2, Vector2)> Segments()
		{
			foreach (var p in Paths)
			{
				int n = p.Length;
				if (n == 1) { yield return (p[0], p[0]); continue; }
				for (int i = 0; i + 1 < n; i++) yield return (p[i], p[i + 1]);
				if (Closed && n > 2) yield return (p[n - 1], p[0]);
			}
		}

		static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

		static float SegmentDistanceSq(Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 ab = b - a;
			float len = ab.sqrMagnitude;
			float t = len > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / len) : 0f;
			return (a + ab * t - p).sqrMagnitude;
		}

		static bool SegmentsTouch(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
		{
			float d1 = Cross(b - a, c - a), d2 = Cross(b - a, d - a), d3 = Cross(d - c, a - c), d4 = Cross(d - c, b - c);
			if (((d1 > 0f && d2 < 0f) || (d1 < 0f && d2 > 0f)) && ((d3 > 0f && d4 < 0f) || (d3 < 0f && d4 > 0f))) return true;
			const float eps = 1E-10f;
			return SegmentDistanceSq(c, a, b) < eps || SegmentDistanceSq(d, a, b) < eps || SegmentDistanceSq(a, c, d) < eps || SegmentDistanceSq(b, c, d) < eps;
		}

		// Inside a closed shape (even-odd over all paths, so inner paths are holes), or on its outline.
		public bool Contains(Vector2 p)
		{
			if (p.x < Min.x || p.y < Min.y || p.x > Max.x || p.y > Max.y) return false;
			if (IsCircle) return (p - Center).sqrMagnitude <= Radius * Radius;
			bool inside = false;
			foreach (var (a, b) in Segments())
			{
				if (SegmentDistanceSq(p, a, b) < 1E-10f) return true;
				if (Closed && (a.y > p.y) != (b.y > p.y) && p.x < a.x + (p.y - a.y) * (b.x - a.x) / (b.y - a.y)) inside = !inside;
			}
			return inside;
		}

		float DistanceSq(Vector2 p)
		{
			float best = float.PositiveInfinity;
			foreach (var (a, b) in Segments()) best = Math.Min(best, SegmentDistanceSq(p, a, b));
			return best;
		}

		public bool Overlaps(Shape2D o)
		{
			if (Empty || o.Empty) return false;
			if (Max.x < o.Min.x || o.Max.x < Min.x || Max.y < o.Min.y || o.Max.y < Min.y) return false;
			if (IsCircle && o.IsCircle) { float r = Radius + o.Radius; return (Center - o.Center).sqrMagnitude <= r * r; }
			if (IsCircle || o.IsCircle)
			{
				Shape2D c = IsCircle ? this : o, s = IsCircle ? o : this;
				return (s.Closed && s.Contains(c.Center)) || s.DistanceSq(c.Center) <= c.Radius * c.Radius;
			}
			foreach (var (a, b) in Segments())
				foreach (var (c, d) in o.Segments())
					if (SegmentsTouch(a, b, c, d)) return true;
			return (o.Closed && o.Contains(Paths[0][0])) || (Closed && Contains(o.Paths[0][0]));
		}

		// Nearest crossing of the ray (unit direction) within length; a ray starting inside a closed shape hits at once.
		public bool Raycast(Vector2 origin, Vector2 dir, float length, out float distance, out Vector2 normal)
		{
			distance = 0f;
			normal = -dir;
			if (Empty) return false;
			if (Closed && Contains(origin)) return true;
			distance = float.PositiveInfinity;
			if (IsCircle)
			{
				Vector2 m = origin - Center;
				float b = Vector2.Dot(m, dir), c = m.sqrMagnitude - Radius * Radius, disc = b * b - c;
				if (disc < 0f) return false;
				float t = -b - (float)Math.Sqrt(disc);
				if (t < 0f || t > length) return false;
				distance = t;
				normal = (origin + dir * t - Center).normalized;
				return true;
			}
			foreach (var (a, b) in Segments())
			{
				Vector2 e = b - a, ao = a - origin;
				float den = Cross(dir, e);
				if (Math.Abs(den) < 1E-12f) continue;
				float t = Cross(ao, e) / den, u = Cross(ao, dir) / den;
				if (t < 0f || t > length || u < 0f || u > 1f || t >= distance) continue;
				distance = t;
				normal = new Vector2(-e.y, e.x).normalized;
				if (Vector2.Dot(normal, dir) > 0f) normal = -normal;
			}
			return !float.IsPositiveInfinity(distance);
		}
	}
}
