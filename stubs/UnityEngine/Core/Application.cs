// Stand-in for the engine (UnityEngine): the running player (data folders under GAME_STANDIN_DATA or the temp folder, quit, URLs).
using System;
using System.Collections.Generic;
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

		public static string persistentDataPath { get { return Folder(Path.Combine(Root, "persistent")); } }
		public static string dataPath { get { return Folder(Path.Combine(Root, "data")); } }
		public static string streamingAssetsPath { get { return Folder(Path.Combine(Root, "data", "StreamingAssets")); } }

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string version { get; set; } = "1.0";
		public static int targetFrameRate { get; set; } = -1;

		// What the game asked for: quitting and opened URLs are recorded, not done.
		public static bool QuitRequested { get; private set; }
		public static readonly List<string> OpenedURLs = new List<string>();
		public static event Action quitting;

		public static void Quit() { Quit(0); }
		public static void Quit(int exitCode)
		{
			if (QuitRequested) return;
			QuitRequested = true;
			PlayerPrefs.Save();
			quitting?.Invoke();
		}
		public static void OpenURL(string url) { OpenedURLs.Add(url); }

		internal static void Reset()
		{
			QuitRequested = false;
			OpenedURLs.Clear();
			targetFrameRate = -1;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32
	}

}
