// Boot, main screen menus, save slots, preferences and localization, through the game's own classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FMODUnity;
using Pankapu;
using UnityEngine;
using UnityEngine.SceneManagement;
using static UnityEngine.SceneFile;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.KeyCode;
using Id = Pankapu.MainScreenAbstractMenu.EIdentifier;
using Volume = Pankapu.PlayerPreferences.EVolumeType;

/// <summary>
/// xUnit makes a fresh instance for each test. The constructor points the game's data directory at
/// a folder only that test uses, and Dispose restores the old value.
/// </summary>
public class MenuAndDataTests : IDisposable
{
	// The localization sheet as the game's data holds it; the editor import turns it into one asset per language.
	const string Sheet = "KEY;en;fr\nLOADING;Loading;Chargement\nMENU_NEW;New game;Nouvelle partie\nMENU_CONTINUE;Continue;Continuer\n" +
		"HINT_JUMP;Jump: {INPUT_JUMP};Saut : {INPUT_JUMP}\nON;On;Oui\nOFF;Off;Non\n";
	/// <summary>
	/// Kept so Dispose can restore whatever value the variable had before the test.
	/// </summary>
	readonly string m_oldData = Environment.GetEnvironmentVariable("GAME_STANDIN_DATA");
	/// <summary>
	/// A new GUID per instance, so no two tests read each other's saves or preferences.
	/// </summary>
	readonly string m_data = Path.Combine(Path.GetTempPath(), "menu-tests-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Root objects built since the last Wake. Wake activates them together and empties the list.
	/// </summary>
	readonly List<GameObject> m_roots = new List<GameObject>();
	/// <summary>
	/// Scene names in load order. Restart clears the list, so each run starts empty.
	/// </summary>
	readonly List<string> m_loaded = new List<string>();
	/// <summary>
	/// Held in a field so Dispose removes the same delegate it added.
	/// </summary>
	readonly Action<Scene, LoadSceneMode> m_onLoaded;
	/// <summary>
	/// Set only when the main screen scene is built. Before that, Menu&lt;T&gt; returns null.
	/// </summary>
	MainScreen m_screen;
	LocalizedUIText m_hint;
	/// <summary>
	/// The language in the preferences at the moment the splash scene is built. It shows whether
	/// the preferences were loaded before the splash.
	/// </summary>
	ELanguage m_languageAtSplash;

	public MenuAndDataTests()
	{
		// The variable is set before Restart, so the first run already uses this test's directory.
		Environment.SetEnvironmentVariable("GAME_STANDIN_DATA", m_data);
		m_onLoaded = (s, m) => m_loaded.Add(s.name);
		SceneManager.sceneLoaded += m_onLoaded;
		Restart();
	}

	/// <summary>
	/// Restart runs before the variable is restored, so the next test does not inherit this test's
	/// static state. A delete that fails with an IOException is ignored.
	/// </summary>
	public void Dispose()
	{
		SceneManager.sceneLoaded -= m_onLoaded;
		Restart();
		Environment.SetEnvironmentVariable("GAME_STANDIN_DATA", m_oldData);
		try { Directory.Delete(m_data, true); } catch (IOException) { }
	}

	static PlayerPreferences Prefs { get { return PlayerPreferences.Singleton; } }
	static GameDataManager Games { get { return GameDataManager.Singleton; } }

	#region Jobs
	[Fact]
	public void Boot_LoadsThePreferencesThenTheSplashThenTheMainScreen()
	{
		// French is saved and then the run restarts. Only a boot that loads the preferences before
		// the splash can see fr there.
		Prefs.Language = ELanguage.fr;
		Prefs.Save();
		Restart();
		Boot();
		Assert.Equal(ELanguage.fr, m_languageAtSplash);
		// Each scene change passes through the Loading scene, so it appears before both the splash
		// and the main screen.
		Assert.Equal(new[] { "FirstScreen", "Loading", "SplashScreen", "Loading", "MainScreen" }, m_loaded);
		Assert.Equal("PlayButton", Menu<MainScreenMainMenu>().SelectedChild.name);
		NoErrors();
	}

	[Fact]
	public void MainMenu_NavigatesToOptionsRemapAndBackThenOpensCredits()
	{
		OpenMainScreen();
		var main = Menu<MainScreenMainMenu>();
		var options = Menu<MainScreenOptionsMenu>();
		// The selection starts on PlayButton, so one DownArrow reaches OptionsButton.
		Press(DownArrow);
		Assert.Equal("OptionsButton", main.SelectedChild.name);
		Press(Return);
		Assert.True(options.HasFocus && !main.gameObject.activeSelf && m_screen.Background.GetBool("sub"));
		// The options grid lists Language, Music, then CustomizeKeyboard, so two DownArrows reach
		// the remap entry.
		Press(DownArrow, DownArrow, Return);
		Assert.True(Menu<MainScreenRemapMenu>().HasFocus && !options.gameObject.activeSelf);
		Assert.Equal(MainScreenRemapMenu.ERemapType.Keyboard, MainScreenRemapMenu.RemapType);
		Press(Backspace);
		Assert.True(options.HasFocus && !Menu<MainScreenRemapMenu>().gameObject.activeSelf);
		Press(Backspace);
		Assert.True(main.HasFocus && !options.gameObject.activeSelf && !m_screen.Background.GetBool("sub"));

		// Coming back to the main menu keeps OptionsButton selected, so one DownArrow reaches
		// CreditsButton.
		Press(DownArrow, Return);
		Until(() => SceneManager.GetActiveScene().name == "Credits", 120);
		Assert.Equal("MainScreen", Credits.NextScene);
		NoErrors();
	}

	[Fact]
	public void SaveSlots_ContinueLoadsTheSavedProgressOfTheChosenSlot()
	{
		var saved = Games.CreateGame(1);
		// 90061 seconds is 25 h, 1 min and 1 s. The slot shows "25:01:01", so hours are not
		// wrapped at 24.
		saved.Time = 90061;
		saved.UnlockLevel(1, 2);
		SaveGames(Games.Save);
		Restart();
		OpenMainScreen();
		Press(Return);
		var play = Menu<MainScreenPlayMenu>();
		// The play menu opens on slot 0, which is empty and shows its new-game marker. Slot 1
		// holds the saved game.
		Assert.True(play.Slots.HasFocus && Slot(0).IsSelected && Slot(0).NewGame.activeSelf && !Slot(1).NewGame.activeSelf);
		Assert.Equal("25:01:01", Slot(1).Time.text);
		Assert.Equal(3, Slot(1).Life.LifeOrbs.Count(o => o.gameObject.activeSelf));

		Press(DownArrow, Return);
		// Buttons child 1 is the erase button, shown only for a slot with data.
		Assert.True(play.Buttons.HasFocus && play.Buttons.Childs[1].gameObject.activeSelf);
		Assert.Equal("Continue", play.Buttons.PlayButtonText.Text.text);
		Press(Return);
		Until(() => SceneManager.GetActiveScene().name == "BookMenu", 120);
		Assert.Equal((1, 90061u), (Games.CurrentDataIndex, Games.CurrentData.Time));
		Assert.True(Games.CurrentData.HasUnlockedLevel(1, 2) && BookMenu.FromSave);
		NoErrors();
	}

	[Fact]
	public void Options_LanguageVolumeAndRemapAreAppliedSavedAndLoadedAgain()
	{
		var volumes = new List<float>();
		PankapuEventHandler onVolume = args => volumes.Add(((VolumeChangeEvent)args.Event).Value);
		EventDispatcher.Singleton.addEventHandler(EEventType.VolumeChange, EventDispatcher.EPriority.Condition, onVolume);
		try
		{
			OpenMainScreen();
			// This opens the options on Language, and RightArrow moves to French. The hint's
			// {INPUT_JUMP} is then replaced by the bound key's name.
			Press(DownArrow, Return, RightArrow);
			Assert.Equal(ELanguage.fr, Prefs.Language);
			Assert.Equal("Saut : Space", m_hint.Text.text);
			// LeftArrow on Music lowers it by one step, from 1 to 0.9, and exactly one volume
			// event is expected.
			Press(DownArrow, LeftArrow);
			Assert.Equal(new[] { 0.9f }, volumes);
			// This opens the remap menu, selects the Jump item, and presses Z, which is added next
			// to Space.
			Press(DownArrow, Return, Return, Z);
			Assert.Equal("Space,Z", ((MainScreenRemapMenuItem)Menu<MainScreenRemapMenu>().Childs[0]).InputDisplay.text);
			Press(Backspace, Backspace);
			Assert.True(Menu<MainScreenMainMenu>().HasFocus);
			NoErrors();
		}
		finally { EventDispatcher.Singleton.removeEventHandler(EEventType.VolumeChange, EventDispatcher.EPriority.Condition, onVolume); }

		Restart();
		OpenMainScreen();
		Assert.Equal((ELanguage.fr, 0.9f), (Prefs.Language, Prefs.GetVolume(Volume.Music, 1f)));
		Assert.Equal("Saut : Space", m_hint.Text.text);
		// After the restart, a single frame with Z down must count as Jump, so the binding was
		// saved and loaded again.
		Input.SetKey(Z, true);
		Simulation.Step();
		Assert.True(PlayerPreferences.GameInput.Jump.IsPressed);
	}

	[Fact]
	public void BookOptions_VolumeChangedInThePauseBookIsSavedWhenQuittingToTheMainScreen()
	{
		// The book page is used in a started game, and quitting to the main screen must end that
		// game.
		Games.StartGame(0);
		var go = Obj("OptionsPage");
		var container = Add<MenuContainer>(Obj("Container", go.transform));
		// Music is the first child and Quit the second. The other radios exist only because the
		// page expects them, and they are not in the container grid.
		MenuRadioElement Radio(string name) { var text = Add<Text>(Obj(name, container.transform)); return Add<MenuRadioElement>(text.gameObject, "ValueDisplay", text); }
		var quit = Item<MenuElement>(container.gameObject, "Quit");
		Set(container, "Childs", Grid(Radio("Music"), quit));
		var page = Add<BookMenuOptionsPage>(go, "Container", container, "HintDisplay", Hidden(Add<BookMenuHintDisplay>(Obj("Hints", go.transform))),
			"VerticalGroup", Add<Image>(Obj("Group", go.transform)).rectTransform, "MusicItem", container.Childs[0], "SoundItem", Radio("Sound"),
			"VoiceItem", Radio("Voice"), "ControlsDisplayItem", Radio("ControlsDisplay"), "ControllerVibrationItem", Radio("Vibration"), "SkinItem", Radio("Skin"),
			"HintsButton", Item<MenuElement>(go, "HintsButton"), "CloseButton", Item<MenuElement>(go, "CloseButton"), "QuitButton", quit);
		Add<MenuCursor>(Obj("MenuCursor"));
		// The objects are woken and stepped before Initialize, and then stepped again before input
		// starts.
		Wake();
		Simulation.Step();
		page.Initialize();
		Simulation.Step();

		// Two LeftArrows lower music from 1 to 0.8. DownArrow then reaches Quit, and Return leaves
		// for the main screen, which saves the value.
		Press(LeftArrow, LeftArrow, DownArrow, Return);
		Until(() => SceneManager.GetActiveScene().name == "MainScreen", 120);
		Assert.False(Games.GameStarted);
		NoErrors();
		Restart();
		// Restart resets the preferences in memory, so 0.8 can only come from the file.
		Prefs.Load();
		Assert.Equal(0.8f, Prefs.GetVolume(Volume.Music, 1f));
	}

	[Fact]
	public void Localization_TextsAndImagesComeInTheChosenLanguage()
	{
		Prefs.Language = ELanguage.fr;
		Prefs.Save();
		Restart();
		var logos = new[] { ELanguage.en, ELanguage.fr }.ToDictionary(l => l, l => Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero));
		// Each language's Common asset, for example "fr/Common", gets its own logo under the key
		// "LOGO".
		foreach (var pair in logos) Resources.Load<GameLocalizationData>(pair.Key + "/Common").SetSprite("LOGO", pair.Value);
		var title = Obj("Title");
		var text = Title(title, "MENU_CONTINUE");
		// UpperCase turns "Continuer" into "CONTINUER".
		text.UpperCase = true;
		var logo = Add<LocalizedImage>(title, "Target", Add<Image>(Obj("Logo", title.transform)), "Localization", new LocalizationSpriteInfo { Key = "LOGO" });
		Wake();
		Simulation.Steps(2);
		Assert.Equal("CONTINUER", text.Text.text);
		Assert.Same(logos[ELanguage.fr], logo.Target.sprite);
		Assert.Equal("Nouvelle partie", LocalizationManager.Singleton["MENU_NEW"]);
		NoErrors();
	}
	#endregion

	#region Store check and stored preferences
	[Fact]
	public void DlcCheck_AnswersNotOwnedUnlessTheTestSetsIt()
	{
		Assert.False(Games.HasEpisode02);
		// The store check reads ownership of this app ID, which is set by the test call alone.
		Steamworks.SteamApps.SetOwnedForTest(new Steamworks.AppId_t(522750), true);
		Assert.True(Games.HasEpisode02);
	}

	[Fact]
	public void Preferences_SavedByOneRunAreReadBackByTheNext()
	{
		Prefs.Language = ELanguage.de;
		Prefs.ControlsDisplay = PlayerPreferences.EControlsDisplay.PS;
		Prefs.Vibrations = false;
		Prefs.SetVolume(Volume.Voice, 0.3f);
		Prefs.SetResolution(Screen.resolutions[1], false);
		Prefs.Save();
		Restart();
		// The file exists, but a restarted run reports the default English until Load runs.
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
		Assert.Equal(ELanguage.en, Prefs.Language);
		Prefs.Load();
		Assert.Equal((ELanguage.de, PlayerPreferences.EControlsDisplay.PS, false), (Prefs.Language, Prefs.ControlsDisplay, Prefs.Vibrations));
		// Only the voice volume was changed, so music keeps the default of 1.
		Assert.Equal((0.3f, 1f), (Prefs.GetVolume(Volume.Voice, 1f), Prefs.GetVolume(Volume.Music, 1f)));
		Assert.Equal((Screen.resolutions[1].width, false), (Prefs.GetResolutionWidth(), Prefs.GetFullscreen()));
	}
	#endregion

	#region Rules and error paths
	[Fact]
	public void SaveSlots_EraseIsWrittenAtOnceAndANewGameOnTheEmptySlotOpensTheIntro()
	{
		Games.CreateGame(0).Time = 50;
		SaveGames(Games.Save);
		Restart();
		OpenMainScreen();
		var play = Menu<MainScreenPlayMenu>();
		// This opens the play menu, selects slot 0 (which has data), and moves to the erase
		// button.
		Press(Return, Return, DownArrow);
		// The Return that erases runs inside SaveGames, so the erase must write the slots before
		// the wait ends.
		SaveGames(() => Press(Return));
		Assert.True(Slot(0).NewGame.activeSelf && play.Slots.HasFocus);
		Press(Return);
		// The slot is empty now, so the erase button is hidden and the play text reads "New game".
		Assert.False(play.Buttons.Childs[1].gameObject.activeSelf);
		Assert.Equal("New game", play.Buttons.PlayButtonText.Text.text);
		Press(Return);
		Until(() => SceneManager.GetActiveScene().name == "C01_Intro", 120);
		Assert.Equal(0u, Games.CurrentData.Time);
		Assert.False(BookMenu.FromSave);
		NoErrors();
		Restart();
		Games.Load();
		// A fresh run that loads the file finds no game in slot 0.
		Assert.False(Games.HasGameData(0));
	}

	[Fact]
	public void PlayMenu_OpensOnTheFirstSlotAgainAfterGoingBack()
	{
		OpenMainScreen();
		var slots = Menu<MainScreenPlayMenu>().Slots;
		Press(Return, DownArrow);
		Assert.Same(Slot(1), slots.SelectedChild);
		// Going back and opening the play menu again resets the selection to slot 0 instead of
		// keeping slot 1.
		Press(Backspace, Return);
		Assert.True(slots.HasFocus);
		Assert.Same(Slot(0), slots.SelectedChild);
		NoErrors();
	}

	/// <summary>
	/// The buttons are Play, Options, Credits, Quit. With none hidden, five DownArrows stop on Quit
	/// without wrapping. With Credits hidden, two go Play, Options, Quit. With Options hidden, one
	/// goes from Play to Credits.
	/// </summary>
	[Theory]
	[InlineData(null, 5, "QuitButton")]
	[InlineData("CreditsButton", 2, "QuitButton")]
	[InlineData("OptionsButton", 1, "CreditsButton")]
	public void MainMenu_SelectionSkipsHiddenButtonsAndStopsAtTheEnd(string hidden, int downs, string selected)
	{
		OpenMainScreen();
		var main = Menu<MainScreenMainMenu>();
		if (hidden != null) main.Childs.Items.First(b => b.name == hidden).gameObject.SetActive(false);
		Press(Enumerable.Repeat(DownArrow, downs).ToArray());
		Assert.Equal(selected, main.SelectedChild.name);
		// UpArrow must move the selection away, so the selection is not stuck on the last button.
		Press(UpArrow);
		Assert.NotEqual(selected, main.SelectedChild.name);
	}

	[Fact]
	public void Loading_ARequestDuringALoadRunsAfterItAndOnlyTheLatestOne()
	{
		// Three requests in one frame: Credits starts, BookMenu is replaced by the later
		// C01_Intro, and each load is preceded by the Loading scene.
		Loading.LoadScene("Credits");
		Loading.LoadScene("BookMenu");
		Loading.LoadScene("C01_Intro");
		Simulation.Steps(30);
		Assert.Equal(new[] { "Loading", "Credits", "Loading", "C01_Intro" }, m_loaded);
		NoErrors();
	}

	[Fact]
	public void GameData_EveryProgressFieldSurvivesSaveAndLoad()
	{
		var data = Games.CreateGame(2);
		// ClearNewlyUnlocked(1, 0) is checked after loading as not newly unlocked, while level (2,
		// 3) keeps its flag.
		data.LifePoints = 250; data.Time = 4000; data.SetCurrentLevel(2, 3); data.UnlockLevel(2, 3); data.ClearNewlyUnlocked(1, 0); data.VisitLevel(1, 1, 2);
		data.SeenDialogs.Add("D1"); data.SeenHints.Add(4); data.SeenMiniHints.Add(5);
		data.ChaptersData.AddCaugthMudjin(1, 1, 0, 2); data.ChaptersData.AddNagito(1, 1, 1, 3); data.ChaptersData.AddLutanite(1, 2, 0, 1); data.ChaptersData.AddLutaniteFragment(2, 1, 0, 7);
		var level = data.ChaptersData.GetChapterData(1).GetLevelData(1);
		level.TimeTrialTimes.Add(9000); level.TimeTrialGhost.Add(new TimeManager.GhostPositionInfo(1.5f, new Vector2(2, 3), 2));
		data.CaughtAnimyths.Add(7); data.CaughtKeyObjects.Add(11); data.CaughtMemoliths.Add(12); data.CaughtMytholiths.Add(13);
		// Quest 1 is moved from started to completed. After loading, 5 must be the only started
		// quest.
		data.StartedQuests.Remove(1); data.CompletedQuests.Add(1);
		data.StartedQuests[5] = new GameDataManager.GameData.QuestInfo(); data.StartedQuests[5].CompletedObjectives.Add(1);
		data.SetBoolVariable("Door", true); data.SetIntVariable("Coins", 42);
		data.CaughtNebulas.Add(NebulaData.ENabulaGroup.Inyan); data.EquipNebula(EAegisType.Ardour, 21); data.SetNebulaAtSlot(EAegisType.Faith, 3, 22);
		SaveGames(Games.Save);
		Restart();

		Games.Load();
		var back = Games.GetGameData(2);
		// Only slot 2 was created, so slots 0, 1 and 3 must stay empty after loading.
		Assert.True(new[] { 0, 1, 3 }.All(i => !Games.HasGameData(i)));
		back.GetCurrentLevel(out int chapter, out int levelIndex);
		Assert.Equal((250, 4000u, 2, 3), (back.LifePoints, back.Time, chapter, levelIndex));
		Assert.True(back.HasUnlockedLevel(2, 3) && back.IsNewlyUnlocked(2, 3) && !back.IsNewlyUnlocked(1, 0) && back.HasVisitedLevel(1, 1, 2));
		Assert.True(back.SeenDialogs.Contains("D1") && back.SeenHints.Contains(4) && back.SeenMiniHints.Contains(5));
		Assert.True(back.ChaptersData.HasCaugthMudjin(1, 1, 0, 2) && back.ChaptersData.HasCaughtNagito(1, 1, 1, 3)
			&& back.ChaptersData.HasCaughtLutanite(1, 2, 0, 1) && back.ChaptersData.HasCaughtLutaniteFragment(2, 1, 0, 7));
		level = back.ChaptersData.GetChapterData(1).GetLevelData(1);
		Assert.Equal(new[] { 9000 }, level.TimeTrialTimes);
		Assert.Equal((1.5f, new Vector2(2, 3), 2), (level.TimeTrialGhost[0].Time, level.TimeTrialGhost[0].Position, level.TimeTrialGhost[0].Part));
		Assert.True(back.CaughtAnimyths.Contains(7) && back.CaughtKeyObjects.Contains(11) && back.CaughtMemoliths.Contains(12) && back.CaughtMytholiths.Contains(13));
		Assert.Equal((5, 1, 1), (back.StartedQuests.Keys.Single(), back.StartedQuests[5].CompletedObjectives.Single(), back.CompletedQuests.Single()));
		Assert.Equal((true, 42), (back.GetBoolVariable("Door"), back.GetIntVariable("Coins")));
		Assert.Equal(NebulaData.ENabulaGroup.Inyan, back.CaughtNebulas.Single());
		Assert.Equal((21, 22), (back.GetEquipedNebula(EAegisType.Ardour), back.GetNebulaAtSlot(EAegisType.Faith, 3)));
	}

	[Theory]
	[InlineData(0)]
	[InlineData(21)]
	[InlineData(-1)]
	public void GameData_LoadOfAMissingOrBrokenFileReportsFailure(int keptBytes)
	{
		Games.CreateGame(0).Time = 7;
		SaveGames(Games.Save);
		var path = Path.Combine(Application.persistentDataPath, "savedGames.bin");
		if (keptBytes < 0) File.Delete(path);
		else File.WriteAllBytes(path, File.ReadAllBytes(path).Take(keptBytes).ToArray());
		Restart();
		var results = new List<bool>();
		Games.LoadingEnd += results.Add;
		Games.Load();
		Assert.Equal(new[] { false }, results);
	}

	[Theory]
	[InlineData(ELanguage.en, "MENU_CONTINUE", "Continue")]
	[InlineData(ELanguage.fr, "MENU_CONTINUE", "Continuer")]
	[InlineData(ELanguage.jp, "MENU_CONTINUE", "as authored")]
	[InlineData(ELanguage.en, "NOT_IN_SHEET", "")]
	public void Localization_TextOfAKeyInTheChosenLanguage(ELanguage language, string key, string expected)
	{
		Prefs.Language = language;
		var text = Title(Obj("Title"), key);
		text.Text.text = "as authored";
		Wake();
		Simulation.Steps(2);
		Assert.Equal(expected, text.Text.text ?? "");
		if (language != ELanguage.jp) Assert.Equal(expected, LocalizationManager.Singleton[key]);
		NoErrors();
	}

	[Theory]
	[InlineData("KEY;en\nA;x\n", "KEY,en|A,x")]
	[InlineData("K;\"a;b\";\"say \"\"hi\"\"\"\r\nL;;\"two\nlines\"", "K,a;b,say \"hi\"|L,,two\nlines")]
	[InlineData("K;v;", "K,v")]
	public void LocalizationSheet_CellsKeepQuotedSemicolonsQuotesAndLineBreaks(string csv, string expected)
	{
		var reader = new fgCSVReader();
		reader.Parse(csv);
		Assert.Equal(expected, string.Join("|", reader.Lines.Select(line => string.Join(",", line))));
	}

	/// <summary>
	/// The volume is clamped to 0..1 and shown in tenths rounded to the nearest: -0.5 shows as "0",
	/// 1.7 shows as "10", and 0.74 is kept as 0.74 and shows as "7".
	/// </summary>
	[Theory]
	[InlineData(-0.5f, 0f, "0")]
	[InlineData(1.7f, 1f, "10")]
	[InlineData(0.74f, 0.74f, "7")]
	public void Preferences_VolumeStaysInBoundsAndShowsAsTheNearestStep(float set, float kept, string step)
	{
		Prefs.SetVolume(Volume.Sound, set);
		Prefs.Save();
		Restart();
		OpenMainScreen();
		Press(DownArrow, Return);
		Assert.Equal(kept, Prefs.GetVolume(Volume.Sound, 1f));
		Assert.Equal(step, Menu<MainScreenOptionsMenu>().SoundItem.ValueDisplay.text);
	}

	[Fact]
	public void Preferences_VSyncTurnedOffIsAppliedAgainOnTheNextRun()
	{
		OpenMainScreen();
		// Three DownArrows from Language reach VSync, and RightArrow moves to its second value,
		// Off.
		Press(DownArrow, Return, DownArrow, DownArrow, DownArrow, RightArrow);
		Assert.Equal(0, QualitySettings.vSyncCount);
		Press(Backspace);
		Restart();
		// The value must come back at boot, before the options menu is opened again.
		Boot();
		Assert.Equal(0, QualitySettings.vSyncCount);
		Press(DownArrow, Return);
		Assert.Equal("Off", Menu<MainScreenOptionsMenu>().VSyncItem.ValueDisplay.text);
		NoErrors();
	}

	[Fact]
	public void Preferences_ResolutionChosenReachesTheScreenAndIsAppliedAgainOnTheNextRun()
	{
		OpenMainScreen();
		// Four DownArrows reach Resolution, and RightArrow takes the next resolution. One more
		// DownArrow reaches Fullscreen, and RightArrow turns it off.
		Press(DownArrow, Return, DownArrow, DownArrow, DownArrow, DownArrow, RightArrow, DownArrow, RightArrow);
		Assert.Equal((1366, 768, false), (Screen.width, Screen.height, Screen.fullScreen));
		Press(Backspace);
		Restart();
		// A restart puts the screen back at 1920 wide, so the later check shows that the boot
		// applies the saved resolution.
		Assert.Equal(1920, Screen.width);
		Boot();
		Assert.Equal((1366, 768, false), (Screen.width, Screen.height, Screen.fullScreen));
		NoErrors();
	}

	[Fact]
	public void Preferences_ASavedSkinThatIsNoLongerAvailableFallsBackToTheRegularOne()
	{
		Prefs.SpecialSkin = AegisDisplay.ESpecialSkin.Nightmare;
		Prefs.Save();
		Restart();
		Prefs.Load();
		// The saved Nightmare skin is not kept. Loading returns None.
		Assert.Equal(AegisDisplay.ESpecialSkin.None, Prefs.SpecialSkin);
	}
	#endregion

	#region Frames, input and runs
	/// <summary>
	/// The exceptions are joined into the failure message, so a failing test shows what was thrown.
	/// </summary>
	static void NoErrors() { Assert.True(Simulation.Exceptions.Count == 0, string.Join("\n", Simulation.Exceptions)); }

	static void Until(Func<bool> done, int maxFrames)
	{
		// Steps until done or maxFrames. A condition already true costs no frames, and the last
		// check fails the test if the frames ran out.
		for (int i = 0; i < maxFrames && !done(); i++) Simulation.Step();
		Assert.True(done(), "not reached in " + maxFrames + " frames");
	}

	// Each key is pressed for a frame, then the menus get time for their fades.
	static void Press(params KeyCode[] keys)
	{
		foreach (var key in keys)
		{
			// The key is held for exactly one frame and then released for 40 frames before the
			// next key, so each press is seen once.
			Input.SetKey(key, true);
			Simulation.Step();
			Input.SetKey(key, false);
			Simulation.Steps(40);
		}
	}

	// Runs what saves the slots and waits for the save's worker to end.
	static void SaveGames(Action save)
	{
		using (var done = new System.Threading.ManualResetEventSlim())
		{
			// The handler asserts that the save succeeded and releases the wait. The test fails if
			// no end comes within 5 seconds.
			EventHandler<GameDataManager.SaveEventArgs> onEnd = (s, e) => { Assert.True(e.Success); done.Set(); };
			Games.SaveEnded += onEnd;
			save();
			Assert.True(done.Wait(5000), "the save did not end");
			// Removed once the save ends, so a later save doesn't call into a disposed wait
			// handle.
			Games.SaveEnded -= onEnd;
		}
	}

	void Boot()
	{
		// FirstScreen starts the registered chain of Loading, SplashScreen and MainScreen. It may
		// take up to 300 frames until the main menu has focus.
		SceneManager.LoadScene("FirstScreen");
		Until(() => Menu<MainScreenMainMenu>() && Menu<MainScreenMainMenu>().HasFocus, 300);
	}

	void OpenMainScreen()
	{
		// Loads the main screen directly, skipping the boot chain and the loading of preferences
		// at boot.
		SceneManager.LoadScene("MainScreen");
		Until(() => Menu<MainScreenMainMenu>() && Menu<MainScreenMainMenu>().HasFocus, 120);
	}

	/// <summary>
	/// Returns null until BuildMainScreen has set m_screen, so Until's condition can run before the
	/// screen exists.
	/// </summary>
	T Menu<T>() where T : MainScreenAbstractMenu { return m_screen ? m_screen.Menus.OfType<T>().FirstOrDefault() : null; }
	MainScreenPlayMenuSlotsItem Slot(int index) { return (MainScreenPlayMenuSlotsItem)Menu<MainScreenPlayMenu>().Slots.Childs[index]; }

	// A new run of the game: the engine forgets all but the files on disk; the game's static state starts again.
	void Restart()
	{
		GameRun.Restart();
		m_roots.Clear();
		m_loaded.Clear();

		// The sheet and the interface sounds are registered on every run, since GameRun.Restart
		// forgets all but the files on disk.
		ImportSheet(Sheet);
		var sounds = Simulation.CreatePrefab("InterfaceSoundManager", typeof(InterfaceSoundManager));
		Set(sounds.GetComponent<InterfaceSoundManager>(), "NavigationEmitter", sounds.AddComponent<StudioEventEmitter>(),
			"ValidationEmitter", sounds.AddComponent<StudioEventEmitter>(), "ReturnEmitter", sounds.AddComponent<StudioEventEmitter>());
		Resources.Register("InterfaceSoundManager", sounds);
		// A main quest order with a single quest, ID 1.
		var quest = ScriptableObject.CreateInstance<QuestData>();
		quest.ID = 1;
		Resources.Register("Quests/Quest001", quest);
		var order = ScriptableObject.CreateInstance<MainQuestOrder>();
		order.Order = new[] { quest };
		Resources.Register("MainQuestOrder", order);

		// Each scene name maps to a builder that runs when that scene loads. Credits, C01_Intro
		// and BookMenu are empty, because tests only check that they are reached.
		SceneManager.RegisterScene("FirstScreen", s => { Add<FirstScreen>(Obj("FirstScreen")); Wake(); });
		SceneManager.RegisterScene("Loading", s => BuildLoading());
		SceneManager.RegisterScene("SplashScreen", s =>
		{
			m_languageAtSplash = Prefs.Language;
			// The splash's only state loads MainScreen, which goes through Loading as the boot
			// test expects.
			Add<PlayMakerFSM>(Obj("Splash")).Fsm.AddState("Load", new Pankapu.Playmaker.LoadLevel { Level = "MainScreen" });
			Wake();
		});
		SceneManager.RegisterScene("MainScreen", s => BuildMainScreen());
		foreach (var name in new[] { "Credits", "C01_Intro", "BookMenu" }) SceneManager.RegisterScene(name, s => { });
	}

	// What the editor's import makes of the sheet: one GameLocalizationData per language, in Resources under "<language>/<group>".
	static void ImportSheet(string csv)
	{
		var reader = new fgCSVReader();
		reader.Parse(csv);
		var header = reader.Lines[0];
		// Column 0 holds the keys, and each later column becomes one language's asset mapping key
		// to cell. The header must name ELanguage values for Enum.Parse.
		for (int column = 1; column < header.Count; column++)
		{
			var data = ScriptableObject.CreateInstance<GameLocalizationData>();
			data.FillTexts(reader.Lines.Skip(1).ToDictionary(row => row[0], row => row[column]));
			Resources.Register(GameLocalizationData.GenerateResourcePath(Enum.Parse<ELanguage>(header[column]), new LocalizationGroup()), data);
		}
	}
	#endregion

	#region Scenes
	void BuildLoading()
	{
		var canvas = Obj("Canvas");
		// The loading screen's label uses the LOADING key.
		Add<Loading>(Obj("Loading"), "Camera", Add<Camera>(Obj("Camera")), "Localization", Info("LOADING"), "LoadingBar", Add<Image>(Obj("Bar", canvas.transform)),
			"LoadingText", Add<Text>(Obj("Text", canvas.transform)));
		Wake();
	}

	void BuildMainScreen()
	{
		// The data loader is built before the menus, and Wake at the end activates every root of
		// the scene at once.
		Loader();
		var root = Obj("MainScreen");
		var background = Add<Animator>(Obj("Background", root.transform));
		Add<MenuAnimatorClips>(background.gameObject);

		// The button order fixes what each DownArrow reaches in the tests.
		var main = Menu<MainScreenMainMenu>(root, Id.Main, "PlayButton", "OptionsButton", "CreditsButton", "QuitButton");

		var play = Menu<MainScreenPlayMenu>(root, Id.Play);
		var slots = Obj("Slots", play.transform);
		// Three save slots, indexed 0 to 2.
		Add<MainScreenPlayMenuSlots>(slots, "Animator", play.GetComponent<Animator>(), "Childs", Grid(Enumerable.Range(0, 3).Select(i => Slot(slots, i)).ToArray()));
		var buttons = Obj("Buttons", play.transform);
		// The play text switches between the MENU_NEW and MENU_CONTINUE texts, depending on
		// whether the slot has data.
		Add<MainScreenPlayMenuButtons>(buttons, "PlayButtonText", LocText(buttons, "PlayText", ""), "StartKey", Info("MENU_NEW"),
			"ContinueKey", Info("MENU_CONTINUE"), "Childs", Grid(Item<MenuElement>(buttons, "PlayButton"), Item<MenuElement>(buttons, "EraseButton")));
		// The play menu's own grid holds only the slots. The buttons are a separate container it
		// moves focus to.
		Set(play, "Childs", Grid(slots.GetComponent<MainScreenPlayMenuSlots>()), "Slots", slots.GetComponent<MainScreenPlayMenuSlots>(), "Buttons", buttons.GetComponent<MainScreenPlayMenuButtons>(),
			"GameEnterEmitter", Add<StudioEventEmitter>(play.gameObject));

		var options = Menu<MainScreenOptionsMenu>(root, Id.Options);
		MenuRadioElement Radio(string name)
		{
			var go = Obj(name, options.transform);
			var text = Add<Text>(Obj("Value", go.transform));
			// Each value is shown through a localized text, so values such as ON and OFF follow
			// the language.
			return Add<MenuRadioElement>(go, "ValueDisplay", text, "LocalizedValueDisplay", Add<LocalizedUIText>(text.gameObject, "Text", text));
		}
		Set(options, "LanguageItem", Radio("Language"), "MusicItem", Radio("Music"), "ControlsDisplayItem", Radio("ControlsDisplay"),
			"ControllerVibrationItem", Radio("Vibration"), "ResolutionsItem", Radio("Resolution"), "FullscreenItem", Radio("Fullscreen"),
			"VSyncItem", Radio("VSync"), "AntialiasingItem", Radio("Antialiasing"), "SoundItem", Radio("Sound"), "VoiceItem", Radio("Voice"));
		// On comes first and Off second, so RightArrow from the initial value reaches Off.
		var onOff = new[] { new MainScreenOptionsMenu.BoolInfo { Value = true, Label = Info("ON") }, new MainScreenOptionsMenu.BoolInfo { Value = false, Label = Info("OFF") } };
		// Only these six items are reachable with the arrows, in this order. The sound, voice,
		// controls, vibration and antialiasing items are set above but left out of the grid.
		Set(options, "Childs", Grid(options.LanguageItem, options.MusicItem, Item<MenuElement>(options.gameObject, "CustomizeKeyboard"), options.VSyncItem,
			options.ResolutionsItem, options.FullscreenItem), "VSync", onOff, "Fullscreen", onOff);

		var remap = Menu<MainScreenRemapMenu>(root, Id.Remap);
		// The remap menu holds a single item, bound to the Jump action, which shows its keys in
		// InputDisplay.
		Set(remap, "Title", LocText(remap.gameObject, "Title", ""), "Childs", Grid(Item<MainScreenRemapMenuItem>(remap.gameObject, "Jump", "Action", "Jump",
			"InputDisplay", Add<Text>(Obj("Keys", remap.transform)))));

		m_screen = Add<MainScreen>(root, "Background", background, "BackgroundScript", Add<MainScreenBackground>(background.gameObject),
			"Menus", new MainScreenAbstractMenu[] { main, play, options, remap }, "VersionDisplay", Add<Text>(Obj("Version", root.transform)));
		// The jump hint is built after the menus. Tests read it to check the language and key
		// substitution.
		m_hint = LocText(root, "Hint", "HINT_JUMP");
		Add<MenuCursor>(Obj("MenuCursor"));
		Wake();
	}

	T Menu<T>(GameObject root, Id id, params string[] buttons) where T : MainScreenAbstractMenu
	{
		var go = Obj(typeof(T).Name, root.transform);
		// AutoFocus is off for every menu. The menu's child buttons are main menu buttons named as
		// given.
		var menu = Add<T>(go, "ID", id, "AutoFocus", false, "Childs", Grid(buttons.Select(b => Item<MainScreenMainMenuButton>(go, b)).ToArray()));
		var animator = Add<Animator>(go);
		Add<MenuAnimatorClips>(go);
		// Animator is assigned only when the menu type has a public field of that name.
		if (typeof(T).GetField("Animator") != null) Set(menu, "Animator", animator);
		return menu;
	}

	MainScreenPlayMenuSlotsItem Slot(GameObject parent, int index)
	{
		var go = Obj("Slot" + index, parent.transform);
		var life = Obj("Life", go.transform);
		// Five life orbs per slot. The saved-slot test counts the active ones.
		var orbs = Enumerable.Range(0, 5).Select(i => Add<RawImage>(Obj("Orb" + i, life.transform))).ToArray();
		return Add<MainScreenPlayMenuSlotsItem>(go, "NewGame", Obj("NewGame", go.transform), "LifeContainer", life, "Time", Add<Text>(Obj("Time", go.transform)),
			"QuestName", Add<Text>(Obj("Quest", go.transform)), "Animator", Add<Animator>(go), "Life", Add<MainScreenPlayMenuSlotsItemLife>(life, "LifeOrbs", orbs),
			"NoQuest", Info("NO_QUEST"));
	}

	/// <summary>
	/// One default localization group. EditGameData is off.
	/// </summary>
	void Loader() { Add<DataLoader>(Obj("DataLoader"), "LocalizationGroup", new[] { new LocalizationGroup() }, "EditGameData", false); }
	LocalizedUIText Title(GameObject root, string key) { Loader(); return LocText(root, "Label", key); }

	LocalizedUIText LocText(GameObject parent, string name, string key)
	{
		var text = Add<Text>(Obj(name, parent.transform));
		return Add<LocalizedUIText>(text.gameObject, "Text", text, "Localization", Info(key));
	}

	T Item<T>(GameObject parent, string name, params object[] fields) where T : MenuElement { return Add<T>(Obj(name, parent.transform), fields); }
	static T Hidden<T>(T component) where T : Component { component.gameObject.SetActive(false); return component; }
	/// <summary>
	/// Rows equal the item count, so the grid is a single column navigated with up and down.
	/// </summary>
	static MenuContainer.ChildsArray Grid(params MenuElement[] items) { return new MenuContainer.ChildsArray { Rows = items.Length, Items = items }; }
	static LocalizationInfo Info(string key) { return new LocalizationInfo { Group = new LocalizationGroup(), Key = key }; }
	#endregion

	#region Scene files
	// An object as a scene file holds it: roots are built inactive and woken together once the scene is read.
	GameObject Obj(string name, Transform parent = null)
	{
		var go = new GameObject(name);
		// A child keeps its parent and stays active. A root starts inactive and waits for Wake.
		if (parent != null) go.transform.SetParent(parent, false);
		else { go.SetActive(false); m_roots.Add(go); }
		return go;
	}

	/// <summary>
	/// Activates the roots in creation order and clears the list, so the next Wake only touches
	/// roots built after this one.
	/// </summary>
	void Wake() { m_roots.ForEach(go => go.SetActive(true)); m_roots.Clear(); }
	#endregion
}
