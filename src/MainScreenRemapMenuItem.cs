/*
 * Binds one named player action to a remap entry. On each enable it looks the action up and picks
 * keyboard or gamepad display from the static RemapType. It also sets InControl listen options
 * that accept only keys or only controllers, allow two bindings per type and unset a duplicate
 * elsewhere in the set. An added binding raises KeyChanged; a duplicate on the same action stops
 * listening and raises KeyChangeCancelled. ChangeKey starts listening, and UpdateDisplay shows
 * either a prompt or the current bindings.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using InControl;
using Pankapu.Helper;

namespace Pankapu
{
    public class MainScreenRemapMenuItem : MenuElement
    {
        #region Events
        
        public event EventHandler KeyChanged;
        public event EventHandler KeyChangeCancelled;

        #endregion

        #region Public Fields
        
        public string Action;
        public Text InputDisplay;

        #endregion

        #region Private Fields
        
        private PlayerAction m_action;
        private BindingListenOptions m_listenOptions;
        private PlayerPreferences.EControlsDisplay m_controlsDisplay;

        #endregion
        
        #region Event Handler(s)
        
        private void OnEnable()
        {
            // Action must name an action in PlayerPreferences.GameInput.
            m_action = PlayerPreferences.GameInput[Action];

            // For controllers, GamePadManager.GamepadDisplay is cast straight to EControlsDisplay,
            // so their values must line up.
            m_controlsDisplay = MainScreenRemapMenu.RemapType == MainScreenRemapMenu.ERemapType.Keyboard ?
                PlayerPreferences.EControlsDisplay.Keyboard :
                (PlayerPreferences.EControlsDisplay) GamePadManager.GamepadDisplay;

            m_listenOptions = new BindingListenOptions();

            m_listenOptions.IncludeControllers = MainScreenRemapMenu.RemapType != MainScreenRemapMenu.ERemapType.Keyboard;
            m_listenOptions.IncludeKeys = MainScreenRemapMenu.RemapType == MainScreenRemapMenu.ERemapType.Keyboard;

            // same key cannot be binded to two different action for now
            m_listenOptions.MaxAllowedBindingsPerType = 2; // each action can have 2 binds per input type
            m_listenOptions.AllowDuplicateBindingsPerSet = false; // do not allow a binding already used by another action of the set
            m_listenOptions.UnsetDuplicateBindingsOnSet = true; // true: unset binding if it is already set to another action

            m_listenOptions.OnBindingAdded += (action, binding) =>
            {
                if (KeyChanged != null)
                    KeyChanged(this, new EventArgs());
            };

            m_listenOptions.OnBindingRejected += (action, binding, reason) =>
            {
                // Other rejection reasons leave the action listening and raise no event.
                if (reason == BindingSourceRejectionType.DuplicateBindingOnAction)
                {
                    action.StopListeningForBinding();

                    if (KeyChangeCancelled != null)
                        KeyChangeCancelled(this, new EventArgs());
                }
            };

            m_action.ListenOptions = m_listenOptions;

            UpdateDisplay();
        }

        #endregion

        #region Public Method(s)
        
        public void UpdateDisplay()
        {
            InputDisplay.text = m_action.IsListeningForBinding ?
                LocalizationManager.Singleton["INPUT_PRESS_ANY_KEY"] :
                StringHelper.GetButtonDisplay(m_action, m_controlsDisplay, int.MaxValue, ",");
        }

        #endregion

        #region Change Method(s)
        
        public void ChangeKey()
        {
            m_action.ListenForBinding();

            // Refreshed after ListenForBinding so the press-any-key prompt appears.
            UpdateDisplay();
        }

        #endregion
    }
}
