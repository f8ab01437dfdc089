/*
 * Describes one hint asset: an ID, a sprite and a colour. Its name and description come from
 * LocalizationManager under keys built from the ID. All hint assets are loaded once from the Hint
 * resources folder into a static array that GetAll and GetById share.
 */
using UnityEngine;

namespace Pankapu
{
    public class HintData : ScriptableObject
    {
        public enum EColor
        {
            Red,
            Green,
            Blue,
            Grey
        }

        [ReadOnly]
        public int ID;
        public Sprite Visual;
        public EColor Color;

        private static HintData[] m_data;

        public string LocalizedName
        {
            get
            {
                string key = LocalizationKey + "_NAME";
                return LocalizationManager.Singleton[key];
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

        public string LocalizationKey
        {
            // The ID is zero-padded to three digits. For example, ID 7 gives HINT_007, so the name
            // key is HINT_007_NAME.
            get { return "HINT_" + ID.ToString("000"); }
        }

        #region Static Methods
        public static HintData GetById(int id)
        {
            // Linear scan of the cached assets; returns the first match, or null when no hint has
            // the id.
            foreach (HintData item in GetAll())
            {
                if (item.ID == id)
                    return item;
            }

            return null;
        }

        public static HintData[] GetAll()
        {
            if (m_data == null)
                m_data = Resources.LoadAll<HintData>("Hint");

            return m_data;
        }
        #endregion
    }
}
