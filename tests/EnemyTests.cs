// Enemies' own rules (job 9): attack ranges and cooldowns, facing, blocking and explosions, on the level builders of WorldTests.
using Pankapu;
using UnityEngine;
using static UnityEngine.SceneFile;
using static WorldTests;
using Xunit;

public class EnemyTests
{
	readonly WorldTests m_world = new WorldTests();

	Player Player { get { return m_world.m_player; } }

	// Counts the attacks a weapon starts from now on.
	static System.Func<int> Attacks(AbstractWeapon weapon)
	{
		int count = 0;
		EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, a => count += (a.Event as AttackStartEvent).Weapon == weapon ? 1 : 0);
		return () => count;
	}

	static T Weapon<T>(GameObject owner, Actor actor) where T : HittingWeapon
	{
		return Add<T>(Obj(typeof(T).Name, owner.transform), "Owner", actor, "Combos", new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo { Damages = 10 } } });
	}

	// A spitting weapon whose attack ends once its projectiles are out.
	static T Spitter<T, TProjectile>(GameObject owner, Actor actor) where T : ThrowingWeapon where TProjectile : Projectile
	{
		return Add<T>(Obj(typeof(T).Name, owner.transform), "Owner", actor, "EndAttackWhenAllProjectilesAreThrowed", true,
			"ProjectilePrefab", Simulation.CreatePrefab(typeof(TProjectile).Name, typeof(TProjectile)).GetComponent<TProjectile>(),
			"Combos", new ThrowingWeapon.ComboInfoList { Items = new[] { new ThrowingWeapon.ComboInfo() } });
	}

	// An actor that stands where it is placed spawns as its activator would spawn it.
	static void Spawn(Actor actor)
	{
		var spawn = ActionPool<SpawnAction>.GetAction();
		spawn.Target = actor; spawn.InstantSpawn = spawn.WarpToGround = true; spawn.LookupSpawnID = string.Empty; spawn.Position = actor.Position;
		spawn.Start();
	}

	// A crystal turret at x on the ground, its beam and its lethal and blocking zones.
	static CrystalTurret Turret(float x, float radius)
	{
		var go = Obj("CrystalTurret", x: x);
		var turret = Body<CrystalTurret>(go, 1, 2);
		var weapon = Weapon<CrystalTurretWeapon>(go, turret);
		Set(weapon, "ActivateOnAttackStart", true, "Beam", Add<LineRenderer>(weapon.gameObject), "BeamFX", Add<ParticleSystemController>(Obj("BeamFX", weapon.transform)));
		var lethal = Obj("Lethal", go.transform);
		Box(lethal, 1, 2, 1);
		Set(turret, "Weapon", weapon, "LethalZone", Add<LethalZone>(lethal), "BlockingActorCollider", Box(Obj("Block", go.transform), 1, 2, 1, false), "DeathVar", "UpakiKills");
		var body = Skeleton(go, ("OK_idle", 1f), ("OK_attack_03_end", 0.2f));
		body.skeletonDataAsset.GetSkeletonData(true).AddBone("GELATYN_ROOT");
		var anim = Add<CrystalTurretAnimator>(go, "Actor", turret, "Skeletons", new[] { body });
		Add<CrystalTurretController>(go, "Target", turret, "Animator", anim, "Renderer", Add<SpriteRenderer>(go), "AttackRadius", radius);
		return turret;
	}

	[Theory]
	[InlineData(6, 12, 2)]
	[InlineData(6, 5, 0)]
	[InlineData(20, 30, 0)]
	public void A_crystal_turret_fires_on_a_seen_player_within_its_radius_then_waits_its_delay(float x, float radius, int shots)
	{
		CrystalTurret turret = null;
		m_world.Level(() => turret = Turret(x, radius));
		Spawn(turret);
		var attacks = Attacks(turret.Weapon);
		Steps(120);
		Assert.True(turret.HasSpawned);
		Assert.Equal(shots, attacks());
		Assert.Empty(Simulation.Exceptions);
	}

	[Theory]
	[InlineData(false, 300)]
	[InlineData(true, 290)]
	public void A_crystal_turret_blocks_every_weapon_but_a_crystal_destructor(bool destructor, int life)
	{
		CrystalTurret turret = null;
		m_world.Level(() => turret = Turret(6, 5));
		Spawn(turret);
		Steps(5);
		var holder = new GameObject("Sword");
		holder.SetActive(false);
		var sword = Add<HittingWeapon>(holder, "Owner", Player, "BraveryCrystalDestructor", destructor,
			"Combos", new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo { Damages = 10 } } });
		holder.SetActive(true);
		sword.Activate();
		sword.Hit(EWeaponHitType.Actor, turret, turret.MainWeaponHitCollider.CurrentCollider, null, turret.MainWeaponHitCollider, null);
		Assert.Equal(life, turret.LifePointsFeature.Value);
		Assert.Empty(Simulation.Exceptions);
	}

	// A walker on the level's ground, its gravity as the player's.
	static GravityActorMovementBehaviour Walker(MovableActor actor)
	{
		var go = actor.gameObject;
		var selector = Add<GravityBehaviourSelector>(go);
		Set(selector, "Behaviours", new AbstractGravityBehaviour[] { Add<GravityBehaviour>(go, "PositionCollider", actor.PositionCollider.Collider,
			"PlatformLayers", (LayerMask)LayerMask.GetMask("Obstacle")) });
		return (GravityActorMovementBehaviour)(actor.Behaviour = Add<GravityActorMovementBehaviour>(go, "Actor", actor, "GravityBehaviourSelector", selector));
	}

	static Zoldate Zoldate(float x)
	{
		var go = Obj("Zoldate", x: x);
		var zoldate = Body<Zoldate>(go, 1, 2);
		var walk = Walker(zoldate);
		Set(zoldate, "Weapon", Weapon<HittingWeapon>(go, zoldate), "DeathVar", "UpakiKills");
		Add<ZoldateAnimator>(go, "Actor", zoldate, "Behaviour", walk, "Body", Skeleton(go));
		Add<ZoldateController>(go, "Target", zoldate, "Behaviour", walk, "Eye", Obj("Eye", go.transform, y: 1.5f).transform,
			"ObstacleLayer", (LayerMask)LayerMask.GetMask("Obstacle"), "ClawRange", new Rect(-2, 0, 4, 2));
		return zoldate;
	}

	[Theory]
	[InlineData(1.5f, 2, false)]
	[InlineData(6f, 0, true)]
	public void A_zoldate_stops_and_claws_a_player_in_range_then_waits_its_cooldown_else_walks_on(float x, int claws, bool moves)
	{
		Zoldate zoldate = null;
		m_world.Level(() => zoldate = Zoldate(x));
		Spawn(zoldate);
		var attacks = Attacks(zoldate.Weapon);
		Steps(200);
		Assert.Equal(claws, attacks());
		Assert.Equal(moves, Mathf.Abs(zoldate.Position.x - x) > 0.5f);
		Assert.Empty(Simulation.Exceptions);
	}

	[Theory]
	[InlineData(EWeaponID.ArdourBowGround, true)]
	[InlineData(EWeaponID.BraveryExplosion, false)]
	public void An_explosyn_explodes_a_second_after_its_death_unless_a_bravery_explosion_killed_it(EWeaponID killer, bool explodes)
	{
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
			Set(anim, "Controller", Add<ExplosynController>(go, "Target", explosyn, "Behaviour", walk, "Animator", anim, "Explosion", explosion, "Immobile", true));
		});
		Spawn(explosyn);
		Steps(10);
		var asleep = new GameObject("Killer");
		asleep.SetActive(false);
		var weapon = Add<HittingWeapon>(asleep, "Owner", Player, "WeaponID", killer);
		Change(explosyn, EFeatureType.LifePoints, EOperationType.Add, -100, Player, weapon);
		Assert.True(explosyn.IsDead);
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
			var go = Obj("Slap", x: x);
			slap = Body<Slap>(go, 1, 2);
			var body = Skeleton(go);
			Set(slap, "Weapon", Weapon<SlapWeapon>(go, slap), "DeathVar", "UpakiKills");
			Add<SlapAnimator>(go, "Actor", slap, "Body", body, "Skeletons", new[] { body });
			Add<SlapController>(go, "Target", slap, "Slap", slap, "TurnToTarget", turn);
		});
		Spawn(slap);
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
			Add<CacheManager>(Obj("CacheManager"));
			var go = Obj("Soush", x: x);
			soush = Body<Soush>(go, 1, 2);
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
			var jump = Add<JumpActorBehaviour>(go, "Actor", frog);
			frog.Behaviour = jump;
			Set(frog, "AllowJumpIfNotGrounded", true, "DeathVar", "UpakiKills", "Weapon", Spitter<FrogThrowingWeapon, FrogThrowingWeaponProjectile>(go, frog));
			var body = Skeleton(go, ("OK_jump_00_startup", 0.2f));
			var anim = Add<FrogAnimator>(go, "Actor", frog, "Behaviour", jump, "Skeletons", new[] { body });
			Add<FrogController>(go, "Target", frog, "Behaviour", jump, "Animator", anim, "DelayBetweenJump", 0.5f,
				"Jumps", new[] { new FrogController.ParabolaInfo { TopPosition = new Vector3(-3, 2), TargetDisplacement = rise } });
		});
		Spawn(frog);
		var start = frog.Position;
		var throws = Attacks(frog.Weapon);
		for (int i = 0; i < 300 && throws() < 1; i++) Steps(1);
		Assert.InRange(frog.Position.x, start.x - 6.5f, start.x - 4);
		Assert.Equal(start.y + rise, frog.Position.y, 2);
		for (int i = 0; i < 300 && throws() < 2; i++) Steps(1);
		Assert.Equal(start.x, frog.Position.x, 1);
		Assert.Equal(start.y, frog.Position.y, 2);
		Assert.Empty(Simulation.Exceptions);
	}
}
