using UnityEngine;

namespace Pankapu.Helper
{
	/// <summary>
	/// Level numbers, ids and names. A level id packs its chapter and level as chapter * 100 +
	/// level, so chapter 2 level 5 is 205.
	/// </summary>
	public class LevelHelper
	{
		public static string[] LevelsLabel = {"L00","L01","L02","L03","L04","L05","L06","L07","L08","L09","L10"};
		/// <summary>
		/// Parallel to LevelsLabel, index for index.
		/// </summary>
		public static int[] LevelsValue = {0,1,2,3,4,5,6,7,8,9,10};

		public static int GetLevelId(int chapter, int level)
		{
			return chapter * 100 + level;
		}

		public static void GetChapterAndLevel(int levelId, out int chapter, out int level)
		{
			chapter = levelId / 100;
			level = levelId % 100;
		}

		public static string GetNameKey(int chapter, int level)
		{
			// Zero-padded to two digits: chapter 3 level 7 gives "LEVELNAME_03_07".
			return "LEVELNAME_" + chapter.ToString("00") + "_" + level.ToString("00");
		}

		public static string GetLocalizedName(int chapter, int level)
		{
			return LocalizationManager.Singleton[GetNameKey(chapter, level)];
		}

		public static string GetAreaNameKey(ChapterData.LevelData.EArea area)
		{
			// The area's name in capitals: TheGarden gives "AREANAME_THEGARDEN".
			return "AREANAME_" + area.ToString().ToUpperInvariant();
		}

		public static string GetLocalizedAreaName(ChapterData.LevelData.EArea area)
		{
			return LocalizationManager.Singleton[GetAreaNameKey(area)];
		}
	}
}
