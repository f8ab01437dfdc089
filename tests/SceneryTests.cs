using System;
using System.Collections.Generic;
using System.Reflection;
using Pankapu;
using UnityEngine;
using Xunit;

public class SceneryTests
{
	// The game manager goes first: its OnDestroy unhooks the game data manager, which must still be alive then.
	public SceneryTests()
	{
		if (GameManager.Singleton) UnityEngine.Object.DestroyImmediate(GameManager.Singleton.gameObject);
		Simulation.Reset();
		Debug.Quiet = true;
	}

	// A component as a scene file holds it: arrays empty unless given, then the given serialized fields.
	static T Add<T>(GameObject go, params object[] fields) where T : Component
	{
		var c = go.GetComponent<T>() ?? go.AddComponent<T>();
		for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				if (f.FieldType.IsArray && f.GetValue(c) == null) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
		for (int i = 0; i < fields.Length; i += 2)
		{
			FieldInfo f = null;
			for (var t = c.GetType(); f == null && t != null; t = t.BaseType)
				f = t.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (f != null) f.SetValue(c, fields[i + 1]);
			else c.GetType().GetProperty((string)fields[i]).SetValue(c, fields[i + 1]);
		}
		return c;
	}

	static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	// The data assets the game loads from its resources: quests, their order and the game variables.
	static QuestData[] Data()
	{
		var quests = new[] { Quest(1), Quest(2) };
		var order = ScriptableObject.CreateInstance<MainQuestOrder>();
		order.Order = quests;
		Resources.Register("MainQuestOrder", order);
		Resources.Register("GameDataVarsList", ScriptableObject.CreateInstance<GameDataVarList>());
		foreach (var q in quests) Resources.Register("Quests/" + q.name, q);
		return quests;
	}

	static QuestData Quest(int id)
	{
		var q = ScriptableObject.CreateInstance<QuestData>();
		q.name = "Quest" + id;
		q.ID = id;
		q.Objectives = new[] { new QuestData.Objective(), new QuestData.Objective() };
		return q;
	}

	// The speech bubble prefab of in-game dialogs.
	static InGameDialogDisplay Bubble()
	{
		var go = Obj("Bubble");
		go.SetActive(false);
		RectTransform Rect(string name) => Obj(name, go.transform).AddComponent<RectTransform>();
		var text = Add<UnityEngine.UI.Text>(Obj("Text", go.transform));
		var tail = Rect("Tail");
		var bubble = Add<InGameDialogDisplay>(go, "RectTransform", go.AddComponent<RectTransform>(), "BackgroundTransform", Rect("Background"),
			"Tail", tail.gameObject, "TailTransform", tail, "TextDisplay", text, "TextTransform", text.rectTransform);
		return Simulation.MarkAsAsset(bubble);
	}

	// A level text table holding one text, as the level's localization asset would.
	static LocalizationInfo Text(string key, string text)
	{
		var group = new LocalizationGroup { Type = LocalizationGroup.EType.Level, IntParam1 = 98, IntParam2 = 1 };
		var data = ScriptableObject.CreateInstance<GameLocalizationData>();
		typeof(GameLocalizationData).GetField("Data", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(data, new Dictionary<string, string> { { key, text } });
		while (LocalizationManager.Singleton.ContainsData(group)) LocalizationManager.Singleton.RemoveData(group);
		LocalizationManager.Singleton.AddData(group, data);
		return new LocalizationInfo { Group = group, Key = key };
	}

	// The level scene: game manager, dialog manager, a player and the main camera following it.
	static (GameCamera cam, Player player) Level()
	{
		Data();
		GameDataManager.Singleton.StartGame(0);
		var root = Obj("Level");
		root.SetActive(false);
		Add<GameManager>(Obj("GameManager", root.transform));
		var canvas = Obj("Canvas", root.transform).AddComponent<RectTransform>();
		Add<InGameDialogManager>(Obj("InGameDialogManager", root.transform), "Prefabs", new[] { Bubble() }, "Container", canvas, "DialogContainer", canvas);
		Add<Checkpoint>(Obj("Checkpoint", root.transform), "Default", true);
		var player = Add<Player>(Obj("Player", root.transform));
		var gravity = Add<GravityBehaviourSelector>(player.gameObject);
		var box = Add<BoxCollider2D>(player.gameObject, "size", new Vector2(1, 2), "offset", new Vector2(0, 1));
		Add<PositionCollider>(player.gameObject, "Target", player, "Collider", box);
		Add<GravityBehaviourSelector>(player.gameObject, "Behaviours", new AbstractGravityBehaviour[] { Add<GravityBehaviour>(player.gameObject,
			"PositionCollider", box, "PlatformLayers", (LayerMask)LayerMask.GetMask("Obstacle")) });
		var ground = Add<BoxCollider2D>(Obj("Ground", root.transform, 0, -1), "size", new Vector2(100, 2));
		ground.gameObject.layer = LayerMask.NameToLayer("Obstacle");
		Add<Player>(player.gameObject, "Behaviour", Add<GravityActorMovementBehaviour>(player.gameObject, "Actor", player, "GravityBehaviourSelector", gravity));
		var camGo = Obj("MainCamera", root.transform);
		camGo.tag = "MainCamera";
		var unity = Add<Camera>(camGo, "orthographicSize", 5f);
		Add<Camera>(Obj("BlackBarCamera", camGo.transform));
		var cam = Add<GameCamera>(camGo, "Camera", unity, "Target", player.transform, "AffectedByPause", EPauseType.Pause | EPauseType.Dialog | EPauseType.Hint);
		Add<MusicPlayer>(Obj("Music", root.transform), "Event", "event:/Music/Level");
		root.SetActive(true);
		Simulation.Step();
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

	// Job 15 (and the issue check): a PlayMaker state runs the game's CutScene action (OnEnter through the FSM), which
	// pauses the game and plays a cutscene whose items (Trigger through the cutscene player) set the music, start a
	// quest and force the camera mode of the actor of their track group; the cutscene's end ends the state.
	[Fact]
	public void Scripted_cutscene_drives_music_quest_and_camera_then_ends_its_state()
	{
		var (cam, player) = Level();
		var quest = QuestData.GetQuestById(2);
		var go = Obj("Cutscene");
		go.SetActive(false);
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
}
