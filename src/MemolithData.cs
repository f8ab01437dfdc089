/*
 * Describes one memolith asset with its ID, chapter, level, sprites and a group of unlock
 * conditions. AddListeners makes the asset the owner of its condition group and subscribes it
 * once. When the group reports itself fulfilled, the listeners are removed and a pooled
 * MemolithCatchAction is started for this memolith. Static lookups share one cache loaded from the
 * Memoliths resources folder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public class MemolithData : ScriptableObject, IDataConditionGroupOwner
    {

        [ReadOnly]
        public int ID;
        public int Chapter;
        public int Level;
        public Sprite BookMenuThumb;
        public Sprite BookMenuVisual;

        public DataConditionGroup UnlockConditions;

        /// <summary>
        /// Keeps AddListeners and RemoveListeners from subscribing or unsubscribing twice.
        /// </summary>
        private bool m_hasListener;

        private static MemolithData[] m_data;

        #region Methods
        public void AddListeners()
        {
            if (!m_hasListener)
            {
                UnlockConditions.Owner = this;
                UnlockConditions.AddListeners();
                m_hasListener = true;
            }
        }

        public void RemoveListeners()
        {
            if (m_hasListener)
            {
                UnlockConditions.RemoveListeners();
                m_hasListener = false;
            }
        }

        public void DataConditionGroupFulfilled(DataConditionGroup group)
        {
            // Unsubscribes first, so the memolith stops listening once it is caught.
            RemoveListeners();
            
            MemolithCatchAction action = ActionPool<MemolithCatchAction>.GetAction();
            action.Memolith = this;
            action.Start();
        }
        #endregion

        #region Static Methods
        public static MemolithData GetById(int id)
        {
            foreach (MemolithData item in GetAll())
            {
                if (item.ID == id)
                    return item;
            }

            return null;
        }

        public static MemolithData[] GetAll(int filterByChapter = 0)
        {
            // The same folder also holds MemolithArcData assets; LoadAll with the MemolithData
            // type returns only memoliths.
            if (m_data == null)
                m_data = Resources.LoadAll<MemolithData>("Memoliths");

            // Chapter 0 means no filter and returns the cached array itself, unsorted. A filtered
            // call returns a new array sorted by ID; for example, chapter 2 with IDs 9 and 4 gives
            // 4, 9.
            if (filterByChapter == 0)
                return m_data;

            List<MemolithData> result = new List<MemolithData>();

            for (int i = 0; i < m_data.Length; i++)
            {
                MemolithData item = m_data[i];

                if (item.Chapter == filterByChapter)
                    result.Add(item);
            }
            result.Sort((a, b) => a.ID.CompareTo(b.ID));

            return result.ToArray();
        }
        #endregion
    }
}
