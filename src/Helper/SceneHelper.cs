using UnityEngine.SceneManagement;

namespace Pankapu.Helper
{
	/// <summary>
	/// Reads a level's indexes from its scene name, "C{chapter}_L{level}" optionally followed by
	/// "_P{part}": "C02_L05_P03" is chapter 2, level 5, part 3.
	/// </summary>
	public class SceneHelper
	{
		/// <summary>
		/// False when the active scene's name does not start with a chapter and a level; the third
		/// index is 0 when the name has no part.
		/// </summary>
		public static bool GetLevelIndexesFromActiveScene(out int chapter, out int level, out int part)
		{
			return GetLevelIndexes(SceneManager.GetActiveScene().name, out chapter, out level, out part);
		}

		public static bool GetLevelIndexes(string sceneName, out int chapter, out int level, out int part)
		{
			chapter = 0;
			level = 0;
			part = 0;
			if (string.IsNullOrEmpty(sceneName))
			{
				return false;
			}

			string[] tokens = sceneName.Split('_');
			if (tokens.Length < 2
				|| !parseToken(tokens[0], 'C', out chapter)
				|| !parseToken(tokens[1], 'L', out level))
			{
				chapter = 0;
				level = 0;
				return false;
			}

			if (tokens.Length > 2)
			{
				parseToken(tokens[2], 'P', out part);
			}
			return true;
		}

		private static bool parseToken(string token, char prefix, out int value)
		{
			value = 0;
			return token.Length > 1 && token[0] == prefix && int.TryParse(token.Substring(1), out value);
		}
	}
}
