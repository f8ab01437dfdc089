/*
 * A single serializable condition over saved game data, such as a variable comparison, a visited
 * level or a collectible count. AddListeners resets the state and subscribes to the one event
 * matching the condition type. Each handler filters its event and calls Check, which re-evaluates
 * against GameDataManager's current data. Setting IsFulfilled notifies Parent on every assignment,
 * so Parent must be set before Check runs; DataConditionGroup assigns it before subscribing.
 */
using System;

namespace Pankapu
{
    [Serializable]
    public class DataCondition
    {
        public enum EType
        {
            IntVariable,
            BoolVariable,
            LevelStarted,
            LevelEnded,
            MudjinsCount,
            AnimythsCount
        }

        public DataCondition.EType Type;
        public EComparisonType VarComparison;

        /// <summary>
        /// Used only when Type is BoolVariable, compared against BoolVarComparisonValue with
        /// VarComparison.
        /// </summary>
        [GameDataVar(GameDataVarList.Var.EType.Bool)]
        public string BoolVar;
        public bool BoolVarComparisonValue;

        /// <summary>
        /// Used by IntVariable; IntVarComparisonValue is also the threshold for MudjinsCount and
        /// AnimythsCount.
        /// </summary>
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string IntVar;
        public int IntVarComparisonValue;

        /// <summary>
        /// Read only by the AnimythsCount condition.
        /// </summary>
        public EAnimythType AnimythType = EAnimythType.Forge;

        /// <summary>
        /// Chapter is read by the level, mudjin and animyth conditions; Level only by the two level
        /// conditions.
        /// </summary>
        public int Chapter = 0;
        public int Level = 0;

        public IDataConditionOwner Parent { get; set; }

        private bool m_isFulfilled = false;
        public bool IsFulfilled
        {
            get
            {
                return m_isFulfilled;
            }
            // Every assignment calls Parent.Check, even when the value is unchanged, so the owner
            // re-evaluates after each check.
            private set
            {
                m_isFulfilled = value;
                Parent.Check();
            }
        }

        public void Check()
        {
            switch (Type)
            {
                case EType.BoolVariable:
                    IsFulfilled = Pankapu.Comparison<bool>.Compare(GameDataManager.Singleton.CurrentData.GetBoolVariable(BoolVar), VarComparison, BoolVarComparisonValue);
                    break;
                case EType.IntVariable:
                    IsFulfilled = Pankapu.Comparison<int>.Compare(GameDataManager.Singleton.CurrentData.GetIntVariable(IntVar), VarComparison, IntVarComparisonValue);
                    break;
                case EType.LevelStarted:
                    // Started is true when the save reports the level visited, or when a
                    // GameManager exists in the scene and is currently on this chapter and level;
                    // the singleton test skips the comparison when there is none.
                    IsFulfilled = GameDataManager.Singleton.CurrentData.HasVisitedLevel(Chapter, Level, 1) ||
                                  (InSceneSingleton<GameManager>.Singleton && InSceneSingleton<GameManager>.Singleton.Chapter == Chapter && InSceneSingleton<GameManager>.Singleton.Level == Level);
                    break;
                case EType.LevelEnded:
                    // Ended uses the same visited check but without the in-scene test, so merely
                    // being inside the level does not count.
                    IsFulfilled = GameDataManager.Singleton.CurrentData.HasVisitedLevel(Chapter, Level, 1);
                    break;
                case EType.MudjinsCount:
                    IsFulfilled = Pankapu.Comparison<int>.Compare(GameDataManager.Singleton.CurrentData.ChaptersData.GetCaughtMudjinsCount(Chapter), VarComparison, IntVarComparisonValue);
                    break;
                case EType.AnimythsCount:
                    // Compared like the int variable case, with VarComparison against
                    // IntVarComparisonValue.
                    IsFulfilled = Pankapu.Comparison<int>.Compare(GameDataManager.Singleton.CurrentData.GetAnimythsCount(AnimythType, EAegisType.Undefined, Chapter), VarComparison, IntVarComparisonValue);
                    break;
            }
        }

        public void AddListeners()
        {
            // Assigned to the field directly so the reset does not trigger Parent.Check.
            m_isFulfilled = false;
            switch (Type)
            {
                case EType.BoolVariable:
                    // Each type subscribes one handler at Condition priority, and RemoveListeners
                    // must remove that same event and handler pair.
                    EventDispatcher.Singleton.addEventHandler(EEventType.GameDataVarSetBool, EventDispatcher.EPriority.Condition, OnGameDataVarSetBoolEventHandler);
                    break;
                case EType.IntVariable:
                    EventDispatcher.Singleton.addEventHandler(EEventType.GameDataVarIntChange, EventDispatcher.EPriority.Condition, OnGameDataVarIntChangeEventHandler);
                    break;
                case EType.LevelEnded:
                    EventDispatcher.Singleton.addEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Condition, OnLevelEndChangeHandler);
                    break;
                case EType.LevelStarted:
                    EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Condition, OnLevelStartEventHandler);
                    break;
                case EType.MudjinsCount:
                    EventDispatcher.Singleton.addEventHandler(EEventType.MudjinCountChange, EventDispatcher.EPriority.Condition, OnMudjinsCountChangeEventHandler);
                    break;
                case EType.AnimythsCount:
                    EventDispatcher.Singleton.addEventHandler(EEventType.AnimythCatch, EventDispatcher.EPriority.Condition, OnAnimythCatchEventHandler);
                    break;
            }
        }

        public void RemoveListeners()
        {
            switch (Type)
            {
                case EType.BoolVariable:
                    EventDispatcher.Singleton.removeEventHandler(EEventType.GameDataVarSetBool, EventDispatcher.EPriority.Condition, OnGameDataVarSetBoolEventHandler);
                    break;
                case EType.IntVariable:
                    EventDispatcher.Singleton.removeEventHandler(EEventType.GameDataVarIntChange, EventDispatcher.EPriority.Condition, OnGameDataVarIntChangeEventHandler);
                    break;
                case EType.LevelEnded:
                    EventDispatcher.Singleton.removeEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Condition, OnLevelEndChangeHandler);
                    break;
                case EType.LevelStarted:
                    EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Condition, OnLevelStartEventHandler);
                    break;
                case EType.MudjinsCount:
                    EventDispatcher.Singleton.removeEventHandler(EEventType.MudjinCountChange, EventDispatcher.EPriority.Condition, OnMudjinsCountChangeEventHandler);
                    break;
                case EType.AnimythsCount:
                    EventDispatcher.Singleton.removeEventHandler(EEventType.AnimythCatch, EventDispatcher.EPriority.Condition, OnAnimythCatchEventHandler);
                    break;
            }
        }

        private void OnGameDataVarSetBoolEventHandler(PankapuEventArgs args)
        {
            var e = args.Event as GameDataVarSetBoolEvent;
            // Changes to other bool variables are ignored; only the named variable triggers a
            // re-check.
            if (e.Variable == BoolVar)
            {
                Check();
            }
        }

        private void OnGameDataVarIntChangeEventHandler(PankapuEventArgs args)
        {
            var e = args.Event as GameDataVarIntChangeEvent;
            if (e.Variable == IntVar)
            {
                Check();
            }
        }

        /// <summary>
        /// Level start and end events re-check without filtering, because Check compares chapter
        /// and level itself.
        /// </summary>
        private void OnLevelEndChangeHandler(PankapuEventArgs args)
        {
            Check();
        }

        private void OnLevelStartEventHandler(PankapuEventArgs args)
        {
            Check();
        }

        private void OnMudjinsCountChangeEventHandler(PankapuEventArgs args)
        {
            var e = args.Event as MudjinCountChangeEvent;
            // Only count changes for this condition's chapter trigger a re-check.
            if (e.Chapter == Chapter)
            {
                Check();
            }
        }

        /// <summary>
        /// Any catch triggers a re-check, whatever its type or chapter.
        /// </summary>
        private void OnAnimythCatchEventHandler(PankapuEventArgs args)
        {
            Check();
        }
    }
}
