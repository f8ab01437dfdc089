/*
 * Runs one level's frame loop and lifecycle. Game elements register into per-phase lists according
 * to their Has flags. Update runs the pre-run, physics and run phases and then the action manager;
 * LateUpdate moves the cameras, runs the late-run phase and then the dialog manager. Start
 * subscribes dispatcher handlers that track pause state, the last checkpoint, and level start and
 * end. The level-end handler picks NextScene and EntryPoint, and the level-change handler then
 * loads that scene. Static fields carry the forced entry point and the time-trial state across
 * scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

using Pankapu.Helper;

namespace Pankapu
{
	/// <summary>Define a basic container scripting class for all the game.</summary>
	public class GameManager : InSceneSingleton<GameManager>
	{
		/// <summary>
		/// Bit flags of the pause kinds now active. The pause-start handler ORs a type in and the
		/// pause-end handler clears only that bit, so IsPaused stays true while any kind remains.
		/// </summary>
		[System.NonSerialized]
		public EPauseType PauseEnabled = EPauseType.None;
		public bool IsPaused { get { return PauseEnabled != EPauseType.None; } }
		
		/// <summary>
		/// Static, so the mode outlives scene loads. The level-change handler clears it once a
		/// level is finished normally.
		/// </summary>
		public static bool TimeTrialEnabled { get; set; }
		public static ChapterData.LevelData.TimeTrialData TimeTrialInfo { get; set; }
		
		/// <summary>
		/// Shown and hidden in place of the additive book menu scene when pausing in time-trial
		/// mode.
		/// </summary>
		public GameObject TimeTrialPause;
		
		/// <summary>Call the PreRun function for each elements of its list.</summary>
		private int						m_preRunElementsCount = 0;
		/// <summary>
		/// Each count mirrors its list's length. Update and LateUpdate loop up to the count rather
		/// than List.Count, so AddElement and RemoveElement must always change list and count
		/// together.
		/// </summary>
		private int						m_physicPreRunElementsCount = 0;
		private int						m_physicRunElementsCount = 0;
		private int						m_runElementsCount = 0;
		private int						m_lateRunElementsCount = 0;
		private List<GameElement>		m_preRunElements = new List<GameElement>();
		private List<GameElement>		m_physicPreRunElements = new List<GameElement>();
		private List<GameElement>		m_physicRunElements = new List<GameElement>();
		private List<GameElement>		m_runElements = new List<GameElement>();
		private List<GameElement>		m_lateRunElements = new List<GameElement>();
		private List<GameCamera>		m_cameras = new List<GameCamera>(); 

		/// <summary>Add and remove game elements from the list.</summary>
		public void AddElement(GameElement element)
		{
			// An element joins every phase list whose flag it sets. For example, one with HasRun
			// and HasLateRun is called in both Update and LateUpdate.
			if (element.HasPreRun)
			{
				m_preRunElements.Add(element);
				m_preRunElementsCount++;
			}
			if (element.HasPhysicPreRun)
			{
				m_physicPreRunElements.Add(element);
				m_physicPreRunElementsCount++;
			}
			if (element.HasPhysicRun)
			{
				m_physicRunElements.Add(element);
				m_physicRunElementsCount++;
			}
			if (element.HasRun)
			{
				m_runElements.Add(element);
				m_runElementsCount++;
			}
			if (element.HasLateRun)
			{
				m_lateRunElements.Add(element);
				m_lateRunElementsCount++;
			}
		}
		/// <summary>
		/// A count drops only when Remove actually found the element, so a double removal or
		/// removing an unregistered element leaves the counts intact. Lists may already be null
		/// after OnDestroy, which is why each is checked first.
		/// </summary>
		public void RemoveElement(GameElement element)
		{
			if (element.HasPreRun && m_preRunElements != null && m_preRunElements.Remove(element)) m_preRunElementsCount--;
			if (element.HasPhysicPreRun && m_physicPreRunElements != null && m_physicPreRunElements.Remove(element)) m_physicPreRunElementsCount--;
			if (element.HasPhysicRun && m_physicRunElements != null && m_physicRunElements.Remove(element)) m_physicRunElementsCount--;
			if (element.HasRun && m_runElements != null && m_runElements.Remove(element)) m_runElementsCount--;
			if (element.HasLateRun && m_lateRunElements != null && m_lateRunElements.Remove(element)) m_lateRunElementsCount--;
		}

		/// <summary>Return the name of the next scene to load at the end of the level.</summary>
		public string NextScene { get; protected set; }
		/// <summary>Return the entry point index of the current level.</summary>
		public int EntryPoint { get; protected set; }
		/// <summary>
		/// Entry point for the next scene, set by a level end that forces one. Start copies it into
		/// EntryPoint and resets it to -1, so it applies to a single load only.
		/// </summary>
		public static int ForcedEntryPoint = -1;
		/// <summary>Return what was the reason of the end of the level.</summary>
		public ELevelEndReason LevelEndReason { get; protected set; }
		public ELevelEndType LevelEndType { get; protected set; }

		/// <summary>Return the last check point reach by the character in the current level.</summary>
		public Checkpoint LastCheckPoint { get; protected set; }
		/// <summary>True if the level has started, false otherwise.</summary>
		public bool LevelHasStarted { get; private set; }

		/// <summary>Return the main character.</summary>
		public IMainCharacter MainCharacter { get; set; }
		/// <summary>
		/// Optional override for what enemies aim at. When it is null, EnemyTarget falls back to
		/// the main character cast to Actor, which is null if the character is not an Actor.
		/// </summary>
		private Actor m_enemyTarget;
		public Actor EnemyTarget
		{
			get { return m_enemyTarget != null? m_enemyTarget: (MainCharacter as Actor); }
			set { m_enemyTarget = value; }
		}

		/// <summary>Lookup in each camera to find if one is the main camera.</summary>
		private void lookupMainCamera()
		{
			// Reset first so that, when no registered camera wraps Camera.main, MainCamera ends up
			// null rather than stale. The first match in the list wins.
			MainCamera = null;
			if (m_cameras != null)
			{
				for (int i = 0; i < m_cameras.Count; i++)
				{
					GameCamera c = m_cameras[i];
					if (c.Camera == Camera.main)
					{
						MainCamera = c;
						break;
					}
				}
			}
		}
		/// <summary>Register the camera to the game manager and than try to define if it is the main camera.</summary>
		public void AddCamera(GameCamera camera)
		{
			m_cameras.Add(camera);
			lookupMainCamera();
		}
		/// <summary>Unregister the camera from the game manager.</summary>
		public void RemoveCamera(GameCamera camera)
		{
			if (m_cameras != null) m_cameras.Remove(camera);
			// The list is rescanned only when the removed camera was the main one.
			if (camera == MainCamera)
				lookupMainCamera();
		}
		/// <summary>Return the game camera of the game.</summary>
		public GameCamera MainCamera { get; private set; }

		#region Level indexes
		/// <summary>
		/// Reading any of the three indexes triggers the lazy parse of the active scene name. The
		/// setters write the backing field directly.
		/// </summary>
		public int Chapter { get { computeLevelIndexes(); return m_chapter; } private set { m_chapter = value; } }
		public int Level { get { computeLevelIndexes(); return m_level; } private set { m_level = value; } }
		public int Part { get { computeLevelIndexes(); return m_part; } private set { m_part = value; } }

		private int m_chapter;
		private int m_level;
		private int m_part;
		private int m_nextPart;
		private bool m_levelIndexesNeedUpdate = true;

		/// <summary>
		/// Parses chapter, level and part once. The flag is cleared even when the name fails to
		/// parse, so the warning is logged only once per manager.
		/// </summary>
		private void computeLevelIndexes()
		{
			if (m_levelIndexesNeedUpdate)
			{
				if (!SceneHelper.GetLevelIndexesFromActiveScene(out m_chapter, out m_level, out m_part))
                {
					Debug.LogWarning("Incorrect scene name.");
				}
				m_levelIndexesNeedUpdate = false;
			}
		}

		#endregion

		/// <summary>Load the player preferences on awake.</summary>
		public override void AwakeImpl()
		{
			PlayerPreferences.Singleton.Load();
		}

		protected override void OnDestroy()
		{
			// Remove event listeners.
			if(s_singleton == this)
            {
				GameDataManager.Singleton.RemoveListeners();
				EventDispatcher.Singleton.removeEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Indicator, OnPauseStartEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Indicator, OnPauseEndEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.CheckpointActivate, EventDispatcher.EPriority.Condition, OnCheckpointActivateEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.LevelChange, EventDispatcher.EPriority.Condition, OnLevelChangeEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Modifier, onLevelStartEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Indicator, onLevelStartEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Condition, onLevelStartEventHandler);
				EventDispatcher.Singleton.removeEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Indicator, OnLevelEndEventHandler);

				m_pauseAction = null;

			
				// Clear height caches.
				ColliderUtils.ClearCache();
				ShadowProjection.ClearCache();
			}
		
			// The lists are nulled here, which is why RemoveElement and RemoveCamera check for
			// null when elements are torn down after the manager.
			TimeTrialPause = null;
			m_preRunElements = null;
			m_physicPreRunElements = null;
			m_physicRunElements = null;
			m_runElements = null;
			m_lateRunElements = null;
			m_cameras = null;
			MainCamera = null;
			LastCheckPoint = null;
			MainCharacter = null;
			m_enemyTarget = null;
			
			base.OnDestroy();
        }

		/// <summary>Initialize various variable and subscribe some events.</summary>
		void Start()
		{
			LevelEndReason = ELevelEndReason.EndReached;
			LevelEndType = ELevelEndType.EndLevel;

			EntryPoint = ForcedEntryPoint;
			ForcedEntryPoint = -1;

			GameDataManager.Singleton.AddListeners();
			EventDispatcher.Singleton.addEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Indicator, OnPauseStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Indicator, OnPauseEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.CheckpointActivate, EventDispatcher.EPriority.Condition, OnCheckpointActivateEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelChange, EventDispatcher.EPriority.Condition, OnLevelChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Modifier, onLevelStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Indicator, onLevelStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Condition, onLevelStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Indicator, OnLevelEndEventHandler);

			// One reusable action of type Pause, started each time the pause input is pressed and
			// allowed.
			m_pauseAction = new PauseAction();
			m_pauseAction.PauseType = EPauseType.Pause;
		}

		/// <summary>
		/// Pause-start events handled minus pause-end events handled.
		/// </summary>
		private int m_pauseCount = 0;
		private PauseAction m_pauseAction = null;

		/// <summary>
		/// True from the level-start Condition pass until the level-end Indicator pass, so pause
		/// input is ignored between levels.
		/// </summary>
		private bool m_pauseAuthorized = false;

        private void startPauseAction()
		{
			// Requires no pause already in progress, so pressing pause while paused does not start
			// a second one.
			if(m_pauseAuthorized && m_pauseCount == 0)
            {
				m_pauseAction.Start();
			}
		}

		/// <summary>Run the background elements</summary>
		void Update()
		{
			// Pause input is read before any element runs this frame.
			if(PlayerPreferences.InterfaceInput.Pause.WasPressed)
            {
				startPauseAction();
			}

			// Elements that are not playing stay registered but are skipped.
			for (int i = 0; i < m_preRunElementsCount; i++)
			{
				GameElement e = m_preRunElements[i];
				if (e.IsPlaying) e.PreRun();
			}
			for (int i = 0; i < m_physicPreRunElementsCount; i++)
			{
				GameElement e = m_physicPreRunElements[i];
				if (e.IsPlaying) e.PhysicPreRun();
			}
			for (int i = 0; i < m_physicRunElementsCount; i++)
			{
				GameElement e = m_physicRunElements[i];
				if (e.IsPlaying) e.PhysicRun();
			}
			for (int i = 0; i < m_runElementsCount; i++)
			{
				GameElement e = m_runElements[i];
				if (e.IsPlaying) e.Run();
			}

			// Queued actions run after all element phases of the frame.
			ActionManager.Singleton.Run();
		}

		/// <summary>Run the foreground elements</summary>
		void LateUpdate()
		{
			// Cameras move before the late-run elements, so late-run code sees this frame's camera
			// position.
			int cameraCount = m_cameras.Count;
			for (int i = 0; i < cameraCount; i++)
			{
				GameCamera c = m_cameras[i];
				if (c.IsPlaying) m_cameras[i].UpdatePosition();
			}
			for (int i = 0; i < m_lateRunElementsCount; i++)
			{
				GameElement e = m_lateRunElements[i];
				if (e.IsPlaying) e.LateRun();
			}
			InGameDialogManager.Singleton.LateRun();
		}
		
		/// <summary>Called when a pause start event is handled.</summary>
		private void OnPauseStartEventHandler(PankapuEventArgs args)
		{
			PauseStartEvent pauseStartEvent = args.Event as PauseStartEvent;
			switch (args.Priority)
			{
			case EventDispatcher.EPriority.Indicator:
				PauseEnabled |= pauseStartEvent.PauseType;
				m_pauseCount++;
				// Only the plain Pause type opens a menu. Other pause kinds just set their flag
				// and bump the count.
				if(pauseStartEvent.PauseType == EPauseType.Pause)
                {
					if (!TimeTrialEnabled)
					{
						BookMenu.PauseAction = pauseStartEvent.Action;
						// A FirstPage of zero means no page was requested, so the inventory page
						// is shown.
						if (pauseStartEvent.FirstPage == 0)
						{
							BookMenu.DefaultPage = BookMenuPage.EIdentifier.Inventory;
						}
						else
						{
							BookMenu.DefaultPage = pauseStartEvent.FirstPage;
						}
						// Loaded additively on top of the running level rather than replacing it.
						SceneManager.LoadScene("BookMenu", LoadSceneMode.Additive);
					}
					else
					{
						TimeTrialPauseMenu.PauseAction = pauseStartEvent.Action;
						TimeTrialPause.SetActive(true);
					}
				}
				break;
			}
		}
		/// <summary>Called when a pause end event is handled.</summary>
		private void OnPauseEndEventHandler(PankapuEventArgs args)
		{
			PauseEndEvent pauseEndEvent = args.Event as PauseEndEvent;
			switch (args.Priority)
			{
			case EventDispatcher.EPriority.Indicator:
				// Clears only this type's bit, so other active pause kinds keep IsPaused true.
				PauseEnabled &= ~pauseEndEvent.PauseType;
				m_pauseCount--;
				if (pauseEndEvent.PauseType == EPauseType.Pause)
				{
					if (!TimeTrialEnabled)
					{
						SceneManager.UnloadSceneAsync("BookMenu");
					}
					else
					{
						TimeTrialPause.SetActive(false);
					}
				}
				break;
			}
		}

		/// <summary>Called when a check point is reached.</summary>
		private void OnCheckpointActivateEventHandler(PankapuEventArgs args)
		{
			CheckpointActivateEvent checkpointActivateEvent = args.Event as CheckpointActivateEvent;
			switch (args.Priority)
			{
			case EventDispatcher.EPriority.Condition:
				LastCheckPoint = checkpointActivateEvent.Checkpoint;
				break;
			}
		}

		/// <summary>Called when the level need to change.</summary>
		private void OnLevelChangeEventHandler(PankapuEventArgs args)
		{
			switch (args.Priority)
			{
			case EventDispatcher.EPriority.Condition:
			{
				// Clear all remaining action.
				ActionManager.Singleton.ClearActions();

				// Clear height caches.
				ColliderUtils.ClearCache();
				ShadowProjection.ClearCache();

				// If the level has been finished, load the next scene synchrounously, else, load it
				// with the loading screen.
				bool synchrounous = LevelEndReason == ELevelEndReason.EndReached && LevelEndType == ELevelEndType.EndLevel;
				// If the player is dying, and time trial mode is enabled, restart synchronously also.
				Loading.LoadScene(InSceneSingleton<GameManager>.Singleton.NextScene, LoadSceneMode.Single, synchrounous || (LevelEndReason == ELevelEndReason.Death && TimeTrialEnabled), true);
				// Stays false until the next scene's level-start Indicator pass.
				LevelHasStarted = false;
				// A finished level ends the time trial. A time-trial death keeps it on, so the
				// restart stays in that mode.
				if (synchrounous) TimeTrialEnabled = false;
				// Applies the part number the level-end handler stored for an end-of-part
				// transition.
				if (LevelEndType == ELevelEndType.EndPartLevel)
				{
					Part = m_nextPart;
				}
			}
			break;
			}
		}
		
		/// <summary>Called when the level has started.</summary>
		private void onLevelStartEventHandler(PankapuEventArgs args)
		{
			switch (args.Priority)
			{
			// Picks the spawn checkpoint: the one whose Index equals EntryPoint, else the one
			// marked Default. Later checkpoints in the array win ties. For example, EntryPoint -1
			// with no checkpoint indexed -1 gives the default one, or null if none is marked.
			case EventDispatcher.EPriority.Modifier:
			{
				LevelStartEvent levelStartEvent = args.Event as LevelStartEvent;
				levelStartEvent.RespawnFromDeath = (LevelEndReason == ELevelEndReason.Death);

				Checkpoint checkpoint = null;
				Checkpoint defualtCheck = null;
				Checkpoint[] checks = FindObjectsOfType<Checkpoint>();
				for (int i = 0; i < checks.Length; i++)
				{
					if (checks[i].Index == EntryPoint) checkpoint = checks[i];
					if (checks[i].Default) defualtCheck = checks[i];
				}
				if (checkpoint == null) checkpoint = defualtCheck;
				levelStartEvent.Checkpoint = checkpoint;
			}
			break;
			// Reads the checkpoint chosen in the Modifier pass, so that pass must already have
			// filled it. EntryPoint then holds the index actually used.
			case EventDispatcher.EPriority.Indicator:
			{
				LevelStartEvent levelStartEvent = args.Event as LevelStartEvent;
				EntryPoint = levelStartEvent.Checkpoint.Index;
				LevelHasStarted = true;
			}
			break;
			case EventDispatcher.EPriority.Condition:
			{
				LevelStartEvent levelStartEvent = args.Event as LevelStartEvent;

				// From here the pause input may open the pause action.
				m_pauseAuthorized = true;

				// At the start of the level, start a give back control action to the player.
				SpawnAction spawn = new SpawnAction();
				spawn.Target = MainCharacter as GameElement;
				// After a death, the Respawn lookup overrides the checkpoint's own spawn type.
				if (LevelEndReason == ELevelEndReason.Death)
				{
					spawn.LookupSpawnID = "Respawn";
				}
				else
				{
					switch (levelStartEvent.Checkpoint.SpawnType)
					{
						case Checkpoint.ESpawnType.FromLeft:
							spawn.LookupSpawnID = "FromLeft";
							break;
						case Checkpoint.ESpawnType.FromRight:
							spawn.LookupSpawnID = "FromRight";
							break;
						case Checkpoint.ESpawnType.Teleport:
							spawn.LookupSpawnID = "Teleport";
							break;
						case Checkpoint.ESpawnType.ItopiaTeleport:
							spawn.LookupSpawnID = "ItopiaTeleport";
							break;
						// Instant sets no lookup ID; it only flags the spawn as instant.
						case Checkpoint.ESpawnType.Instant:
							spawn.InstantSpawn = true;
							break;
					}
				}
				spawn.Position = levelStartEvent.Checkpoint.Position;
				spawn.Start();
			}
			break;
			}
		}

		/// <summary>Called when the level has ended.</summary>
		private void OnLevelEndEventHandler(PankapuEventArgs args)
		{
			switch (args.Priority)
			{
			case EventDispatcher.EPriority.Indicator:
			{
				LevelEndEvent levelEndEvent = args.Event as LevelEndEvent;
				
				// Pause stays disallowed from here until the next level start.
				m_pauseAuthorized = false;

				// Select the next scene.
				LevelEndReason = levelEndEvent.EndReason;
				LevelEndType = levelEndEvent.EndType;
				switch (levelEndEvent.EndReason)
				{
				case ELevelEndReason.Death:
				{
					// On death the same scene reloads, starting at the last checkpoint reached
					// (the entry point carried by the event when none was).
					NextScene = SceneManager.GetActiveScene().name;
					EntryPoint = LastCheckPoint ? LastCheckPoint.Index : levelEndEvent.EntryPoint;
				}
				break;
				case ELevelEndReason.EndReached:
				{
					// A forced scene bypasses the end-type choice. The forced entry point goes
					// into the static field so it survives the load and is read by the next
					// manager's Start.
					if (levelEndEvent.ForceNextScene)
					{
						NextScene = levelEndEvent.ForceNextSceneName;
						if (levelEndEvent.ForceNextSceneEntryPoint)
						{
							ForcedEntryPoint = levelEndEvent.ForceNextSceneEntryPointIndex;
						}
					}
					else
					{
						switch (levelEndEvent.EndType)
						{
						case ELevelEndType.EndLevel:
							// Precedence is the level selection menu first, then the time-trial
							// result, then the book menu opened on its map page.
							if (LevelSelectionMenu.Enabled)
							{
								NextScene = "LevelSelectionScreen";
							}
							else
								if (TimeTrialEnabled)
							{
								NextScene = "TimeTrialResult";
							}
							else
							{
								BookMenu.DefaultPage = BookMenuPage.EIdentifier.Map;
								NextScene = "BookMenu";
							}
							break;
						case ELevelEndType.EndPartLevel:
							// The next part is stored here and only applied to Part by the
							// level-change handler. The scene name is looked up from the current
							// chapter and level plus this next part.
							m_nextPart = levelEndEvent.NextPart;
							EntryPoint = levelEndEvent.EntryPoint;
							NextScene = ScriptableSingleton<SceneData>.Singleton.GetScene(Chapter, Level, levelEndEvent.NextPart, GameDataManager.Singleton.CurrentData);
							break;
						}
					}
				}
				break;
				}
			}
			break;
			}
		}
	}
}
