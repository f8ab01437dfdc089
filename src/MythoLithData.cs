/*
 * Describes one mytholith asset: its ID, optional chapter and level links, a category, sprites,
 * unlock conditions, and hidden platform unlock fields. Its name and description come from
 * LocalizationManager under keys built from the ID. AddListeners subscribes the condition group
 * once, with this asset as owner. Fulfilment unsubscribes it and starts a pooled
 * MytholithCatchAction. Static lookups share one array loaded from the Mytholiths resources
 * folder, optionally filtered by category.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public class MytholithData : ScriptableObject, IDataConditionGroupOwner
    {
        public enum EType
        {
            Undefined,
            Place,
            Character,
            Other,
            Enemy,
        }

        [ReadOnly]
        public int ID;

        public bool LinkedToChapter;
        public int Chapter;
        public bool LinkedToLevel;
        public int Level;

        /// <summary>
        /// New assets default to Place. GetAll also uses Undefined to mean no filter, so a
        /// mytholith typed Undefined is returned only by the unfiltered call.
        /// </summary>
        public EType Type = EType.Place;

        public Sprite BookMenuThumb;
        public Sprite BookMenuVisual;

        public DataConditionGroup UnlockConditions;

        [HideInInspector]
        public string XboxOneUnlockEvent;

        [HideInInspector]
        public bool PS4IsTrophy;
        [HideInInspector]
        public int PS4TrophyIndex;

        /// <summary>
        /// Keeps AddListeners and RemoveListeners from running twice in a row.
        /// </summary>
        private bool m_hasListener;

        private static MytholithData[] m_mytholiths;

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
            // Example: ID 21 gives MYTHOLITH_021, and the name key MYTHOLITH_021_NAME.
            get { return "MYTHOLITH_" + ID.ToString("000"); }
        }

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
                // Checked for null here, unlike in AddListeners, so the flag is still cleared when
                // the asset has no condition group.
                if (UnlockConditions != null)
                {
                    UnlockConditions.RemoveListeners();
                }

                m_hasListener = false;
            }
        }

        public void DataConditionGroupFulfilled(DataConditionGroup group)
        {
            // Unsubscribes before starting the catch action, so the mytholith stops listening once
            // caught.
            RemoveListeners();

            MytholithCatchAction action = ActionPool<MytholithCatchAction>.GetAction();
            action.Mytholith = this;
            action.Start();
        }
        #endregion

        #region Static Methods
        public static MytholithData GetById(int id)
        {
            foreach (MytholithData item in GetAll())
            {
                if (item.ID == id)
                    return item;
            }

            return null;
        }

        public static MytholithData[] GetAll(EType filter = EType.Undefined)
        {
            // Loaded once; the same folder holds MytholithOrderData assets, which the type
            // parameter excludes.
            if (m_mytholiths == null)
                m_mytholiths = Resources.LoadAll<MytholithData>("Mytholiths");

            // Unlike MemolithData.GetAll, the filtered result keeps load order and is not sorted
            // by ID.
            if (filter == EType.Undefined)
                return m_mytholiths;

            List<MytholithData> result = new List<MytholithData>();

            for (int i = 0; i < m_mytholiths.Length; i++)
            {
                MytholithData item = m_mytholiths[i];

                if (item.Type == filter)
                    result.Add(item);
            }

            return result.ToArray();
        }
        #endregion
    }
}
