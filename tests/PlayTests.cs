// Level flow, player movement and combat (jobs 6-8), through a small level built as its scene file would hold it.
using System;
using System.Collections.Generic;
using System.Reflection;
using Pankapu;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using static UnityEngine.SceneFile;
using Xunit;

public class PlayTests
{
	const string Scene = "C01_L01_P01";
	internal Player m_player;
	GameManager m_manager;
	readonly List<GameObject> m_roots = new List<GameObject>();

	public PlayTests()
	{
		GameRun.Restart();
		var quest = ScriptableObject.CreateInstance<QuestData>();
		Resources.Register("MainQuestOrder", Asset<MainQuestOrder>("Order", new[] { quest }));
		Resources.Register("GameDataVarsList", Asset<GameDataVarList>());
		GameDataManager.Singleton.CreateGame(0);
		GameDataManager.Singleton.StartGame(0);
	}

	#region Level
	// Loads the level scene (ground from x=-30 to 30 with its top at y=0, checkpoints 0 (default) at x=-6 and 1 at x=-2),
	// waits for the level start and the player's spawn.
	internal void StartLevel(Action<Transform> more = null)
	{
		SceneManager.RegisterScene(Scene, s => BuildLevel(more));
		SceneManager.RegisterScene("Loading", s => BuildLoading());
		SceneManager.LoadScene(Scene);
		Until(() => m_player != null && m_player.IsInGame, 300);
		Assert.True(m_player != null && m_player.IsInGame, "not spawned: " + string.Join("\n", Simulation.Exceptions));
		Steps(10);
	}

	void BuildLevel(Action<Transform> more)
	{
		// The game's part that outlives a level reload (its singletons are kept on load): built with the first level only.
		if (!GameManager.Singleton)
		{
			m_manager = Add<GameManager>(Obj("GameManager"));
			var fade = Obj("Fade");
			Add<UnityEngine.UI.Image>(fade);
			Add<CameraFade>(fade);
		}
		Add<InGameDialogManager>(Obj("InGameDialogManager"));
		Add<CacheManager>(Obj("CacheManager"));
		var ground = Add<PolygonCollider2D>(Obj("Ground", layer: "Obstacle"));
		ground.points = new[] { new Vector2(-30, -2), new Vector2(-30, 0), new Vector2(30, 0), new Vector2(30, -2) };
		for (int i = 0; i < 2; i++)
			Box(Add<Checkpoint>(Obj("Checkpoint" + i, x: -6 + 4 * i), "Index", i, "Default", i == 0).gameObject, 1, 4, 2);
		m_player = BuildPlayer();
		var camGo = Obj("MainCamera", x: -6, y: 3);
		camGo.tag = "MainCamera";
		var cam = Add<Camera>(camGo);
		cam.orthographicSize = 7;
		Add<Camera>(Obj("BlackBarCamera", camGo.transform));
		Add<GameCamera>(camGo, "Camera", cam, "Target", m_player.transform, "LeftLimits", new Transform[0], "RightLimits", new Transform[0],
			"TopLimits", new Transform[0], "BottomLimits", new Transform[0]);
		more?.Invoke(m_player.transform);
		Wake();
	}

	Player BuildPlayer()
	{
		var go = Obj("Player", x: -6);
		var player = go.AddComponent<Player>();
		var pos = Obj("Position", go.transform, layer: "Position");
		var body = Obj("BodyHit", go.transform, layer: "CharacterBodyHit");
		var hit = Obj("WeaponHit", go.transform, layer: "CharacterWeaponHit");
		body.tag = hit.tag = ActorCollider.ActorColliderTag;
		Set(player, "PositionCollider", Add<PositionCollider>(pos, "Target", player, "Collider", Box(pos, 1, 2, 1, false)),
			"BodyHitColliders", new[] { Add<ActorCollider>(body, "Actor", player, "Type", ActorCollider.EType.BodyHit, "Collider", Box(body, 1, 2, 1)) },
			"WeaponHitColliders", new[] { Add<ActorCollider>(hit, "Actor", player, "Type", ActorCollider.EType.WeaponHit, "Collider", Box(hit, 1, 2, 1)) });
		var selector = Add<GravityBehaviourSelector>(go);
		Set(selector, "Behaviours", new AbstractGravityBehaviour[] { Add<GravityBehaviour>(go, "PositionCollider", player.PositionCollider.Collider,
			"PlatformLayers", (LayerMask)LayerMask.GetMask("Obstacle")), null });
		Set(player, "Behaviour", Add<GravityActorMovementBehaviour>(go, "Actor", player, "GravityBehaviourSelector", selector));
		var data = Fill(ScriptableObject.CreateInstance<SkeletonDataAsset>());
		var bodyGo = Obj("Body", go.transform);
		bodyGo.AddComponent<MeshRenderer>();
		var skeleton = Add<SkeletonAnimation>(bodyGo, "skeletonDataAsset", data);
		var aegises = new List<Aegis>();
		foreach (var type in new[] { EAegisType.Bravery, EAegisType.Ardour, EAegisType.Faith })
		{
			var ago = Obj(type.ToString(), go.transform, active: false);
			var aegis = (Aegis)ago.AddComponent(type == EAegisType.Bravery ? typeof(BraveryAegis) : type == EAegisType.Faith ? typeof(FaithAegis) : typeof(Aegis));
			var level = Asset<AegisLevelData>("ActionList", new ActionDataList());
			Set(Fill(aegis), "Data", Asset<AegisData>("AegisType", type, "Damages", 25, "MaxCombo", 3, "MaxAirCombo", 2, "Animyths", new AnimythData[0],
				"Levels", new[] { level }), "Owner", player, "StartUnlocked", true);
			AbstractWeapon W(string name, Type kind, bool active = true)
			{
				var weapon = Set(Fill((AbstractWeapon)Obj(name, ago.transform, active: active).AddComponent(kind)), "Owner", player, "Skeleton", skeleton);
				if (weapon is HittingWeapon hitting)
				{
					var combo = new HittingWeapon.ComboInfo { Damages = 25 };
					if (kind.GetField("Aegis") != null) Set(hitting, "Aegis", aegis);
					Set(hitting, "Collision", (LayerMask)LayerMask.GetMask("CharacterWeaponHit"),
						"Combos", new HittingWeapon.ComboInfoList { Items = new[] { combo, combo, combo } });
				}
				if (weapon is ThrowingWeapon throwing)
					Set(throwing, "Combos", new ThrowingWeapon.ComboInfoList { Items = new[] { new ThrowingWeapon.ComboInfo() } });
				if (weapon is BraverySwordThrow)
					Set(weapon, "Animator", Add<Animator>(Obj("Animator", weapon.transform)));
				if (weapon is BraveryExplosion)
					Set(weapon, "ExplosionFX", Add<SkeletonAnimation>(Obj("FX", weapon.transform), "skeletonDataAsset", data),
						"Explosions", Add<AnimatorController>(Obj("Explosions", weapon.transform, active: false)), "ZoneFX", Add<ParticleSystemController>(Obj("Zone", weapon.transform)));
				return weapon;
			}
			if (type == EAegisType.Faith)
				foreach (var field in new[] { "BaseWeapon", "BaseAirWeapon", "InyanBaseGroundWeapon", "InyanBaseAirWeapon", "Nebula3BaseGroundWeapon", "Nebula3BaseAirWeapon" })
					Set(aegis, field, W(field, typeof(FaithBaseWeapon), field.StartsWith("Base")));
			if (type == EAegisType.Bravery)
			{
				var sword = W("SwordGround", typeof(BraverySwordGround));
				var blade = Obj("Blade", sword.transform, 1, 1);
				Add<WeaponCollider>(blade, "Weapon", sword, "Collider", Box(blade, 2, 1.5f));
				Set(aegis, "ActionPointsGeneration", new[] { 25 }, "MagnetKeyObject", Asset<KeyObjectData>(), "BaseWeapon", sword, "BaseAirWeapon", W("SwordAir", typeof(HittingWeapon)),
					"SpecialWeapon", W("SwordThrow", typeof(BraverySwordThrow)), "ChargedSpecialWeapon", W("Explosion", typeof(BraveryExplosion)),
					"SpecialAirWeapon", W("Rodeo", typeof(BraveryRodeoWeapon)), "InyanLaserBeam", W("Laser", typeof(BraveryInyanLaserBeam), false),
					"InyanMineThrower", W("Mines", typeof(BraveryInyanMineThrower), false), "SuwataSatelliteThrower", W("Satellites", typeof(SuwataSatelliteThrower), false),
					"TimakoDamageBoost", W("Boost", typeof(BraveryTimakoDamageBoost), false), "UspewaExplosion", W("UspewaExplosion", typeof(BraveryExplosion), false),
					"InyanRodeoCrystalThrower", Obj("Crystals", ago.transform, active: false), "UswpewaBlockFX", Obj("BlockFX", ago.transform, active: false));
			}
			Set(aegis, "Weapons", ago.GetComponentsInChildren<AbstractWeapon>(true));
			aegises.Add(aegis);
		}
		Set(player, "AegisCollection", aegises.ToArray(), "AegisDisplayCollection", new AegisDisplay[0],
			"CharacterBodyHitMask", (LayerMask)LayerMask.GetMask("CharacterBodyHit"));
		Add<PlayerController>(go, "Target", player, "Behaviour", player.Behaviour);
		Wire(Add<PlayerAnimator>(go, "Actor", player, "Skeletons", new[] { skeleton }, "BraveryBody", skeleton, "ArdourBody", skeleton,
			"Behaviour", player.Behaviour, "Spawns", new[] { new ActorAnimator.SpawnType { ID = "Respawn" } }, "_fxSpawnObject", Fx<SpawnFX>(go, data), "_fxDeathObject", Fx<DeathFX>(go, data),
			"LifeStealPrefab", LifeSteal()));
		return player;
	}
	void BuildLoading()
	{
		var bar = Add<UnityEngine.UI.Image>(Obj("Bar"));
		Add<Loading>(Obj("Loading"), "Camera", Add<Camera>(Obj("LoadingCamera")), "Localization", Fill(new LocalizationInfo()), "LoadingBar", bar,
			"LoadingText", Add<UnityEngine.UI.Text>(Obj("Text")));
		Wake();
	}

	// The book menu scene opened by a pause, without its pages.
	void BuildBookMenu()
	{
		Add<MenuCursor>(Obj("MenuCursor"));
		var go = Obj("BookMenu");
		Animator Anim(string name) => Add<Animator>(Obj(name, go.transform));
		SkeletonGraphic Graphic(string name) => Add<SkeletonGraphic>(Obj(name, go.transform));
		var back = Add<LocalizedUIText>(Obj("Back", go.transform), "Text", Add<UnityEngine.UI.Text>(Obj("BackText", go.transform)));
		Add<BookMenu>(go, "Animator", Add<Animator>(go), "Camera", Obj("BookCamera", go.transform), "Background", Obj("Background", go.transform),
			"Darken", Obj("Darken", go.transform), "MusicPlayer", Obj("MusicPlayer", go.transform), "BookBackground", Graphic("BookBackground"),
			"PageContent", Graphic("PageContent"), "PageTurn", Graphic("PageTurn"), "PageTurnContent", Graphic("PageTurnContent"),
			"SwitchPageLeftKeyboard", Anim("LeftKeyboard"), "SwitchPageLeftConsole", Anim("LeftConsole"), "SwitchPageRightKeyboard", Anim("RightKeyboard"),
			"SwitchPageRightConsole", Anim("RightConsole"), "Back", back, "PopEventEmitter", Add<FMODUnity.StudioEventEmitter>(go),
			"PageEventEmitter", Add<FMODUnity.StudioEventEmitter>(Obj("PageSound", go.transform)));
		Wake();
	}

	GameObject Fx<T>(GameObject owner, SkeletonDataAsset data) where T : Component
	{
		var go = Obj(typeof(T).Name, owner.transform, active: false);
		Add<T>(go, "Skeleton", Add<SkeletonAnimation>(go, "skeletonDataAsset", data));
		return go;
	}

	static PankapuLifeStealDisplay LifeSteal()
	{
		var prefab = Simulation.CreatePrefab("LifeSteal", typeof(BezierCurveFollower), typeof(PankapuLifeStealDisplay));
		return Set(prefab.GetComponent<PankapuLifeStealDisplay>(), "Follower", prefab.GetComponent<BezierCurveFollower>());
	}
	#endregion

	#region Scene file helpers
	GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, string layer = null, bool active = true)
	{
		var go = new GameObject(name);
		if (parent == null) { go.SetActive(false); m_roots.Add(go); }
		else { go.transform.SetParent(parent, false); go.SetActive(active); }
		go.transform.localPosition = new Vector3(x, y, 0);
		if (layer != null) go.layer = LayerMask.NameToLayer(layer);
		return go;
	}

	// Roots are built inactive and woken together once the scene is read.
	void Wake()
	{
		foreach (var go in m_roots) go.SetActive(true);
		m_roots.Clear();
	}

	static T Asset<T>(params object[] fields) where T : ScriptableObject { return Set(Fill(ScriptableObject.CreateInstance<T>()), fields); }

	// The scene's effect objects a component points to and the test does not look at: empty inactive children.
	T Wire<T>(T c) where T : Component
	{
		foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			if (f.GetValue(c) as UnityEngine.Object == null && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract))
			{
				var go = Obj(f.Name, c.transform, active: f.FieldType == typeof(Transform));
				f.SetValue(c, f.FieldType == typeof(GameObject) ? go : f.FieldType == typeof(Transform) ? go.transform : go.AddComponent(f.FieldType));
			}
		return c;
	}

	static BoxCollider2D Box(GameObject go, float w, float h, float oy = 0, bool trigger = true)
	{
		var box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(w, h);
		box.offset = new Vector2(0, oy);
		box.isTrigger = trigger;
		return box;
	}

	internal void Change(EFeatureType type, EOperationType op, float value, EFeatureChangeReason reason = EFeatureChangeReason.ActorHit)
	{
		var action = ActionPool<FeatureChangeAction>.GetAction();
		action.Target = m_player;
		action.FeatureType = type;
		action.Operation = op;
		action.BaseModifier = value;
		action.Reason = reason;
		action.Start();
	}

	internal static void Steps(int n) { Simulation.Steps(n, 1f / 60f); }
	static void Until(Func<bool> done, int max) { for (int i = 0; i < max && !done(); i++) Simulation.Step(1f / 60f); }
	internal static void Hold(KeyCode key, int frames) { Input.SetKey(key, true); Steps(frames); Input.SetKey(key, false); Steps(1); }
	GameObject Root(string name) { return m_roots.Find(g => g.name == name); }
	void Lift(float y) { m_player.Position = new Vector3(-6, y, 0); m_player.ClearGround(); }
	#endregion

	// Job 6: the level starts at the entry checkpoint; walking through the next checkpoint activates it; after a death
	// the level reloads and the player respawns at that checkpoint with full life.
	[Fact]
	public void LevelStartCheckpointDeathAndRespawn()
	{
		StartLevel();
		Assert.True(m_manager.LevelHasStarted);
		Assert.Equal(0, m_manager.EntryPoint);
		Assert.Equal(-6f, m_player.Position.x, 2);
		Assert.True(m_player.IsGrounded);
		Hold(KeyCode.RightArrow, 60);
		Assert.True(m_player.Position.x > -1, "walked past checkpoint 1: " + m_player.Position.x);
		Assert.Equal(1, m_manager.LastCheckPoint.Index);

		var dead = m_player;
		Change(EFeatureType.LifePoints, EOperationType.Add, -25, EFeatureChangeReason.Suicide);
		Assert.True(dead.IsDead);
		Until(() => m_player != dead && m_player.IsInGame, 900);
		Assert.True(m_player != dead && m_player.IsInGame, "respawned");
		Assert.Equal(Scene, SceneManager.GetActiveScene().name);
		Assert.Equal(-2f, m_player.Position.x, 2);
		Assert.Equal(m_player.TotalLifePoints, m_player.CurrentLifePoints);
		Assert.Empty(Simulation.Exceptions);
	}

	// Job 7: running right moves the player along the ground; a jump leaves the ground, rises and lands back on it.
	[Fact]
	public void PlayerRunsJumpsAndLands()
	{
		StartLevel();
		float x = m_player.Position.x;
		Hold(KeyCode.RightArrow, 30);
		Assert.True(m_player.Position.x > x + 1, "ran: " + m_player.Position.x);
		Assert.True(m_player.IsGrounded);
		Input.SetKey(KeyCode.Space, true);
		float top = 0;
		for (int i = 0; i < 20; i++) { Steps(1); top = Mathf.Max(top, m_player.Position.y); }
		Input.SetKey(KeyCode.Space, false);
		Assert.False(m_player.IsGrounded);
		Until(() => m_player.IsGrounded, 300);
		Assert.True(top > 1, "jump height " + top);
		Assert.True(m_player.IsGrounded);
		Assert.Equal(0f, m_player.Position.y, 1);
		Assert.Empty(Simulation.Exceptions);
	}

	// Running turns the player to face its run: left faces left, right faces right.
	[Fact]
	public void RunningTurnsPlayerToItsDirection()
	{
		StartLevel();
		float x = m_player.Position.x;
		Hold(KeyCode.LeftArrow, 15);
		Assert.True(m_player.Position.x < x - 1 && !m_player.LookingToTheRight, "ran left " + m_player.Position.x);
		Hold(KeyCode.RightArrow, 15);
		Assert.True(m_player.LookingToTheRight);
	}

	// Job 8: the attack key swings the Bravery sword, which ends with its animation; the next-aegis key changes to Ardour.
	[Fact]
	public void PlayerAttacksAndChangesAegis()
	{
		StartLevel();
		var sword = m_player.CurrentAegis.BaseWeapon;
		Hold(KeyCode.X, 1);
		Assert.True(sword.IsAttacking);
		Until(() => !sword.IsAttacking, 120);
		Assert.False(sword.IsAttacking);
		Hold(KeyCode.S, 1);
		Assert.True(m_player.IsChangingAegis);
		Steps(30);
		Assert.Equal(EAegisType.Ardour, m_player.CurrentAegisType);
		Assert.False(m_player.IsChangingAegis);
		Assert.Empty(Simulation.Exceptions);
	}

	// The level start the camera sends reaches GameManager's Modifier (checkpoint choice), Indicator
	// (entry point, level started) and Condition (spawn) handlers in that order.
	[Fact]
	public void LevelStartReachesGameManagerHandlersInPriorityOrder()
	{
		GameManager.ForcedEntryPoint = 1;
		var seen = new List<string>();
		PankapuEventHandler probe = args =>
		{
			var e = (LevelStartEvent)args.Event;
			seen.Add(args.Priority + ":" + (e.Checkpoint ? e.Checkpoint.Index : -1) + "," + m_manager.EntryPoint + "," + m_manager.LevelHasStarted + "," + m_player.HasSpawned);
		};
		EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Validator, probe);
		EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, probe);
		try { StartLevel(); }
		finally
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Validator, probe);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, probe);
		}
		Assert.Equal(new[] { "Validator:1,1,False,False", "Display:1,1,True,False" }, seen);
		Assert.True(m_player.HasSpawned);
		Assert.Equal(-2f, m_player.Position.x, 2);
	}

	// The pause key (interface input) starts a pause that opens the book menu; the menu's closing ends it.
	[Fact]
	public void PauseInputStartsPauseThatBookMenuEnds()
	{
		SceneManager.RegisterScene("BookMenu", s => BuildBookMenu());
		StartLevel();
		Hold(KeyCode.Escape, 1);
		Steps(2);
		Assert.Equal(EPauseType.Pause, m_manager.PauseEnabled);
		Assert.False(m_player.IsPlaying);
		var menu = UnityEngine.Object.FindObjectOfType<BookMenu>();
		Assert.NotNull(menu);
		menu.FadeInFinished();
		Hold(KeyCode.Escape, 1);
		Assert.Equal(EPauseType.Pause, m_manager.PauseEnabled);
		menu.SendMessage("FadeOutFinished");
		Steps(2);
		Assert.Equal(EPauseType.None, m_manager.PauseEnabled);
		Assert.True(m_player.IsPlaying);
		Steps(2);
		Assert.False(UnityEngine.Object.FindObjectOfType<BookMenu>());
		Assert.Empty(Simulation.Exceptions);
	}

	// Job 6: the end of a part loads the next part's scene and starts it at the end's entry point.
	[Fact]
	public void PartEndLoadsNextPartAtItsEntryPoint()
	{
		Resources.Register("SceneData", Asset<SceneData>());
		SceneManager.RegisterScene("C01_L01_P02", s => BuildLevel(null));
		StartLevel();
		var first = m_player;
		var end = ActionPool<LevelEndAction>.GetAction();
		end.EndReason = ELevelEndReason.EndReached;
		end.EndType = ELevelEndType.EndPartLevel;
		end.NextPart = 2;
		end.EntryPoint = 1;
		end.Start();
		Until(() => m_player != first && m_player.IsInGame, 600);
		Assert.Equal("C01_L01_P02", SceneManager.GetActiveScene().name);
		Assert.Equal(2, m_manager.Part);
		Assert.Equal(-2f, m_player.Position.x, 2);
		Assert.True(GameDataManager.Singleton.CurrentData.HasVisitedLevel(1, 1, 1));
	}

	// Job 6: a level unlock is kept in the game data; the level's end records the level as the current one and opens the map.
	[Fact]
	public void LevelEndRecordsProgressAndOpensMap()
	{
		SceneManager.RegisterScene("BookMenu", s => BuildBookMenu());
		StartLevel();
		new LevelUnlockAction { Chapter = 1, Level = 2 }.Start();
		var end = ActionPool<LevelEndAction>.GetAction();
		end.EndReason = ELevelEndReason.EndReached;
		end.Start();
		Until(() => SceneManager.GetActiveScene().name == "BookMenu", 300);
		Assert.Equal("BookMenu", SceneManager.GetActiveScene().name);
		var data = GameDataManager.Singleton.CurrentData;
		Assert.True(data.HasUnlockedLevel(1, 2));
		data.GetCurrentLevel(out int chapter, out int level);
		Assert.Equal((1, 1), (chapter, level));
	}

	// Job 6: leaving a level for another from the book's map drops the level's progress from the saved slot too; the
	// progress made afterwards reaches the slot.
	[Fact]
	public void CancelledLevelProgressLeavesTheSlotAndLaterProgressReachesIt()
	{
		StartLevel();
		new LevelUnlockAction { Chapter = 1, Level = 2 }.Start();
		GameDataManager.Singleton.CancelLevelData();
		new LevelUnlockAction { Chapter = 1, Level = 3 }.Start();
		var slot = GameDataManager.Singleton.GetGameData(0);
		Assert.Equal((false, true), (slot.HasUnlockedLevel(1, 2), slot.HasUnlockedLevel(1, 3)));
	}

	// Which checkpoint the level starts at: the one matching the entry point the previous level's end forced, else the default one.
	[Theory]
	[InlineData(-1, -6f)]
	[InlineData(1, -2f)]
	[InlineData(7, -6f)]
	public void LevelStartPicksEntryCheckpointElseDefault(int forcedEntryPoint, float x)
	{
		GameManager.ForcedEntryPoint = forcedEntryPoint;
		StartLevel();
		Assert.Equal(x, m_player.Position.x, 2);
		Assert.Equal(x == -6f ? 0 : 1, m_manager.EntryPoint);
	}

	// Life and action points stay within their bounds: life at most 300, in units of 25; action points at most 200, and
	// spending more than there are is refused.
	[Theory]
	[InlineData(EFeatureType.LifePoints, EOperationType.Add, -100, 200)]
	[InlineData(EFeatureType.LifePoints, EOperationType.Add, -30, 250)]
	[InlineData(EFeatureType.LifePoints, EOperationType.Add, 500, 300)]
	[InlineData(EFeatureType.LifePoints, EOperationType.Set, 1000, 300)]
	[InlineData(EFeatureType.ActionPoints, EOperationType.Add, -250, 200)]
	[InlineData(EFeatureType.ActionPoints, EOperationType.Add, 50, 200)]
	[InlineData(EFeatureType.ActionPoints, EOperationType.AddPercentRelativeToMaxValue, -25, 150)]
	public void FeatureChangesStayWithinBounds(EFeatureType type, EOperationType op, float value, int expected)
	{
		StartLevel();
		Assert.Equal((300, 200), (m_player.CurrentLifePoints, m_player.CurrentActionPoints));
		Change(type, op, value, EFeatureChangeReason.Undefined);
		Assert.Equal(expected, type == EFeatureType.LifePoints ? m_player.CurrentLifePoints : m_player.CurrentActionPoints);
	}

	// A hit makes the player invulnerable for InvulnerabilityAfterHitDuration: a second hit then takes nothing, one after it does.
	[Fact]
	public void HitGivesInvulnerabilityForItsDuration()
	{
		StartLevel();
		Change(EFeatureType.LifePoints, EOperationType.Add, -50);
		Assert.Equal(250, m_player.CurrentLifePoints);
		Steps(30);
		Change(EFeatureType.LifePoints, EOperationType.Add, -50);
		Assert.Equal(250, m_player.CurrentLifePoints);
		Steps(40);
		Change(EFeatureType.LifePoints, EOperationType.Add, -50);
		Assert.Equal(200, m_player.CurrentLifePoints);
	}

	// An aegis change is refused for the current aegis or a locked one, accepted for another unlocked one.
	[Theory]
	[InlineData(EAegisType.Bravery, true, false)]
	[InlineData(EAegisType.Ardour, true, true)]
	[InlineData(EAegisType.Ardour, false, false)]
	public void AegisChangeValidation(EAegisType target, bool ardourUnlocked, bool accepted)
	{
		StartLevel(p => p.GetComponent<Player>().AegisCollection[1].StartUnlocked = ardourUnlocked);
		Assert.Equal(accepted, m_player.SelectAegis(target));
		Steps(30);
		Assert.Equal(accepted ? target : EAegisType.Bravery, m_player.CurrentAegisType);
	}

	// Pauses of different kinds stack as flags: ending one leaves the other on; the pause key is refused while any is on.
	[Theory]
	[InlineData(EPauseType.Dialog, EPauseType.CutScene)]
	[InlineData(EPauseType.CutScene, EPauseType.Hint)]
	public void PausesStackByType(EPauseType first, EPauseType second)
	{
		StartLevel();
		var a = new PauseAction { PauseType = first };
		var b = new PauseAction { PauseType = second };
		a.Start();
		b.Start();
		Assert.Equal(first | second, m_manager.PauseEnabled);
		Hold(KeyCode.Escape, 1);
		Assert.Equal(first | second, m_manager.PauseEnabled);
		a.Stop();
		Assert.Equal(second, m_manager.PauseEnabled);
		b.Stop();
		Assert.Equal(EPauseType.None, m_manager.PauseEnabled);
		Assert.True(m_player.IsPlaying);
	}

	// Forbidden-aegis warnings take turns (every 5 s) while several are shown; the turns go on once one of three is lifted.
	[Fact]
	public void ForbidWarningsKeepTakingTurnsAfterOneIsLifted()
	{
		StartLevel();
		var animator = m_player.GetComponent<PlayerAnimator>();
		var ardour = ActionPool<AegisForbidAction>.GetAction();
		ardour.Target = m_player;
		ardour.Aegises.Add(EAegisType.Ardour);
		ardour.Start();
		var others = ActionPool<AegisForbidAction>.GetAction();
		others.Target = m_player;
		others.Aegises.AddRange(new[] { EAegisType.Faith, EAegisType.Bravery });
		others.Start();
		ardour.Stop();
		Steps(320);
		Assert.Empty(Simulation.Exceptions);
		Assert.NotEqual(animator.ForbidFaithFX.activeSelf, animator.ForbidBraveryFX.activeSelf);
	}

	// Combos: an attack pressed in the open combo window chains into the next step, up to MaxCombo (3) steps.
	[Fact]
	public void AttacksChainIntoCombosUpToMaxCombo()
	{
		StartLevel(p =>
		{
			var data = p.Find("Body").GetComponent<SkeletonAnimation>().skeletonDataAsset.GetSkeletonData(true);
			for (int i = 1; i <= 3; i++) data.AddAnimation("OK_attack_0" + i, 0.5f, new[] { new Spine.Event(0.2f, new Spine.EventData("comboStart")) });
		});
		var sword = m_player.CurrentAegis.BaseWeapon;
		var steps = new List<int>();
		for (int i = 0; i < 4; i++)
		{
			Hold(KeyCode.X, 1);
			steps.Add(sword.CurrentComboIndex);
			Until(() => sword.ComboAllowed, 60);
		}
		Assert.Equal(new[] { 0, 1, 2, 2 }, steps);
		Until(() => !sword.IsAttacking, 60);
		Assert.Equal(0, sword.CurrentComboIndex);
	}

	// Block: the block key held with Bravery blocks, a blocking player does not run, releasing the key ends the block.
	[Fact]
	public void BlockHeldKeepsPlayerInPlace()
	{
		StartLevel();
		Input.SetKey(KeyCode.V, true);
		Steps(5);
		Assert.True(m_player.IsBlocking);
		float x = m_player.Position.x;
		Hold(KeyCode.RightArrow, 20);
		Assert.Equal(x, m_player.Position.x, 2);
		Input.SetKey(KeyCode.V, false);
		Steps(2);
		Assert.False(m_player.IsBlocking);
	}

	// External forces: a wind zone pushes the idle player along its direction, unless the current aegis is not affected by wind.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void WindPushesPlayerWhoseAegisItAffects(bool affected)
	{
		StartLevel(p =>
		{
			Box(Add<WindAdditiveZone>(Obj("Wind", x: -6, y: 1), "Direction", Vector2.right, "Speed", 4f).gameObject, 6, 4);
			if (!affected) p.GetComponent<Player>().AegisCollection[0].AffectedByExternalForceZones = AbstractExternalForceZone.EExternalForceZoneType.Treadmill;
		});
		float x = m_player.Position.x;
		Steps(30);
		Assert.Equal(affected, m_player.Position.x > x + 1);
		Assert.True(m_player.IsGrounded);
	}

	// Dodge (Ardour): the block key dodges backward, moved by the animation's event; another dodge waits for DodgeCooldown (1 s).
	[Fact]
	public void ArdourDodgesBackwardThenWaitsForCooldown()
	{
		GameDataManager.Singleton.CurrentData.SelectedAegis = EAegisType.Ardour;
		StartLevel(p => p.Find("Body").GetComponent<SkeletonAnimation>().skeletonDataAsset.GetSkeletonData(true)
			.AddAnimation(ActorAnimator.DODGE_BACKWARD, 0.4f, new[] { new Spine.Event(0.05f, new Spine.EventData(PlayerAnimator.ARDOUR_DODGE_MOVE_EVENT)) }));
		Steps(60); // the cooldown also runs from the player's creation
		m_player.LookingToTheRight = true;
		float x = m_player.Position.x;
		Hold(KeyCode.V, 1);
		Assert.True(m_player.IsDodging);
		Until(() => !m_player.IsDodging, 60);
		Assert.True(m_player.Position.x < x - 1, "dodged back: " + m_player.Position.x);
		Hold(KeyCode.V, 1);
		Assert.False(m_player.IsDodging);
		Steps(40);
		Hold(KeyCode.V, 1);
		Assert.True(m_player.IsDodging);
	}


	// Float (Faith): holding jump floats; a float cut short in the air resumes its spent time, one after landing starts afresh.
	[Theory]
	[InlineData(EAegisType.Faith, false)]
	[InlineData(EAegisType.Faith, true)]
	[InlineData(EAegisType.Bravery, false)]
	public void FloatWhileJumpHeldResumesUntilLanding(EAegisType aegis, bool land)
	{
		GameDataManager.Singleton.CurrentData.SelectedAegis = aegis;
		StartLevel();
		Input.SetKey(KeyCode.Space, true);
		Steps(15);
		Assert.False(m_player.IsGrounded);
		Assert.Equal(aegis == EAegisType.Faith, m_player.IsFloating);
		float spent = m_player.FloatingTime;
		Input.SetKey(KeyCode.Space, false);
		Steps(1);
		Assert.False(m_player.IsFloating);
		if (land) Until(() => m_player.IsGrounded, 300);
		Input.SetKey(KeyCode.Space, true);
		Steps(2);
		Assert.Equal(aegis == EAegisType.Faith, m_player.IsFloating);
		if (aegis == EAegisType.Faith) Assert.Equal(!land, m_player.FloatingTime > spent);
	}

	// Wall jump: a wall zone (wall at x=-5) registers the falling player; enabled on it, the player is moved onto the wall
	// and may jump again in the air, keeping its air jumps; without it an air jump is refused.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void WallJumpZoneAllowsJumpFromTheWall(bool onWall)
	{
		StartLevel(p => Box(Add<WallJumpZone>(Obj("Wall", x: -5, y: 6)).gameObject, 2, 8));
		Lift(8);
		Steps(15);
		Assert.True(m_player.IsInWallJumpZone(WallJumpZone.EWallDirection.Left));
		Assert.False(m_player.IsGrounded);
		float y = m_player.Position.y;
		if (onWall) m_player.SetWallJumpEnabled(WallJumpZone.EWallDirection.Left, true);
		Assert.Equal(onWall ? -5f : -6f, m_player.Position.x, 2);
		Assert.Equal(y, m_player.Position.y, 2);
		Hold(KeyCode.Space, 1);
		Assert.Equal(onWall, m_player.IsJumping);
		Assert.Equal(0, m_player.CurrentAirJumpIndex);
		Assert.False(m_player.GetWallJumpEnabled());
		UnityEngine.Object.FindObjectOfType<WallJumpZone>().enabled = false;
		Assert.False(m_player.IsInWallJumpZone(WallJumpZone.EWallDirection.Left));
	}

	// Wall jump through the keys (Bravery with the magnet): a jump along a wall (its face at x=-8, its zone beside it),
	// Left held, holds the falling player on the wall, and jump goes off from there; let go of Left, it falls on.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void JumpHeldTowardZoneWallWallJumps(bool toward)
	{
		StartLevel(p =>
		{
			GameDataManager.Singleton.CatchKeyObject(((BraveryAegis)p.GetComponent<Player>().AegisCollection[0]).MagnetKeyObject);
			Box(Obj("Wall", x: -9, y: 5, layer: "Obstacle"), 2, 10, 0, false);
			Box(Add<WallJumpZone>(Obj("WallZone", x: -7.5f, y: 5)).gameObject, 1, 10);
		});
		Input.SetKey(KeyCode.LeftArrow, true);
		Steps(30);
		Input.SetKey(KeyCode.LeftArrow, toward);
		Hold(KeyCode.Space, 20);
		Steps(10);
		Assert.Equal(toward, m_player.GetWallJumpEnabled());
		float y = m_player.Position.y;
		Hold(KeyCode.Space, 5);
		Assert.Equal(toward, m_player.IsJumping && m_player.Position.y > y + 0.5f);
		Input.SetKey(KeyCode.LeftArrow, false);
	}

	// Float slows the fall: Faith's held jump falls at FloatFallSpeed (2 u/s) past its top and lands after about 2 s
	// (its float time), Bravery's after 1 s.
	[Theory]
	[InlineData(EAegisType.Faith, 125)]
	[InlineData(EAegisType.Bravery, 59)]
	public void FloatSlowsTheFall(EAegisType aegis, int frames)
	{
		GameDataManager.Singleton.CurrentData.SelectedAegis = aegis;
		StartLevel();
		Input.SetKey(KeyCode.Space, true);
		int n = 0;
		Until(() => ++n > 5 && m_player.IsGrounded, 300);
		Input.SetKey(KeyCode.Space, false);
		Assert.InRange(n, frames - 3, frames + 3);
	}

	// Gravity switch: a zone turning gravity up lifts Bravery off the ground only once the magnet key object is caught;
	// Ardour is never switched. Disabling the zone gives the default gravity back, enabling it again the zone's.
	[Theory]
	[InlineData(EAegisType.Bravery, true, true)]
	[InlineData(EAegisType.Bravery, false, false)]
	[InlineData(EAegisType.Ardour, true, false)]
	public void GravitySwitchZoneTurnsGravityOfAffectedAegis(EAegisType aegis, bool magnet, bool switched)
	{
		GameDataManager.Singleton.CurrentData.SelectedAegis = aegis;
		StartLevel(p =>
		{
			if (magnet) GameDataManager.Singleton.CatchKeyObject(((BraveryAegis)p.GetComponent<Player>().AegisCollection[0]).MagnetKeyObject);
			Box(Add<GravitySwitchZone>(Obj("Switch", x: 0, y: 3), "GravityDirection", Vector2.up).gameObject, 2, 10);
		});
		Hold(KeyCode.RightArrow, 50);
		Assert.Equal(switched ? Vector2.up : Vector2.down, m_player.GravityDirection);
		Assert.Equal(!switched, m_player.IsGrounded);
		Assert.True(m_player.Position.y > 0.5f == switched, "y " + m_player.Position.y);
		var zone = UnityEngine.Object.FindObjectOfType<GravitySwitchZone>();
		zone.enabled = false;
		Assert.Equal(Vector2.down, m_player.GravityDirection);
		zone.enabled = true;
		Assert.Equal(switched ? Vector2.up : Vector2.down, m_player.GravityDirection);
	}

	// Treadmill: it carries the idle player standing on its own ground along its direction, not one on another ground.
	[Theory]
	[InlineData(true, TreadmillZone.EDirection.Right, 1)]
	[InlineData(true, TreadmillZone.EDirection.Left, -1)]
	[InlineData(false, TreadmillZone.EDirection.Right, 0)]
	public void TreadmillCarriesPlayerStandingOnItsGround(bool onItsGround, TreadmillZone.EDirection direction, int sign)
	{
		StartLevel(p => Box(Add<TreadmillZone>(Obj("Treadmill", x: -6, y: 1), "Ground", onItsGround ? Root("Ground") : Root("Checkpoint0"),
			"Direction", direction, "Speed", 4f).gameObject, 8, 4));
		float x = m_player.Position.x;
		Steps(30);
		Assert.Equal(sign != 0, m_player.IsOnTreadmill);
		Assert.Equal(sign * 2f, m_player.Position.x - x, 0);
		Assert.True(m_player.IsGrounded);
	}

	// An Itopia treadmill shapes its zone along its terrain from where it lies, also along the edge that closes the
	// terrain's outline (here the top, from the last point back to the first), and then carries the player standing there.
	[Fact]
	public void ItopiaTreadmillOnTheClosingEdgeOfItsTerrainCarriesThePlayer()
	{
		StartLevel(p =>
		{
			var ground = Root("Ground");
			var outline = new[] { new Vector2(-30, 0), new Vector2(-30, -2), new Vector2(30, -2), new Vector2(30, 0) };
			ground.GetComponent<PolygonCollider2D>().points = outline;
			Add<Ferr2D_Path>(ground, "closed", true, "pathVerts", new List<Vector2>(outline));
			Add<Ferr2DT_PathTerrain>(ground);
			var belt = Obj("Belt", x: -8, y: 0.5f);
			var zone = Add<TreadmillZone>(belt, "Ground", ground, "Direction", TreadmillZone.EDirection.Right, "Speed", 4f);
			var trigger = Add<PolygonCollider2D>(belt);
			trigger.isTrigger = true;
			Wire(Add<ItopiaTreadmill>(belt, "TreadmillZone", zone, "Collider", trigger, "PathPoints", new List<Vector2>()));
		});
		float x = m_player.Position.x;
		Steps(30);
		Assert.True(m_player.IsOnTreadmill);
		Assert.Equal(2f, m_player.Position.x - x, 0);
		Assert.Empty(Simulation.Exceptions);
	}

	void Sand(float top)
	{
		var sand = Obj("Quicksand", x: -6, y: top - 1.5f);
		Add<Quicksand>(sand, "PositionCollider", Box(sand, 1, 1), "Size", new Vector2(4, 3), "JumpHeightModifier", 0.5f, "SpeedModifier", 0.5f,
			"ParticlesTransform", Obj("Particles", sand.transform).transform, "Particles", Add<ParticleSystem>(Obj("System", sand.transform)));
	}

	// Quicksand (top at y=1, SpeedModifier 0.5, FallingVelocity -0.5): a player fallen in it sinks at 0.5 u/s, about 2 s
	// down to the ground, and walks at half speed (4 u/s) meanwhile.
	[Fact]
	public void QuicksandSlowsWalkAndSinking()
	{
		StartLevel(p => Sand(1));
		Lift(4);
		Until(() => m_player.QuicksandCount > 0, 60);
		float x = m_player.Position.x, y = m_player.Position.y;
		Hold(KeyCode.RightArrow, 30);
		Assert.Equal(2f, m_player.Position.x - x, 1);
		Assert.Equal(y - 0.25f, m_player.Position.y, 1);
		Until(() => m_player.IsGrounded, 120);
		Assert.True(m_player.IsGrounded);
	}

	// Quicksand (top at `top`, ground at 0): a player fallen in it jumps lower once more than half a unit deep; one whose
	// top is below the sand's dies (null).
	[Theory]
	[InlineData(0.3f, 3f)]
	[InlineData(1f, 1.5f)]
	[InlineData(2.5f, null)]
	public void QuicksandLowersJumpThenKillsWhenSunk(float top, float? jumpHeight)
	{
		StartLevel(p => Sand(top));
		var player = m_player;
		Lift(4);
		Until(() => player.IsGrounded, 120);
		Steps(2);
		Assert.Equal(jumpHeight == null, player.IsDead);
		if (jumpHeight != null) Assert.Equal(jumpHeight.Value, ((GravityActorMovementBehaviour)player.Behaviour).AppliedJumpHeight, 2);
	}

	// Bravery's special key: a short press throws the sword; held past 0.4 s it winds up the explosion, which goes off
	// once its preparation (0.8 s, counted from the press) is complete; a release before that calls it off.
	[Theory]
	[InlineData(10, true, false)]
	[InlineData(30, false, false)]
	[InlineData(60, false, true)]
	public void SpecialKeyThrowsOrChargesExplosion(int frames, bool thrown, bool exploded)
	{
		var preparation = new AbstractWeapon.PreparationInfo { Needed = true, Duration = 0.8f };
		StartLevel(p => p.GetComponent<Player>().AegisCollection[0].ChargedSpecialWeapon.Preparation = preparation);
		var aegis = m_player.CurrentAegis;
		Input.SetKey(KeyCode.C, true);
		Steps(frames);
		Assert.Equal(!thrown && !exploded, aegis.ChargedSpecialWeapon.IsPreparing);
		Input.SetKey(KeyCode.C, false);
		Steps(2);
		Assert.Equal(thrown, aegis.SpecialWeapon.IsAttacking);
		Assert.Equal(exploded, aegis.ChargedSpecialWeapon.IsAttacking);
		Assert.False(aegis.ChargedSpecialWeapon.IsPreparing);
	}
}

