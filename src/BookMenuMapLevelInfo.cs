/*
 * Fills the map's level panel for one chapter and level by comparing static level data with the
 * player's progression. It shows the level name, the mudjin counter, the time-trial medal and best
 * time, and a row of collectible icons. Collected items are white and missing ones are dimmed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Pankapu;
using Pankapu.Helper;

namespace Pankapu
{
	public class BookMenuMapLevelInfo : MonoBehaviour
	{
		#region Public Attributes
		
		public LocalizedUIText LevelName;
		
		public KeyObjectData MioSplinter;
		public GameObject MudjinsContainer;
		public GameObject MudjinNormal;
		public GameObject MudjinGold;
		public Text MudjinInLevel;

		public GameObject TimeTrialContainer;
		public Image TimeTrialMedal;
		public Sprite TimeTrialGoldMedal;
		public Sprite TimeTrialSilverMedal;
		public Sprite TimeTrialBronzeMedal;
		public Sprite TimeTrialLeadMedal;
		public Text TimeTrialBestTime;

		public Image[] Objects;

		public Sprite LutaniteImage;
		public Sprite NagitoImage;
		public Sprite BraveryForgeImage;
		public Sprite ArdourForgeImage;
		public Sprite FaithForgeImage;
		public Sprite MemolithImage;
		public Sprite MytholithImage;
		
		#endregion
		
		#region Public methods
		public void SetLevel(int chapter, int level)
		{
			var data = GameDataManager.Singleton.CurrentData;
			var chapterData = ChapterData.GetChapter(chapter);
			var levelData = chapterData.Levels[level];
			// Chapter and level progression are fetched with a true second argument, and the level
			// entry is then read from the chapter.
			var chapterProgression = data.ChaptersData.GetChapterData(chapter, true);
			var levelProgression = chapterProgression.GetLevelData(level, true);
			
			//Level name			
			LevelName.Localization.Key = LevelHelper.GetNameKey(chapter, level);
			LevelName.UpdateText(false);
			
			//Mudjins splinters & mudjins
			MudjinsContainer.SetActive(data.CaughtKeyObjects.Contains(MioSplinter.ID));
			// The mudjin block is shown only once the MioSplinter key object is caught. The text
			// reads caught over total, for example "04/06", with the normal icon below the total
			// and the gold icon at exactly the total.
			int caughtMudjins = data.ChaptersData.GetCaughtMudjinsCount(chapter, level);
			int mudjins = chapterData.GetMudjinsCount(level);
			MudjinInLevel.text = caughtMudjins.ToString("00") + "/" + mudjins.ToString("00");
			MudjinNormal.SetActive(caughtMudjins < mudjins);
			MudjinGold.SetActive(caughtMudjins == mudjins);

			//Time trial
			TimeTrialContainer.SetActive(GameDataManager.Singleton.HasUnlockTimeTrial(chapter) && levelData.HasTimeTrial);
			// The first stored time is the one shown and graded, and the medal thresholds are
			// multiplied by 1000 to compare with it. For example, with Gold 30 and Silver 45, a
			// time of 40000 earns silver, and anything above Bronze gets the lead medal.
			if(levelProgression.TimeTrialTimes.Count > 0)
			{
				TimeTrialMedal.color = Color.white;
				TimeTrialBestTime.text = Pankapu.TimeTrial.ConvertTimeToString(levelProgression.TimeTrialTimes[0]);
				if(levelProgression.TimeTrialTimes[0] <= levelData.TimeTrialInfo.Gold * 1000)
				{
					TimeTrialMedal.sprite = TimeTrialGoldMedal;
				}
				else
				if(levelProgression.TimeTrialTimes[0] <= levelData.TimeTrialInfo.Silver * 1000)
				{
					TimeTrialMedal.sprite = TimeTrialSilverMedal;
				}
				else
				if(levelProgression.TimeTrialTimes[0] <= levelData.TimeTrialInfo.Bronze * 1000)
				{
					TimeTrialMedal.sprite = TimeTrialBronzeMedal;
				}
				else
				{
					TimeTrialMedal.sprite = TimeTrialLeadMedal;
				}
			}
			else
			{
				// With no recorded time, the medal is blacked out and the time shows "---".
				TimeTrialMedal.color = Color.black;
				TimeTrialBestTime.text = "---";
			}
			
			//Other
			int index = 0;
			//Lutanite framgents
			int has = data.GetLutaniteFragmentsCount(chapter, level);
			// Objects is filled in one running sequence: lutanite fragments, nagitos, Bravery,
			// Ardour and Faith forges, mytholiths, then memoliths. For each kind, the first "has"
			// icons are white and the rest are grey. For example, 2 fragments with 1 caught use
			// slot 0 white and slot 1 grey, and the nagitos start at slot 2.
			for(int i = 0; i < chapterData.GetLutaniteFragmentsCount(level); i++)
			{
				Image image = Objects[index++];
				image.sprite = LutaniteImage;
				image.color = i < has ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
				image.gameObject.SetActive(true);
			}
			
			//Nagitos
			has = data.GetNagitosCount(chapter, level);
			for(int i = 0; i < chapterData.GetNagitosCount(level); i++)
			{
				Image image = Objects[index++];
				image.sprite = NagitoImage;
				image.color = i < has ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
				image.gameObject.SetActive(true);
			}
			
			//Bravery animyths
			has = data.GetAnimythsCount(EAnimythType.Forge, EAegisType.Bravery, chapter, level);
			for(int i = 0; i < chapterData.GetBraveryForgesCount(level); i++)
			{
				Image image = Objects[index++];
				image.sprite = BraveryForgeImage;
				image.color = i < has ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
				image.gameObject.SetActive(true);
			}
			
			//Ardour animyths
			has = data.GetAnimythsCount(EAnimythType.Forge, EAegisType.Ardour, chapter, level);
			for(int i = 0; i < chapterData.GetArdourForgesCount(level); i++)
			{
				Image image = Objects[index++];
				image.sprite = ArdourForgeImage;
				image.color = i < has ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
				image.gameObject.SetActive(true);
			}
			
			//Faith animyths
			has = data.GetAnimythsCount(EAnimythType.Forge, EAegisType.Faith, chapter, level);
			for(int i = 0; i < chapterData.GetFaithForgesCount(level); i++)
			{
				Image image = Objects[index++];
				image.sprite = FaithForgeImage;
				image.color = i < has ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
				image.gameObject.SetActive(true);
			}
			
			//Mytholiths
			has = data.GetMytholithsCount(chapter, level);
			for(int i = 0; i < chapterData.GetMytholitsCount(level); i++)
			{
				Image image = Objects[index++];
				image.sprite = MytholithImage;
				image.color = i < has ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
				image.gameObject.SetActive(true);
			}
			
			//Memoliths
			has = data.GetMemolithsCount(chapter, level);
			// Objects must hold at least the sum of all these counts; any slots left after the
			// last kind are deactivated below.
			for(int i = 0; i < chapterData.GetMemolithsCount(level); i++)
			{
				Image image = Objects[index++];
				image.sprite = MemolithImage;
				image.color = i < has ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
				image.gameObject.SetActive(true);
			}
			
			//Disable the other slots
			for(int i = index; i < Objects.Length; i++)
				Objects[i].gameObject.SetActive(false);
		}
		#endregion
	}
}
