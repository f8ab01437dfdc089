// Job 15: the game's PlayMaker actions run by a scene's state machine: each state's way out (FINISHED or its event) and its effect.
using HutongGames.PlayMaker;
using HutongGames.Playmaker.Actions;
using Opertoon.Panoply;
using Pankapu;
using Pankapu.Playmaker;
using UnityEngine;
using Xunit;
using System.Linq;
using static UnityEngine.SceneFile;

public class PlayMakerActionTests
{
	public PlayMakerActionTests() { GameRun.Restart(); }

	// A script whose first state "Run" holds the action; each named event leads to a state of that name. Started on the next frame.
	static PlayMakerFSM Script(FsmStateAction action, params string[] events)
	{
		var go = new GameObject("Script");
		go.SetActive(false);
		var fsm = go.AddComponent<PlayMakerFSM>();
		var state = fsm.Fsm.AddState("Run", action);
		foreach (var e in events) { state.AddTransition(e, e); fsm.Fsm.AddState(e); }
		go.SetActive(true);
		Simulation.Step();
		return fsm;
	}

	static FsmEvent E(string name) { return FsmEvent.GetFsmEvent(name); }

	// The level end the state sends carries its editor fields, always as a reached end (the pool's default is a death);
	// the camera colour of the next load is set only when asked.
	[Theory]
	[InlineData(ELevelEndType.EndPartLevel, 2, 3, false)]
	[InlineData(ELevelEndType.Completed, 0, 1, true)]
	public void EndLevel_sends_the_level_end_of_its_fields_then_finishes(ELevelEndType type, int part, int entry, bool color)
	{
		string seen = null;
		EventDispatcher.Singleton.addEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Indicator, a =>
		{
			var e = (LevelEndEvent)a.Event;
			seen = $"{e.EndReason} {e.EndType} {e.NextPart} {e.EntryPoint} {e.DespawnType} {e.ForceNextSceneName}";
		});
		var fsm = Script(new EndLevel { EndType = type, NextPart = part, EntryPoint = entry, DespawnType = EndPoint.EDespawnType.Undefined + 1,
			ForceNextSceneName = "C02_L01_P01", ChangeColor = color, Color = Color.white }, "FINISHED");
		Assert.Equal($"{ELevelEndReason.EndReached} {type} {part} {entry} {EndPoint.EDespawnType.Undefined + 1} C02_L01_P01", seen);
		Assert.Equal("FINISHED", fsm.ActiveStateName);
		Assert.Equal(color, Loading.OverrideCameraColor);
		if (color) Assert.Equal(Color.white, Loading.CameraColor);
	}

	// The level start moves the state on: a first visit takes FirstTimeEvent (sent first, so it wins), a later one TrueEvent.
	[Theory]
	[InlineData(true, "First")]
	[InlineData(false, "Start")]
	public void LevelStart_takes_the_first_time_event_only_on_a_first_visit(bool firstTime, string expected)
	{
		var fsm = Script(new LevelStart { FirstTimeEvent = E("First"), TrueEvent = E("Start") }, "First", "Start");
		Assert.Equal("Run", fsm.ActiveStateName);
		EventDispatcher.Singleton.Dispatch(new LevelStartEvent { FirstTime = firstTime });
		Simulation.Step();
		Assert.Equal(expected, fsm.ActiveStateName);
	}

	// Only a completed level sends TrueEvent; any other end just finishes the state.
	[Theory]
	[InlineData(ELevelEndType.Completed, "Done")]
	[InlineData(ELevelEndType.EndPartLevel, "FINISHED")]
	[InlineData(ELevelEndType.Normal, "FINISHED")]
	public void LevelEndCondition_sends_its_event_only_for_a_completed_level(ELevelEndType type, string expected)
	{
		var fsm = Script(new LevelEndCondition { TrueEvent = E("Done") }, "Done", "FINISHED");
		Simulation.Step();
		Assert.Equal("Run", fsm.ActiveStateName);
		EventDispatcher.Singleton.Dispatch(new LevelEndEvent { EndType = type });
		Simulation.Step();
		Assert.Equal(expected, fsm.ActiveStateName);
	}

	// A saved int compared with the state's value: equal wins over the others, an unset event falls through to the next.
	[Theory]
	[InlineData(3, 3, true, "Equal")]
	[InlineData(2, 3, true, "Less")]
	[InlineData(4, 3, true, "Greater")]
	[InlineData(3, 3, false, "FINISHED")]
	public void GameDataVarIntCompare_takes_the_event_of_the_saved_value(int saved, int value, bool withEqual, string expected)
	{
		WorldTests.NewGame();
		GameDataManager.Singleton.CurrentData.SetIntVariable("UpakiKills", saved);
		var fsm = Script(new GameDataVarIntCompare { Variable = "UpakiKills", Value = value, equal = withEqual ? E("Equal") : null, lessThan = E("Less"),
			greaterThan = E("Greater") }, "Equal", "Less", "Greater", "FINISHED");
		Assert.Equal(expected, fsm.ActiveStateName);
	}

	// A saved bool branches the state; checked every frame, a later change of the value still moves it on.
	[Theory]
	[InlineData(true, false, "Yes")]
	[InlineData(false, false, "No")]
	[InlineData(false, true, "Yes")]
	public void GameDataVarBoolTest_branches_on_the_saved_value(bool saved, bool everyFrame, string expected)
	{
		WorldTests.NewGame();
		var data = GameDataManager.Singleton.CurrentData;
		data.SetBoolVariable("DoorOpen", saved);
		var fsm = Script(new GameDataVarBoolTest { Variable = "DoorOpen", isTrue = E("Yes"), isFalse = everyFrame ? null : E("No"), everyFrame = everyFrame },
			"Yes", "No", "FINISHED");
		data.SetBoolVariable("DoorOpen", true);
		Simulation.Step();
		Assert.Equal(expected, fsm.ActiveStateName);
	}

	// The actor walks to the destination over the state's duration; the move's end finishes the state.
	[Fact]
	public void ActorMoveToTargetPosition_walks_the_actor_there_then_finishes()
	{
		var (cam, player) = SceneryTests.Level();
		Simulation.Steps(10);
		var target = new GameObject("Target").transform;
		target.position = new Vector3(4, 0, 0);
		var fsm = Script(new ActorMoveToTargetPosition { Actor = player, Destination = target, Duration = 1f }, "FINISHED");
		Simulation.Steps(30);
		Assert.Equal("Run", fsm.ActiveStateName);
		Assert.InRange(player.Position.x, 1f, 3f);
		Simulation.Steps(40);
		Assert.Equal("FINISHED", fsm.ActiveStateName);
		Assert.Equal(4f, player.Position.x, 1);
		Assert.Empty(Simulation.Exceptions);
	}

	// A spawn condition moves on only for one of its actors (here one not yet in the level), and only on its own notice (spawn start or spawn end).
	[Theory]
	[InlineData(false, false, true, "Spawn")]
	[InlineData(false, false, false, "Run")]
	[InlineData(true, true, true, "Spawn")]
	[InlineData(true, false, true, "Run")]
	public void Spawn_conditions_move_on_for_their_actors(bool endAction, bool endEvent, bool listed, string expected)
	{
		var (cam, player) = SceneryTests.Level();
		var go = new GameObject("Other");
		go.SetActive(false);
		var other = go.AddComponent<Player>();
		var actors = new Actor[] { listed ? other : player };
		var fsm = Script(endAction ? new SpawnEnded { Actors = actors, TrueEvent = E("Spawn") } : new SpawnStarted { Actors = actors, TrueEvent = E("Spawn") }, "Spawn");
		EventDispatcher.Singleton.Dispatch(endEvent ? new SpawnEndEvent { Target = other } : (AbstractEvent)new SpawnStartEvent { Target = other });
		Simulation.Step();
		Assert.Equal(expected, fsm.ActiveStateName);
	}

	// The actor's animator plays the animation and holds it (blocking) for the state's duration, then the state finishes;
	// a looping play has no end, so the state stays.
	[Theory]
	[InlineData(false, "FINISHED", 0)]
	[InlineData(true, "Run", 1)]
	public void ActorPlayAnimation_plays_for_its_duration_unless_looping(bool loop, string expected, int blocking)
	{
		var (cam, player) = SceneryTests.Level();
		var npc = new GameObject("Npc");
		npc.SetActive(false);
		var skeleton = WorldTests.Skeleton(npc, ("OK_talk", 2f));
		var animator = UnityEngine.SceneFile.Add<GangreynNPCAnimator>(npc, "Actor", player, "Skeletons", new[] { skeleton });
		npc.SetActive(true);
		Simulation.Steps(5);
		var fsm = Script(new ActorPlayAnimation { AnimationInfo = new ActorAnimationInfo { Animator = animator, Animation = "OK_talk" }, Loop = loop, Duration = 0.5f },
			"FINISHED");
		Simulation.Steps(10);
		Assert.Equal("OK_talk", skeleton.AnimationState.GetCurrent(0).Animation.Name);
		Assert.True(animator.BlockingAnimationCount == 1 && fsm.ActiveStateName == "Run");
		Simulation.Steps(40);
		Assert.Equal(expected, fsm.ActiveStateName);
		Assert.Equal(blocking, animator.BlockingAnimationCount);
		Assert.Empty(Simulation.Exceptions);
	}

	// For an actor not yet spawned the play waits for its despawn end, plays for its duration and lets the animator go;
	// a later despawn end of that actor, once the state is over, plays nothing again.
	[Fact]
	public void ActorPlayAnimation_waits_for_the_actor_then_plays_once()
	{
		var (cam, player) = SceneryTests.Level();
		var actor = new GameObject("Other").AddComponent<IketomiNPC>();
		var npc = new GameObject("Npc");
		npc.SetActive(false);
		var skeleton = WorldTests.Skeleton(npc, ("OK_talk", 2f));
		var animator = UnityEngine.SceneFile.Add<GangreynNPCAnimator>(npc, "Actor", actor, "Skeletons", new[] { skeleton });
		npc.SetActive(true);
		Simulation.Steps(5);
		var fsm = Script(new ActorPlayAnimation { AnimationInfo = new ActorAnimationInfo { Animator = animator, Animation = "OK_talk" }, Duration = 0.5f }, "FINISHED");
		EventDispatcher.Singleton.Dispatch(new DespawnEndEvent { Target = actor });
		Assert.Equal(1, animator.BlockingAnimationCount);
		Simulation.Steps(40);
		Assert.Equal("FINISHED", fsm.ActiveStateName);
		EventDispatcher.Singleton.Dispatch(new DespawnEndEvent { Target = actor });
		Simulation.Steps(40);
		Assert.Equal(0, animator.BlockingAnimationCount);
		Assert.Empty(Simulation.Exceptions);
	}

	// A comic page turns on entering (easing and duration handed to the comic); the state waits for its time or a key press
	// (not while the skip menu has focus), shows the press-any-key prompt meanwhile and hides it on leaving.
	[Theory]
	[InlineData(true, false, false, "Next")]
	[InlineData(false, true, false, "Next")]
	[InlineData(false, true, true, "Run")]
	public void PanoplyCoreIncrementStep_turns_the_page_and_waits_for_time_or_a_key(bool wait, bool anyKey, bool skipFocus, string expected)
	{
		var comic = new GameObject("Comic").AddComponent<PanoplyController>();
		comic.stepCount = 3;
		var prompt = new GameObject("PushAnyButton").AddComponent<Animator>();
		prompt.SetBool("Exit", true);
		new GameObject("Skip").AddComponent<PanoplySkipMenu>().HasFocus = skipFocus;
		Simulation.Step();
		var fsm = Script(new PanoplyCoreIncrementStep { Wait = wait, WaitDuration = 0.5f, AnyKeyDown = anyKey, PlayTurnPageSound = false, AnimationDuration = 0.7f,
			FinishEvent = E("Next") }, "Next");
		Assert.Equal(1, PanoplyCore.targetStep);
		Assert.Equal(0.7f, comic.AnimationDuration);
		Assert.Equal(Pankapu.Helper.Math.EEasingType.QuadraticOut, comic.AnimationEase);
		Assert.Equal(!anyKey, prompt.GetBool("Exit"));
		Simulation.Steps(10);
		Assert.Equal("Run", fsm.ActiveStateName);
		if (anyKey) { Input.SetKey(KeyCode.A, true); Simulation.Step(); Input.SetKey(KeyCode.A, false); }
		Simulation.Steps(30);
		Assert.Equal(expected, fsm.ActiveStateName);
		Assert.Equal(expected == "Next" || !anyKey, prompt.GetBool("Exit"));
	}

	// Entered again (a comic looping back to the same page-turn state), the state waits its full time again.
	[Fact]
	public void PanoplyCoreIncrementStep_entered_again_waits_its_time_again()
	{
		new GameObject("Comic").AddComponent<PanoplyController>().stepCount = 5;
		new GameObject("Skip").AddComponent<PanoplySkipMenu>();
		Simulation.Step();
		var fsm = Script(new PanoplyCoreIncrementStep { WaitDuration = 0.5f, PlayTurnPageSound = false, FinishEvent = E("Next") }, "Next");
		fsm.Fsm.GetState("Next").AddTransition("Back", "Run");
		Simulation.Steps(40);
		Assert.Equal("Next", fsm.ActiveStateName);
		fsm.Fsm.Event("Back");
		Simulation.Steps(10);
		Assert.Equal(2, PanoplyCore.targetStep);
		Assert.Equal("Run", fsm.ActiveStateName);
		Simulation.Steps(30);
		Assert.Equal("Next", fsm.ActiveStateName);
		Assert.Empty(Simulation.Exceptions);
	}

	// Quest branches read the save: a completed quest counts all its objectives done, a started one only those marked.
	[Theory]
	[InlineData("started", 0, "Yes")]
	[InlineData("started", 2, "No")]
	[InlineData("completed", 2, "Yes")]
	[InlineData("completed", 1, "No")]
	[InlineData("objective", 1, "Yes")]
	[InlineData("objective", 0, "No")]
	[InlineData("objective", 2, "Yes")]
	public void Quest_conditions_branch_on_the_saved_quest(string kind, int state, string expected)
	{
		WorldTests.NewGame();
		var data = GameDataManager.Singleton.CurrentData;
		var quest = WorldTests.Quest(9);
		if (state == 1) { data.StartQuest(quest); data.StartedQuests[9].CompletedObjectives.Add(1); }
		if (state == 2) { data.StartQuest(quest); data.CompleteQuest(quest); }
		FsmStateAction action = kind == "started" ? new QuestHasBeenStarted { Quest = quest, TrueEvent = E("Yes"), FalseEvent = E("No") }
			: kind == "completed" ? new QuestHasBeenCompleted { Quest = quest, TrueEvent = E("Yes"), FalseEvent = E("No") }
			: (FsmStateAction)new QuestObjectiveHasBeenCompleted { Quest = quest, Objective = 1, TrueEvent = E("Yes"), FalseEvent = E("No") };
		if (kind == "started" && state == 0) data.StartQuest(quest);
		Assert.Equal(expected, Script(action, "Yes", "No").ActiveStateName);
	}

	// Every listed key object must be caught; an unset event just finishes the state. A seen dialog is looked up by its ID.
	[Theory]
	[InlineData(2, true, "Yes")]
	[InlineData(1, true, "No")]
	[InlineData(0, true, "No")]
	[InlineData(1, false, "FINISHED")]
	public void Key_object_and_dialog_conditions_need_all_their_items(int caught, bool withFalse, string expected)
	{
		WorldTests.NewGame();
		var keys = new[] { 4, 5 }.Select(id => Set(ScriptableObject.CreateInstance<KeyObjectData>(), "ID", id)).ToArray();
		foreach (var key in keys.Take(caught)) GameDataManager.Singleton.CatchKeyObject(key);
		var fsm = Script(new HasCaughtKeyObjectCondition { KeyObjects = keys, TrueEvent = E("Yes"), FalseEvent = withFalse ? E("No") : null }, "Yes", "No", "FINISHED");
		Assert.Equal(expected, fsm.ActiveStateName);
		for (int i = 0; i < caught; i++) GameDataManager.Singleton.CurrentData.SeenDialogs.Add("D" + i);
		var dialog = Script(new HaveSeenDialog { DialogID = "D1", TrueEvent = E("Yes"), FalseEvent = E("No") }, "Yes", "No");
		Assert.Equal(caught == 2 ? "Yes" : "No", dialog.ActiveStateName);
	}

	// A looter picking up a loot moves the state on only when both are the condition's own.
	[Theory]
	[InlineData(true, true, "Got")]
	[InlineData(true, false, "Run")]
	[InlineData(false, true, "Run")]
	public void LootCondition_moves_on_for_its_own_loot_and_looter(bool sameLoot, bool sameLooter, string expected)
	{
		var (cam, player) = SceneryTests.Level();
		var go = new GameObject("Loots");
		go.SetActive(false);
		var loot = go.AddComponent<FeatureLoot>();
		var fsm = Script(new Pankapu.Playmaker.LootCondition { Looter = player, Loot = loot, LootEvent = E("Got") }, "Got");
		EventDispatcher.Singleton.Dispatch(new LootEvent { Loot = sameLoot ? loot : go.AddComponent<FeatureLoot>(), Looter = sameLooter ? player : (GameElement)loot });
		Simulation.Step();
		Assert.Equal(expected, fsm.ActiveStateName);
	}

	// The unlock state opens the level of its fields in the save, then finishes.
	[Fact]
	public void UnlockLevel_unlocks_its_chapter_level_then_finishes()
	{
		SceneryTests.Level();
		Assert.False(GameDataManager.Singleton.CurrentData.HasUnlockedLevel(2, 3));
		var fsm = Script(new UnlockLevel { Chapter = 2, Level = 3 }, "FINISHED");
		Simulation.Step();
		Assert.True(GameDataManager.Singleton.CurrentData.HasUnlockedLevel(2, 3));
		Assert.False(GameDataManager.Singleton.CurrentData.HasUnlockedLevel(2, 2));
		Assert.Equal("FINISHED", fsm.ActiveStateName);
	}

	// The sprite fades from its colour on entry to the target with the state's easing over the duration, then the state finishes.
	[Theory]
	[InlineData(1f, Pankapu.Helper.Math.EEasingType.Linear, 0.25f)]
	[InlineData(2f, Pankapu.Helper.Math.EEasingType.QuadraticOut, 0.0625f)]
	public void TweenSpriteColor_fades_over_its_duration_then_finishes(float duration, Pankapu.Helper.Math.EEasingType easing, float midRed)
	{
		var sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
		sprite.color = Color.white;
		var fsm = Script(new TweenSpriteColor { Renderer = sprite, TargetColor = new Color(0, 0, 0, 1), Easing = easing, Duration = duration }, "FINISHED");
		Simulation.Steps((int)(45 * duration) - 1);
		Assert.Equal(midRed, sprite.color.r, 2);
		Assert.Equal("Run", fsm.ActiveStateName);
		Simulation.Steps((int)(30 * duration) + 2);
		Assert.Equal(0f, sprite.color.r, 3);
		Assert.Equal("FINISHED", fsm.ActiveStateName);
	}

	// Tracks take the state's activity; the lava's top edge goes to the marker; emitters play (one-shot as set) and stop.
	[Theory]
	[InlineData(false, 0f)]
	[InlineData(true, 2f)]
	public void Scene_actions_set_tracks_lava_and_emitters(bool active, float y)
	{
		var go = new GameObject("Track");
		go.SetActive(false);
		var tracks = new[] { go.AddComponent<Track>(), go.AddComponent<Track>() };
		tracks[0].IsActive = tracks[1].IsActive = !active;
		Script(new TrackActivation { Targets = tracks, IsActive = active });
		Assert.True(tracks.All(t => t.IsActive == active));
		go = new GameObject("Lava");
		go.SetActive(false);
		var lava = Add<Lava>(go, "WaveRenderer", new GameObject("Wave").AddComponent<MeshRenderer>(), "BodyRenderer",
			new GameObject("Body").AddComponent<MeshRenderer>(), "Size", Vector2.zero);
		go.SetActive(true);
		lava.Size = new Vector2(6, 4);
		var marker = new GameObject("Marker").transform;
		marker.position = new Vector3(3, y, 0);
		var fsm = Script(new LavaSetPosition { Target = lava, Position = marker }, "FINISHED");
		Assert.Equal(new Vector3(3, y - 2, 0), lava.Position);
		var emitter = new GameObject("Sound").AddComponent<FMODUnity.StudioEventEmitter>();
		emitter.Event = "event:/SFX/Lava";
		Script(new FMODEmitterPlay { Emitter = emitter, ForceOneShot = active }, "FINISHED");
		Assert.True(emitter.IsPlaying() && emitter.ForceOneShot == active);
		Script(new FMODEmitterStop { Emitter = emitter }, "FINISHED");
		Assert.False(emitter.IsPlaying());
	}

	// The camera states force a mode (a set target's position wins over the fixed one), a zoom, then clear both.
	[Theory]
	[InlineData(true, 5f)]
	[InlineData(false, -2f)]
	public void Camera_actions_force_then_clear_mode_and_zoom(bool withTarget, float x)
	{
		var (cam, player) = SceneryTests.Level();
		Simulation.Steps(5);
		var target = new GameObject("Focus").transform;
		target.position = new Vector3(5, 1, 0);
		Script(new CameraMode { Camera = cam, Mode = GameCamera.ECameraType.Forward, CameraTarget = withTarget ? target : null, CameraPosition = new Vector2(-2, 1),
			IgnoreLimits = withTarget });
		Script(new CameraZoom { Camera = cam, Zoom = 1.5f, Speed = 0.2f });
		Assert.True(cam.ForcedModeEnabled && cam.ForcedMode == GameCamera.ECameraType.Forward && cam.ForcedModeIgnoreLimits == withTarget && cam.ForcedTarget == (withTarget ? target : null));
		Assert.Equal(new Vector2(x, 1), cam.ForcedFixedPosition);
		Assert.Equal(1.5f, cam.AppliedZoom);
		Script(new CameraForcedModeClear { Camera = cam });
		Script(new CameraForcedZoomClear { Camera = cam });
		Assert.False(cam.ForcedModeEnabled);
		Assert.Equal(1f, cam.AppliedZoom);
		Assert.Empty(Simulation.Exceptions);
	}

	// A despawn of an actor in the level waits for that actor's despawn end; one never spawned finishes at once.
	[Theory]
	[InlineData(true, true, "FINISHED")]
	[InlineData(true, false, "Run")]
	[InlineData(false, false, "FINISHED")]
	public void DespawnActor_waits_for_its_own_actors_despawn_end(bool spawned, bool ownEnd, string expected)
	{
		var (cam, player) = SceneryTests.Level();
		Simulation.Steps(60);
		var go = new GameObject("Other");
		go.SetActive(false);
		var other = go.AddComponent<IketomiNPC>();
		var fsm = Script(new DespawnActor { Target = spawned ? player : other, DespawnID = "" }, "FINISHED");
		EventDispatcher.Singleton.Dispatch(new DespawnEndEvent { Target = ownEnd ? player : other });
		Simulation.Step();
		Assert.Equal(expected, fsm.ActiveStateName);
	}
}
