/*
 * Shows a localized sprite on an Image. UpdateSprite fetches the sprite for the configured key
 * from LocalizationManager and remembers the key and player language it used, so a later call with
 * neither changed does nothing unless forced. With AutoUpdate on, both OnEnable and Start call it,
 * and the later of the two usually hits that cache.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    /// <summary>
    /// Localized Image.
    /// </summary>
    [ExecuteInEditMode()]
    public class LocalizedImage : MonoBehaviour
    {
        /// <summary>
        /// Image target.
        /// </summary>
        public Image Target;

        /// <summary>
        /// Localization information.
        /// </summary>
        public LocalizationSpriteInfo Localization;

        /// <summary>
        /// Auto update during Enable event.
        /// </summary>
        public bool AutoUpdate = true;

        private string m_previousKey = string.Empty;
        private bool m_previousLanguageInitialized;
        private ELanguage m_previousLanguage;

        private void Reset()
        {
            // Editor reset fills Target from the Image on the same object.
            Target = GetComponent<Image>();
        }

        private void OnEnable()
        {
            if (AutoUpdate)
            {
                UpdateSprite();
            }
        }

        private void Start()
        {
            if (AutoUpdate)
            {
                UpdateSprite();
            }
        }

        /// <summary>
        /// Update sprite.
        /// </summary>
        /// <param name="forced">Forced.</param>
        public bool UpdateSprite(bool forced = false)
        {
            // m_previousLanguageInitialized keeps the first call from being skipped just because
            // the stored language still holds the enum's default value.
            if (!forced && m_previousKey.Equals(Localization.Key) && m_previousLanguageInitialized && m_previousLanguage == PlayerPreferences.Singleton.Language)
            {
                return false;
            }

            Sprite sprite;

            // On a failed lookup the cache is left as it was, so the next call tries again.
            if (!LocalizationManager.Singleton.TryGetSprite(Localization.Key, out sprite))
            {
                return false;
            }

            m_previousKey = Localization.Key;
            m_previousLanguageInitialized = true;
            m_previousLanguage = PlayerPreferences.Singleton.Language;

            // The method still returns true when Target is missing, because the cache has already
            // been updated.
            if (Target)
            {
                Target.sprite = sprite;
            }

            return true;
        }
    }
}
