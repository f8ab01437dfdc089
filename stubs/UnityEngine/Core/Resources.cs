// Stand-in for the engine (UnityEngine): assets looked up by the path the start program or a test registered them under.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly List<KeyValuePair<string, Object>> s_assets = new List<KeyValuePair<string, Object>>();

		// Makes an asset loadable under a path like "Chapters/Chapter1"; a GameObject becomes a prefab (out of the scene).
		public static void Register(string path, Object asset)
		{
			s_assets.Add(new KeyValuePair<string, Object>(Normalize(path), Simulation.MarkAsAsset(asset)));
		}

		private static string Normalize(string path) { return (path ?? "").Replace('\\', '/').Trim('/').ToLowerInvariant(); }

		private static Object Match(Object asset, Type type)
		{
			if (asset == null) return null;
			if (type.IsInstanceOfType(asset)) return asset;
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			var p = Normalize(path);
			foreach (var a in s_assets)
			{
				if (a.Key != p) continue;
				var m = Match(a.Value, systemTypeInstance);
				if (m != null) return m;
			}
			return null;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var p = Normalize(path);
			var found = new List<Object>();
			foreach (var a in s_assets)
			{
				if (p.Length > 0 && a.Key != p && !a.Key.StartsWith(p + "/")) continue;
				var m = Match(a.Value, systemTypeInstance);
				if (m != null) found.Add(m);
			}
			return found.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Frees nothing and returns an operation that is already done, where the engine
			// unloads unreferenced assets over the following frames.
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}

		internal static void Reset() { s_assets.Clear(); }
	}
}
