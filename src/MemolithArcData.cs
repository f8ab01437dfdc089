/*
 * Describes one memolith arc asset: its index, a book menu sprite and an ordered array of
 * memoliths. All arcs are loaded once from the Memoliths resources folder into a static cache.
 * GetByIndex scans that cache and returns null when no arc has the index.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class MemolithArcData : ScriptableObject
    {
        public int Index;
        public Sprite BookMenuVisual;

        public MemolithData[] Order;

        private static MemolithArcData[] m_data;

        #region Static Methods
        public static MemolithArcData GetByIndex(int index)
        {
            foreach (MemolithArcData item in GetAll())
            {
                if (item.Index == index)
                    return item;
            }

            return null;
        }

        public static MemolithArcData[] GetAll()
        {
            if (m_data == null)
                m_data = Resources.LoadAll<MemolithArcData>("Memoliths");

            return m_data;
        }
        #endregion
    }
}
