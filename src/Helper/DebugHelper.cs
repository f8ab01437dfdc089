/*
 * Marks a point with a horizontal and a vertical debug line crossing it, each spanning ±1000000
 * units.
 */
using UnityEngine;

namespace Pankapu.Helper {
	public static class DebugHelper {
		public static void DrawPoint (Vector2 position, Color color) {
			Debug.DrawLine (new Vector3 (position.x, -1000000), new Vector3 (position.x, 1000000), color);
			Debug.DrawLine (new Vector3 (-1000000, position.y), new Vector3 (1000000, position.y), color);
		}
	}
}
