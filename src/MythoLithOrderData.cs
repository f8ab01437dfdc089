/*
 * Asset that gives an ordered list of mytholiths for one mytholith category. All order assets are
 * loaded once from the Mytholiths resources folder. GetByType returns the first asset for a
 * category, or null when none exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public class MytholithOrderData : ScriptableObject
    {
        public MytholithData.EType MytholithType;
        public List<MytholithData> Order;

        private static MytholithOrderData[] m_items;

        #region Static Methods
        public static MytholithOrderData GetByType(MytholithData.EType type)
        {
            foreach (MytholithOrderData item in GetAll())
            {
                if (item.MytholithType == type)
                    return item;
            }

            return null;
        }

        public static MytholithOrderData[] GetAll()
        {
            if (m_items == null)
                m_items = Resources.LoadAll<MytholithOrderData>("Mytholiths");

            return m_items;
        }
        #endregion
    }
}
