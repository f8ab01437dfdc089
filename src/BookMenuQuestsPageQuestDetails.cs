/*
 * Quest details panel: a MenuContainer whose children are objective markers. OnEnable reads the
 * current main quest from the save, fills the title, description and image, then lays out the
 * markers. A sequenced quest shows one marker for its first incomplete objective, and an
 * unsequenced quest shows one marker per objective with its completion state. With no quest,
 * placeholder texts appear and the objective details are hidden. Selection changes go through
 * updateObjectiveDisplay, which fills one objective's details or hides them for index -1.
 */
using Pankapu;
using Pankapu.Helper;
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuQuestsPageQuestDetails : MenuContainer
    {
        #region Attributes
        #region Quest display
        public GameObject ObjectiveDetailsContainer;
        public Image QuestImage;
        public LocalizedUIText QuestTitle;
        public Text QuestDescription;
        public GridLayoutGroup ObjectivesSelection;
        #endregion

        #region Objective display
        public Text ObjectiveDescription;
        public Text ObjectiveArea;
        public Text ObjectiveLevel;
        public Image[] ObjectivePlaceDisplay;
        public Image ObjectiveCompleted;
        #endregion

        #region No Quest display
        public LocalizationInfo NoQuestTitle;
        public LocalizationInfo NoQuestDescription;
        public Sprite NoQuestVisual;
        #endregion
        #endregion

        #region Variables
        private QuestData m_quest;
        #endregion

        private void Awake()
        {
            // Awake runs once, so the handler is attached once however often the panel is enabled.
            SelectedChildChanged += OnSelectedChildChangedEventHandler;
        }

        private void OnEnable()
        {
            m_quest = GameDataManager.Singleton.CurrentData.CurrentMainQuest;
            if (m_quest)
            {
                QuestImage.sprite = m_quest.BookMenuVisual;
                QuestTitle.Localization.Key = m_quest.LocalizationNameKey;

                QuestTitle.UpdateText(false);
                QuestDescription.text = m_quest.LocalizedDescription;
                if (m_quest.SequencedObjectives)
                {
                    ObjectivesSelection.constraintCount = 1;
                    for (int i = 0; i < m_quest.Objectives.Length; i++)
                    {
                        // Stops at the first incomplete objective: with objectives 0 and 1 done
                        // and 2 open, only child 0 stays active and the details show objective 2.
                        if (!GameDataManager.Singleton.CurrentData.QuestObjectiveHasBeenCompleted(m_quest, i))
                        {
                            for (int j = 0; j < Childs.Length; j++)
                            {
                                Childs[j].gameObject.SetActive(j == 0);
                            }
                            updateObjectiveDisplay(i);
                            break;
                        }
                    }
                }
                else
                {
                    ObjectivesSelection.constraintCount = m_quest.Objectives.Length;
                    for (int i = 0; i < Childs.Length; i++)
                    {
                        BookMenuQuestsObjectiveItem item = Childs[i] as BookMenuQuestsObjectiveItem;
                        // Children past the objective count are hidden, so 3 objectives and 5
                        // children leave children 3 and 4 inactive; every child must be a
                        // BookMenuQuestsObjectiveItem for the cast.
                        if (i < m_quest.Objectives.Length)
                        {
                            item.IsComplete = GameDataManager.Singleton.CurrentData.QuestObjectiveHasBeenCompleted(m_quest, i);
                            item.gameObject.SetActive(true);
                        }
                        else
                        {
                            item.gameObject.SetActive(false);
                        }
                    }

                    // Details start on objective 0 until a selection change arrives.
                    updateObjectiveDisplay(0);
                }
            }
            else
            {
                QuestTitle.Localization.Key = NoQuestTitle.Key;
                QuestTitle.UpdateText(false);
                // The placeholder description is read straight from LocalizationManager, while the
                // title goes through the LocalizedUIText key.
                QuestDescription.text = LocalizationManager.Singleton[NoQuestDescription.Key];
                QuestImage.sprite = NoQuestVisual;
                updateObjectiveDisplay(-1);
            }
        }

        private void OnSelectedChildChangedEventHandler(object sender, System.EventArgs e)
        {
            if (SelectedChild)
            {
                // For unsequenced quests the child index maps straight to the objective index.
                int objectiveIndex = SelectedChildIndex;
                // Sequenced quests show their single marker for the first incomplete objective.
                if (m_quest && m_quest.SequencedObjectives)
                {
                    for (int i = 0; i < m_quest.Objectives.Length; i++)
                    {
                        if (!GameDataManager.Singleton.CurrentData.QuestObjectiveHasBeenCompleted(m_quest, i))
                        {
                            objectiveIndex = i;
                            break;
                        }
                    }
                }
                updateObjectiveDisplay(objectiveIndex);
            }
        }

        private void updateObjectiveDisplay(int objectiveIndex)
        {
            if (objectiveIndex >= 0)
            {
                ObjectiveDetailsContainer.SetActive(true);
                ObjectiveDescription.text = m_quest.GetLocalizedObjectiveDescription(objectiveIndex);
                QuestData.Objective objective = m_quest.Objectives[objectiveIndex];
                // The completion badge follows the save's record for this objective.
                ObjectiveCompleted.gameObject.SetActive(GameDataManager.Singleton.CurrentData.QuestObjectiveHasBeenCompleted(m_quest, objectiveIndex));
				// Level-linked objectives show the area, the localized level name and the level's
				// place visual on every place image. Other objectives blank the texts and disable
				// the images, so no visual from a previous objective remains.
				if (objective.LinkedToLevel)
				{
					ChapterData.LevelData level = ChapterData.GetChapter(objective.Chapter).Levels[objective.Level];
					ObjectiveArea.text = LevelHelper.GetLocalizedAreaName(level.Area);
					ObjectiveLevel.text = LevelHelper.GetLocalizedName(objective.Chapter, objective.Level);
					foreach (Image placeDisplay in ObjectivePlaceDisplay)
					{
						placeDisplay.enabled = true;
						placeDisplay.sprite = level.BookMenuPlaceVisual;
					}
				}
				else
				{
					ObjectiveArea.text = string.Empty;
					ObjectiveLevel.text = string.Empty;
					foreach (Image placeDisplay in ObjectivePlaceDisplay)
					{
						placeDisplay.enabled = false;
					}
				}
			}
            else
            {
                ObjectiveDetailsContainer.SetActive(false);
            }
        }
    }
}
