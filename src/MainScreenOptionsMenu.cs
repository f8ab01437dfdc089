/*
 * Builds and drives the main screen's options page. On the first FadeIn it fills each radio
 * element with options: languages, controls display, vibration, screen resolutions, fullscreen,
 * v-sync, antialiasing and three 0–10 volume scales. Each one preselects the current value from
 * PlayerPreferences or QualitySettings and subscribes a ValueChanged handler. Each handler writes
 * the new choice into PlayerPreferences, and for graphics and volume it also applies the choice or
 * starts a pooled action. FadeOut saves the preferences. Update sends validate on the two
 * customize entries to the remap page and cancel back to the main page.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pankapu
{
    public class MainScreenOptionsMenu : MainScreenAbstractMenu
    {
        #region Public Fields

        public Animator          Animator;
        public RectTransform     VerticalLayout;

        [Header("Items")]
        public MenuRadioElement      LanguageItem;
        public MenuRadioElement      ControlsDisplayItem;
        public MenuRadioElement      ControllerVibrationItem;

        public MenuRadioElement      ResolutionsItem;
        public MenuRadioElement      FullscreenItem;
        public MenuRadioElement      VSyncItem;
        
        public MenuRadioElement      AntialiasingItem;

        public MenuRadioElement      MusicItem;
        public MenuRadioElement      SoundItem;
        public MenuRadioElement      VoiceItem;

        [Header("Values")]
        public ControlsDisplayInfo[] ControlsDisplay;
        public BoolInfo[]            ControllerVibration;

        public BoolInfo[]            Fullscreen;
        public BoolInfo[]            VSync;

        public AntialiasingInfo[]    Antialiasing;

        /// <summary>
        /// Value is both passed to SetAntialiasing when chosen and used to preselect against
        /// QualitySettings.antiAliasing.
        /// </summary>
        [System.Serializable]
        public class AntialiasingInfo
        {
            public int             Value;
            public LocalizationInfo Label;
        }

        [System.Serializable]
        public class ControlsDisplayInfo
        {
            /// <summary>
            /// Stored as the option value and cast back to EControlsDisplay in
            /// OnControlsDisplayChangedEventHandler.
            /// </summary>
            public PlayerPreferences.EControlsDisplay Value;
            public LocalizationInfo Label;
        }

        [System.Serializable]
        public class BoolInfo
        {
            public bool Value;
            public LocalizationInfo Label;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Set after the first FadeIn so the one-time population block runs only once.
        /// </summary>
        private bool m_initialized = false;

        #endregion

        #region Unity A-Method(s)
    
        protected override void Awake()
        {
            base.Awake();
        }
   
        #endregion

        #region Public Method(s)
        
        // --------------------
        // Inherited From MenuContainer
        // --------------------

        public override void FadeIn(EIdentifier previousPage)
        {
            // Options are appended to the existing lists, not replaced, so running this block a
            // second time would duplicate every entry and subscribe every handler again.
            if (!m_initialized)
            {
                foreach (var lang in LocalizationManager.Languages)
                {
                    var option   = new MenuRadioElementOption();

                    option.Label     = lang.Label;
                    option.Value     = lang.Value;
                    // Language labels are shown as given, not looked up in the localization data.
                    option.Localized = false;

                    LanguageItem.Options.Add(option);
                }

                // Language
                {   
                    // The handler is subscribed after the initial assignment, so any change event
                    // raised by that assignment cannot reach it and rewrite the preference.
                    LanguageItem.SelectedValue = PlayerPreferences.Singleton.Language;
                    LanguageItem.ValueChanged += OnLanguageValueChangedEventHandler;
                }

                // Controls Display
                {

                    foreach (var ctrl in ControlsDisplay)
                    {
                        var option = new MenuRadioElementOption();

                        option.Localization = ctrl.Label;
                        option.Value        = ctrl.Value;
                        option.Localized    = true;

                        ControlsDisplayItem.Options.Add(option);
                    }

                    ControlsDisplayItem.SelectedValue = PlayerPreferences.Singleton.ControlsDisplay;
                    ControlsDisplayItem.ValueChanged += OnControlsDisplayChangedEventHandler;
                }

                // Controller vibration
                {
                    fillBoolRadio(ControllerVibrationItem, ControllerVibration,  PlayerPreferences.Singleton.Vibrations);
                    ControllerVibrationItem.ValueChanged += OnControllerVibrationChangedEventHandler;
                }

                // Resolution
                {
                    var currentWidth        = PlayerPreferences.Singleton.GetResolutionWidth();
                    var currentHeight       = PlayerPreferences.Singleton.GetResolutionHeight();
                    var currentRefreshRate  = PlayerPreferences.Singleton.GetResolutionRefreshRate();
     
                    // Option values are indices into this array, not resolutions; updateResolution
                    // reads Screen.resolutions again by that index, so it relies on both reads
                    // having the same order.
                    var resolutions         = Screen.resolutions;

                    for (int i = 0; i < resolutions.Length; ++i)
                    {
                        Resolution res   = resolutions[i];
                        var option       = new MenuRadioElementOption();
                        
                        option.Label     = res.ToString();
                        option.Value     = i;
                        option.Localized = false;
                        
                        ResolutionsItem.Options.Add(option);
                    
                        // Preselects the index whose width, height and refresh rate all match the
                        // saved ones, e.g. saved 1920x1080 at 60 Hz matching entry 7 gives
                        // SelectedValue 7. If none match, SelectedValue is left as it was; if
                        // several match, the last one wins.
                        if (res.width == currentWidth && res.height == currentHeight && res.refreshRate == currentRefreshRate)
                            ResolutionsItem.SelectedValue = i;
                    }

                    ResolutionsItem.ValueChanged += OnResolutionChangedEventHandler;
                }
                
                // Fullscreen
                {
                    fillBoolRadio(FullscreenItem, Fullscreen, PlayerPreferences.Singleton.GetFullscreen());
                    FullscreenItem.ValueChanged += OnFullscreenItemChangedEventHandler;
                }
                
                // V-Sync
                {
                    // V-sync counts as on for any vSyncCount above zero, so a count of 2 also
                    // shows as on.
                    fillBoolRadio(VSyncItem, VSync, QualitySettings.vSyncCount > 0);
                    VSyncItem.ValueChanged += OnVsyncChangedEventHandler;
                }

                // Antialiasing
                {
                    // Preselection compares option values with the raw
                    // QualitySettings.antiAliasing value.
                    fillIntRadio(AntialiasingItem, Antialiasing, QualitySettings.antiAliasing);
                    AntialiasingItem.ValueChanged += OnAntialiasChangedEventHandler;
                }

                fillVolumeRadio(PlayerPreferences.EVolumeType.Music);
                fillVolumeRadio(PlayerPreferences.EVolumeType.Sound);
                fillVolumeRadio(PlayerPreferences.EVolumeType.Voice);
            }
            m_initialized = true;
            
            gameObject.SetActive(true);
            // Flags the animator when the previous page was Remap; FadeOut sets the same flag from
            // the next page.
            Animator.SetBool("internal", previousPage == EIdentifier.Remap);
            Animator.SetBool("initialized", true);
        }
        
        public override void FadeOut(EIdentifier nextPage)
        {
            base.FadeOut(nextPage);
            
            // Every preference the handlers changed is persisted here on leaving, including when
            // going to the remap page.
            PlayerPreferences.Singleton.Save();

            Animator.SetBool("internal", nextPage == EIdentifier.Remap);
            Animator.SetBool("in", false);
        }
        
        // --------------------
        // Own
        // --------------------

        private void fillBoolRadio(MenuElement element, BoolInfo[] infos, bool selectedValue)
        {
            // Adds one localized option per BoolInfo, then preselects selectedValue. The element
            // is cast with as, so it has to be a MenuRadioElement.
            var radioElement = element as MenuRadioElement;

            foreach (var info in infos)
            {
                var option = new MenuRadioElementOption();

                option.Localization = info.Label;
                option.Value        = info.Value;
                option.Localized    = true;

                radioElement.Options.Add(option);
            }

            radioElement.SelectedValue = selectedValue;
        }
        
        /// <summary>
        /// Works the same way as fillBoolRadio, but for AntialiasingInfo entries with int values.
        /// </summary>
        private void fillIntRadio(MenuElement element, AntialiasingInfo[] infos, int selectedValue)
        {
            var radioElement = element as MenuRadioElement;

            foreach (var info in infos)
            {
                var option = new MenuRadioElementOption();

                option.Localization = info.Label;
                option.Value        = info.Value;
                option.Localized    = true;

                radioElement.Options.Add(option);
            }

            radioElement.SelectedValue = selectedValue;
        }

        /// <summary>
        /// Builds an 11-step scale labelled 0 to 10 and maps the stored 0–1 volume onto it by
        /// rounding volume × 10, e.g. 0.74 → 7.4 → 7. All three scales share
        /// OnVolumeChangedEventHandler, which tells them apart by sender.
        /// </summary>
        private void fillVolumeRadio(PlayerPreferences.EVolumeType volumeType)
        {
            var element      = GetVolumeRadioElement(volumeType);
            var radioElement = element as MenuRadioElement;

            for (int i = 0; i < 11; ++i)
            {
                var option = new MenuRadioElementOption();

                option.Label     = i.ToString();
                option.Value     = i;
                option.Localized = false;

                radioElement.Options.Add(option);
            }

            radioElement.SelectedValue = Mathf.RoundToInt(PlayerPreferences.Singleton.GetVolume(volumeType, 1f) * 10f);
            radioElement.ValueChanged += OnVolumeChangedEventHandler;
        }

        /// <summary>
        /// Maps a volume type to its radio element; any other enum value yields null, which never
        /// equals a sender in OnVolumeChangedEventHandler.
        /// </summary>
        public MenuElement GetVolumeRadioElement(PlayerPreferences.EVolumeType volumeType)
        {
            switch (volumeType)
            {
                case PlayerPreferences.EVolumeType.Music: return MusicItem;
                case PlayerPreferences.EVolumeType.Sound: return SoundItem;
                case PlayerPreferences.EVolumeType.Voice: return VoiceItem;
                default:
                    return null;
            }
        }

        #endregion

        #region Protected Method(s)

        protected override void Update()
        {
            base.Update();

            if (PlayerPreferences.InterfaceInput.Validate.WasPressed)
            {
                var childName = SelectedChild.name;

                // Entries are recognised by GameObject name, so these two scene objects must keep
                // the names CustomizeKeyboard and CustomizeController.
                if (childName == "CustomizeKeyboard")
                {
                    SaveSelectedChild = true;
                    // RemapType is static and is read by MainScreenRemapMenu.FadeIn and each
                    // MainScreenRemapMenuItem.OnEnable, so it has to be set before navigating.
                    MainScreenRemapMenu.RemapType = MainScreenRemapMenu.ERemapType.Keyboard;

                    InterfaceSoundManager.Singleton.ValidationEmitter.Play();
                    Root.Navigate(EIdentifier.Remap);
                }
                else if (childName == "CustomizeController")
                {
                    SaveSelectedChild = true;
                    MainScreenRemapMenu.RemapType = MainScreenRemapMenu.ERemapType.Pad;

                    InterfaceSoundManager.Singleton.ValidationEmitter.Play();
                    Root.Navigate(EIdentifier.Remap);
                }
            }
            else if (PlayerPreferences.InterfaceInput.Cancel.WasPressed)
            {
                SaveSelectedChild = false;
                DefaulChild = null;
                Root.Navigate(EIdentifier.Main);
            }
        }

        #endregion

        #region Private Method(s)

        private void OnLanguageValueChangedEventHandler(object sender, System.EventArgs e)
        {
            // The new language is stored first, then the localization data is reloaded. Only
            // LocalizedUIText components that are enabled at this moment get refreshed.
            PlayerPreferences.Singleton.Language = (ELanguage) LanguageItem.SelectedValue;

            DataLoader.Singleton.ReloadLocalizationData();
            
            var localizedUIs  = FindObjectsOfType<LocalizedUIText>();

            foreach (var ui in localizedUIs)
            {
                if (ui.enabled)
                    ui.UpdateText(true);
            }
        }
     
        private void OnControlsDisplayChangedEventHandler(object sender, System.EventArgs e)
        {
            var display = (PlayerPreferences.EControlsDisplay) ControlsDisplayItem.SelectedValue;
            PlayerPreferences.Singleton.ControlsDisplay = display;
        }

        private void OnControllerVibrationChangedEventHandler(object sender, System.EventArgs e)
        {
            PlayerPreferences.Singleton.Vibrations = (bool) ControllerVibrationItem.SelectedValue;
        }

        /// <summary>
        /// Both the resolution and fullscreen handlers call updateResolution, which reads both
        /// items, so either change reapplies the pair together.
        /// </summary>
        private void OnResolutionChangedEventHandler(object sender, System.EventArgs e)
        {
            updateResolution();
        }

        private void OnFullscreenItemChangedEventHandler(object sender, System.EventArgs e)
        {
            updateResolution();
        }
        
        private void OnVsyncChangedEventHandler(object sender, System.EventArgs e)
        {
            var value = (bool) VSyncItem.SelectedValue;
            PlayerPreferences.Singleton.SetVSync(value);
            // Applies the setting immediately instead of waiting for the save in FadeOut.
            PlayerPreferences.Singleton.ApplyGraphicalPreferences();
        }
        
        private void OnAntialiasChangedEventHandler(object sender, System.EventArgs e)
        {
            var value = (int) AntialiasingItem.SelectedValue;
            PlayerPreferences.Singleton.SetAntialiasing(value);
            PlayerPreferences.Singleton.ApplyGraphicalPreferences();
        }
        
        private void OnVolumeChangedEventHandler(object sender, System.EventArgs e)
        {
            var volumeControl = sender as MenuRadioElement;
            // Maps the option back to 0–1, e.g. option 7 → 0.7.
            var value         = (int) volumeControl.SelectedValue / 10f;

            // Finds which volume type the sender belongs to by comparing it with each type's
            // element. The first match sets the preference, starts a pooled VolumeChangeAction
            // with the same value, and ends the search.
            var enums         = System.Enum.GetValues(typeof(PlayerPreferences.EVolumeType));

            foreach (PlayerPreferences.EVolumeType eVolType in enums)
            {
                var radioElement = GetVolumeRadioElement(eVolType);

                if (volumeControl == radioElement)
                {
                    PlayerPreferences.Singleton.SetVolume(eVolType, value);
                    
                    var action = ActionPool<VolumeChangeAction>.GetAction();
                    action.VolumeType = eVolType;
                    action.Value      = value;
                    action.Start();

                    break;
                }
            }
        }
        
        private void updateResolution()
        {
            // The selected value is the index into Screen.resolutions that FadeIn assigned.
            var resolutionIndex = (int) ResolutionsItem.SelectedValue;
            var resolution      = Screen.resolutions[resolutionIndex];
            var fullscreen      =  (bool) FullscreenItem.SelectedValue;

            var resolutionChangeAction = ActionPool<ResolutionChangeAction>.GetAction();
            resolutionChangeAction.Resolution = resolution;
            resolutionChangeAction.Fullscreen = fullscreen;
            resolutionChangeAction.Start();

            // The resolution and fullscreen flag are applied through ResolutionChangeAction, then
            // recorded in preferences.
            PlayerPreferences.Singleton.SetResolution(resolution, fullscreen);
        }

        #endregion
    }
}
