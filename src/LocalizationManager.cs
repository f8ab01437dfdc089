/*
 * Serves localized texts and sprites at runtime from a lazily created singleton that keeps one
 * GameLocalizationData per localization group. Groups are registered with AddData and released
 * with RemoveData under a reference count, so several holders can share a group and its data stays
 * until the last one releases it. A lookup by key alone searches the registered groups, while a
 * LocalizationInfo lookup goes straight to one group. Either way, the text passes through
 * replaceTags before it is returned. Supported languages and their display labels are exposed
 * through Languages.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;

namespace Pankapu
{
    public class LocalizationManager
    {
        public class LanguageInfo
        {
            public ELanguage Value;
            public string Label;

            public LanguageInfo(ELanguage language, string label)
            {
                Value = language;
                Label = label;
            }
        }

        protected static LocalizationManager s_singleton;

        /// <summary>
        /// Language list in display order; each entry pairs an ELanguage value with the label shown
        /// for it.
        /// </summary>
        static private LanguageInfo[] s_languages = new LanguageInfo[]
        {
            new LanguageInfo(ELanguage.en, "English"),
            new LanguageInfo(ELanguage.fr, "Français"),
            new LanguageInfo(ELanguage.de, "Deutsch"),
            new LanguageInfo(ELanguage.es, "Española"),
            new LanguageInfo(ELanguage.ru, "Русский"),
            new LanguageInfo(ELanguage.cn, "汉语"),
            new LanguageInfo(ELanguage.jp, "日本語"),
        };

        /// <summary>
        /// Placeholder in texts that is replaced by the number of mudjins caught in the current
        /// chapter.
        /// </summary>
        private const string TAG_MUDJINS_CAUGHT_IN_CHAPTER = "{MudjinsCaughtInChapter}";

        /// <summary>
        /// Private, so instances come only from Singleton.
        /// </summary>
        private LocalizationManager()
        {
            Data = new Dictionary<string, GameLocalizationData>();
            DataCount = new Dictionary<string, int>();
        }

        public static LocalizationManager Singleton
        {
            get
            {
                if (s_singleton == null)
                {
                    s_singleton = new LocalizationManager();
                }
                return s_singleton;
            }
        }

        private Dictionary<string, GameLocalizationData> Data
        {
            get;
            set;
        }

        private Dictionary<string, int> DataCount
        {
            get;
            set;
        }

        public static LocalizationManager.LanguageInfo[] Languages { get { return s_languages; } }

        /// <summary>
        /// Only the first registration of a group stores its data; later calls just raise the
        /// count, so different data passed for the same group is ignored. For example, two AddData
        /// calls for one group leave the count at 2 with the first data in place.
        /// </summary>
        public void AddData(LocalizationGroup group, GameLocalizationData data)
        {
            string groupStr = group.ToString();

            if (DataCount.ContainsKey(groupStr))
            {
                DataCount[groupStr]++;
            }
            else
            {
                DataCount[groupStr] = 1;
                Data[groupStr] = data;
            }
        }

        public void RemoveData(LocalizationGroup group)
        {
            string groupStr = group.ToString();

            // Each call must match an earlier AddData; the group is dropped only when its count
            // reaches 0. Calling it for a group that was never added throws, because the count
            // indexer has no entry.
            DataCount[groupStr]--;
            if (DataCount[groupStr] == 0)
            {
                Data.Remove(groupStr);
                DataCount.Remove(groupStr);
            }
        }

        public bool ContainsData(LocalizationGroup group)
        {
            return Data.ContainsKey(group.ToString());
        }

        public bool TryGetSprite(string key, out Sprite sprite)
        {
            bool returnValue = false;

            sprite = null;
            // Returns the sprite from the first group that holds key; the dictionary's enumeration
            // order decides which group wins.
            foreach (var dataPair in Data)
            {
                if (dataPair.Value.TryGetSprite(key, out sprite))
                {
                    returnValue = true;
                    break;
                }
            }
            return returnValue;
        }

        public string this[string key]
        {
            get
            {
                // Each failed TryGetValue overwrites value with null, so a key found in no group
                // leaves null, which is turned back into empty below. The first group holding the
                // key wins.
                string value = string.Empty;
                foreach (var dataPair in Data)
                {
                    if (dataPair.Value.TryGetValue(key, out value))
                    {
                        break;
                    }
                }

                if(value == null)
                {
                    value = string.Empty;
                }
                return replaceTags(value);
            }
        }

        public string this[LocalizationInfo localization]
        {
            get
            {
                // Gives empty for an unregistered group, but null when the group is registered and
                // lacks the key.
                string value = null;
                TryGetValue(localization, out value);
                return value;
            }
        }

        /// <summary>
        /// Returns true whenever the group is registered, even if the key is missing. In that case
        /// value is null, since the data indexer yields null.
        /// </summary>
        public bool TryGetValue(LocalizationInfo localization, out string value)
        {
            GameLocalizationData data = null;
            Data.TryGetValue(localization.Group.ToString(), out data);
            if (data != null)
            {
                value = data[localization.Key];
                if (value != null)
                {
                    value = replaceTags(value);
                }
                return true;
            }
            else
                value = string.Empty;
            return false;
        }

        private string replaceTags(string source)
        {
            string result = source;

            // The chapter tag is replaced only while a GameManager exists, using the caught count
            // for its current chapter; the input, style and level passes always run.
            if (InSceneSingleton<GameManager>.Singleton != null && result != null)
            {
                result = result.Replace(TAG_MUDJINS_CAUGHT_IN_CHAPTER, GameDataManager.Singleton.CurrentData.ChaptersData.GetCaughtMudjinsCount(InSceneSingleton<GameManager>.Singleton.Chapter).ToString());
            }

            result = Helper.StringHelper.ReplaceInputTags(result);
            result = Helper.StringHelper.ReplaceStyleTags(result);
            result = Helper.StringHelper.ReplaceLevelTags(result);

            return result;
        }
    }
}
