/*
 * Describes one key object asset with an ID and a book menu sprite. Its localized name and
 * description are read from LocalizationManager using keys derived from the ID. All key object
 * assets are loaded on demand from the KeyObjects resources folder into one static cache. GetAll
 * and GetKeyObjectById share that cache.
 */
using UnityEngine;

namespace Pankapu
{
    public class KeyObjectData : ScriptableObject
    {
        [ReadOnly]
        public int ID;
        public Sprite BookMenuVisual;

        private static KeyObjectData[] m_keyObjects;

        public string LocalizedName
        {
            get
            {
                return LocalizationManager.Singleton[LocalizationNameKey];
            }
        }

        public string LocalizedDescription
        {
            get
            {
                string key = LocalizationKey + "_DESCRIPTION";
                return LocalizationManager.Singleton[key];
            }
        }

        public string LocalizationNameKey
        {
            get { return LocalizationKey + "_NAME"; }
        }


        public string LocalizationKey
        {
            // Example: ID 3 gives KEYOBJECT_003, so LocalizationNameKey is KEYOBJECT_003_NAME.
            get { return "KEYOBJECT_" + ID.ToString("000"); }
        }

        #region Static Methods
        public static KeyObjectData GetKeyObjectById(int id)
        {
            // Fills the cache before scanning it; returns null when no asset has the id.
            LoadKeyObjects();
            for (int i = 0; i < m_keyObjects.Length; ++i)
            {
                KeyObjectData data = m_keyObjects[i];
                if (data.ID == id)
                    return data;
            }

            return null;
        }

        public static KeyObjectData[] GetAll()
        {
            LoadKeyObjects();
            return m_keyObjects;
        }

        public static void LoadKeyObjects()
        {
            // Loads only while the cache is null, so later calls reuse the same array.
            if (m_keyObjects == null)
                m_keyObjects = Resources.LoadAll<KeyObjectData>("KeyObjects");
        }
        #endregion
    }
}
