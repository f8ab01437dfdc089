// Enemies, bosses, level objects, collectibles and quests: the game's classes joined as a level scene joins them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pankapu;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class WorldTests
{
	Player m_player;

	public WorldTests() { Simulation.Reset(); Debug.Quiet = true; }

	#region Scene building (what a scene file holds)
	static readonly List<GameObject> s_roots = new List<GameObject>();

	// Roots are built asleep and woken together once the scene is read, as the engine does.
	static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, string layer = null)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		else { go.SetActive(false); s_roots.Add(go); }
		go.transform.localPosition = new Vector3(x, y, 0);
		if (layer != null) go.layer = LayerMask.NameToLayer(layer);
		return go;
	}

	// Adds a component with its serialized fields as the file holds them: strings/arrays/lists empty, then the given ones.
	static T Add<T>(GameObject go, params object[] fields) where T : Component
	{
		var c = go.GetComponent<T>() ?? go.AddComponent<T>();
		for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsInitOnly && f.GetValue(c) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
				{
					if (f.FieldType == typeof(string)) f.SetValue(c, "");
					else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
					else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, System.Activator.CreateInstance(f.FieldType));
				}
		return Set(c, fields);
	}

	static T Set<T>(T target, params object[] fields)
	{
		for (int i = 0; i < fields.Length; i += 2)
		{
			FieldInfo f = null;
			for (var t = target.GetType(); f == null && t != null; t = t.BaseType)
				f = t.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			f.SetValue(target, fields[i + 1]);
		}
		return target;
	}

	static BoxCollider2D Box(GameObject go, float w, float h, float oy = 0, bool trigger = true)
	{
		var box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(w, h);
		box.offset = new Vector2(0, oy);
		box.isTrigger = trigger;
		return box;
	}

	static SkeletonAnimation Skeleton(GameObject owner, params (string, float)[] animations)
	{
		var data = ScriptableObject.CreateInstance<SkeletonDataAsset>();
		foreach (var (name, length) in animations) data.GetSkeletonData(true).AddAnimation(name, length, new Spine.Event[0]);
		return Add<SkeletonAnimation>(Obj("Skeleton", owner.transform), "skeletonDataAsset", data);
	}

	// An actor's colliders as its prefab holds them: position (solid), body hit and weapon hit (triggers).
	static T Body<T>(GameObject go, float w, float h) where T : Actor
	{
		var actor = go.AddComponent<T>();
		var pos = Obj("Position", go.transform, layer: "Position");
		var body = Obj("BodyHit", go.transform, layer: "CharacterBodyHit");
		var hit = Obj("WeaponHit", go.transform, layer: "CharacterWeaponHit");
		body.tag = hit.tag = ActorCollider.ActorColliderTag;
		return Set(actor, "PositionCollider", Add<PositionCollider>(pos, "Target", actor, "Collider", Box(pos, w, h, h / 2, false)),
			"BodyHitColliders", new[] { Add<ActorCollider>(body, "Actor", actor, "Type", ActorCollider.EType.BodyHit, "Collider", Box(body, w, h, h / 2)) },
			"WeaponHitColliders", new[] { Add<ActorCollider>(hit, "Actor", actor, "Type", ActorCollider.EType.WeaponHit, "Collider", Box(hit, w, h, h / 2)) });
	}

	static GravityActorMovementBehaviour Gravity(MovableActor actor)
	{
		var go = actor.gameObject;
		var selector = Add<GravityBehaviourSelector>(go);
		Set(selector, "Behaviours", new AbstractGravityBehaviour[] { Add<GravityBehaviour>(go, "PositionCollider", actor.PositionCollider.Collider,
			"PlatformLayers", (LayerMask)LayerMask.GetMask("Obstacle")) });
		var b = Add<GravityActorMovementBehaviour>(go, "Actor", actor, "GravityBehaviourSelector", selector);
		actor.Behaviour = b;
		return b;
	}

	// A level: game manager, ground whose top is at y = 0, entry checkpoint at x = 0, camera, and the player.
	void Level(Action build = null, bool player = true)
	{
		var quest = ScriptableObject.CreateInstance<QuestData>();
		Resources.Register("MainQuestOrder", Set(ScriptableObject.CreateInstance<MainQuestOrder>(), "Order", new[] { quest }));
		var vars = ScriptableObject.CreateInstance<GameDataVarList>();
		vars.AddItem("UpakiKills");
		Resources.Register("GameDataVarsList", vars);
		GameDataManager.Singleton.StartGame(0);
		SceneManager.RegisterScene("C01_L01_P01", s => { Build(player); build?.Invoke(); s_roots.ForEach(go => go.SetActive(true)); s_roots.Clear(); });
		SceneManager.LoadScene("C01_L01_P01");
		Steps(2);
	}

	void Build(bool player)
	{
		Add<GameManager>(Obj("GameManager"));
		Add<InGameDialogManager>(Obj("InGameDialogManager"));
		var ground = Add<PolygonCollider2D>(Obj("Ground", layer: "Obstacle"));
		ground.points = new[] { new Vector2(-40, -2), new Vector2(-40, 0), new Vector2(40, 0), new Vector2(40, -2) };
		Box(Add<Checkpoint>(Obj("Checkpoint"), "Index", 0, "Default", true, "SpawnType", Checkpoint.ESpawnType.Instant).gameObject, 1, 4, 2);
		if (player)
		{
			var go = Obj("Player");
			m_player = Body<Player>(go, 1, 2);
			Gravity(m_player);
			var data = ScriptableObject.CreateInstance<AegisData>();
			Set(data, "AegisType", EAegisType.Ardour, "Animyths", new AnimythData[0], "Levels", new[] { Set(ScriptableObject.CreateInstance<AegisLevelData>(), "ActionList", new ActionDataList()) });
			var aegisGo = Obj("Ardour", go.transform);
			var aegis = Add<ArdourAegis>(aegisGo, "Data", data, "Owner", m_player, "StartUnlocked", true);
			Set(m_player, "AegisCollection", new Aegis[] { aegis }, "CharacterBodyHitMask", (LayerMask)LayerMask.GetMask("CharacterBodyHit"));
		}
		var camGo = Obj("MainCamera", x: 0, y: 3);
		camGo.tag = "MainCamera";
		camGo.transform.position = new Vector3(0, 3, -10);
		var cam = Add<Camera>(camGo);
		cam.orthographicSize = 7;
		Add<Camera>(Obj("BlackBarCamera", camGo.transform));
		Add<GameCamera>(camGo, "Camera", cam, "Target", player ? m_player.transform : camGo.transform);
	}

	// An enemy under its activator, woken when the camera sees it, as a level places it.
	static ActorActivator Sleeper(Actor actor, AbstractActorMovementBehaviour behaviour, ActorAnimator animator, ActorController controller)
	{
		var go = actor.transform.parent.gameObject;
		foreach (var c in new Behaviour[] { actor, behaviour, animator, controller }) c.enabled = false;
		var activator = Add<ActorActivator>(go, "Actors", new List<Actor> { actor }, "Behaviours", new List<AbstractActorMovementBehaviour> { behaviour },
			"Animators", new List<ActorAnimator> { animator }, "Controllers", new List<ActorController> { controller },
			"ActivationZone", new Rect(-5, -5, 10, 10), "DeactivationZone", new Rect(-30, -20, 60, 40));
		actor.Activator = activator;
		return activator;
	}

	static void Steps(int n) { Simulation.Steps(n, 1f / 60f); }
	#endregion

	#region Jobs
	[Fact]
	public void Enemy_patrols_hurts_the_player_gets_hit_dizzy_and_dies_counted()
	{
		UpakiPatroller upaki = null;
		Level(() =>
		{
			var go = Obj("Upaki", Obj("Activator", x: 6, y: 1).transform);
			upaki = Body<UpakiPatroller>(go, 1, 1);
			Set(upaki, "DeathVar", "UpakiKills", "ActorHitDamages", 25);
			var fly = Add<FlyingActorBehaviour>(go, "Actor", upaki, "Speed", new Vector2(3, 0));
			upaki.Behaviour = fly;
			var ctrl = Add<UpakiPatrollerController>(go, "Target", upaki, "Behaviour", fly, "PatrolZone", new Rect(-3, -1, 6, 2));
			var body = Skeleton(go, ("OK_run", 0.5f), ("OK_hit", 0.3f), ("OK_death", 0.4f));
			var anim = Add<UpakiPatrollerAnimator>(go, "Actor", upaki, "Body", body, "Skeletons", new[] { body });
			Sleeper(upaki, fly, anim, ctrl);
		});
		Steps(60);
		Assert.True(m_player.IsInGame && upaki.IsInGame);
		// Patrol: it flies to both edges of its zone (world x 3..9) and turns back inside it.
		float minX = 99, maxX = -99;
		for (int i = 0; i < 300; i++) { Steps(1); minX = Mathf.Min(minX, upaki.Position.x); maxX = Mathf.Max(maxX, upaki.Position.x); }
		Assert.InRange(minX, 2f, 3f);
		Assert.InRange(maxX, 9f, 10f);
		// Attack: its body touches the player, who loses its contact damage and is made dizzy.
		m_player.Position = new Vector3(upaki.Position.x, 0, 0);
		Steps(2);
		Assert.Equal(275, m_player.CurrentLifePoints);
		Assert.True(m_player.IsDizzy);
		m_player.Position = new Vector3(-3, 0, 0);
		// Hit by the player's weapon: it loses life, is dizzy while its hit animation plays, then patrols again.
		Hit(m_player, upaki, 40);
		Assert.Equal(60, upaki.LifePointsFeature.Value);
		Assert.True(upaki.IsDizzy);
		var x = upaki.Position.x;
		Steps(10);
		Assert.Equal(x, upaki.Position.x);
		Steps(20);
		Assert.False(upaki.IsDizzy);
		Steps(5);
		Assert.NotEqual(x, upaki.Position.x);
		// Death: the death animation ends the despawn and the kill is counted in the save data.
		Hit(m_player, upaki, 60);
		Assert.True(upaki.IsDead && upaki.IsDespawning);
		Steps(30);
		Assert.False(upaki.HasSpawned);
		Assert.Equal(1, GameDataManager.Singleton.CurrentData.GetIntVariable("UpakiKills"));
		Assert.Empty(Simulation.Exceptions);
	}

	[Fact]
	public void Boss_takes_a_sent_back_projectile_its_life_bar_drops_and_its_next_phase_starts()
	{
		GangreynBoss boss = null; GangreynBossController ctrl = null; BossLifeBar bar = null; GangreynBossProjectile projectile = null;
		Level(() =>
		{
			var go = Obj("Gangreyn", Obj("BossActivator", x: 5, y: 4).transform);
			boss = Body<GangreynBoss>(go, 3, 3);
			var fly = Add<FlyingActorBehaviour>(go, "Actor", boss);
			boss.Behaviour = fly;
			var thrower = Obj("ProjectileThrower", go.transform);
			thrower.SetActive(false);
			projectile = Add<GangreynBossProjectile>(thrower);
			Set(boss, "ProjectileThrower", Add<GangreynBossProjectileThrower>(thrower));
			var states = Enumerable.Range(0, 3).Select(i => Add<GangreynBossControllerState>(Obj("State" + i, go.transform),
				"Actions", new[] { new GangreynBossControllerState.Action { Type = GangreynBossControllerState.Action.EType.Wait, Duration = 100 } })).ToArray();
			var body = Skeleton(go, ("OK_hit", 0.5f), ("OK_phasechange", 1f));
			var anim = Add<GangreynBossAnimator>(go, "Actor", boss, "Skeletons", new[] { body });
			ctrl = Add<GangreynBossController>(go, "Target", boss, "Behaviour", fly, "Animator", anim, "States", states, "WindCollider", Box(Obj("Wind", go.transform), 4, 10),
				"LifeOrb", Simulation.CreatePrefab("LifeOrb"), "PlatformExplosionPrefab", Simulation.CreatePrefab("Explosion"));
			Sleeper(boss, fly, anim, ctrl);
			var image = Add<UnityEngine.UI.RawImage>(Obj("BossLifeBar"));
			image.material = new Material((Shader)null);
			bar = Add<BossLifeBar>(image.gameObject, "Boss", boss, "Bar", image, "ReduceSpeed", 1f);
		});
		Steps(60);
		Assert.True(boss.IsInGame);
		var material = bar.Bar.material;
		Assert.Equal(1f, material.GetFloat("_Fill"));
		// A sword hit takes one point only and does not stun it.
		Hit(m_player, boss, 300);
		Assert.Equal(3999, boss.LifePointsFeature.Value);
		Assert.False(boss.IsDizzy);
		// Its own projectile sent back takes half its life and stuns it; the bar shows the loss shrinking away.
		var hit = ActionPool<FeatureChangeAction>.GetAction();
		hit.Target = boss; hit.Source = m_player; hit.Weapon = projectile; hit.FeatureType = EFeatureType.LifePoints; hit.Operation = EOperationType.Add; hit.BaseModifier = -100; hit.Reason = EFeatureChangeReason.AttackHit;
		hit.Start();
		var dizziness = ActionPool<DizzinessAction>.GetAction();
		dizziness.Target = boss; dizziness.Source = m_player; dizziness.Weapon = projectile; dizziness.Reason = EDizzinessReason.AttackHit;
		dizziness.Start();
		Assert.Equal(1999, boss.LifePointsFeature.Value);
		Assert.True(boss.IsDizzy);
		Assert.InRange(material.GetFloat("_Fill"), 0.499f, 0.5f);
		Assert.InRange(material.GetFloat("_Reduction"), 0.49f, 0.51f);
		Assert.Equal(0, ctrl.CurrentStateIndex);
		// Once its hit animation is over it recovers and the fight moves to its next phase.
		Steps(40);
		Assert.False(boss.IsDizzy);
		Assert.Equal(1, ctrl.CurrentStateIndex);
		Assert.Equal(0f, material.GetFloat("_Reduction"));
		Assert.Empty(Simulation.Exceptions);
	}

	[Fact]
	public void Breaking_platform_breaks_under_the_player_drops_it_and_comes_back()
	{
		BreakingPlatform platform = null;
		Level(() =>
		{
			var go = Obj("BreakingPlatform", x: 10, y: 3, layer: "Obstacle");
			platform = Add<BreakingPlatform>(go, "Collider", Box(go, 4, 1, -0.5f, false), "BreakTimer", 1f, "RespawnTimer", 2f);
		});
		Steps(60);
		m_player.ClearGround();
		m_player.Position = new Vector3(10, 5, 0);
		for (int i = 0; i < 60 && !m_player.IsGrounded; i++) Steps(1);
		Assert.Equal(platform.gameObject, m_player.Ground);
		Assert.InRange(m_player.Position.y, 2.99f, 3.01f);
		Steps(55);
		Assert.True(platform.Collider.enabled);
		Steps(10);
		Assert.False(platform.Collider.enabled);
		Steps(60);
		Assert.InRange(m_player.Position.y, -0.01f, 0.01f);
		Steps(90);
		Assert.True(platform.Collider.enabled);
		Assert.Empty(Simulation.Exceptions);
	}

	// What a hitting weapon does to what it touches (HittingWeapon's hit condition): damage, then dizziness.
	static void Hit(Actor source, Actor target, int damage, bool dizzy = true)
	{
		var hit = ActionPool<FeatureChangeAction>.GetAction();
		hit.Target = target; hit.Source = source; hit.FeatureType = EFeatureType.LifePoints; hit.Operation = EOperationType.Add;
		hit.BaseModifier = -damage; hit.Reason = EFeatureChangeReason.AttackHit;
		hit.Start();
		if (!dizzy) return;
		var dizziness = ActionPool<DizzinessAction>.GetAction();
		dizziness.Target = target; dizziness.Source = source; dizziness.Reason = EDizzinessReason.AttackHit;
		dizziness.Start();
	}
	#endregion
}
