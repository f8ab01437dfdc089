/*
 * Turns authored text containing placeholder tags into display text: input tags become the names
 * or glyph strings of the player's current bindings, style tags become rich-text color tags, and
 * level tags become localized level names. ReplaceInputTags reads the chosen controls display and
 * the game and interface action sets from PlayerPreferences and hands each action to
 * GetButtonDisplay. GetButtonDisplay walks that action's bindings and joins up to a maximum number
 * of them with a separator. It picks one branch per display mode: keyboard lists key binding
 * names, each gamepad mode maps device controls to that mode's strings, and any other mode lists
 * every binding name. The three Replace methods each return a new string and share no state apart
 * from the level-tag regex.
 */
using UnityEngine;
using InControl;
using System;
using System.Text.RegularExpressions;


namespace Pankapu.Helper
{
    /// <summary>
    /// Holds only constants and one static regex, so its methods need no instance or setup; only
    /// ReplaceInputTags reads PlayerPreferences itself, while GetButtonDisplay works purely from
    /// its arguments.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Default text placed between bindings when an action is shown with more than one; both
        /// ReplaceInputTags and GetButtonDisplay use it as the default separator argument.
        /// </summary>
        public const string InputSeparator = ",";
        
        /// <summary>
        /// Placeholders that ReplaceInputTags swaps for binding displays. The braces are part of
        /// the tag, and string.Replace compares ordinally, so matching is exact and case-sensitive:
        /// {input_jump} is left untouched.
        /// </summary>
        public const string INPUT_JUMP = "{INPUT_JUMP}";
        public const string INPUT_BLOCK = "{INPUT_BLOCK}";
        public const string INPUT_BASE_ATTACK = "{INPUT_BASE_ATTACK}";
        public const string INPUT_SPECIAL_ATTACK = "{INPUT_SPECIAL_ATTACK}";
        /// <summary>
        /// The two Aegis tags resolve to the PreviousAegis and NextAegis actions of the game action
        /// set.
        /// </summary>
        public const string INPUT_PREVIOUS_AEGIS = "{INPUT_PREVIOUS_AEGIS}";
        public const string INPUT_NEXT_AEGIS = "{INPUT_NEXT_AEGIS}";
        /// <summary>
        /// Movement tags resolve to MoveUp, MoveDown, MoveLeft and MoveRight, one tag per
        /// direction, so a sentence can name a single direction.
        /// </summary>
        public const string INPUT_MOVE_UP = "{INPUT_MOVE_UP}";
        public const string INPUT_MOVE_DOWN = "{INPUT_MOVE_DOWN}";
        public const string INPUT_MOVE_LEFT = "{INPUT_MOVE_LEFT}";
        public const string INPUT_MOVE_RIGHT = "{INPUT_MOVE_RIGHT}";
        /// <summary>
        /// Nebula tags resolve to a separate set of four direction actions, NebulaUp to
        /// NebulaRight, not to the movement actions.
        /// </summary>
        public const string INPUT_NEBULA_UP = "{INPUT_NEBULA_UP}";
        public const string INPUT_NEBULA_DOWN = "{INPUT_NEBULA_DOWN}";
        public const string INPUT_NEBULA_LEFT = "{INPUT_NEBULA_LEFT}";
        public const string INPUT_NEBULA_RIGHT = "{INPUT_NEBULA_RIGHT}";
        public const string INPUT_SWITCH_CIRCLE_CONTROL = "{INPUT_SWITCH_CIRCLE_CONTROL}";
        /// <summary>
        /// Pause, Validate and Cancel are looked up in the interface action set rather than the
        /// game action set.
        /// </summary>
        public const string INPUT_PAUSE = "{INPUT_PAUSE}";
        public const string INPUT_VALIDATE = "{INPUT_VALIDATE}";
        public const string INPUT_CANCEL = "{INPUT_CANCEL}";

        /// <summary>
        /// Authored open tag for key objects and the rich-text color tag that ReplaceStyleTags puts
        /// in its place.
        /// </summary>
        public const string STYLE_KEYOBJECT_OPEN = "<keyobject>";
        public const string STYLE_KEYOBJECT_OPEN_REPLACE = "<color=#d0240d>";
        public const string STYLE_KEYOBJECT_CLOSE = "</keyobject>";
        /// <summary>
        /// The same &lt;/color&gt; closes both the key-object style and the place style in
        /// ReplaceStyleTags.
        /// </summary>
        public const string STYLE_KEYOBJECT_CLOSE_REPLACE = "</color>";

        /// <summary>
        /// Single-character strings that the Switch branch of GetButtonDisplay appends in place of
        /// a control name; they are inserted into the result as literal text, so editing one
        /// changes every Switch prompt that uses it.
        /// </summary>
        public const string BUTTON_SWITCH_A = "˨";
        public const string BUTTON_SWITCH_B = "˩";
        public const string BUTTON_SWITCH_X = "˪";
        public const string BUTTON_SWITCH_Y = "˫";
        public const string BUTTON_SWITCH_L = "ˬ";
        public const string BUTTON_SWITCH_R = "˭";
        public const string BUTTON_SWITCH_ZL = "ˮ";
        public const string BUTTON_SWITCH_ZR = "˯";
        public const string BUTTON_SWITCH_SL = "˰";
        public const string BUTTON_SWITCH_SR = "˱";
        public const string BUTTON_SWITCH_DIRECTIONAL_BUTTONS = "˲";
        /// <summary>
        /// Directional constants: the Switch branch maps the D-pad up, down, left and right
        /// controls to these four.
        /// </summary>
        public const string BUTTON_SWITCH_DIRECTIONAL_UP = "˳";
        public const string BUTTON_SWITCH_DIRECTIONAL_DOWN = "˴";
        public const string BUTTON_SWITCH_DIRECTIONAL_LEFT = "˵";
        public const string BUTTON_SWITCH_DIRECTIONAL_RIGHT = "˶";
        public const string BUTTON_SWITCH_PLUS = "˹";
        public const string BUTTON_SWITCH_MINUS = "˺";
        public const string BUTTON_SWITCH_POWER = "˻";
        public const string BUTTON_SWITCH_HOME = "˼";
        public const string BUTTON_SWITCH_CAPTURE = "˽";
        public const string BUTTON_SWITCH_STICK = "˾";
        public const string BUTTON_SWITCH_LEFT_STICK = "˿";
        public const string BUTTON_SWITCH_RIGHT_STICK = "̀";
        public const string BUTTON_SWITCH_STICK_PRESSED = "́";
        public const string BUTTON_SWITCH_LEFT_STICK_PRESSED = "̂";
        public const string BUTTON_SWITCH_RIGHT_STICK_PRESSED = "̃";
        /// <summary>
        /// Stick-direction constants; the Switch branch uses the straight up, right, down and left
        /// ones for stick direction bindings.
        /// </summary>
        public const string BUTTON_SWITCH_LEFT_STICK_UP = "̄";
        public const string BUTTON_SWITCH_LEFT_STICK_UP_RIGHT = "̅";
        public const string BUTTON_SWITCH_LEFT_STICK_RIGHT = "̆";
        public const string BUTTON_SWITCH_LEFT_STICK_DOWN_RIGHT = "̇";
        public const string BUTTON_SWITCH_LEFT_STICK_DOWN = "̈";
        public const string BUTTON_SWITCH_LEFT_STICK_DOWN_LEFT = "̉";
        public const string BUTTON_SWITCH_LEFT_STICK_LEFT = "̊";
        public const string BUTTON_SWITCH_LEFT_STICK_UP_LEFT = "̋";
        public const string BUTTON_SWITCH_RIGHT_STICK_UP = "̌";
        public const string BUTTON_SWITCH_RIGHT_STICK_UP_RIGHT = "̍";
        public const string BUTTON_SWITCH_RIGHT_STICK_RIGHT = "̎";
        public const string BUTTON_SWITCH_RIGHT_STICK_DOWN_RIGHT = "̏";
        public const string BUTTON_SWITCH_RIGHT_STICK_DOWN = "̐";
        public const string BUTTON_SWITCH_RIGHT_STICK_DOWN_LEFT = "̑";
        public const string BUTTON_SWITCH_RIGHT_STICK_LEFT = "̒";
        public const string BUTTON_SWITCH_RIGHT_STICK_UP_LEFT = "̓";

        /// <summary>
        /// Matches tags such as {C2_L13}: a literal {C, one or more digits, _L, one or more digits
        /// and }. The braces need no escaping because they do not form a quantifier. The regex is
        /// built once and shared by every ReplaceLevelTags call.
        /// </summary>
        private static Regex m_levelTagsRegex = new Regex("{C\\d+_L\\d+}");

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public static string ReplaceInputTags(string source, int maximumInput = 1, string separator = InputSeparator)
        {
            // result is reassigned after every Replace, so each tag is applied to the output of
            // the previous step.
            string result = null;
            // The display mode and both action sets are read once here, so every tag in one call
            // is rendered with the same mode.
            PlayerPreferences.EControlsDisplay controlsDisplay = PlayerPreferences.Singleton.ControlsDisplay;
            PlayerPreferences.GameActions gameInput = PlayerPreferences.GameInput;
            PlayerPreferences.InterfaceActions interfaceInput = PlayerPreferences.InterfaceInput;

            // A null source throws here. Each Replace swaps every occurrence of its tag.
            // GetButtonDisplay still runs for all eighteen tags whether or not the text contains
            // them. With this method's default maximumInput of 1, each tag shows only the first
            // binding that suits the current mode.
            result = source.Replace(INPUT_JUMP, GetButtonDisplay(gameInput.Jump, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_BLOCK, GetButtonDisplay(gameInput.Block, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_BASE_ATTACK, GetButtonDisplay(gameInput.BaseAttack, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_SPECIAL_ATTACK, GetButtonDisplay(gameInput.SpecialAttack, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_PREVIOUS_AEGIS, GetButtonDisplay(gameInput.PreviousAegis, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_NEXT_AEGIS, GetButtonDisplay(gameInput.NextAegis, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_MOVE_UP, GetButtonDisplay(gameInput.MoveUp, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_MOVE_DOWN, GetButtonDisplay(gameInput.MoveDown, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_MOVE_LEFT, GetButtonDisplay(gameInput.MoveLeft, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_MOVE_RIGHT, GetButtonDisplay(gameInput.MoveRight, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_NEBULA_UP, GetButtonDisplay(gameInput.NebulaUp, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_NEBULA_DOWN, GetButtonDisplay(gameInput.NebulaDown, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_NEBULA_LEFT, GetButtonDisplay(gameInput.NebulaLeft, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_NEBULA_RIGHT, GetButtonDisplay(gameInput.NebulaRight, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_SWITCH_CIRCLE_CONTROL, GetButtonDisplay(gameInput.SwitchCircleControl, controlsDisplay, maximumInput, separator));
            // From here on the actions come from interfaceInput; every tag above resolved against
            // gameInput.
            result = result.Replace(INPUT_PAUSE, GetButtonDisplay(interfaceInput.Pause, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_VALIDATE, GetButtonDisplay(interfaceInput.Validate, controlsDisplay, maximumInput, separator));
            result = result.Replace(INPUT_CANCEL, GetButtonDisplay(interfaceInput.Cancel, controlsDisplay, maximumInput, separator));

            // Text with no input tags comes back with the same content as source.
            return result;
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public static string ReplaceStyleTags(string source)
        {
            // These are plain ordinal substring swaps with no pairing check, so an unmatched open
            // or close tag is still converted on its own.
            string result = source.Replace(STYLE_KEYOBJECT_OPEN, STYLE_KEYOBJECT_OPEN_REPLACE);
            result = result.Replace(STYLE_KEYOBJECT_CLOSE, STYLE_KEYOBJECT_CLOSE_REPLACE);
            // <place> gets its own color tag but is closed by the same </color> as key objects.
            result = result.Replace("<place>", "<color=#81a005>");
            result = result.Replace("</place>", STYLE_KEYOBJECT_CLOSE_REPLACE);

            return result;
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public static string ReplaceLevelTags(string source)
        {
            // The lambda runs once per match, and its return value replaces that match; text
            // outside matches is copied unchanged. A null source makes Regex.Replace throw
            // ArgumentNullException.
            return m_levelTagsRegex.Replace(source, (match) =>
            {
                string m = match.ToString();
                // Position of the underscore between the two numbers; the regex requires {C and at
                // least one digit before it, so it is at least 3.
                int index = m.IndexOf("_");

                string character;
                string level;
                int characterIndex;
                int levelIndex;

                // Worked example for {C2_L13}: index is 3, so character = Substring(2, 1) = "2".
                // level starts at 5, past "_L", with length 8 - 6 = 2, which gives "13" and
                // excludes the closing brace.
                character = m.Substring(2, index - 2);
                level = m.Substring(index + 2, m.Length - (index + 3));

                // TryParse fails when a digit run overflows int, as in {C99999999999_L1}; the
                // match is then returned as it stands and stays in the text.
                if (index != -1 && int.TryParse(character, out characterIndex) && int.TryParse(level, out levelIndex))
                {
                    // The parsed indices go to LevelHelper, and its returned name replaces the
                    // whole tag, braces included.
                    return LevelHelper.GetLocalizedName(characterIndex, levelIndex);
                }

                // Unparsable tags are kept verbatim rather than removed.
                return m;
            });
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public static string GetButtonDisplay(PlayerAction action, PlayerPreferences.EControlsDisplay controlsDisplay, int maximumInput = int.MaxValue, string separator = InputSeparator)
        {
            // KEYBOARD

            if (controlsDisplay == PlayerPreferences.EControlsDisplay.Keyboard)
            {
                // Keyboard mode lists only key bindings, by name, in UnfilteredBindings order.
                // Device bindings on the same action are skipped and do not count toward
                // maximumInput.
                string result = string.Empty;

                // Every named display mode reads UnfilteredBindings; only the final fallback
                // branch reads Bindings.
                int length = action.UnfilteredBindings.Count;
                int displayCount = 0;

                // The loop stops as soon as maximumInput names have been added, so later bindings
                // are never examined. A maximumInput of 0 or less returns an empty string. This
                // method defaults to int.MaxValue (show all), whereas ReplaceInputTags passes 1.
                for (int i = 0; i < length && displayCount < maximumInput; i++)
                {
                    var binding = action.UnfilteredBindings[i];

                    // Only key sources pass; mouse, device or other binding types on the action
                    // are ignored in this mode.
                    if (binding.BindingSourceType == BindingSourceType.KeyBindingSource)
                    {
                        // A separator is added only once result holds text, so the string never
                        // starts with one. For example, names A and B with "," give A,B.
                        if (result != string.Empty)
                        {
                            result += separator;
                        }

                        // With two key bindings named A and B, maximumInput 1 gives just A, and
                        // the default maximum gives A,B.
                        result += binding.Name;
                        displayCount++;
                    }
                }

                // An action without key bindings returns an empty string, so a replaced tag leaves
                // nothing in its place.
                return result;
            }

            // XBOX 360

            if (controlsDisplay == PlayerPreferences.EControlsDisplay.XBOX_360)
            {
                // The gamepad modes share one shape: only device bindings count, each control type
                // maps to this mode's display string, and unmapped types fall back to the binding
                // name.
                string result = string.Empty;

                int length = action.UnfilteredBindings.Count;
                int displayCount = 0;

                // Same cap as the keyboard branch: the loop ends once maximumInput device bindings
                // have been written.
                for (int i = 0; i < length && displayCount < maximumInput; i++)
                {
                    var binding = action.UnfilteredBindings[i];

                    // Key and other non-device bindings are skipped without counting toward
                    // maximumInput, so a keyboard binding listed first does not use up the single
                    // slot ReplaceInputTags allows.
                    if (binding.BindingSourceType == BindingSourceType.DeviceBindingSource)
                    {
                        // The source-type check just above is what this cast relies on. Control is
                        // the InControl control type the binding reads, and it selects the string
                        // below.
                        DeviceBindingSource bindingSource = binding as DeviceBindingSource;
                        InputControlType inputControlType = bindingSource.Control;

                        // The separator is added before the control string is chosen, so mapped
                        // and fallback entries are joined the same way.
                        if (result != string.Empty)
                        {
                            result += separator;
                        }

                        // The four face-button actions are wrapped in rich-text color tags so they
                        // render tinted. Every other control below is appended as bare text.
                        if (inputControlType == InputControlType.Action1)
                        {
                            result += "<color=#81a005ff>ǂ</color>";
                        }
                        else if (inputControlType == InputControlType.Action2)
                        {
                            result += "<color=#d0240dff>ǃ</color>";
                        }
                        else if (inputControlType == InputControlType.Action3)
                        {
                            result += "<color=#224bb2ff>ǖ</color>";
                        }
                        else if (inputControlType == InputControlType.Action4)
                        {
                            result += "<color=#e79e00ff>Ǘ</color>";
                        }
                        else if (inputControlType == InputControlType.LeftBumper)
                        {
                            result += "ǚ";
                        }
                        else if (inputControlType == InputControlType.RightBumper)
                        {
                            result += "Ǜ";
                        }
                        else if (inputControlType == InputControlType.LeftTrigger)
                        {
                            result += "ǘ";
                        }
                        else if (inputControlType == InputControlType.RightTrigger)
                        {
                            result += "Ǚ";
                        }
                        else if (inputControlType == InputControlType.Back || inputControlType == InputControlType.View || inputControlType == InputControlType.Select || inputControlType == InputControlType.Minus)
                        {
                            // Four control types (Back, View, Select, Minus) collapse onto one
                            // string here; the Start, Options, Menu and Plus group below does the
                            // same with another string.
                            result += "ǀ";
                        }
                        else if (inputControlType == InputControlType.Start || inputControlType == InputControlType.Options || inputControlType == InputControlType.Menu || inputControlType == InputControlType.Plus)
                        {
                            result += "ǁ";
                        }
                        else if (inputControlType == InputControlType.LeftStickButton)
                        {
                            // Stick clicks have their own strings, separate from the
                            // stick-direction entries below.
                            result += "Ǎ";
                        }
                        else if (inputControlType == InputControlType.RightStickButton)
                        {
                            result += "Ǆ";
                        }
                        else if (inputControlType == InputControlType.LeftStickLeft)
                        {
                            // Stick directions map one string per direction for each stick, and
                            // the D-pad after them uses another set of four.
                            result += "ǔ";
                        }
                        else if (inputControlType == InputControlType.LeftStickRight)
                        {
                            result += "ǐ";
                        }
                        else if (inputControlType == InputControlType.LeftStickUp)
                        {
                            result += "ǎ";
                        }
                        else if (inputControlType == InputControlType.LeftStickDown)
                        {
                            result += "ǒ";
                        }
                        else if (inputControlType == InputControlType.RightStickLeft)
                        {
                            result += "ǋ";
                        }
                        else if (inputControlType == InputControlType.RightStickRight)
                        {
                            result += "Ǉ";
                        }
                        else if (inputControlType == InputControlType.RightStickUp)
                        {
                            result += "ǅ";
                        }
                        else if (inputControlType == InputControlType.RightStickDown)
                        {
                            result += "ǉ";
                        }
                        else if (inputControlType == InputControlType.DPadLeft)
                        {
                            result += "ǣ";
                        }
                        else if (inputControlType == InputControlType.DPadRight)
                        {
                            result += "ǟ";
                        }
                        else if (inputControlType == InputControlType.DPadUp)
                        {
                            result += "ǝ";
                        }
                        else if (inputControlType == InputControlType.DPadDown)
                        {
                            result += "ǡ";
                        }
                        else
                        {
                            // Control types without a case in this chain appear as the binding's
                            // name, so unusual bindings still produce readable text.
                            result += binding.Name;
                        }

                        // Counted for every device binding, whether it was mapped above or fell
                        // back to its name.
                        displayCount++;
                    }
                }

                // Returns an empty string when the action has no device bindings.
                return result;
            }

            // PS4

            if (controlsDisplay == PlayerPreferences.EControlsDisplay.PS)
            {
                // Same flow as the XBOX_360 branch with its own strings. The stick-click strings
                // are identical to the XBOX_360 ones; every other control has a string of its own.
                string result = string.Empty;

                int length = action.UnfilteredBindings.Count;
                int displayCount = 0;

                for (int i = 0; i < length && displayCount < maximumInput; i++)
                {
                    var binding = action.UnfilteredBindings[i];

                    // As in the other gamepad modes, key bindings are filtered out here and never
                    // reach maximumInput.
                    if (binding.BindingSourceType == BindingSourceType.DeviceBindingSource)
                    {
                        DeviceBindingSource bindingSource = binding as DeviceBindingSource;
                        InputControlType inputControlType = bindingSource.Control;

                        // Separator handling matches the other branches: none before the first
                        // entry.
                        if (result != string.Empty)
                        {
                            result += separator;
                        }

                        // The face buttons get color tags of their own, with different colors from
                        // both Xbox branches.
                        if (inputControlType == InputControlType.Action1)
                        {
                            result += "<color=#6B86C6FF>ȧ</color>";
                        }
                        else if (inputControlType == InputControlType.Action2)
                        {
                            result += "<color=#DE595AFF>Ȥ</color>";
                        }
                        else if (inputControlType == InputControlType.Action3)
                        {
                            result += "<color=#E796CDFF>ȥ</color>";
                        }
                        else if (inputControlType == InputControlType.Action4)
                        {
                            result += "<color=#39D79CFF>Ȧ</color>";
                        }
                        else if (inputControlType == InputControlType.LeftBumper)
                        {
                            result += "Ƞ";
                        }
                        else if (inputControlType == InputControlType.RightBumper)
                        {
                            result += "Ȣ";
                        }
                        else if (inputControlType == InputControlType.LeftTrigger)
                        {
                            result += "ȡ";
                        }
                        else if (inputControlType == InputControlType.RightTrigger)
                        {
                            result += "ȣ";
                        }
                        else if (inputControlType == InputControlType.Back || inputControlType == InputControlType.View || inputControlType == InputControlType.Select || inputControlType == InputControlType.Minus)
                        {
                            // Back-type and Start-type controls again share one string per group,
                            // as in the XBOX_360 branch.
                            result += "ș";
                        }
                        else if (inputControlType == InputControlType.Start || inputControlType == InputControlType.Options || inputControlType == InputControlType.Menu || inputControlType == InputControlType.Plus)
                        {
                            result += "Ș";
                        }
                        else if (inputControlType == InputControlType.LeftStickButton)
                        {
                            // Reuses the same stick-click strings as XBOX_360, so changing one
                            // there does not change it here.
                            result += "Ǎ";
                        }
                        else if (inputControlType == InputControlType.RightStickButton)
                        {
                            result += "Ǆ";
                        }
                        else if (inputControlType == InputControlType.LeftStickLeft)
                        {
                            result += "ȹ";
                        }
                        else if (inputControlType == InputControlType.LeftStickRight)
                        {
                            result += "ȵ";
                        }
                        else if (inputControlType == InputControlType.LeftStickUp)
                        {
                            result += "ȳ";
                        }
                        else if (inputControlType == InputControlType.LeftStickDown)
                        {
                            result += "ȷ";
                        }
                        else if (inputControlType == InputControlType.RightStickLeft)
                        {
                            result += "ɂ";
                        }
                        else if (inputControlType == InputControlType.RightStickRight)
                        {
                            result += "Ⱦ";
                        }
                        else if (inputControlType == InputControlType.RightStickUp)
                        {
                            result += "ȼ";
                        }
                        else if (inputControlType == InputControlType.RightStickDown)
                        {
                            result += "ɀ";
                        }
                        else if (inputControlType == InputControlType.DPadLeft)
                        {
                            result += "ț";
                        }
                        else if (inputControlType == InputControlType.DPadRight)
                        {
                            result += "ȝ";
                        }
                        else if (inputControlType == InputControlType.DPadUp)
                        {
                            result += "Ȝ";
                        }
                        else if (inputControlType == InputControlType.DPadDown)
                        {
                            result += "Ȟ";
                        }
                        else
                        {
                            // Unmapped control types fall back to the binding name, as in every
                            // gamepad branch.
                            result += binding.Name;
                        }

                        // Counted only for device bindings, which keeps the cap consistent with
                        // the other modes.
                        displayCount++;
                    }
                }

                return result;
            }

            // XBOX ONE

            if (controlsDisplay == PlayerPreferences.EControlsDisplay.XBOX_ONE)
            {
                // Same flow again; only the strings differ. Its face-button color tags reuse the
                // XBOX_360 colors around different characters.
                string result = string.Empty;

                int length = action.UnfilteredBindings.Count;
                int displayCount = 0;

                for (int i = 0; i < length && displayCount < maximumInput; i++)
                {
                    var binding = action.UnfilteredBindings[i];

                    // Non-device bindings are skipped without counting, as in the other gamepad
                    // branches.
                    if (binding.BindingSourceType == BindingSourceType.DeviceBindingSource)
                    {
                        DeviceBindingSource bindingSource = binding as DeviceBindingSource;
                        InputControlType inputControlType = bindingSource.Control;

                        if (result != string.Empty)
                        {
                            result += separator;
                        }

                        // Action1 to Action4 are each wrapped in a color tag here, matching the
                        // XBOX_360 colors one for one.
                        if (inputControlType == InputControlType.Action1)
                        {
                            result += "<color=#81a005ff>ɲ</color>";
                        }
                        else if (inputControlType == InputControlType.Action2)
                        {
                            result += "<color=#d0240dff>ɳ</color>";
                        }
                        else if (inputControlType == InputControlType.Action3)
                        {
                            result += "<color=#224bb2ff>ʆ</color>";
                        }
                        else if (inputControlType == InputControlType.Action4)
                        {
                            result += "<color=#e79e00ff>ʇ</color>";
                        }
                        else if (inputControlType == InputControlType.LeftBumper)
                        {
                            result += "ʊ";
                        }
                        else if (inputControlType == InputControlType.RightBumper)
                        {
                            result += "ʋ";
                        }
                        else if (inputControlType == InputControlType.LeftTrigger)
                        {
                            result += "ʈ";
                        }
                        else if (inputControlType == InputControlType.RightTrigger)
                        {
                            result += "ʉ";
                        }
                        else if (inputControlType == InputControlType.Back || inputControlType == InputControlType.View || inputControlType == InputControlType.Select || inputControlType == InputControlType.Minus)
                        {
                            // Back, View, Select and Minus share one string in this mode too.
                            result += "ɰ";
                        }
                        else if (inputControlType == InputControlType.Start || inputControlType == InputControlType.Options || inputControlType == InputControlType.Menu || inputControlType == InputControlType.Plus)
                        {
                            result += "ɱ";
                        }
                        else if (inputControlType == InputControlType.LeftStickButton)
                        {
                            // Unlike the PS branch, this mode has its own stick-click strings
                            // rather than the XBOX_360 ones.
                            result += "ɽ";
                        }
                        else if (inputControlType == InputControlType.RightStickButton)
                        {
                            result += "ɴ";
                        }
                        else if (inputControlType == InputControlType.LeftStickLeft)
                        {
                            result += "ʄ";
                        }
                        else if (inputControlType == InputControlType.LeftStickRight)
                        {
                            result += "ʀ";
                        }
                        else if (inputControlType == InputControlType.LeftStickUp)
                        {
                            result += "ɾ";
                        }
                        else if (inputControlType == InputControlType.LeftStickDown)
                        {
                            result += "ʂ";
                        }
                        else if (inputControlType == InputControlType.RightStickLeft)
                        {
                            result += "ɻ";
                        }
                        else if (inputControlType == InputControlType.RightStickRight)
                        {
                            result += "ɷ";
                        }
                        else if (inputControlType == InputControlType.RightStickUp)
                        {
                            result += "ɵ";
                        }
                        else if (inputControlType == InputControlType.RightStickDown)
                        {
                            result += "ɹ";
                        }
                        else if (inputControlType == InputControlType.DPadLeft)
                        {
                            // D-pad directions use this mode's own four strings.
                            result += "ʓ";
                        }
                        else if (inputControlType == InputControlType.DPadRight)
                        {
                            result += "ʏ";
                        }
                        else if (inputControlType == InputControlType.DPadUp)
                        {
                            result += "ʍ";
                        }
                        else if (inputControlType == InputControlType.DPadDown)
                        {
                            result += "ʑ";
                        }
                        else
                        {
                            // Control types not listed above are shown by the binding's name.
                            result += binding.Name;
                        }

                        displayCount++;
                    }
                }

                // Returns an empty string when no device binding is present.
                return result;
            }

            // SWITCH

            if (controlsDisplay == PlayerPreferences.EControlsDisplay.SWITCH)
            {
                // Same flow as the other gamepad modes, but it appends the BUTTON_SWITCH_
                // constants and adds no color tags.
                string result = string.Empty;

                int length = action.UnfilteredBindings.Count;
                int displayCount = 0;

                for (int i = 0; i < length && displayCount < maximumInput; i++)
                {
                    var binding = action.UnfilteredBindings[i];

                    // Only device bindings are listed; key bindings do not count toward
                    // maximumInput.
                    if (binding.BindingSourceType == BindingSourceType.DeviceBindingSource)
                    {
                        DeviceBindingSource bindingSource = binding as DeviceBindingSource;
                        InputControlType inputControlType = bindingSource.Control;

                        if (result != string.Empty)
                        {
                            result += separator;
                        }

                        // Action1 shows BUTTON_SWITCH_B, Action2 BUTTON_SWITCH_A, Action3
                        // BUTTON_SWITCH_Y and Action4 BUTTON_SWITCH_X, so the letter shown does
                        // not follow the Action number order.
                        if (inputControlType == InputControlType.Action1)
                        {
                            result += BUTTON_SWITCH_B;
                        }
                        else if (inputControlType == InputControlType.Action2)
                        {
                            result += BUTTON_SWITCH_A;
                        }
                        else if (inputControlType == InputControlType.Action3)
                        {
                            result += BUTTON_SWITCH_Y;
                        }
                        else if (inputControlType == InputControlType.Action4)
                        {
                            result += BUTTON_SWITCH_X;
                        }
                        else if (inputControlType == InputControlType.LeftBumper)
                        {
                            // Bumpers map to L and R, triggers to ZL and ZR.
                            result += BUTTON_SWITCH_L;
                        }
                        else if (inputControlType == InputControlType.RightBumper)
                        {
                            result += BUTTON_SWITCH_R;
                        }
                        else if (inputControlType == InputControlType.LeftTrigger)
                        {
                            result += BUTTON_SWITCH_ZL;
                        }
                        else if (inputControlType == InputControlType.RightTrigger)
                        {
                            result += BUTTON_SWITCH_ZR;
                        }
                        else if (inputControlType == InputControlType.Back || inputControlType == InputControlType.View || inputControlType == InputControlType.Select || inputControlType == InputControlType.Minus)
                        {
                            // The Back-type group shows BUTTON_SWITCH_MINUS and the Start-type
                            // group below shows BUTTON_SWITCH_PLUS.
                            result += BUTTON_SWITCH_MINUS;
                        }
                        else if (inputControlType == InputControlType.Start || inputControlType == InputControlType.Options || inputControlType == InputControlType.Menu || inputControlType == InputControlType.Plus)
                        {
                            result += BUTTON_SWITCH_PLUS;
                        }
                        else if (inputControlType == InputControlType.LeftStickButton)
                        {
                            // Stick clicks use BUTTON_SWITCH_LEFT_STICK and
                            // BUTTON_SWITCH_RIGHT_STICK.
                            result += BUTTON_SWITCH_LEFT_STICK;
                        }
                        else if (inputControlType == InputControlType.RightStickButton)
                        {
                            result += BUTTON_SWITCH_RIGHT_STICK;
                        }
                        else if (inputControlType == InputControlType.LeftStickLeft)
                        {
                            // Each straight stick direction maps to the matching LEFT_STICK_ or
                            // RIGHT_STICK_ constant.
                            result += BUTTON_SWITCH_LEFT_STICK_LEFT;
                        }
                        else if (inputControlType == InputControlType.LeftStickRight)
                        {
                            result += BUTTON_SWITCH_LEFT_STICK_RIGHT;
                        }
                        else if (inputControlType == InputControlType.LeftStickUp)
                        {
                            result += BUTTON_SWITCH_LEFT_STICK_UP;
                        }
                        else if (inputControlType == InputControlType.LeftStickDown)
                        {
                            result += BUTTON_SWITCH_LEFT_STICK_DOWN;
                        }
                        else if (inputControlType == InputControlType.RightStickLeft)
                        {
                            result += BUTTON_SWITCH_RIGHT_STICK_LEFT;
                        }
                        else if (inputControlType == InputControlType.RightStickRight)
                        {
                            result += BUTTON_SWITCH_RIGHT_STICK_RIGHT;
                        }
                        else if (inputControlType == InputControlType.RightStickUp)
                        {
                            result += BUTTON_SWITCH_RIGHT_STICK_UP;
                        }
                        else if (inputControlType == InputControlType.RightStickDown)
                        {
                            result += BUTTON_SWITCH_RIGHT_STICK_DOWN;
                        }
                        else if (inputControlType == InputControlType.DPadLeft)
                        {
                            // D-pad directions map to the BUTTON_SWITCH_DIRECTIONAL_ constants.
                            result += BUTTON_SWITCH_DIRECTIONAL_LEFT;
                        }
                        else if (inputControlType == InputControlType.DPadRight)
                        {
                            result += BUTTON_SWITCH_DIRECTIONAL_RIGHT;
                        }
                        else if (inputControlType == InputControlType.DPadUp)
                        {
                            result += BUTTON_SWITCH_DIRECTIONAL_UP;
                        }
                        else if (inputControlType == InputControlType.DPadDown)
                        {
                            result += BUTTON_SWITCH_DIRECTIONAL_DOWN;
                        }
                        else
                        {
                            // Any other control type falls back to the binding name.
                            result += binding.Name;
                        }

                        displayCount++;
                    }
                }

                // Returns an empty string when no device binding is present.
                return result;
            }

            // DEFAULT - IN CASE

            {
                // Reached for any display mode not handled above. Unlike the other branches, it
                // reads Bindings rather than UnfilteredBindings and applies no source-type filter,
                // so every binding's name is listed, up to maximumInput.
                string result = string.Empty;

                int length = action.Bindings.Count;
                int i = 0;
                int displayCount = 0;

                // i and displayCount advance together, so the cap counts every binding visited.
                // maximumInput 2 over bindings A, B and C gives A,B.
                while (i < length && displayCount < maximumInput)
                {
                    var binding = action.Bindings[i];

                    // As elsewhere, the separator goes only between names, never first.
                    if (result != string.Empty)
                    {
                        result += separator;
                    }

                    result += binding.Name;

                    ++i;
                    ++displayCount;
                }

                return result;
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////
    }
}
