// Enemies, bosses, level objects, collectibles and quests: the game's classes joined as a level scene joins them.
using System;
using System.Collections.Generic;
using System.Linq;
using Pankapu;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using static UnityEngine.SceneFile;
using Xunit;

public class WorldTests
{
	/// <summary>
	/// Set by Build during Level, then read by every job and rule test. It is an instance field, so
	/// each test case has its own player.
	/// </summary>
	internal Player m_player;

	/// <summary>
	/// Each case gets a fresh class instance and therefore a restarted game run before any level is
	/// built.
	/// </summary>
	public WorldTests() { GameRun.Restart(); }

	#region Scene building (what a scene file holds)
	/// <summary>
	/// Static list of the scene's sleeping root objects. Obj adds roots to it, and Wake switches
	/// them on and empties it for the next level.
	/// </summary>
	static readonly List<GameObject> s_roots = new List<GameObject>();

	// Roots are built asleep and woken together once the scene is read, as the engine does.
	internal static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, string layer = null)
	{
		// Only a root is put to sleep. A child is created awake, but it stays inactive in the
		// hierarchy until its root wakes.
		var go = new GameObject(name);
		// With worldPositionStays false the child keeps its local values, so the position set next
		// is relative to the parent.
		if (parent != null) go.transform.SetParent(parent, false);
		else { go.SetActive(false); s_roots.Add(go); }
		go.transform.localPosition = new Vector3(x, y, 0);
		// Layers are looked up by name, so Body's colliders and the obstacles land in the layers
		// the game's masks select.
		if (layer != null) go.layer = LayerMask.NameToLayer(layer);
		return go;
	}

	/// <summary>
	/// The offset moves the box only vertically. Triggers are the default; solid ground and
	/// platforms pass trigger false.
	/// </summary>
	internal static BoxCollider2D Box(GameObject go, float w, float h, float oy = 0, bool trigger = true)
	{
		var box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(w, h); box.offset = new Vector2(0, oy); box.isTrigger = trigger;
		return box;
	}

	/// <summary>
	/// Each (name, length) pair becomes an animation of that length in seconds with no events, on a
	/// child object named "Skeleton".
	/// </summary>
	internal static SkeletonAnimation Skeleton(GameObject owner, params (string, float)[] animations)
	{
		var data = ScriptableObject.CreateInstance<SkeletonDataAsset>();
		foreach (var (name, length) in animations) data.GetSkeletonData(true).AddAnimation(name, length, new Spine.Event[0]);
		return Add<SkeletonAnimation>(Obj("Skeleton", owner.transform), "skeletonDataAsset", data);
	}

	// An actor's colliders as its prefab holds them: position (solid), body hit and weapon hit (triggers).
	internal static T Body<T>(GameObject go, float w, float h) where T : Actor
	{
		// The actor is added before its collider children so they can point back to it.
		var actor = go.AddComponent<T>();
		var pos = Obj("Position", go.transform, layer: "Position");
		var body = Obj("BodyHit", go.transform, layer: "CharacterBodyHit");
		var hit = Obj("WeaponHit", go.transform, layer: "CharacterWeaponHit");
		// Only the two hit children carry ActorColliderTag; the position collider has no tag.
		body.tag = hit.tag = ActorCollider.ActorColliderTag;
		// All three boxes are w × h with offset h / 2, so they rest on the actor's origin: a 1 × 2
		// player spans y 0..2 above its feet. The position box is solid and the other two are
		// triggers.
		return Set(actor, "PositionCollider", Add<PositionCollider>(pos, "Target", actor, "Collider", Box(pos, w, h, h / 2, false)),
			"BodyHitColliders", new[] { Add<ActorCollider>(body, "Actor", actor, "Type", ActorCollider.EType.BodyHit, "Collider", Box(body, w, h, h / 2)) },
			"WeaponHitColliders", new[] { Add<ActorCollider>(hit, "Actor", actor, "Type", ActorCollider.EType.WeaponHit, "Collider", Box(hit, w, h, h / 2)) });
	}

	// The data assets a new game reads (main quests in order, game variables), then a new game in slot 0.
	internal static void NewGame(params QuestData[] mainQuests)
	{
		// Without quests, a single quest with ID 1 and no objectives fills the main quest order.
		Resources.Register("MainQuestOrder", Set(ScriptableObject.CreateInstance<MainQuestOrder>(), "Order", mainQuests.Length > 0 ? mainQuests : new[] { Quest(1) }));
		var vars = ScriptableObject.CreateInstance<GameDataVarList>();
		// UpakiKills is the variable named as the Upaki's DeathVar, and the kill checks read it.
		vars.AddItem("UpakiKills");
		Resources.Register("GameDataVarsList", vars);
		// The new game goes in slot 0; the save test reads the loaded data back from the same slot
		// with GetGameData(0).
		GameDataManager.Singleton.StartGame(0);
	}

	internal static QuestData Quest(int id, params QuestData.Objective[] objectives)
	{
		return Set(ScriptableObject.CreateInstance<QuestData>(), "ID", id, "Objectives", objectives);
	}

	// A level: game manager, ground whose top is at y = 0, entry checkpoint at x = 0, camera, and the player.
	internal void Level(Action build = null)
	{
		// A test that called NewGame itself keeps its prepared quests and records, because a game
		// that has already started is not restarted here.
		if (!GameDataManager.Singleton.GameStarted) NewGame();
		// The scene's load callback first builds the base level, then the test's own objects, and
		// only then wakes every root together.
		SceneManager.RegisterScene("C01_L01_P01", s => { Build(); build?.Invoke(); Wake(); });
		SceneManager.LoadScene("C01_L01_P01");
		// Two steps let the woken level run its first frames before the test goes on.
		Steps(2);
	}

	internal static void Wake() { s_roots.ForEach(go => go.SetActive(true)); s_roots.Clear(); }

	void Build()
	{
		Add<GameManager>(Obj("GameManager"));
		Add<InGameDialogManager>(Obj("InGameDialogManager"));
		var ground = Add<PolygonCollider2D>(Obj("Ground", layer: "Obstacle"));
		// The ground is a slab from x -40 to 40 with its top at y 0, on the Obstacle layer the
		// player's gravity lands on.
		ground.points = new[] { new Vector2(-40, -2), new Vector2(-40, 0), new Vector2(40, 0), new Vector2(40, -2) };
		// The default checkpoint, index 0 with an instant spawn, has a 1 × 4 trigger spanning y
		// 0..4 at x 0.
		Box(Add<Checkpoint>(Obj("Checkpoint"), "Index", 0, "Default", true, "SpawnType", Checkpoint.ESpawnType.Instant).gameObject, 1, 4, 2);
		// The player with one aegis and no weapons, standing on gravity.
		var go = Obj("Player");
		// The player is 1 wide and 2 tall, so its hit boxes span y 0..2 when it stands on the
		// ground.
		m_player = Body<Player>(go, 1, 2);
		var selector = Add<GravityBehaviourSelector>(go);
		// The only gravity behaviour uses the player's position collider and lands on the Obstacle
		// layer, the layer of the ground, ledges and the breaking platform.
		Set(selector, "Behaviours", new AbstractGravityBehaviour[] { Add<GravityBehaviour>(go, "PositionCollider", m_player.PositionCollider.Collider,
			"PlatformLayers", (LayerMask)LayerMask.GetMask("Obstacle")) });
		m_player.Behaviour = Add<GravityActorMovementBehaviour>(go, "Actor", m_player, "GravityBehaviourSelector", selector);
		// The Ardour aegis data has no animyths and a single level with an empty action list, so
		// it carries no weapons.
		var data = Set(ScriptableObject.CreateInstance<AegisData>(), "AegisType", EAegisType.Ardour, "Animyths", new AnimythData[0],
			"Levels", new[] { Set(ScriptableObject.CreateInstance<AegisLevelData>(), "ActionList", new ActionDataList()) });
		var aegis = Add<ArdourAegis>(Obj("Ardour", go.transform), "Data", data, "Owner", m_player, "StartUnlocked", true);
		// The player's aegis list holds only that aegis, and its body hit mask selects the
		// CharacterBodyHit layer Body puts hit boxes on.
		Set(m_player, "AegisCollection", new Aegis[] { aegis }, "CharacterBodyHitMask", (LayerMask)LayerMask.GetMask("CharacterBodyHit"));
		// The camera sits at y 3, and an orthographic size of 7 shows 14 units from top to bottom.
		var camGo = Obj("MainCamera", x: 0, y: 3);
		camGo.tag = "MainCamera";
		var cam = Add<Camera>(camGo);
		cam.orthographicSize = 7;
		Add<Camera>(Obj("BlackBarCamera", camGo.transform));
		// The game camera follows the player's transform, which is how moving the player moves the
		// view in the sleep test.
		Add<GameCamera>(camGo, "Camera", cam, "Target", m_player.transform);
	}

	// An enemy under its activator, woken when the camera sees it, as a level places it.
	internal static void Sleeper(Actor actor, AbstractActorMovementBehaviour behaviour, ActorAnimator animator, ActorController controller)
	{
		// The four parts start disabled, so the actor and its controller do nothing until the
		// activator turns them on.
		foreach (var c in new Behaviour[] { actor, behaviour, animator, controller }) c.enabled = false;
		// The activator sits on the enemy's parent object and lists the same four parts; its two
		// zones are given as rectangles, the deactivation one much wider than the activation one.
		actor.Activator = Add<ActorActivator>(actor.transform.parent.gameObject, "Actors", new List<Actor> { actor }, "Behaviours", new List<AbstractActorMovementBehaviour> { behaviour },
			"Animators", new List<ActorAnimator> { animator }, "Controllers", new List<ActorController> { controller },
			"ActivationZone", new Rect(-5, -5, 10, 10), "DeactivationZone", new Rect(-30, -20, 60, 40));
	}

	// A flying patroller over x 3..9 (x - 3..x + 3), y 1, under its activator, as a level places it.
	internal static UpakiPatroller Upaki(float x = 6)
	{
		// The enemy is at local 0 under its activator, so the activator's x and y are the enemy's
		// world position.
		var go = Obj("Upaki", Obj("Activator", x: x, y: 1).transform);
		var upaki = Body<UpakiPatroller>(go, 1, 1);
		// Its deaths count into UpakiKills. Its contact damage of 25 is why the player drops from
		// 300 to 275.
		Set(upaki, "DeathVar", "UpakiKills", "ActorHitDamages", 25);
		// The speed is 3 units per second horizontally and no speed vertically.
		var fly = Add<FlyingActorBehaviour>(go, "Actor", upaki, "Speed", new Vector2(3, 0));
		upaki.Behaviour = fly;
		// The patrol zone is relative to the start: for x = 6 it covers world x 3..9.
		var ctrl = Add<UpakiPatrollerController>(go, "Target", upaki, "Behaviour", fly, "PatrolZone", new Rect(-3, -1, 6, 2));
		// At 60 steps per second, the hit animation lasts 18 steps and the death animation 24,
		// which sets the dizzy and despawn timings the tests check.
		var body = Skeleton(go, ("OK_run", 0.5f), ("OK_hit", 0.3f), ("OK_death", 0.4f));
		var anim = Add<UpakiPatrollerAnimator>(go, "Actor", upaki, "Body", body, "Skeletons", new[] { body });
		// The enemy stays asleep until its activator wakes it.
		Sleeper(upaki, fly, anim, ctrl);
		return upaki;
	}

	// A mudjin hidden until its mio splinter is caught, index 2 of the level part.
	static MudjinLoot Mudjin(float x, KeyObjectData splinter)
	{
		var go = Obj("Mudjin", x: x);
		var body = Obj("Body", go.transform);
		// The mudjin's body has a skeleton with an empty data asset; the faded-mudjin test reads
		// its alpha.
		Add<SkeletonAnimation>(body, "skeletonDataAsset", ScriptableObject.CreateInstance<SkeletonDataAsset>());
		// MioSplinter ties the mudjin to the splinter's data; Index 2 is the last argument of the
		// HasCaughtMudjin checks.
		var mudjin = Add<MudjinLoot>(go, "Collider", Box(go, 1, 1, 0.5f), "MioSplinter", splinter, "Index", 2, "Body", body, "GlowFX", Obj("Glow", go.transform),
			"LootFX", Add<AnimatorController>(Obj("LootFX", go.transform)), "NearEmitter", Add<FMODUnity.StudioEventEmitter>(go), "LootEmitter", Add<FMODUnity.StudioEventEmitter>(go));
		// The loot effect starts hidden, as it is in the level.
		mudjin.LootFX.gameObject.SetActive(false);
		return mudjin;
	}

	UpakiPatroller UpakiLevel()
	{
		UpakiPatroller upaki = null;
		// The enemy is built inside the level callback, so it wakes with the rest of the scene.
		Level(() => upaki = Upaki());
		// One second of steps lets the activator see the enemy and wake it before the test starts.
		Steps(60);
		return upaki;
	}

	/// <summary>
	/// Every step is a fixed 1/60 s, so 60 steps are one second of game time.
	/// </summary>
	internal static void Steps(int n) { Simulation.Steps(n, 1f / 60f); }
	#endregion

	#region Jobs
	[Fact]
	public void Enemy_patrols_hurts_the_player_gets_hit_dizzy_and_dies_counted()
	{
		var upaki = UpakiLevel();
		// Both the player and the enemy must be in the game after the level's first second.
		Assert.True(m_player.IsInGame && upaki.IsInGame);
		// Patrol: it flies to both edges of its zone (world x 3..9) and turns back inside it.
		float minX = 99, maxX = -99;
		// 300 steps are 5 seconds, 15 units at speed 3, enough to reach both edges of the 6-unit
		// zone.
		for (int i = 0; i < 300; i++) { Steps(1); minX = Mathf.Min(minX, upaki.Position.x); maxX = Mathf.Max(maxX, upaki.Position.x); }
		// The ranges allow up to one unit of overshoot past each edge, 3 and 9, before it turns.
		Assert.InRange(minX, 2f, 3f);
		Assert.InRange(maxX, 9f, 10f);
		// Attack: its body touches the player, who loses its contact damage and is made dizzy.
		m_player.Position = new Vector3(upaki.Position.x, 0, 0);
		Steps(2);
		// 300 minus the contact damage of 25.
		Assert.Equal(275, m_player.CurrentLifePoints);
		Assert.True(m_player.IsDizzy);
		// The player is moved out of reach so no further contact damage muddles the next checks.
		m_player.Position = new Vector3(-3, 0, 0);
		// Hit by the player's weapon: it loses life, is dizzy while its hit animation plays, then patrols again.
		Hit(m_player, upaki, 40);
		Assert.Equal(60, upaki.LifePointsFeature.Value);
		Assert.True(upaki.IsDizzy);
		var x = upaki.Position.x;
		// Ten steps into the 18-step hit animation it has not moved.
		Steps(10);
		Assert.Equal(x, upaki.Position.x);
		// After 30 steps the hit animation is over and the dizziness has ended.
		Steps(20);
		Assert.False(upaki.IsDizzy);
		Steps(5);
		Assert.NotEqual(x, upaki.Position.x);
		// Death: the death animation ends the despawn and the kill is counted in the save data.
		Hit(m_player, upaki, 60);
		Assert.True(upaki.IsDead && upaki.IsDespawning);
		// Thirty steps outlast the 24-step death animation, which ends the despawn.
		Steps(30);
		Assert.False(upaki.HasSpawned);
		// The player dealt the blow, so the kill is counted once.
		Assert.Equal(1, GameDataManager.Singleton.CurrentData.GetIntVariable("UpakiKills"));
		Assert.Empty(Simulation.Exceptions);
	}

	// Gangreyn asleep under its activator, each of its 3 phases one action of the given type; its thrower throws on its body's throw cue.
	static GangreynBossController Gangreyn(GangreynBossControllerState.Action.EType action)
	{
		Add<CacheManager>(Obj("CacheManager"));
		// The boss wakes at (5, 4), to the right of and above the player at the origin.
		var go = Obj("Gangreyn", Obj("BossActivator", x: 5, y: 4).transform);
		var boss = Body<GangreynBoss>(go, 3, 3);
		var fly = Add<FlyingActorBehaviour>(go, "Actor", boss);
		boss.Behaviour = fly;
		var thrower = Obj("ProjectileThrower", go.transform);
		var body = Skeleton(go, ("OK_hit", 0.5f), ("OK_phasechange", 1f));
		// The throw animation is 0.5 s long and carries the "colliderActive" event at 0.2 s.
		body.skeletonDataAsset.GetSkeletonData(true).AddAnimation(GangreynBossAnimator.PROJECTILE_THROW_ANIMATION, 0.5f, new[] { new Spine.Event(0.2f, new Spine.EventData("colliderActive")) });
		var fx = Simulation.CreatePrefab("FX");
		var shot = Simulation.CreatePrefab("Projectile", typeof(SpriteRenderer));
		// The projectile prefab is the object that a sent-back hit uses as the weapon, and the
		// second boss test passes it to Hit.
		var projectile = Add<GangreynBossProjectile>(shot, "ExplosionFX", fx, "SendBackFX", fx, "BodyVisibility", Add<RendererVisibility>(shot),
			"RepelEmitter", Add<FMODUnity.StudioEventEmitter>(shot), "Combos", new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo() } });
		Set(boss, "VerticalRay", Add<GangreynBossVerticalRay>(Obj("VerticalRay", go.transform)), "ProjectileThrower", Add<GangreynBossProjectileThrower>(thrower, "Owner", boss,
			"Skeleton", body, "ProjectilePrefab", projectile, "Combos", new ThrowingWeapon.ComboInfoList { Items = new[] { new ThrowingWeapon.ComboInfo() } }));
		// Three states, one per phase, each a single action of the given type lasting 100.
		var states = Enumerable.Range(0, 3).Select(i => Add<GangreynBossControllerState>(Obj("State" + i, go.transform),
			"Actions", new[] { new GangreynBossControllerState.Action { Type = action, Duration = 100 } })).ToArray();
		var anim = Add<GangreynBossAnimator>(go, "Actor", boss, "Skeletons", new[] { body }, "ProjectileFXSkeleton", Skeleton(go), "ProjectileThrowFX", Obj("ThrowFX", go.transform));
		var ctrl = Add<GangreynBossController>(go, "Target", boss, "Behaviour", fly, "Animator", anim, "States", states, "WindCollider", Box(Obj("Wind", go.transform), 4, 10),
			"LifeOrb", Simulation.CreatePrefab("LifeOrb"), "PlatformExplosionPrefab", Simulation.CreatePrefab("Explosion"));
		// Like any level enemy, the boss waits asleep under its activator.
		Sleeper(boss, fly, anim, ctrl);
		return ctrl;
	}

	[Fact]
	public void Boss_throws_its_projectile_from_its_throw_animation_at_the_player()
	{
		GangreynBossController ctrl = null;
		Level(() => ctrl = Gangreyn(GangreynBossControllerState.Action.EType.ThrowProjectile));
		// Four seconds give the boss time to wake, play its throw animation and reach the throw
		// cue.
		Steps(240);
		var projectile = ((GangreynBoss)ctrl.Target).ProjectileThrower.ProjectileThrowed;
		// The projectile must exist and head left, toward the player at x 0 from the boss at x 5.
		Assert.True(projectile && projectile.Direction.x < 0);
		Assert.Empty(Simulation.Exceptions);
	}

	[Fact]
	public void Boss_takes_a_sent_back_projectile_its_life_bar_drops_and_its_next_phase_starts()
	{
		GangreynBoss boss = null; GangreynBossController ctrl = null; BossLifeBar bar = null; GangreynBossProjectile projectile = null;
		Level(() =>
		{
			ctrl = Gangreyn(GangreynBossControllerState.Action.EType.Wait);
			boss = (GangreynBoss)ctrl.Target;
			projectile = (GangreynBossProjectile)boss.ProjectileThrower.ProjectilePrefab;
			var image = Add<UnityEngine.UI.RawImage>(Obj("BossLifeBar"));
			image.material = new Material((Shader)null);
			// The bar reads this boss and shrinks its shown loss at ReduceSpeed 1.
			bar = Add<BossLifeBar>(image.gameObject, "Boss", boss, "Bar", image, "ReduceSpeed", 1f);
		});
		Steps(60);
		Assert.True(boss.IsInGame);
		var material = bar.Bar.material;
		// At full life the bar's _Fill is 1.
		Assert.Equal(1f, material.GetFloat("_Fill"));
		// A sword hit takes one point only and does not stun it.
		Hit(m_player, boss, 300);
		// The 300 damage is taken down to a single point: 3999 of 4000.
		Assert.Equal(3999, boss.LifePointsFeature.Value);
		Assert.False(boss.IsDizzy);
		// Its own projectile sent back takes half its life and stuns it; the bar shows the loss shrinking away.
		Hit(m_player, boss, 100, true, projectile);
		Assert.Equal(1999, boss.LifePointsFeature.Value);
		Assert.True(boss.IsDizzy);
		// Fill is 1999 / 4000, just under 0.5. The reduction band shows the 0.5 just lost, not yet
		// shrunk away.
		Assert.InRange(material.GetFloat("_Fill"), 0.499f, 0.5f);
		Assert.InRange(material.GetFloat("_Reduction"), 0.49f, 0.51f);
		// The phase does not change while the boss is stunned.
		Assert.Equal(0, ctrl.CurrentStateIndex);
		// Once its hit animation is over it recovers and the fight moves to its next phase.
		Steps(40);
		Assert.False(boss.IsDizzy);
		Assert.Equal(1, ctrl.CurrentStateIndex);
		// Once the phase has moved on, the reduction band is gone.
		Assert.Equal(0f, material.GetFloat("_Reduction"));
		Assert.Empty(Simulation.Exceptions);
	}

	// The fox's plain charge: it waits for its warning, runs, brakes past its flip position and, once the brake is over,
	// its next action starts.
	[Fact]
	public void Fox_plain_charge_ends_once_its_brake_is_over_and_the_next_action_starts()
	{
		FoxControllerState state = null;
		Fox fox = null;
		Level(() =>
		{
			// The fox wakes at x -6, left of the player.
			var go = Obj("Fox", Obj("BossActivator", x: -6).transform);
			fox = Body<Fox>(go, 2, 2);
			var walk = EnemyTests.Walker(fox);
			Set(fox, "FlameThrower", Add<FoxFlameThrower>(Obj("Flames", go.transform), "Owner", fox, "ThrowerDisplayPrefab", Simulation.CreatePrefab("Flame"),
				"Combos", new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo() } }));
			var body = Skeleton(go, (FoxAnimator.CHARGE_STARTUP_ANIMATION, 0.3f), (FoxAnimator.CHARGE_ANIMATION, 0.5f), (FoxAnimator.CHARGE_END_ANIMATION, 0.5f),
				(FoxAnimator.FLAME_THROWER_WARNING_END_ANIMATION, 0.3f));
			// The second action's type is left at its default; the final check expects that
			// default to be Wait once the charge is done.
			state = Add<FoxControllerState>(Obj("State", go.transform), "Actions", new[] { new FoxControllerState.Action { Type = FoxControllerState.Action.EType.Charge },
				new FoxControllerState.Action { Duration = 100 } });
			var anim = Add<FoxAnimator>(go, "Actor", fox, "Skeletons", new[] { body }, "Behaviour", walk, "BrakeFX", Obj("Brake", go.transform));
			var ctrl = Add<FoxController>(go, "Target", fox, "Behaviour", walk, "Animator", anim, "States", new[] { state }, "LifeOrb", Simulation.CreatePrefab("LifeOrb"));
			// The animator needs the controller, which is built from the animator, so the link is
			// set after both exist.
			Set(anim, "Controller", ctrl);
			Sleeper(fox, walk, anim, ctrl);
		});
		// Five seconds cover the warning, the run and the brake.
		Steps(300);
		// The fox has charged from x -6 past the player and comes to rest between x 6 and 7.
		Assert.InRange(fox.Position.x, 6f, 7f);
		Assert.Equal(FoxControllerState.Action.EType.Wait, state.CurrentAction.Type);
		Assert.Empty(Simulation.Exceptions);
	}

	[Fact]
	public void Breaking_platform_breaks_under_the_player_drops_it_and_comes_back()
	{
		BreakingPlatform platform = null;
		Level(() =>
		{
			// The platform's origin is at (10, 3), on the Obstacle layer the player's gravity
			// lands on.
			var go = Obj("BreakingPlatform", x: 10, y: 3, layer: "Obstacle");
			// The solid 4 × 1 box is offset by -0.5, so it spans y 2..3 with its top at 3. It
			// breaks 1 s after being stood on and comes back after 2 s.
			platform = Add<BreakingPlatform>(go, "Collider", Box(go, 4, 1, -0.5f, false), "BreakTimer", 1f, "RespawnTimer", 2f);
		});
		Steps(60);
		// The player is released from the ground before being lifted, so it falls onto the
		// platform instead of keeping its old ground.
		m_player.ClearGround();
		m_player.Position = new Vector3(10, 5, 0);
		// The player has up to one second of steps to land.
		for (int i = 0; i < 60 && !m_player.IsGrounded; i++) Steps(1);
		Assert.Equal(platform.gameObject, m_player.Ground);
		// Landed on the platform's top at y 3.
		Assert.InRange(m_player.Position.y, 2.99f, 3.01f);
		// After 55 steps (under 60, one second) the platform has not broken yet.
		Steps(55);
		Assert.True(platform.Collider.enabled);
		Steps(10);
		// Ten more steps pass the one-second break timer.
		Assert.False(platform.Collider.enabled);
		Steps(60);
		// Without the platform the player has fallen to the ground's top at y 0.
		Assert.InRange(m_player.Position.y, -0.01f, 0.01f);
		// The 150 steps since it broke exceed the 2 s respawn time.
		Steps(90);
		Assert.True(platform.Collider.enabled);
		Assert.Empty(Simulation.Exceptions);
	}

	[Fact]
	public void Picking_the_mio_splinter_reveals_the_mudjin_whose_catch_is_counted_and_gives_action_points()
	{
		KeyObjectLoot splinter = null; MudjinLoot mudjin = null;
		var splinterData = ScriptableObject.CreateInstance<KeyObjectData>();
		// The splinter's ID is 7, the ID checked as caught.
		splinterData.ID = 7;
		Level(() =>
		{
			var go = Obj("MioSplinter", x: 10);
			splinter = Add<KeyObjectLoot>(go, "Collider", Box(go, 1, 1, 0.5f), "Data", splinterData, "Body", Obj("Body", go.transform),
				"LootFX", Add<ParticleSystemController>(Obj("LootFX", go.transform)), "NearEmitter", Add<FMODUnity.StudioEventEmitter>(go), "LootEmitter", Add<FMODUnity.StudioEventEmitter>(go));
			splinter.LootFX.gameObject.SetActive(false);
			// The mudjin is at x 5, between the player's start and the splinter at x 10.
			mudjin = Mudjin(5, splinterData);
		});
		Steps(60);
		var data = GameDataManager.Singleton.CurrentData;
		Assert.False(mudjin.Body.activeSelf);
		// The player walks past the hidden mudjin: nothing happens.
		Walk(7);
		Assert.Equal(0, data.ChaptersData.GetCaughtMudjinsCount(1));
		// It picks the splinter: caught in the save data, and the mudjin shows up.
		Walk(10);
		Assert.True(GameDataManager.Singleton.HasCaughtKeyObject(splinterData));
		Assert.False(splinter.Body.activeSelf);
		Assert.True(mudjin.Body.activeSelf && mudjin.Collider.enabled);
		// It catches the mudjin: counted for the chapter and level part, and it gains action points.
		Change(m_player, EFeatureType.ActionPoints, EOperationType.Set, 50);
		Assert.Equal(50, m_player.CurrentActionPoints);
		// Walking back to x 4 crosses the now visible mudjin at x 5.
		Walk(4);
		Assert.Equal(1, data.ChaptersData.GetCaughtMudjinsCount(1));
		Assert.True(GameDataManager.Singleton.HasCaughtMudjin(1, 1, 1, 2));
		// 50 + 100: a caught mudjin gives 100 action points.
		Assert.Equal(150, m_player.CurrentActionPoints);
		Assert.Empty(Simulation.Exceptions);
	}

	// The player is carried to x over a few frames (its position collider crosses what lies there).
	internal void Walk(float x)
	{
		// The player is moved in ten equal steps, one frame each, so its position collider passes
		// through anything in between. From 0 to 10 it moves one unit per frame.
		var from = m_player.Position;
		for (int i = 1; i <= 10; i++) { m_player.Position = Vector3.Lerp(from, new Vector3(x, from.y, 0), i / 10f); Steps(1); }
		// Two extra frames let the last triggers be handled.
		Steps(2);
	}

	#endregion

	#region Rules
	[Theory]
	[InlineData("player", 1)]
	[InlineData("itself", 0)]
	[InlineData("nobody", 0)]
	public void A_kill_is_counted_only_when_the_main_character_dealt_it(string killer, int counted)
	{
		var upaki = UpakiLevel();
		// The enemy loses all 100 life points without dizziness; only the killer differs. With
		// "nobody" the source is null.
		Hit(killer == "player" ? m_player : killer == "itself" ? upaki : null, upaki, 100, false);
		// Forty steps outlast the 24-step death animation.
		Steps(40);
		Assert.False(upaki.HasSpawned);
		Assert.Equal(counted, GameDataManager.Singleton.CurrentData.GetIntVariable("UpakiKills"));
	}

	[Fact]
	public void An_enemy_sleeps_once_the_camera_leaves_its_zone_and_wakes_when_it_comes_back_without_spawning_again()
	{
		var upaki = UpakiLevel();
		int spawns = 0;
		// Counts spawn starts of this enemy only from here on, so the level's first spawn is left
		// out.
		EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, a => spawns += (a.Event as SpawnStartEvent).Target == upaki ? 1 : 0);
		// The camera follows the player to x -38, far from the enemy at x 6.
		m_player.Position = new Vector3(-38, 0, 0);
		Steps(120);
		// Both the actor and its controller must be switched off.
		Assert.False(upaki.enabled || upaki.GetComponent<UpakiPatrollerController>().enabled);
		var x = upaki.Position.x;
		Steps(30);
		// An enemy put to sleep does not move.
		Assert.Equal(x, upaki.Position.x);
		m_player.Position = new Vector3(0, 0, 0);
		// Two seconds after the player returns, the enemy has woken and moves again.
		Steps(120);
		Assert.True(upaki.enabled && upaki.IsInGame);
		Assert.NotEqual(x, upaki.Position.x);
		// Waking must not start a new spawn.
		Assert.Equal(0, spawns);
		Assert.Empty(Simulation.Exceptions);
	}

	[Fact]
	public void Dizziness_stacks_until_every_cause_ends_and_is_refused_once_the_enemy_is_dying()
	{
		var upaki = UpakiLevel();
		// Two dizziness actions with different reasons are kept together and counted apart.
		var a = Dizzy(upaki, EDizzinessReason.AttackHit);
		var b = Dizzy(upaki, EDizzinessReason.Undefined);
		Assert.Equal(2, upaki.DizzinnessCount);
		// Stopping one cause leaves the other in force.
		a.Stop();
		Assert.True(upaki.IsDizzy);
		b.Stop();
		Assert.False(upaki.IsDizzy);
		// Life drops from 100 to 0, with no dizziness from the hit itself.
		Hit(m_player, upaki, 100, false);
		// A dizziness started after death must not take effect.
		Dizzy(upaki, EDizzinessReason.AttackHit);
		Assert.False(upaki.IsDizzy);
		Assert.Empty(Simulation.Exceptions);
	}

	[Theory]
	[InlineData(1.5f, 2f, 20)]
	[InlineData(2f, 1.5f, 20)]
	[InlineData(0.5f, 0f, 10)]
	[InlineData(3f, 0f, 30)]
	public void Vulnerabilities_to_an_aegis_raise_its_damage_by_the_strongest_factor_only(float first, float second, int damage)
	{
		var upaki = UpakiLevel();
		// A factor of 0 in a row means no second vulnerability is started.
		foreach (var factor in new[] { first, second }.Where(f => f > 0))
			new VulnerabilityToBraveryAction { Target = upaki, Source = m_player, DamagesFactor = factor, Duration = 10 }.Start();
		// The 10 damage counts as from the player with the Bravery aegis. With 1.5 and 2 the
		// strongest factor gives 20, in either order. 0.5 leaves 10, since a factor below 1 does
		// not lower it, and 3 gives 30.
		Change(upaki, EFeatureType.LifePoints, EOperationType.Add, -10, m_player, null, EAegisType.Bravery);
		// The enemy starts at 100 life, so the expected value is 100 minus the scaled damage.
		Assert.Equal(100 - damage, upaki.LifePointsFeature.Value);
	}

	[Fact]
	public void A_mudjin_caught_on_an_earlier_visit_shows_faded_gives_action_points_again_but_is_not_counted_twice()
	{
		MudjinLoot mudjin = null;
		// The splinter's ID is not set; the same data is both recorded as caught and given to the
		// mudjin, so they match whatever the ID is.
		var splinter = ScriptableObject.CreateInstance<KeyObjectData>();
		// The game is started before the level, so Level keeps these records.
		NewGame();
		var data = GameDataManager.Singleton.CurrentData;
		data.CaughtKeyObjects.Add(splinter.ID);
		// The mudjin is recorded as caught at the level-part index 2 given in Mudjin.
		data.ChaptersData.AddCaugthMudjin(1, 1, 1, 2);
		Level(() => mudjin = Mudjin(5, splinter));
		Steps(60);
		// A mudjin caught on an earlier visit shows its body at 0.3 alpha.
		Assert.Equal(0.3f, mudjin.Body.GetComponent<SkeletonAnimation>().skeleton.a);
		Assert.False(mudjin.GlowFX.activeSelf);
		// Action points go to 0 so that the 100 gained can be seen.
		Change(m_player, EFeatureType.ActionPoints, EOperationType.Set, 0);
		Walk(6);
		Assert.Equal(100, m_player.CurrentActionPoints);
		// The count stays at the earlier 1.
		Assert.Equal(1, data.ChaptersData.GetCaughtMudjinsCount(1));
		// Catching it again plays no loot sound.
		Assert.False(mudjin.LootEmitter.IsPlaying());
		Assert.Empty(Simulation.Exceptions);
	}

	[Theory]
	[InlineData(3, 0, 0, 300)]
	[InlineData(4, 0, 0, 400)]
	[InlineData(1, 1, 0, 400)]
	[InlineData(3, 0, 25, 400)]
	[InlineData(8, 1, 49, 600)]
	public void Max_life_grows_100_for_every_4_lutanite_fragments_a_lutanite_being_4_and_25_mudjins_1(int fragments, int lutanites, int mudjins, int maxLife)
	{
		NewGame();
		// Max life is 300 plus 100 for every full 4 points, where a fragment is worth 1, a
		// lutanite 4 and each full 25 mudjins 1. For example, 8 + 4 + 1 (from 49 mudjins) = 13
		// gives 3 × 100 + 300 = 600.
		var chapters = GameDataManager.Singleton.CurrentData.ChaptersData;
		// Fragments spread over levels 1 to 3 with distinct indices, so no two collide.
		for (int i = 0; i < fragments; i++) chapters.AddLutaniteFragment(1, 1 + i % 3, 1, i);
		for (int i = 0; i < lutanites; i++) chapters.AddLutanite(2, 1, 1, i);
		// Mudjins spread over levels 1 and 2 with distinct indices.
		for (int i = 0; i < mudjins; i++) chapters.AddCaugthMudjin(1, 1 + i % 2, 1, i);
		Assert.Equal(maxLife, GameDataManager.Singleton.CurrentData.MaxLifePoints);
	}

	[Fact]
	public void Main_quest_objectives_give_their_rewards_once_and_the_last_one_ends_it_and_starts_the_next()
	{
		var key = ScriptableObject.CreateInstance<KeyObjectData>();
		key.ID = 4;
		// The first quest has two objectives, and only the first rewards key 4.
		var first = Quest(1, new QuestData.Objective { KeyObjectReward = new[] { key } }, new QuestData.Objective());
		var next = Quest(2, new QuestData.Objective());
		var side = Quest(3, new QuestData.Objective());
		// The main order is first, then next. side is not in it.
		NewGame(first, next);
		Level();
		var data = GameDataManager.Singleton.CurrentData;
		int caught = 0;
		// Counts key object catches, so a repeated reward would show as 2.
		EventDispatcher.Singleton.addEventHandler(EEventType.KeyObjectCatch, EventDispatcher.EPriority.Condition, a => caught++);
		new QuestObjectiveCompleteAction(first, 0).Start();
		// Completing the same objective a second time must give nothing more.
		new QuestObjectiveCompleteAction(first, 0).Start();
		// An objective of the side quest, which has not been started, is not recorded.
		new QuestObjectiveCompleteAction(side, 0).Start();
		Assert.Equal(1, caught);
		Assert.Contains(4, data.CaughtKeyObjects);
		Assert.True(data.QuestObjectiveHasBeenCompleted(first, 0));
		// One objective out of two does not complete the quest or start the next one.
		Assert.False(data.QuestObjectiveHasBeenCompleted(side, 0) || data.QuestHasBeenCompleted(first) || data.QuestHasBeenStarted(next));
		new QuestObjectiveCompleteAction(first, 1).Start();
		// Completing the last objective moves the quest from started to completed.
		Assert.True(data.QuestHasBeenCompleted(first) && !data.QuestHasBeenStarted(first));
		// The next main quest in the order starts at once.
		Assert.True(data.QuestHasBeenStarted(next));
		Assert.Empty(Simulation.Exceptions);
	}

	[Fact]
	public void Caught_items_quest_progress_and_counters_survive_a_save_and_load()
	{
		var quest = Quest(1, new QuestData.Objective(), new QuestData.Objective(), new QuestData.Objective());
		NewGame(quest);
		var data = GameDataManager.Singleton.CurrentData;
		// NewGame has started quest 1, so its entry exists; objective 2 is marked done and
		// objective 0 is not.
		data.StartedQuests[1].CompletedObjectives.Add(2);
		data.CaughtKeyObjects.Add(7);
		data.ChaptersData.AddCaugthMudjin(1, 2, 1, 5);
		data.ChaptersData.AddLutaniteFragment(2, 1, 3, 1);
		data.ChaptersData.AddLutanite(1, 1, 1, 3);
		data.ChaptersData.AddNagito(1, 1, 2, 0);
		data.CompletedQuests.Add(9);
		data.SetIntVariable("UpakiKills", 3);
		var stream = new System.IO.MemoryStream();
		// The save data is written to memory, the stream is rewound, and the data is read back
		// from the same bytes.
		GameDataManager.Singleton.Write(new System.IO.BinaryWriter(stream));
		stream.Position = 0;
		GameDataManager.Singleton.Read(new System.IO.BinaryReader(stream));
		var loaded = GameDataManager.Singleton.GetGameData(0);
		// The loaded data must be a new object, so every check below reads what came back from the
		// bytes.
		Assert.NotSame(data, loaded);
		Assert.True(loaded.QuestObjectiveHasBeenCompleted(quest, 2) && !loaded.QuestObjectiveHasBeenCompleted(quest, 0));
		Assert.Contains(7, loaded.CaughtKeyObjects);
		// The mudjin is stored under its exact keys; a different second key is not caught.
		Assert.True(loaded.ChaptersData.HasCaugthMudjin(1, 2, 1, 5) && !loaded.ChaptersData.HasCaugthMudjin(1, 1, 1, 5));
		Assert.Equal(1, loaded.ChaptersData.GetLutaniteFragmentsCount(2, 1));
		Assert.True(loaded.ChaptersData.HasCaughtLutanite(1, 1, 1, 3) && loaded.ChaptersData.HasCaughtNagito(1, 1, 2, 0));
		Assert.Equal(300, loaded.MaxActionPoints);
		Assert.Contains(9, loaded.CompletedQuests);
		Assert.Equal(3, loaded.GetIntVariable("UpakiKills"));
	}

	[Theory]
	[InlineData(false, 60)]
	[InlineData(true, 105)]
	public void A_timed_switch_turns_itself_off_and_only_restarts_its_time_when_it_allows_it(bool allowMultiple, int framesOn)
	{
		Switch lever = null;
		// The switch stays on for one second, 60 steps.
		Level(() => lever = Add<Switch>(Obj("Switch"), "EnabledDuration", 1f, "AllowMultipleEnabled", allowMultiple));
		Steps(5);
		int changes = 0;
		EventDispatcher.Singleton.addEventHandler(EEventType.SwitchStatusChange, EventDispatcher.EPriority.Condition, a => changes++);
		// The switch is sent off, then on, so its timer starts from this point.
		lever.SendStatusChangeAction(false);
		lever.SendStatusChangeAction(true);
		Steps(45);
		// At 45 steps a second "on" arrives, which restarts the timer only when
		// AllowMultipleEnabled is set.
		lever.SendStatusChangeAction(true);
		int frames = 45;
		// Steps are counted until the switch turns itself off, up to 200 steps.
		while (lever.IsEnabled && frames < 200) { Steps(1); frames++; }
		// Without restarts it goes off at 60 steps; with a restart at 45, at 45 + 60 = 105. Two
		// extra steps are tolerated.
		Assert.InRange(frames, framesOn, framesOn + 2);
		// The ignored second "on" sends no change event, so the count drops from 3 to 2.
		Assert.Equal(allowMultiple ? 3 : 2, changes);
	}

	[Fact]
	public void Lava_hurts_the_player_on_entering_and_again_every_delay_while_it_stays()
	{
		// The lava spans x 6..10, y 0..1. It deals 25 per hit, every 1.5 s (90 steps), without
		// dizziness.
		Level(() => { var go = Obj("Lava", x: 8); Box(go, 4, 1, 0.5f); Add<LethalZone>(go, "DamagesPerHit", 25, "HitDelay", 1.5f, "CauseDizziness", false); });
		Steps(60);
		Walk(8);
		// Entering hurts at once: 300 - 25.
		Assert.Equal(275, m_player.CurrentLifePoints);
		// The 12 walking steps plus 70 are fewer than the 90 of the delay.
		Steps(70);
		Assert.Equal(275, m_player.CurrentLifePoints);
		// Twenty-five more steps pass 90 while the player is still inside, so the second hit
		// lands: 250.
		Steps(25);
		Assert.Equal(250, m_player.CurrentLifePoints);
		// The player leaves, so no further hits follow.
		Walk(0);
		Steps(120);
		Assert.Equal(250, m_player.CurrentLifePoints);
	}

	// A lava puddle (6 wide) spawned on a ledge whose top is its polygon's closing edge (x -2..2): it spreads both ways along it
	// and stops 0.64 short of each drop.
	[Fact]
	public void A_lava_puddle_on_the_closing_edge_of_a_ledge_spreads_along_it_and_stops_short_of_its_drops()
	{
		LavaPuddleManager manager = null;
		PolygonCollider2D ledge = null;
		Level(() =>
		{
			var flame = Simulation.CreatePrefab("Flame", typeof(Animator), typeof(AnimatorController));
			var prefab = Simulation.CreatePrefab("LavaPuddle", typeof(Ferr2D_Path), typeof(GravityBehaviourSelector), typeof(GravityBehaviour), typeof(GravityGameElement), typeof(LethalZone), typeof(LavaPuddle));
			Set(prefab.GetComponent<GravityBehaviour>(), "PositionCollider", Box(prefab, 1, 1));
			Set(prefab.GetComponent<GravityBehaviourSelector>(), "Behaviours", new AbstractGravityBehaviour[] { prefab.GetComponent<GravityBehaviour>() });
			var gravity = Set(prefab.GetComponent<GravityGameElement>(), "GravityBehaviourSelector", prefab.GetComponent<GravityBehaviourSelector>());
			Set(Fill(prefab.GetComponent<LavaPuddle>()), "Ferr2DPaths", new[] { prefab.GetComponent<Ferr2D_Path>() }, "GravityGameElement", gravity,
				"LethalZone", prefab.GetComponent<LethalZone>(), "FlamePrefab", Set(flame.GetComponent<AnimatorController>(), "Animator", flame.GetComponent<Animator>()));
			manager = Add<LavaPuddleManager>(Obj("LavaPuddleManager"), "Prefab", prefab.GetComponent<LavaPuddle>());
			// The ledge's origin is at (20, 3), on the Obstacle layer.
			ledge = Add<PolygonCollider2D>(Obj("Ledge", x: 20, y: 3, layer: "Obstacle"));
			// The points run (2,0), (2,-1), (-2,-1), (-2,0), so the top from (-2,0) to (2,0) is
			// the edge that closes the polygon. In world space the top runs x 18..22 at y 3.
			ledge.points = new[] { new Vector2(2, 0), new Vector2(2, -1), new Vector2(-2, -1), new Vector2(-2, 0) };
		});
		// A puddle 6 wide spawned above the middle of the ledge would reach x 17..23 if nothing
		// stopped it.
		manager.SpawnOnGround(ledge, new Vector3(20, 3.5f, 0), 6f, 10);
		var puddle = Assert.Single(UnityEngine.Object.FindObjectsOfType<LavaPuddle>());
		// The edge's ends, 18 and 22, pulled in by 0.64 give 18.64 and 21.36 at the ledge's top y
		// 3.
		Assert.Equal(new[] { new Vector2(18.64f, 3), new Vector2(21.36f, 3) }, puddle.Ferr2DPaths[0].pathVerts);
		Assert.Empty(Simulation.Exceptions);
	}

	[Theory]
	[InlineData(false, true, 90, 0)]
	[InlineData(true, true, 0, 1)]
	[InlineData(true, false, 0, 0)]
	public void A_lethal_zone_for_enemies_hurts_them_or_kills_them_counting_the_kill_for_its_source_actor(bool causeDeath, bool playerSource, int life, int kills)
	{
		UpakiPatroller upaki = null;
		Level(() =>
		{
			upaki = Upaki();
			// The brambles span x 8..10 and y -1..3, inside the Upaki's patrol reach up to x 9.
			var go = Obj("Brambles", x: 9, y: 1);
			Box(go, 2, 4);
			// The zone hits only enemies, 10 at a time and only once. It kills outright when
			// causeDeath is set, and the player is the source only in the playerSource rows.
			Add<LethalZone>(go, "Target", EActorType.Enemy, "DamagesPerHit", 10, "CanHitMultipleTimes", false, "CauseDeath", causeDeath, "SourceActor", playerSource ? m_player : null);
		});
		// Ninety steps let the enemy wake and patrol into the brambles.
		Steps(90);
		// A plain hit leaves 90 of 100. A lethal one leaves 0, and the kill counts only when the
		// player is the source.
		Assert.Equal(life, upaki.LifePointsFeature.Value);
		Assert.Equal(kills, GameDataManager.Singleton.CurrentData.GetIntVariable("UpakiKills"));
	}

	// A feature change as the game's hits, loots and scripts start it.
	internal static void Change(IGameElement target, EFeatureType type, EOperationType operation, float value, IGameElement source = null, AbstractWeapon weapon = null, EAegisType aegis = EAegisType.Undefined)
	{
		// The action comes from its pool and is filled before Start, the way the game runs a
		// change.
		var change = ActionPool<FeatureChangeAction>.GetAction();
		change.Target = target; change.FeatureType = type; change.Operation = operation; change.BaseModifier = value;
		change.Source = source; change.Weapon = weapon; change.SourceAegis = aegis;
		// Life point changes are given the AttackHit reason; every other feature uses Undefined.
		change.Reason = type == EFeatureType.LifePoints ? EFeatureChangeReason.AttackHit : EFeatureChangeReason.Undefined;
		change.Start();
	}

	static DizzinessAction Dizzy(Actor target, EDizzinessReason reason, GameElement source = null, AbstractWeapon weapon = null)
	{
		var dizziness = ActionPool<DizzinessAction>.GetAction();
		// Without a source, the target is its own source.
		dizziness.Target = target; dizziness.Source = source ?? target; dizziness.Weapon = weapon; dizziness.Reason = reason;
		dizziness.Start();
		return dizziness;
	}

	// What a hitting weapon does to what it touches (HittingWeapon's hit condition): damage, then dizziness.
	internal static void Hit(Actor source, Actor target, int damage, bool dizzy = true, AbstractWeapon weapon = null)
	{
		// Damage is applied as a negative addition to life points, from the given source and
		// weapon.
		Change(target, EFeatureType.LifePoints, EOperationType.Add, -damage, source, weapon);
		// The dizziness comes after the damage, so a blow that kills is followed by a dizziness
		// the dead target refuses.
		if (dizzy) Dizzy(target, EDizzinessReason.AttackHit, source, weapon);
	}
	#endregion
}
