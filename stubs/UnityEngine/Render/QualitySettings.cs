// Stand-in for the engine (UnityEngine): rendering quality settings, held.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
	}
}
