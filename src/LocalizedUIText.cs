/*
 * Keeps a UI Text showing the localized string for a key. UpdateText looks the string up through
 * LocalizationManager with the whole LocalizationInfo and can upper-case it. It caches the key and
 * player language, so repeat calls are skipped until one of them changes or forced is passed.
 * OnEnable and Start both trigger it when AutoUpdate is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    /// <summary>
    /// Localized UI Text.
    /// </summary>
    public class LocalizedUIText : MonoBehaviour
    {
        /// <summary>
        /// Text target.
        /// </summary>
        public Text Text;

        /// <summary>
        /// Localization information.
        /// </summary>
        public LocalizationInfo Localization;

        /// <summary>
        /// Should change text to upper case ? 
        /// </summary>
        public bool UpperCase;

        /// <summary>
        /// Auto update during Enable event.
        /// </summary>
        public bool AutoUpdate = true;

        private string m_previousKey = string.Empty;
        private bool m_previousLanguageInitialized;
        private ELanguage m_previousLanguage;

        private void Reset()
        {
            // Editor reset picks up the Text on the same object.
            Text = GetComponent<Text>();
        }

        private void OnEnable()
        {
            if (AutoUpdate)
            {
                UpdateText();
            }
        }

        private void Start()
        {
            if (AutoUpdate)
            {
                UpdateText();
            }
        }

        /// <summary>
        /// Update text.
        /// </summary>
        /// <param name="forced">Forced.</param>
        public virtual bool UpdateText(bool forced = false)
        {
            // The cache compares only the key, so another change inside Localization shows only
            // when forced is true.
            if (!forced && m_previousKey.Equals(Localization.Key) && m_previousLanguageInitialized && m_previousLanguage == PlayerPreferences.Singleton.Language)
            {
                return false;
            }

            string text;

            // A failed lookup returns false and leaves both the text and the cache unchanged.
            if (!LocalizationManager.Singleton.TryGetValue(Localization, out text))
            {
                return false;
            }

            m_previousKey = Localization.Key;
            m_previousLanguageInitialized = true;
            m_previousLanguage = PlayerPreferences.Singleton.Language;

            if (UpperCase && text != null)
            {
                // Invariant culture makes the upper-casing the same whatever the system locale.
                text = text.ToUpperInvariant();
            }

            Text.text = text;

            return true;
        }
    }
}
