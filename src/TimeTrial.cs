/*
 * Time trial HUD. It hides itself unless the time trial is enabled, and on Start spawns a ghost
 * when the saved ghost data for the current level has more than one entry. Each LateUpdate
 * compares the elapsed time in milliseconds with the gold, silver and bronze limits, which are
 * multiplied by 1000 and so appear to be seconds, and shows the best medal still reachable with
 * its target time. Times are formatted by ConvertTimeToString as mm:ss:mmm from cached digit
 * strings and one shared StringBuilder.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using Pankapu;

namespace Pankapu {

	public class TimeTrial : MonoBehaviour {

		#region Fields

		// Inspector

		public TimeTrialGhost Ghost;
		public Text TimeDisplay;
		public Image MedalDisplay;
		public Text TargetTime;
		
		public Sprite GoldMedal;
		public Sprite SilverMedal;
		public Sprite BronzeMedal;

		// Others

		private const string COLON = ":";
		/// <summary>
		/// Single-digit strings, indexed by digit value.
		/// </summary>
		private static readonly string[] s_numbers = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

		/// <summary>
		/// Capacity and maximum capacity of 9 match the nine characters of "mm:ss:mmm"; one builder
		/// is shared by all calls.
		/// </summary>
		private static StringBuilder s_stringBuilder = new StringBuilder(9, 9);

		#endregion // Fields

		#region Unity Methods

		void Start() {
			if (!GameManager.TimeTrialEnabled) {
				gameObject.SetActive(false);
				return;
			}

			GameDataManager.GameData.ChapterData chapterData = GameDataManager.Singleton.CurrentData.ChaptersData.GetChapterData(
				InSceneSingleton<GameManager>.Singleton.Chapter,
				true
			);

			GameDataManager.GameData.ChapterData.LevelData levelData = chapterData.GetLevelData(
				InSceneSingleton<GameManager>.Singleton.Level,
				true
			);

			// A ghost needs more than one recorded entry.
			if (levelData.TimeTrialGhost.Count > 1) {
				TimeTrialGhost ghost = Instantiate(Ghost);
				ghost.Initialize(levelData.TimeTrialGhost);
			}
		}

		void OnDestroy() {
			Ghost = null;
			TimeDisplay = null;
			MedalDisplay = null;
			TargetTime = null;

			GoldMedal = null;
			SilverMedal = null;
			BronzeMedal = null;
		}

		void LateUpdate() {
			if (TimeManager.Singleton.TimeElapsed <= GameManager.TimeTrialInfo.Gold * 1000) {
				// The sprite check rewrites the target text only when the medal changes, not every
				// frame.
				if (MedalDisplay.sprite != GoldMedal) {
					MedalDisplay.sprite = GoldMedal;
					TargetTime.text = ConvertTimeToString(GameManager.TimeTrialInfo.Gold * 1000);
				}
			} else if (TimeManager.Singleton.TimeElapsed <= GameManager.TimeTrialInfo.Silver * 1000) {
				if (MedalDisplay.sprite != SilverMedal) {
					MedalDisplay.sprite = SilverMedal;
					TargetTime.text = ConvertTimeToString(GameManager.TimeTrialInfo.Silver * 1000);
				}
			} else if (TimeManager.Singleton.TimeElapsed <= GameManager.TimeTrialInfo.Bronze * 1000) {
				if (MedalDisplay.sprite != BronzeMedal) {
					MedalDisplay.sprite = BronzeMedal;
					TargetTime.text = ConvertTimeToString(GameManager.TimeTrialInfo.Bronze * 1000);
				}
			} else {
				// Past the bronze limit both displays are hidden, and nothing in this class shows
				// them again.
				MedalDisplay.enabled = false;
				TargetTime.enabled = false;
			}

			TimeDisplay.text = ConvertTimeToString(TimeManager.Singleton.TimeElapsed);
		}

		#endregion // Unity Methods

		#region Methods

		/// <summary>
		/// Example: 125678 gives min 125678 / 60000 = 2 (integer division), 5678 left, sec 5, ms
		/// 678, so the result is "02:05:678".
		/// </summary>
		public static string ConvertTimeToString(int baseTime) {
			// Convert time to minutes, seconds, milliseconds
			int min = Mathf.FloorToInt(baseTime / 60000);
			float remainingTime = baseTime - min * 60000;
			int sec = Mathf.FloorToInt(remainingTime / 1000f);
			int ms = Mathf.FloorToInt(remainingTime - sec * 1000);

			// Display
			if (min < 100) {
				int minutesTen = Mathf.FloorToInt(min / 10);
				int minutesUnit = min - minutesTen * 10;
				int secondsTen = Mathf.FloorToInt(sec / 10);
				int secondsUnit = sec - secondsTen * 10;
				int milisecondsHundred = Mathf.FloorToInt(ms / 100);
				// Splits ms into hundreds, tens and units; for 678 that is 6, 7 and 8.
				int milisecondsTen = Mathf.FloorToInt(ms - milisecondsHundred * 100) / 10;
				int milisecondsUnit = ms - (milisecondsHundred * 100 + milisecondsTen * 10);

				string minutesTenString = s_numbers[minutesTen];
				string minutesUnitString = s_numbers[minutesUnit];
				string secondsTenString = s_numbers[secondsTen];
				string secondsUnitString = s_numbers[secondsUnit];
				string milisecondsHundredString = s_numbers[milisecondsHundred];
				string milisecondsTenString = s_numbers[milisecondsTen];
				string milisecondsUnitString = s_numbers[milisecondsUnit];

				s_stringBuilder.Length = 0;
				s_stringBuilder.Append(minutesTenString);
				s_stringBuilder.Append(minutesUnitString);
				s_stringBuilder.Append(COLON);
				s_stringBuilder.Append(secondsTenString);
				s_stringBuilder.Append(secondsUnitString);
				s_stringBuilder.Append(COLON);
				s_stringBuilder.Append(milisecondsHundredString);
				s_stringBuilder.Append(milisecondsTenString);
				s_stringBuilder.Append(milisecondsUnitString);

				return s_stringBuilder.ToString();
			} else {
				return string.Empty;
			}
		}

		#endregion // Methods

	}

}
