// Job 15: the game's PlayMaker actions run by a scene's state machine: each state's way out (FINISHED or its event) and its effect.
using HutongGames.PlayMaker;
using HutongGames.Playmaker.Actions;
using Opertoon.Panoply;
using Pankapu;
using Pankapu.Playmaker;
using UnityEngine;
using Xunit;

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
}
