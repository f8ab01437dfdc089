// Bosses: life thresholds and phases, projectile and hit rules, the boss life bar.
using System.Collections.Generic;
using System.Linq;
using Pankapu;
using UnityEngine;
using static UnityEngine.SceneFile;
using Xunit;

public class BossTests
{
	public BossTests() { GameRun.Restart(); }

	#region Scene building
	// A scene object asleep until the scene is read, with the fields a scene file gives it.
	static T Make<T>(string name, params object[] fields) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return Add<T>(go, fields);
	}

	// An actor as its prefab holds it: a solid position collider and the trigger weapons hit.
	static T Boss<T>(params object[] fields) where T : Actor
	{
		var actor = Make<T>(typeof(T).Name);
		var pos = new GameObject("Position") { layer = LayerMask.NameToLayer("Position") };
		pos.transform.SetParent(actor.transform, false);
		var box = pos.AddComponent<BoxCollider2D>();
		box.size = new Vector2(2, 2);
		actor.PositionCollider = Add<PositionCollider>(pos, "Target", actor, "Collider", box);
		var hit = new GameObject("WeaponHit") { layer = LayerMask.NameToLayer("CharacterWeaponHit"), tag = ActorCollider.ActorColliderTag };
		hit.transform.SetParent(actor.transform, false);
		var hitBox = hit.AddComponent<BoxCollider2D>();
		(hitBox.size, hitBox.isTrigger) = (new Vector2(2, 2), true);
		actor.BodyHitColliders = new ActorCollider[0];
		actor.WeaponHitColliders = new[] { Add<ActorCollider>(hit, "Actor", actor, "Type", ActorCollider.EType.WeaponHit, "Collider", hitBox) };
		if (actor is MovableActor movable) movable.Behaviour = Add<FlyingActorBehaviour>(actor.gameObject, "Actor", actor);
		return Set(actor, fields);
	}

	static void Scene(params Component[] parts)
	{
		Make<GameManager>("GameManager").gameObject.SetActive(true);
		Make<InGameDialogManager>("InGameDialogManager", "Prefabs", new InGameDialogDisplay[0]).gameObject.SetActive(true);
		foreach (var c in parts) c.gameObject.SetActive(true);
	}

	static void Spawn(Actor actor)
	{
		var spawn = ActionPool<SpawnAction>.GetAction();
		spawn.Target = actor; spawn.InstantSpawn = true; spawn.Position = actor.Position;
		spawn.Start();
	}

	static BossLifeBar Bar(Actor boss, params Actor[] more)
	{
		var image = Make<UnityEngine.UI.RawImage>("BossLifeBar");
		image.material = new Material((Shader)null);
		return Add<BossLifeBar>(image.gameObject, "Boss", boss, "AdditionalActors", more, "Bar", image, "ReduceSpeed", 0.5f);
	}

	static void Change(IGameElement target, EOperationType operation, float value, EFeatureChangeReason reason = EFeatureChangeReason.AttackHit)
	{
		var change = ActionPool<FeatureChangeAction>.GetAction();
		change.Target = target; change.FeatureType = EFeatureType.LifePoints; change.Operation = operation; change.BaseModifier = value;
		change.Reason = reason;
		change.Start();
	}

	// A player's weapon dealing 10 damage, drawn and hitting (the player itself asleep: only its side counts).
	static T Weapon<T>(params object[] fields) where T : HittingWeapon
	{
		var player = new GameObject("Pankapu");
		player.SetActive(false);
		var weapon = Make<T>(typeof(T).Name, "Owner", player.AddComponent<Player>(), "Combos", new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo { Damages = 10 } } });
		Set(weapon, fields).gameObject.SetActive(true);
		weapon.Activate();
		return weapon;
	}

	static void Strike(HittingWeapon weapon, Actor target)
	{
		weapon.Hit(EWeaponHitType.Actor, target, target.MainWeaponHitCollider.CurrentCollider, null, target.MainWeaponHitCollider, null);
	}

	// The main camera, the camera shakes' target.
	static GameCamera MainCamera(Transform target)
	{
		var cam = Make<Camera>("MainCamera", "orthographicSize", 7f);
		cam.tag = "MainCamera";
		new GameObject("BlackBarCamera").AddComponent<Camera>().transform.SetParent(cam.transform);
		return Add<GameCamera>(cam.gameObject, "Camera", cam, "Target", target ?? cam.transform);
	}

	static void Steps(int n) { Simulation.Steps(n, 1f / 60f); }
	static float Fill(BossLifeBar bar) { return bar.Bar.material.GetFloat("_Fill"); }
	static float Chunk(BossLifeBar bar) { return bar.Bar.material.GetFloat("_Reduction"); }
	#endregion

	// Losses pile into one chunk shrinking at ReduceSpeed (0.5/s); heals only refill; life below zero stays out of the chunk.
	[Theory]
	[InlineData(new[] { -100 }, 0.75f, 0.25f)]
	[InlineData(new[] { -100, -100 }, 0.5f, 0.5f)]
	[InlineData(new[] { -200, 100 }, 0.75f, 0.5f)]
	[InlineData(new[] { -300, -200 }, 0f, 1f)]
	public void Life_bar_shows_the_life_left_and_the_lost_chunk_which_shrinks_away(int[] changes, float fill, float chunk)
	{
		var boss = Boss<ZoldaBilly>();
		var bar = Bar(boss);
		Scene(boss, bar);
		Steps(1);
		Spawn(boss);
		Assert.Equal(1f, Fill(bar));
		foreach (var c in changes) Change(boss, EOperationType.Add, c);
		Assert.Equal(fill, Fill(bar), 3);
		Assert.Equal(chunk, Chunk(bar), 2);
		Steps(30);
		Assert.InRange(Chunk(bar), chunk - 0.26f, chunk - 0.24f);
		Steps(120);
		Assert.Equal(0f, Chunk(bar));
		Assert.Equal(fill, Fill(bar), 3);
		Assert.Empty(Simulation.Exceptions);
	}

	// Iketomi's two hands as its scene holds them: one life pool for both, the bar showing the boss and its hands.
	static (IketomiBoss, IketomiHand[], BossLifeBar) Iketomi(System.Action<IketomiBoss, IketomiHand[]> more = null)
	{
		var orb = Simulation.CreatePrefab("LifeOrb", typeof(GravityBehaviourSelector), typeof(CircleGravityBehaviour), typeof(GravityGameElement));
		Set(orb.GetComponent<GravityBehaviourSelector>(), "DefaultBehaviour", AbstractGravityBehaviour.EGravityBehaviourType.Circle, "Behaviours", new AbstractGravityBehaviour[] { orb.GetComponent<CircleGravityBehaviour>() });
		orb.GetComponent<GravityGameElement>().GravityBehaviourSelector = orb.GetComponent<GravityBehaviourSelector>();
		orb.SetActive(false);
		var hands = new[] { Boss<IketomiHand>(), Boss<IketomiHand>() };
		var states = Make<IketomiBossStateController>("States");
		states.enabled = false;
		var planet = Make<CircleCollider2D>("Planet", "radius", 30f);
		var boss = Boss<IketomiBoss>("Hands", hands, "StateController", states, "LifeOrbPrefab", orb.GetComponent<GravityGameElement>(), "LifePoints", new[] { 1000, 1500 },
			"PlanetCollider", planet, "PlanetTransform", planet.transform);
		foreach (var hand in hands) hand.IketomiBoss = boss;
		more?.Invoke(boss, hands);
		var bar = Bar(boss, hands);
		Scene(planet, boss, hands[0], hands[1], states, bar);
		Steps(1);
		Spawn(boss); Spawn(hands[0]); Spawn(hands[1]);
		return (boss, hands, bar);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	public void Iketomi_hands_share_one_life_and_a_killing_blow_on_either_drops_an_orb_and_takes_both_down(int struck)
	{
		var (boss, hands, bar) = Iketomi();
		Change(hands[1 - struck], EOperationType.Add, -400);
		Assert.Equal(600, boss.LifePointsFeature.Value);
		Assert.Equal(0.6f, Fill(bar), 3);
		Assert.Equal(0.4f, Chunk(bar), 3);
		Assert.Null(Object.FindObjectOfType<GravityGameElement>());
		hands[struck].Position = new Vector3(7, 2, 0);
		Change(hands[struck], EOperationType.Add, -700);
		Assert.True(hands[0].IsDead && hands[1].IsDead && boss.IsDead);
		Assert.Equal(new Vector3(7, 2, 0), Object.FindObjectOfType<GravityGameElement>().transform.position);
		Assert.Equal(0f, Fill(bar));
		Assert.Equal(1f, Chunk(bar), 3);
		Assert.True(Simulation.Exceptions.Count == 0, string.Join("\n", Simulation.Exceptions));
		hands[struck].StartDeathDespawn();
		Assert.True(hands[1 - struck].IsDespawning);
		Assert.Empty(Simulation.Exceptions);
	}

	// Once both hands have despawned the boss clears the phase (auto shoot, faith projectiles), rises to its next step and, RespawnDuration (3 s)
	// later, brings both hands back on the planet at x 35 and -35 with the next phase's life.
	[Fact]
	public void Iketomi_starts_its_next_phase_once_its_hands_have_despawned()
	{
		var fsms = new[] { Make<PlayMakerFSM>("Easy"), Make<PlayMakerFSM>("Hard") };
		IketomiBossProjectileThrower thrower = null;
		var (boss, hands, bar) = Iketomi((b, h) =>
		{
			var body = WorldTests.Skeleton(b.gameObject);
			foreach (var slot in new[] { "Hand1", "Hand2" }) body.skeletonDataAsset.GetSkeletonData(true).AddSlot(slot);
			Add<IketomiBossAnimator>(b.gameObject, "Actor", b, "Skeletons", new[] { body }, "TransitionEmitter", Add<FMODUnity.StudioEventEmitter>(new GameObject("Transition")),
				"ProjectileBackground", Simulation.CreatePrefab("Background", typeof(IketomiBossProjectileBackground)).GetComponent<IketomiBossProjectileBackground>(),
				"Steps", new[] { new IketomiBossAnimator.Step { Position = new Vector3(0, 10, 0), Duration = 1f } },
				"Hands", new[] { new IketomiBossAnimator.HandNames { Hand1Slot = "Hand1", Hand2Slot = "Hand2", Hand1NewAttachment = "Gone", Hand2NewAttachment = "Gone" } });
			b.ProjectileThrower = thrower = Make<IketomiBossProjectileThrower>("Thrower");
			foreach (var hand in h) Add<CircleGravityBehaviour>(hand.gameObject);
			var lists = new[] { Add<IketomiBossActionList>(new GameObject("Actions"), "Actions", new IketomiBossActionList.Action[0]) };
			Set(b.StateController, "Iketomi", b, "FaithPartProjectilesEasy", fsms[0], "FaithPartProjectilesHard", fsms[1],
				"Hand1", Make<IketomiHandController>("Hand1", "Target", h[0]), "Hand2", Make<IketomiHandController>("Hand2", "Target", h[1]),
				"States", new[] { 0, 1 }.Select(i => Add<IketomiBossState>(new GameObject("State" + i), "ActionLists", lists)).ToArray());
		});
		thrower.StartAutoShoot(0, 3, 1f);
		Change(hands[0], EOperationType.Add, -1000);
		hands[0].StartDeathDespawn();
		foreach (var hand in hands) hand.EndDespawn();
		Assert.Equal(1, boss.StateController.CurrentState);
		Assert.False(thrower.AutoShootEnabled || fsms[0].enabled || fsms[1].enabled);
		Steps(90);
		Assert.Equal(new Vector3(0, 10, 0), boss.Position);
		Assert.False(hands[0].IsInGame || hands[1].IsInGame);
		Steps(100);
		Assert.True(hands[0].IsInGame && hands[1].IsInGame && boss.StateController.enabled);
		Assert.Equal((35f, -35f), (hands[0].Position.x, hands[1].Position.x));
		Assert.Equal(1500, boss.LifePointsFeature.Value);
		Assert.Equal(1f, Fill(bar));
		Assert.True(Simulation.Exceptions.Count == 0, string.Join("\n", Simulation.Exceptions));
	}

	// King Gelato as its level holds it: phases of 100, 50 and 30 life, running zones laid ahead of it.
	static KingGelato Gelato()
	{
		var zones = Enumerable.Range(0, 3).Select(i =>
		{
			var zone = Simulation.CreatePrefab("Zone" + i, typeof(KingGelatoRunnerZone));
			var orb = new GameObject("LifeOrb");
			orb.transform.SetParent(zone.transform, false);
			return Set(zone.GetComponent<KingGelatoRunnerZone>(), "Parallaxes", new Parallax[0], "MudjinCrystals", new BraveryCrystal[0],
				"StuckOnWallBehaviour", new StuckOnWallActorMovementBehaviour[0], "LifeOrb", orb);
		}).ToArray();
		var mudjin = Simulation.CreatePrefab("Mudjin", typeof(KingGelatoMudjin));
		mudjin.SetActive(false);
		var boss = Boss<KingGelato>("PhaseLifePoints", new[] { 100, 50, 30 });
		boss.Controller = Add<KingGelatoController>(boss.gameObject, "Target", boss, "Phase1Zones", zones, "Phase2Zones", zones, "FirstZonePosition", boss.transform,
			"MudjinPrefab", mudjin.GetComponent<KingGelatoMudjin>());
		Scene(boss);
		Steps(1);
		Spawn(boss);
		return boss;
	}

	// Each phase's floor is the life of the phases after it: reaching it starts the next phase; lethal zones only hurt in the first.
	[Theory]
	[InlineData(new[] { -50 }, false, 0, 130)]
	[InlineData(new[] { -120 }, false, 1, 80)]
	[InlineData(new[] { -120, -100 }, false, 2, 30)]
	[InlineData(new[] { -20 }, true, 0, 160)]
	[InlineData(new[] { -120, -20 }, true, 1, 80)]
	[InlineData(new[] { -120, -100, -20 }, true, 2, 30)]
	public void King_gelato_phases_end_at_their_life_floors(int[] hits, bool lastFromLethalZone, int phase, int life)
	{
		var boss = Gelato();
		for (int i = 0; i < hits.Length; i++)
			Change(boss, EOperationType.Add, hits[i], lastFromLethalZone && i == hits.Length - 1 ? EFeatureChangeReason.LethalZone : EFeatureChangeReason.AttackHit);
		Assert.Equal(phase, boss.Controller.CurrentPhase);
		Assert.Equal(life, boss.LifePointsFeature.Value);
		Assert.False(boss.IsDead);
		Assert.Empty(Simulation.Exceptions);
	}

	// From its second phase on, a sword hit is blocked (outside a mudjin stun): it costs no life.
	[Theory]
	[InlineData(new[] { -120 }, 1, 80)]
	[InlineData(new[] { -120, -100 }, 2, 30)]
	public void King_gelato_blocks_sword_hits_once_past_its_first_phase(int[] hits, int phase, int life)
	{
		var boss = Gelato();
		var sword = Weapon<HittingWeapon>();
		foreach (var h in hits) Change(boss, EOperationType.Add, h);
		Assert.Equal(phase, boss.Controller.CurrentPhase);
		Strike(sword, boss);
		Assert.Equal(life, boss.LifePointsFeature.Value);
		Assert.Empty(Simulation.Exceptions);
	}

	// The gelaths' pool as King Gelato's level holds it: a gelath prefab under its own activator, with its gravity, animator and controller.
	static void Gelaths()
	{
		var go = Simulation.CreatePrefab("Gelath");
		var gelath = WorldTests.Body<Gelath>(go, 1, 1);
		var walk = EnemyTests.Walker(gelath);
		var body = WorldTests.Skeleton(go);
		var controller = Add<GelathController>(go, "Target", gelath, "Behaviour", walk);
		var animator = Add<GelathAnimator>(go, "Actor", gelath, "Skeletons", new[] { body }, "Body", body, "Behaviour", walk, "Controller", controller);
		controller.Animator = animator;
		foreach (var c in new Behaviour[] { gelath, walk, animator, controller }) c.enabled = false;
		gelath.Activator = Add<ActorActivator>(go, "Actors", new List<Actor> { gelath }, "Behaviours", new List<AbstractActorMovementBehaviour> { walk },
			"Animators", new List<ActorAnimator> { animator }, "Controllers", new List<ActorController> { controller });
		Make<CacheManager>("CacheManager").gameObject.SetActive(true);
		Make<GelathManager>("GelathManager", "Actor", gelath).gameObject.SetActive(true);
	}

	// An unblocked sword hit (first phase) throws out five harmless gelaths from the body's right edge at the hit's height; a blocked one none.
	[Theory]
	[InlineData(0, 5)]
	[InlineData(-120, 0)]
	public void King_gelato_throws_out_five_gelaths_when_a_hit_gets_through(int loss, int gelaths)
	{
		Gelaths();
		var boss = Gelato();
		Change(boss, EOperationType.Add, loss);
		var sword = Weapon<HittingWeapon>();
		sword.transform.position = new Vector3(-3, 0.5f, 0);
		Strike(sword, boss);
		var thrown = Object.FindObjectsOfType<Gelath>();
		Assert.Equal(gelaths, thrown.Length);
		Assert.All(thrown, g => Assert.True(g.KillWhenGrounded && g.ActorHitDamages == 0 && g.Position == new Vector3(1, 0.5f, 0)));
		Assert.Empty(Simulation.Exceptions);
	}

	// The fox's flame thrower: a flame at once, one more each 0.25 s tick (8 in its 2 s attack) until the attack ends, every second one 2 ahead and upside down.
	[Theory]
	[InlineData(1f, 10, 1)]
	[InlineData(1f, 20, 2)]
	[InlineData(-1f, 20, 2)]
	[InlineData(1f, 180, 9)]
	public void Fox_flame_thrower_lays_alternating_flames_each_tick_until_its_attack_ends(float facing, int frames, int flames)
	{
		var cam = MainCamera(null);
		Scene(cam);
		Steps(1);
		cam.CancelInvoke(); // no level to start: only its shake is wanted
		var display = Simulation.CreatePrefab("Flame");
		var area = new GameObject("FlameArea");
		area.SetActive(false);
		var thrower = Weapon<FoxFlameThrower>("Circle", new GameObject("Circle"), "Splash", new GameObject("Splash"), "ThrowerDisplayPrefab", display,
			"FlameArea", Add<FoxFlameArea>(area));
		thrower.transform.localScale = new Vector3(facing, 1, 1);
		thrower.Use(); // its attack, as the fox's controller starts it (the weapon helper has switched it on, as the warning clip's cue does)
		Steps(frames);
		var shown = Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("Flame(")).ToArray();
		Assert.Equal(flames, shown.Length);
		Assert.Equal((0f, 1f), (shown[0].position.x, shown[0].localScale.y));
		if (flames > 1) Assert.Equal((2f * facing, -1f), (shown[1].position.x, shown[1].localScale.y));
		Assert.Empty(Simulation.Exceptions);
	}

	// The fox's fire circle thrown quick flies at the thrower's quick speed.
	[Fact]
	public void Fox_fire_circle_thrown_quick_flies_at_the_quick_speed()
	{
		var thrower = Make<FoxFireCircleThrower>("CircleFireThrower");
		thrower.Quick = true;
		var circle = Make<FoxCircleThrowerProjectile>("FireCircle");
		thrower.CacheTransform();
		circle.CacheTransform();
		thrower.InitializeProjectile(circle, 0f, 0);
		Assert.Equal(thrower.ProjectileQuickSpeed, circle.Speed);
	}

	// A new game in slot 0 whose variables list holds the heart counter and the path flag.
	static GameDataManager.GameData NewGame()
	{
		Resources.Register("MainQuestOrder", Set(ScriptableObject.CreateInstance<MainQuestOrder>(), "Order", new[] { ScriptableObject.CreateInstance<QuestData>() }));
		var vars = ScriptableObject.CreateInstance<GameDataVarList>();
		vars.Items["Hearts"] = new GameDataVarList.Var { Type = GameDataVarList.Var.EType.Int };
		vars.Items["PathOpen"] = new GameDataVarList.Var { Type = GameDataVarList.Var.EType.Bool };
		Resources.Register("GameDataVarsList", vars);
		GameDataManager.Singleton.StartGame(0);
		return GameDataManager.Singleton.CurrentData;
	}

	// Each bramble heart's death holds the game in a cut-scene pause until its despawn ends, then counts itself; a boss nearby is not touched.
	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	public void Bramble_heart_death_pauses_as_a_cut_scene_then_counts_itself(int count)
	{
		var data = NewGame();
		var hearts = Enumerable.Range(0, count).Select(i => Boss<BrambleHeart>("LifePoints", 50, "IncrementVariable", true, "VariableToIncrement", "Hearts",
			"SetVariable", true, "VariableToSet", "PathOpen")).ToArray();
		var tyracine = Boss<TyracineActor>("BlockingCollider", new GameObject("Wall"));
		Scene(hearts.Append<Component>(tyracine).ToArray());
		Steps(1);
		foreach (var heart in hearts)
		{
			Spawn(heart);
			Change(heart, EOperationType.Add, -60);
			Assert.True(heart.IsDead);
			heart.StartDeathDespawn();
			Assert.True(heart.TargetedByCutScene);
			Assert.Equal(EPauseType.CutScene, GameManager.Singleton.PauseEnabled);
			Steps(5);
			heart.EndDespawn();
			Assert.False(heart.TargetedByCutScene);
			Assert.Equal(EPauseType.None, GameManager.Singleton.PauseEnabled);
		}
		Assert.Equal(count, data.GetIntVariable("Hearts"));
		Assert.True(data.GetBoolVariable("PathOpen"));
		Assert.True(tyracine.BlockingCollider.activeSelf && tyracine.IsInGame && !tyracine.TargetedByCutScene);
		Assert.Empty(Simulation.Exceptions);
	}

	// Tyracine's end: life gone from the start of its despawn, the cut-scene pause held, the way it blocks opened only once it is over.
	[Fact]
	public void Tyracine_opens_the_way_it_blocks_only_when_its_despawn_ends()
	{
		var tyracine = Boss<TyracineActor>("BlockingCollider", new GameObject("Wall"));
		var bar = Bar(tyracine);
		Scene(bar, tyracine);
		Steps(1);
		Assert.True(tyracine.IsInGame);
		Change(tyracine, EOperationType.Add, -200);
		Assert.Equal(700, tyracine.LifePointsFeature.Value);
		Assert.Equal(7f / 9f, Fill(bar), 3);
		tyracine.StartDespawn("Death");
		Assert.Equal(EPauseType.CutScene, GameManager.Singleton.PauseEnabled);
		Change(tyracine, EOperationType.Add, -200);
		Assert.Equal(700, tyracine.LifePointsFeature.Value);
		Assert.True(tyracine.BlockingCollider.activeSelf);
		tyracine.EndDespawn();
		Assert.False(tyracine.BlockingCollider.activeSelf);
		Assert.Equal(EPauseType.None, GameManager.Singleton.PauseEnabled);
		Assert.Empty(Simulation.Exceptions);
	}

	// A hit on the Slap while Tyracine has none out (not yet spawned, or hidden again) leaves the boss's step as it is.
	[Fact]
	public void A_hit_on_the_slap_while_none_is_out_leaves_tyracine_idle()
	{
		var tyracine = Boss<TyracineActor>("BlockingCollider", new GameObject("Wall"));
		var slap = Boss<Slap>();
		var body = Add<Spine.Unity.SkeletonAnimation>(new GameObject("Body"), "skeletonDataAsset", ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>());
		var animator = Add<TyracineAnimator>(tyracine.gameObject, "Actor", tyracine, "Body", body, "Skeletons", new[] { body });
		var controller = Add<TyracineController>(tyracine.gameObject, "Target", tyracine, "Animator", animator, "Slap", slap);
		animator.Controller = controller;
		Scene(tyracine, slap);
		Steps(1);
		Spawn(slap);
		Change(slap, EOperationType.Add, -10);
		Assert.Equal(90, slap.LifePoints);
		Assert.Null(controller.SpawnedSlap);
		Assert.NotEqual(TyracineController.EStep.Dizzy, controller.CurrentStep);
		Assert.Empty(Simulation.Exceptions);
	}

	// Gangreyn's own projectile only hurts it once sent back past its SendBackCount (2); then it takes half its life.
	[Theory]
	[InlineData(0, 4000)]
	[InlineData(1, 4000)]
	[InlineData(2, 2000)]
	[InlineData(3, 2000)]
	public void Gangreyn_is_hurt_by_its_projectile_only_once_sent_back_enough(int sendBacks, int life)
	{
		var boss = Boss<GangreynBoss>();
		Scene(boss);
		Steps(1);
		Spawn(boss);
		var fx = Simulation.CreatePrefab("FX");
		fx.SetActive(false);
		var projectile = Weapon<GangreynBossProjectile>("ExplosionFX", fx, "SendBackFX", fx);
		projectile.SendBackCount = sendBacks;
		Strike(projectile, boss);
		Assert.Equal(life, boss.LifePointsFeature.Value);
		Assert.Empty(Simulation.Exceptions);
	}

	// A send back by the boss's zone aims it at the player; by the player facing right (the boss's side) at the boss, 4 faster;
	// facing left it only takes the projectile over (no aim, no speed): the branch the vibration marks as a true send back.
	[Theory]
	[InlineData(false, true, -1f, 10f)]
	[InlineData(true, true, 1f, 14f)]
	[InlineData(true, false, -1f, 10f)]
	public void Gangreyn_projectile_sent_back_flies_at_the_other_side(bool byPlayer, bool facesRight, float dirX, float speed)
	{
		var boss = Boss<GangreynBoss>();
		boss.transform.position = new Vector3(10, 0, 0);
		var player = Boss<ZoldaBilly>(); // the striker: any actor the enemies target (an awake Player needs a whole level)
		Scene(MainCamera(boss.transform), boss, player);
		GameManager.Singleton.EnemyTarget = player;
		Steps(1);
		player.LookingToTheRight = facesRight;
		var projectile = Make<GangreynBossProjectile>("Projectile", "Owner", boss, "Direction", Vector3.left, "ExplosionFX", new GameObject("FX"), "SendBackFX", new GameObject("FX"),
			"RepelEmitter", Add<FMODUnity.StudioEventEmitter>(new GameObject("Repel")), "Combos", new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo() } });
		projectile.transform.position = new Vector3(5, 0, 0);
		projectile.gameObject.SetActive(true);
		projectile.Initialize();
		var sendBack = ActionPool<ProjectileSendBackAction>.GetAction();
		sendBack.Weapon = projectile; sendBack.SendBackSource = byPlayer ? player : boss;
		sendBack.Start();
		Assert.Equal((dirX, 0f), (Mathf.Round(projectile.Direction.x * 1000) / 1000, Mathf.Round(projectile.Direction.y * 1000) / 1000));
		Assert.Equal(speed, projectile.Speed);
		Assert.Equal(dirX > 0 ? 0f : 180f, projectile.EulerAngles.z, 2);
		Assert.Empty(Simulation.Exceptions);
	}
}
