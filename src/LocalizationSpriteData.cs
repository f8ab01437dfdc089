/*
 * Holds one localized sprite per language for a single key, with its group, in a serializable
 * dictionary keyed by language.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using System;

namespace Pankapu
{
    [Serializable]
    public class LocalizationSpriteData
    {
        [Serializable]
        public class SerializableData : SerializableDictionary<ELanguage, Sprite>
        { }

        public SerializableData Data = new SerializableData();

        public LocalizationGroup Group = new LocalizationGroup();

        public Sprite this[ELanguage i]
        {
            get
            {
                // A missing language yields null; the setter adds the entry or replaces it.
                Sprite value = null;
                Data.TryGetValue(i, out value);
                return value;
            }
            set
            {
                Data[i] = value;
            }
        }
    }
}
