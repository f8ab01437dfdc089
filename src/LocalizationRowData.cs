/*
 * Holds one localization row: one string per language, the row's group, and the set of languages
 * marked as translated. The texts live in a sorted dictionary that is mirrored into parallel lists
 * for Unity serialization, while the translated set is serialized directly. Any change to the
 * French text clears every translated mark.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    [Serializable]
    public class LocalizationRowData : ISerializationCallbackReceiver, IEnumerable
    {
        [SerializeField]
        private List<ELanguage> m_keys = new List<ELanguage>();
        [SerializeField]
        private List<string> m_values = new List<string>();

        [SerializeField]
        private List<ELanguage> m_translatedLanguages = new List<ELanguage>();

        private SortedDictionary<ELanguage, string> Data = new SortedDictionary<ELanguage, string>();

        public LocalizationGroup Group = new LocalizationGroup();

        #region Accessors
        public string this[ELanguage i]
        {
            get
            {
                // A missing language yields null, since TryGetValue overwrites the empty default.
                string value = string.Empty;
                Data.TryGetValue(i, out value);
                return value;
            }
            set
            {
                // Compared before writing, so only a real change of the fr text resets the
                // translated list; setting fr to its current value keeps it.
                bool diff = value != this[i];
                Data[i] = value;
                
                if (diff && i == ELanguage.fr)
                {
                    m_translatedLanguages.Clear();
                }
            }
        }

        public bool GetIsTranslated(ELanguage language)
        {
            return m_translatedLanguages.Contains(language);
        }

        public void SetIsTranslated(ELanguage language, bool value)
        {
            // Adding an already marked language does nothing, so each language appears at most
            // once. Removing an unmarked language is also a no-op.
            if (value && !m_translatedLanguages.Contains(language))
            {
                m_translatedLanguages.Add(language);
            }
            else if (!value)
            {
                m_translatedLanguages.Remove(language);
            }
        }
        #endregion

        #region Methods
        public void Clear()
        {
            // Clears only the texts; the translated marks and the group stay.
            Data.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return Data.GetEnumerator();
        }

        // save the dictionary to lists
        public void OnBeforeSerialize()
        {
            m_keys.Clear();
            m_values.Clear();

            foreach (KeyValuePair<ELanguage, string> kvp in Data)
            {
                m_keys.Add(kvp.Key);
                m_values.Add(kvp.Value);
            }
        }

        // load dictionary from lists
        public void OnAfterDeserialize()
        {
            Data = new SortedDictionary<ELanguage, string>();

            // Pairs stop at the shorter list, and a duplicate language makes Add throw.
            for (int i = 0; i != Math.Min(m_keys.Count, m_values.Count); i++)
            {
                Data.Add(m_keys[i], m_values[i]);
            }
        }
        #endregion
    }
}
