/*
 * Book page with a chapter list on the left and that chapter's memolith arc on the right.
 * Selecting a chapter loads its arc into MemolithList and enables the player only when every
 * memolith in the arc has been caught; otherwise a warning is shown and Validate sends focus
 * straight to the list. Validating on the player loads the arc's "Memo_arcNN" scene additively and
 * hides the book menu's canvas, cameras and controls. These stay hidden until
 * PanoplyController.EndReached restores them and unloads the scene. Cancel from the right side
 * returns focus to the chapter list.
 */
using System;
using Opertoon.Panoply;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Pankapu
{
    public class BookMenuMemolithsPage : BookMenuPage
    {
        public MenuContainer ChapterList;
        public MenuContainer RightContainer;
        public BookMenuMemolithsPageList MemolithList;
        public MenuElement Player;
        public Image PlayerImage;
        public GameObject PlayerWarning;

        private MenuElement m_selectedChild;
        private bool m_playerEnabled = true;

        /// <summary>
        /// Cancel closes the menu only while neither right-side container has focus.
        /// </summary>
        public override bool CancelButtonClosesMenu
        {
            get
            {
                return !this.RightContainer.HasFocus && !this.MemolithList.HasFocus;
            }
        }

        void Awake()
        {
            // Each container's DisableCancelButtonCount is raised once here; this page routes
            // Cancel itself in Update.
            this.ChapterList.DisableCancelButtonCount++;
            this.ChapterList.SelectedChildChanged += this.OnChapterListSelectedChildChangedEventHandler;
            this.RightContainer.DisableCancelButtonCount++;
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.ChapterList = null;
            this.RightContainer = null;
            this.MemolithList = null;
            this.Player = null;
            this.PlayerImage = null;
            this.PlayerWarning = null;
            this.m_selectedChild = null;
        }
        void OnEnable()
        {
            // The selection is reset to the first chapter every time the page is enabled.
            this.ChapterList.SelectedChild = this.ChapterList.Childs[0];
        }
        public override void InitializeData()
        {
        }
        public override void Initialize()
        {
            // Clearing m_selectedChild lets the next selection change repopulate the right side
            // even if the same chapter is chosen again.
            this.m_selectedChild = null;
            this.ChapterList.DefaulChild = null;
            this.ChapterList.HasFocus = true;
            this.MemolithList.DefaultContent = null;
            MenuCursor.Singleton.Visible = true;
        }
        public override void Uninitialize()
        {
            this.ChapterList.HasFocus = false;
            this.RightContainer.HasFocus = false;
        }

        void Update()
        {
            if (PlayerPreferences.InterfaceInput.Validate.WasPressed)
            {
                if (this.ChapterList.HasFocus)
                {
                    // The chosen chapter is stored as DefaulChild before focus moves to the right
                    // side.
                    this.ChapterList.DefaulChild = this.ChapterList.SelectedChild;
                    this.ChapterList.HasFocus = false;

                    if (this.m_playerEnabled)
                        this.RightContainer.HasFocus = true;
                    else
                        this.MemolithList.HasFocus = true;
                }
                else if (this.Player.IsSelected)
                {
                    // The handler is subscribed before the scene loads and removes itself when
                    // playback ends, so each playback subscribes exactly once.
                    PanoplyController.EndReached += this.onPanoplyEndReachedEventHandler;
                    this.RightContainer.HasFocus = false;
                    BookMenu.Singleton.Canvas.enabled = false;
                    BookMenu.Singleton.ActiveCamera.enabled = false;
                    BookMenu.Singleton.BlackBarsCamera.enabled = false;
                    BookMenu.Singleton.ControlsEnabled = false;
                    if (InSceneSingleton<GameScene>.Singleton)
                        InSceneSingleton<GameScene>.Singleton.UICanvas.enabled = false;

                    // The scene name uses the arc index as two digits (arc 3 gives "Memo_arc03").
                    // The end handler rebuilds the same name to unload it, so MemolithArc must not
                    // change during playback.
                    Loading.LoadScene("Memo_arc" + this.MemolithList.MemolithArc.Index.ToString("00"), LoadSceneMode.Additive, false, false);
                }
            }

            // Cancel returns to the chapter list only from the right side's top level: the list is
            // focused when the player is disabled, or the right container is focused with no
            // focused child. It is also ignored while ControlsEnabled is off, as during playback
            // or a fullscreen image.
            if (((!this.m_playerEnabled && this.MemolithList.HasFocus) || 
                (this.m_playerEnabled && this.RightContainer.HasFocus && this.RightContainer.FocusedChild == null)) &&
                PlayerPreferences.InterfaceInput.Cancel.WasPressed && BookMenu.Singleton.ControlsEnabled)
            {
                this.RightContainer.HasFocus = false;
                this.MemolithList.HasFocus = false;
                this.ChapterList.HasFocus = true;
            }
        }

        private void onPanoplyEndReachedEventHandler(System.Object sender, EventArgs e)
        {
            PanoplyController.EndReached -= this.onPanoplyEndReachedEventHandler;
            this.RightContainer.HasFocus = true;
            BookMenu.Singleton.Canvas.enabled = true;
            BookMenu.Singleton.ActiveCamera.enabled = true;
            BookMenu.Singleton.BlackBarsCamera.enabled = true;
            BookMenu.Singleton.ControlsEnabled = true;
            if (InSceneSingleton<GameScene>.Singleton)
                InSceneSingleton<GameScene>.Singleton.UICanvas.enabled = true;
            SceneManager.UnloadSceneAsync("Memo_arc" + MemolithList.MemolithArc.Index.ToString("00"));
        }
        private void OnChapterListSelectedChildChangedEventHandler(System.Object sender, EventArgs e)
        {
            if (this.ChapterList.SelectedChild &&this.m_selectedChild != this.ChapterList.SelectedChild)
            {
                this.m_selectedChild = this.ChapterList.SelectedChild;
                // The chapter number is parsed from the last two characters of the element's name,
                // so "Chapter03" gives 3; a name that does not end in two digits makes int.Parse
                // throw.
                var chapter = int.Parse(this.m_selectedChild.name.Substring(this.m_selectedChild.name.Length - 2, 2));
                var arc = MemolithArcData.GetByIndex(chapter);


                // MemolithList's DisableCancelButtonCount is kept balanced: it is lowered if the
                // previous chapter had disabled the player and raised again if the new one does,
                // so this page adds at most one to it.
                if (!this.m_playerEnabled)
                    this.MemolithList.DisableCancelButtonCount--;

                this.m_playerEnabled = true;
                // The player is enabled only if every ID in arc.Order is in CaughtMemoliths; an
                // empty Order leaves it enabled.
                for (int i = 0; i < arc.Order.Length; ++i)
                {
                    if (!GameDataManager.Singleton.CurrentData.CaughtMemoliths.Contains(arc.Order[i].ID)) {
                        this.m_playerEnabled = false;
                        break;
                    }
                }

                if (!this.m_playerEnabled)
                    this.MemolithList.DisableCancelButtonCount++;

                this.PlayerWarning.SetActive(!this.m_playerEnabled);
                this.PlayerImage.sprite = this.m_playerEnabled ? arc.BookMenuVisual : null;
                this.PlayerImage.color = this.m_playerEnabled ? Color.white : Color.black;



                // The selection is cleared before the arc and its contents are replaced.
                this.MemolithList.SelectedChild = null;
                this.MemolithList.MemolithArc = arc;
                this.MemolithList.PopulateContent(arc.Order);
            }
        }
    }
    
}
