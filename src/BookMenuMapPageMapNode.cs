/*
 * Sets a map node's sprite, glow and quest markers from saved progress when the node starts. A
 * node not linked to a level shows NodeSprite with the glow turned off. A linked node whose level
 * is not unlocked shows LockedSprite with no glow. An unlocked but unvisited level shows
 * UnvisitedSprite with tinted quest and glow colours. For any unlocked level, the current main
 * quest's open objectives are checked, and the quest markers are shown when one of them points at
 * this chapter and level.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuMapPageMapNode : MonoBehaviour
    {
        public Image Renderer;

        public bool LinkedToLevel = true;
        public int Chapter = -1;
        public int Level = -1;
        public int Part = 1;

        public Sprite LockedSprite;
        public Sprite UnvisitedSprite;
        public Sprite NodeSprite;

        public GameObject MainQuest;
        public GameObject SecondaryQuest;
        public Image Glow;

        public Color UnvisitedColor;
        public Color AddUnvisitedColor;

        public bool TransitionToChapter;

        public bool LevelUnlockedCondition;
        public int LevelUnlockedConditionLevelIndex = 1;

        public bool Reachable { get; set; }

        private float m_timerProgess;
        void Start()
        {
            if (this.LinkedToLevel)
            {
                if (!GameDataManager.Singleton.CurrentData.HasUnlockedLevel(this.Chapter, this.Level))
                {
                    this.Renderer.sprite = this.LockedSprite;
                    this.Glow.enabled = false;
                }
                else
                {
                    if (!GameDataManager.Singleton.CurrentData.HasVisitedLevel(this.Chapter, this.Level, this.Part))
                    {
                        this.Renderer.sprite = this.UnvisitedSprite;
                        var image = this.SecondaryQuest.GetComponent<Image>();
                        image.color = new Color( this.AddUnvisitedColor.r,this.AddUnvisitedColor.g,this.AddUnvisitedColor.b, this.AddUnvisitedColor.a);
                        // Only the RGB of UnvisitedColor is taken; the glow keeps its own alpha.
                        this.Glow.color = new Color(this.UnvisitedColor.r, this.UnvisitedColor.g, this.UnvisitedColor.b, this.Glow.color.a);
                    }
                    
                    var currentMainQuest = GameDataManager.Singleton.CurrentData.CurrentMainQuest;
                    if (currentMainQuest)
                    {
                        // With SequencedObjectives, only the first incomplete objective is tested,
                        // because sequence turns false once it is seen; without it, every
                        // incomplete objective is tested until one matches this node.
                        bool sequence = true;
                        for (int i = 0; i < currentMainQuest.Objectives.Length; ++i)
                        {
                            var objective = currentMainQuest.Objectives[i];
                           
                            if (!GameDataManager.Singleton.CurrentData.QuestObjectiveHasBeenCompleted(currentMainQuest, i))
                            {
                                if (!currentMainQuest.SequencedObjectives || (currentMainQuest.SequencedObjectives && sequence))
                                {
                                    sequence = false;
                                    if (objective.LinkedToLevel && objective.Chapter == this.Chapter && objective.Level == this.Level)
                                    {
                                        this.MainQuest.SetActive(true);
                                        this.SecondaryQuest.SetActive(true);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                this.Renderer.sprite = this.NodeSprite;
                this.Glow.enabled = false;
            }
        }
    }
}
