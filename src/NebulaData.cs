/*
 * Describes one nebula asset with an ID, the aegis type it belongs to, a group, and sprites for
 * the book menu and the HUD selection. Its localized name and description are read from
 * LocalizationManager with keys derived from the ID. Static lookups share one array loaded from
 * the Nebula resources folder, optionally filtered by aegis type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public class NebulaData : ScriptableObject
    {
        public enum ENabulaGroup
        {
            Undefined,
            Suwata,
            Inyan,
            Timako,
            Uspewa
        }
        [ReadOnly]
        public int ID;
        public EAegisType Aegis;
        public ENabulaGroup Group;
        public Sprite BookMenuVisual;
        public Sprite HUD_SelectedVisual;

        private static NebulaData[] m_data;


        public string LocalizedName
        {
            get
            {
                return LocalizationManager.Singleton[LocalizationKeyName];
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

        public string LocalizationKeyName
        {
            get { return LocalizationKey + "_NAME"; }
        }

        public string LocalizationKey
        {
            // Example: ID 5 gives NEBULA_005, so LocalizationKeyName is NEBULA_005_NAME.
            get { return "NEBULA_" + ID.ToString("000"); }
        }

        #region Static Methods
        public static NebulaData GetById(int id)
        {
            // Searches the unfiltered set; returns null when no nebula has the id.
            foreach (NebulaData item in GetAll())
            {
                if (item.ID == id)
                    return item;
            }

            return null;
        }

        public static NebulaData[] GetAll(EAegisType filterByAegis = EAegisType.Undefined)
        {
            if (m_data == null)
                m_data = Resources.LoadAll<NebulaData>("Nebula");

            // EAegisType.Undefined means no filter and returns the cached array itself. Any other
            // value builds a new array of matching nebulae in load order.
            if (filterByAegis == EAegisType.Undefined)
                return m_data;

            List<NebulaData> result = new List<NebulaData>();
            for (int i = 0; i < m_data.Length; i++)
            {
                NebulaData item = m_data[i];
                if (item.Aegis == filterByAegis)
                    result.Add(item);
            }

            return result.ToArray();
        }
        #endregion
    }
}
