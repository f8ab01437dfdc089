using UnityEngine;

namespace Pankapu.Helper
{
	/// <summary>
	/// The game's maths: easing curves (time, start value, change, duration, as in the classic
	/// tween equations), closest points, intersections of lines, segments, rays and rects, angles
	/// between lines, quadratic bezier curves and local to world rects.
	/// </summary>
	public static class Math
	{
		#region Inner Types

		public enum EEasingType
		{
			Linear,
			QuadraticIn,
			QuadraticOut,
			QuadraticInOut,
			CubicIn,
			CubicOut,
			CubicInOut,
			ExponentialIn,
			ExponentialOut,
			ExponentialInOut,

			// Older names still read by some callers.
			LINEAR = Linear,
			QUADRATIC_EASEOUT = QuadraticOut,
			QUADRATIC_EASEIN_OUT = QuadraticInOut,
		}

		#endregion

		#region Easing

		/// <summary>
		/// Value of the easing curve at time t, going from start to start + change over duration.
		/// With clamp, t is kept within 0 and duration so the value never overshoots.
		/// </summary>
		public static float Ease(EEasingType type, float t, float start, float change, float duration, bool clamp = false)
		{
			switch (type)
			{
				case EEasingType.QuadraticIn: return EaseInQuad(t, start, change, duration, clamp);
				case EEasingType.QuadraticOut: return EaseOutQuad(t, start, change, duration, clamp);
				case EEasingType.QuadraticInOut: return EaseInOutQuad(t, start, change, duration, clamp);
				case EEasingType.CubicIn: return EaseInCubic(t, start, change, duration, clamp);
				case EEasingType.CubicOut: return EaseOutCubic(t, start, change, duration, clamp);
				case EEasingType.CubicInOut: return EaseInOutCubic(t, start, change, duration, clamp);
				case EEasingType.ExponentialIn: return EaseInExpo(t, start, change, duration, clamp);
				case EEasingType.ExponentialOut: return EaseOutExpo(t, start, change, duration, clamp);
				case EEasingType.ExponentialInOut: return EaseInOutExpo(t, start, change, duration, clamp);
				default: return Linear(t, start, change, duration, clamp);
			}
		}

		public static float Linear(this float t, float start, float change, float duration, bool clamp = false)
		{
			return start + change * progress(t, duration, clamp);
		}

		public static float EaseInQuad(float t, float start, float change, float duration, bool clamp = false)
		{
			float p = progress(t, duration, clamp);
			return start + change * p * p;
		}

		public static float EaseOutQuad(float t, float start, float change, float duration, bool clamp = false)
		{
			float p = progress(t, duration, clamp);
			return start - change * p * (p - 2f);
		}

		public static float EaseInOutQuad(float t, float start, float change, float duration, bool clamp = false)
		{
			float p = progress(t, duration, clamp) * 2f;
			if (p < 1f)
			{
				return start + change * 0.5f * p * p;
			}
			p -= 1f;
			return start - change * 0.5f * (p * (p - 2f) - 1f);
		}

		public static float EaseInCubic(float t, float start, float change, float duration, bool clamp = false)
		{
			float p = progress(t, duration, clamp);
			return start + change * p * p * p;
		}

		public static float EaseOutCubic(float t, float start, float change, float duration, bool clamp = false)
		{
			float p = progress(t, duration, clamp) - 1f;
			return start + change * (p * p * p + 1f);
		}

		public static float EaseInOutCubic(float t, float start, float change, float duration, bool clamp = false)
		{
			float p = progress(t, duration, clamp) * 2f;
			if (p < 1f)
			{
				return start + change * 0.5f * p * p * p;
			}
			p -= 2f;
			return start + change * 0.5f * (p * p * p + 2f);
		}

		public static float EaseInExpo(float t, float start, float change, float duration, bool clamp = false)
		{
			float p = progress(t, duration, clamp);
			return p <= 0f ? start : start + change * Mathf.Pow(2f, 10f * (p - 1f));
		}

		public static float EaseOutExpo(float t, float start, float change, float duration, bool clamp = false)
		{
			float p = progress(t, duration, clamp);
			return p >= 1f ? start + change : start + change * (1f - Mathf.Pow(2f, -10f * p));
		}

		public static float EaseInOutExpo(float t, float start, float change, float duration, bool clamp = false)
		{
			float p = progress(t, duration, clamp);
			if (p <= 0f)
			{
				return start;
			}
			if (p >= 1f)
			{
				return start + change;
			}
			p *= 2f;
			if (p < 1f)
			{
				return start + change * 0.5f * Mathf.Pow(2f, 10f * (p - 1f));
			}
			return start + change * 0.5f * (2f - Mathf.Pow(2f, -10f * (p - 1f)));
		}

		/// <summary>Time over duration; a zero duration counts as already finished.</summary>
		private static float progress(float t, float duration, bool clamp)
		{
			if (duration <= 0f)
			{
				return 1f;
			}
			if (clamp)
			{
				t = Mathf.Clamp(t, 0f, duration);
			}
			return t / duration;
		}

		#endregion

		#region Vectors and angles

		public static Vector2 Abs(Vector2 v)
		{
			return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
		}

		/// <summary>
		/// Angle in degrees between two lines given by their directions, from 0 to 90: a line has
		/// no way, so opposite directions make the same line.
		/// </summary>
		public static float AngleBetweenLine(Vector2 direction1, Vector2 direction2)
		{
			float lengths = direction1.magnitude * direction2.magnitude;
			if (lengths == 0f)
			{
				return 0f;
			}
			float cos = Mathf.Abs(Vector2.Dot(direction1, direction2)) / lengths;
			return Mathf.Acos(Mathf.Clamp01(cos)) * Mathf.Rad2Deg;
		}

		/// <summary>
		/// AngleBetweenLine for two unit directions whose components are already absolute values.
		/// </summary>
		public static float AngleBetweenLineOptimizedAbs(Vector2 absDirection1, Vector2 absDirection2)
		{
			return Mathf.Acos(Mathf.Clamp01(absDirection1.x * absDirection2.x + absDirection1.y * absDirection2.y)) * Mathf.Rad2Deg;
		}

		#endregion

		#region Closest points and distances

		/// <summary>
		/// Point of the line through a and b nearest to point; with clampToSegment, the nearest
		/// point of the segment from a to b.
		/// </summary>
		public static Vector3 GetClosestPointOnLine(Vector3 a, Vector3 b, Vector3 point, bool clampToSegment)
		{
			Vector3 ab = b - a;
			float sqrLength = ab.sqrMagnitude;
			if (sqrLength == 0f)
			{
				return a;
			}
			float t = Vector3.Dot(point - a, ab) / sqrLength;
			if (clampToSegment)
			{
				t = Mathf.Clamp01(t);
			}
			return a + ab * t;
		}

		public static Vector2 GetClosestPointOnLineV2(Vector2 a, Vector2 b, Vector2 point, bool clampToSegment)
		{
			return GetClosestPointOnLine(a, b, point, clampToSegment);
		}

		/// <summary>
		/// Projects point on the line through a and b; returns whether the projection falls within
		/// the segment from a to b. closestPoint is the projection kept within the segment.
		/// </summary>
		public static bool GetClosestPointOnSegment(Vector2 a, Vector2 b, Vector2 point, out Vector2 closestPoint)
		{
			bool onSegment;
			closestPoint = GetClosestPointOnSegment(a, b, point, out onSegment);
			return onSegment;
		}

		/// <summary>
		/// Projection of point on the segment from a to b (kept within it); onSegment tells whether
		/// the projection on the line already fell within the segment.
		/// </summary>
		public static Vector2 GetClosestPointOnSegment(Vector2 a, Vector2 b, Vector2 point, out bool onSegment)
		{
			Vector2 ab = b - a;
			float sqrLength = ab.sqrMagnitude;
			if (sqrLength == 0f)
			{
				onSegment = point == a;
				return a;
			}
			float t = Vector2.Dot(point - a, ab) / sqrLength;
			onSegment = t >= 0f && t <= 1f;
			return a + ab * Mathf.Clamp01(t);
		}

		/// <summary>Distance from point to the line through a and b.</summary>
		public static float DistanceFromPointToLine(Vector2 point, Vector2 a, Vector2 b)
		{
			return Vector2.Distance(point, GetClosestPointOnLineV2(a, b, point, false));
		}

		#endregion

		#region Intersections

		/// <summary>
		/// Intersection of the lines (a1, a2) and (b1, b2); false when they are parallel. With
		/// segmentsOnly, the point must also lie within both segments.
		/// </summary>
		public static bool LinesIntersection(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, bool segmentsOnly, out Vector2 intersection)
		{
			intersection = Vector2.zero;
			Vector2 a = a2 - a1;
			Vector2 b = b2 - b1;
			float denominator = cross(a, b);
			if (denominator == 0f)
			{
				return false;
			}
			Vector2 delta = b1 - a1;
			float ta = cross(delta, b) / denominator;
			float tb = cross(delta, a) / denominator;
			if (segmentsOnly && (ta < 0f || ta > 1f || tb < 0f || tb > 1f))
			{
				return false;
			}
			intersection = a1 + a * ta;
			return true;
		}

		/// <summary>Where the ray from origin towards direction meets the segment (p1, p2).</summary>
		public static bool RayIntersectionWithSegment(Vector2 origin, Vector2 direction, Vector2 p1, Vector2 p2, out Vector2 intersection)
		{
			return RayIntersectionWithSegmentOptimized(origin, new Vector2(-direction.y, direction.x), p1, p2 - p1, out intersection);
		}

		/// <summary>
		/// RayIntersectionWithSegment with the ray given by its perpendicular (-y, x) and the
		/// segment by its start and its vector: GravityBehaviour casts its feet rays along gravity
		/// by passing (-gravity.y, gravity.x).
		/// </summary>
		public static bool RayIntersectionWithSegmentOptimized(Vector2 origin, Vector2 perpendicular, Vector2 segmentStart, Vector2 segment, out Vector2 intersection)
		{
			intersection = Vector2.zero;
			Vector2 direction = new Vector2(perpendicular.y, -perpendicular.x);
			float denominator = cross(direction, segment);
			if (denominator == 0f)
			{
				return false;
			}
			Vector2 delta = segmentStart - origin;
			float rayT = cross(delta, segment) / denominator;
			float segmentT = cross(delta, direction) / denominator;
			if (rayT < 0f || segmentT < 0f || segmentT > 1f)
			{
				return false;
			}
			intersection = origin + direction * rayT;
			return true;
		}

		/// <summary>Whether the segment (p1, p2) touches the rect, ends inside included.</summary>
		public static bool LineIntersectsRect(Vector2 p1, Vector2 p2, Rect rect)
		{
			if (rect.Contains(p1) || rect.Contains(p2))
			{
				return true;
			}
			Vector2 bottomLeft = new Vector2(rect.xMin, rect.yMin);
			Vector2 bottomRight = new Vector2(rect.xMax, rect.yMin);
			Vector2 topLeft = new Vector2(rect.xMin, rect.yMax);
			Vector2 topRight = new Vector2(rect.xMax, rect.yMax);
			Vector2 point;
			return LinesIntersection(p1, p2, bottomLeft, bottomRight, true, out point)
				|| LinesIntersection(p1, p2, bottomRight, topRight, true, out point)
				|| LinesIntersection(p1, p2, topRight, topLeft, true, out point)
				|| LinesIntersection(p1, p2, topLeft, bottomLeft, true, out point);
		}

		private static float cross(Vector2 a, Vector2 b)
		{
			return a.x * b.y - a.y * b.x;
		}

		#endregion

		#region Bezier curves

		/// <summary>Point at t (0 to 1) of the quadratic bezier curve start, control, end.</summary>
		public static Vector3 GetBezierPoint(Vector3 start, Vector3 control, Vector3 end, float t)
		{
			float u = 1f - t;
			return u * u * start + 2f * u * t * control + t * t * end;
		}

		/// <summary>count points evenly spread in t along the curve, both ends included.</summary>
		public static Vector2[] GetBezierPointsV2(Vector2 start, Vector2 control, Vector2 end, int count)
		{
			Vector2[] points = new Vector2[Mathf.Max(2, count)];
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = GetBezierPoint(start, control, end, i / (float)(points.Length - 1));
			}
			return points;
		}

		/// <summary>count points evenly spread in t along the curve, both ends included.</summary>
		public static Vector3[] GetBezierPointsV3(Vector3 start, Vector3 control, Vector3 end, int count)
		{
			Vector3[] points = new Vector3[Mathf.Max(2, count)];
			GetBezierPointsV3(start, control, end, points);
			return points;
		}

		/// <summary>Fills points with positions evenly spread in t along the curve.</summary>
		public static void GetBezierPointsV3(Vector3 start, Vector3 control, Vector3 end, Vector3[] points)
		{
			int last = points.Length - 1;
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = GetBezierPoint(start, control, end, last > 0 ? i / (float)last : 0f);
			}
		}

		/// <summary>Length of the curve measured along precision points of it.</summary>
		public static float ComputeApproximativeBezierCurveLength(Vector2 start, Vector2 control, Vector2 end, int precision)
		{
			return ComputeApproximativeBezierCurveLength(GetBezierPointsV2(start, control, end, precision));
		}

		public static float ComputeApproximativeBezierCurveLength(Vector2[] points)
		{
			float length = 0f;
			for (int i = 1; i < points.Length; i++)
			{
				length += Vector2.Distance(points[i - 1], points[i]);
			}
			return length;
		}

		public static float ComputeApproximativeBezierCurveLength(Vector3[] points)
		{
			float length = 0f;
			for (int i = 1; i < points.Length; i++)
			{
				length += Vector3.Distance(points[i - 1], points[i]);
			}
			return length;
		}

		#endregion

		#region Spaces

		/// <summary>
		/// World rect of a rect given in transform's local space: its corners go through the
		/// transform (so a mirrored transform mirrors the rect), or, with ignoreScale, the rect
		/// keeps its size, is moved by the transform's position and mirrored with its facing.
		/// </summary>
		public static Rect ConvertFromLocalToWorldSpace(this Transform transform, Rect localRect, bool ignoreScale = false)
		{
			if (ignoreScale)
			{
				Vector3 position = transform.position;
				float x = transform.lossyScale.x < 0 ? -localRect.xMax : localRect.x;
				return new Rect(x + position.x, localRect.y + position.y, localRect.width, localRect.height);
			}

			Vector3 corner1 = transform.TransformPoint(new Vector3(localRect.xMin, localRect.yMin, 0f));
			Vector3 corner2 = transform.TransformPoint(new Vector3(localRect.xMax, localRect.yMax, 0f));
			return Rect.MinMaxRect(Mathf.Min(corner1.x, corner2.x), Mathf.Min(corner1.y, corner2.y), Mathf.Max(corner1.x, corner2.x), Mathf.Max(corner1.y, corner2.y));
		}

		#endregion
	}
}
