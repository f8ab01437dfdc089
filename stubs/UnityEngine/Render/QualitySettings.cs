// Stand-in for the engine (UnityEngine): rendering quality settings, held; a reset brings back the project's defaults.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static QualitySettings() { Simulation.Resetting += () => { vSyncCount = 1; antiAliasing = 0; }; }

		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
	}
}
