/*
 * Asset describing one chapter: its levels, each with collectible counts, an area and optional
 * time-trial settings, plus a lazily loaded cache of all chapter assets from the Chapters
 * resources folder. Paired getters return a count either summed over all levels or for one level
 * index, and an out-of-range index gives 0. Chapters are looked up by their Chapter number, not by
 * position in the cache.
 */
using System;

namespace Pankapu
{
    [Serializable]
    public class ChapterData : UnityEngine.ScriptableObject
    {
        [Serializable]
        public class LevelData
        {
            public enum EArea
            {
                TheGarden,
                LushForest,
                MudjinsPond,
                UnderTheRoots,
                FlowerField,
                CrystalForest,
                WindsArchipelago,
                Gehod,
                StarsSea,
                Itopia
            }

            /// <summary>
            /// Time-trial settings for a level; by default Bronze, Silver and Gold decrease as 180,
            /// 160 and 140.
            /// </summary>
            [Serializable]
            public class TimeTrialData
            {
                public int BraveryForges;
                public int ArdourForges;
                public int FaithForges;
                /// <summary>
                /// All three aegis types are allowed by default.
                /// </summary>
                public EAegisType[] AllowedAegis = new EAegisType[]{EAegisType.Ardour, EAegisType.Bravery, EAegisType.Faith};

                public int LifePoints = 300;
                public int ActionPoints = 300;

                public int Bronze = 180;
                public int Silver = 160;
                public int Gold = 140;

                public bool GhostEnabled = true;
            }

            public LevelData.EArea Area = LevelData.EArea.TheGarden;

            public UnityEngine.Sprite BookMenuPlaceVisual;

            public int Mudjins = 0;
            public int LutaniteFragments = 0;
            public int Nagitos = 0;

            public int BraveryForges = 0;
            public int ArdourForges = 0;
            public int FaithForges = 0;

            public int Memoliths = 0;
            public int Mytholiths = 0;

            public bool HasTimeTrial = false;
            /// <summary>
            /// Created by default, so TimeTrialInfo has values even when HasTimeTrial is false.
            /// </summary>
            public TimeTrialData TimeTrialInfo = new TimeTrialData();

            public bool DebugAllowed = true;
        }

        public int Chapter = 0;
        public int LevelStartIndex = 1;
        public int AdditionalMytholiths = 0;

        public LevelData[] Levels;

        /// <summary>
        /// Shared by all chapter assets; null until GetAll first fills it.
        /// </summary>
        private static ChapterData[] m_data;

        /// <summary>
        /// Sums Mudjins over every level; a chapter with no levels gives 0.
        /// </summary>
        public int GetMudjinsCount()
        {
            int count = 0;

            for (int i = 0; i < Levels.Length; ++i)
            {
                count += Levels[i].Mudjins;
            }

            return count;
        }

        public int GetMudjinsCount(int level)
        {
            // Level is a zero-based index into Levels; with 3 levels, indices 0 to 2 are valid,
            // and 3 or -1 return 0.
            if (level < 0 || level >= Levels.Length)
                return 0;

            return Levels[level].Mudjins;
        }

        public int GetLutaniteFragmentsCount()
        {
            int count = 0;

            for (int i = 0; i < Levels.Length; ++i)
            {
                count += Levels[i].LutaniteFragments;
            }

            return count;
        }

        public int GetLutaniteFragmentsCount(int level)
        {
            if (level < 0 || level >= Levels.Length)
                return 0;

            return Levels[level].LutaniteFragments;
        }

        public int GetNagitosCount()
        {
            int count = 0;

            for (int i = 0; i < Levels.Length; ++i)
            {
                count += Levels[i].Nagitos;
            }

            return count;
        }

        public int GetNagitosCount(int level)
        {
            if (level < 0 || level >= Levels.Length)
                return 0;

            return Levels[level].Nagitos;
        }

        public int GetMemolithsCount()
        {
            int count = 0;

            for (int i = 0; i < Levels.Length; ++i)
            {
                count += Levels[i].Memoliths;
            }

            return count;
        }

        public int GetMemolithsCount(int level)
        {
            if (level < 0 || level >= Levels.Length)
                return 0;

            return Levels[level].Memoliths;
        }

        /// <summary>
        /// Unlike the other totals this starts from AdditionalMytholiths, so a chapter with 2 extra
        /// and levels holding 1 and 3 totals 6.
        /// </summary>
        public int GetMytholitsCount()
        {
            int count = AdditionalMytholiths;

            for (int i = 0; i < Levels.Length; ++i)
            {
                count += Levels[i].Mytholiths;
            }

            return count;
        }

        /// <summary>
        /// The per-level count leaves out AdditionalMytholiths.
        /// </summary>
        public int GetMytholitsCount(int level)
        {
            if (level < 0 || level >= Levels.Length)
                return 0;

            return Levels[level].Mytholiths;
        }

        public int GetBraveryForgesCount()
        {
            int count = 0;

            for (int i = 0; i < Levels.Length; ++i)
            {
                count += Levels[i].BraveryForges;
            }

            return count;
        }

        public int GetBraveryForgesCount(int level)
        {
            if (level < 0 || level >= Levels.Length)
                return 0;

            return Levels[level].BraveryForges;
        }

        public int GetArdourForgesCount()
        {
            int count = 0;

            for (int i = 0; i < Levels.Length; ++i)
            {
                count += Levels[i].ArdourForges;
            }

            return count;
        }

        public int GetArdourForgesCount(int level)
        {
            if (level < 0 || level >= Levels.Length)
                return 0;

            return Levels[level].ArdourForges;
        }

        public int GetFaithForgesCount()
        {
            int count = 0;

            for (int i = 0; i < Levels.Length; ++i)
            {
                count += Levels[i].FaithForges;
            }

            return count;
        }

        public int GetFaithForgesCount(int level)
        {
            if (level < 0 || level >= Levels.Length)
                return 0;

            return Levels[level].FaithForges;
        }

        /// <summary>
        /// Linear search over the cache that returns the first asset whose Chapter matches, or
        /// null.
        /// </summary>
        public static ChapterData GetChapter(int chapter)
        {
            foreach (var data in GetAll())
            {
                if (data.Chapter == chapter)
                    return data;
            }

            return null;
        }

        public static ChapterData[] GetAll()
        {
            if (m_data == null)
            {
                // Loaded on the first call and reused afterwards.
                m_data = UnityEngine.Resources.LoadAll<ChapterData>("Chapters");
            }
            return m_data;
        }
    }
}
