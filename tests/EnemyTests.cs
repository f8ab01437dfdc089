// Enemies' own rules (job 9): attack ranges and cooldowns, facing, blocking and explosions, on the level builders of WorldTests.
using Pankapu;
using UnityEngine;
using static UnityEngine.SceneFile;
using static WorldTests;
using Xunit;

public class EnemyTests
{
	/// <summary>
	/// A new WorldTests instance is created with each EnemyTests instance, and xUnit builds a fresh
	/// instance for each test case, so every test gets its own level builder and player.
	/// </summary>
	readonly WorldTests m_world = new WorldTests();

	/// <summary>
	/// This is the player built by the world's level, used as the owner of the weapons that strike
	/// enemies.
	/// </summary>
	Player Player { get { return m_world.m_player; } }

	// Counts the attacks a weapon starts from now on.
	static System.Func<int> Attacks(AbstractWeapon weapon)
	{
		// The count lives in the closure, so each call starts its own tally from zero.
		int count = 0;
		// The handler runs on every AttackStart event from the shared dispatcher and adds one only
		// when the event's weapon is this same instance. Attacks started before this call are
		// never counted, so tests register it after the steps they want to ignore.
		EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, a => count += (a.Event as AttackStartEvent).Weapon == weapon ? 1 : 0);
		// The returned function reads the current tally on each call; it does not freeze the count
		// at the moment it is returned.
		return () => count;
	}

	static T Weapon<T>(GameObject owner, Actor actor) where T : HittingWeapon
	{
		// The weapon goes on a child object named after its type, is owned by the given actor, and
		// has a single combo worth 10 damage. The 290 and 90 life values in the tests below come
		// from that one 10-point combo.
		return Add<T>(Obj(typeof(T).Name, owner.transform), "Owner", actor, "Combos", new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo { Damages = 10 } } });
	}

	// A spitting weapon whose attack ends once its projectiles are out.
	static T Spitter<T, TProjectile>(GameObject owner, Actor actor) where T : ThrowingWeapon where TProjectile : Projectile
	{
		// A prefab named after the projectile type supplies the projectile. One default combo
		// makes a single attack per throw sequence.
		return Add<T>(Obj(typeof(T).Name, owner.transform), "Owner", actor, "EndAttackWhenAllProjectilesAreThrowed", true,
			"ProjectilePrefab", Simulation.CreatePrefab(typeof(TProjectile).Name, typeof(TProjectile)).GetComponent<TProjectile>(),
			"Combos", new ThrowingWeapon.ComboInfoList { Items = new[] { new ThrowingWeapon.ComboInfo() } });
	}

	// An actor that stands where it is placed spawns as its activator would spawn it.
	internal static void Spawn(Actor actor)
	{
		// A pooled SpawnAction is borrowed and configured here, and Start runs the spawn.
		var spawn = ActionPool<SpawnAction>.GetAction();
		// The chained assignment sets both InstantSpawn and WarpToGround to true. The empty lookup
		// ID and the actor's own position mean the actor appears where the level builder placed
		// it.
		spawn.Target = actor; spawn.InstantSpawn = spawn.WarpToGround = true; spawn.LookupSpawnID = string.Empty; spawn.Position = actor.Position;
		spawn.Start();
	}

	// A crystal turret at x on the ground, its beam and its lethal and blocking zones.
	static CrystalTurret Turret(float x, float radius)
	{
		// The turret sits on the ground at x. Its weapon, lethal zone and blocking collider are
		// children of the same object.
		var go = Obj("CrystalTurret", x: x);
		var turret = Body<CrystalTurret>(go, 1, 2);
		var weapon = Weapon<CrystalTurretWeapon>(go, turret);
		// The weapon is set to activate when its attack starts. Its beam is a LineRenderer on the
		// weapon's own object, and its FX sit on a child of the weapon.
		Set(weapon, "ActivateOnAttackStart", true, "Beam", Add<LineRenderer>(weapon.gameObject), "BeamFX", Add<ParticleSystemController>(Obj("BeamFX", weapon.transform)));
		var lethal = Obj("Lethal", go.transform);
		Box(lethal, 1, 2, 1);
		// The lethal and blocking boxes are both 1 by 2 units. The blocking box passes false as
		// its last Box argument, which the lethal box does not.
		Set(turret, "Weapon", weapon, "LethalZone", Add<LethalZone>(lethal), "BlockingActorCollider", Box(Obj("Block", go.transform), 1, 2, 1, false), "DeathVar", "UpakiKills");
		// The skeleton holds the idle clip (1 s) and the attack-end clip (0.2 s), and the skeleton
		// data also gets a bone named GELATYN_ROOT.
		var body = Skeleton(go, ("OK_idle", 1f), ("OK_attack_03_end", 0.2f));
		body.skeletonDataAsset.GetSkeletonData(true).AddBone("GELATYN_ROOT");
		var anim = Add<CrystalTurretAnimator>(go, "Actor", turret, "Skeletons", new[] { body });
		// The radius passed in becomes the controller's AttackRadius, which is the value the cases
		// below vary.
		Add<CrystalTurretController>(go, "Target", turret, "Animator", anim, "Renderer", Add<SpriteRenderer>(go), "AttackRadius", radius);
		return turret;
	}

	/// <summary>
	/// At x 6, a radius of 12 expects two shots in 120 steps, so the delay leaves no room for a
	/// third, and a radius of 5 expects none. The case at x 20 with radius 30 also expects none
	/// even though its radius is larger than its distance, so a radius large enough does not by
	/// itself make the turret fire.
	/// </summary>
	[Theory]
	[InlineData(6, 12, 2)]
	[InlineData(6, 5, 0)]
	[InlineData(20, 30, 0)]
	public void A_crystal_turret_fires_on_a_seen_player_within_its_radius_then_waits_its_delay(float x, float radius, int shots)
	{
		CrystalTurret turret = null;
		// Level runs the builder lambda, so turret is assigned only once Level returns.
		m_world.Level(() => turret = Turret(x, radius));
		Spawn(turret);
		// The counter is registered after Spawn, so only shots taken during the 120 steps are
		// counted.
		var attacks = Attacks(turret.Weapon);
		Steps(120);
		Assert.True(turret.HasSpawned);
		Assert.Equal(shots, attacks());
		// Every test ends by checking that the simulation recorded no exceptions while stepping.
		Assert.Empty(Simulation.Exceptions);
	}

	/// <summary>
	/// The turret's life starts at 300. Only the destructor case loses the sword's 10 points.
	/// </summary>
	[Theory]
	[InlineData(false, 300)]
	[InlineData(true, 290)]
	public void A_crystal_turret_blocks_every_weapon_but_a_crystal_destructor(bool destructor, int life)
	{
		CrystalTurret turret = null;
		m_world.Level(() => turret = Turret(6, 5));
		Spawn(turret);
		Steps(5);
		// The holder stays inactive while the sword is added, so the sword's fields are in place
		// before Unity wakes the component on SetActive(true).
		var holder = new GameObject("Sword");
		holder.SetActive(false);
		var sword = Add<HittingWeapon>(holder, "Owner", Player, "BraveryCrystalDestructor", destructor,
			"Combos", new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo { Damages = 10 } } });
		holder.SetActive(true);
		sword.Activate();
		// The hit is delivered directly on the turret's main weapon-hit collider, with no weapon
		// collider of its own.
		sword.Hit(EWeaponHitType.Actor, turret, turret.MainWeaponHitCollider.CurrentCollider, null, turret.MainWeaponHitCollider, null);
		Assert.Equal(life, turret.LifePointsFeature.Value);
		Assert.Empty(Simulation.Exceptions);
	}

	// A walker on the level's ground, its gravity as the player's.
	internal static GravityActorMovementBehaviour Walker(MovableActor actor)
	{
		var go = actor.gameObject;
		// A single GravityBehaviour uses the actor's position collider and treats the Obstacle
		// layer as the platforms it stands on.
		var selector = Add<GravityBehaviourSelector>(go);
		Set(selector, "Behaviours", new AbstractGravityBehaviour[] { Add<GravityBehaviour>(go, "PositionCollider", actor.PositionCollider.Collider,
			"PlatformLayers", (LayerMask)LayerMask.GetMask("Obstacle")) });
		// The value of the assignment has the type of the Behaviour property, so it is cast back
		// to return the movement behaviour itself.
		return (GravityActorMovementBehaviour)(actor.Behaviour = Add<GravityActorMovementBehaviour>(go, "Actor", actor, "GravityBehaviourSelector", selector));
	}

	/// <summary>
	/// This zoldate walks on the ground, and its claw is a hitting weapon driven by its skeleton.
	/// </summary>
	static Zoldate Zoldate(float x)
	{
		var go = Obj("Zoldate", x: x);
		var zoldate = Body<Zoldate>(go, 1, 2);
		var walk = Walker(zoldate);
		var body = Skeleton(go);
		// The attack clip lasts 0.5 s and fires a colliderActive event at 0.2 s. The test below
		// expects one weapon activation for each attack, so each claw reaches that event.
		body.skeletonDataAsset.GetSkeletonData(true).AddAnimation("OK_attack_01", 0.5f, new[] { new Spine.Event(0.2f, new Spine.EventData("colliderActive")) });
		Set(zoldate, "Weapon", Set(Weapon<HittingWeapon>(go, zoldate), "Skeleton", body), "DeathVar", "UpakiKills");
		Add<ZoldateAnimator>(go, "Actor", zoldate, "Behaviour", walk, "Body", body, "Skeletons", new[] { body });
		// The eye sits 1.5 units above the zoldate's origin. The claw range Rect(-2, 0, 4, 2)
		// spans x from -2 to 2 and y from 0 to 2.
		Add<ZoldateController>(go, "Target", zoldate, "Behaviour", walk, "Eye", Obj("Eye", go.transform, y: 1.5f).transform,
			"ObstacleLayer", (LayerMask)LayerMask.GetMask("Obstacle"), "ClawRange", new Rect(-2, 0, 4, 2));
		return zoldate;
	}

	/// <summary>
	/// At x 1.5 the zoldate stays put and claws twice in 200 steps. At x 6 it makes no claw and
	/// moves more than 0.5 units.
	/// </summary>
	[Theory]
	[InlineData(1.5f, 2, false)]
	[InlineData(6f, 0, true)]
	public void A_zoldate_stops_and_claws_a_player_in_range_then_waits_its_cooldown_else_walks_on(float x, int claws, bool moves)
	{
		Zoldate zoldate = null;
		m_world.Level(() => zoldate = Zoldate(x));
		Spawn(zoldate);
		var attacks = Attacks(zoldate.Weapon);
		int clawsOn = 0;
		// This counts WeaponActivation events for the zoldate's weapon, giving the times its claw
		// actually turned on, as opposed to attack starts.
		EventDispatcher.Singleton.addEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Indicator, a => clawsOn += (a.Event as WeaponActivationEvent).Weapon == zoldate.Weapon ? 1 : 0);
		Steps(200);
		// Both counts are compared as one tuple, so a mismatch reports them together.
		Assert.Equal((claws, claws), (attacks(), clawsOn));
		Assert.Equal(moves, Mathf.Abs(zoldate.Position.x - x) > 0.5f);
		Assert.Empty(Simulation.Exceptions);
	}

	[Theory]
	[InlineData(EWeaponID.ArdourBowGround, true)]
	[InlineData(EWeaponID.BraveryExplosion, false)]
	public void An_explosyn_explodes_a_second_after_its_death_unless_a_bravery_explosion_killed_it(EWeaponID killer, bool explodes)
	{
		// The explosion is a 3 by 3 lethal zone that starts inactive and is checked later to see
		// whether it went off.
		Explosyn explosyn = null; LethalZone explosion = null;
		m_world.Level(() =>
		{
			var go = Obj("Explosyn", x: 5);
			explosyn = Body<Explosyn>(go, 1, 1);
			var walk = Walker(explosyn);
			var blast = Obj("Explosion", go.transform);
			Box(blast, 3, 3);
			explosion = Add<LethalZone>(blast);
			blast.SetActive(false);
			var body = Skeleton(go);
			var anim = Add<ExplosynAnimator>(go, "Actor", explosyn, "Behaviour", walk, "Body", body, "Skeletons", new[] { body }, "Explosion", Add<AnimatorController>(Obj("ExplosionFX", go.transform)));
			// The controller and the animator each hold a reference to the other. Immobile keeps
			// the explosyn from walking toward the player.
			Set(anim, "Controller", Add<ExplosynController>(go, "Target", explosyn, "Behaviour", walk, "Animator", anim, "Explosion", explosion, "Immobile", true));
		});
		Spawn(explosyn);
		Steps(10);
		// This weapon is never activated. It only identifies, through its WeaponID, what dealt the
		// killing damage.
		var asleep = new GameObject("Killer");
		asleep.SetActive(false);
		var weapon = Add<HittingWeapon>(asleep, "Owner", Player, "WeaponID", killer);
		// The 100-point loss kills the explosyn at once, which the next assertion checks.
		Change(explosyn, EFeatureType.LifePoints, EOperationType.Add, -100, Player, weapon);
		Assert.True(explosyn.IsDead);
		// The explosion is checked after 50 steps, where it must still be off, and again after 70,
		// where it is on only when a non-explosion weapon killed the explosyn. These two checks
		// bracket the one-second delay.
		Steps(50);
		Assert.False(explosion.gameObject.activeSelf);
		Steps(20);
		Assert.Equal(explodes, explosion.gameObject.activeSelf);
		Assert.Empty(Simulation.Exceptions);
	}

	// A slap grabs with its hand 0..2 ahead of it (mirrored when it faces left); it turns to the player unless told not to.
	[Theory]
	[InlineData(1.5f, true, 1)]
	[InlineData(-1.5f, true, 1)]
	[InlineData(4f, true, 0)]
	[InlineData(1.5f, false, 0)]
	public void A_slap_grabs_when_the_player_is_within_reach_on_the_side_it_faces(float x, bool turn, int grabs)
	{
		Slap slap = null;
		m_world.Level(() =>
		{
			// The slap is placed at x, and the four cases combine an offset (1.5, -1.5 or 4) with
			// the turn flag.
			var go = Obj("Slap", x: x);
			slap = Body<Slap>(go, 1, 2);
			var body = Skeleton(go);
			Set(slap, "Weapon", Weapon<SlapWeapon>(go, slap), "DeathVar", "UpakiKills");
			Add<SlapAnimator>(go, "Actor", slap, "Body", body, "Skeletons", new[] { body });
			// TurnToTarget is the flag under test. Without it, the slap at x 1.5 makes no grab.
			Add<SlapController>(go, "Target", slap, "Slap", slap, "TurnToTarget", turn);
		});
		Spawn(slap);
		// Only grabs made during the next 30 steps are counted.
		var attacks = Attacks(slap.Weapon);
		Steps(30);
		Assert.Equal(grabs, attacks());
		Assert.Empty(Simulation.Exceptions);
	}

	// A soush guards against a player within its block range (2 ahead) and spits at one within its weapon range (4..12 ahead), facing the player.
	[Theory]
	[InlineData(-1.5f, true, 0)]
	[InlineData(1.5f, true, 0)]
	[InlineData(-7f, false, 1)]
	[InlineData(7f, false, 1)]
	[InlineData(-25f, false, 0)]
	public void A_soush_guards_a_close_player_and_spits_at_one_in_range_on_either_side(float x, bool guards, int spits)
	{
		Soush soush = null;
		m_world.Level(() =>
		{
			// A CacheManager is added to the level of every thrower tested here: the soush, frog,
			// gelaflor, shym and lava fish.
			Add<CacheManager>(Obj("CacheManager"));
			var go = Obj("Soush", x: x);
			soush = Body<Soush>(go, 1, 2);
			// The blocking collider is an inactive box on the Obstacle layer, driven by a
			// MovingGround component.
			var block = Obj("Block", go.transform, layer: "Obstacle");
			Box(block, 1, 2, 1, false);
			block.SetActive(false);
			Set(soush, "Weapon", Spitter<SoushThrowingWeapon, SoushProjectile>(go, soush), "BlockingColliderGroundComponent", Add<MovingGround>(block), "DeathVar", "UpakiKills");
			var body = Skeleton(go);
			var anim = Add<SoushAnimator>(go, "Actor", soush, "Body", body, "Skeletons", new[] { body });
			Add<SoushController>(go, "Target", soush, "Soush", soush, "Animator", anim, "Renderer", Add<SpriteRenderer>(go));
		});
		Spawn(soush);
		Steps(5); // it has turned to the player
		var attacks = Attacks(soush.Weapon);
		// At ±1.5 the soush blocks and does not spit, at ±7 it spits once, and at -25 it does
		// neither.
		Steps(100);
		Assert.Equal(guards, soush.IsBlocking);
		Assert.Equal(spits, attacks());
		Assert.Empty(Simulation.Exceptions);
	}

	// A frog walks its jump list forward then backward: with one arc, the second jump replays it backward from where it landed.
	[Theory]
	[InlineData(0f)]
	[InlineData(1.5f)]
	public void A_frog_jumps_back_along_its_arc_to_where_it_started_throwing_after_each_landing(float rise)
	{
		Frog frog = null;
		m_world.Level(() =>
		{
			Add<CacheManager>(Obj("CacheManager"));
			var go = Obj("Frog", x: 8);
			frog = Body<Frog>(go, 1, 1);
			// The frog's movement is a JumpActorBehaviour, and AllowJumpIfNotGrounded is enabled
			// so it can jump while airborne.
			var jump = Add<JumpActorBehaviour>(go, "Actor", frog);
			frog.Behaviour = jump;
			Set(frog, "AllowJumpIfNotGrounded", true, "DeathVar", "UpakiKills", "Weapon", Spitter<FrogThrowingWeapon, FrogThrowingWeaponProjectile>(go, frog));
			var body = Skeleton(go, ("OK_jump_00_startup", 0.2f));
			var anim = Add<FrogAnimator>(go, "Actor", frog, "Behaviour", jump, "Skeletons", new[] { body });
			// There is one parabola, topping out at (-3, 2) relative to the frog. Its
			// TargetDisplacement is the rise, so the landing point is that many units higher than
			// the start.
			Add<FrogController>(go, "Target", frog, "Behaviour", jump, "Animator", anim, "DelayBetweenJump", 0.5f,
				"Jumps", new[] { new FrogController.ParabolaInfo { TopPosition = new Vector3(-3, 2), TargetDisplacement = rise } });
		});
		Spawn(frog);
		var start = frog.Position;
		var throws = Attacks(frog.Weapon);
		// The loop steps one frame at a time until the first throw, the signal of the first
		// landing, giving up after 300 frames.
		for (int i = 0; i < 300 && throws() < 1; i++) Steps(1);
		// With a top at x -3, the first landing is expected between 4 and 6.5 units to the left of
		// the start, raised by the rise.
		Assert.InRange(frog.Position.x, start.x - 6.5f, start.x - 4);
		Assert.Equal(start.y + rise, frog.Position.y, 2);
		// The second throw follows the backward replay of the same arc, which should land where
		// the frog started.
		for (int i = 0; i < 300 && throws() < 2; i++) Steps(1);
		Assert.Equal(start.x, frog.Position.x, 1);
		Assert.Equal(start.y, frog.Position.y, 2);
		Assert.Empty(Simulation.Exceptions);
	}
	// A player's weapon of the given kind, as its holder wakes it.
	HittingWeapon Sword(EWeaponID id)
	{
		var holder = new GameObject("Sword");
		// The holder is inactive while the weapon is configured and only then activated, the same
		// order as in the turret test.
		holder.SetActive(false);
		var weapon = Add<HittingWeapon>(holder, "Owner", Player, "WeaponID", id,
			"Combos", new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo { Damages = 10 } } });
		holder.SetActive(true);
		weapon.Activate();
		return weapon;
	}

	// The weapon striking the target, as its weapon collider (if any) reports the touch.
	static void Strike(HittingWeapon weapon, Actor target, WeaponCollider collider = null)
	{
		// Passing null as the weapon collider means a plain body hit with no position for the
		// target to check.
		weapon.Hit(EWeaponHitType.Actor, target, target.MainWeaponHitCollider.CurrentCollider, collider, target.MainWeaponHitCollider, null);
	}

	// A shield zoldate blocks a hit whose owner stands in front of it, unless the weapon is a rodeo or a proximity mine.
	[Theory]
	[InlineData(false, EWeaponID.ArdourBowGround, 100)]
	[InlineData(true, EWeaponID.ArdourBowGround, 90)]
	[InlineData(false, EWeaponID.BraveryRodeo, 90)]
	[InlineData(false, EWeaponID.ArdourProximityMine, 90)]
	public void A_shield_zoldate_blocks_hits_from_the_front_but_a_rodeo_or_a_mine(bool facesAway, EWeaponID id, int life)
	{
		ZoldateShield shield = null;
		m_world.Level(() =>
		{
			var go = Obj("ZoldateShield", x: 4);
			// The shield zoldate has only a body and a walker, with no controller, so it stays
			// where it is placed while it is struck.
			shield = Body<ZoldateShield>(go, 1, 2);
			Walker(shield);
			Set(shield, "DeathVar", "UpakiKills");
		});
		Spawn(shield);
		Steps(2);
		// The flag sets the facing before the strike. With it true, the cases expect the bow's hit
		// to land (life 90).
		shield.SetOrientation(facesAway);
		// Each Sword deals 10, so 100 means the hit was blocked and 90 means it landed.
		Strike(Sword(id), shield);
		Assert.Equal(life, shield.LifePointsFeature.Value);
		Assert.Empty(Simulation.Exceptions);
	}

	// A kardigan's shell blocks every weapon whose collider misses its head, except the faith ground projectile.
	[Theory]
	[InlineData(2.5f, EWeaponID.ArdourBowGround, 90)]
	[InlineData(0.5f, EWeaponID.ArdourBowGround, 100)]
	[InlineData(0.5f, EWeaponID.FaithSpecialGroundWeaponProjectile, 90)]
	public void A_kardigan_takes_hits_on_its_head_only(float y, EWeaponID id, int life)
	{
		Kardigan kardigan = null;
		m_world.Level(() =>
		{
			var go = Obj("Kardigan", x: 4);
			kardigan = Body<Kardigan>(go, 2, 2);
			// The head is a 1 by 0.5 box 2.5 units up, on the CharacterWeaponHit layer.
			Set(kardigan, "DeathVar", "UpakiKills", "HeadWeaponHit", Box(Obj("Head", go.transform, y: 2.5f, layer: "CharacterWeaponHit"), 1, 0.5f));
		});
		Spawn(kardigan);
		Steps(2);
		var weapon = Sword(id);
		var blade = new GameObject("Blade");
		blade.transform.position = new Vector3(4, y);
		// The blade is a 0.5 box at (4, y). At y 2.5 it overlaps the head, and at 0.5 it touches
		// only the shell, which the faith projectile still gets through.
		Strike(weapon, kardigan, Add<WeaponCollider>(blade, "Weapon", weapon, "Collider", Box(blade, 0.5f, 0.5f)));
		Assert.Equal(life, kardigan.LifePointsFeature.Value);
		Assert.Empty(Simulation.Exceptions);
	}
	// An immobile gelaflor turns to the player only when told to, and throws only where its arc (ThrowHeight high) can reach the player's centre.
	[Theory]
	[InlineData(true, 2f, 1)]
	[InlineData(false, 2f, 0)]
	[InlineData(true, 0.5f, 0)]
	public void An_immobile_gelaflor_throws_at_a_player_in_range_only_if_it_turns_and_its_arc_reaches(bool turn, float height, int throws)
	{
		Gelaflor gelaflor = null;
		m_world.Level(() =>
		{
			Add<CacheManager>(Obj("CacheManager"));
			var go = Obj("Gelaflor", x: 3);
			gelaflor = Body<Gelaflor>(go, 1, 2);
			var walk = Walker(gelaflor);
			// ThrowHeight is the peak of the throwing arc. At 2 it reaches the player when the
			// gelaflor turns, and at 0.5 no throw is made.
			var weapon = Set(Spitter<GelaflorThrowingWeapon, GelaflorProjectile>(go, gelaflor), "ThrowHeight", height, "AttackStartFX", Obj("FX", go.transform));
			Set(gelaflor, "Weapon", weapon, "LethalZone", Add<LethalZone>(go), "DeathVar", "UpakiKills");
			var body = Skeleton(go);
			// The animator gets an empty sphere array under its own Spheres transform.
			var anim = Add<GelaflorAnimator>(go, "Actor", gelaflor, "Behaviour", walk, "Body", body, "Skeletons", new[] { body },
				"SpheresTransform", Obj("Spheres", go.transform).transform, "Spheres", new GelaflorAnimator.SphereInfo[0]);
			// Immobile keeps the gelaflor in place. ImmobileTurnToTarget is the turning flag under
			// test.
			Set(anim, "Controller", Add<GelaflorController>(go, "Target", gelaflor, "Behaviour", walk, "Animator", anim, "Immobile", true, "ImmobileTurnToTarget", turn));
		});
		Spawn(gelaflor);
		var attacks = Attacks(gelaflor.Weapon);
		Steps(100);
		Assert.Equal(throws, attacks());
		Assert.Empty(Simulation.Exceptions);
	}
	// A magmato nearer than 3 to the player charges and, 2 s later, kills itself in its explosion.
	[Theory]
	[InlineData(2.5f, 100, false)]
	[InlineData(2.5f, 150, true)]
	[InlineData(4f, 150, false)]
	public void A_magmato_explodes_two_seconds_after_the_player_comes_near(float x, int frames, bool exploded)
	{
		Magmato magmato = null; MagmatoController controller = null;
		m_world.Level(() =>
		{
			// A TintManager with its own Camera is part of the magmato's level.
			var tint = Obj("Tint");
			Add<TintManager>(tint, "Camera", Add<Camera>(tint));
			var go = Obj("Magmato", x: x);
			magmato = Body<Magmato>(go, 1, 1);
			var walk = Walker(magmato);
			var blast = Obj("Explosion", go.transform);
			Box(blast, 3, 3);
			blast.SetActive(false);
			Set(magmato, "DeathVar", "UpakiKills");
			var body = Skeleton(go);
			var anim = Add<MagmatoAnimator>(go, "Actor", magmato, "Behaviour", walk, "Body", body, "Skeletons", new[] { body },
				"ExplosionZone", Add<AnimatorController>(Obj("ExplosionFX", go.transform)), "SpitFX", Add<AnimatorController>(Obj("SpitFX", go.transform)));
			// InvokeEnabled is turned off and the controller is kept, so the test can read its
			// explosion and charging state.
			Set(anim, "Controller", controller = Add<MagmatoController>(go, "Target", magmato, "Behaviour", walk, "Animator", anim,
				"Explosion", Add<LethalZone>(blast), "Immobile", true, "InvokeEnabled", false));
		});
		Spawn(magmato);
		// At x 2.5, 100 steps is too early for the explosion and 150 is late enough. At x 4
		// nothing happens within 150.
		Steps(frames);
		Assert.Equal(exploded, magmato.IsDead);
		Assert.Equal(exploded, controller.Explosion.gameObject.activeSelf);
		// The charge starts only when x is under 3, and afterwards it shows either as charging or
		// as having exploded.
		Assert.Equal(x < 3, controller.IsChargingExplosion || exploded);
		Assert.Empty(Simulation.Exceptions);
	}
	// A steamloat takes damage from faith only, or from the bravery explosion.
	[Theory]
	[InlineData(EAegisType.Ardour, EWeaponID.ArdourBowGround, 100)]
	[InlineData(EAegisType.Faith, EWeaponID.ArdourBowGround, 90)]
	[InlineData(EAegisType.Bravery, EWeaponID.BraveryExplosion, 90)]
	public void A_steamloat_is_hurt_only_by_faith_or_the_bravery_explosion(EAegisType aegis, EWeaponID id, int life)
	{
		Steamloat steamloat = null;
		m_world.Level(() =>
		{
			// The steamloat flies at (6, 3) using a FlyingActorBehaviour.
			steamloat = Body<Steamloat>(Obj("Steamloat", x: 6, y: 3), 1, 1);
			Set(steamloat, "DeathVar", "UpakiKills", "Behaviour", Add<FlyingActorBehaviour>(steamloat.gameObject, "Actor", steamloat));
		});
		Spawn(steamloat);
		var holder = new GameObject("Weapon");
		holder.SetActive(false);
		// The change deals 10 points with the given aegis and weapon ID. The ardour bow does
		// nothing, while faith, and bravery with the explosion, each take 10.
		Change(steamloat, EFeatureType.LifePoints, EOperationType.Add, -10, Player, Add<HittingWeapon>(holder, "Owner", Player, "WeaponID", id), aegis);
		Assert.Equal(life, steamloat.LifePointsFeature.Value);
		Assert.Empty(Simulation.Exceptions);
	}
	// A booted zoldate kicks a player within reach; else it stomps, a second after waking, only while the camera sees it.
	[Theory]
	[InlineData(1.5f, 1, 0)]
	[InlineData(6f, 0, 1)]
	[InlineData(25f, 0, 0)]
	public void A_booted_zoldate_kicks_a_near_player_else_stomps_while_on_screen(float x, int kicks, int stomps)
	{
		ZoldateBoots boots = null;
		m_world.Level(() =>
		{
			var go = Obj("ZoldateBoots", x: x);
			boots = Body<ZoldateBoots>(go, 1, 2);
			var walk = Walker(boots);
			// The RendererVisibility sits on a sprite child 1 unit up, and both the stomp weapon
			// and the controller read it.
			var seen = Obj("Sprite", go.transform, y: 1);
			Add<SpriteRenderer>(seen);
			var visibility = Add<RendererVisibility>(seen);
			var stomp = Add<ZoldateBootsStunningWeapon>(Obj("Stomp", go.transform), "Owner", boots, "BodyRenderer", visibility, "GroundSoundEmitter", Add<FMODUnity.StudioEventEmitter>(go),
				"Combos", new StunningWeapon.ComboInfoList { Items = new[] { new StunningWeapon.ComboInfo() } });
			Set(boots, "MeleeWeapon", Weapon<HittingWeapon>(go, boots), "StunningWeapon", stomp, "DeathVar", "UpakiKills");
			var body = Skeleton(go);
			var anim = Add<ZoldateBootsAnimator>(go, "Actor", boots, "Behaviour", walk, "Skeletons", new[] { body, Skeleton(go) });
			// MeleeWeaponRange spans 0 to 2 units ahead and 0 to 2 up, so x 1.5 gets a kick and x
			// 6 falls back to a stomp.
			Add<ZoldateBootsController>(go, "Target", boots, "Behaviour", walk, "Animator", anim, "BodyRenderer", visibility, "MeleeWeaponRange", new Rect(0, 0, 2, 2));
		});
		Spawn(boots);
		// The kick and the stomp are counted separately, by weapon instance.
		var melee = Attacks(boots.MeleeWeapon); var stomp = Attacks(boots.StunningWeapon);
		Steps(110);
		Assert.Equal(kicks, melee());
		Assert.Equal(stomps, stomp());
		Assert.Empty(Simulation.Exceptions);
	}
	// A shym fires a second after it surfaces if the camera has seen it, else it burrows again.
	[Theory]
	[InlineData(6f, 1, false)]
	[InlineData(25f, 0, true)]
	public void A_shym_fires_after_surfacing_only_once_seen_else_burrows(float x, int shots, bool burrows)
	{
		Shym shym = null;
		m_world.Level(() =>
		{
			Add<CacheManager>(Obj("CacheManager"));
			var go = Obj("Shym", x: x);
			shym = Body<Shym>(go, 1, 1);
			var sprite = Obj("Sprite", go.transform, y: 0.5f);
			Add<SpriteRenderer>(sprite);
			// This overrides the throw-to-end setting that Spitter turns on.
			Set(shym, "Weapon", Set(Spitter<ShymWeapon, ShymProjectile>(go, shym), "EndAttackWhenAllProjectilesAreThrowed", false), "DeathVar", "UpakiKills");
			var body = Skeleton(go);
			body.skeletonDataAsset.GetSkeletonData(true).AddBone("ROTATE");
			Add<ShymAnimator>(go, "Actor", shym, "Skeletons", new[] { body });
			Add<ShymController>(go, "Target", shym, "BodyVisibility", Add<RendererVisibility>(sprite));
		});
		Spawn(shym);
		var attacks = Attacks(shym.Weapon);
		// In 90 steps, the shym at x 6 fires once and stays, while the one at 25 never fires and
		// starts despawning.
		Steps(90);
		Assert.Equal(shots, attacks());
		Assert.Equal(burrows, shym.IsDespawning);
		Assert.Empty(Simulation.Exceptions);
	}
	// A lava fish leaps from the lava every interval, fires at the top of its leap only when on screen, and sinks back where it rose.
	[Theory]
	[InlineData(6f, 1)]
	[InlineData(25f, 0)]
	public void A_lava_fish_leaps_and_fires_at_its_top_only_when_on_screen(float x, int shots)
	{
		LavaFish fish = null; AnimatorController splash = null;
		m_world.Level(() =>
		{
			Add<CacheManager>(Obj("CacheManager"));
			var go = Obj("LavaFish", x: x);
			fish = Body<LavaFish>(go, 1, 1);
			var jump = Add<JumpActorBehaviour>(go, "Actor", fish);
			var sprite = Obj("Sprite", go.transform, y: 0.5f);
			Add<SpriteRenderer>(sprite);
			Set(fish, "Behaviour", jump, "AllowJumpIfNotGrounded", true, "DeathVar", "UpakiKills", "Weapon", Spitter<LavaFishThrowingWeapon, LavaFishProjectile>(go, fish));
			var body = Skeleton(go);
			Add<LavaFishAnimator>(go, "Actor", fish, "Behaviour", jump, "Skeletons", new[] { body }, "SplashFX", splash = Add<AnimatorController>(Obj("Splash", go.transform)), "ProjectileThrowFX", Obj("ThrowFX", go.transform),
				"Despawns", new[] { new ActorAnimator.DespawnType(LavaFish.LAVA_DESPAWN_ID) });
			Add<LavaFishController>(go, "Target", fish, "Behaviour", jump, "SpawnInterval", 0.5f, "BodyVisibility", Add<RendererVisibility>(sprite));
		});
		// The counter is registered before Spawn here, so a throw made during spawning also
		// counts.
		var attacks = Attacks(fish.Weapon);
		Spawn(fish);
		float top = float.MinValue;
		// The highest y reached over 90 frames is taken as the top of the leap, expected at about
		// 3.
		for (int i = 0; i < 90; i++) { Steps(1); top = Mathf.Max(top, fish.Position.y); }
		Assert.Equal(3, top, 1);
		Assert.Equal(shots, attacks());
		// The loop steps until the fish starts despawning, within 120 frames, and it should then
		// be back at y 0.
		for (int i = 0; i < 120 && !fish.IsDespawning; i++) Steps(1);
		Assert.True(fish.IsDespawning);
		Assert.Equal(0, fish.Position.y, 1);
		splash.Disable(); // the splash clip ends
		Steps(75); // it leaps again after its interval out of the lava
		// The second leap repeats the first, so the total of shots doubles, or stays 0 off screen.
		Assert.Equal(2 * shots, attacks());
		Assert.Empty(Simulation.Exceptions);
	}

	// A crystal gelath at (6, 1) crawling (2 u/s) along its wall: a ledge x 4..8 at y 1, or a 4 x 2 block whose top it starts on.
	static CrystalGelath Crawler(bool right, bool block)
	{
		var wallGo = Obj("Wall");
		// The block is a 4 by 2 box centred at (6, 0), spanning x 4..8 and y -1..1, with its top
		// at y 1. The ledge is an edge from (4, 1) to (8, 1).
		Collider2D wall = block ? Set(Box(wallGo, 4, 2, 0, false), "offset", new Vector2(6, 0)) : Set(Add<EdgeCollider2D>(wallGo), "points", new[] { new Vector2(4, 1), new Vector2(8, 1) });
		wallGo.SetActive(true);
		var go = Obj("CrystalGelath", x: 6, y: 1);
		var gelath = Body<CrystalGelath>(go, 1, 1);
		// The crawl behaviour is bound to the chosen wall collider.
		var crawl = Add<StuckOnWallActorMovementBehaviour>(go, "Actor", gelath, "Wall", wall);
		gelath.Behaviour = crawl;
		// Colliders holds the box of the first body hit collider, whose height the crystal tests
		// read.
		Set(gelath, "DeathVar", "UpakiKills", "Colliders", new[] { gelath.BodyHitColliders[0].GetComponent<BoxCollider2D>() });
		Add<CrystalGelathController>(go, "Target", gelath, "Actor", gelath, "Behaviour", crawl);
		// A negative x scale makes the gelath face left.
		go.transform.localScale = new Vector3(right ? 1 : -1, 1, 1);
		return gelath;
	}

	// On an open wall it crawls to the end and turns back; on a closed one it goes round the corner and never turns.
	[Theory]
	[InlineData(true, false, 8f, 7f, 1f)]
	[InlineData(false, false, 4f, 5f, 1f)]
	[InlineData(true, true, 8f, 8f, 0f)]
	public void A_crystal_gelath_crawls_its_wall_turning_only_at_an_open_end(bool right, bool block, float end, float x, float y)
	{
		CrystalGelath gelath = null;
		m_world.Level(() => gelath = Crawler(right, block));
		Spawn(gelath);
		// The reach starts at 6, the spawn x, and then tracks the farthest x reached in the
		// crawling direction.
		float reach = 6;
		// At 2 u/s, 90 steps cover 3 units. On the right ledge that is 2 out to 8 and 1 back to 7.
		// On the block it is 2 to the corner at 8 and then 1 down its side to y 0.
		for (int i = 0; i < 90; i++) { Steps(1); reach = right ? Mathf.Max(reach, gelath.Position.x) : Mathf.Min(reach, gelath.Position.x); }
		Assert.Equal(end, reach, 1);
		Assert.Equal(x, gelath.Position.x, 1);
		Assert.Equal(y, gelath.Position.y, 1);
		Assert.Empty(Simulation.Exceptions);
	}

	// Respawned after its crystal was broken, it has its crystal again: an ordinary hit is blocked and its body is full height.
	[Fact]
	public void A_respawned_crystal_gelath_has_its_crystal_again()
	{
		CrystalGelath gelath = null;
		m_world.Level(() => gelath = Crawler(true, false));
		Spawn(gelath);
		Steps(2);
		// A destructor strike first breaks the crystal, and the despawn and respawn that follow
		// must then restore it.
		Strike(Set(Sword(EWeaponID.BraverySwordGround), "BraveryCrystalDestructor", true), gelath);
		gelath.StartInstantDespawn();
		Steps(2);
		Spawn(gelath);
		Steps(2);
		Assert.True(gelath.HasSpawned);
		int life = gelath.LifePointsFeature.Value;
		Strike(Sword(EWeaponID.BraverySwordGround), gelath);
		// An unchanged life shows the ordinary sword was blocked again.
		Assert.Equal(life, gelath.LifePointsFeature.Value);
		// A size of 1 is the full body height, compared with the 0.8 it has after the crystal
		// breaks.
		Assert.Equal(1f, gelath.Colliders[0].size.y, 3);
		Assert.Empty(Simulation.Exceptions);
	}

	// Its crystal blocks every weapon hit until a crystal destructor breaks it: that hit and all later ones count, its body lowered to 0.8.
	[Theory]
	[InlineData(new[] { false, false }, 100, 1f)]
	[InlineData(new[] { true }, 90, 0.8f)]
	[InlineData(new[] { true, false }, 80, 0.8f)]
	public void A_crystal_gelath_is_hurt_only_once_a_crystal_destructor_broke_its_crystal(bool[] destructors, int life, float height)
	{
		CrystalGelath gelath = null;
		m_world.Level(() => gelath = Crawler(true, false));
		Spawn(gelath);
		Steps(2);
		// Strikes land in array order, so [true, false] breaks the crystal first and the plain
		// sword then counts too, bringing life to 80.
		foreach (var d in destructors) Strike(Set(Sword(EWeaponID.BraverySwordGround), "BraveryCrystalDestructor", d), gelath);
		Assert.Equal(life, gelath.LifePointsFeature.Value);
		Assert.Equal(height, gelath.Colliders[0].size.y, 3);
		Assert.Empty(Simulation.Exceptions);
	}
}
