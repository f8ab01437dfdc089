/*
 * Holds up to four save slots in memory, keeps the active slot up to date during play by reacting
 * to game events, and stores all slots in one binary file. The manager is a lazily created
 * singleton that survives scene loads. StartGame picks a slot as CurrentData, and AddListeners
 * must come after it, because registering item listeners reads CurrentData. Handlers then change
 * CurrentData as the player loots, catches items, completes quests, reaches checkpoints and ends
 * levels. Cloned snapshots (LevelStartData, CheckpointData) let a death or a cancel roll the slot
 * back. Save serializes every slot on the main thread and writes the bytes from a
 * BackgroundWorker; Load reads them back through nested Read methods that follow the chapter,
 * level and part tree.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Steamworks;
using Pankapu.Helper;

namespace Pankapu
{
	public class GameDataManager : MonoBehaviour
	{
		/// <summary>
		/// Written as the first int of the save file by Write and read back first by Read, so the
		/// stream stays aligned.
		/// </summary>
		public static int VERSION = 1;

		protected static GameDataManager s_singleton = null;
		/// <summary>
		/// The first access creates a GameObject carrying this component and marks it
		/// DontDestroyOnLoad so it outlives scene changes. Later accesses return the same instance.
		/// Because Unity's == treats a destroyed component as null, a new manager is built if the
		/// old one was destroyed.
		/// </summary>
		public static GameDataManager Singleton {
			get {
				if(s_singleton == null) {
					GameObject go = new GameObject("GameDataManager");
					s_singleton = go.AddComponent<GameDataManager>();
					DontDestroyOnLoad(go);
				}
				return s_singleton;
			}
		}

		/// <summary>
		/// Set only by the first LevelStart of a level; CancelLevelData restores a clone of it.
		/// </summary>
		public GameData LevelStartData { get; private set; }
		/// <summary>
		/// Snapshot taken at game start, at the first level start and at each checkpoint; a death
		/// outside time trial replaces CurrentData with a clone of it.
		/// </summary>
		public GameData CheckpointData { get; private set; }
		/// <summary>
		/// The same object as SavedGames[CurrentDataIndex], so changes made during play show up in
		/// the slot array and are written by the next Save.
		/// </summary>
		public GameData CurrentData { get; private set; }
		/// <summary>
		/// Slot that CurrentData came from; used to put restored clones back into SavedGames.
		/// </summary>
		public int CurrentDataIndex { get; private set; }

		/// <summary>
		/// -1 means no level is in progress. It is reset by AddListeners and by a normal level end,
		/// and OnLevelStartEventHandler treats -1 as the first start of a level.
		/// </summary>
		private int m_levelStartPartIndex = -1;
		/// <summary>
		/// Checkpoint used at the first level start. Together with the part index it tells whether
		/// a later checkpoint is a new one.
		/// </summary>
		private int m_levelStartCheckpointIndex = -1;
		/// <summary>
		/// Real time at the first level start; a normal level end adds the rounded elapsed seconds
		/// to CurrentData.Time.
		/// </summary>
		private float m_leveStartTime;
		/// <summary>
		/// Becomes true once a checkpoint other than the starting one is activated; on death,
		/// action points are then kept from the checkpoint instead of refilled.
		/// </summary>
		private bool m_hasActivatedCheckpoint;

		/// <summary>
		/// The save path is built on the first Save call and reused after that.
		/// </summary>
		private bool m_hasStandaloneFilePath;
		private string m_standaloneFilePath = string.Empty;

		/// <summary>
		/// Created on the first leaderboard lookup and reused, so the callback binding is set up
		/// once.
		/// </summary>
		private CallResult<LeaderboardFindResult_t> m_steamLeaderboard;

		/// <summary>
		/// Unity builds the component through AddComponent in the Singleton getter; this only sets
		/// starting values.
		/// </summary>
		private GameDataManager()
		{
			CheckpointData = null;
			CurrentData = null;
			GameStarted = false;
		}

		/// <summary>
		/// Asks Steam whether the DLC with the given app id is installed. Without an initialized
		/// Steam it reports true.
		/// </summary>
		public bool HasEpisode02 {
			get {
				return SteamManager.Initialized ? SteamApps.BIsDlcInstalled(new AppId_t(522750)) : true;
			}
		}

		/// <summary>
		/// Resets the level tracking state, then registers every handler. Memolith, Mytholith and
		/// quest events are registered twice with the same method at two priorities: the Validator
		/// pass may cancel the event, and the later pass records it. Each registration here must
		/// have a matching removal in RemoveListeners. CurrentData must be set first, because the
		/// item listener helpers read it.
		/// </summary>
		public void AddListeners()
		{
			m_levelStartPartIndex = -1;
			m_levelStartCheckpointIndex = -1;
			m_hasActivatedCheckpoint = false;

			EventDispatcher.Singleton.addEventHandler(EEventType.DialogClosed, EventDispatcher.EPriority.Indicator, OnDialogClosedEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.HintOpen, EventDispatcher.EPriority.Indicator, onHintOpenEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.HintMiniOpen, EventDispatcher.EPriority.Indicator, onHintMiniOpenEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.Loot, EventDispatcher.EPriority.Indicator, OnLootEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AnimythCatch, EventDispatcher.EPriority.Indicator, OnAnimythCatchEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.KeyObjectCatch, EventDispatcher.EPriority.Indicator, OnKeyObjectCatchEventHandler);
			// The Validator pass cancels a catch of an already caught memolith, so the Indicator
			// pass only records new ones.
			EventDispatcher.Singleton.addEventHandler(EEventType.MemolithCatch, EventDispatcher.EPriority.Validator, OnMemolithCatchEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.MemolithCatch, EventDispatcher.EPriority.Indicator, OnMemolithCatchEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.MytholithCatch, EventDispatcher.EPriority.Validator, OnMytholithCatchEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.MytholithCatch, EventDispatcher.EPriority.Indicator, OnMytholithCatchEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.NebulaCatch, EventDispatcher.EPriority.Indicator, OnNebulaCatchEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.NebulaEquipSlot, EventDispatcher.EPriority.Indicator, OnNebulaEquipSlotEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.MudjinCountChange, EventDispatcher.EPriority.Condition, OnMudjinCountChangeEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.CheckpointActivate, EventDispatcher.EPriority.Indicator, OnCheckpointActivateEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Indicator, OnLevelStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Indicator, OnLevelEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelUnlock, EventDispatcher.EPriority.Condition, OnLevelUnlockEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.QuestStart, EventDispatcher.EPriority.Condition, OnQuestStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.QuestObjectiveComplete, EventDispatcher.EPriority.Validator, OnQuestObjectiveCompleteEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.QuestObjectiveComplete, EventDispatcher.EPriority.Condition, OnQuestObjectiveCompleteEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.QuestComplete, EventDispatcher.EPriority.Validator, OnQuestCompleteEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.QuestComplete, EventDispatcher.EPriority.Condition, OnQuestCompleteEventHandler);


			EventDispatcher.Singleton.addEventHandler(EEventType.GameDataVarIntChange, EventDispatcher.EPriority.Indicator, OnGameDataVarIntChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GameDataVarSetBool, EventDispatcher.EPriority.Indicator, OnGameDataVarSetBoolEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Indicator, OnNebulaChangeEventHandler);

			// Per-item listeners go only on items not yet caught in CurrentData.
			addMytholithListeners();
			addMemolithListeners();
		}

		/// <summary>
		/// Mirrors AddListeners entry by entry. Removing a handler with a different priority or
		/// method than it was added with would leave it registered.
		/// </summary>
		public void RemoveListeners()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.DialogClosed, EventDispatcher.EPriority.Indicator, OnDialogClosedEventHandler);
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.HintOpen, EventDispatcher.EPriority.Indicator, onHintOpenEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.HintMiniOpen, EventDispatcher.EPriority.Indicator, onHintMiniOpenEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.Loot, EventDispatcher.EPriority.Indicator, OnLootEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AnimythCatch, EventDispatcher.EPriority.Indicator, OnAnimythCatchEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.KeyObjectCatch, EventDispatcher.EPriority.Indicator, OnKeyObjectCatchEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MemolithCatch, EventDispatcher.EPriority.Validator, OnMemolithCatchEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MemolithCatch, EventDispatcher.EPriority.Indicator, OnMemolithCatchEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MytholithCatch, EventDispatcher.EPriority.Validator, OnMytholithCatchEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MytholithCatch, EventDispatcher.EPriority.Indicator, OnMytholithCatchEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaCatch, EventDispatcher.EPriority.Indicator, OnNebulaCatchEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaEquipSlot, EventDispatcher.EPriority.Indicator, OnNebulaEquipSlotEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MudjinCountChange, EventDispatcher.EPriority.Condition, OnMudjinCountChangeEventHandler);
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.CheckpointActivate, EventDispatcher.EPriority.Indicator, OnCheckpointActivateEventHandler);
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Indicator, OnLevelStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Indicator, OnLevelEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LevelUnlock, EventDispatcher.EPriority.Condition, OnLevelUnlockEventHandler);
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.QuestStart, EventDispatcher.EPriority.Condition, OnQuestStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.QuestObjectiveComplete, EventDispatcher.EPriority.Validator, OnQuestObjectiveCompleteEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.QuestObjectiveComplete, EventDispatcher.EPriority.Condition, OnQuestObjectiveCompleteEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.QuestComplete, EventDispatcher.EPriority.Validator, OnQuestCompleteEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.QuestComplete, EventDispatcher.EPriority.Condition, OnQuestCompleteEventHandler);
			
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.GameDataVarIntChange, EventDispatcher.EPriority.Indicator, OnGameDataVarIntChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GameDataVarSetBool, EventDispatcher.EPriority.Indicator, OnGameDataVarSetBoolEventHandler);
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Indicator, OnNebulaChangeEventHandler);

			// Item listeners are removed only for items still uncaught, which matches those added.
			// When CurrentData is null this step is skipped.
			if (CurrentData != null) {
				foreach (var mytholith in MytholithData.GetAll(MytholithData.EType.Undefined)) {
					if (!CurrentData.CaughtMytholiths.Contains(mytholith.ID)) {
						mytholith.RemoveListeners();
					}
				}
			}
			if (CurrentData != null) {
				foreach (var memolith in MemolithData.GetAll()) {
					if (!CurrentData.CaughtMemoliths.Contains(memolith.ID)) {
						memolith.RemoveListeners();
					}
				}
			}
		}

		/// <summary>
		/// Uncaught mytholiths get their own listeners. Caught ones instead have their Steam
		/// achievement set again through unlockSuccess, which happens each time this runs: from
		/// AddListeners and after a death.
		/// </summary>
		private void addMytholithListeners()
		{
			foreach (var mytholith in MytholithData.GetAll(MytholithData.EType.Undefined)) {
				if (!CurrentData.CaughtMytholiths.Contains(mytholith.ID)) {
					mytholith.AddListeners();
				} else {
					unlockSuccess(mytholith);
				}
			}
		}
		
		/// <summary>
		/// Same as for mytholiths, but caught memoliths need no further action.
		/// </summary>
		private void addMemolithListeners()
		{
			foreach (var memolith in MemolithData.GetAll()) {
				if (!CurrentData.CaughtMemoliths.Contains(memolith.ID)) {
					memolith.AddListeners();
				}
			}
		}
		
		/// <summary>
		/// Drops only the active and checkpoint references. SavedGames and LevelStartData keep
		/// their contents.
		/// </summary>
		public void ClearData()
		{
			CurrentData = null;
			CheckpointData = null;
		}
		
		/// <summary>
		/// Replaces whatever the slot held with a fresh GameData, whose constructor sets new-game
		/// defaults. An index outside 0..3 throws from the array access.
		/// </summary>
		public GameData CreateGame(int index)
		{
			GameData data = new GameData();
			SavedGames[index] = data;
			return data;
		}
		
		public bool HasGameData(int index)
		{
			return GetGameData(index) != null;
		}

		/// <summary>
		/// Returns null for an empty slot and throws IndexOutOfRangeException outside 0..3.
		/// </summary>
		public GameData GetGameData(int index)
		{
			return SavedGames[index];
		}
		
		public bool GameStarted { get; private set; }
		
		/// <summary>
		/// Creates the slot if it is empty, then makes it current. The checkpoint starts as a
		/// clone, so later changes to CurrentData do not leak into it.
		/// </summary>
		public void StartGame(int index)
		{
			if (!HasGameData(index)) {
				CreateGame(index);
			}
			CurrentDataIndex = index;
			CurrentData = GetGameData(index);
			CheckpointData = CurrentData.Clone() as GameData;
			// Nothing in this class reads GameStarted; it is only exposed to callers.
			GameStarted = true;
		}
		
		public void StopGame()
		{
			GameStarted = false;
		}
		
		/// <summary>
		/// Needs LevelStartData, which is set only by the first LevelStart of a level. The slot
		/// array is pointed at the restored data.
		/// </summary>
		public void CancelLevelData()
		{
			// Cloning again leaves LevelStartData untouched, so a second cancel restores the same
			// state.
			CurrentData = LevelStartData.Clone() as GameData;
			SavedGames[CurrentDataIndex] = CurrentData;
		}


		/// <summary>
		/// Four slots; null marks an empty one. The array length decides how many slots Read keeps
		/// and how many Write emits.
		/// </summary>
		public GameData[] SavedGames = new GameData[4];
		
		public int GameDataLength {
			get {
				return SavedGames.Length;
			}
		}

		/// <summary>
		/// Raised after each background save attempt with whether the file was written.
		/// </summary>
		public event System.EventHandler<SaveEventArgs> SaveEnded;

		/// <summary>
		/// Nothing is saved while LevelSelectionMenu is enabled; no overlay is shown and SaveEnded
		/// is not raised.
		/// </summary>
		public void Save()
		{
			if (!m_hasStandaloneFilePath) {
				m_hasStandaloneFilePath = true;
				m_standaloneFilePath = Application.persistentDataPath + "/savedGames.bin";
			}

			if(!LevelSelectionMenu.Enabled) {
				AutoCreationSingleton<SaveOverlay>.Singleton.Show(null);
				
				// Serialization runs here on the main thread so the worker only touches bytes, not
				// live game objects.
				BackgroundWorker saveWorker = new BackgroundWorker();
				saveWorker.DoWork += OnSaveWorkerDoWork;
				saveWorker.RunWorkerCompleted += OnSaveWorkerCompleted;
				byte[] saveBytes = null;
				// If serialization throws, null bytes go to the worker. File.WriteAllBytes then
				// throws there, and the failure is reported through SaveEnded.
				try {
					using (MemoryStream stream = new MemoryStream()) {
						BinaryWriter memWriter = new BinaryWriter(stream);
						Write(memWriter);
						memWriter.Flush();
						saveBytes = stream.ToArray();
					}
				} catch(System.Exception) {
					saveBytes = null;
				}
				saveWorker.RunWorkerAsync(saveBytes);
			}
		}

		/// <summary>
		/// Runs on a background thread and only writes the bytes serialized on the main thread. Any
		/// exception reports failure instead of propagating.
		/// </summary>
		private void OnSaveWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			bool saveError = false;
			
			try {
				byte[] saveBytes = (byte[])e.Argument;
				string tempPath = m_standaloneFilePath + ".tmp";
				File.WriteAllBytes(tempPath, saveBytes);
				if (File.Exists(m_standaloneFilePath)) {
					File.Delete(m_standaloneFilePath);
				}
				// The old file must be deleted before the move, since File.Move throws when the
				// destination exists.
				File.Move(tempPath, m_standaloneFilePath);
			} catch(System.Exception) {
				saveError = true;
			}
			
			e.Result = !saveError;
		}
		
		/// <summary>
		/// DoWork catches its own exceptions and always stores a bool in Result, so this unboxing
		/// has a value to read.
		/// </summary>
		private void OnSaveWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			saveEnd((bool)e.Result);
		}

		/// <summary>
		/// Notifies listeners before hiding the overlay that Save showed.
		/// </summary>
		private void saveEnd(bool result)
		{
			if (SaveEnded != null) {
				SaveEnded(this, new SaveEventArgs(result));
			}

			AutoCreationSingleton<SaveOverlay>.Singleton.Hide();
		}
		
		/// <summary>
		/// Layout: version int, slot count, then for each slot a presence bool followed by that
		/// slot's data. For example, slots [A, null, null, B] give 1, 4, true, A, false, false,
		/// true, B.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			writer.Write(VERSION);
			
			writer.Write(SavedGames.Length);
			for (int i = 0; i < SavedGames.Length; i++) {
				GameData data = SavedGames[i];
				writer.Write(data != null);
				if (data != null) {
					data.Write(writer);
				}
			}
		}

		public delegate void LoadingEndEventHandler(bool success);
		/// <summary>
		/// Raised once per Load call with whether a file was found and parsed.
		/// </summary>
		public event LoadingEndEventHandler LoadingEnd;

		/// <summary>
		/// Uses the same path Save builds. A missing file reports false without logging. A parse
		/// error is logged and reports false, and slots read before the error have already been
		/// replaced.
		/// </summary>
		public void Load()
		{
			try {
				var path = Application.persistentDataPath + "/savedGames.bin";
				if(File.Exists(path)) {
					BinaryReader reader = new BinaryReader(File.Open(path, FileMode.Open));
					Read(reader);
					reader.Close();
					notifyLoadingEnd(true);
					return;
				}
			} catch(System.Exception e) {
				Debug.LogError(e.ToString());
			}
			notifyLoadingEnd(false);
		}

		private void notifyLoadingEnd(bool success)
		{
			if(LoadingEnd != null) {
				LoadingEnd(success);
			}
		}

		/// <summary>
		/// Slots past SavedGames.Length are still parsed so the stream stays aligned, then dropped.
		/// Slots the file lacks are cleared. With 2 stored slots, slots 2 and 3 become null; with
		/// 6, entries 4 and 5 are read and discarded.
		/// </summary>
		public void Read(BinaryReader reader)
		{
			int version = reader.ReadInt32();

			int length = reader.ReadInt32();
			int read = 0;
			for (; read < length; read++) {
				if (reader.ReadBoolean()) {
					GameData data = new GameData();
					data.Read(reader);
					if (read < SavedGames.Length) {
						SavedGames[read] = data;
					}
				} else {
					if (read < SavedGames.Length) {
						SavedGames[read] = null;
					}
				}
			}
			
			for (; read < SavedGames.Length; read++) {
				SavedGames[read] = null;
			}
		}
		
		/// <summary>
		/// Clears only the in-memory slot; the file changes on the next Save.
		/// </summary>
		public void Delete(int gameDataIndex)
		{
			SavedGames[gameDataIndex] = null;
		}

		/// <summary>
		/// This and the query helpers below read CurrentData, so they need a started game.
		/// </summary>
		public bool HasSeenDialog(string ID)
		{
			return CurrentData.SeenDialogs.Contains(ID);
		}

		public bool HasCaughtMudjin(int chapter, int level, int part, int index)
		{
			return CurrentData.ChaptersData.HasCaugthMudjin(chapter, level, part, index);
		}

		public bool HasCaughtLutanite(int chapter, int level, int part, int index)
		{
			return CurrentData.ChaptersData.HasCaughtLutanite(chapter, level, part, index);
		}

		public bool HasCaughtLutaniteFragment(int chapter, int level, int part, int index)
		{
			return CurrentData.ChaptersData.HasCaughtLutaniteFragment(chapter, level, part, index);
		}

		/// <summary>
		/// Passes the flags through: mudjins count as one fragment per 25 in a chapter, lutanites
		/// as four fragments each.
		/// </summary>
		public int GetLutaniteFragmentCount(bool includeMudjins, bool includeLutanites)
		{
			return CurrentData.ChaptersData.GetLutaniteFragmentsCount(includeMudjins, includeLutanites);
		}

		public bool HasCaughtNagito(int chapter, int level, int part, int index)
		{
			return CurrentData.ChaptersData.HasCaughtNagito(chapter, level, part, index);
		}

		public bool HasCaughtAnimyth(int ID)
		{
			return CurrentData.CaughtAnimyths.Contains(ID);
		}

		public void CatchKeyObject(KeyObjectData data)
		{
			CurrentData.CaughtKeyObjects.Add(data.ID);
		}

		public bool HasCaughtKeyObject(KeyObjectData data)
		{
			return HasCaughtKeyObject(data.ID);
		}

		public bool HasCaughtKeyObject(int ID)
		{
			return CurrentData.CaughtKeyObjects.Contains(ID);
		}

		/// <summary>
		/// Chapters 1 and 2 need level 1 of chapter 3 unlocked. Chapters 3 and 4 need
		/// CurrentMainQuest to be null, meaning no quest is in StartedQuests. Any other chapter has
		/// no time trial.
		/// </summary>
		public bool HasUnlockTimeTrial(int chapter)
		{
			switch (chapter) {
			case 1:
			case 2:
				return CurrentData.HasUnlockedLevel(3, 1);
			case 3:
			case 4:
				return CurrentData.CurrentMainQuest == null;
			default:
				return false;
			}
		}

		public void IncrementEnemyDefeated()
		{
		}

		public void IncrementManaPointsUsed(int manaUsed)
		{
		}

		public void IncrementDeathCount()
		{
		}

		/// <summary>
		/// The seen sets are HashSets, so seeing the same dialog or hint again changes nothing.
		/// </summary>
		private void OnDialogClosedEventHandler(PankapuEventArgs args)
		{
			var dialogEvent = args.Event as DialogClosedEvent;
			CurrentData.SeenDialogs.Add(dialogEvent.DialogID);
		}

		private void onHintOpenEventHandler(PankapuEventArgs args)
		{
			var hintEvent = args.Event as HintOpenEvent;
			CurrentData.SeenHints.Add(hintEvent.Hint.ID);
		}

		private void onHintMiniOpenEventHandler(PankapuEventArgs args)
		{
			var hintEvent = args.Event as HintMiniOpenEvent;
			CurrentData.SeenMiniHints.Add(hintEvent.Hint.ID);
		}

		/// <summary>
		/// Positions are keyed by the chapter, level and part GameManager reports at loot time. A
		/// nebula adds a lutanite only when it carries one. Loot types not listed are ignored.
		/// </summary>
		private void OnLootEventHandler(PankapuEventArgs args)
		{
			var lootEvent = args.Event as LootEvent;
			var gameManager = InSceneSingleton<GameManager>.Singleton;
			switch (lootEvent.Loot.LootType) {
			case ELootType.Lutanite:
				var lutanite = lootEvent.Loot as LutaniteLoot;
				CurrentData.ChaptersData.AddLutanite(gameManager.Chapter, gameManager.Level, gameManager.Part, lutanite.Index);
				break;
			case ELootType.LutaniteFragment:
				var fragment = lootEvent.Loot as LutaniteFragmentLoot;
				CurrentData.ChaptersData.AddLutaniteFragment(gameManager.Chapter, gameManager.Level, gameManager.Part, fragment.Index);
				break;
			case ELootType.Mudjin:
				var mudjin = lootEvent.Loot as MudjinLoot;
				CurrentData.ChaptersData.AddCaugthMudjin(gameManager.Chapter, gameManager.Level, gameManager.Part, mudjin.Index);
				break;
			case ELootType.Nagito:
				var nagito = lootEvent.Loot as NagitoLoot;
				CurrentData.ChaptersData.AddNagito(gameManager.Chapter, gameManager.Level, gameManager.Part, nagito.Index);
				break;
			case ELootType.Nebula:
				var nebula = lootEvent.Loot as NebulaLoot;
				if (nebula.LootLutanite) {
					CurrentData.ChaptersData.AddLutanite(gameManager.Chapter, gameManager.Level, gameManager.Part, nebula.LutaniteIndex);
				}
				break;
			}
		}

		/// <summary>
		/// Records the ID, then gives the main character the actions this animyth provides.
		/// </summary>
		private void OnAnimythCatchEventHandler(PankapuEventArgs args)
		{
			var catchEvent = args.Event as AnimythCatchEvent;
			CurrentData.CaughtAnimyths.Add(catchEvent.Animyth.ID);
			catchEvent.Animyth.CreateActions(InSceneSingleton<GameManager>.Singleton.MainCharacter);
		}

		private void OnKeyObjectCatchEventHandler(PankapuEventArgs args)
		{
			var catchEvent = args.Event as KeyObjectCatchEvent;
			CurrentData.CaughtKeyObjects.Add(catchEvent.KeyObject.ID);
		}

		private void OnMemolithCatchEventHandler(PankapuEventArgs args)
		{
			var catchEvent = args.Event as MemolithCatchEvent;
			switch (args.Priority) {
			case EventDispatcher.EPriority.Validator:
				if (CurrentData.CaughtMemoliths.Contains(catchEvent.Memolith.ID)) {
					catchEvent.IsCancelled = true;
				}
				break;
			case EventDispatcher.EPriority.Indicator:
				CurrentData.CaughtMemoliths.Add(catchEvent.Memolith.ID);
				break;
			}
		}

		/// <summary>
		/// Unlike memoliths, a repeat catch is cancelled but still sets the achievement again, so a
		/// lost achievement can be restored by catching again.
		/// </summary>
		private void OnMytholithCatchEventHandler(PankapuEventArgs args)
		{
			var catchEvent = args.Event as MytholithCatchEvent;
			switch (args.Priority) {
			case EventDispatcher.EPriority.Validator:
				if (CurrentData.CaughtMytholiths.Contains(catchEvent.Mytholith.ID)) {
					catchEvent.IsCancelled = true;
					unlockSuccess(catchEvent.Mytholith);
				}
				break;
			case EventDispatcher.EPriority.Indicator:
				CurrentData.CaughtMytholiths.Add(catchEvent.Mytholith.ID);
				unlockSuccess(catchEvent.Mytholith);
				break;
			}
		}

		/// <summary>
		/// Builds the achievement name from the ID padded to three digits, e.g. ID 7 gives
		/// "MYTHOLITH_007". Nothing happens when Steam is not initialized.
		/// </summary>
		private void unlockSuccess(MytholithData mytholith)
		{
			if (SteamManager.Initialized) {
				SteamUserStats.SetAchievement("MYTHOLITH_" + mytholith.ID.ToString("000"));
				SteamUserStats.StoreStats();
			}
		}

		/// <summary>
		/// Records the group, then for each nebula in it starts an equip action into the first
		/// empty slot of that nebula's aegis. If every slot is filled, the nebula stays unequipped.
		/// For example, Bravery slots [5, 0, 9, 0] give slot 1.
		/// </summary>
		private void OnNebulaCatchEventHandler(PankapuEventArgs args)
		{
			var catchEvent = args.Event as NebulaCatchEvent;
			CurrentData.CaughtNebulas.Add(catchEvent.NebulaGroup);
			foreach (var nebula in NebulaData.GetAll(EAegisType.Undefined)) {
				if (nebula.Group == catchEvent.NebulaGroup) {
					var slots = CurrentData.GetNebulaSlots(nebula.Aegis);
					for (int slot = 0; slot < slots.Length; slot++) {
						// In time trial HasNebulaAtSlot returns false, so slot 0 is always chosen
						// there.
						if (!CurrentData.HasNebulaAtSlot(nebula.Aegis, slot)) {
							var equipAction = new NebulaEquipSlotAction(slot, nebula);
							equipAction.Start();
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// SetNebulaAtSlot ignores a slot outside the array.
		/// </summary>
		private void OnNebulaEquipSlotEventHandler(PankapuEventArgs args)
		{
			var equipEvent = args.Event as NebulaEquipSlotEvent;
			CurrentData.SetNebulaAtSlot(equipEvent.Nebula.Aegis, equipEvent.Slot, equipEvent.Nebula.ID);
		}

		/// <summary>
		/// Grants 100 more maximum life points when a positive Add leaves the chapter's mudjin
		/// count a multiple of 25 and the fragment total, mudjins included, a multiple of 4. With
		/// one chapter holding 50 mudjins and 2 fragments, 50 % 25 is 0 and 2 + 50/25 = 4, so the
		/// bonus fires.
		/// </summary>
		private void OnMudjinCountChangeEventHandler(PankapuEventArgs args)
		{
			var countEvent = args.Event as MudjinCountChangeEvent;
			if (countEvent.Operation == EOperationType.Add && countEvent.Modifier > 0
				&& CurrentData.ChaptersData.GetCaughtMudjinsCount(InSceneSingleton<GameManager>.Singleton.Chapter) % 25 == 0
				&& CurrentData.ChaptersData.GetLutaniteFragmentsCount(true, false) % 4 == 0) {
				var maxValueAction = new FeatureMaxValueChangeAction(InSceneSingleton<GameManager>.Singleton.MainCharacter as GameElement);
				maxValueAction.FeatureType = EFeatureType.LifePoints;
				maxValueAction.Modifier = 100;
				maxValueAction.Operation = EOperationType.Add;
				maxValueAction.Reason = EFeatureChangeReason.LutaniteFragment;
				maxValueAction.Start();
			}
		}

		/// <summary>
		/// Life and aegis are copied only when an activator exists and has spawned. Unity's bool
		/// conversion treats a destroyed activator as false. The snapshot is taken either way.
		/// </summary>
		private void OnCheckpointActivateEventHandler(PankapuEventArgs args)
		{
			var checkpointEvent = args.Event as CheckpointActivateEvent;
			if (checkpointEvent.Activator && checkpointEvent.Activator.HasSpawned) {
				var mainCharacter = InSceneSingleton<GameManager>.Singleton.MainCharacter;
				CurrentData.LifePoints = mainCharacter.CurrentLifePoints;
				CurrentData.SelectedAegis = mainCharacter.CurrentAegisType;
				// Re-activating the level's starting checkpoint in its starting part does not
				// count as a new checkpoint.
				if (checkpointEvent.Checkpoint.Index != m_levelStartCheckpointIndex || InSceneSingleton<GameManager>.Singleton.Part != m_levelStartPartIndex) {
					m_hasActivatedCheckpoint = true;
				}
			}
			CheckpointData = CurrentData.Clone() as GameData;
		}

		/// <summary>
		/// StartQuest replaces any existing QuestInfo, so restarting a quest clears its completed
		/// objectives.
		/// </summary>
		private void OnQuestStartEventHandler(PankapuEventArgs args)
		{
			var questEvent = args.Event as QuestStartEvent;
			CurrentData.StartQuest(questEvent.Quest);
		}

		/// <summary>
		/// The Validator pass cancels completion of a quest that is already completed or was never
		/// started; the Condition pass completes it.
		/// </summary>
		private void OnQuestCompleteEventHandler(PankapuEventArgs args)
		{
			var questEvent = args.Event as QuestCompleteEvent;
			switch (args.Priority) {
			case EventDispatcher.EPriority.Validator:
				if (CurrentData.CompletedQuests.Contains(questEvent.Quest.ID) || !CurrentData.StartedQuests.ContainsKey(questEvent.Quest.ID)) {
					questEvent.IsCancelled = true;
				}
				break;
			case EventDispatcher.EPriority.Condition:
				CurrentData.CompleteQuest(questEvent.Quest);
				break;
			}
		}

		/// <summary>
		/// The Validator pass cancels when the quest is completed, not started, or the objective is
		/// already done. The Condition pass records the objective, starts its reward actions, and
		/// ends the quest once all objectives are done.
		/// </summary>
		private void OnQuestObjectiveCompleteEventHandler(PankapuEventArgs args)
		{
			var objectiveEvent = args.Event as QuestObjectiveCompleteEvent;
			GameData.QuestInfo info;
			switch (args.Priority) {
			case EventDispatcher.EPriority.Validator:
				if (CurrentData.CompletedQuests.Contains(objectiveEvent.Quest.ID) || !CurrentData.StartedQuests.ContainsKey(objectiveEvent.Quest.ID)) {
					objectiveEvent.IsCancelled = true;
				} else if (!CurrentData.StartedQuests.TryGetValue(objectiveEvent.Quest.ID, out info)) {
					objectiveEvent.IsCancelled = true;
				} else if (info.CompletedObjectives.Contains(objectiveEvent.Objective)) {
					objectiveEvent.IsCancelled = true;
				}
				break;
			case EventDispatcher.EPriority.Condition:
				if (CurrentData.StartedQuests.TryGetValue(objectiveEvent.Quest.ID, out info)) {
					info.CompletedObjectives.Add(objectiveEvent.Objective);
					// The objective number is an index into Quest.Objectives.
					var objective = objectiveEvent.Quest.Objectives[objectiveEvent.Objective];
					foreach (var keyObject in objective.KeyObjectReward) {
						var keyObjectAction = new KeyObjectCatchAction(keyObject);
						keyObjectAction.Start();
					}
					foreach (var animyth in objective.AnimythReward) {
						var animythAction = new AnimythCatchAction(animyth);
						animythAction.Start();
					}
					// Objectives are kept in a HashSet, so with 3 objectives the end action starts
					// when the third distinct index is added.
					if (info.CompletedObjectives.Count == objectiveEvent.Quest.Objectives.Length) {
						var endAction = new QuestEndAction(objectiveEvent.Quest);
						endAction.Start();
					}
				}
				break;
			}
		}

		/// <summary>
		/// Changes to names missing from GameDataVarList are ignored, because ModifyIntVariable
		/// needs the variable's definition.
		/// </summary>
		private void OnGameDataVarIntChangeEventHandler(PankapuEventArgs args)
		{
			var changeEvent = args.Event as GameDataVarIntChangeEvent;
			GameDataVarList.Var variable;
			if (GameDataVarList.Singleton.Items.TryGetValue(changeEvent.Variable, out variable)) {
				CurrentData.ModifyIntVariable(changeEvent.Variable, variable, changeEvent.Modifier);
			}
		}

		private void OnGameDataVarSetBoolEventHandler(PankapuEventArgs args)
		{
			var setEvent = args.Event as GameDataVarSetBoolEvent;
			CurrentData.SetBoolVariable(setEvent.Variable, setEvent.Value);
		}

		private void OnNebulaChangeEventHandler(PankapuEventArgs args)
		{
			var changeEvent = args.Event as NebulaChangeEvent;
			CurrentData.EquipNebula(changeEvent.Aegis, changeEvent.NewNebula);
		}

		/// <summary>
		/// Runs its body only while m_levelStartCheckpointIndex is -1, so respawns inside a level
		/// leave the data alone. The first start refills life and action points, resets temporary
		/// variables to their defaults, takes both snapshots and records where and when the level
		/// began.
		/// </summary>
		private void OnLevelStartEventHandler(PankapuEventArgs args)
		{
			var startEvent = args.Event as LevelStartEvent;
			if (m_levelStartCheckpointIndex == -1) {
				startEvent.FirstTime = true;
				CurrentData.LifePoints = CurrentData.MaxLifePoints;
				CurrentData.ActionPoints = CurrentData.MaxActionPoints;

				// Only variables flagged Tmp are reset; other variables keep values across levels.
				foreach (var pair in GameDataVarList.Singleton.Items) {
					if (pair.Value.Tmp) {
						switch (pair.Value.Type) {
						case GameDataVarList.Var.EType.Bool:
							CurrentData.SetBoolVariable(pair.Key, pair.Value.BoolDefaultValue);
							break;
						case GameDataVarList.Var.EType.Int:
							CurrentData.SetIntVariable(pair.Key, pair.Value.IntDefaultValue);
							break;
						}
					}
				}

				LevelStartData = CurrentData.Clone() as GameData;
				CheckpointData = CurrentData.Clone() as GameData;
				m_levelStartPartIndex = InSceneSingleton<GameManager>.Singleton.Part;
				m_levelStartCheckpointIndex = startEvent.Checkpoint.Index;
				m_leveStartTime = Time.realtimeSinceStartup;
			}
		}

		private void OnLevelEndEventHandler(PankapuEventArgs args)
		{
			var endEvent = args.Event as LevelEndEvent;
			var gameManager = InSceneSingleton<GameManager>.Singleton;
			switch (endEvent.EndReason) {
			// Outside time trial the slot is rolled back to the last checkpoint. Equipped nebulas
			// and the current aegis are kept, and life is refilled. Action points are refilled
			// only if no later checkpoint was reached.
			case ELevelEndReason.Death:
				IncrementDeathCount();
				if (!GameManager.TimeTrialEnabled) {
					// Read before the rollback so equips made after the checkpoint survive it.
					int braveryNebula = CurrentData.GetEquipedNebula(EAegisType.Bravery);
					int ardourNebula = CurrentData.GetEquipedNebula(EAegisType.Ardour);
					int faithNebula = CurrentData.GetEquipedNebula(EAegisType.Faith);

					CurrentData = CheckpointData.Clone() as GameData;
					// CurrentData is now a new object, so the slot array must point at it too.
					SavedGames[CurrentDataIndex] = CurrentData;

					var character = gameManager.MainCharacter;
					CurrentData.SelectedAegis = character.CurrentAegisType;
					CurrentData.EquipNebula(EAegisType.Bravery, braveryNebula);
					CurrentData.EquipNebula(EAegisType.Ardour, ardourNebula);
					CurrentData.EquipNebula(EAegisType.Faith, faithNebula);
					CurrentData.LifePoints = character.TotalLifePoints;
					if (!m_hasActivatedCheckpoint) {
						CurrentData.ActionPoints = character.TotalActionPoints;
					}

					// Sets the mudjin count to the restored chapter total so handlers of
					// MudjinCountChange see the rolled-back value.
					var mudjinAction = new MudjinCountChangeAction();
					mudjinAction.Modifier = CurrentData.ChaptersData.GetCaughtMudjinsCount(gameManager.Chapter);
					mudjinAction.Operation = EOperationType.Set;
					mudjinAction.Chapter = gameManager.Chapter;
					mudjinAction.Start();
				}
				// Restored data may hold fewer caught items, so listeners are added for items that
				// are uncaught again.
				addMytholithListeners();
				addMemolithListeners();
				break;
			// Any reached end stores life, action points, aegis and the visited part. Only a
			// Normal end records time trial results, closes the level and saves. Other end types
			// keep m_levelStartCheckpointIndex, so the next LevelStart is not treated as a first
			// start.
			case ELevelEndReason.EndReached:
				var mainCharacter = gameManager.MainCharacter;
				CurrentData.LifePoints = mainCharacter.TotalLifePoints;
				CurrentData.ActionPoints = mainCharacter.TotalActionPoints;
				CurrentData.SelectedAegis = mainCharacter.CurrentAegisType;
				CurrentData.VisitLevel(gameManager.Chapter, gameManager.Level, gameManager.Part);

				if (endEvent.EndType == ELevelEndType.Normal) {
					if (GameManager.TimeTrialEnabled) {
						var levelData = CurrentData.ChaptersData.GetChapterData(gameManager.Chapter).GetLevelData(gameManager.Level);
						// A time is ranked when fewer than 3 are stored or when a stored one is
						// slower. With [40, 55, 70] and 60 elapsed, 70 > 60 ranks it; adding and
						// sorting gives [40, 55, 60, 70], trimmed to [40, 55, 60].
						bool isRanked = levelData.TimeTrialTimes.Count < 3 || levelData.TimeTrialTimes.FindIndex(x => x > TimeManager.Singleton.TimeElapsed) != -1;
						bool newRecord = false;
						if (isRanked) {
							// A new record means no earlier time or beating the fastest, which
							// sits at index 0 after sorting.
							newRecord = levelData.TimeTrialTimes.Count == 0 || TimeManager.Singleton.TimeElapsed < levelData.TimeTrialTimes[0];
							levelData.TimeTrialTimes.Add(TimeManager.Singleton.TimeElapsed);
							levelData.TimeTrialTimes.Sort();
							if (levelData.TimeTrialTimes.Count > 3) {
								levelData.TimeTrialTimes.RemoveRange(3, levelData.TimeTrialTimes.Count - 3);
							}
						}

						// The ghost is replaced on a new record. With no ghost stored, the run's
						// recording is kept only if it has fewer than 4000 samples.
						if (newRecord || (levelData.TimeTrialGhost.Count == 0 && TimeManager.Singleton.Ghost.Count < 4000)) {
							levelData.TimeTrialGhost = new List<TimeManager.GhostPositionInfo>(TimeManager.Singleton.Ghost);
						}

						// Static fields shared with the result screen; onSteamLeaderboardFound
						// also reads Time from here.
						TimeTrialResultScreen.Time = TimeManager.Singleton.TimeElapsed;
						TimeTrialResultScreen.NewRecord = newRecord;
						TimeTrialResultScreen.Chapter = gameManager.Chapter;
						TimeTrialResultScreen.Level = gameManager.Level;

						if (SteamManager.Initialized) {
							if (m_steamLeaderboard == null) {
								m_steamLeaderboard = CallResult<LeaderboardFindResult_t>.Create(onSteamLeaderboardFound);
							}
							// The leaderboard name uses two-digit chapter and level numbers, e.g.
							// chapter 1, level 3 gives "C01_L03". The lookup is asynchronous and
							// finishes in onSteamLeaderboardFound.
							SteamAPICall_t findCall = SteamUserStats.FindLeaderboard("C" + gameManager.Chapter.ToString("00") + "_L" + gameManager.Level.ToString("00"));
							m_steamLeaderboard.Set(findCall, null);
						}
					}

					// Closes the level so the next LevelStart counts as a first start.
					m_levelStartCheckpointIndex = -1;
					// Adds rounded real seconds since the first level start, e.g. 125.6 s adds
					// 126.
					Singleton.CurrentData.Time += (uint)Mathf.RoundToInt(Time.realtimeSinceStartup - m_leveStartTime);
					CurrentData.SetCurrentLevel(gameManager.Chapter, gameManager.Level);
					// Save runs after the current level is set, so the file holds it.
					Save();
				}
				break;
			}
		}

		private void OnLevelUnlockEventHandler(PankapuEventArgs args)
		{
			var unlockEvent = args.Event as LevelUnlockEvent;
			CurrentData.UnlockLevel(unlockEvent.Chapter, unlockEvent.Level);
		}

		/// <summary>
		/// Uploads the time held in TimeTrialResultScreen.Time with KeepBest, so Steam keeps only
		/// the player's better score. A missing board or an IO failure is only logged.
		/// </summary>
		private void onSteamLeaderboardFound(LeaderboardFindResult_t pCallback, bool bIOFailure)
		{
			if (pCallback.m_bLeaderboardFound == 0 || bIOFailure) {
				Debug.Log("There was an error retrieving the steam leaderboard.");
			} else {
				SteamUserStats.UploadLeaderboardScore(pCallback.m_hSteamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, TimeTrialResultScreen.Time, null, 0);
			}
		}

		public class SaveEventArgs : System.EventArgs
		{
			public SaveEventArgs(bool pSuccess)
			{
				Success = pSuccess;
			}
			public bool Success { get; private set; }
		}
		
		/// <summary>
		/// Full state of one save slot. Clone makes a deep copy for snapshots. Write and Read
		/// define its binary form, nesting ChapterDataList down to LevelPartData.
		/// </summary>
		public class GameData : System.ICloneable
		{
			/// <summary>
			/// Read skips the seen hint sets when the stored version is 1.
			/// </summary>
			public static int VERSION = 2;

			private int m_currentLevel;

			/// <summary>
			/// Sets new-game defaults: Bravery aegis, full points (300 life and 200 action with no
			/// progress, lower if a time trial caps them), four empty slots per aegis, chapter 1
			/// level 0 current and unlocked, and the first quest of MainQuestOrder started. Clone
			/// and Read both build on these defaults.
			/// </summary>
			public GameData()
			{
				ChaptersData = new ChapterDataList();

				SeenCustscene = new HashSet<string>();
				SeenDialogs = new HashSet<string>();
				SeenHints = new HashSet<int>();
				SeenMiniHints = new HashSet<int>();
				ChaptersData = new GameDataManager.GameData.ChapterDataList();

				CaughtAnimyths = new HashSet<int>();
				CaughtKeyObjects = new HashSet<int>();
				CaughtMemoliths = new HashSet<int>();
				CaughtMytholiths = new HashSet<int>();

				StartedQuests = new Dictionary<int, QuestInfo>();
				CompletedQuests = new HashSet<int>();

				m_boolVariables = new Dictionary<string, bool>();
				m_intVariables = new Dictionary<string, int>();

				SelectedAegis = EAegisType.Bravery;
				LifePoints = MaxLifePoints;
				ActionPoints = MaxActionPoints;

				CaughtNebulas = new HashSet<NebulaData.ENabulaGroup>();
				m_equipedNebula = new Dictionary<EAegisType, int>();
				BraveryNebulaSlot = new int[4];
				ArdourNebulaSlot = new int[4];
				FaithNebulaSlot = new int[4];

				Time = 0;

				SetCurrentLevel(1, 0);
				UnlockLevel(1, 0);
				StartQuest(MainQuestOrder.Singleton.Order[0]);
			}
			
			public EAegisType SelectedAegis { get; set; }

			public int ActionPoints { get; set; }
			/// <summary>
			/// 200 plus 100 per caught nagito, e.g. 3 nagitos give 500. In time trial it never
			/// exceeds the trial's limit.
			/// </summary>
			public int MaxActionPoints {
				get {
					int ret = 200 + ChaptersData.GetNagitosCount()*100;
					if (GameManager.TimeTrialEnabled) {
						ret = Mathf.Min(GameManager.TimeTrialInfo.ActionPoints, ret);
					}
					return ret;
				}
			}

			public int LifePoints { get; set; }
			/// <summary>
			/// 300 plus 100 for each full group of 4 fragments, counting per chapter 25 mudjins as
			/// one fragment and each lutanite as four. With 5 fragments, 60 mudjins (2) and 1
			/// lutanite (4), 11 / 4 = 2 gives 500.
			/// </summary>
			public int MaxLifePoints {
				get {
					int ret = 300 + (ChaptersData.GetLutaniteFragmentsCount(true, true)/4)*100;
					if (GameManager.TimeTrialEnabled) {
						ret = Mathf.Min(GameManager.TimeTrialInfo.LifePoints, ret);
					}
					return ret;
				}
			}
			
			public HashSet<string> SeenCustscene { get; protected set; }
			public HashSet<string> SeenDialogs { get; protected set; }
			public HashSet<int> SeenHints { get; protected set; }
			public HashSet<int> SeenMiniHints { get; protected set; }
			
			public ChapterDataList ChaptersData { get; protected set; }

			public HashSet<int> CaughtAnimyths { get; protected set; }

			/// <summary>
			/// Undefined for type or aegis acts as a wildcard. Each ID is looked up through
			/// AnimythData.GetById.
			/// </summary>
			public int GetAnimythsCount(EAnimythType type, EAegisType aegis)
			{
				int count = 0;
				foreach (var id in CaughtAnimyths) {
					var data = AnimythData.GetById(id);
					if (type == EAnimythType.Undefined || data.Type == type) {
						if (aegis == EAegisType.Undefined || data.Aegis == aegis) {
							count++;
						}
					}
				}
				return count;
			}

			/// <summary>
			/// Same filters as above, plus an exact chapter match that has no wildcard.
			/// </summary>
			public int GetAnimythsCount(EAnimythType type, EAegisType aegis, int chapter)
			{
				int count = 0;
				foreach (var id in CaughtAnimyths) {
					var data = AnimythData.GetById(id);
					if (type == EAnimythType.Undefined || data.Type == type) {
						if (aegis == EAegisType.Undefined || data.Aegis == aegis) {
							if (data.Chapter == chapter) {
								count++;
							}
						}
					}
				}
				return count;
			}
			
			/// <summary>
			/// Same filters, plus exact chapter and level matches.
			/// </summary>
			public int GetAnimythsCount(EAnimythType type, EAegisType aegis, int chapter, int level)
			{
				int count = 0;
				foreach (var id in CaughtAnimyths) {
					var data = AnimythData.GetById(id);
					if (type == EAnimythType.Undefined || data.Type == type) {
						if (aegis == EAegisType.Undefined || data.Aegis == aegis) {
							if (data.Chapter == chapter && data.Level == level) {
								count++;
							}
						}
					}
				}
				return count;
			}


			public HashSet<int> CaughtKeyObjects { get; protected set; }

			public HashSet<int> CaughtMemoliths { get; protected set; }

			/// <summary>
			/// Counts caught memoliths whose data belongs to the chapter.
			/// </summary>
			public int GetMemolithsCount(int chapter)
			{
				int count = 0;
				foreach (var id in CaughtMemoliths) {
					var data = MemolithData.GetById(id);
					if (data.Chapter == chapter) {
						count++;
					}
				}
				return count;
			}

			public int GetMemolithsCount(int chapter, int level)
			{
				int count = 0;
				foreach (var id in CaughtMemoliths) {
					var data = MemolithData.GetById(id);
					if (data.Chapter == chapter && data.Level == level) {
						count++;
					}
				}
				return count;
			}

			public HashSet<int> CaughtMytholiths { get; protected set; }

			/// <summary>
			/// Mytholiths not linked to a chapter are never counted here.
			/// </summary>
			public int GetMytholithsCount(int chapter)
			{
				int count = 0;
				foreach (var id in CaughtMytholiths) {
					var data = MytholithData.GetById(id);
					if (data.LinkedToChapter && data.Chapter == chapter) {
						count++;
					}
				}
				return count;
			}
			
			/// <summary>
			/// Needs the mytholith to be linked to both a chapter and a level that match.
			/// </summary>
			public int GetMytholithsCount(int chapter, int level)
			{
				int count = 0;
				foreach (var id in CaughtMytholiths) {
					var data = MytholithData.GetById(id);
					if (data.LinkedToChapter && data.Chapter == chapter && data.LinkedToLevel && data.Level == level) {
						count++;
					}
				}
				return count;
			}
			
			public HashSet<NebulaData.ENabulaGroup> CaughtNebulas { get; private set; }

			/// <summary>
			/// Four slots per aegis; 0 marks an empty slot.
			/// </summary>
			public int[] BraveryNebulaSlot { get; private set; }
			public int[] ArdourNebulaSlot { get; private set; }
			public int[] FaithNebulaSlot { get; private set; }

			/// <summary>
			/// Equipped nebula ID per aegis; 0 or a missing key means none.
			/// </summary>
			private Dictionary<EAegisType, int> m_equipedNebula;
			/// <summary>
			/// In time trial no nebula counts as equipped, whatever is stored.
			/// </summary>
			public int GetEquipedNebula(EAegisType aegis)
			{
				int ret;
				if(GameManager.TimeTrialEnabled || !m_equipedNebula.TryGetValue(aegis, out ret)) {
					return 0;
				}
				return ret;
			}

			/// <summary>
			/// A missing nebula is stored as 0, which clears the aegis.
			/// </summary>
			public void EquipNebula(EAegisType aegis, NebulaData nebula)
			{
				EquipNebula(aegis, nebula ? nebula.ID : 0);
			}

			public void EquipNebula(EAegisType aegis, int nebulaId)
			{
				m_equipedNebula[aegis] = nebulaId;
			}

			/// <summary>
			/// Time trial hides every slot, so each slot reads as empty.
			/// </summary>
			public bool HasNebulaAtSlot(EAegisType aegis, int slot)
			{
				if (GameManager.TimeTrialEnabled) {
					return false;
				}

				return GetNebulaAtSlot(aegis, slot) != 0;
			}

			public int GetNebulaAtSlot(EAegisType aegis, int slot)
			{
				if (!GameManager.TimeTrialEnabled) {
					var slots = GetNebulaSlots(aegis);
					// Out-of-range slots read as 0 instead of throwing.
					if (slot > -1 && slot < slots.Length) {
						return slots[slot];
					}
				}
				return 0;
			}

			/// <summary>
			/// Writes even during time trial; only the reads are hidden there.
			/// </summary>
			public void SetNebulaAtSlot(EAegisType aegis, int slot, int nebulaId)
			{
				var slots = GetNebulaSlots(aegis);
				if (slot > -1 && slot < slots.Length) {
					slots[slot] = nebulaId;
				}
			}

			public void ClearNebulaAtSlot(EAegisType aegis, int slot)
			{
				SetNebulaAtSlot(aegis, slot, 0);
			}

			/// <summary>
			/// Only the three aegis types have slots; any other value, Undefined included, throws
			/// NotImplementedException.
			/// </summary>
			public int[] GetNebulaSlots(EAegisType aegis)
			{
				switch(aegis) {
				case EAegisType.Bravery:
					return BraveryNebulaSlot;
				case EAegisType.Ardour:
					return ArdourNebulaSlot;
				case EAegisType.Faith:
					return FaithNebulaSlot;
				default:
					throw new System.NotImplementedException();
				}
			}

			/// <summary>
			/// Counts mudjins as fragments but leaves lutanites out.
			/// </summary>
			public int GetLutaniteFragmentsCount()
			{
				return ChaptersData.GetLutaniteFragmentsCount(true, false);
			}
			public int GetLutaniteFragmentsCount(int chapter)
			{
				return ChaptersData.GetLutaniteFragmentsCount(chapter);
			}
			public int GetLutaniteFragmentsCount(int chapter, int level)
			{
				return ChaptersData.GetLutaniteFragmentsCount(chapter, level);
			}
			
			public int GetNagitosCount(int chapter)
			{
				return ChaptersData.GetNagitosCount(chapter);
			}
			
			public int GetNagitosCount(int chapter, int level)
			{
				return ChaptersData.GetNagitosCount(chapter, level);
			}

			public Dictionary<int, QuestInfo> StartedQuests { get; private set; }
			public HashSet<int> CompletedQuests { get; private set; }

			public bool QuestHasBeenStarted(QuestData quest)
			{
				return StartedQuests.ContainsKey(quest.ID);
			}
			/// <summary>
			/// A completed quest reports every objective as done, since its QuestInfo has been
			/// removed from StartedQuests.
			/// </summary>
			public bool QuestObjectiveHasBeenCompleted(QuestData quest, int objective)
			{
				if (CompletedQuests.Contains(quest.ID)) {
					return true;
				}
				QuestInfo info;
				if (StartedQuests.TryGetValue(quest.ID, out info)) {
					return info.CompletedObjectives.Contains(objective);
				}
				return false;
			}

			/// <summary>
			/// Returns the quest for the first key the dictionary enumerates, or null when no quest
			/// is started.
			/// </summary>
			public QuestData CurrentMainQuest {
				get {
					foreach (var pair in StartedQuests) {
						var mainQuest = QuestData.GetQuestById(pair.Key);
						return mainQuest;
					}
					return null;
				}
			}

			public bool QuestHasBeenCompleted(QuestData quest)
			{
				return CompletedQuests.Contains(quest.ID);
			}

			public void StartQuest(QuestData quest)
			{
				StartedQuests[quest.ID] = new QuestInfo();
			}

			/// <summary>
			/// Moves the quest to the completed set before starting reward actions. It then starts
			/// the next quest in MainQuestOrder if one exists. These actions raise events that the
			/// manager's handlers record.
			/// </summary>
			public void CompleteQuest(QuestData quest)
			{
				StartedQuests.Remove(quest.ID);
				CompletedQuests.Add(quest.ID);

				foreach (var keyObject in quest.KeyObjectReward) {
					var keyObjectAction = new KeyObjectCatchAction(keyObject);
					keyObjectAction.Start();
				}
				foreach (var animyth in quest.AnimythReward) {
					var animythAction = new AnimythCatchAction(animyth);
					animythAction.Start();
				}

				var nextQuest = MainQuestOrder.Singleton.GetNextQuest(quest);
				if (nextQuest != null) {
					var startAction = new QuestStartAction(nextQuest);
					startAction.Start();
				}
			}

			/// <summary>
			/// Hold only values that were set; reads fall back to the defaults in GameDataVarList.
			/// </summary>
			private Dictionary<string, bool> m_boolVariables { get; set; }
			private Dictionary<string, int> m_intVariables { get; set; }

			public bool GetBoolVariable(string name)
			{
				bool ret;
				if (!m_boolVariables.TryGetValue(name, out ret)) {
					ret = GameDataVarList.Singleton.GetBoolDefaultValue(name);
				}
				return ret;
			}

			public void SetBoolVariable(string name, bool value)
			{
				m_boolVariables[name] = value;
			}

			public int GetIntVariable(string name)
			{
				int ret;
				if (!m_intVariables.TryGetValue(name, out ret)) {
					ret = GameDataVarList.Singleton.GetIntDefaultValue(name);
				}
				return ret;
			}

			public void SetIntVariable(string name, int value)
			{
				m_intVariables[name] = value;
			}
			
			/// <summary>
			/// Adds to the stored value or the default, e.g. default 0 with modifier 3 stores 3.
			/// Variables flagged as stats are also pushed to Steam when it is initialized.
			/// </summary>
			public void ModifyIntVariable(string name, GameDataVarList.Var var, int modifier)
			{
				var ret = GetIntVariable(name);
				ret += modifier;
				m_intVariables[name] = ret;

				if (var.IsStat && SteamManager.Initialized) {
					SteamUserStats.SetStat(name, ret);
					SteamUserStats.StoreStats();
				}
			}

			/// <summary>
			/// Whole seconds accumulated from normal level ends.
			/// </summary>
			public uint Time { get; set; }
			
			/// <summary>
			/// Deep copy: every collection and nested level is copied, so later changes to either
			/// object do not reach the other. The constructor's defaults are overwritten field by
			/// field.
			/// </summary>
			public object Clone()
			{
				var ret = new GameData();
				
				ret.SelectedAegis = SelectedAegis;
				ret.LifePoints = LifePoints;
				ret.ActionPoints = ActionPoints;
				ret.m_currentLevel = m_currentLevel;
				
				ret.SeenCustscene = new HashSet<string>(SeenCustscene);
				ret.SeenDialogs = new HashSet<string>(SeenDialogs);
				ret.SeenHints = new HashSet<int>(SeenHints);
				ret.SeenMiniHints = new HashSet<int>(SeenMiniHints);
				ret.ChaptersData = ChaptersData.Clone();
				
				ret.CaughtAnimyths = new HashSet<int>(CaughtAnimyths);
				ret.CaughtKeyObjects = new HashSet<int>(CaughtKeyObjects);
				ret.CaughtMemoliths = new HashSet<int>(CaughtMemoliths);
				ret.CaughtMytholiths = new HashSet<int>(CaughtMytholiths);
				
				ret.StartedQuests = new Dictionary<int, QuestInfo>();
				foreach (var pair in StartedQuests) {
					ret.StartedQuests[pair.Key] = pair.Value.Clone();
				}
				
				ret.CompletedQuests = new HashSet<int>(CompletedQuests);
				ret.m_boolVariables = new Dictionary<string, bool>(m_boolVariables);
				ret.m_intVariables = new Dictionary<string, int>(m_intVariables);
				
				ret.CaughtNebulas = new HashSet<NebulaData.ENabulaGroup>(CaughtNebulas);
				ret.m_equipedNebula = new Dictionary<EAegisType, int>(m_equipedNebula);
				// The slot arrays are copied element by element into the four-element arrays the
				// constructor made.
				for (int i = 0; i < ret.BraveryNebulaSlot.Length; i++) {
					ret.BraveryNebulaSlot[i] = BraveryNebulaSlot[i];
				}
				for (int i = 0; i < ret.ArdourNebulaSlot.Length; i++) {
					ret.ArdourNebulaSlot[i] = ArdourNebulaSlot[i];
				}
				for (int i = 0; i < ret.FaithNebulaSlot.Length; i++) {
					ret.FaithNebulaSlot[i] = FaithNebulaSlot[i];
				}
				
				ret.Time = Time;
				
				return ret;
			}

			public void VisitLevel(int chapter, int level, int part)
			{
				ChaptersData.VisitLevel(chapter, level, part);
			}

			/// <summary>
			/// Stores the chapter and level as one id from LevelHelper; GetCurrentLevel splits it
			/// back.
			/// </summary>
			public void SetCurrentLevel(int chapter, int level)
			{
				m_currentLevel = LevelHelper.GetLevelId(chapter, level);
			}

			public void GetCurrentLevel(out int chapter, out int level)
			{
				LevelHelper.GetChapterAndLevel(m_currentLevel, out chapter, out level);
			}

			/// <summary>
			/// Uses the creating overload of GetChapterData, so asking about an unknown chapter
			/// adds an empty entry for it.
			/// </summary>
			public bool HasUnlockedLevelInChapter(int chapter)
			{
				var chap = ChaptersData.GetChapterData(chapter);
				foreach (var pair in chap.LevelsData) {
					var data = pair.Value;
					if (data.IsUnlocked) {
						return true;
					}
				}
				return false;
			}

			public bool HasUnlockedLevel(int chapter, int level)
			{
				return ChaptersData.HasUnlockedLevel(chapter, level);
			}

			public bool IsNewlyUnlocked(int chapter, int level)
			{
				return ChaptersData.IsNewlyUnlocked(chapter, level);
			}
			public void ClearNewlyUnlocked(int chapter, int level)
			{
				ChaptersData.ClearNewlyUnlocked(chapter, level);
			}

			public bool HasVisitedLevel(int chapter, int level, int part)
			{
				return ChaptersData.HasVisitedLevel(chapter, level, part);
			}

			public void UnlockLevel(int chapter, int level)
			{
				ChaptersData.UnlockLevel(chapter, level);
			}

			/// <summary>
			/// Field order must match Read exactly. ActionPoints, SelectedAegis and SeenCustscene
			/// are not written, so a loaded slot has the constructor's values for them.
			/// </summary>
			public void Write(BinaryWriter writer)
			{
				writer.Write(VERSION);
				writer.Write(LifePoints);
				
				writer.Write(SeenDialogs.Count);
				foreach (var dialog in SeenDialogs) {
					writer.Write(dialog);
				}
				writer.Write(SeenHints.Count);
				foreach (var hint in SeenHints) {
					writer.Write(hint);
				}
				writer.Write(SeenMiniHints.Count);
				foreach (var miniHints in SeenMiniHints) {
					writer.Write(miniHints);
				}
				ChaptersData.Write(writer);
				
				writer.Write(CaughtAnimyths.Count);
				foreach (var animyth in CaughtAnimyths) {
					writer.Write(animyth);
				}
				writer.Write(CaughtKeyObjects.Count);
				foreach (var keyObject in CaughtKeyObjects) {
					writer.Write(keyObject);
				}
				writer.Write(CaughtMemoliths.Count);
				foreach (var memolith in CaughtMemoliths) {
					writer.Write(memolith);
				}
				writer.Write(CaughtMytholiths.Count);
				foreach (var mythololith in CaughtMytholiths) {
					writer.Write(mythololith);
				}
				
				writer.Write(StartedQuests.Count);
				foreach (var pair in StartedQuests) {
					writer.Write(pair.Key);
					pair.Value.Write(writer);
				}
				
				writer.Write(CompletedQuests.Count);
				foreach (var id in CompletedQuests) {
					writer.Write(id);
				}
				
				writer.Write(m_boolVariables.Count);
				foreach (var pair in m_boolVariables) {
					writer.Write(pair.Key);
					writer.Write(pair.Value);
				}
				writer.Write(m_intVariables.Count);
				foreach (var pair in m_intVariables) {
					writer.Write(pair.Key);
					writer.Write(pair.Value);
				}

				writer.Write(CaughtNebulas.Count);
				foreach (var nebula in CaughtNebulas) {
					writer.Write((int)nebula);
				}
				writer.Write(m_equipedNebula.Count);
				foreach (var pair in m_equipedNebula) {
					writer.Write((int)pair.Key);
					writer.Write(pair.Value);
				}
				writer.Write(BraveryNebulaSlot.Length);
				for (int i = 0; i < BraveryNebulaSlot.Length; i++) {
					writer.Write(BraveryNebulaSlot[i]);
				}
				writer.Write(ArdourNebulaSlot.Length);
				for (int i = 0; i < ArdourNebulaSlot.Length; i++) {
					writer.Write(ArdourNebulaSlot[i]);
				}
				writer.Write(FaithNebulaSlot.Length);
				for (int i = 0; i < FaithNebulaSlot.Length; i++) {
					writer.Write(FaithNebulaSlot[i]);
				}

				writer.Write(Time);

				writer.Write(m_currentLevel);
			}

			/// <summary>
			/// Fills the collections the constructor already made, so the defaults remain unless
			/// the stream overrides them. Chapters in the file replace the default entries with the
			/// same key.
			/// </summary>
			public void Read(BinaryReader reader)
			{
				var version = reader.ReadInt32();
				
				LifePoints = reader.ReadInt32();
				
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					SeenDialogs.Add(reader.ReadString());
				}
				// Files of version 1 have no hint sets.
				if (version > 1) {
					count = reader.ReadInt32();
					for (int i = 0; i < count; i++) {
						SeenHints.Add(reader.ReadInt32());
					}
					count = reader.ReadInt32();
					for (int i = 0; i < count; i++) {
						SeenMiniHints.Add(reader.ReadInt32());
					}
				}
				ChaptersData.Read(reader);
				
				count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					CaughtAnimyths.Add(reader.ReadInt32());
				}
				count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					CaughtKeyObjects.Add(reader.ReadInt32());
				}
				count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					CaughtMemoliths.Add(reader.ReadInt32());
				}
				count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					CaughtMytholiths.Add(reader.ReadInt32());
				}
				
				count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					var questId = reader.ReadInt32();
					var info = new QuestInfo();
					info.Read(reader);
					StartedQuests[questId] = info;
				}
				
				count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					var questId = reader.ReadInt32();
					CompletedQuests.Add(questId);
					// The constructor started the first quest, so a completed quest is removed
					// here to undo that default.
					StartedQuests.Remove(questId);
				}
				
				count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					m_boolVariables[reader.ReadString()] = reader.ReadBoolean();
				}
				count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					m_intVariables[reader.ReadString()] = reader.ReadInt32();
				}

				count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					CaughtNebulas.Add((NebulaData.ENabulaGroup)reader.ReadInt32());
				}
				count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					var aegis = (EAegisType)reader.ReadInt32();
					m_equipedNebula[aegis] = reader.ReadInt32();
				}
				count = reader.ReadInt32();
				// Reads at most four values per aegis, bounded by both the stored count and the
				// array length.
				for (int i = 0; i < BraveryNebulaSlot.Length && i < count; i++) {
					BraveryNebulaSlot[i] = reader.ReadInt32();
				}
				count = reader.ReadInt32();
				for (int i = 0; i < ArdourNebulaSlot.Length && i < count; i++) {
					ArdourNebulaSlot[i] = reader.ReadInt32();
				}
				count = reader.ReadInt32();
				for (int i = 0; i < FaithNebulaSlot.Length && i < count; i++) {
					FaithNebulaSlot[i] = reader.ReadInt32();
				}

				Time = reader.ReadUInt32();

				m_currentLevel = reader.ReadInt32();
			}
			
			/// <summary>
			/// Objectives completed so far for one started quest.
			/// </summary>
			public class QuestInfo
			{
				public static int VERSION = 1;

				public QuestInfo()
				{
					CompletedObjectives = new HashSet<int>();
				}
				
				public HashSet<int> CompletedObjectives { get; private set; }
				
				/// <summary>
				/// Copies the set, so a snapshot keeps its own objective progress.
				/// </summary>
				public QuestInfo Clone()
				{
					return new QuestInfo {
						CompletedObjectives = new HashSet<int>(CompletedObjectives)
					};
				}

				public void Write(BinaryWriter writer)
				{
					writer.Write(VERSION);
					writer.Write(CompletedObjectives.Count);
					foreach (var completed in CompletedObjectives) {
						writer.Write(completed);
					}
				}
			
				public void Read(BinaryReader reader)
				{
					var version = reader.ReadInt32();
					var count = reader.ReadInt32();
					for (int i = 0; i < count; i++) {
						CompletedObjectives.Add(reader.ReadInt32());
					}
				}
			}
			
			/// <summary>
			/// Progress per chapter number. Each layer below follows the same Add, Has and Count
			/// pattern.
			/// </summary>
			public class ChapterDataList : Dictionary<int, ChapterData>
			{
				public const int VERSION = 1;

				public ChapterDataList()
				{
				}
				
				public ChapterDataList Clone()
				{
					ChapterDataList ret = new ChapterDataList();
					foreach (var pair in this) {
						ret[pair.Key] = pair.Value.Clone();
					}
					return ret;
				}
				
				public void Write(BinaryWriter writer)
				{
					writer.Write(VERSION);
					
					writer.Write(Count);
					foreach (var pair in this) {
						writer.Write(pair.Key);
						pair.Value.Write(writer);
					}
				}
				
				public void Read(BinaryReader reader)
				{
					var version = reader.ReadInt32();
					
					int length = reader.ReadInt32();
					for (int i = 0; i < length; i++) {
						var chapter = reader.ReadInt32();
						var chapterData = new ChapterData();
						chapterData.Read(reader);
						this[chapter] = chapterData;
					}
				}
				
				/// <summary>
				/// Creates a missing chapter by default. Read-only queries pass false and treat a
				/// missing chapter as empty, so they add no entries.
				/// </summary>
				public ChapterData GetChapterData(int chapter, bool createIfNotExists = true)
				{
					ChapterData data = null;
					if (!TryGetValue(chapter, out data) && createIfNotExists) {
						data = new ChapterData();
						this[chapter] = data;
					}
					return data;
				}
				
				public void AddCaugthMudjin(int chapter, int level, int part, int index)
				{
					var data = GetChapterData(chapter);
					data.AddCaugthMudjins(level, part, index);
				}
				
				public bool HasCaugthMudjin(int chapter, int level, int part, int index)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.HasCaughtMudjin(level, part, index);
					}
					return false;
				}
				
				public int GetCaughtMudjinsCount()
				{
					int count = 0;
					foreach (var pair in this) {
						count += pair.Value.GetCaughtMudjinsCount();
					}
					return count;
				}
				
				public int GetCaughtMudjinsCount(int chapter)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetCaughtMudjinsCount();
					}
					return 0;
				}
				
				public int GetCaughtMudjinsCount(int chapter, int level)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetCaughtMudjinsCount(level);
					}
					return 0;
				}
				
				public int GetCaughtMudjinsCount(int chapter, int level, int part)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetCaughtMudjinsCount(level, part);
					}
					return 0;
				}
				
				public void AddNagito(int chapter, int level, int part, int index)
				{
					var data = GetChapterData(chapter);
					data.AddNagito(level, part, index);
				}
				
				public bool HasCaughtNagito(int chapter, int level, int part, int index)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.HasCaughtNagito(level, part, index);
					}
					return false;
				}
				
				public int GetNagitosCount()
				{
					int count = 0;
					foreach (var pair in this) {
						var chapterData = pair.Value;
						count += chapterData.GetNagitosCount();
					}
					return count;
				}
				
				public int GetNagitosCount(int chapter)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetNagitosCount();
					}
					return 0;
				}
				
				public int GetNagitosCount(int chapter, int level)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetNagitosCount(level);
					}
					return 0;
				}
				
				public int GetNagitosCount(int chapter, int level, int part)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetNagitosCount(level, part);
					}
					return 0;
				}
				
				public void AddLutanite(int chapter, int level, int part, int index)
				{
					var data = GetChapterData(chapter);
					data.AddLutanite(level, part, index);
				}
				
				public bool HasCaughtLutanite(int chapter, int level, int part, int index)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.HasCaughtLutanite(level, part, index);
					}
					return false;
				}
				
				public int GetLutanitesCount()
				{
					int count = 0;
					foreach (var pair in this) {
						var chapterData = pair.Value;
						count += chapterData.GetLutanitesCount();
					}
					return count;
				}
				
				public int GetLutanitesCount(int chapter)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetLutanitesCount();
					}
					return 0;
				}
				
				public int GetLutanitesCount(int chapter, int level)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetLutanitesCount(level);
					}
					return 0;
				}
				
				public int GetLutanitesCount(int chapter, int level, int part)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetLutanitesCount(level, part);
					}
					return 0;
				}
				
				public void AddLutaniteFragment(int chapter, int level, int part, int index)
				{
					var data = GetChapterData(chapter);
					data.AddLutaniteFragment(level, part, index);
				}
				
				public bool HasCaughtLutaniteFragment(int chapter, int level, int part, int index)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.HasCaughtLutaniteFragments(level, part, index);
					}
					return false;
				}
				
				/// <summary>
				/// The mudjin conversion is done per chapter, so 30 mudjins in one chapter and 20
				/// in another add 1, not 2. Each lutanite adds 4.
				/// </summary>
				public int GetLutaniteFragmentsCount(bool includeMudjins, bool includeLunatites)
				{
					int count = 0;
					foreach (var pair in this) {
						var chapterData = pair.Value;

						count += chapterData.GetLutaniteFragmentsCount();
						if (includeMudjins) {
							count += chapterData.GetCaughtMudjinsCount()/25;
						}
						if (includeLunatites) {
							count += chapterData.GetLutanitesCount()*4;
						}
					}
					return count;
				}
				
				public int GetLutaniteFragmentsCount(int chapter)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetLutaniteFragmentsCount();
					}
					return 0;
				}
				
				public int GetLutaniteFragmentsCount(int chapter, int level)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetLutaniteFragmentsCount(level);
					}
					return 0;
				}
				
				public int GetLutaniteFragmentsCount(int chapter, int level, int part)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.GetLutaniteFragmentsCount(level, part);
					}
					return 0;
				}
				
				public void VisitLevel(int chapter, int level, int part)
				{
					var data = GetChapterData(chapter);
					data.VisitLevel(level, part);
				}

				public bool HasVisitedLevel(int chapter, int level, int part)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.HasVisitedLevel(level, part);
					}
					return false;
				}
				
				public void UnlockLevel(int chapter, int level)
				{
					var data = GetChapterData(chapter);
					data.UnlockLevel(level);
				}
				
				public bool HasUnlockedLevel(int chapter, int level)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.HasUnlockedLevel(level);
					}
					return false;
				}

				public bool IsNewlyUnlocked(int chapter, int level)
				{
					var data = GetChapterData(chapter, false);
					if (data != null) {
						return data.IsNewlyUnlocked(level);
					}
					return false;
				}
				public void ClearNewlyUnlocked(int chapter, int level)
				{
					var data = GetChapterData(chapter);
					data.ClearNewlyUnlocked(level);
				}
			}
			/// <summary>
			/// Progress per level number within one chapter.
			/// </summary>
			public class ChapterData
			{
				public const int VERSION = 1;

				/// <summary>
				/// Levels appear here when first written to or read from the file.
				/// </summary>
				private Dictionary<int, LevelData> m_levelsData = new Dictionary<int, LevelData>();

				public ChapterData()
				{
				}

				public Dictionary<int, LevelData> LevelsData {
					get {
						return m_levelsData;
					}
				}

				public ChapterData Clone()
				{
					var ret = new ChapterData();
					foreach (var level in m_levelsData) {
						ret.m_levelsData[level.Key] = level.Value.Clone();
					}
					return ret;
				}

				public void Write(BinaryWriter writer)
				{
					writer.Write(VERSION);

					writer.Write(m_levelsData.Count);
					foreach (var pair in m_levelsData) {
						writer.Write(pair.Key);
						pair.Value.Write(writer);
					}
				}

				public void Read(BinaryReader reader)
				{
					reader.ReadInt32();
					
					int length = reader.ReadInt32();
					for (int i = 0; i < length; i++) {
						var level = reader.ReadInt32();
						var levelData = new LevelData();
						levelData.Read(reader);
						m_levelsData[level] = levelData;
					}
				}
				
				/// <summary>
				/// Same create-or-query rule as GetChapterData.
				/// </summary>
				public LevelData GetLevelData(int level, bool createIfNotExists = true)
				{
					LevelData data = null;
					if (!m_levelsData.TryGetValue(level, out data) && createIfNotExists) {
						data = new LevelData();
						m_levelsData[level] = data;
					}
					return data;
				}
				
				public void AddCaugthMudjins(int level, int part, int index)
				{
					var data = GetLevelData(level);
					data.AddCaugthMudjins(part, index);
				}
				
				public bool HasCaughtMudjin(int level, int part, int index)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.HasCaughtMudjins(part, index);
					}
					return false;
				}
				
				public int GetCaughtMudjinsCount()
				{
					int ret = 0;
					foreach (var pair in m_levelsData) {
						ret += pair.Value.GetCaughtMudjinsCount();
					}
					return ret;
				}
				
				public int GetCaughtMudjinsCount(int level)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.GetCaughtMudjinsCount();
					}
					return 0;
				}
				
				public int GetCaughtMudjinsCount(int level, int part)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.GetCaughtMudjinsCount(part);
					}
					return 0;
				}
				
				public void AddNagito(int level, int part, int index)
				{
					var data = GetLevelData(level);
					data.AddNagito(part, index);
				}
				
				public bool HasCaughtNagito(int level, int part, int index)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.HasCaughtNagito(part, index);
					}
					return false;
				}
				
				public int GetNagitosCount()
				{
					int ret = 0;
					foreach (var pair in m_levelsData) {
						ret += pair.Value.GetNagitosCount();
					}
					return ret;
				}
				
				public int GetNagitosCount(int level)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.GetNagitosCount();
					}
					return 0;
				}
				
				public int GetNagitosCount(int level, int part)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.GetNagitosCount(part);
					}
					return 0;
				}
				
				public void AddLutanite(int level, int part, int index)
				{
					var data = GetLevelData(level);
					data.AddLutanite(part, index);
				}
				
				public bool HasCaughtLutanite(int level, int part, int index)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.HasCaughtLutanite(part, index);
					}
					return false;
				}
				
				public int GetLutanitesCount()
				{
					int ret = 0;
					foreach (var pair in m_levelsData) {
						ret += pair.Value.GetLutanitesCount();
					}
					return ret;
				}
				
				public int GetLutanitesCount(int level)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.GetLutanitesCount();
					}
					return 0;
				}
				
				public int GetLutanitesCount(int level, int part)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.GetLutanitesCount(part);
					}
					return 0;
				}
				
				public void AddLutaniteFragment(int level, int part, int index)
				{
					var data = GetLevelData(level);
					data.AddLutaniteFragment(part, index);
				}
				
				public bool HasCaughtLutaniteFragments(int level, int part, int index)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.HasCaughtLutaniteFragment(part, index);
					}
					return false;
				}
				
				public int GetLutaniteFragmentsCount()
				{
					int ret = 0;
					foreach (var pair in m_levelsData) {
						ret += pair.Value.GetLutaniteFragmentsCount();
					}
					return ret;
				}
				
				public int GetLutaniteFragmentsCount(int level)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.GetLutaniteFragmentsCount();
					}
					return 0;
				}
				
				public int GetLutaniteFragmentsCount(int level, int part)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.GetLutaniteFragmentsCount(part);
					}
					return 0;
				}
				
				public void VisitLevel(int level, int part)
				{
					var data = GetLevelData(level);
					data.VisitPart(part);
				}

				public bool HasVisitedLevel(int level, int part)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.HasVisitedPart(part);
					}
					return false;
				}
				
				/// <summary>
				/// Creates the level if needed; NewlyUnlocked stays at its current value.
				/// </summary>
				public void UnlockLevel(int level)
				{
					var data = GetLevelData(level);
					data.IsUnlocked = true;
				}
				
				public bool HasUnlockedLevel(int level)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.IsUnlocked;
					}
					return false;
				}

				public bool IsNewlyUnlocked(int level)
				{
					var data = GetLevelData(level, false);
					if (data != null) {
						return data.NewlyUnlocked;
					}
					return false;
				}
				public void ClearNewlyUnlocked(int level)
				{
					var data = GetLevelData(level);
					data.NewlyUnlocked = false;
				}

				/// <summary>
				/// Progress, unlock state and time trial data for one level. Read branches on
				/// VERSION to accept older files.
				/// </summary>
				public class LevelData
				{
					public const int VERSION = 4;

					private Dictionary<int, LevelPartData> m_partsData = new Dictionary<int, LevelPartData>();
					public bool IsUnlocked;
					/// <summary>
					/// Starts true, so any level entry created by a visit, loot or unlock counts as
					/// newly unlocked until ClearNewlyUnlocked.
					/// </summary>
					public bool NewlyUnlocked = true;

					/// <summary>
					/// Best times, kept sorted and at most three long by the level end handler.
					/// </summary>
					public List<int> TimeTrialTimes = new List<int>();
					public List<TimeManager.GhostPositionInfo> TimeTrialGhost = new List<TimeManager.GhostPositionInfo>();

					public LevelData()
					{
					}

					public Dictionary<int, LevelPartData> PartsData {
						get {
							return m_partsData;
						}
					}

					public LevelData Clone()
					{
						var ret = new LevelData();
						foreach (var part in m_partsData) {
							ret.m_partsData[part.Key] = part.Value.Clone();
						}
						ret.IsUnlocked = IsUnlocked;
						ret.NewlyUnlocked = NewlyUnlocked;

						ret.TimeTrialTimes = new List<int>(TimeTrialTimes);
						ret.TimeTrialGhost = new List<TimeManager.GhostPositionInfo>(TimeTrialGhost);
						return ret;
					}

					/// <summary>
					/// Layout: version, both flags, parts, times, then each ghost sample as time,
					/// x, y and part.
					/// </summary>
					public void Write(BinaryWriter writer)
					{
						writer.Write(VERSION);

						writer.Write(IsUnlocked);
						writer.Write(NewlyUnlocked);

						writer.Write(m_partsData.Count);
						foreach (var pair in m_partsData) {
							writer.Write(pair.Key);
							pair.Value.Write(writer);
						}

						writer.Write(TimeTrialTimes.Count);
						foreach (var time in TimeTrialTimes) {
							writer.Write(time);
						}

						writer.Write(TimeTrialGhost.Count);
						foreach (var ghost in TimeTrialGhost) {
							writer.Write(ghost.Time);
							writer.Write(ghost.Position.x);
							writer.Write(ghost.Position.y);
							writer.Write(ghost.Part);
						}
					}

					/// <summary>
					/// Times exist from version 2, ghosts from version 3, and the ghost part from
					/// version 4; older ghosts get part 1.
					/// </summary>
					public void Read(BinaryReader reader)
					{
						var version = reader.ReadInt32();

						IsUnlocked = reader.ReadBoolean();
						NewlyUnlocked = reader.ReadBoolean();

						int length = reader.ReadInt32();
						for (int i = 0; i < length; i++) {
							var part = reader.ReadInt32();
							var partData = new LevelPartData();
							partData.Read(reader);
							m_partsData[part] = partData;
						}


						if (version > 1) {
							var timeTrialTimesLength = reader.ReadInt32();
							for (int i = 0; i < timeTrialTimesLength; i++) {
								var time = reader.ReadInt32();
								TimeTrialTimes.Add(time);
							}
						}

						if (version > 2) {
							var ghostCount = reader.ReadInt32();
							for (int i = 0; i < ghostCount; i++) {
								// C# evaluates arguments left to right, so time, x, y and part are
								// read in the order Write stored them.
								TimeTrialGhost.Add(new TimeManager.GhostPositionInfo(reader.ReadSingle(), new Vector2(reader.ReadSingle(), reader.ReadSingle()), (version > 3) ? reader.ReadInt32() : 1));
							}
						}
					}

					/// <summary>
					/// Same create-or-query rule as the chapter and level getters.
					/// </summary>
					public LevelPartData GetLevelPartData(int part, bool createIfNotExists = true)
					{
						LevelPartData data = null;
						if (!m_partsData.TryGetValue(part, out data) && createIfNotExists) {
							data = new LevelPartData();
							m_partsData[part] = data;
						}
						return data;
					}

					public void AddCaugthMudjins(int part, int index)
					{
						var data = GetLevelPartData(part);
						data.CaugthMudjins.Add(index);
					}

					public bool HasCaughtMudjins(int part, int index)
					{
						var data = GetLevelPartData(part, false);
						if (data != null) {
							return data.CaugthMudjins.Contains(index);
						}
						return false;
					}

					public int GetCaughtMudjinsCount()
					{
						int ret = 0;
						foreach (var pair in m_partsData) {
							ret += pair.Value.CaugthMudjins.Count;
						}
						return ret;
					}
					
					public int GetCaughtMudjinsCount(int part)
					{
						var data = GetLevelPartData(part, false);
						if (data != null) {
							return data.CaugthMudjins.Count;
						}
						return 0;
					}

					public void AddNagito(int part, int index)
					{
						var data = GetLevelPartData(part);
						data.CaughtNagitos.Add(index);
					}
					
					public bool HasCaughtNagito(int part, int index)
					{
						var data = GetLevelPartData(part, false);
						if (data != null) {
							return data.CaughtNagitos.Contains(index);
						}
						return false;
					}
					
					public int GetNagitosCount()
					{
						int ret = 0;
						foreach (var pair in m_partsData) {
							ret += pair.Value.CaughtNagitos.Count;
						}
						return ret;
					}

					public int GetNagitosCount(int part)
					{
						var data = GetLevelPartData(part, false);
						if (data != null) {
							return data.CaughtNagitos.Count;
						}
						return 0;
					}

					public void AddLutanite(int part, int index)
					{
						var data = GetLevelPartData(part);
						data.CaughtLutanites.Add(index);
					}
					
					public bool HasCaughtLutanite(int part, int index)
					{
						var data = GetLevelPartData(part, false);
						if (data != null) {
							return data.CaughtLutanites.Contains(index);
						}
						return false;
					}
					
					public int GetLutanitesCount()
					{
						int ret = 0;
						foreach (var pair in m_partsData) {
							ret += pair.Value.CaughtLutanites.Count;
						}
						return ret;
					}
					
					public int GetLutanitesCount(int part)
					{
						var data = GetLevelPartData(part, false);
						if (data != null) {
							return data.CaughtLutanites.Count;
						}
						return 0;
					}

					public void AddLutaniteFragment(int part, int index)
					{
						var data = GetLevelPartData(part);
						data.CaughtLutanitesFragments.Add(index);
					}
					
					public bool HasCaughtLutaniteFragment(int part, int index)
					{
						var data = GetLevelPartData(part, false);
						if (data != null) {
							return data.CaughtLutanitesFragments.Contains(index);
						}
						return false;
					}
					
					public int GetLutaniteFragmentsCount()
					{
						int ret = 0;
						foreach (var pair in m_partsData) {
							ret += pair.Value.CaughtLutanitesFragments.Count;
						}
						return ret;
					}
					
					public int GetLutaniteFragmentsCount(int part)
					{
						var data = GetLevelPartData(part, false);
						if (data != null) {
							return data.CaughtLutanitesFragments.Count;
						}
						return 0;
					}

					public void VisitPart(int part)
					{
						var data = GetLevelPartData(part);
						data.Visited = true;
					}

					public bool HasVisitedPart(int part)
					{
						var data = GetLevelPartData(part, false);
						if (data != null) {
							return data.Visited;
						}
						return false;
					}

					/// <summary>
					/// Indices of collected items in one part, per kind, plus whether the part was
					/// visited.
					/// </summary>
					public class LevelPartData
					{
						public const int VERSION = 1;
						
						private HashSet<int> m_caugthMudjins = new HashSet<int>();
						private HashSet<int> m_caughtNagitos = new HashSet<int>();
						private HashSet<int> m_caughtLutanites = new HashSet<int>();
						private HashSet<int> m_caughtLutanitesFragments = new HashSet<int>();
						
						public bool Visited;
						
						public LevelPartData()
						{
						}
						
						public HashSet<int> CaugthMudjins {
							get {
								return m_caugthMudjins;
							}
							private set {
								m_caugthMudjins = value;
							}
						}
						
						public HashSet<int> CaughtNagitos {
							get {
								return m_caughtNagitos;
							}
							private set {
								m_caughtNagitos = value;
							}
						}

						
						public HashSet<int> CaughtLutanites {
							get {
								return m_caughtLutanites;
							}
							private set {
								m_caughtLutanites = value;
							}
						}
						
						public HashSet<int> CaughtLutanitesFragments {
							get {
								return m_caughtLutanitesFragments;
							}
							private set {
								m_caughtLutanitesFragments = value;
							}
						}
						
						/// <summary>
						/// Copies each set through the private setters, so the clone shares no sets
						/// with this object.
						/// </summary>
						public LevelPartData Clone()
						{
							return new LevelPartData() {
								Visited = Visited,
								CaugthMudjins = new HashSet<int>(CaugthMudjins),
								CaughtNagitos = new HashSet<int>(CaughtNagitos),
								CaughtLutanites = new HashSet<int>(CaughtLutanites),
								CaughtLutanitesFragments = new HashSet<int>(CaughtLutanitesFragments)
							};
						}
						
						public void Write(BinaryWriter writer)
						{
							writer.Write(VERSION);
							
							writer.Write(Visited);
							
							writer.Write(CaugthMudjins.Count);
							foreach (var mudjin in CaugthMudjins) {
								writer.Write(mudjin);
							}
							writer.Write(CaughtNagitos.Count);
							foreach (var nagito in CaughtNagitos) {
								writer.Write(nagito);
							}
							writer.Write(CaughtLutanites.Count);
							foreach (var lutanite in CaughtLutanites) {
								writer.Write(lutanite);
							}
							writer.Write(CaughtLutanitesFragments.Count);
							foreach (var fragment in CaughtLutanitesFragments) {
								writer.Write(fragment);
							}
						}
						
						/// <summary>
						/// Adds to the sets made by the field initializers; Write must use the same
						/// order.
						/// </summary>
						public void Read(BinaryReader reader)
						{
							var version = reader.ReadInt32();
							
							Visited = reader.ReadBoolean();
							
							int length = reader.ReadInt32();
							for (int i = 0; i < length; i++) {
								CaugthMudjins.Add(reader.ReadInt32());
							}
							length = reader.ReadInt32();
							for (int i = 0; i < length; i++) {
								CaughtNagitos.Add(reader.ReadInt32());
							}
							length = reader.ReadInt32();
							for (int i = 0; i < length; i++) {
								CaughtLutanites.Add(reader.ReadInt32());
							}
							length = reader.ReadInt32();
							for (int i = 0; i < length; i++) {
								CaughtLutanitesFragments.Add(reader.ReadInt32());
							}
						}
					}
				}
			}
		}
	}
}
