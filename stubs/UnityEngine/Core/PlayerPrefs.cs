// Stand-in for the engine (UnityEngine): preferences kept in memory and saved to a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static Dictionary<string, string[]> s_values;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		private static Dictionary<string, string[]> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = new Dictionary<string, string[]>();
					if (File.Exists(FilePath))
						s_values = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)) ?? s_values;
				}
				return s_values;
			}
		}

		private static string Get(string key, string type) { return Values.TryGetValue(key, out var v) && v[0] == type ? v[1] : null; }
		private static void Set(string key, string type, string value) { Values[key] = new[] { type, value }; }

		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "string", value); }
		public static int GetInt(string key, int defaultValue = 0) { var v = Get(key, "int"); return v != null ? int.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { var v = Get(key, "float"); return v != null ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Get(key, "string") ?? defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		/// <summary>
		/// Writes every key to one JSON file; the engine keeps preferences in a platform store,
		/// such as the registry on Windows.
		/// </summary>
		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}

		// Forgets the values in memory; the next access reads the saved file again.
		internal static void Reset() { s_values = null; }
	}
}
