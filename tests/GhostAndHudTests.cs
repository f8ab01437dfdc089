// Time trial ghost (job 19) and HUD action points and aegis displays (job 17).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pankapu;
using Pankapu.HUD;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Sample = Pankapu.TimeManager.GhostPositionInfo;

public class GhostAndHudTests : IDisposable
{
	readonly string m_oldData = Environment.GetEnvironmentVariable("GAME_STANDIN_DATA");
	readonly string m_data = Path.Combine(Path.GetTempPath(), "ghost-tests-" + Guid.NewGuid().ToString("N"));
	ExtrasTests.Runner m_runner;

	public GhostAndHudTests()
	{
		Environment.SetEnvironmentVariable("GAME_STANDIN_DATA", m_data);
		GameRun.Restart();
		WorldTests.NewGame();
	}

	public void Dispose()
	{
		GameRun.Restart();
		Environment.SetEnvironmentVariable("GAME_STANDIN_DATA", m_oldData);
		try { Directory.Delete(m_data, true); } catch (IOException) { }
	}

	#region Jobs
	// A trial run is sampled while the runner is spawned and kept at the level end; the next trial's ghost follows it.
	[Fact]
	public void TimeTrial_GhostRecordsTheRunAndReplaysItNextTime()
	{
		ExtrasTests.StartTrial();
		Level("C01_L02_P01");
		Dispatch(new SpawnEndEvent { Target = m_runner });
		for (int i = 1; i <= 60; i++) { m_runner.Position = new Vector3(i / 30f, 0, 0); Simulation.Step(1f / 60f); }
		ExtrasTests.EndLevel();
		var kept = ExtrasTests.Times().TimeTrialGhost;
		Assert.InRange(kept.Count, 5, 7);
		Assert.Equal((0f, Vector2.zero, 1), (kept[0].Time, kept[0].Position, kept[0].Part));
		Assert.InRange(kept.Last().Position.x, 1.7f, 2.01f);

		var ghost = Level("C01_L02_P01", trialHud: true);
		Dispatch(new SpawnEndEvent { Target = m_runner });
		Simulation.Steps(30, 1f / 60f);
		Assert.True(ghost.Body.activeSelf && ghost.LookingToTheRight);
		Assert.InRange(ghost.Position.x, 0.9f, 1.1f);
		Assert.Empty(Simulation.Exceptions);
	}

	// The action points bar starts from the saved points; a gain fills it over time, a loss at once; the real bar shows the new value at once.
	[Theory]
	[InlineData(100, 100, true)]
	[InlineData(300, -100, false)]
	public void Hud_ActionPointsGainTweensAndLossShowsAtOnce(int saved, int modifier, bool tweens)
	{
		GameDataManager.Singleton.CurrentData.ActionPoints = saved;
		Level("C01_L02_P01");
		var bar = ActionBar(1200);
		Simulation.Step();
		Assert.Equal(saved / 1200f, bar.Bar.material.GetFloat("_Fill"), 4);
		Dispatch(new ActionPointsChangeEvent { Target = m_runner, Modifier = modifier });
		Simulation.Step(1f / 60f);
		Assert.Equal(200 / 1200f * bar.MaxWidth, bar.RealBar.sizeDelta.x, 1);
		Assert.Equal(tweens, bar.Bar.material.GetFloat("_Fill") < 200 / 1200f - 0.001f);
		Simulation.Steps(60, 1f / 60f);
		Assert.Equal(200 / 1200f, bar.Bar.material.GetFloat("_Fill"), 4);
	}
	#endregion

	#region Rules
	// The replay follows the samples of the player's part, and depops once past the last one or when the run moves into another part.
	[Theory]
	[InlineData("C01_L02_P01", 0.5f, 5f)]
	[InlineData("C01_L02_P01", 1.5f, 15f)]
	[InlineData("C01_L02_P01", 2.5f, null)]
	[InlineData("C01_L02_P02", 2.5f, 25f)]
	[InlineData("C01_L02_P02", 3.5f, null)]
	public void TimeTrial_GhostFollowsItsPartAndDepopsAtTheEnd(string scene, float seconds, float? x)
	{
		ExtrasTests.StartTrial();
		ExtrasTests.Times().TimeTrialGhost = new List<Sample> { new Sample(0, Vector2.zero, 1), new Sample(1, new Vector2(10, 0), 1),
			new Sample(2, new Vector2(20, 4), 2), new Sample(3, new Vector2(30, 4), 2) };
		var ghost = Level(scene, trialHud: true);
		TimeManager.Singleton.AddTime(seconds);
		Simulation.Step(1f / 60f);
		Assert.Equal((x != null, x == null), (ghost.Body.activeSelf, ghost.DepopFX.activeSelf));
		if (x != null) Assert.Equal(x.Value, ghost.Position.x, 3);
	}

	// The ghost enemy is hurt only while the player faces it; facing away, hits pass through it.
	[Theory]
	[InlineData(4f, true, 50)]
	[InlineData(4f, false, 100)]
	[InlineData(-4f, false, 50)]
	public void Ghost_IsHurtOnlyWhileThePlayerFacesIt(float x, bool right, int life)
	{
		var world = new WorldTests();
		Ghost ghost = null;
		world.Level(() => ghost = GhostAt(x));
		WorldTests.Steps(30);
		world.m_player.LookingToTheRight = right;
		WorldTests.Steps(2);
		WorldTests.Change(ghost, EFeatureType.LifePoints, EOperationType.Add, -50, world.m_player);
		Assert.Equal(life, ghost.LifePointsFeature.Value);
		Assert.Empty(Simulation.Exceptions);
	}

	// Touching the player steals the current aegis (locked; the player moves on to the next unlocked one) when more
	// than one is unlocked; with only Bravery unlocked the player's life is set to zero instead.
	[Theory]
	[InlineData(true, true, EAegisType.Ardour)]
	[InlineData(false, true, EAegisType.Faith)]
	[InlineData(false, false, EAegisType.Bravery)]
	public void Ghost_TouchStealsTheCurrentAegisOrKillsWithOnlyOne(bool ardour, bool faith, EAegisType after)
	{
		var level = new PlayTests();
		GameObject ghosts = null;
		Ghost ghost = null;
		level.StartLevel(p =>
		{
			var aegis = p.GetComponent<Player>().AegisCollection;
			(aegis[1].StartUnlocked, aegis[2].StartUnlocked) = (ardour, faith);
			(ghosts = new GameObject("Ghosts")).SetActive(false);
			ghost = GhostAt(-5.5f, ghosts.transform);
		});
		ghosts.SetActive(true);
		PlayTests.Steps(20);
		var player = level.m_player;
		bool steals = ardour || faith;
		Assert.Equal((after, steals ? 1 : 0, !steals), (player.CurrentAegisType, player.GetAegisByType(EAegisType.Bravery).LockCount, player.IsDead));
		Assert.Equal(steals, !ghost.IsInGame);
	}

	// A ghost of an aegis, spawned to give it back, lowers that aegis's lock once when killed; not when it leaves alive or has nothing to give.
	[Theory]
	[InlineData(EAegisType.Bravery, true, true, 0)]
	[InlineData(EAegisType.Ardour, true, true, 0)]
	[InlineData(EAegisType.Faith, true, true, 0)]
	[InlineData(EAegisType.Faith, true, false, 1)]
	[InlineData(EAegisType.Ardour, false, true, 1)]
	[InlineData(EAegisType.Bravery, false, true, 1)]
	public void AegisGhost_GivesItsAegisBackOnlyWhenKilled(EAegisType type, bool killed, bool give, int locked)
	{
		var level = new PlayTests();
		MovableActor ghost = null;
		GameObject ghostRoot = null;
		level.StartLevel(p =>
		{
			var go = new GameObject("Ghost" + type);
			go.transform.position = new Vector3(8, 1, 0);
			(ghostRoot = go).SetActive(false);
			ghost = type == EAegisType.Bravery ? WorldTests.Body<GhostBravery>(go, 1, 1) : type == EAegisType.Ardour ? WorldTests.Body<GhostArdour>(go, 1, 1) : (MovableActor)WorldTests.Body<GhostFaith>(go, 1, 1);
			T W<T>(string name) where T : ComboWeapon => SceneFile.Add<T>(WorldTests.Obj(name, go.transform), "Owner", ghost);
			SceneFile.Set(ghost, type == EAegisType.Faith ? "GroundWeapon" : type == EAegisType.Ardour ? "GroundBow" : "GroundSword", type == EAegisType.Faith ? W<FaithBaseWeapon>("G") : W<HittingWeapon>("G"),
				type == EAegisType.Faith ? "AirWeapon" : type == EAegisType.Ardour ? "AirBow" : "AirSword", type == EAegisType.Faith ? W<FaithBaseWeapon>("A") : W<HittingWeapon>("A"));
			var fly = go.AddComponent<FlyingActorBehaviour>();
			(fly.Actor, fly.Speed, ghost.Behaviour) = (ghost, Vector2.zero, fly);
		});
		ghostRoot.SetActive(true);
		EnemyTests.Spawn(ghost);
		level.m_player.GetAegisByType(type).LockCount = 1;
		((dynamic)ghost).GiveAegis = give;
		if (killed) WorldTests.Change(ghost, EFeatureType.LifePoints, EOperationType.Add, -150, level.m_player);
		ghost.StartDespawn("Test");
		PlayTests.Steps(2);
		Assert.Equal(locked, level.m_player.GetAegisByType(type).LockCount);
	}

	// The trial spawns a ghost only when the kept run has at least two samples, and samples only with the ghost enabled.
	[Theory]
	[InlineData(0, true, 0)]
	[InlineData(1, true, 0)]
	[InlineData(2, true, 1)]
	[InlineData(2, false, 1)]
	public void TimeTrial_GhostNeedsTwoSamplesAndTheGhostOption(int samples, bool enabled, int ghosts)
	{
		ExtrasTests.StartTrial();
		GameManager.TimeTrialInfo.GhostEnabled = enabled;
		ExtrasTests.Times().TimeTrialGhost = Enumerable.Range(0, samples).Select(i => new Sample(i, new Vector2(i, 0), 1)).ToList();
		Level("C01_L02_P01", trialHud: true);
		Dispatch(new SpawnEndEvent { Target = m_runner });
		Simulation.Steps(30, 1f / 60f);
		Assert.Equal(ghosts, UnityEngine.Object.FindObjectsOfType<TimeTrialGhost>().Length);
		Assert.Equal(enabled ? 3 : 0, TimeManager.Singleton.Ghost.Count);
	}

	// The border keeps both caps and stretches with the capacity share; one delimiter less than the filled twelfths shows.
	[Theory]
	[InlineData(200, 11, 2848f)]
	[InlineData(400, 5, 1468.5f)]
	[InlineData(2400, 0, 318.92f)]
	public void Hud_ActionPointsCapacitySizesBorderAndDelimiters(int displayMax, int delimiters, float border)
	{
		Level("C01_L02_P01");
		var bar = ActionBar(displayMax);
		Dispatch(new ActionPointsMaxValueChangeEvent { Target = m_runner });
		Assert.Equal(border, bar.Border.sizeDelta.x, 1);
		Assert.Equal(delimiters, bar.Delimiters.Count(d => d.activeSelf));
	}

	// Float and heal effects follow only the display's own player.
	[Theory]
	[InlineData(true, true)]
	[InlineData(false, false)]
	public void Hud_FaithDisplayFloatsAndHealsOnlyForItsPlayer(bool own, bool shown)
	{
		var player = Sleeping<Player>("Pankapu");
		var display = ExtrasTests.Make<FaithAegisDisplay>("FaithDisplay", d =>
		{
			d.Player = player;
			(d.FloatGhost = d.gameObject.AddComponent<Spine.Unity.Modules.SkeletonGhost>()).ghostingEnabled = false;
			var emission = (d.FloatStarsFX = d.gameObject.AddComponent<ParticleSystem>()).emission;
			emission.enabled = false;
			(d.HealFX = new GameObject("HealFX")).SetActive(false);
		});
		Actor actor = own ? player : Sleeping<Player>("Other");
		Dispatch(new FloatStartEvent { Actor = actor });
		Dispatch(new HealStartEvent { Source = actor });
		Assert.Equal((shown, shown, shown), (display.FloatGhost.ghostingEnabled, display.FloatStarsFX.emission.enabled, display.HealFX.activeSelf));
		Dispatch(new FloatEndEvent { Actor = actor });
		Dispatch(new HealEndEvent { Source = actor });
		Assert.Equal((false, false, false), (display.FloatGhost.ghostingEnabled, display.FloatStarsFX.emission.enabled, display.HealFX.activeSelf));
	}

	// The bravery block shows its Timako effect only while a Timako nebula is equipped, as the last nebula change says.
	[Theory]
	[InlineData(NebulaData.ENabulaGroup.Timako, true)]
	[InlineData(NebulaData.ENabulaGroup.Inyan, false)]
	[InlineData(NebulaData.ENabulaGroup.Undefined, false)]
	public void Hud_BraveryBlockShowsTheTimakoEffectOnlyWithTimako(NebulaData.ENabulaGroup group, bool shown)
	{
		Level("C01_L02_P01");
		var player = Sleeping<Player>("Pankapu");
		var display = ExtrasTests.Make<BraveryAegisDisplay>("BraveryDisplay", d =>
		{
			d.Player = player;
			(d.Aegis = Sleeping<BraveryAegis>("Bravery")).Data = ScriptableObject.CreateInstance<AegisData>();
			d.Aegis.Data.AegisType = EAegisType.Bravery;
			(d.Body = d.gameObject.AddComponent<Spine.Unity.SkeletonAnimation>()).skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
			(d.TimakoBlockFX = new GameObject("TimakoBlockFX")).SetActive(false);
		});
		Simulation.Step();
		Dispatch(new NebulaChangeEvent { Aegis = EAegisType.Bravery, NewNebula = Nebula(NebulaData.ENabulaGroup.Timako) });
		Dispatch(new NebulaChangeEvent { Aegis = EAegisType.Bravery, NewNebula = group == NebulaData.ENabulaGroup.Undefined ? null : Nebula(group) });
		Dispatch(new BlockStartEvent { Actor = player });
		Assert.Equal(shown, display.TimakoBlockFX.activeSelf);
		Dispatch(new BlockEndEvent { Actor = player });
		Assert.False(display.TimakoBlockFX.activeSelf);
	}
	// The dodge move's animation event shows the effects of the direction the display's own player last dodged in (forward before any).
	[Theory]
	[InlineData(true, false, true)]
	[InlineData(true, true, false)]
	[InlineData(false, false, false)]
	public void Hud_ArdourDodgeEffectsFollowItsPlayersLastDodgeDirection(bool own, bool forward, bool backward)
	{
		Level("C01_L02_P01");
		var player = Sleeping<Player>("Pankapu");
		var display = ExtrasTests.Make<ArdourAegisDisplay>("ArdourDisplay", d =>
		{
			d.Player = player;
			(d.Aegis = Sleeping<ArdourAegis>("Ardour")).Data = SceneFile.Set(ScriptableObject.CreateInstance<AegisData>(), "AegisType", EAegisType.Ardour);
			(d.Body = d.gameObject.AddComponent<Spine.Unity.SkeletonAnimation>()).skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
			d.Body.skeletonDataAsset.GetSkeletonData(true).AddAnimation("dodge", 0.4f, new[] { new Spine.Event(0.05f, new Spine.EventData("ardourDodgeMove")) });
			foreach (var f in new[] { "DodgeFXSmokeForward", "DodgeFXGhostForward", "DodgeFXSmokeBackward", "DodgeFXGhostBackward" })
				SceneFile.Set(d, f, new GameObject(f));
		});
		foreach (var f in new[] { display.DodgeFXSmokeForward, display.DodgeFXGhostForward, display.DodgeFXSmokeBackward, display.DodgeFXGhostBackward }) f.SetActive(false);
		Simulation.Step();
		Dispatch(new DodgeStartEvent { Actor = own ? player : Sleeping<Player>("Other"), GoForward = forward });
		display.Body.state.SetAnimation(0, "dodge", false);
		Simulation.Steps(10, 1f / 60f);
		Assert.Equal((!backward, !backward, backward, backward), (display.DodgeFXSmokeForward.activeSelf, display.DodgeFXGhostForward.activeSelf,
			display.DodgeFXSmokeBackward.activeSelf, display.DodgeFXGhostBackward.activeSelf));
	}
	#endregion

	#region Scene parts
	// Level scene: game manager, clock, the runner and, with trialHud, the trial HUD whose ghost prefab replays the kept run.
	TimeTrialGhost Level(string scene, bool trialHud = false)
	{
		TimeTrialGhost prefab = null;
		SceneManager.RegisterScene(scene, s =>
		{
			new GameObject("GameManager").AddComponent<GameManager>();
			ExtrasTests.Make<InGameDialogManager>("InGameDialogManager", d => d.Prefabs = new InGameDialogDisplay[0]);
			new GameObject("TimeManager").AddComponent<TimeManager>();
			InSceneSingleton<GameManager>.Singleton.MainCharacter = m_runner = new GameObject("Pankapu").AddComponent<ExtrasTests.Runner>();
			if (!trialHud) return;
			prefab = ExtrasTests.Make<TimeTrialGhost>("TimeTrialGhost", g =>
			{
				(g.Body = new GameObject("Body")).transform.SetParent(g.transform);
				(g.DepopFX = new GameObject("Depop")).transform.SetParent(g.transform);
				g.DepopFX.SetActive(false);
				(g.BodyFX = new GameObject("BodyFX").AddComponent<ParticleSystemController>()).ParticleSystems = new ParticleSystem[0];
				g.BodyFX.transform.SetParent(g.transform);
			});
			Simulation.MarkAsAsset(prefab);
			ExtrasTests.Make<TimeTrial>("TimeTrial", t =>
			{
				(t.Ghost, t.TimeDisplay, t.TargetTime, t.MedalDisplay) = (prefab, t.gameObject.AddComponent<Text>(), new GameObject("Target").AddComponent<Text>(), t.gameObject.AddComponent<Image>());
				t.GoldMedal = t.SilverMedal = t.BronzeMedal = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
			});
		});
		SceneManager.LoadScene(scene);
		Simulation.Steps(2, 1f / 60f);
		return UnityEngine.Object.FindObjectsOfType<TimeTrialGhost>().FirstOrDefault();
	}

	// A ghost enemy as a level places it, asleep under its activator at (x, 1), kept in place (no speed).
	static Ghost GhostAt(float x, Transform parent = null)
	{
		var go = WorldTests.Obj("Ghost", WorldTests.Obj("Activator", parent, x: x, y: 1).transform);
		var ghost = WorldTests.Body<Ghost>(go, 1, 1);
		var fly = go.AddComponent<FlyingActorBehaviour>();
		(fly.Actor, fly.Speed, ghost.Behaviour) = (ghost, Vector2.zero, fly);
		var ctrl = go.AddComponent<GhostController>();
		(ctrl.Target, ctrl.Behaviour) = (ghost, fly);
		var anim = go.AddComponent<GhostAnimator>();
		(anim.Actor, anim.Skeletons, anim.Behaviour) = (ghost, new[] { WorldTests.Skeleton(go) }, fly);
		WorldTests.Sleeper(ghost, fly, anim, ctrl);
		return ghost;
	}

	static ActionPointsDisplay ActionBar(int max)
	{
		return ExtrasTests.Make<ActionPointsDisplay>("ActionPoints", d =>
		{
			d.MaxActionPoints = max;
			d.Border = new GameObject("Border").AddComponent<RectTransform>();
			(d.Bar = new GameObject("Bar").AddComponent<Image>()).material = new Material(default(Shader));
			(d.RealBar = new GameObject("RealBar").AddComponent<RectTransform>()).sizeDelta = new Vector2(d.MaxWidth, 40);
			d.Delimiters = Enumerable.Range(0, 12).Select(i => new GameObject("Delimiter" + i)).ToArray();
			d.ActionPointsChangeEmitter = d.gameObject.AddComponent<FMODUnity.StudioEventEmitter>();
		});
	}

	// A scene object only events name: present but never woken.
	static T Sleeping<T>(string name) where T : Component { return ExtrasTests.Make<T>(name, active: false); }

	static NebulaData Nebula(NebulaData.ENabulaGroup group) { return SceneFile.Set(ScriptableObject.CreateInstance<NebulaData>(), "Group", group); }

	static void Dispatch(AbstractEvent e) { EventDispatcher.Singleton.Dispatch(e); }
	#endregion
}
