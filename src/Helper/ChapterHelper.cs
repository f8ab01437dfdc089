/*
 * Builds localization keys from chapter numbers and looks up the chapter's localized name.
 */
using UnityEngine;

namespace Pankapu.Helper
{
	public class ChapterHelper {
		public static string[] ChaptersLabel  = {"C01","C02","C03","C04","C05","C06","C07","C08"};	
		public static int[] ChaptersValue = {1,2,3,4,5,6,7,8};	

		public static string GetNameKey(int chapter)
		{
			// The number is padded to two digits: chapter 3 gives "CHAPTERNAME_03".
			return "CHAPTERNAME_" + chapter.ToString("00");
		}

		public static string GetLocalizedName(int chapter)
		{
			return LocalizationManager.Singleton [GetNameKey(chapter)];
		}
	}
}
