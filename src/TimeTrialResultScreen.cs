using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
	/// <summary>
	/// Screen shown after a time trial run: the level, the time (set by the save data when the
	/// level ends, in milliseconds) and whether it is a new record.
	/// </summary>
	public class TimeTrialResultScreen : MonoBehaviour
	{
		public static int Time;
		public static bool NewRecord;
		public static int Chapter;
		public static int Level;

		public Text LevelText;
		public Text TimeText;
		public GameObject NewRecordDisplay;

		private void Start()
		{
			if (LevelText != null)
			{
				LevelText.text = Helper.LevelHelper.GetLocalizedName(Chapter, Level);
			}
			if (TimeText != null)
			{
				TimeText.text = FormatTime(Time);
			}
			if (NewRecordDisplay != null)
			{
				NewRecordDisplay.SetActive(NewRecord);
			}
		}

		/// <summary>Milliseconds as minutes, seconds and hundredths: 83456 gives "01:23.45".</summary>
		private static string FormatTime(int milliseconds)
		{
			int minutes = milliseconds / 60000;
			int seconds = (milliseconds / 1000) % 60;
			int hundredths = (milliseconds / 10) % 100;
			return minutes.ToString("00") + ":" + seconds.ToString("00") + "." + hundredths.ToString("00");
		}
	}
}
