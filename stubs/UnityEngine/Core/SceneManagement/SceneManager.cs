// Stand-in for the engine (UnityEngine.SceneManagement): loads the scenes the start program or a test registered.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		internal sealed class SceneInfo
		{
			public int Handle;
			public string Name;
			public bool Loaded;
		}

		private sealed class Pending
		{
			public string Name;
			public LoadSceneMode Mode;
			public Scene Unload;
			public AsyncOperation Operation;
			public int Frame;
		}

		private static readonly Dictionary<string, Action<Scene>> s_builders = new Dictionary<string, Action<Scene>>();
		private static readonly List<SceneInfo> s_scenes = new List<SceneInfo>();
		private static readonly List<Pending> s_pending = new List<Pending>();
		private static int s_nextHandle = 1;
		private static SceneInfo s_active;
		private static SceneInfo s_building;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;

		// What the scene of that name creates when it is loaded.
		public static void RegisterScene(string name, Action<Scene> build) { s_builders[name] = build; }

		internal static SceneInfo Info(Scene scene) { return s_scenes.Find(s => s.Handle == scene.m_handle); }

		public static Scene GetActiveScene()
		{
			if (s_active == null) s_active = Create("Untitled");
			return new Scene(s_active.Handle);
		}
		internal static Scene SceneForNewObject() { return s_building != null ? new Scene(s_building.Handle) : GetActiveScene(); }

		public static bool SetActiveScene(Scene scene)
		{
			var info = Info(scene);
			if (info == null || !info.Loaded) return false;
			s_active = info;
			return true;
		}
		public static Scene GetSceneByName(string name)
		{
			var info = s_scenes.Find(s => s.Name == name);
			return new Scene(info != null ? info.Handle : 0);
		}

		#region Loading
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode, true); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return Queue(sceneName, mode, false); }

		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var info = Info(scene);
			if (info == null || !info.Loaded || s_scenes.Count <= 1)
			{
				Debug.LogError("Unloading the scene is not valid: " + (info?.Name ?? "unknown scene"));
				return null;
			}
			var p = new Pending { Unload = scene, Operation = new AsyncOperation(), Frame = Time.frameCount };
			s_pending.Add(p);
			return p.Operation;
		}

		private static AsyncOperation Queue(string sceneName, LoadSceneMode mode, bool sync)
		{
			if (sceneName == null || !s_builders.ContainsKey(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings (SceneManager.RegisterScene).");
				return null;
			}
			var p = new Pending { Name = sceneName, Mode = mode, Operation = new AsyncOperation(), Frame = sync ? -1 : Time.frameCount };
			s_pending.Add(p);
			return p.Operation;
		}

		// Called at the start of each frame: a load requested last frame (or earlier) is done now; an async load
		// reports progress first and waits at 0.9 while allowSceneActivation is off, as the engine does.
		internal static void Tick()
		{
			foreach (var p in s_pending.ToArray())
			{
				if (p.Name == null)
				{
					s_pending.Remove(p);
					DoUnload(Info(p.Unload));
					p.Operation.Complete();
					continue;
				}
				if (p.Frame >= 0)
				{
					// Progress here is a fixed 0.5 until two frames have passed and then 0.9; the
					// engine reports real loading progress that rises toward 0.9.
					if (Time.frameCount - p.Frame < 2) { p.Operation.progress = 0.5f; continue; }
					if (!p.Operation.allowSceneActivation) { p.Operation.progress = 0.9f; continue; }
				}
				s_pending.Remove(p);
				DoLoad(p.Name, p.Mode);
				p.Operation.Complete();
			}
		}

		private static void DoLoad(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (var old in s_scenes.ToArray()) DoUnload(old);
			var info = Create(name);
			var scene = new Scene(info.Handle);
			if (mode == LoadSceneMode.Single || s_active == null) SetActiveScene(scene);
			s_building = info;
			try { s_builders[name]?.Invoke(scene); }
			catch (Exception e) { Simulation.Report(e, null); }
			finally { s_building = null; }
			sceneLoaded?.Invoke(scene, mode);
		}

		private static void DoUnload(SceneInfo info)
		{
			if (info == null || !info.Loaded) return;
			var scene = new Scene(info.Handle);
			var roots = scene.GetRootGameObjects();
			foreach (var root in roots) Simulation.MarkDestroying(root);
			foreach (var root in roots) Simulation.DestroyNow(root);
			info.Loaded = false;
			sceneUnloaded?.Invoke(scene); // the name is still known here, as in the engine
			s_scenes.Remove(info);
			if (s_active == info)
			{
				s_active = null;
				var next = s_scenes.Find(s => s.Loaded);
				if (next != null) SetActiveScene(new Scene(next.Handle));
			}
		}

		private static SceneInfo Create(string name)
		{
			var info = new SceneInfo { Handle = s_nextHandle++, Name = name, Loaded = true };
			s_scenes.Add(info);
			return info;
		}
		#endregion

		internal static void Reset()
		{
			s_builders.Clear();
			s_pending.Clear();
			s_scenes.Clear();
			s_active = null;
			s_building = null;
		}
	}
}
