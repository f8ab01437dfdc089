// Stand-in for the engine (UnityEngine): the running player (data folder under GAME_STANDIN_DATA or the temp folder, quit).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		private static string Root
		{
			get
			{
				var env = Environment.GetEnvironmentVariable("GAME_STANDIN_DATA");
				return string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "game-standin") : env;
			}
		}
		private static string Folder(string path) { Directory.CreateDirectory(path); return path; }

		/// <summary>
		/// Unlike Unity's per-product folder, this sits under Root and is created on each read.
		/// </summary>
		public static string persistentDataPath { get { return Folder(Path.Combine(Root, "persistent")); } }

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string version { get; set; } = "1.0";

		// Quitting is recorded, not done.
		private static bool s_quitRequested;
		public static event Action quitting;

		public static void Quit() { Quit(0); }
		/// <summary>
		/// exitCode is ignored; Unity's player exits with it.
		/// </summary>
		public static void Quit(int exitCode)
		{
			if (s_quitRequested) return;
			s_quitRequested = true;
			PlayerPrefs.Save();
			quitting?.Invoke();
		}

		internal static void Reset()
		{
			s_quitRequested = false;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32
	}

}
