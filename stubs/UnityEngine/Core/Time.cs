// Stand-in for the engine (UnityEngine): frame time, advanced by Simulation.Step.
namespace UnityEngine
{
	public static class Time
	{
		private static float s_timeScale = 1f;
		internal static float s_deltaTime;

		public static float deltaTime { get { return s_deltaTime; } }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; internal set; }
		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		internal static void Reset()
		{
			s_timeScale = 1f;
			s_deltaTime = 0f;
			unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}
}
