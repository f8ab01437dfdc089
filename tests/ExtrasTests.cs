// HUD, sound and music, time trial, store and achievements, mini-games, end screens and debug tools (jobs 17-23).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using Pankapu;
using Pankapu.HUD;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using LevelData = Pankapu.GameDataManager.GameData.ChapterData.LevelData;

/// <summary>
/// Tests for HUD, audio, time trial, store, mini-game and end-screen code. xUnit makes a new
/// instance for each test, so the constructor and Dispose wrap every single test. The scene helpers
/// further down set m_trial and m_runner, and the tests then read them.
/// </summary>
public class ExtrasTests : IDisposable
{
	/// <summary>
	/// These are the two VCA identifiers the volume theory reads back. Whichever one a case does
	/// not name is checked to have stayed at full volume.
	/// </summary>
	const string SoundVca = "{9041dcd9-b167-4168-b927-f7f8c3258067}", MusicVca = "{5f687fcc-efba-4324-9753-9c8892dcfc74}";
	/// <summary>
	/// This is read when the field is initialised, before the constructor overwrites the variable,
	/// so Dispose can restore the earlier value.
	/// </summary>
	readonly string m_oldData = Environment.GetEnvironmentVariable("GAME_STANDIN_DATA");
	/// <summary>
	/// The "N" format gives 32 hex digits with no dashes. Each test instance gets its own folder,
	/// so saved data is never shared between runs.
	/// </summary>
	readonly string m_data = Path.Combine(Path.GetTempPath(), "extras-tests-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Set only when OpenLevel builds a trial scene, and null otherwise. Tests that read it must
	/// open the level with trial: true.
	/// </summary>
	TimeTrial m_trial;
	/// <summary>
	/// The main character of the current level scene, set by OpenLevel or Ground. Tests use it as
	/// the SpawnEndEvent target and as a damage source.
	/// </summary>
	Runner m_runner;

	/// <summary>
	/// The data folder is redirected first, so anything written during the restart or StartGame
	/// lands in the temp folder. The two resources are registered before StartGame(0) runs. The
	/// quest order holds one blank quest.
	/// </summary>
	public ExtrasTests()
	{
		Environment.SetEnvironmentVariable("GAME_STANDIN_DATA", m_data);
		GameRun.Restart();
		var order = ScriptableObject.CreateInstance<MainQuestOrder>();
		order.Order = new[] { ScriptableObject.CreateInstance<QuestData>() };
		Resources.Register("MainQuestOrder", order);
		Resources.Register("GameDataVarsList", ScriptableObject.CreateInstance<GameDataVarList>());
		GameDataManager.Singleton.StartGame(0);
	}

	/// <summary>
	/// Undoes the constructor in reverse order: reset the static state, restore the variable, then
	/// delete the folder recursively.
	/// </summary>
	public void Dispose()
	{
		GameRun.Restart();
		Environment.SetEnvironmentVariable("GAME_STANDIN_DATA", m_oldData);
		// An IOException during deletion is ignored, so a leftover folder cannot fail the test.
		try { Directory.Delete(m_data, true); } catch (IOException) { }
	}

	#region Jobs
	[Fact]
	public void Hud_ShowsTheSavedLifePointsAsFilledItems()
	{
		// The saved points are set before the display exists. The first Step after building it is
		// when it shows them.
		GameDataManager.Singleton.CurrentData.LifePoints = 150;
		var items = LifeDisplay(4);
		Simulation.Step();
		// Each token is one item's uvRect.x, and "-" marks an inactive item. For 150 points the
		// first item reads 0.8, the second (50 points) 0.4, the third 0, and the fourth is hidden.
		Assert.Equal("0.8 0.4 0 -", Shown(items));
	}

	[Fact]
	public void Music_PlaysTheSceneMusicThenSwitchesOnSetMusic()
	{
		// Event is assigned after the component is added but before the first Step, so it is in
		// place when the player starts.
		var music = new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
		music.Event = "event:/Music/Forest";
		Simulation.Step();
		// Single() also checks that exactly one FMOD instance exists at this point: the forest
		// music.
		var forest = RuntimeManager.CreatedInstances.Single();
		Assert.True(music.IsPlaying());

		// Start() runs the action at once, so the asserts below need no Step.
		new SetMusicAction { FmodEvent = "event:/Music/Boss" }.Start();

		// The forest instance must have been stopped with fade-out allowed rather than cut off.
		Assert.Equal(STOP_MODE.ALLOW_FADEOUT, forest.LastStopMode);
		Assert.Equal("event:/Music/Boss", RuntimeManager.CreatedInstances.Last().Path);
		Assert.Equal(1, RuntimeManager.CreatedInstances.Last().StartCount);
		Assert.True(music.IsPlaying());

		// The next level's own player hands its music over to the kept one and goes: one music plays.
		SceneManager.RegisterScene("Cave", s => Make<MusicPlayer>("MusicPlayer", m => m.Event = "event:/Music/Cave"));
		SceneManager.LoadScene("Cave");
		// Two steps let the loaded scene's objects wake and start.
		Simulation.Steps(2);
		// Keeps only instances whose state query returns OK and whose state is PLAYING. Exactly
		// one, the cave event, must remain.
		Assert.Equal(new[] { "event:/Music/Cave" }, RuntimeManager.CreatedInstances.Where(i => i.getPlaybackState(out var state) == FMOD.RESULT.OK && state == PLAYBACK_STATE.PLAYING).Select(i => i.Path));
	}

	[Fact]
	public void TimeTrial_ShowsClockAndMedalThenRecordsTheRunAndUploadsIt()
	{
		OpenLevel(trial: true);
		// With Gold 30, Silver 40 and Bronze 50 from StartTrial, 35.5 s is over gold but within
		// silver. So the medal is Silver and the next target shown is 40 s.
		TimeManager.Singleton.AddTime(35.5f);
		Simulation.Step();
		// The clock shows minutes:seconds:milliseconds, so 35.5 s is 00:35:500.
		Assert.Equal("00:35:500", m_trial.TimeDisplay.text);
		Assert.Equal("Silver", m_trial.MedalDisplay.sprite.name);
		Assert.Equal("00:40:000", m_trial.TargetTime.text);

		EndLevel();
		Simulation.Step();
		// The run is kept in milliseconds, so 35.5 s becomes 35500. With no earlier times it is
		// the only entry and a new record.
		Assert.Equal(new[] { 35500 }, Times().TimeTrialTimes);
		Assert.Equal(35500, TimeTrialResultScreen.Time);
		Assert.True(TimeTrialResultScreen.NewRecord);
		// The leaderboard is named after chapter and level, without the part suffix of the scene.
		Assert.True(SteamUserStats.GetPlayerScoreForTest("C01_L02", out int score));
		Assert.Equal(35500, score);
		// Simulation.Exceptions collects errors raised inside simulated frames. Empty means the
		// run threw nothing.
		Assert.Empty(Simulation.Exceptions);
	}

	[Fact]
	public void Store_DlcIsNotOwnedUnlessSetAndKillsReachStatsAndAchievement()
	{
		Assert.False(GameDataManager.Singleton.HasEpisode02);
		// Nothing in the constructor marks the DLC as owned. Ownership appears only once this app
		// ID is set.
		SteamApps.SetOwnedForTest(new AppId_t(522750), true);
		Assert.True(GameDataManager.Singleton.HasEpisode02);

		// Registers the KILLS stat variable and mytholith 7, unlocked at KILLS >= 3, before the
		// level opens.
		KillsMytholith(3);
		OpenLevel();
		// Three increments of one reach the threshold exactly.
		for (int i = 0; i < 3; i++) new GameDataVarIncrementIntAction("KILLS", 1).Start();

		Assert.True(SteamUserStats.GetStat("KILLS", out int kills));
		Assert.Equal(3, kills);
		SteamUserStats.GetAchievement("MYTHOLITH_007", out bool achieved);
		Assert.True(achieved);
		Assert.Contains(7, GameDataManager.Singleton.CurrentData.CaughtMytholiths);
	}

	[Fact]
	public void Shmup_ShipAbsorbsShotsOfItsShieldColourAndIsHurtByOthers()
	{
		SpaceChii ship = null;
		OpenLevel(more: () => ship = BuildShip());
		// 120 frames give the ship time to spawn through its checkpoint before it is hit.
		Simulation.Steps(120);
		Assert.True(ship.IsInGame);
		// Action points start at a known 100, so the absorb gain can be measured.
		Change(ship, EFeatureType.ActionPoints, EOperationType.Set, 100, EFeatureChangeReason.Undefined);
		int life = ship.CurrentLifePoints;

		Shoot(ship, EAegisType.Bravery);
		// A Bravery shot is absorbed: life is unchanged and action points go from 100 to 125.
		Assert.Equal((life, 125), (ship.CurrentLifePoints, ship.CurrentActionPoints));
		Shoot(ship, EAegisType.Faith);
		// A Faith shot hurts. The -50 AttackHit change from Shoot lands in full.
		Assert.Equal(life - 50, ship.CurrentLifePoints);
		Assert.Empty(Simulation.Exceptions);
	}

	[Fact]
	public void EndScreens_CreditsLeaveOnAnyKeyAndEndDemoKeepsTheEmail()
	{
		var loads = new List<string>();
		// Records the name of every scene loaded, in order.
		SceneManager.sceneLoaded += (s, m) => loads.Add(s.name);
		foreach (var name in new[] { "Loading", "MainScreen" }) SceneManager.RegisterScene(name, s => { });
		// NextScene is set beforehand so the assert below shows the credits replacing it.
		Credits.NextScene = "C02_L01_P01";
		new GameObject("Credits").AddComponent<Credits>();
		Simulation.Step();
		Press(KeyCode.Space);
		Assert.Equal("C04_L11_P01", Credits.NextScene);
		// Only "Loading" is loaded. The credits go through the loading scene, not straight to
		// NextScene.
		Assert.Equal(new[] { "Loading" }, loads);

		var input = new GameObject("Email").AddComponent<InputField>();
		input.text = "fan@example.org";
		new GameObject("EndDemo").AddComponent<EndDemoMenu>().EmailInput = input;
		Press(KeyCode.Return);
		// Return appends the typed text plus CRLF to emails.txt under the persistent data path,
		// then loads the main screen.
		Assert.Equal("fan@example.org\r\n", File.ReadAllText(Path.Combine(Application.persistentDataPath, "emails.txt")));
		Assert.Equal("MainScreen", loads.Last());
	}

	[Fact]
	public void Runner_GelathRunsBetweenItsPatrolLimits()
	{
		Gelath gelath = null;
		// A fixed seed makes any random choices repeat from run to run.
		UnityEngine.Random.InitState(1);
		OpenLevel(more: () => gelath = Gelath(0));
		float min = 99, max = -99;
		// Tracks the smallest and largest x over 900 frames of patrol.
		for (int i = 0; i < 900; i++) { Simulation.Step(); (min, max) = (Mathf.Min(min, gelath.Position.x), Mathf.Max(max, gelath.Position.x)); }
		Assert.True(gelath.IsInGame);
		// Walker places the limits at x - 3 and x + 3, so from x 0 each extreme should land within
		// one unit past its limit.
		Assert.InRange(min, -4f, -3f);
		Assert.InRange(max, 3f, 4f);
		Assert.Empty(Simulation.Exceptions);
	}

	[Fact]
	public void ItopianBall_ScansAtItsLimitThenTurnsAndItsKillIsCounted()
	{
		ItopianBall ball = null;
		OpenLevel(more: () => ball = Ball(0));
		var scan = ball.GetComponent<ItopianBallAnimator>();
		int frame = 0;
		while (!scan.IsPlayingScan && frame++ < 600) Simulation.Step();
		var (x, right) = (ball.Position.x, ball.LookingToTheRight);
		// The scan starts past a patrol limit, 3 to 4 units from the start at 0.
		Assert.InRange(Mathf.Abs(x), 3f, 4f);
		Simulation.Steps(30);
		// While scanning, the ball keeps both its position and its facing.
		Assert.Equal((x, right), (ball.Position.x, ball.LookingToTheRight));
		Simulation.Steps(60);
		Assert.NotEqual(right, ball.LookingToTheRight);
		// Once the scan is over, the ball has turned and moved back toward the centre.
		Assert.True(Mathf.Abs(ball.Position.x) < Mathf.Abs(x));

		new FeatureChangeAction { Target = ball, FeatureType = EFeatureType.LifePoints, Operation = EOperationType.Add, BaseModifier = -100,
			Reason = EFeatureChangeReason.AttackHit, Source = m_runner }.Start();
		Simulation.Steps(120);
		// After the death animations (0.5 s each, see Ball), the ball is no longer spawned. Its
		// DeathVar counts one kill.
		Assert.False(ball.HasSpawned);
		Assert.Equal(1, GameDataManager.Singleton.CurrentData.GetIntVariable("BallKills"));
		Assert.Empty(Simulation.Exceptions);
	}
	#endregion

	#region Rules
	// A volume chosen in the options reaches the VCA that each player names, clamped to 0..1.
	[Theory]
	[InlineData(PlayerPreferences.EVolumeType.Sound, 0.7f, SoundVca, 0.7f)]
	[InlineData(PlayerPreferences.EVolumeType.Music, 0.3f, MusicVca, 0.3f)]
	[InlineData(PlayerPreferences.EVolumeType.Sound, 1.5f, SoundVca, 1f)]
	[InlineData(PlayerPreferences.EVolumeType.Music, -0.2f, MusicVca, 0f)]
	public void Volume_ChangeFromTheOptionsReachesTheNamedVca(PlayerPreferences.EVolumeType type, float value, string vca, float expected)
	{
		// A sound player and a music player must exist and have woken before the volume action
		// runs.
		new GameObject("SoundFX").AddComponent<SoundFXPlayer>();
		new GameObject("Music").AddComponent<MusicPlayer>();
		Simulation.Step();
		new VolumeChangeAction { VolumeType = type, Value = value }.Start();
		RuntimeManager.GetVCA(vca).getVolume(out float volume, out _);
		// Compared to three decimal places. 1.5 comes back as 1 and -0.2 as 0.
		Assert.Equal(expected, volume, 3);
		RuntimeManager.GetVCA(vca == SoundVca ? MusicVca : SoundVca).getVolume(out float other, out _);
		// The VCA the case does not name stays at its full volume of 1.
		Assert.Equal(1f, other);
	}

	// Life items: each covers 100 points in fifths up to 0.8; items past the share of the display maximum are hidden; a trial caps the maximum.
	[Theory]
	[InlineData(300, 0, "0.8 0.8 0.8 -")]
	[InlineData(130, 0, "0.8 0.2 0 -")]
	[InlineData(0, 0, "0 0 0 -")]
	[InlineData(300, 200, "0.8 0.8 - -")]
	public void Hud_LifeItemsStayWithinTheirWindowAndTheMaximum(int life, int trialCap, string expected)
	{
		// A cap of 0 means no trial. With a cap of 200, StartTrial limits the trial's life points,
		// so only two items show in the last case.
		if (trialCap > 0) StartTrial(trialCap);
		GameDataManager.Singleton.CurrentData.LifePoints = life;
		var items = LifeDisplay(4);
		Simulation.Step();
		Assert.Equal(expected, Shown(items));
	}

	// Medals: at or under a target keeps that medal; past bronze the medal and target are hidden.
	[Theory]
	[InlineData(30f, "Gold", "00:30:000")]
	[InlineData(30.001f, "Silver", "00:40:000")]
	[InlineData(50f, "Bronze", "00:50:000")]
	[InlineData(50.5f, null, null)]
	public void TimeTrial_MedalIsTheBestStillReachable(float seconds, string medal, string target)
	{
		OpenLevel(trial: true);
		TimeManager.Singleton.AddTime(seconds);
		Simulation.Step();
		// Medal and target are both enabled exactly when a medal is expected. At 50.5 s, past
		// Bronze 50, both are hidden.
		Assert.Equal(medal != null, m_trial.MedalDisplay.enabled && m_trial.TargetTime.enabled);
		if (medal != null) Assert.Equal((medal, target), (m_trial.MedalDisplay.sprite.name, m_trial.TargetTime.text));
	}

	// Best times: a run ranks when fewer than three are kept or it beats one; only a time under the best is a new record.
	[Theory]
	[InlineData("", 65000, "65000", true)]
	[InlineData("50000 60000 70000", 65000, "50000 60000 65000", false)]
	[InlineData("50000 60000 70000", 80000, "50000 60000 70000", false)]
	[InlineData("50000 60000 70000", 40000, "40000 50000 60000", true)]
	[InlineData("50000", 50000, "50000 50000", false)]
	public void TimeTrial_KeepsTheThreeBestTimesAndTellsANewRecord(string kept, int time, string expected, bool record)
	{
		OpenLevel(trial: true);
		// RemoveEmptyEntries turns "" into an empty list, so the first case starts with no kept
		// times.
		Times().TimeTrialTimes = kept.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
		// Times are kept in milliseconds, and the clock is fed in seconds: 65000 becomes 65 s.
		TimeManager.Singleton.AddTime(time / 1000f);
		EndLevel();
		Assert.Equal(expected, string.Join(" ", Times().TimeTrialTimes));
		// Cases: 65000 replaces 70000 and the list stays sorted; 80000 ranks nowhere; 40000 pushes
		// out 70000 and is a record; 50000 ties the best, so it is kept beside it (only one was
		// kept) but is not a record.
		Assert.Equal(record, TimeTrialResultScreen.NewRecord);
	}

	// The clock runs only while the main character is spawned and stops at 99 minutes, which the display can still show.
	[Fact]
	public void TimeTrial_ClockRunsWhileSpawnedAndStopsAt99Minutes()
	{
		OpenLevel(trial: true);
		// The runner has not announced its spawn yet, so a second of play adds nothing.
		Simulation.Step(1f);
		Assert.Equal(0, TimeManager.Singleton.TimeElapsed);
		EventDispatcher.Singleton.Dispatch(new SpawnEndEvent { Target = m_runner });
		Simulation.Step(2f);
		// TimeElapsed counts milliseconds: two seconds after the spawn give 2000.
		Assert.Equal(2000, TimeManager.Singleton.TimeElapsed);
		// 7000 s is about 116 minutes, well past 99 minutes (5940 s), so the display stops at
		// 99:00:000.
		Simulation.Step(7000f);
		Assert.Equal("99:00:000", m_trial.TimeDisplay.text);
	}

	// Pause: in a time trial it opens the trial's own menu (Resume closes it), else the book menu scene.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TimeTrial_PauseOpensTheTrialMenuInsteadOfTheBook(bool trial)
	{
		var loads = new List<string>();
		SceneManager.sceneLoaded += (s, m) => loads.Add(s.name);
		SceneManager.RegisterScene("BookMenu", s => { });
		OpenLevel(trial);
		var manager = InSceneSingleton<GameManager>.Singleton;
		Make<MenuCursor>("MenuCursor");
		// The menu is built inactive with Resume first, so the cursor starts on it. The manager is
		// given the menu before the pause.
		var menu = Make<TimeTrialPauseMenu>("TimeTrialPause", active: false, set: m =>
		{
			m.CursorInfo = new MenuElement.CursorInfoData();
			var items = new[] { "Resume", "Retry", "Quit" }.Select(n => Make<MenuElement>(n, e => e.CursorInfo = new MenuElement.CursorInfoData())).ToArray();
			m.Childs = new MenuContainer.ChildsArray { Rows = 3, Items = items };
		});
		manager.TimeTrialPause = menu.gameObject;
		new PauseAction { PauseType = EPauseType.Pause }.Start();
		Simulation.Steps(30);
		Assert.Equal(trial, menu.gameObject.activeSelf);
		// Skip(1) drops the level scene's own load. A trial loads nothing more; otherwise only
		// BookMenu is loaded.
		Assert.Equal(trial ? new string[0] : new[] { "BookMenu" }, loads.Skip(1));
		if (!trial) return;
		// Return selects Resume, which closes the menu and clears the pause.
		Press(KeyCode.Return);
		Assert.False(menu.gameObject.activeSelf);
		Assert.Equal(EPauseType.None, manager.PauseEnabled);
		Assert.Empty(Simulation.Exceptions);
	}

	// Achievements: the mytholith unlocks only once its condition holds, and is caught once however far the count goes.
	[Theory]
	[InlineData(2, false)]
	[InlineData(3, true)]
	[InlineData(5, true)]
	public void Achievement_UnlocksOnlyWhenTheConditionHolds(int kills, bool unlocked)
	{
		KillsMytholith(3);
		OpenLevel();
		for (int i = 0; i < kills; i++) new GameDataVarIncrementIntAction("KILLS", 1).Start();
		SteamUserStats.GetAchievement("MYTHOLITH_007", out bool achieved);
		Assert.Equal(unlocked, achieved);
		// Five kills go past the threshold but still catch the mytholith only once.
		Assert.Equal(unlocked ? 1 : 0, GameDataManager.Singleton.CurrentData.CaughtMytholiths.Count);
	}

	// End of episode: without the episode the buy text shows; without the overlay the store entry goes and Back leads home.
	[Fact]
	public void EndEpisode_NotOwnedShowsBuyTextAndOnlyBackRemains()
	{
		SceneManager.RegisterScene("Loading", s => { });
		// Kept as a reference because the check is Assert.Same, not equality of keys.
		var buy = new LocalizationInfo { Group = new LocalizationGroup(), Key = "BUY" };
		var screen = Make<EndEpisode01Screen>("EndEpisode", e =>
		{
			e.BuyKey = buy;
			e.AlreadyBoughtKey = new LocalizationInfo { Group = new LocalizationGroup(), Key = "BOUGHT" };
			// The screen writes through a LocalizedUIText, which in turn drives a Text on the same
			// object.
			e.Text = e.gameObject.AddComponent<LocalizedUIText>();
			e.Text.Text = e.gameObject.AddComponent<Text>();
			e.Text.Localization = new LocalizationInfo { Group = new LocalizationGroup() };
		});
		Make<MenuCursor>("MenuCursor");
		var menu = Make<EndEpisode01Menu>("Menu", m =>
		{
			m.Store = Make<MenuElement>("Store", e => e.CursorInfo = new MenuElement.CursorInfoData());
			m.Back = Make<MenuElement>("Back", e => e.CursorInfo = new MenuElement.CursorInfoData());
			m.CursorInfo = new MenuElement.CursorInfoData();
			m.Childs = new MenuContainer.ChildsArray { Rows = 2, Items = new[] { m.Store, m.Back } };
		});
		Simulation.Steps(30);
		// The DLC was never marked owned here, so the screen must use the BUY key.
		Assert.Same(buy, screen.Text.Localization);
		Assert.False(menu.Store.gameObject.activeSelf);
		Assert.Empty(Simulation.Exceptions);
		// With Store deactivated, Return acts on Back, which loads the Loading scene.
		Press(KeyCode.Return);
		Assert.Equal("Loading", SceneManager.GetActiveScene().name);
	}

	// A runner turns back past its patrol limit, or with the limits ignored at the ground's edge (x 20), never falling off.
	[Theory]
	[InlineData(false, 18f, 19f)]
	[InlineData(true, 19f, 20f)]
	public void Runner_TurnsAtItsLimitOrAtTheEdgeWhenLimitsAreIgnored(bool ignoreLimits, float low, float high)
	{
		ItopianBall ball = null;
		// The ball starts at 15, so its limits are 12 and 18, and the ground's right edge is at
		// 20.
		OpenLevel(more: () => ball = Ball(15));
		ball.GetComponent<ItopianBallController>().IgnorePatrolLimits = ignoreLimits;
		float max = -99, lowest = 99;
		// Tracks the farthest x reached and the lowest y, over 600 frames.
		for (int i = 0; i < 600; i++) { Simulation.Step(); (max, lowest) = (Mathf.Max(max, ball.Position.x), Mathf.Min(lowest, ball.Position.y)); }
		// Keeping the limits, the ball turns 0 to 1 unit past 18. Ignoring them, it turns within
		// the last unit before the edge at 20.
		Assert.InRange(max, low, high);
		// y never going below -0.1 means the ball never dropped under the ground top at 0. Ending
		// below its maximum x means it turned back.
		Assert.True(lowest > -0.1f && ball.Position.x < max);
	}

	// The frame rate display averages the frames over its quarter-second windows and shows the last one; none shown before the first ends.
	[Theory]
	[InlineData(60f, 60, "60 fps")]
	[InlineData(30f, 60, "30 fps")]
	[InlineData(60f, 10, "0 fps")]
	public void Debug_FpsDisplayShowsTheFrameRate(float rate, int frames, string shown)
	{
		new GameObject("FPS").AddComponent<FPSDisplay>();
		// Frames are stepped at 1/rate seconds. 60 frames at 1/60 s cover four quarter-second
		// windows. 10 frames (about 0.17 s) end no window, so the display shows 0 fps.
		Simulation.Steps(frames, 1f / rate);
		// Exactly one label must be drawn, holding the expected text.
		Assert.Equal(new[] { shown }, GUI.Labels);
	}
	#endregion

	#region Scene parts
	// The main character where only its presence and points matter (time trial rules); the shmup test spawns the real ship.
	internal sealed class Runner : GameElement, IMainCharacter
	{
		/// <summary>
		/// Fixed values: the character always has Bravery, 300 of 300 life points and 200 of 200
		/// action points.
		/// </summary>
		public EAegisType CurrentAegisType => EAegisType.Bravery;
		public int CurrentLifePoints => 300;
		public int TotalLifePoints => 300;
		public int CurrentActionPoints => 200;
		public int TotalActionPoints => 200;
	}

	// The shmup level's parts: a default checkpoint, the camera that starts the level, and the ship with its animator.
	SpaceChii BuildShip()
	{
		// The default checkpoint spawns instantly. The camera is built inactive and woken only
		// after its GameCamera, which follows the ship, is wired.
		Make<Checkpoint>("Checkpoint", c => { c.Default = true; c.SpawnType = Checkpoint.ESpawnType.Instant; });
		var cam = Make<Camera>("MainCamera", c => c.gameObject.tag = "MainCamera", active: false);
		new GameObject("BlackBarCamera").AddComponent<Camera>().transform.SetParent(cam.transform);
		var game = cam.gameObject.AddComponent<GameCamera>();
		game.Camera = cam;
		// Empty limit arrays leave the camera with no bounds.
		game.LeftLimits = game.RightLimits = game.TopLimits = game.BottomLimits = new Transform[0];
		// The ship stays inactive until every reference below is set, so it wakes fully wired.
		var ship = Make<SpaceChii>("SpaceChii", active: false);
		var go = ship.gameObject;
		// A prefab carrying the components of the absorb effect, which the ship uses when it
		// absorbs a shot.
		var fx = Simulation.CreatePrefab("AbsorbFX", typeof(SkeletonAnimationAutoDisable), typeof(Spine.Unity.SkeletonAnimation));
		(ship.AbsorbFX = fx.GetComponent<SkeletonAnimationAutoDisable>()).Animation = fx.GetComponent<Spine.Unity.SkeletonAnimation>();
		// No hit colliders, so damage reaches the ship only through Change.
		ship.BodyHitColliders = ship.WeaponHitColliders = new ActorCollider[0];
		(ship.Behaviour = go.AddComponent<FlyingActorBehaviour>()).Actor = ship;
		ship.AbsorbFXContainer = go.transform;
		var body = new GameObject("Body").AddComponent<Spine.Unity.SkeletonAnimation>();
		// A blank skeleton data asset, with no animations.
		body.skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
		body.transform.SetParent(go.transform);
		var animator = go.AddComponent<SpaceChiiAnimator>();
		(animator.Actor, animator.Skeletons, animator.Behaviour) = (ship, new[] { body }, (FlyingActorBehaviour)ship.Behaviour);
		animator.ReactorTrailRenderer = go.AddComponent<TrailRenderer>();
		animator.ShootFxPrefab = Simulation.CreatePrefab("ShootFX", typeof(SpaceChiiShootFX)).GetComponent<SpaceChiiShootFX>();
		ship.Animator = animator;
		game.Target = go.transform;
		// The camera is woken before the ship, then the ship last.
		cam.gameObject.SetActive(true);
		go.SetActive(true);
		return ship;
	}

	static void Shoot(SpaceChii ship, EAegisType aegis)
	{
		// The shot object is never activated. It exists only as the weapon of the damage change,
		// carrying its aegis.
		var go = new GameObject("Shot");
		go.SetActive(false);
		var shot = go.AddComponent<ShmupProjectile>();
		// All three aegis bodies share one object, since only Aegis matters here.
		shot.NeutralBody = shot.FaithBody = shot.BraveryBody = new GameObject("Body");
		shot.Aegis = aegis;
		Change(ship, EFeatureType.LifePoints, EOperationType.Add, -50, EFeatureChangeReason.AttackHit, shot);
	}

	static void Change(Actor target, EFeatureType feature, EOperationType operation, float value, EFeatureChangeReason reason, AbstractWeapon weapon = null)
	{
		// The action starts at once, so the change applies before the call returns. Weapon stays
		// null unless a shot is passed.
		new FeatureChangeAction { Target = target, FeatureType = feature, Operation = operation, BaseModifier = value, Reason = reason, Weapon = weapon }.Start();
	}

	// Ground whose top is y = 0 (x -20..20), the entry checkpoint, and the camera whose view wakes the actors' activators.
	void Ground()
	{
		Make<Checkpoint>("Checkpoint", c => { c.Default = true; c.SpawnType = Checkpoint.ESpawnType.Instant; });
		// The polygon spans x -20 to 20, with its top at y 0 and its bottom at -2, on the Obstacle
		// layer that gravity behaviours stand on.
		var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Obstacle") }.AddComponent<PolygonCollider2D>();
		ground.points = new[] { new Vector2(-20, -2), new Vector2(-20, 0), new Vector2(20, 0), new Vector2(20, -2) };
		// Orthographic size 7 sets the height of the camera's view.
		var cam = Make<Camera>("MainCamera", c => { c.gameObject.tag = "MainCamera"; c.orthographicSize = 7; }, active: false);
		new GameObject("BlackBarCamera").AddComponent<Camera>().transform.SetParent(cam.transform);
		var game = cam.gameObject.AddComponent<GameCamera>();
		// A Runner becomes the main character and the camera target, and m_runner points at it.
		InSceneSingleton<GameManager>.Singleton.MainCharacter = m_runner = new GameObject("Pankapu").AddComponent<Runner>();
		(game.Camera, game.Target) = (cam, m_runner.transform);
		game.LeftLimits = game.RightLimits = game.TopLimits = game.BottomLimits = new Transform[0];
		cam.gameObject.SetActive(true);
	}

	// A ground enemy as its prefab holds it, asleep under its activator at x with patrol limits 3 units either side; `parts` adds its animator and controller.
	T Walker<T>(float x, Func<T, GravityActorMovementBehaviour, Spine.Unity.SkeletonAnimation, (ActorAnimator, RunnerBasicController<T>)> parts,
		params (string, float, string[])[] animations) where T : MovableActor
	{
		// Ground is built first, so the checkpoint, camera and main character exist before the
		// enemy.
		Ground();
		var activator = new GameObject("Activator");
		// The activator stays inactive while the enemy is wired, so none of its components wake
		// early.
		activator.SetActive(false);
		activator.transform.position = new Vector3(x, 0.5f, 0);
		var go = new GameObject(typeof(T).Name);
		// worldPositionStays false keeps the enemy at the activator's position (x, 0.5).
		go.transform.SetParent(activator.transform, false);
		var actor = go.AddComponent<T>();
		var pos = new GameObject("Position") { layer = LayerMask.NameToLayer("Position") }.AddComponent<BoxCollider2D>();
		pos.transform.SetParent(go.transform, false);
		(pos.size, pos.offset) = (Vector2.one, new Vector2(0, 0.5f));
		actor.PositionCollider = pos.gameObject.AddComponent<PositionCollider>();
		(actor.PositionCollider.Target, actor.PositionCollider.Collider) = (actor, pos);
		actor.BodyHitColliders = actor.WeaponHitColliders = new ActorCollider[0];
		var gravity = go.AddComponent<GravityBehaviourSelector>();
		var ground = go.AddComponent<GravityBehaviour>();
		(ground.PositionCollider, ground.PlatformLayers) = (pos, LayerMask.GetMask("Obstacle"));
		gravity.Behaviours = new AbstractGravityBehaviour[] { ground };
		var move = go.AddComponent<GravityActorMovementBehaviour>();
		(move.Actor, move.GravityBehaviourSelector, actor.Behaviour) = (actor, gravity, move);
		var data = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
		foreach (var (name, length, events) in animations)
			data.GetSkeletonData(true).AddAnimation(name, length, (events ?? new string[0]).Select((e, i) => new Spine.Event(length * (i + 1) / (events.Length + 1), new Spine.EventData(e))).ToArray());
		var bodyGo = new GameObject("Body");
		bodyGo.transform.SetParent(go.transform, false);
		var body = bodyGo.AddComponent<Spine.Unity.SkeletonAnimation>();
		body.skeletonDataAsset = data;
		// The callback adds the type's own animator and controller. The shared fields are filled
		// in right after.
		var (animator, controller) = parts(actor, move, body);
		(animator.Actor, animator.Skeletons, controller.Target, controller.Behaviour) = (actor, new[] { body }, actor, move);
		controller.PatrolLeftLimit = new GameObject("Left").transform;
		controller.PatrolRightLimit = new GameObject("Right").transform;
		(controller.PatrolLeftLimit.position, controller.PatrolRightLimit.position) = (new Vector3(x - 3, 0, 0), new Vector3(x + 3, 0, 0));
		var wake = activator.AddComponent<ActorActivator>();
		(wake.Actors, wake.Behaviours, wake.Animators, wake.Controllers) = (new List<Actor> { actor }, new List<AbstractActorMovementBehaviour> { move }, new List<ActorAnimator> { animator }, new List<ActorController> { controller });
		(actor.Activator, wake.WarpToGround, wake.ActivationZone, wake.DeactivationZone) = (wake, false, new Rect(-5, -5, 10, 10), new Rect(-30, -20, 60, 40));
		// The actor and its parts are disabled, so the activator is what wakes them.
		foreach (var c in new Behaviour[] { actor, move, animator, controller }) c.enabled = false;
		// Activated last, once all references are set.
		activator.SetActive(true);
		return actor;
	}

	Gelath Gelath(float x)
	{
		return Walker<Gelath>(x, (gelath, move, body) =>
		{
			var animator = gelath.gameObject.AddComponent<GelathAnimator>();
			var controller = gelath.gameObject.AddComponent<GelathController>();
			(animator.Body, animator.Behaviour, animator.Controller, controller.Animator) = (body, move, controller, animator);
			return (animator, controller);
		}, ("OK_run", 1.2f, new[] { "startMoving", "endMoving" }), ("OK_jump_00_startup", 0.3f, new[] { "startJumping" }), ("OK_jump_04_recover", 0.3f, null));
	}

	// The ball counts its kills in BallKills, a game variable; the enemy target is out of the game, so it only patrols.
	ItopianBall Ball(float x)
	{
		// The variable must exist before the ball is built with it as its DeathVar.
		GameDataVarList.Singleton.AddItem("BallKills");
		InSceneSingleton<GameManager>.Singleton.EnemyTarget = Make<ItopianBall>("TargetAway", active: false);
		return Walker<ItopianBall>(x, (ball, move, body) =>
		{
			ball.DeathVar = "BallKills";
			ball.Weapon = ball.gameObject.AddComponent<HittingWeapon>();
			(ball.Weapon.Owner, ball.Weapon.Combos) = (ball, new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo() } });
			var animator = ball.gameObject.AddComponent<ItopianBallAnimator>();
			var controller = ball.gameObject.AddComponent<ItopianBallController>();
			(animator.Behaviour, controller.Animator, controller.WeaponCollider) = (move, animator, ball.gameObject.AddComponent<BoxCollider2D>());
			return (animator, controller);
		}, ("OK_scan", 1f, null), ("OK_death", 0.5f, null), ("OK_death_fade", 0.5f, null));
	}

	/// <summary>
	/// Sets static flags that GameRun.Restart clears, so each test starts without a trial. Gold,
	/// Silver and Bronze are in seconds (30, 40, 50). The cap is the trial's life points.
	/// </summary>
	internal static void StartTrial(int cap = 300)
	{
		GameManager.TimeTrialEnabled = true;
		GameManager.TimeTrialInfo = new ChapterData.LevelData.TimeTrialData { Gold = 30, Silver = 40, Bronze = 50, LifePoints = cap };
	}

	/// <summary>
	/// Chapter 1, level 2: the record the trial tests seed and read.
	/// </summary>
	internal static LevelData Times() { return GameDataManager.Singleton.CurrentData.ChaptersData.GetChapterData(1, true).GetLevelData(2, true); }

	// The scene of level 1-2 as its file would hold it: the game manager, the clock and, in a trial, the trial HUD.
	void OpenLevel(bool trial = false, Action more = null)
	{
		// The flags are set before the scene loads, so they hold when its objects wake.
		if (trial) StartTrial();
		SceneManager.RegisterScene("C01_L02_P01", s =>
		{
			var manager = new GameObject("GameManager").AddComponent<GameManager>();
			Make<InGameDialogManager>("InGameDialogManager", d => d.Prefabs = new InGameDialogDisplay[0]);
			new GameObject("TimeManager").AddComponent<TimeManager>();
			// When more is given, it replaces the runner created on the next line. Ground sets
			// m_runner itself.
			if (more != null) more();
			else manager.MainCharacter = m_runner = new GameObject("Pankapu").AddComponent<Runner>();
			if (!trial) return;
			var hud = new GameObject("TimeTrial");
			// The HUD stays inactive until its displays and medals are set.
			hud.SetActive(false);
			m_trial = hud.AddComponent<TimeTrial>();
			m_trial.TimeDisplay = hud.AddComponent<Text>();
			m_trial.TargetTime = new GameObject("Target").AddComponent<Text>();
			m_trial.MedalDisplay = hud.AddComponent<Image>();
			// Each medal is a named 1x1 sprite, so tests tell medals apart by sprite name.
			Sprite Medal(string name) { var m = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero); m.name = name; return m; }
			(m_trial.GoldMedal, m_trial.SilverMedal, m_trial.BronzeMedal) = (Medal("Gold"), Medal("Silver"), Medal("Bronze"));
			hud.SetActive(true);
		});
		SceneManager.LoadScene("C01_L02_P01");
		// One step lets the loaded scene wake before the test goes on.
		Simulation.Step();
	}

	internal static void EndLevel()
	{
		// The level ends normally, with the end reached, which is what records a trial run.
		new LevelEndAction { EndReason = ELevelEndReason.EndReached, EndType = ELevelEndType.Normal }.Start();
	}

	// A mytholith (ID 7) whose unlock condition is KILLS >= count, KILLS being a stat game variable.
	static void KillsMytholith(int count)
	{
		// KILLS is an int variable marked as a stat, so its increments reach the stat the store
		// test reads.
		GameDataVarList.Singleton.Items.Add("KILLS", new GameDataVarList.Var { Type = GameDataVarList.Var.EType.Int, IsStat = true });
		var mytholith = ScriptableObject.CreateInstance<MytholithData>();
		mytholith.ID = 7;
		mytholith.UnlockConditions = new DataConditionGroup { Conditions = new[] { new DataCondition {
			Type = DataCondition.EType.IntVariable, IntVar = "KILLS", VarComparison = EComparisonType.HigherEqual, IntVarComparisonValue = count } } };
		// Registered under a three-digit ID that matches ID 7.
		Resources.Register("Mytholiths/Mytholith007", mytholith);
	}

	// A scene object: its fields are set before it wakes, as a scene file's are.
	internal static T Make<T>(string name, Action<T> set = null, bool active = true) where T : Component
	{
		var go = new GameObject(name);
		// Deactivated before AddComponent, so the component's Awake waits until set has filled its
		// fields.
		go.SetActive(false);
		var c = go.AddComponent<T>();
		set?.Invoke(c);
		// Woken here, or left asleep when active is false.
		go.SetActive(active);
		return c;
	}

	static HUD_LifePointItem[] LifeDisplay(int count)
	{
		var go = new GameObject("LifePoints");
		go.SetActive(false);
		var display = go.AddComponent<LifePointsDisplay>();
		// Each item covers 100 points, so four items give a maximum of 400.
		display.MaxLifePoints = count * 100;
		display.Items = Enumerable.Range(0, count).Select(i =>
		{
			var item = new GameObject("Item" + i).AddComponent<HUD_LifePointItem>();
			item.transform.SetParent(go.transform);
			item.Animator = item.gameObject.AddComponent<Animator>();
			item.Image = item.gameObject.AddComponent<RawImage>();
			return item;
		}).ToArray();
		// Activated only after Items is set, so the display wakes with its items.
		go.SetActive(true);
		return display.Items;
	}

	static string Shown(HUD_LifePointItem[] items)
	{
		// The "0.##" format in invariant culture prints 0.8 as "0.8" and 0 as "0" in any locale.
		return string.Join(" ", items.Select(i => i.gameObject.activeSelf ? i.Image.uvRect.x.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "-"));
	}

	static void Press(KeyCode key)
	{
		// The key is held for one step, then released for another, so a press takes two frames.
		Input.SetKey(key, true);
		Simulation.Step();
		Input.SetKey(key, false);
		Simulation.Step();
	}
	#endregion
}
