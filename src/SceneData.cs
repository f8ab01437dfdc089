using System;
using System.Collections.Generic;

namespace Pankapu
{
	/// <summary>
	/// Which scene holds each part of each level. An entry may require a game data bool variable
	/// to be set, so a level part can open another scene once something happened; the first
	/// matching entry wins, and without one the scene is named "C{chapter}_L{level}_P{part}".
	/// </summary>
	public class SceneData : ScriptableSingleton<SceneData>
	{
		[Serializable]
		public class Entry
		{
			public int Chapter;
			public int Level;
			public int Part;
			public string SceneName;
			public string RequiredBoolVariable = string.Empty;
		}

		public List<Entry> Scenes = new List<Entry>();

		public string GetScene(int chapter, int level, int part, GameDataManager.GameData data)
		{
			for (int i = 0; i < Scenes.Count; i++)
			{
				Entry entry = Scenes[i];
				if (entry.Chapter == chapter && entry.Level == level && entry.Part == part
					&& (string.IsNullOrEmpty(entry.RequiredBoolVariable) || (data != null && data.GetBoolVariable(entry.RequiredBoolVariable))))
				{
					return entry.SceneName;
				}
			}
			return "C" + chapter.ToString("00") + "_L" + level.ToString("00") + "_P" + part.ToString("00");
		}
	}
}
