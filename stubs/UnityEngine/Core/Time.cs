// Stand-in for the engine (UnityEngine): frame time, advanced by Simulation.Step.
namespace UnityEngine
{
	public static class Time
	{
		private static float s_timeScale = 1f;
		internal static float s_deltaTime;

		public static float deltaTime { get { return s_deltaTime; } }
		public static float unscaledDeltaTime { get; internal set; }
		public static float smoothDeltaTime { get { return s_deltaTime; } }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		internal static float levelLoadTime;
		public static float realtimeSinceStartup { get; internal set; }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get; internal set; }
		public static bool inFixedTimeStep { get; internal set; }
		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		internal static void Reset()
		{
			s_timeScale = 1f;
			s_deltaTime = 0f;
			unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = fixedTime = levelLoadTime = 0f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
			inFixedTimeStep = false;
		}
	}
}
