/*
 * Seeds a new game save from inspector-set lists and registers localization tables for the scene.
 * Awake loads player preferences, then loads one localization resource per LocalizationGroup entry
 * for the current language and hands each to the LocalizationManager. When EditGameData is on, the
 * level selection menu is enabled and no game data exists yet, it creates and starts game slot 0
 * and fills it from the serialized arrays. In time trial mode it also applies the active level's
 * time-trial setup, unlocks every chapter and level and adds every key object. OnDestroy removes
 * the tables again and clears the static instance and all references.
 */
using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// The static Singleton and the localization tables are only valid between this component's
    /// Awake and OnDestroy.
    /// </summary>
    public class DataLoader : MonoBehaviour
    {
        /// <summary>
        /// Chapter and level pair, read from UnlockedLevels and VisitedLevels during Awake.
        /// </summary>
        [System.Serializable]
        public class LevelInfo
        {
            public int Chapter = 0;
            public int Level = 0;
        }

        /// <summary>
        /// Name and value pair that Awake writes into the new game with SetIntVariable; Name
        /// carries a GameDataVar attribute of the Int type.
        /// </summary>
        [System.Serializable]
        public class IntVar
        {
            [GameDataVar(GameDataVarList.Var.EType.Int)]
            public string Name;
            public int Value = 0;
        }

        /// <summary>
        /// Name and value pair that Awake writes into the new game with SetBoolVariable; Name
        /// carries a GameDataVar attribute of the Bool type.
        /// </summary>
        [System.Serializable]
        public class BoolVar
        {
            [GameDataVar(GameDataVarList.Var.EType.Bool)]
            public string Name;
            public bool Value = false;
        }

        protected static DataLoader s_singleton = null;
        public static DataLoader Singleton
        {
            // Lazily finds a DataLoader in the scene on first access and caches it; if none exists
            // it returns null and searches again on every later access.
            get
            {
                if (s_singleton == null)
                {
                    s_singleton = GameObject.FindObjectOfType<DataLoader>();

                }
                return s_singleton;
            }
        }

        public DialogDataList DialogAsset = null;

        public LocalizationGroup[] LocalizationGroup = null;
        private GameLocalizationData[] LocalizationData { get; set; }

        public bool TimeTrialMode = false;

        void Awake()
        {
            // Preferences are loaded first because LoadLocalizationData reads
            // PlayerPreferences.Singleton.Language to build each resource path.
            PlayerPreferences.Singleton.Load();

            // The array must be sized before loading, since LoadLocalizationData writes into it by
            // group index; a null LocalizationGroup throws here.
            LocalizationData = new GameLocalizationData[LocalizationGroup.Length];

            LoadLocalizationData();

            bool needDataLoad = false;
            needDataLoad = (EditGameData && LevelSelectionMenu.Enabled);

            // A game that already exists keeps its data across scene loads; seeding only happens
            // when both flags are on and no save is loaded yet.
            if (GameDataManager.Singleton.CurrentData == null //level changed
                && needDataLoad
                )
            {
                GameDataManager.Singleton.CreateGame(0);
                GameDataManager.Singleton.StartGame(0);

                int chapterIndex;
                int levelIndex;
                int areaIndex;
                // TimeTrialMode short-circuits, so scene indexes are parsed only in time trial
                // mode; if parsing fails the block is skipped but the seeding below still runs.
                if (TimeTrialMode && Helper.SceneHelper.GetLevelIndexesFromActiveScene(out chapterIndex, out levelIndex, out areaIndex))
                {
                    ChapterData chapterData = ChapterData.GetChapter(chapterIndex);
                    // levelIndex from the scene name is used directly as an index into the
                    // chapter's Levels array.
                    ChapterData.LevelData levelData = chapterData.Levels[levelIndex];

                    GameManager.TimeTrialEnabled = true;
                    GameManager.TimeTrialInfo = levelData.TimeTrialInfo;

                    // Each allowed aegis adds one animyth ID: Ardour adds 7, Faith adds 8, and
                    // every other aegis adds nothing.
                    for (int i = 0; i < levelData.TimeTrialInfo.AllowedAegis.Length; ++i)
                    {
                        EAegisType aegis = levelData.TimeTrialInfo.AllowedAegis[i];
                        if (aegis == EAegisType.Ardour)
                        {
                            GameDataManager.Singleton.CurrentData.CaughtAnimyths.Add(7);
                        }
                        else if (aegis == EAegisType.Faith)
                        {
                            GameDataManager.Singleton.CurrentData.CaughtAnimyths.Add(8);
                        }
                    }

                    // All three charge flags are set to true regardless of which aegises are
                    // allowed.
                    GameDataManager.Singleton.CurrentData.SetBoolVariable("ArdourCharge", true);
                    GameDataManager.Singleton.CurrentData.SetBoolVariable("BraveryCharge", true);
                    GameDataManager.Singleton.CurrentData.SetBoolVariable("FaithCharge", true);

                    //unlock all levels
                    for (int i = 0; i < Helper.ChapterHelper.ChaptersValue.Length; ++i)
                    {
                        // Every chapter value is paired with every level value, so 3 chapters and
                        // 4 levels give 12 UnlockLevel calls.
                        for (int j = 0; j < Helper.LevelHelper.LevelsValue.Length; ++j)
                        {
                            GameDataManager.Singleton.CurrentData.UnlockLevel(Helper.ChapterHelper.ChaptersValue[i], Helper.LevelHelper.LevelsValue[j]);
                        }
                    }

                    KeyObjectData[] allKeyObjects = KeyObjectData.GetAll();
                    for (int i = 0; i < allKeyObjects.Length; ++i)
                    {
                        GameDataManager.Singleton.CurrentData.CaughtKeyObjects.Add(allKeyObjects[i].ID);
                    }
                }

                // Each inspector array is optional; a null array skips its step and an empty one
                // adds nothing.
                if (CaughtAnimyths != null)
                {
                    for (int i = 0; i < CaughtAnimyths.Length; ++i)
                    {
                        GameDataManager.Singleton.CurrentData.CaughtAnimyths.Add(CaughtAnimyths[i].ID);
                    }
                }

                if (LevelSelectionMenu.Enabled)
                {
                    // animyths is read only when UnlockAllAegises is set, and only type Animyth
                    // entries with ID 7 or 8 are added.
                    AnimythData[] animyths = AnimythData.GetAll(0);

                    if (LevelSelectionMenu.UnlockAllAegises)
                    {
                        for (int i = 0; i < animyths.Length; ++i)
                        {
                            AnimythData animyth = animyths[i];
                            if (animyth.Type == EAnimythType.Animyth)
                            {
                                if (animyth.ID == 7 || animyth.ID == 8)
                                {
                                    GameDataManager.Singleton.CurrentData.CaughtAnimyths.Add(animyth.ID);
                                }
                            }
                        }
                    }
                }

                if (CaughtKeyObjects != null)
                {
                    for (int i = 0; i < CaughtKeyObjects.Length; ++i)
                    {
                        GameDataManager.Singleton.CurrentData.CaughtKeyObjects.Add(CaughtKeyObjects[i].ID);
                    }
                }

                if (SeenDialogs != null)
                {
                    for (int i = 0; i < SeenDialogs.Length; ++i)
                    {
                        GameDataManager.Singleton.CurrentData.SeenDialogs.Add(SeenDialogs[i].Value);
                    }
                }

                // The UnityEngine.Object implicit bool test skips this when no GameManager is in
                // the scene; otherwise the scene's own chapter and level are unlocked.
                if (InSceneSingleton<GameManager>.Singleton)
                {
                    GameDataManager.Singleton.CurrentData.UnlockLevel(InSceneSingleton<GameManager>.Singleton.Chapter, InSceneSingleton<GameManager>.Singleton.Level);
                }

                if (UnlockedLevels != null)
                {
                    for (int i = 0; i < UnlockedLevels.Length; ++i)
                    {
                        LevelInfo lvl = UnlockedLevels[i];
                        GameDataManager.Singleton.CurrentData.UnlockLevel(lvl.Chapter, lvl.Level);
                    }
                }

                if (VisitedLevels != null)
                {
                    for (int i = 0; i < VisitedLevels.Length; ++i)
                    {
                        LevelInfo lvl = VisitedLevels[i];
                        // Each visited level is recorded with a third argument of 1.
                        GameDataManager.Singleton.CurrentData.VisitLevel(lvl.Chapter, lvl.Level, 1);
                    }
                }

                if (UnlockedNebulas != null)
                {
                    // Slot counts entries in UnlockedNebulas, not matches, so the i-th group goes
                    // to slot i. With 5 groups, the first four fill slots 0 to 3 and the fifth is
                    // only added to CaughtNebulas.
                    int Slot = 0;
                    for (int i = 0; i < UnlockedNebulas.Length; ++i)
                    {
                        NebulaData.ENabulaGroup nebulaGroup = UnlockedNebulas[i];
                        GameDataManager.Singleton.CurrentData.CaughtNebulas.Add(nebulaGroup);

                        // Every nebula in the group is placed in that slot under its own Aegis, so
                        // one group can fill the same slot for several aegises.
                        foreach (NebulaData nebulaData in NebulaData.GetAll(EAegisType.Undefined))
                        {
                            if (nebulaData.Group == nebulaGroup && Slot < 4)
                            {
                                GameDataManager.Singleton.CurrentData.SetNebulaAtSlot(nebulaData.Aegis, Slot, nebulaData.ID);
                            }
                        }
                        ++Slot;
                    }
                }

                if (UnlockedMytholiths != null)
                {
                    foreach (MytholithData mytholith in UnlockedMytholiths)
                    {
                        GameDataManager.Singleton.CurrentData.CaughtMytholiths.Add(mytholith.ID);
                    }
                }

                if (UnlockedMemoliths != null)
                {
                    foreach (MemolithData memolith in UnlockedMemoliths)
                    {
                        GameDataManager.Singleton.CurrentData.CaughtMemoliths.Add(memolith.ID);
                    }
                }

                if (IntVars != null)
                {
                    for (int i = 0; i < IntVars.Length; ++i)
                    {
                        IntVar intVar = IntVars[i];
                        GameDataManager.Singleton.CurrentData.SetIntVariable(intVar.Name, intVar.Value);
                    }
                }

                if (BoolVars != null)
                {
                    for (int i = 0; i < BoolVars.Length; ++i)
                    {
                        BoolVar boolVar = BoolVars[i];
                        GameDataManager.Singleton.CurrentData.SetBoolVariable(boolVar.Name, boolVar.Value);
                    }
                }

                // Adds CaughtNagitos entries with the loop index as the last argument, 0 up to the
                // count minus one; zero or a negative count adds none.
                for (int i = 0; i < CaughtNagitos; ++i)
                {
                    GameDataManager.Singleton.CurrentData.ChaptersData.AddNagito(1, 1, 0, i);
                }

                for (int i = 0; i < CaughtLutanites; ++i)
                {
                    GameDataManager.Singleton.CurrentData.ChaptersData.AddLutanite(1, 1, 0, i);
                }

                // Done after all other seeding so the new game starts with full action and life
                // points.
                GameDataManager.Singleton.CurrentData.ActionPoints = GameDataManager.Singleton.CurrentData.MaxActionPoints;
                GameDataManager.Singleton.CurrentData.LifePoints = GameDataManager.Singleton.CurrentData.MaxLifePoints;
            }
        }

        void OnDestroy()
        {
            UnloadLocalizationData();
            // Clearing the cache makes the next Singleton access search the scene again instead of
            // returning a destroyed object.
            s_singleton = null;

            DialogAsset = null;
            LocalizationGroup = null;
            LocalizationData = null;
            CaughtAnimyths = null;
            CaughtKeyObjects = null;
            SeenDialogs = null;
            UnlockedLevels = null;
            VisitedLevels = null;
            UnlockedNebulas = null;
            UnlockedMytholiths = null;
            UnlockedMemoliths = null;
            IntVars = null;
            BoolVars = null;
        }

        /// <summary>
        /// Resources.Load returns null when no resource exists at the path, and the as cast yields
        /// null for another type, so AddData can receive null for a group.
        /// </summary>
        private void LoadLocalizationData()
        {
            for (int i = 0; i < LocalizationGroup.Length; ++i)
            {
                LocalizationData[i] = Resources.Load(GameLocalizationData.GenerateResourcePath(PlayerPreferences.Singleton.Language, LocalizationGroup[i]), typeof(GameLocalizationData)) as GameLocalizationData;
                LocalizationManager.Singleton.AddData(LocalizationGroup[i], LocalizationData[i]);
            }
        }

        /// <summary>
        /// Removes and re-adds every group so the tables follow the current PlayerPreferences
        /// language.
        /// </summary>
        public void ReloadLocalizationData()
        {
            UnloadLocalizationData();
            LoadLocalizationData();
        }

        /// <summary>
        /// Only unregisters the groups from the LocalizationManager; LocalizationData keeps its
        /// entries until the next load overwrites them.
        /// </summary>
        private void UnloadLocalizationData()
        {
            for (int i = 0; i < LocalizationGroup.Length; ++i)
            {
                LocalizationManager.Singleton.RemoveData(LocalizationGroup[i]);
            }
        }

        /// <summary>
        /// These inspector fields are read only by the seeding block in Awake.
        /// </summary>
        public bool EditGameData = true;
        public AnimythData[] CaughtAnimyths = null;
        public KeyObjectData[] CaughtKeyObjects = null;
        public DialogID[] SeenDialogs = null;
        public LevelInfo[] UnlockedLevels = null;
        public LevelInfo[] VisitedLevels = null;
        public NebulaData.ENabulaGroup[] UnlockedNebulas = null;
        public MytholithData[] UnlockedMytholiths = null;
        public MemolithData[] UnlockedMemoliths = null;
        public IntVar[] IntVars = null;
        public BoolVar[] BoolVars = null;
        public int CaughtNagitos = 0;
        public int CaughtLutanites = 0;
    }
}
