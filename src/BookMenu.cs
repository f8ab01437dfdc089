/*
 * Drives a book-style paged menu. Awake picks the 3D game camera when a GameManager exists, and
 * its own 2D camera otherwise. Start shows a first page taken from static defaults, and the
 * page-turn animation is rendered through render-texture cameras. GoToPage only records a request.
 * The next Update then starts the Spine page-turn, swaps pages with SetCurrentPage and subscribes
 * to the animation events. OnAnimationEvent moves the incoming half under BookPageCanvas at
 * "Verso", and OnAnimationComplete puts it back and clears the transition. Input is ignored while
 * m_fading is set: FadeInFinished clears it, FadeOut sets it again, and FadeOutFinished makes the
 * next Update stop PauseAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Spine;
using Spine.Unity;
using FMODUnity;
using InControl;

namespace Pankapu
{
    public class BookMenu : MonoBehaviour
    {
        /// <summary>
        /// Static, so a caller can choose the opening page before this object exists; Start reads
        /// it and then resets it to Undefined, so each value applies to one opening only.
        /// </summary>
        public static BookMenuPage.EIdentifier DefaultPage = BookMenuPage.EIdentifier.Undefined;
        /// <summary>
        /// The page receives this same dictionary instance and Start clears it right after, so a
        /// page must read these parameters during InitializeData or Initialize.
        /// </summary>
        public static Dictionary<string, object> DefaultPageParameters = new Dictionary<string, object>();
        /// <summary>
        /// OnDestroy resets this to false.
        /// </summary>
        public static bool FromSave = false;
        /// <summary>
        /// Direction of the page-turn; the Spine animations share these names, and None means no
        /// turn is pending or running.
        /// </summary>
        public enum ETransition
        {
            TurnToLeft,
            TurnToRight,
            None
        }

        /// <summary>
        /// When non-null, the menu acts as a pause screen that Pause or Cancel can close; Update
        /// stops and clears it once FadeOutFinished has been called.
        /// </summary>
        public static AbstractAction PauseAction;

        /// <summary>
        /// Gates page switching and closing in Update; Awake sets it to true.
        /// </summary>
        public bool ControlsEnabled { get; set; }
        public Canvas Canvas;

        public GameObject MusicPlayer;

        public Animator Animator;
        public GameObject Camera;
        public GameObject Background;
        public GameObject Darken;
        /// <summary>
        /// RTTCamera is rendered once at the end of each turn; TurnPageRTTCamera is rendered when a
        /// turn starts and again at "Verso", with its culling mask switched between two layers.
        /// </summary>
        public Camera RTTCamera;
        public RenderTexture RTT;
        public Camera TurnPageRTTCamera;
        /// <summary>
        /// Parent that a half page is moved under during a turn, so it can be drawn on the turning
        /// sheet.
        /// </summary>
        public Transform BookPageCanvas;
        public SkeletonGraphic BookBackground;
        public SkeletonGraphic PageContent;

        // Page turn
        public SkeletonGraphic PageTurn;
        /// <summary>
        /// Both are active only while a turn plays; OnAnimationComplete deactivates them.
        /// </summary>
        public SkeletonGraphic PageTurnContent;

        /// <summary>
        /// Lookups by identifier or tab take the first match, and Pages[0] is the fallback start
        /// page.
        /// </summary>
        public BookMenuPage[] Pages;
        /// <summary>
        /// Array order defines next/previous tab cycling.
        /// </summary>
        public BookMenuTab[] Tabs;

        public Animator SwitchPageLeftKeyboard;
        public Animator SwitchPageLeftConsole;
        public Animator SwitchPageRightKeyboard;
        public Animator SwitchPageRightConsole;
        public GameObject Cursor;

        public LocalizedUIText Back;
        public LocalizationInfo BackOptionsLocalization;

        [Header("Sounds")]
        public StudioEventEmitter PopEventEmitter;
        public StudioEventEmitter PageEventEmitter;

        // Page management
        private int m_tabIndex;
        /// <summary>
        /// The pending target page; Update passes it to SetCurrentPage when the requested turn
        /// starts.
        /// </summary>
        private BookMenuPage m_targetPage;
        private Dictionary<string, object> m_targetPageParameters;
        private BookMenuPage m_currentPage;
        public Camera ActiveCamera { get; private set; }
        public Camera BlackBarsCamera { get; private set; }
        private BookMenuPage m_previousPage;
        /// <summary>
        /// m_transitionToStart is the pending request from GoToPage; the next accepted Update moves
        /// it into m_transitionRunning.
        /// </summary>
        private ETransition m_transitionRunning = ETransition.None;
        private ETransition m_transitionToStart = ETransition.None;
        /// <summary>
        /// Starts as true, so all input is blocked until FadeInFinished.
        /// </summary>
        private bool m_fading = true;
        /// <summary>
        /// Set by FadeOutFinished and handled at the top of the next Update.
        /// </summary>
        private bool m_stopPause = false;
        /// <summary>
        /// Set when a turn starts; the next Update clears it.
        /// </summary>
        private bool m_transitionStarted = false;
        /// <summary>
        /// Set by the "Verso" event; OnAnimationComplete uses it to choose between clearing the
        /// transition now or deferring that via m_versoClearTransition.
        /// </summary>
        private bool m_versoReached = false;
        private bool m_versoClearTransition = false;

        // Singleton
        private static BookMenu s_singleton = null;
        /// <summary>
        /// Finds the first BookMenu in the scene and caches it; a destroyed cached object compares
        /// false in Unity, which triggers a new search.
        /// </summary>
        public static BookMenu Singleton
        {
            get
            {
                if (!s_singleton)
                {
                    s_singleton = UnityEngine.Object.FindObjectOfType<BookMenu>();
                }
                return s_singleton;
            }
        }

        /// <summary>
        /// Snaps tab animators to the end (normalized time 1) of FadeIn for the current page's tab
        /// and of FadeOut for the others; m_currentPage must already be set.
        /// </summary>
        public void InitializeTab()
        {
            for (int i = 0; i < Tabs.Length; i++)
            {
                BookMenuTab tab = Tabs[i];
                if (tab.TabIdentifier == m_currentPage.Tab)
                {
                    tab.Animator.SetBool("in", true);
                    tab.Animator.Play("FadeIn", -1, 1);
                }
                else
                {
                    tab.Animator.Play("FadeOut", -1, 1);
                }
            }
        }

        #region MonoBehaviour
        /// <summary>
        /// Chooses between in-game mode (a GameManager exists) and stand-alone mode, then links
        /// every page back to this menu.
        /// </summary>
        void Awake()
        {
            // Enable basic controls
            ControlsEnabled = true;

            // The shared menu cursor starts hidden; pages decide when to show it.
            MenuCursor.Singleton.gameObject.SetActive(false);
            // In game
            if (InSceneSingleton<GameManager>.Singleton)
            {
                // Disable 2d camera
                Camera.SetActive(false);

                // Disable background
                Background.SetActive(false);

                // Get 3d camera
                ActiveCamera = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera;
                // Looks up the child camera by name; if the child is missing, FindChild returns
                // null and GetComponent throws.
                BlackBarsCamera = ActiveCamera.transform.FindChild("BlackBarCamera").GetComponent<Camera>();
            }
            else
            {
                // Get 2d camera
                ActiveCamera = Camera.GetComponent<Camera>();
                BlackBarsCamera = ActiveCamera.transform.FindChild("BlackBarsCamera").GetComponent<Camera>();
                // Stand-alone only; OnDestroy removes these listeners under the same
                // no-GameManager condition.
                MusicPlayer.SetActive(true);
                GameDataManager.Singleton.AddListeners();
                Darken.SetActive(false);
                Back.Localization = BackOptionsLocalization;
            }
            
            // Assign root menu
            for (int i = 0; i < Pages.Length; i++)
            {
                // Must happen before Start, because SetCurrentPage initializes pages that use
                // RootMenu.
                Pages[i].RootMenu = this;
            }
        }

        /// <summary>
        /// Resets the static state so the next menu instance starts without a stale pause action or
        /// save flag.
        /// </summary>
        void OnDestroy()
        {
            FromSave = false;
            PauseAction = null;
            if (!InSceneSingleton<GameManager>.Singleton)
            {
                GameDataManager.Singleton.RemoveListeners();
            }

            // Variables unsync correctly when we reload the scene
            Canvas = null;

            MusicPlayer = null;

            Animator = null;
            Camera = null;
            Background = null;
            Darken = null;
            RTTCamera = null;
            RTT = null;
            TurnPageRTTCamera = null;
            BookPageCanvas = null;
            BookBackground = null;
            PageContent = null;

            PageTurn = null;
            PageTurnContent = null;

            Pages = null;
            Tabs = null;

            SwitchPageLeftKeyboard = null;
            SwitchPageLeftConsole = null;
            SwitchPageRightKeyboard = null;
            SwitchPageRightConsole = null;
            Cursor = null;

            Back = null;
            BackOptionsLocalization = null;

            PopEventEmitter = null;
            PageEventEmitter = null;

            // Page management
            m_targetPage = null;
            m_targetPageParameters = null;
            m_currentPage = null;
            m_previousPage = null;
        }

        /// <summary>
        /// Exactly one hint of each pair (keyboard or console) is active, based on ControlsDisplay.
        /// </summary>
        public void UpdateSwitchPageDisplay()
        {
            this.SwitchPageLeftKeyboard.gameObject.SetActive(PlayerPreferences.Singleton.ControlsDisplay == PlayerPreferences.EControlsDisplay.Keyboard);
            this.SwitchPageLeftConsole.gameObject.SetActive(PlayerPreferences.Singleton.ControlsDisplay != PlayerPreferences.EControlsDisplay.Keyboard);
            this.SwitchPageRightKeyboard.gameObject.SetActive(PlayerPreferences.Singleton.ControlsDisplay == PlayerPreferences.EControlsDisplay.Keyboard);
            this.SwitchPageRightConsole.gameObject.SetActive(PlayerPreferences.Singleton.ControlsDisplay != PlayerPreferences.EControlsDisplay.Keyboard);
        }

        /// <summary>
        /// Plays the fade-in on both Spine graphics, then shows the first page directly, without a
        /// turn.
        /// </summary>
        void Start()
        {
            Back.UpdateText();

            // Animate book
            BookBackground.Initialize(false);
            BookBackground.AnimationState.SetAnimation(0, "FadeIn", false);
            PageContent.Initialize(false);
            PageContent.AnimationState.SetAnimation(0, "FadeIn", false);
            PopEventEmitter.Play();

            // Update icon for page change
            UpdateSwitchPageDisplay();

            // Set default page
            if (DefaultPage != BookMenuPage.EIdentifier.Undefined)
            {
                // Intern default page
                SetCurrentPage(DefaultPage, DefaultPageParameters);
            }
            else
            {
                // If DefaultPage is set but no page has that identifier, the lookup overload finds
                // nothing and no page is shown.
                SetCurrentPage(Pages[0], DefaultPageParameters);
            }

            // Clear default page
            DefaultPage = BookMenuPage.EIdentifier.Undefined;
            DefaultPageParameters.Clear();
        }

        /// <summary>
        /// Runs in this order: stop the pause after fade-out, track the running turn, block input
        /// while fading, read input when idle, or else start a pending turn.
        /// </summary>
        void Update()
        {
            // Stop pause at the end of closing animation
            if (m_stopPause)
            {
                if (PauseAction != null)
                {
                    PauseAction.Stop();
                    PauseAction = null;
                }
                m_stopPause = false;
            }

            // Transition
            if (m_transitionToStart != ETransition.None)
            {
                // A verso flag left from an earlier turn must not count for the turn about to
                // start.
                m_versoReached = false;
            }

            switch (m_transitionRunning)
            {
                case ETransition.TurnToLeft:
                    // Animation started
                    if (m_transitionStarted)
                    {
                        m_transitionStarted = false;
                    }

                    // Animation ended
                    if (m_versoReached)
                    {
                        m_versoReached = false;
                        if (m_versoClearTransition)
                        {
                            m_versoClearTransition = false;
                            m_transitionRunning = ETransition.None;
                        }
                    }
                    break;

                case ETransition.TurnToRight:
                    // Animation started
                    if (m_transitionStarted)
                    {
                        m_transitionStarted = false;
                    }

                    // Animation ended
                    if (m_versoReached)
                    {
                        m_versoReached = false;
                        if (m_versoClearTransition)
                        {
                            m_versoClearTransition = false;
                            m_transitionRunning = ETransition.None;
                        }
                    }
                    break;
            }

            // Fading: not ready to control
            // Stop
            if (m_fading)
            {
                // While fading, input is ignored and no pending turn is started.
                return;
            }

            // Reset animator
            if (this.SwitchPageRightKeyboard.gameObject.activeSelf)
            {
                // Each "down" flag is cleared every frame, so a press sets it for only the frame
                // it happens in.
                this.SwitchPageRightKeyboard.SetBool("down", false);
            }
            if (this.SwitchPageRightConsole.gameObject.activeSelf)
            {
                this.SwitchPageRightConsole.SetBool("down", false);
            }
            if (this.SwitchPageLeftKeyboard.gameObject.activeSelf)
            {
                this.SwitchPageLeftKeyboard.SetBool("down", false);
            }
            if (this.SwitchPageLeftConsole.gameObject.activeSelf)
            {
                this.SwitchPageLeftConsole.SetBool("down", false);
            }

            // Input is accepted only when no turn is pending or running; otherwise the else branch
            // starts the pending turn.
            if (m_transitionRunning == ETransition.None &&
                m_transitionToStart == ETransition.None)
            {
                if (ControlsEnabled)
                {
                    // Change page
                    if (PlayerPreferences.InterfaceInput.NextPage.WasPressed)
                    {
                        if (this.SwitchPageRightKeyboard.gameObject.activeSelf)
                        {
                            this.SwitchPageRightKeyboard.SetBool("down", true);
                        }
                        if (this.SwitchPageRightConsole.gameObject.activeSelf)
                        {
                            this.SwitchPageRightConsole.SetBool("down", true);
                        }
                        // Wraps around: with 4 tabs, Next goes 3 → 0 and Previous goes 0 → 3.
                        GoToTab(m_tabIndex < Tabs.Length - 1 ? m_tabIndex + 1 : 0, ETransition.TurnToLeft);
                    }
                    else if (PlayerPreferences.InterfaceInput.PreviousPage.WasPressed)
                    {
                        if (this.SwitchPageLeftKeyboard.gameObject.activeSelf)
                        {
                            this.SwitchPageLeftKeyboard.SetBool("down", true);
                        }
                        if (this.SwitchPageLeftConsole.gameObject.activeSelf)
                        {
                            this.SwitchPageLeftConsole.SetBool("down", true);
                        }
                        GoToTab(m_tabIndex > 0 ? m_tabIndex - 1 : Tabs.Length - 1, ETransition.TurnToRight);
                    }

                    // Close menu
                    if (PauseAction != null && ((PlayerPreferences.InterfaceInput.Cancel.WasPressed && m_currentPage && m_currentPage.CancelButtonClosesMenu) ||
                        (!PlayerPreferences.InterfaceInput.Cancel.WasPressed && PlayerPreferences.InterfaceInput.Pause.WasPressed)))
                    {
                        FadeOut();
                    }
                    else if (PauseAction == null && PlayerPreferences.InterfaceInput.Pause.WasPressed
                        && m_currentPage.Identifier != BookMenuPage.EIdentifier.Options)
                    {
                        bool display = false;
                        foreach (BindingSource source in PlayerPreferences.InterfaceInput.Cancel.Bindings)
                        {
                            if (source.BindingSourceType == PlayerPreferences.InterfaceInput.Pause.LastInputType &&
                                PlayerPreferences.InterfaceInput.Pause.Bindings.Contains(source))
                            {
                                if (m_currentPage.CancelButtonClosesMenu)
                                {
                                    display = false;
                                }
                                else
                                {
                                    display = true;
                                }
                                break;
                            }
                        }
                        if (!display)
                        {
                            GoToPage(BookMenuPage.EIdentifier.Options, ETransition.TurnToLeft);
                        }
                    }
                }
            }
            else
            {
                // The turn camera is rendered before SetCurrentPage swaps pages, so the snapshot
                // holds the outgoing page.
                if (m_transitionToStart != ETransition.None)
                {
                    m_transitionRunning = m_transitionToStart;
                    m_transitionStarted = true;
                    m_transitionToStart = ETransition.None;
                    PageEventEmitter.Play();
                    TurnPageRTTCamera.Render();
                    string animation = null;
                    switch (m_transitionRunning)
                    {
                        case ETransition.TurnToLeft:
                            animation = "TurnToLeft";
                            break;

                        case ETransition.TurnToRight:
                            animation = "TurnToRight";
                            break;
                    }

                    // Start animation
                    PageTurn.gameObject.SetActive(true);
                    PageTurn.AnimationState.SetAnimation(0, animation, false);
                    PageTurnContent.gameObject.SetActive(true);
                    PageTurnContent.AnimationState.SetAnimation(0, animation, false);
                    // Applies the first animation frame at once, so the turning sheet doesn't show
                    // a stale pose for a frame.
                    PageTurnContent.Update(0);
                    PageTurn.Update(0);

                    // Move pages
                    PageTurn.AnimationState.Event += OnAnimationEvent;
                    PageTurn.AnimationState.Complete += OnAnimationComplete;

                    // Actual scene work
                    SetCurrentPage(m_targetPage, m_targetPageParameters);
                }
            }
        }

        /// <summary>
        /// Linear search for the first page with this identifier; an unknown identifier does
        /// nothing.
        /// </summary>
        public void GoToPage(BookMenuPage.EIdentifier pageId, ETransition transition = ETransition.TurnToLeft, Dictionary<string, object> parameters = null)
        {
            for (int i = 0; i < Pages.Length; i++)
            {
                if (Pages[i].Identifier == pageId)
                {
                    GoToPage(Pages[i], transition, parameters);
                    break;
                }
            }
        }

        /// <summary>
        /// Only records the request, so the last call before the next Update wins; passing None
        /// starts nothing.
        /// </summary>
        public void GoToPage(BookMenuPage page, ETransition transition = ETransition.TurnToLeft, Dictionary<string, object> parameters = null)
        {
            // Request
            m_targetPage = page;
            m_targetPageParameters = parameters;
            m_transitionToStart = transition;
        }

        /// <summary>
        /// An unknown identifier leaves the current page unchanged.
        /// </summary>
        private void SetCurrentPage(BookMenuPage.EIdentifier pageId, Dictionary<string, object> parameters)
        {
            for (int i = 0; i < Pages.Length; i++)
            {
                if (Pages[i].Identifier == pageId)
                {
                    SetCurrentPage(Pages[i], parameters);
                    break;
                }
            }
        }

        // Hard set without transition
        private void SetCurrentPage(BookMenuPage page, Dictionary<string, object> parameters)
        {
            bool pageChanged = m_currentPage == null;

            // Reset old
            if (m_currentPage)
            {
                MenuCursor.Singleton.Visible = false;
                m_currentPage.Uninitialize();
                switch (m_transitionRunning)
                {
                    case ETransition.TurnToLeft:
                        m_currentPage.RightPart.SetActive(false);
                        break;
                    case ETransition.TurnToRight:
                        m_currentPage.LeftPart.SetActive(false);
                        break;
                }
                // Kept so OnAnimationComplete can deactivate the outgoing page once the turn ends.
                m_previousPage = m_currentPage;
            }

            // Set up new
            m_currentPage = page;
            m_currentPage.Parameters = parameters;
            m_currentPage.LeftPart.SetActive(pageChanged || m_transitionRunning == ETransition.TurnToRight);
            m_currentPage.RightPart.SetActive(pageChanged || m_transitionRunning == ETransition.TurnToLeft);
            m_currentPage.gameObject.SetActive(true);
            m_currentPage.InitializeData();

            // Tab animation
            for (int i = 0; i < Tabs.Length; i++)
            {
                BookMenuTab tab = Tabs[i];
                if (tab.TabIdentifier == m_currentPage.Tab)
                {
                    m_tabIndex = i;
                }
                else
                {
                    // Non-current tabs slide out only on later page changes; on the first call,
                    // InitializeTab sets their state.
                    if (!pageChanged)
                    {
                        tab.Animator.SetBool("in", false);
                    }
                }
            }

            // Initialize new
            if (pageChanged)
            {
                m_currentPage.Initialize();
            }
        }
        #endregion MonoBehaviour

        #region MonoBehaviour
        /// <summary>
        /// Goes to the first page whose tab matches Tabs[tabIndex]; if no page matches, nothing
        /// happens.
        /// </summary>
        private void GoToTab(int tabIndex, ETransition transition)
        {
            for (int i = 0; i < Pages.Length; i++)
            {
                BookMenuPage page = Pages[i];
                if (page.Tab == Tabs[tabIndex].TabIdentifier)
                {
                    GoToPage(page, transition, null);
                    break;
                }
            }
        }

        /// <summary>
        /// Ends a turn: hides the old page, unsubscribes, stops the turn graphics, puts the moved
        /// half back and fully initializes the new page.
        /// </summary>
        private void OnAnimationComplete(TrackEntry trackEntry)
        {
            // Outgoing page - stop rendering
            if (m_previousPage)
            {
                m_previousPage.gameObject.SetActive(false);
            }
            PageTurn.AnimationState.Event -= OnAnimationEvent;
            PageTurn.AnimationState.Complete -= OnAnimationComplete;

            // Stop RTT rendering
            PageTurn.gameObject.SetActive(false);
            PageTurnContent.gameObject.SetActive(false);

            // Clear transition
            if (!m_versoReached)
            {
                m_transitionRunning = ETransition.None;
            }
            else
            {
                // Will be clear soon
                m_versoClearTransition = true;
            }

            // Reput objects
            Transform leftPart = m_currentPage.LeftPart.GetComponent<Transform>();
            leftPart.SetParent(m_currentPage.transform, true);
            Transform rightPart = m_currentPage.RightPart.GetComponent<Transform>();
            rightPart.SetParent(m_currentPage.transform, true);

            // Move camera to page layer
            int layer = LayerMask.NameToLayer("InGameMenuRTT");
            TurnPageRTTCamera.cullingMask = 1 << layer;

            m_currentPage.LeftPart.gameObject.SetActive(true);
            m_currentPage.RightPart.gameObject.SetActive(true);
            m_currentPage.Initialize();
            // Refreshes the main render texture with the completed page.
            RTTCamera.Render();
        }

        /// <summary>
        /// "Verso" marks the point in the turn where the sheet's back side shows; the incoming half
        /// hidden by SetCurrentPage is moved under BookPageCanvas and drawn with the page-layer
        /// mask.
        /// </summary>
        private void OnAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            if (e.Data.Name == "Verso")
            {
                m_versoReached = true;
                int layer = LayerMask.NameToLayer("InGameMenuRTTPage");
                TurnPageRTTCamera.cullingMask = 1 << layer;

                // Move part to permit outside page rendering during turn page
                if (m_transitionRunning == ETransition.TurnToRight)
                {
                    Transform rightPart = m_currentPage.RightPart.GetComponent<Transform>();
                    rightPart.SetParent(BookPageCanvas, true);
                    m_currentPage.RightPart.gameObject.SetActive(true);
                    TurnPageRTTCamera.Render();
                }
                else
                {
                    Transform leftPart = m_currentPage.LeftPart.GetComponent<Transform>();
                    leftPart.SetParent(BookPageCanvas, true);
                    m_currentPage.LeftPart.gameObject.SetActive(true);
                    TurnPageRTTCamera.Render();
                }

                // Tab animation
                for (int i = 0; i < Tabs.Length; i++)
                {
                    BookMenuTab tab = Tabs[i];
                    if (tab.TabIdentifier == m_currentPage.Tab)
                    {
                        // The new page's tab slides in at mid-turn.
                        tab.Animator.SetBool("in", true);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Blocks input, uninitializes the page and starts the fade-out animations; FadeOutFinished
        /// later lets Update stop the pause action.
        /// </summary>
        public void FadeOut()
        {
            m_fading = true;
            MenuCursor.Singleton.Visible = false;
            if (m_currentPage)
            {
                m_currentPage.Uninitialize();
            }
            BookBackground.AnimationState.SetAnimation(0, "FadeOut", false);
            PageContent.AnimationState.SetAnimation(0, "FadeOut", false);
            Animator.SetBool("out", true);
        }

        public void FadeInFinished()
        {
            m_fading = false;
        }

        public void FadeOutFinished()
        {
            m_stopPause = true;
        }
        #endregion MonoBehaviour
    }
}
