using System;
using System.Collections.Generic;
using System.Reflection;
using Pankapu;
using UnityEngine;
using UnityEngine.SceneManagement;
using static UnityEngine.SceneFile;
using Xunit;

public class SceneryTests
{
	public SceneryTests() { GameRun.Restart(); }

	static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, bool active = true)
	{
		var go = new GameObject(name);
		go.SetActive(active);
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	// The data assets the game loads from its resources: quests, their order and the game variables.
	static void Data()
	{
		var order = ScriptableObject.CreateInstance<MainQuestOrder>();
		order.Order = new QuestData[2];
		for (int id = 1; id <= 2; id++)
		{
			var q = order.Order[id - 1] = ScriptableObject.CreateInstance<QuestData>();
			q.ID = id;
			q.Objectives = new[] { new QuestData.Objective(), new QuestData.Objective() };
			Resources.Register("Quests/Quest" + id, q);
		}
		Resources.Register("MainQuestOrder", order);
		Resources.Register("GameDataVarsList", ScriptableObject.CreateInstance<GameDataVarList>());
	}

	// The speech bubble prefab of in-game dialogs.
	static InGameDialogDisplay Bubble()
	{
		var go = Obj("Bubble", active: false);
		RectTransform Rect(string name) => Obj(name, go.transform).AddComponent<RectTransform>();
		var text = Add<UnityEngine.UI.Text>(Obj("Text", go.transform));
		var tail = Rect("Tail");
		var bubble = Add<InGameDialogDisplay>(go, "RectTransform", go.AddComponent<RectTransform>(), "BackgroundTransform", Rect("Background"),
			"Tail", tail.gameObject, "TailTransform", tail, "TextDisplay", text, "TextTransform", text.rectTransform);
		return Simulation.MarkAsAsset(bubble);
	}

	// A level text table holding these texts (key, text, more keys and texts), as the level's localization asset would.
	static LocalizationInfo Text(string key, string text, params string[] more)
	{
		var group = new LocalizationGroup { Type = LocalizationGroup.EType.Level, IntParam1 = 98, IntParam2 = 1 };
		var data = ScriptableObject.CreateInstance<GameLocalizationData>();
		var texts = new Dictionary<string, string> { { key, text } };
		for (int i = 0; i < more.Length; i += 2) texts[more[i]] = more[i + 1];
		typeof(GameLocalizationData).GetField("Data", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(data, texts);
		while (LocalizationManager.Singleton.ContainsData(group)) LocalizationManager.Singleton.RemoveData(group);
		LocalizationManager.Singleton.AddData(group, data);
		return new LocalizationInfo { Group = group, Key = key };
	}

	// The book menu scene: the book, its tabs and its pages (each page given as (page, tab)).
	static void BookScene(params (BookMenuPage page, BookMenuPage.ETabIdentifier tab)[] pages)
	{
		SceneManager.RegisterScene("BookMenu", scene =>
		{
			var go = Obj("BookMenu", active: false);
			Add<MenuCursor>(Obj("MenuCursor", go.transform));
			Animator Anim(string name) => Add<Animator>(Obj(name, go.transform));
			Spine.Unity.SkeletonGraphic Graphic(string name) => Add<Spine.Unity.SkeletonGraphic>(Obj(name, go.transform));
			var tabs = new List<BookMenuTab>();
			foreach (var (page, tab) in pages)
			{
				page.transform.SetParent(go.transform, false);
				page.Tab = tab;
				if (!tabs.Exists(t => t.TabIdentifier == tab)) tabs.Add(Add<BookMenuTab>(Obj("Tab" + tab, go.transform), "TabIdentifier", tab, "Animator", Anim("TabAnim")));
			}
			Add<BookMenu>(go, "Animator", Add<Animator>(go), "Camera", Obj("BookCamera", go.transform), "Background", Obj("Background", go.transform),
				"Darken", Obj("Darken", go.transform), "MusicPlayer", Obj("MusicPlayer", go.transform), "BookBackground", Graphic("BookBackground"),
				"PageContent", Graphic("PageContent"), "PageTurn", Graphic("PageTurn"), "PageTurnContent", Graphic("PageTurnContent"),
				"SwitchPageLeftKeyboard", Anim("LeftKeyboard"), "SwitchPageLeftConsole", Anim("LeftConsole"), "SwitchPageRightKeyboard", Anim("RightKeyboard"),
				"SwitchPageRightConsole", Anim("RightConsole"), "Back", Add<LocalizedUIText>(Obj("Back", go.transform), "Localization", new LocalizationInfo { Group = new LocalizationGroup(), Key = "BACK" }, "Text", Add<UnityEngine.UI.Text>(Obj("BackText", go.transform))),
				"PopEventEmitter", Add<FMODUnity.StudioEventEmitter>(go), "PageEventEmitter", Add<FMODUnity.StudioEventEmitter>(Obj("PageSound", go.transform)),
				"RTTCamera", Add<Camera>(Obj("RTTCamera", go.transform)), "TurnPageRTTCamera", Add<Camera>(Obj("TurnPageCamera", go.transform)),
				"BookPageCanvas", Obj("BookPageCanvas", go.transform).transform, "Pages", Array.ConvertAll(pages, p => p.page), "Tabs", tabs.ToArray());
			go.SetActive(true);
		});
	}

	// A mytholith's details page, as the book holds it (inactive until shown).
	static BookMenuMytholithDetailPage DetailPage(BookMenuPage.EIdentifier id = BookMenuPage.EIdentifier.MytholithsDetails)
	{
		var go = Obj("DetailPage", active: false);
		return Add<BookMenuMytholithDetailPage>(go, "Identifier", id, "Display", Add<UnityEngine.UI.Image>(Obj("Display", go.transform)),
			"Name", Add<UnityEngine.UI.Text>(Obj("Name", go.transform)), "Description", Add<UnityEngine.UI.Text>(Obj("Description", go.transform)),
			"LeftPart", Obj("Left", go.transform), "RightPart", Obj("Right", go.transform));
	}

	// The hint panel of the game's interface (its container waits inactive for a hint).
	static Hint HintPanel()
	{
		var go = Obj("HintPanel", active: false);
		var container = Obj("Container", go.transform, active: false);
		var sprites = new Sprite[4];
		for (int i = 0; i < 4; i++) sprites[i] = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
		var hint = Add<Hint>(go, "Container", Add<HintContainer>(container), "ContainerAnimator", Add<Animator>(container),
			"Background", Add<UnityEngine.UI.Image>(Obj("Background", go.transform)), "Image", Add<UnityEngine.UI.Image>(Obj("Image", go.transform)),
			"Title", Add<UnityEngine.UI.Text>(Obj("Title", go.transform)), "Text", Add<UnityEngine.UI.Text>(Obj("Text", go.transform)),
			"Backgrounds", sprites, "TitleColors", new Color[4], "FadeInEmitter", Add<FMODUnity.StudioEventEmitter>(go));
		go.SetActive(true);
		return hint;
	}

	static Sprite Picture() { return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero); }

	// The dialog box and the mini hint panel of the game's interface (containers inactive until shown) and the level's data
	// loader with its dialog asset: DIALOG_01 has two steps, the second spoken by the left character and changing the music.
	static (DialogBox box, HintMini mini) DialogPanels()
	{
		DialogCharacterData Speaker(string name) => Set(ScriptableObject.CreateInstance<DialogCharacterData>(), "Sprite", Picture(), "TranslationKey", name);
		var list = ScriptableObject.CreateInstance<DialogDataList>();
		list["DIALOG_01"] = new DialogData { Data = new[] { new DialogStepData { RightCharacter = Speaker("DJAN") },
			new DialogStepData { LeftCharacter = Speaker("PANKAPU"), LeftCharacterIsSpeaking = true, Event = "event:/Music/Dialog",
			MusicParameters = { new FMODUnity.ParamRef { Name = "Tension", Value = 1 } } } } };
		Add<DataLoader>(Obj("DataLoader", active: false), "LocalizationGroup", new LocalizationGroup[0], "DialogAsset", list).gameObject.SetActive(true);
		var go = Obj("Dialogs");
		GameObject Box(string name) => Obj(name, go.transform, active: false);
		UnityEngine.UI.Text Label(GameObject box, string name) => Add<UnityEngine.UI.Text>(Obj(name, box.transform));
		UnityEngine.UI.Image Image(GameObject box) => Add<UnityEngine.UI.Image>(Obj("Image", box.transform));
		var dialog = Box("DialogBox");
		var mini = Box("HintMini");
		return (Add<DialogBox>(go, "Container", dialog, "Portrait", Image(dialog), "Name", Label(dialog, "Name"), "Text", Label(dialog, "Text")),
			Add<HintMini>(go, "Container", mini, "Image", Image(mini), "Text", Label(mini, "Text")));
	}

	static HintData HintAsset(HintData.EColor color)
	{
		var data = ScriptableObject.CreateInstance<HintData>();
		data.Color = color;
		return data;
	}

	// What the hint panel's animator does: the fade-in clip ends, a key is pressed, the fade-out clip ends.
	static void ReadHint(Hint panel)
	{
		panel.Container.SendMessage("FadeInEnd");
		Press(KeyCode.Space);
		Assert.True(panel.ContainerAnimator.GetBool("fadeOut"));
		panel.Container.SendMessage("End");
		Simulation.Step();
	}

	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Simulation.Step();
		Input.SetKey(key, false);
		Simulation.Step();
	}

	// The level scene: game manager, dialog manager, a player and the main camera following it.
	internal static (GameCamera cam, Player player) Level()
	{
		Data();
		GameDataManager.Singleton.StartGame(0);
		var root = Obj("Level", active: false);
		Add<GameManager>(Obj("GameManager", root.transform));
		var canvas = Obj("Canvas", root.transform).AddComponent<RectTransform>();
		Add<InGameDialogManager>(Obj("InGameDialogManager", root.transform), "Prefabs", new[] { Bubble() }, "Container", canvas, "DialogContainer", canvas);
		Add<Checkpoint>(Obj("Checkpoint", root.transform), "Default", true);
		var player = Add<Player>(Obj("Player", root.transform));
		var box = Add<BoxCollider2D>(player.gameObject, "size", new Vector2(1, 2), "offset", new Vector2(0, 1));
		Add<PositionCollider>(player.gameObject, "Target", player, "Collider", box);
		var gravity = Add<GravityBehaviourSelector>(player.gameObject, "Behaviours", new AbstractGravityBehaviour[] { Add<GravityBehaviour>(player.gameObject,
			"PositionCollider", box, "PlatformLayers", (LayerMask)LayerMask.GetMask("Obstacle")) });
		Add<Player>(player.gameObject, "Behaviour", Add<GravityActorMovementBehaviour>(player.gameObject, "Actor", player, "GravityBehaviourSelector", gravity));
		Add<BoxCollider2D>(Obj("Ground", root.transform, 0, -1), "size", new Vector2(100, 2)).gameObject.layer = LayerMask.NameToLayer("Obstacle");
		var camGo = Obj("MainCamera", root.transform);
		camGo.tag = "MainCamera";
		var unity = Add<Camera>(camGo, "orthographicSize", 5f);
		Add<Camera>(Obj("BlackBarCamera", camGo.transform));
		var cam = Add<GameCamera>(camGo, "Camera", unity, "Target", player.transform, "AffectedByPause", EPauseType.Pause | EPauseType.Dialog | EPauseType.Hint);
		Add<MusicPlayer>(Obj("Music", root.transform), "Event", "event:/Music/Level");
		root.SetActive(true);
		Simulation.Step();
		// The player's spawn ends (as the spawn action would tell it), which lets the camera move.
		EventDispatcher.Singleton.Dispatch(new SpawnEndEvent { Target = player });
		return (cam, player);
	}

	// Job 16: the game camera follows its target (centred mode, target offset 1 unit up).
	[Fact]
	public void Camera_follows_its_target()
	{
		var (cam, player) = Level();
		player.transform.position = new Vector3(10, 0, 0);
		Simulation.Steps(120);
		Assert.Empty(Simulation.Exceptions);
		Assert.Equal(10f, cam.Position.x, 1);
		Assert.Equal(1f, cam.Position.y, 1);
	}

	// Job 15: a PlayMaker state runs the game's CutScene action (OnEnter through the FSM), which
	// pauses the game and plays a cutscene whose items (Trigger through the cutscene player) set the music, start a
	// quest and force the camera mode of the actor of their track group; the cutscene's end ends the state.
	[Fact]
	public void Scripted_cutscene_drives_music_quest_and_camera_then_ends_its_state()
	{
		var (cam, player) = Level();
		var quest = QuestData.GetQuestById(2);
		var go = Obj("Cutscene", active: false);
		var cutscene = Add<CinemaDirector.Cutscene>(go, "Duration", 2f);
		Add<CinemaDirector.SetMusic>(Obj("Music", go.transform), "Firetime", 0.5f, "FmodEvent", "event:/Music/Boss");
		Add<CinemaDirector.QuestStart>(Obj("Quest", go.transform), "Firetime", 0.8f, "Quest", quest);
		var group = Add<CinemaDirector.ActorTrackGroup>(Obj("CameraGroup", go.transform), "Actor", cam.transform);
		Add<CinemaDirector.CameraMode>(Obj("Mode", group.transform), "Firetime", 0.2f, "Mode", GameCamera.ECameraType.Fixed, "CameraPosition", new Vector2(3, 4));
		var fsm = Add<PlayMakerFSM>(go);
		fsm.Fsm.AddState("Cutscene", new Pankapu.Playmaker.CutScene { Cutscene = cutscene, TargetedActors = new Pankapu.Playmaker.CutScene.TargetedActorInfo[0],
			CameraEndInfoEnabled = false }).AddTransition("FINISHED", "After");
		fsm.Fsm.AddState("After");
		go.SetActive(true);
		Simulation.Steps(60);
		Assert.Equal("Cutscene", fsm.ActiveStateName);
		Assert.NotEqual(EPauseType.None, GameManager.Singleton.PauseEnabled & EPauseType.CutScene);
		Assert.True(cam.ForcedModeEnabled);
		Assert.Equal(new Vector2(3, 4), cam.ForcedFixedPosition);
		Assert.True(GameDataManager.Singleton.CurrentData.QuestHasBeenStarted(quest));
		Assert.Equal("event:/Music/Boss", MusicPlayer.Singleton.Event);
		Simulation.Steps(70);
		Assert.Equal("After", fsm.ActiveStateName);
		Assert.Equal(EPauseType.None, GameManager.Singleton.PauseEnabled);
		Assert.False(cam.ForcedModeEnabled);
		Assert.Empty(Simulation.Exceptions);
	}

	// Job 14: an in-game dialog shows its localized text in a bubble once the level has started, and the bubble fades
	// out and goes back to the pool when the dialog is hidden.
	[Fact]
	public void In_game_dialog_shows_its_text_then_fades_out()
	{
		var (cam, player) = Level();
		var dialog = Add<InGameDialog>(Obj("Speaker", null, 2, 1), "ActivateWhenVisible", false);
		Simulation.Steps(40);
		dialog.SetText(Text("CUTSCENE_HELLO", "Hello!"));
		var bubble = UnityEngine.Object.FindObjectOfType<InGameDialogDisplay>();
		Assert.Equal("Hello!", bubble.TextDisplay.text);
		Simulation.Steps(40);
		Assert.Equal(1f, bubble.RectTransform.localScale.x);
		dialog.Desactivate();
		Simulation.Steps(40);
		Assert.False(bubble.gameObject.activeSelf);
		Assert.Empty(Simulation.Exceptions);
	}

	// Job 13: a scripted state opens the pause book on a mytholith's page (the game pauses, the book scene loads and the
	// page shows the mytholith); pause closes the book once its fade-out is over and the game goes on.
	[Fact]
	public void Book_opens_on_the_mytholith_page_and_closes_on_pause()
	{
		var (cam, player) = Level();
		Simulation.Steps(40);
		var mytholith = ScriptableObject.CreateInstance<MytholithData>();
		mytholith.ID = 7;
		Text("MYTHOLITH_007_NAME", "Old tree");
		BookScene((DetailPage(), BookMenuPage.ETabIdentifier.Mytholiths));
		var fsm = Add<PlayMakerFSM>(Obj("Script"));
		fsm.Fsm.AddState("Show", new Pankapu.Playmaker.OpenMytholithDetailsPage { Mytholith = mytholith });
		Simulation.Steps(3);
		var book = BookMenu.Singleton;
		Assert.Equal(EPauseType.Pause, GameManager.Singleton.PauseEnabled);
		var page = UnityEngine.Object.FindObjectOfType<BookMenuMytholithDetailPage>();
		Assert.Equal("Old tree", page.Name.text);
		book.SendMessage("FadeInFinished");
		Press(KeyCode.Escape);
		Assert.True(book.Animator.GetBool("out"));
		book.SendMessage("FadeOutFinished");
		Simulation.Steps(3);
		Assert.Equal(EPauseType.None, GameManager.Singleton.PauseEnabled);
		Assert.False(book);
		Assert.Empty(Simulation.Exceptions);
	}

	// Hints opened together queue: one is shown at a time, the game stays paused until the last one is read, and the
	// hint closed event comes once, at the end.
	[Fact]
	public void Hints_queue_and_the_pause_lasts_until_the_last_is_read()
	{
		Level();
		var panel = HintPanel();
		int closed = 0;
		EventDispatcher.Singleton.addEventHandler(EEventType.HintClosed, EventDispatcher.EPriority.Indicator, a => closed++);
		foreach (var color in new[] { HintData.EColor.Green, HintData.EColor.Grey })
		{
			var action = ActionPool<HintAction>.GetAction();
			action.Hint = HintAsset(color);
			action.Start();
		}
		Simulation.Step();
		Assert.Same(panel.Backgrounds[1], panel.Background.sprite);
		Assert.Equal(EPauseType.Hint, GameManager.Singleton.PauseEnabled);
		ReadHint(panel);
		Assert.Same(panel.Backgrounds[3], panel.Background.sprite);
		Assert.Equal(EPauseType.Hint, GameManager.Singleton.PauseEnabled);
		Assert.Equal(0, closed);
		ReadHint(panel);
		Assert.False(panel.Container.gameObject.activeSelf);
		Assert.Equal(EPauseType.None, GameManager.Singleton.PauseEnabled);
		Assert.Equal(1, closed);
		Assert.Empty(Simulation.Exceptions);
	}

	// A cutscene's hint, mini hint or dialog item pauses the cutscene until that hint is read or the dialog's steps are
	// gone through by keys (the mini hint showing its description); it then plays on to its end and raises its finished event.
	[Theory]
	[InlineData("hint")]
	[InlineData("mini")]
	[InlineData("dialog")]
	public void Cutscene_waits_for_its_dialog_or_hint_to_close(string item)
	{
		Level();
		var panel = HintPanel();
		var (box, mini) = DialogPanels();
		Text("HINT_MINI_000_DESCRIPTION", "Jump!");
		var tip = Set(ScriptableObject.CreateInstance<HintMiniData>(), "Visual", Picture());
		var go = Obj("Cutscene");
		var cutscene = Add<CinemaDirector.Cutscene>(go, "Duration", 1f);
		if (item == "hint") Add<CinemaDirector.Hint>(Obj("Hint", go.transform), "Firetime", 0.1f, "Data", HintAsset(HintData.EColor.Red));
		else if (item == "mini") Add<CinemaDirector.MiniHint>(Obj("MiniHint", go.transform), "Firetime", 0.1f, "Data", tip);
		else Add<CinemaDirector.Dialog>(Obj("Dialog", go.transform), "Firetime", 0.1f, "DialogID", new DialogID { Value = "DIALOG_01" });
		bool finished = false;
		cutscene.CutsceneFinished += (o, e) => finished = true;
		cutscene.Play();
		Simulation.Steps(120);
		Assert.False(finished);
		Assert.Equal(CinemaDirector.CutsceneState.Paused, cutscene.State);
		if (item == "mini") Assert.Equal(("Jump!", tip.Visual), (mini.Text.text, mini.Image.sprite));
		if (item == "hint") ReadHint(panel);
		else for (int i = item == "mini" ? 1 : 0; i < 2; i++) Press(KeyCode.Space);
		Simulation.Steps(60);
		Assert.True(finished);
		Assert.False(box.Container.activeSelf || mini.Container.activeSelf);
		Assert.Empty(Simulation.Exceptions);
	}

	// Jobs 23 and 14: the sandbox key opens the test dialog in the dialog box, paused; a key shows its next step (its
	// speaker, its music and music parameter), the last key closes it: the pause ends and the dialog is recorded as seen.
	[Fact]
	public void Sandbox_key_opens_the_dialog_box_whose_steps_keys_go_through()
	{
		Level();
		Add<Sandbox>(Obj("Sandbox"));
		var box = DialogPanels().box;
		Text("DIALOG_DIALOG_01_STEP_000", "Hello!", "DJAN", "Djan");
		var steps = DataLoader.Singleton.DialogAsset["DIALOG_01"];
		Press(KeyCode.F1);
		Assert.Equal(EPauseType.Dialog, GameManager.Singleton.PauseEnabled);
		Assert.Equal("Hello! Djan", box.Text.text + " " + box.Name.text);
		Assert.Same(steps[0].RightCharacter.Sprite, box.Portrait.sprite);
		Press(KeyCode.Space);
		Assert.Same(steps[1].LeftCharacter.Sprite, box.Portrait.sprite);
		Assert.Equal("event:/Music/Dialog", MusicPlayer.Singleton.Event);
		MusicPlayer.Singleton.EventInstance.getParameterValue("Tension", out float tension, out _);
		Assert.Equal(1, tension);
		Assert.False(GameDataManager.Singleton.HasSeenDialog("DIALOG_01"));
		Press(KeyCode.Space);
		Assert.False(box.Container.activeSelf);
		Assert.Equal(EPauseType.None, GameManager.Singleton.PauseEnabled);
		Assert.True(GameDataManager.Singleton.HasSeenDialog("DIALOG_01"));
		Assert.Empty(Simulation.Exceptions);
	}

	// Two speakers in view when the level opens get a bubble each, with its own text and tail.
	[Fact]
	public void Two_speakers_in_view_at_the_start_get_a_bubble_each()
	{
		var hello = Text("CUTSCENE_HELLO", "Hello!", "CUTSCENE_BYE", "Bye!");
		Add<InGameDialog>(Obj("Speaker", null, 2, 1), "Localization", hello);
		Add<InGameDialog>(Obj("Speaker2", null, -2, 1), "Localization", new LocalizationInfo { Group = hello.Group, Key = "CUTSCENE_BYE" }, "TailVisible", false);
		Level();
		Simulation.Steps(60);
		var bubbles = Array.ConvertAll(UnityEngine.Object.FindObjectsOfType<InGameDialogDisplay>(), b => b.TextDisplay.text + " " + b.Tail.activeSelf);
		Array.Sort(bubbles);
		Assert.Equal(new[] { "Bye! False", "Hello! True" }, bubbles);
		Assert.Empty(Simulation.Exceptions);
	}

	// A scripted dialog state either finishes at once or, when told to wait, stays until the dialog is closed.
	[Theory]
	[InlineData(false, "After")]
	[InlineData(true, "Dialog")]
	public void Dialog_state_waits_for_the_close_only_when_asked(bool wait, string stateBeforeClose)
	{
		Level();
		var opened = new List<string>();
		EventDispatcher.Singleton.addEventHandler(EEventType.DialogOpen, EventDispatcher.EPriority.Indicator, a => opened.Add(((DialogOpenEvent)a.Event).DialogID));
		var fsm = Add<PlayMakerFSM>(Obj("Script"));
		fsm.Fsm.AddState("Dialog", new Pankapu.Playmaker.OpenDialog { DialogID = "DIALOG_02", Wait = wait }).AddTransition("FINISHED", "After");
		fsm.Fsm.AddState("After");
		Simulation.Steps(5);
		Assert.Equal(new[] { "DIALOG_02" }, opened);
		Assert.Equal(stateBeforeClose, fsm.ActiveStateName);
		EventDispatcher.Singleton.Dispatch(new DialogClosedEvent { DialogID = "DIALOG_02" });
		Simulation.Step();
		Assert.Equal("After", fsm.ActiveStateName);
		Assert.True(GameDataManager.Singleton.HasSeenDialog("DIALOG_02"));
		Assert.Empty(Simulation.Exceptions);
	}

	// Inside a camera zone the camera stops at the zone's left and right limits (the view's edge on the limit), unless a
	// forced mode that ignores limits is on.
	[Theory]
	[InlineData(30f, false)]
	[InlineData(-30f, false)]
	[InlineData(30f, true)]
	public void Camera_zone_limits_clamp_the_view(float playerX, bool forcedIgnoringLimits)
	{
		var (cam, player) = Level();
		var go = Obj("Zone", active: false);
		Add<BoxCollider2D>(go, "size", new Vector2(100, 100), "isTrigger", true);
		Add<CameraZone>(go, "Camera", cam, "ChangeLeftLimit", true, "LeftLimits", new[] { Obj("Left", go.transform, -15).transform },
			"ChangeRightLimit", true, "RightLimits", new[] { Obj("Right", go.transform, 15).transform });
		go.SetActive(true);
		Simulation.Steps(5);
		if (forcedIgnoringLimits) cam.ForceMode(GameCamera.ECameraType.Centered, player.transform, Vector2.zero, true);
		player.transform.position = new Vector3(playerX, 0, 0);
		Simulation.Steps(120);
		float halfWidth = cam.Camera.orthographicSize * cam.Camera.aspect;
		if (forcedIgnoringLimits) Assert.True(cam.Position.x + halfWidth > 16);
		else Assert.Equal(Mathf.Sign(playerX) * (15 - halfWidth), cam.Position.x, 1);
		Assert.Empty(Simulation.Exceptions);
	}

	// A zoom zone eases the view in while the player is inside and back out once the player has left it; the player
	// hidden and shown again inside is counted once, so leaving still zooms back out.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Zoom_zone_zooms_in_while_inside_and_out_after_leaving(bool hiddenInside)
	{
		var (cam, player) = Level();
		var go = Obj("Zone", active: false);
		Add<BoxCollider2D>(go, "size", new Vector2(10, 10), "isTrigger", true);
		Add<CameraZone>(go, "Camera", cam, "ChangeZoom", true, "Zoom", 2f, "ZoomSpeed", 1f);
		go.SetActive(true);
		if (hiddenInside)
		{
			Simulation.Steps(5);
			player.gameObject.SetActive(false);
			Simulation.Steps(2);
			player.gameObject.SetActive(true);
		}
		Simulation.Steps(90);
		Assert.Equal(2.5f, cam.Camera.orthographicSize, 2);
		player.transform.position = new Vector3(30, 0, 0);
		Simulation.Steps(90);
		Assert.Equal(5f, cam.Camera.orthographicSize, 2);
		Assert.Empty(Simulation.Exceptions);
	}

	// At a cutscene's end its action hands the camera over as told (mode, fixed position) and drops the cutscene's
	// forced zoom unless told to keep it.
	[Theory]
	[InlineData(true, 1f)]
	[InlineData(false, 2f)]
	public void Cutscene_end_sets_the_camera_and_drops_its_zoom_when_asked(bool dropZoom, float zoomAfter)
	{
		var (cam, player) = Level();
		Simulation.Steps(40);
		var go = Obj("Cutscene");
		var cutscene = Add<CinemaDirector.Cutscene>(go, "Duration", 1f);
		var group = Add<CinemaDirector.ActorTrackGroup>(Obj("CameraGroup", go.transform), "Actor", cam.transform);
		Add<CinemaDirector.CameraZoom>(Obj("Zoom", group.transform), "Firetime", 0.1f, "Duration", 0.5f, "Zoom", 2f);
		var action = new CutSceneAction { Cutscene = cutscene, CameraEndInfoEnabled = true, DisableForcedZoomAtEnd = dropZoom,
			CameraEndInfo = new CutSceneAction.CameraInfo { Mode = GameCamera.ECameraType.Fixed, FixedPosition = new Vector2(4, 5) } };
		action.Start();
		Simulation.Steps(50);
		Assert.Equal(2f, cam.AppliedZoom);
		Simulation.Steps(20);
		Assert.False(action.IsRunning);
		Assert.Equal(zoomAfter, cam.AppliedZoom);
		Assert.Equal(GameCamera.ECameraType.Fixed, cam.CameraType);
		Assert.Equal(new Vector2(4, 5), cam.FixedPosition);
		Assert.Equal(EPauseType.None, GameManager.Singleton.PauseEnabled);
		Assert.Empty(Simulation.Exceptions);
	}

	// Page keys turn the book to the next or previous tab's page, wrapping around at both ends; a key pressed while a
	// page is turning is ignored.
	[Theory]
	[InlineData(KeyCode.S, 1, 1)]
	[InlineData(KeyCode.A, 1, 2)]
	[InlineData(KeyCode.S, 3, 0)]
	public void Page_keys_turn_to_the_next_tab_and_wrap(KeyCode key, int presses, int expectedPage)
	{
		Level();
		Simulation.Steps(40);
		var mytholith = ScriptableObject.CreateInstance<MytholithData>();
		var pages = new[] { DetailPage(), DetailPage(BookMenuPage.EIdentifier.Memoliths), DetailPage(BookMenuPage.EIdentifier.Map) };
		BookScene((pages[0], BookMenuPage.ETabIdentifier.Mytholiths), (pages[1], BookMenuPage.ETabIdentifier.Memoliths), (pages[2], BookMenuPage.ETabIdentifier.Map));
		BookMenu.DefaultPageParameters["data"] = mytholith;
		new PauseAction { FirstPage = BookMenuPage.EIdentifier.MytholithsDetails }.Start();
		Simulation.Steps(3);
		BookMenu.Singleton.SendMessage("FadeInFinished");
		for (int i = 0; i < presses; i++)
		{
			Press(key);
			Press(key);
			Simulation.Steps(80);
		}
		for (int i = 0; i < pages.Length; i++) Assert.Equal(i == expectedPage, pages[i].gameObject.activeSelf);
		Assert.Empty(Simulation.Exceptions);
	}

	// A cutscene's camera translation moves the view to its target within the item's duration and holds it there; unless
	// it ignores limits, the destination is first brought inside the camera's limits.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void Camera_translation_reaches_its_target_within_limits_unless_ignored(bool ignoreLimits)
	{
		var (cam, player) = Level();
		cam.RightLimits = new[] { Obj("RightLimit", null, 15).transform };
		var go = Obj("Cutscene");
		var cutscene = Add<CinemaDirector.Cutscene>(go, "Duration", 2f);
		var group = Add<CinemaDirector.ActorTrackGroup>(Obj("CameraGroup", go.transform), "Actor", cam.transform);
		Add<CinemaDirector.CameraTranslation>(Obj("Move", group.transform), "Firetime", 0.1f, "Duration", 1f, "IgnoreLimits", ignoreLimits,
			"TargetPosition", Obj("Target", null, 30, 1).transform);
		cutscene.Play();
		float end = ignoreLimits ? 30f : 15f - cam.Camera.orthographicSize * cam.Camera.aspect;
		Simulation.Steps(40);
		Assert.InRange(cam.Position.x, 1f, end - 1f);
		Simulation.Steps(80);
		Assert.Equal(end, cam.Position.x, 1);
		Assert.Equal(1f, cam.Position.y, 1);
		Assert.Empty(Simulation.Exceptions);
	}

	// A scripted camera shake moves the view off its place for the shake's duration only.
	[Fact]
	public void Camera_shake_lasts_its_duration()
	{
		var (cam, player) = Level();
		Simulation.Steps(30);
		var fsm = Add<PlayMakerFSM>(Obj("Script"));
		fsm.Fsm.AddState("Shake", new Pankapu.Playmaker.CameraShake { Camera = cam, Amount = new Vector2(0.5f, 0.5f), Duration = 0.5f });
		int shaken = 0;
		for (int i = 0; i < 20; i++, Simulation.Step()) if (cam.Position != cam.PositionWithoutShake) shaken++;
		Assert.True(shaken > 10);
		Simulation.Steps(30);
		Assert.Equal(cam.PositionWithoutShake, cam.Position);
		Assert.Empty(Simulation.Exceptions);
	}

	// A shown dialog given a new text fades the old text out, resizes, then fades the new text in (alpha within 0..1).
	[Fact]
	public void Dialog_text_change_fades_the_old_text_out_then_the_new_in()
	{
		Level();
		var dialog = Add<InGameDialog>(Obj("Speaker", null, 2, 1), "ActivateWhenVisible", false);
		Simulation.Steps(40);
		dialog.SetText(Text("CUTSCENE_HELLO", "Hello!"));
		Simulation.Steps(40);
		var bubble = UnityEngine.Object.FindObjectOfType<InGameDialogDisplay>();
		dialog.SetText(Text("CUTSCENE_BYE", "Goodbye, then!"));
		var alphas = new List<float>();
		for (int i = 0; i < 20; i++, Simulation.Step()) alphas.Add(bubble.TextDisplay.color.a);
		Assert.All(alphas, a => Assert.InRange(a, 0f, 1f));
		Assert.Contains(0f, alphas);
		Assert.Equal("Goodbye, then!", bubble.TextDisplay.text);
		Assert.Equal(1f, bubble.TextDisplay.color.a);
	}
}
