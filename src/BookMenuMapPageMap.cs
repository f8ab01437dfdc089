/*
 * Drives the map page of the book menu: it holds one chapter view per chapter, activates the
 * chosen one and deactivates the previous one, and fills in the chapter name and collectible
 * counters by comparing saved progress with the chapter's totals. On Start or InitializeData it
 * picks the starting chapter and level. It prefers the first unfinished main-quest objective that
 * is tied to an already unlocked level, then the running game's chapter and level, then the saved
 * current level. A chapter change requested through TransitionToChapter is deferred: the
 * transition object is activated, and the switch happens when it raises Switch.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
	public class BookMenuMapPageMap : MonoBehaviour
	{
		public BookMenuMapPageMapChapter[] Chapters;
		public BookMenuMapChapterTransition ChapterTransition;

		public Text ChapterName;
		public GameObject MudjinIcon;
		public GameObject MudjinGoldIcon;
		public Text MudjinsInChapter;
		public Text LutaniteInChapter;
		public Text NagitoInChapter;
		public Text BraveryForgeInChapter;
		public Text ArdourForgeInChapter;
		public Text FaithForgeInChapter;
		public Text MemolithInChapter;
		public Text MytholithInChapter;

		/// <summary>
		/// Index saved by TransitionToChapter and applied in onChapterTransitionSwitch.
		/// </summary>
		private int m_transitionToChapter;
		/// <summary>
		/// Set by Initialize. Until then, a chapter change only swaps the active chapter object,
		/// without initializing it or placing the cursor at an entry node.
		/// </summary>
		private bool m_isInitialized;

		private BookMenuMapPageMapChapter m_currentChapter;
		public BookMenuMapPageMapChapter CurrentChapter { get { return m_currentChapter; } set
		{
			if (m_currentChapter == value) return;
			// The previous chapter's index is found before the swap so the new chapter can put the
			// cursor on the node that leads back to it.
			int previousIndex = -1;
			for(int i=0;i<Chapters.Length;++i)
			{
				if (Chapters[i] == m_currentChapter)
					previousIndex = i;
			}
			if (m_currentChapter)
				m_currentChapter.gameObject.SetActive(false);
			m_currentChapter = value;
			m_currentChapter.gameObject.SetActive(true);

			if(m_isInitialized)
			{
				m_currentChapter.Initialize();

				// FromChapter takes a 1-based chapter number, hence previousIndex + 1. With no
				// previous chapter, previousIndex stays -1 and FromChapter receives 0.
				CurrentChapter.FromChapter(previousIndex + 1);
			}
		} }

		public void SetCurrentChapter(int index)
		{
			// index is 0-based into Chapters, while ChapterData and the save data use 1-based
			// chapter numbers, so chapter = index + 1.
			CurrentChapter = Chapters[index];

			int chapter = index + 1;
			ChapterData chapterData = ChapterData.GetChapter(chapter);

			GameDataManager.GameData data = GameDataManager.Singleton.CurrentData;

			ChapterName.text = Helper.ChapterHelper.GetLocalizedName(chapter);

			// Mudjin counter
			int caught = data.ChaptersData.GetCaughtMudjinsCount(chapter);
			int total = chapterData.GetMudjinsCount();
			// Padded to three digits, e.g. 7 caught out of 42 shows "007/042"; the other counters
			// use two digits.
			MudjinsInChapter.text = caught.ToString("000") + "/" + total.ToString("000");
			// The gold icon shows only when caught equals total, and the plain one while caught is
			// below it.
			MudjinIcon.SetActive(caught < total);
			MudjinGoldIcon.SetActive(caught == total);

			// Lutanite counter
			LutaniteInChapter.text = data.ChaptersData.GetLutaniteFragmentsCount(chapter).ToString("00")
				+ "/" + chapterData.GetLutaniteFragmentsCount().ToString("00");
			// Nagito counter
			NagitoInChapter.text = data.ChaptersData.GetNagitosCount(chapter).ToString("00")
				+ "/" + chapterData.GetNagitosCount().ToString("00");
			// Forges counter
			BraveryForgeInChapter.text = data.GetAnimythsCount(EAnimythType.Forge, EAegisType.Bravery, chapter).ToString("00")
				+ "/" + chapterData.GetBraveryForgesCount().ToString("00");
			// Forges are counted per aegis type, each against that type's total for the chapter.
			ArdourForgeInChapter.text = data.GetAnimythsCount(EAnimythType.Forge, EAegisType.Ardour, chapter).ToString("00")
				+ "/" + chapterData.GetArdourForgesCount().ToString("00");
			FaithForgeInChapter.text = data.GetAnimythsCount(EAnimythType.Forge, EAegisType.Faith, chapter).ToString("00")
				+ "/" + chapterData.GetFaithForgesCount().ToString("00");
			// Memolith counter
			MemolithInChapter.text = data.GetMemolithsCount(chapter).ToString("00")
				+ "/" + chapterData.GetMemolithsCount().ToString("00");
			// Mytholith counter
			MytholithInChapter.text = data.GetMytholithsCount(chapter).ToString("00")
				+ "/" + chapterData.GetMytholitsCount().ToString("00");
		}

		private void Awake()
		{
			// Subscribed in Awake so the handler is in place before Start or any transition
			// request.
			ChapterTransition.Switch += onChapterTransitionSwitch;
		}

		private void Start()
		{
			// Start and InitializeData both call this, but only the first call with no chapter set
			// does any work.
			setCurrentChapter();
		}

		private void OnDestroy()
		{
			Chapters = null;
			ChapterTransition = null;

			ChapterName = null;
			MudjinIcon = null;
			MudjinGoldIcon = null;
			MudjinsInChapter = null;
			LutaniteInChapter = null;
			NagitoInChapter = null;
			BraveryForgeInChapter = null;
			ArdourForgeInChapter = null;
			FaithForgeInChapter = null;
			MemolithInChapter = null;
			MytholithInChapter = null;

			m_currentChapter = null;
			m_isInitialized = false;
		}

		public void InitializeData()
		{
			setCurrentChapter();
		}

		public void Initialize()
		{
			// Set first, so chapter switches from now on also initialize the new chapter and place
			// its entry node.
			m_isInitialized = true;
            CurrentChapter.Initialize();
			MenuCursor.Singleton.Visible = false;
		}

		/// <summary>
		/// Only hides the current chapter's validation panel; m_isInitialized stays true.
		/// </summary>
		public void Unitialize()
		{
			CurrentChapter.Uninitialize();
		}

		private void setCurrentChapter()
		{
			// Does nothing once a chapter is set, so a second call keeps the existing choice.
			if (!CurrentChapter)
			{
				bool found = false;
				int chapter = 1;
				int level = 1;
				// Only when the menu was opened from a save: objectives are scanned in order, and
				// the first uncompleted one that is tied to a level the player has already
				// unlocked wins.
				if(BookMenu.FromSave)
				{
					QuestData quest = GameDataManager.Singleton.CurrentData.CurrentMainQuest;
					if(quest)
					{
						for(int i=0;i<quest.Objectives.Length;++i)
						{
							if (!GameDataManager.Singleton.CurrentData.QuestObjectiveHasBeenCompleted(quest, i))
							{
								QuestData.Objective obj = quest.Objectives[i];
								if (obj.LinkedToLevel)
								{
									if(GameDataManager.Singleton.CurrentData.HasUnlockedLevel(obj.Chapter, obj.Level))
									{
										chapter = obj.Chapter;
										level = obj.Level;
										found = true;
										break;
									}
								}
							}
						}
					}
				}
				// Fallback when no suitable objective was found: the running game's position if a
				// GameManager exists, else the position stored in the save.
				if(!found)
				{
					if (GameManager.Singleton)
					{
						chapter = GameManager.Singleton.Chapter;
						level = GameManager.Singleton.Level;
					}
					else
					{
						GameDataManager.Singleton.CurrentData.GetCurrentLevel(out chapter, out level);
					}
				}
				// SetCurrentChapter expects a 0-based index. SetCurrentLevel then picks the
				// level's node, or the highest level node if none matches.
				SetCurrentChapter(chapter - 1);

				CurrentChapter.SetCurrentLevel(level);
			}
		}

		public void TransitionToChapter(int index)
		{
			// A request made while the transition object is already active is ignored, so the
			// first requested index wins until that object deactivates.
			if(!ChapterTransition.gameObject.activeSelf)
			{
				m_transitionToChapter = index;
				ChapterTransition.gameObject.SetActive(true);
			}
		}

		private void onChapterTransitionSwitch(object sender, EventArgs e)
		{
			SetCurrentChapter(m_transitionToChapter);
		}
	}
}
