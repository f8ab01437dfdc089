/*
 * Holds the full localization table as an asset. Each key maps to a LocalizationRowData that
 * carries one text per language and a group, and a separate sprite table is keyed by name. The row
 * dictionary is sorted by key and mirrored into parallel lists for Unity serialization, so the
 * saved lists follow key order. Rows can be read, written per language, renamed, removed, and
 * listed by group with an optional key prefix. LocalizationInfo and LocalizationSpriteInfo each
 * name a group, a key and a prefix.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Pankapu
{
    [Serializable]
    public class LocalizationData : ScriptableObject, ISerializationCallbackReceiver
    {
        [Serializable]
        public class SerializableSpriteData : SerializableDictionary<string, LocalizationSpriteData>
        { }

        [SerializeField]
        private List<string> m_keys = new List<string>();
        [SerializeField]
        private List<LocalizationRowData> m_values = new List<LocalizationRowData>();

        /// <summary>
        /// Sorted, so enumeration, Keys, Filter results and the serialized lists all follow key
        /// order.
        /// </summary>
        private SortedDictionary<string, LocalizationRowData> Data = new SortedDictionary<string, LocalizationRowData>();

        public SerializableSpriteData SpriteData = new SerializableSpriteData();

        /// <summary>
        /// Yields KeyValuePair entries of key and row, in key order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return Data.GetEnumerator();
        }

        // save the dictionary to lists
        public void OnBeforeSerialize()
        {
            m_keys.Clear();
            m_values.Clear();

            foreach (KeyValuePair<string, LocalizationRowData> kvp in Data)
            {
                m_keys.Add(kvp.Key);
                m_values.Add(kvp.Value);
            }
        }

        // load dictionary from lists
        public void OnAfterDeserialize()
        {
            Data = new SortedDictionary<string, LocalizationRowData>();

            // Pairs stop at the shorter list, and a duplicate key makes Add throw.
            for (int i = 0; i != Math.Min(m_keys.Count, m_values.Count); i++)
            {
                Data.Add(m_keys[i], m_values[i]);
            }
        }

        public SortedDictionary<string, LocalizationRowData>.KeyCollection Keys
        {
            get
            {
                return Data.Keys;
            }
        }

        // try access
        public LocalizationRowData this[string key]
        {
            get
            {
                // A missing key returns null instead of throwing; ContainsKey and RenameKey rely
                // on this.
                LocalizationRowData value = null;
                Data.TryGetValue(key, out value);
                return value;
            }

            set
            {
                Data[key] = value;
            }
        }

        // try access specific language directly
        public string this[string key, ELanguage language]
        {
            // A missing key gives an empty string; an existing row answers through its own
            // per-language indexer.
            get
            {
                LocalizationRowData value = null;
                Data.TryGetValue(key, out value);

                if (value != null)
                {
                    return value[language];
                }

                return string.Empty;
            }

            set
            {
                // When the key is missing, an empty row is created and stored first. For example,
                // setting ("TITLE", en) on a new key adds TITLE with only its English text.
                LocalizationRowData rowData = null;
                Data.TryGetValue(key, out rowData);

                if (rowData == null)
                {
                    rowData = new LocalizationRowData();
                    Data[key] = rowData;
                }

                rowData[language] = value;
            }
        }

        public void RemoveKey(string key)
        {
            Data.Remove(key);    
        }

        /// <summary>
        /// Throws when newKey is already used, unless overrideIfExist is set, in which case the row
        /// under newKey is replaced. Renaming a key to itself therefore throws unless
        /// overrideIfExist is true. An unknown key does nothing.
        /// </summary>
        public void RenameKey(string key, string newKey, bool overrideIfExist = false)
        {
            if (!overrideIfExist && ContainsKey(newKey))
            {
                throw new System.Exception("Localization key already exists");
            }
            else
            {
                LocalizationRowData data = this[key];
                if (data != null)
                {
                    // Removing before storing matters when key equals newKey: the row is re-added
                    // rather than deleted.
                    Data.Remove(key);
                    this[newKey] = data;
                }
            }
        }

        public bool ContainsKey(string key)
        {
            // A key stored with a null row counts as absent, because the indexer returns null in
            // both cases.
            LocalizationRowData data = this[key];
            return (data != null);
        }

        public LocalizationRowData GetValue(string key)
        {
            LocalizationRowData value = null;
            Data.TryGetValue(key, out value);
            return value;
        }

        public void SetValue(string key, LocalizationRowData value)
        {
            Data[key] = value;
        }

        /// <summary>
        /// Returns, in key order, the keys whose row belongs to group. An empty startWith keeps
        /// every such key.
        /// </summary>
        public List<string> Filter(LocalizationGroup group, string startWith = "")
        {
            List<string> result = new List<string>();
            
            foreach (var item in Data)
            {
                if (item.Value.Group == group)
                {
                    if (startWith == string.Empty || item.Key.StartsWith(startWith))
                    {
                        result.Add(item.Key);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the same group and prefix filtering to the sprite table.
        /// </summary>
        public List<string> FilterSprite(LocalizationGroup group, string startWith = "")
        {
            List<string> result = new List<string>();

            foreach (var item in SpriteData)
            {
                if (item.Value.Group == group)
                {
                    if (startWith == string.Empty || item.Key.StartsWith(startWith))
                    {
                        result.Add(item.Key);
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Serializable reference to one text: the group to look in, its key, and a prefix string that
    /// defaults to empty.
    /// </summary>
    [Serializable]
    public class LocalizationInfo
    {
        public LocalizationGroup Group;
        public string Key;
        public string FilterStartWith = string.Empty;
    }

    [Serializable]
    public class LocalizationSpriteInfo
    {
        public LocalizationGroup Group;
        public string Key;
        public string FilterStartWith = string.Empty;
    }
}
