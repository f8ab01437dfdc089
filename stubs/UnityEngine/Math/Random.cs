// Stand-in for the engine (UnityEngine): seeded random numbers.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_random = new System.Random(0);

		public static void InitState(int seed) { s_random = new System.Random(seed); }

		// [0, 1] inclusive, as the engine.
		public static float value => (float)(s_random.Next(0, 16777217) / 16777216.0);

		// Floats: min and max inclusive. Ints: max exclusive (reversed bounds give max < n <= min).
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => max == min ? min : max > min ? s_random.Next(min, max) : s_random.Next(max + 1, min + 1);

		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = value * 2f * Mathf.PI, r = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
			}
		}
	}
}
