// Stand-in for the engine (UnityEngine): circle-shaped 2D collider (radius scaled by the larger of the x/y scales).
using System;

namespace UnityEngine
{
	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		internal override Shape2D WorldShape()
		{
			Vector3 s = transform.lossyScale;
			return Shape2D.Circle(ToWorld(Vector2.zero), radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
		}
	}
}
