/*
 * Asset describing one animyth and its actions, plus a lazily loaded cache of all such assets from
 * the Animyths resources folder. CreateActions builds and starts each stored action for a given
 * sender.
 */
using System;
using System.Collections.Generic;

namespace Pankapu
{
	[Serializable]
    public class AnimythData : UnityEngine.ScriptableObject
    {
		public int ID = 0;

        public EAnimythType Type;
        public EAegisType Aegis;
        public int Chapter = 0;
        public int Level = 0;
        public ActionDataList Actions;
        
		static private AnimythData[] m_data;
		
		public void CreateActions(IGameElement sender)
		{
            for (int i = 0; i < Actions.Length; ++i)
            {
                var action = Actions[i].CreateAction(sender);
                action.Start();
            }
        }

		static public AnimythData GetById(int id)
		{
			foreach(AnimythData mData in GetAll())
			{
				if(mData.ID == id)
					return mData;
			}
			
			return null;
		}
		
		static public AnimythData[] GetAll(int filterByChapter = 0)
		{
			if(m_data == null)
			{
				// Loaded on the first call while the cache is null, then reused by later calls.
				m_data = UnityEngine.Resources.LoadAll<AnimythData>("Animyths");
			}
			
			// Chapter 0 returns the whole cached array unsorted; any other chapter returns a new
			// array of matches sorted by ID, so IDs 7 and 3 in chapter 2 come back as 3, 7.
			if(filterByChapter == 0)
			{
				return m_data;
			}
			else
			{
				List<AnimythData> data = new List<AnimythData>();
				
				for(int i = 0; i < m_data.Length; ++i)
				{
					AnimythData animyth = m_data[i];

					if(animyth.Chapter == filterByChapter)
						data.Add(animyth);
				}

				data.Sort((a, b) => a.ID.CompareTo(b.ID));
				return data.ToArray();
			}
		}
	}
}
