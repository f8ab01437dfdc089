/*
 * Confirmation panel for a chosen map level. Chapter, Level and Part must be set before the panel
 * is enabled, because OnEnable reads them to show the localized name and build the buttons.
 * OnEnable decides whether the level is playable, showing Play or Buy, and shows the time-trial
 * child only when the level has a time trial and is playable, resizing ButtonsGroup to match.
 * Update reacts to Validate by loading the level scene, in normal or time-trial mode, by opening
 * the store overlay, or by closing the panel; Cancel always closes it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuMapPageMapValidation : MenuContainer
    {
        // Placeholder: store app id of the purchasable episode.
        private const uint StoreAppId = 0u;

        public FMODUnity.StudioEventEmitter ValidationEmitter;
        public FMODUnity.StudioEventEmitter CancelEmitter;

        public int Chapter { get; set; }
        public int Level { get; set; }
        public int Part { get; set; }

        public Text LevelDisplay;

        public RectTransform ButtonsGroup;

        public GameObject PlayButton;
        public GameObject BuyButton;

        private bool m_hasTimeTrial;
        private ChapterData.LevelData.TimeTrialData m_timeTrialData;

        void OnEnable()
        {
            this.LevelDisplay.text = Helper.LevelHelper.GetLocalizedName(this.Chapter, this.Level);
            this.HasFocus = true;

            // Chapters below 3 are always playable; later ones need episode 02.
            bool has02 = this.Chapter < 3 || GameDataManager.Singleton.HasEpisode02;

            var chapterData = ChapterData.GetChapter(this.Chapter);
            var levelData = chapterData.Levels[this.Level];

            this.m_hasTimeTrial = levelData.HasTimeTrial;
            this.m_timeTrialData = levelData.TimeTrialInfo;

            this.PlayButton.SetActive(has02);
            this.BuyButton.SetActive(!has02);

            if (this.m_hasTimeTrial && has02)
            {
                // Childs[2] is the time-trial entry; it is shown but left disabled until the
                // chapter's time trial is unlocked, and ButtonsGroup is made taller (75 instead of
                // 50) to fit it.
                this.Childs[2].gameObject.SetActive(true);
                this.Childs[2].enabled = GameDataManager.Singleton.HasUnlockTimeTrial(this.Chapter);
                this.ButtonsGroup.sizeDelta = new Vector2(this.ButtonsGroup.sizeDelta.x, 75);
            }
            else
            {
                this.Childs[2].gameObject.SetActive(false);
                this.ButtonsGroup.sizeDelta = new Vector2(this.ButtonsGroup.sizeDelta.x, 50);
            }

            // The default selection is index 0 when the level is playable and index 1 otherwise.
            this.SelectedChild = this.Childs[has02 ? 0 : 1];

            MenuCursor.Singleton.Visible = true;
        }
        void OnDisable()
        {
            this.HasFocus = false;
            MenuCursor.Singleton.Visible = false;
        }
        protected override void Update()
        {
            base.Update();

            if (PlayerPreferences.InterfaceInput.Validate.WasPressed)
            {
                // The selected child is identified by its GameObject name; any name other than
                // Play, TimeTrial or Buy is treated as a cancel.
                if (this.SelectedChild.name == "Play" || this.SelectedChild.name == "TimeTrial")
                {
                    this.ValidationEmitter.Play();

                    GameManager.TimeTrialEnabled = this.SelectedChild.name == "TimeTrial";

                    if (GameManager.TimeTrialEnabled)
                        GameManager.TimeTrialInfo = this.m_timeTrialData;

                    // When launching from inside a game scene, the music player is stopped and
                    // destroyed and the pending level data is cancelled before the new scene
                    // loads.
                    if (InSceneSingleton<GameScene>.Singleton)
                    {
                        if (MusicPlayer.Singleton)
                        {
                            MusicPlayer.Singleton.Stop();
                            Destroy(MusicPlayer.Singleton);
                        }
                        GameDataManager.Singleton.CancelLevelData();
                    }
                    // The scene name is built from two-digit numbers: chapter 2, level 5, part 1
                    // gives "C02_L05_P01".
                    Loading.LoadScene("C" + this.Chapter.ToString("00") + "_L" + this.Level.ToString("00") + "_P" + this.Part.ToString("00"), UnityEngine.SceneManagement.LoadSceneMode.Single, InSceneSingleton<GameScene>.Singleton, true);
                }
                else if (this.SelectedChild.name == "Buy")
                {
                    // Buy does nothing unless Steam is initialized and its overlay is enabled; in
                    // that case the panel stays open.
                    if (SteamManager.Initialized && Steamworks.SteamUtils.IsOverlayEnabled())
                    {
                        Steamworks.SteamFriends.ActivateGameOverlayToStore(new Steamworks.AppId_t(StoreAppId), Steamworks.EOverlayToStoreFlag.k_EOverlayToStoreFlag_AddToCartAndShow);
                        this.gameObject.SetActive(false);
                    }
                }
                else
                {
                    this.CancelEmitter.Play();
                    this.gameObject.SetActive(false);
                }
            }
            else if (PlayerPreferences.InterfaceInput.Cancel.WasPressed)
            {
                this.gameObject.SetActive(false);
            }
        }

    }
}
