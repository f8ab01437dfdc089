/*
 * Runs a debug level picker made of two menus. Choosing an entry in the chapter menu refills the
 * level menu through the SelectedChildChanged event. The first Validate moves focus from chapters
 * to levels, and a second Validate clears game data, sets the static debug flags and loads a
 * scene. The chapter named "Cutscenes" is stored as chapter 0 and lists the scene names held in
 * cutscenes; any other chapter's name is parsed as its number. m_selectedChapter is written by
 * fillLevels and read when a level is validated, and Cancel in the level menu hands focus back to
 * the chapters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Pankapu
{
    public class LevelSelectionMenu : MonoBehaviour
    {
        /// <summary>
        /// Debug static boolean.
        /// </summary>
        public static bool UnlockAllAegises;

        /// <summary>
        /// Debug static boolean.
        /// </summary>
        public static bool Enabled = false;

        /// <summary>
        /// Chapter level selection.
        /// </summary>
        public AbstractMenu ChapterMenu;

        /// <summary>
        /// Level selection.
        /// </summary>
        public AbstractMenu LevelMenu;

        /// <summary>
        /// Ultimate aegises.
        /// </summary>
        public Toggle ToggleAegises;

        /// <summary>
        /// Scene names listed in this order when the Cutscenes chapter is chosen; entries past the
        /// number of level menu children are not shown.
        /// </summary>
        private string[] cutscenes = new string[] {
            "C01_Intro",
            "C01_L02_turbo_feremTear",
            "C01_L09_turbo_brambleWallDestroyed",
            "C01_L10_turbo_ending",
            "C02_L00_turbo_ArdorAegis",
            "C02_L06_turbo_CrystalForest",
            "C02_L10_turbo_RoyalGelato",
            "C02_L10_turbo_Gangreyn",
            "C02_L10_turbo_end",
            "C03_L00_goingToGehod",
            "C03_L07_turboEnding"
        };

        /// <summary>
        /// 0 for the Cutscenes chapter, otherwise the number parsed from the chapter child's name;
        /// it decides how the scene name is built on validation.
        /// </summary>
        private int m_selectedChapter;

        private void Awake()
        {
            PlayerPreferences.Singleton.Load();
        }

        private void Start()
        {
            // Focus is given half a second later; Invoke finds the method by this string, so the
            // string must follow any rename of Initialize.
            Invoke("Initialize", 0.5f);
            ChapterMenu.SelectedChildChanged += onChapterChangedEventHandler;
        }

        private void Initialize()
        {
            ChapterMenu.HasFocus = true;
        }

        private void Update()
        {
            if (PlayerPreferences.InterfaceInput.NextPage.WasPressed || PlayerPreferences.InterfaceInput.PreviousPage.WasPressed)
            {
                // Either page button flips the aegis toggle; its value is only read when a level
                // is launched.
                ToggleAegises.isOn = !ToggleAegises.isOn;
            }

            if (PlayerPreferences.InterfaceInput.Validate.WasPressed)
            {
                if (ChapterMenu.HasFocus)
                {
                    // Greys every chapter except the chosen one, so the chosen chapter stays
                    // marked while the level list has focus.
                    for (int i = 0; i < ChapterMenu.Childs.Items.Length; ++i)
                    {
                        MenuElement child = ChapterMenu.Childs.Items[i];
                        Text uiText = child.GetComponent<Text>();
                        uiText.color = child != ChapterMenu.SelectedChild ? Color.gray : Color.white;
                    }

                    ChapterMenu.HasFocus = false;
                    LevelMenu.HasFocus = true;
                }
                else
                {
                    GameDataManager.Singleton.ClearData();

                    LevelSelectionMenu.Enabled = true;
                    LevelSelectionMenu.UnlockAllAegises = ToggleAegises.isOn;

                    if (m_selectedChapter == 0)
                    {
                        // In the cutscene list each child's name is the scene name itself, as set
                        // by fillLevels.
                        Loading.LoadScene(LevelMenu.SelectedChild.name);
                    }
                    else
                    {
                        // Level children are named by fillLevels with two-digit numbers; for
                        // example, chapter 2 with child "06" loads "C02_L06_P01", and the part is
                        // always 01.
                        int levelIndex = Int32.Parse(LevelMenu.SelectedChild.name);
                        Loading.LoadScene("C" + m_selectedChapter.ToString("00") + "_L" + levelIndex.ToString("00") + "_P01");
                    }
                }
            }
            else if (PlayerPreferences.InterfaceInput.Cancel.WasPressed && LevelMenu.HasFocus)
            {
                // Undoes the greying done on Validate.
                for (int i = 0; i < ChapterMenu.Childs.Items.Length; ++i)
                {
                    MenuElement child = ChapterMenu.Childs.Items[i];
                    Text uiText = child.GetComponent<Text>();
                    uiText.color = Color.white;
                }

                ChapterMenu.HasFocus = true;
                LevelMenu.HasFocus = false;
            }
        }

        private void onChapterChangedEventHandler(object sender, EventArgs e)
        {
            fillLevels();
        }

        private void fillLevels()
        {
            // Nothing is filled while no chapter is selected, so the level list keeps its previous
            // contents.
            if (ChapterMenu.SelectedChild)
            {
                if (ChapterMenu.SelectedChild.name == "Cutscenes")
                {
                    m_selectedChapter = 0;

                    for (int i = 0; i < LevelMenu.Childs.Items.Length; ++i)
                    {
                        MenuElement child = LevelMenu.Childs.Items[i];
                        Text text = child.GetComponent<Text>();

                        if (i < cutscenes.Length)
                        {
                            child.enabled = true;
                            string levelString = cutscenes[i];
                            text.text = levelString;
                            text.color = Color.white;
                            text.gameObject.name = levelString;
                            text.gameObject.SetActive(true);
                        }
                        else
                        {
                            // Level children past the end of the list are hidden rather than
                            // cleared.
                            text.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    // Chapter children other than Cutscenes must be named with an integer, or
                    // Int32.Parse throws a FormatException.
                    m_selectedChapter = Int32.Parse(ChapterMenu.SelectedChild.name);
                    ChapterData chapterData = ChapterData.GetChapter(Int32.Parse(ChapterMenu.SelectedChild.name));
                    int i2 = 0;

                    for (int i = 0; i < LevelMenu.Childs.Items.Length; ++i)
                    {
                        MenuElement child = LevelMenu.Childs.Items[i];
                        Text text = child.GetComponent<Text>();

                        if (i < chapterData.Levels.Length)
                        {
                            var level = chapterData.Levels[i];

                            // Levels without DebugAllowed stay listed but are disabled and shown
                            // grey.
                            child.enabled = level.DebugAllowed;
                            // Labels start at the chapter's LevelStartIndex and rise by one per
                            // level, since i2 advances with i; with LevelStartIndex 1 the third
                            // level is labelled "03".
                            string levelString = (chapterData.LevelStartIndex + i2++).ToString("00");
                            text.text = levelString;
                            text.color = level.DebugAllowed ? Color.white : Color.gray;
                            // The label is also the object name, which Update parses back into the
                            // level number.
                            text.gameObject.name = levelString;
                            text.gameObject.SetActive(true);
                        }
                        else
                        {
                            text.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }
}
