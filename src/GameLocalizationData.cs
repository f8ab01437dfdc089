/*
 * Stores the localized texts and sprites of one language and group as an asset. Texts live in a
 * dictionary that is mirrored into two parallel lists for Unity serialization; sprites use a
 * SerializableDictionary. The static helpers build the Resources path and the asset path for a
 * language and group. FillTexts and FillSprites replace the whole content. Reads go through
 * TryGetValue, TryGetSprite or the string indexer.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Pankapu
{
    public class GameLocalizationData : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<string> m_keys = new List<string>();
        [SerializeField]
        private List<string> m_values = new List<string>();

        private Dictionary<string, string> Data = new Dictionary<string, string>();

        [Serializable]
        public class SpriteData : SerializableDictionary<string, Sprite> { }

        [SerializeField]
        private SpriteData Sprites = new SpriteData();

        #region Accessors
        public static string GenerateResourcePath(ELanguage language, LocalizationGroup group)
        {
            // Example: language fr and a group whose ToString is Menu give "fr/Menu".
            string path = language.ToString().ToLower() + "/" + group.ToString();
            return path;
        }

        public static string GenerateAssetPath(ELanguage language, LocalizationGroup group)
        {
            // Continuing the example, the result is "Assets/Localization/Resources/fr/Menu.asset",
            // which is the asset behind the resource path above.
            string path = "Assets/Localization/Resources/";
            path += GenerateResourcePath(language, group);
            path += ".asset";
            return path;
        }
        #endregion

        #region Methods
        // save the dictionary to lists
        public void OnBeforeSerialize()
        {
            m_keys.Clear();
            m_values.Clear();

            foreach (KeyValuePair<string, string> kvp in Data)
            {
                m_keys.Add(kvp.Key);
                m_values.Add(kvp.Value);
            }
        }

        // load dictionary from lists
        public void OnAfterDeserialize()
        {
            Data = new Dictionary<string, string>();

            // Pairs stop at the shorter list, and a duplicate key makes Add throw.
            for (int i = 0; i != Math.Min(m_keys.Count, m_values.Count); i++)
            {
                Data.Add(m_keys[i], m_values[i]);
            }
        }

        public bool TryGetValue(string key, out string value)
        {
            return Data.TryGetValue(key, out value);
        }

        public bool TryGetSprite(string key, out Sprite value)
        {
            return Sprites.TryGetValue(key, out value);
        }

        public void SetSprite(string key, Sprite value)
        {
            // Adds a new key or replaces the sprite already stored under it.
            if (!Sprites.ContainsKey(key))
            {
                Sprites.Add(key, value);
            }
            else
            {
                Sprites[key] = value;
            }
        }

        public string this[string key]
        {
            get
            {
                // A missing key returns null, not empty, because TryGetValue overwrites this
                // initial empty string with the default value.
                string value = string.Empty;
                Data.TryGetValue(key, out value);
                return value;
            }
            set
            {
                // Adds the key or overwrites its text.
                Data[key] = value;
            }
        }

        public void FillTexts(Dictionary<string, string> textData)
        {
            // Cleared first, so keys that are absent from textData disappear.
            Data.Clear();
            foreach (KeyValuePair<string, string> text in textData)
            {
                Data[text.Key] = text.Value;
            }
        }

        public void FillSprites(SpriteData spriteData)
        {
            // Same replace-all rule, applied to sprites.
            Sprites.Clear();
            foreach (var item in spriteData)
            {
                Sprites[item.Key] = item.Value;
            }
        }
        #endregion
    }
}
