// Level objects (job 11): platforms, switches, doors, teleporters, lethal zones, generators and sequencers in a small level scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pankapu;
using UnityEngine;
using UnityEngine.SceneManagement;
using static UnityEngine.SceneFile;
using Xunit;

/// <summary>
/// Tests level objects by building each scene in code and running it in fixed frames. Level
/// registers a scene whose builder makes the shared parts (game manager, ground with its top at y
/// 0, entry checkpoint, a player with gravity movement and two aegises, and a following camera) and
/// then runs the test's own build callback. Obj keeps every root object it makes inactive and
/// records it in m_roots; the builder switches all of them on together at its end, so each
/// component wakes with its fields already set. The tests then move the player with Drop, advance
/// time with Steps, read positions and enabled flags, and finish with NoErrors, which fails if the
/// simulation recorded any exception.
/// </summary>
public class LevelObjectTests
{
	/// <summary>
	/// Set by the scene builder inside Level, so it is null until Level has run; Drop and every
	/// assertion on the player need Level first.
	/// </summary>
	Player m_player;
	/// <summary>
	/// Root objects made by Obj, held inactive until the scene builder ends and then activated
	/// together.
	/// </summary>
	readonly List<GameObject> m_roots = new List<GameObject>();

	/// <summary>
	/// xUnit makes a new instance for each test, so each test starts from a restarted game run with
	/// its static state cleared.
	/// </summary>
	public LevelObjectTests() { GameRun.Restart(); }

	#region Scene building
	/// <summary>
	/// With a parent, x and y are local to it; without one, the object is a root, starts inactive
	/// and waits in m_roots for the builder to switch it on.
	/// </summary>
	GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, string layer = null)
	{
		var go = new GameObject(name);
		// The false keeps the local position set below relative to the parent rather than to the
		// world.
		if (parent != null) go.transform.SetParent(parent, false);
		else { go.SetActive(false); m_roots.Add(go); }
		go.transform.localPosition = new Vector3(x, y, 0);
		// The layer is looked up by name; the tests use Obstacle for solid ground and Position for
		// the player's position box.
		if (layer != null) go.layer = LayerMask.NameToLayer(layer);
		return go;
	}

	/// <summary>
	/// Only a vertical offset is possible, so oy lifts the box above the object's origin: Box(go,
	/// 1, 2, 1) spans y 0 to 2. Boxes are triggers unless trigger is false, as solid ground needs.
	/// </summary>
	static BoxCollider2D Box(GameObject go, float w, float h, float oy = 0, bool trigger = true)
	{
		var box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(w, h); box.offset = new Vector2(0, oy); box.isTrigger = trigger;
		return box;
	}

	// A solid platform whose top is at (x, y).
	BoxCollider2D Slab(string name, float x, float y, float w = 4) { return Box(Obj(name, x: x, y: y, layer: "Obstacle"), w, 1, -0.5f, false); }

	// A level: game manager, ground with its top at y = 0, entry checkpoint at x = 0, camera, and the player
	// (Bravery aegis first, Ardour second), spawned and standing.
	void Level(Action build = null)
	{
		// Registered before StartGame(0) runs, with an order of one empty quest and an empty
		// variable list.
		Resources.Register("MainQuestOrder", Set(ScriptableObject.CreateInstance<MainQuestOrder>(), "Order", new[] { ScriptableObject.CreateInstance<QuestData>() }));
		Resources.Register("GameDataVarsList", ScriptableObject.CreateInstance<GameDataVarList>());
		GameDataManager.Singleton.StartGame(0);
		// Nothing here runs until LoadScene below; every object is made inside this builder.
		SceneManager.RegisterScene("C01_L01_P01", s =>
		{
			Add<GameManager>(Obj("GameManager"));
			Add<InGameDialogManager>(Obj("InGameDialogManager"));
			// Ground from x -40 to 40, its top at y 0 and 2 units deep, on the Obstacle layer the
			// gravity behaviour lands on.
			Add<PolygonCollider2D>(Obj("Ground", layer: "Obstacle")).points = new[] { new Vector2(-40, -2), new Vector2(-40, 0), new Vector2(40, 0), new Vector2(40, -2) };
			// Checkpoint 0 is the default and spawns instantly; its box, 1 wide and 4 high with
			// offset 2, covers y 0 to 4 at x 0.
			Box(Add<Checkpoint>(Obj("Checkpoint"), "Index", 0, "Default", true, "SpawnType", Checkpoint.ESpawnType.Instant).gameObject, 1, 4, 2);
			var go = Obj("Player");
			m_player = go.AddComponent<Player>();
			// Box 1 wide and 2 high with offset 1, so the player's feet are at its origin and its
			// body spans y 0 to 2; tests measure the player's y at its feet.
			var pos = Obj("Position", go.transform, layer: "Position");
			// The hit collider arrays are empty, so the player has no body or weapon hit boxes.
			Set(m_player, "PositionCollider", Add<PositionCollider>(pos, "Target", m_player, "Collider", Box(pos, 1, 2, 1, false)),
				"BodyHitColliders", new ActorCollider[0], "WeaponHitColliders", new ActorCollider[0]);
			var selector = Add<GravityBehaviourSelector>(go);
			// The one gravity behaviour uses the position box and treats only the Obstacle layer
			// as ground.
			Set(selector, "Behaviours", new AbstractGravityBehaviour[] { Add<GravityBehaviour>(go, "PositionCollider", m_player.PositionCollider.Collider,
				"PlatformLayers", (LayerMask)LayerMask.GetMask("Obstacle")) });
			m_player.Behaviour = Add<GravityActorMovementBehaviour>(go, "Actor", m_player, "GravityBehaviourSelector", selector);
			// Each aegis is a child named after its type, unlocked at the start, with one level
			// holding an empty action list. Bravery comes first and is the current aegis after
			// spawning.
			var aegises = new[] { EAegisType.Bravery, EAegisType.Ardour }.Select(type => Add<Aegis>(Obj(type.ToString(), go.transform), "Owner", m_player, "StartUnlocked", true,
				"Data", Set(ScriptableObject.CreateInstance<AegisData>(), "AegisType", type, "Animyths", new AnimythData[0],
				"Levels", new[] { Set(ScriptableObject.CreateInstance<AegisLevelData>(), "ActionList", new ActionDataList()) }))).ToArray();
			Set(m_player, "AegisCollection", aegises);
			// The camera sits at y 3 with orthographic size 7 and follows the player.
			var camGo = Obj("MainCamera", y: 3);
			camGo.tag = "MainCamera";
			Add<Camera>(Obj("BlackBarCamera", camGo.transform));
			Add<GameCamera>(camGo, "Camera", Add<Camera>(camGo, "orthographicSize", 7f), "Target", m_player.transform);
			// Runs after the player exists, so builds can use m_player, as the weapon switch test
			// does for its weapon's owner.
			build?.Invoke();
			// Only now do the roots wake, after the build callback has set every field through Set
			// and Add.
			m_roots.ForEach(root => root.SetActive(true));
		});
		SceneManager.LoadScene("C01_L01_P01");
		// 62 frames (about 1.03 s) let the player spawn at the checkpoint and settle; tests that
		// time from the scene start count these frames.
		Steps(62);
		// The failure message lists the simulation's exceptions, which usually explain a player
		// that never spawned.
		Assert.True(m_player.IsInGame, string.Join("\n", Simulation.Exceptions));
	}

	// The player dropped at (x, y): frames until it stands on something.
	void Drop(float x, float y)
	{
		// The current ground is forgotten before the move.
		m_player.ClearGround();
		m_player.Position = new Vector3(x, y, 0);
		// One frame always runs, then up to 120 more until the player is grounded, so Drop can
		// return with the player still in the air.
		Steps(1);
		for (int i = 0; i < 120 && !m_player.IsGrounded; i++) Steps(1);
	}

	/// <summary>
	/// Each step is 1/60 s, so 60 steps are one second; tests give durations in frames.
	/// </summary>
	static void Steps(int n) { Simulation.Steps(n, 1f / 60f); }
	/// <summary>
	/// The message joins all recorded exceptions so a failure shows the first error.
	/// </summary>
	static void NoErrors() { Assert.True(Simulation.Exceptions.Count == 0, string.Join("\n", Simulation.Exceptions)); }
	#endregion

	#region Platforms
	[Fact]
	public void A_teleporter_sends_the_player_to_its_target_which_does_not_send_it_back_until_it_has_left()
	{
		// A at x 8 and B at x -12 target each other.
		Teleporter a = null, b = null;
		Level(() =>
		{
			// A is made without a target because B does not exist yet; its target and collider are
			// set once B is made.
			a = Add<Teleporter>(Obj("TeleporterA", x: 8));
			b = Add<Teleporter>(Obj("TeleporterB", x: -12), "TargetTeleporter", a);
			Set(a, "TargetTeleporter", b, "Collider", Box(a.gameObject, 1, 2, 1));
			b.Collider = Box(b.gameObject, 1, 2, 1);
		});
		// Landing on A moves the player to B at once.
		Drop(8, 0);
		Assert.Equal(-12f, m_player.Position.x);
		Assert.True(m_player.IsGrounded);
		// Standing on B for half a second does not send the player back.
		Steps(30);
		Assert.Equal(-12f, m_player.Position.x);
		// Moving to x -16 takes the player out of B's box (x -12.5 to -11.5); dropping back on B
		// then sends it to A.
		Drop(-16, 0);
		Drop(-12, 0);
		Assert.Equal(8f, m_player.Position.x);
		NoErrors();
	}

	[Theory]
	[InlineData(EAegisType.Bravery)]
	[InlineData(EAegisType.Ardour)]
	public void An_aegis_platform_is_solid_only_while_the_player_holds_its_aegis(EAegisType aegis)
	{
		AegisPlatform platform = null;
		// A slab with its top at (10, 3), solid only for its aegis.
		Level(() => { var box = Slab("AegisPlatform", 10, 3); platform = Add<AegisPlatform>(box.gameObject, "Collider", box, "Aegis", aegis); });
		Assert.Equal(EAegisType.Bravery, m_player.CurrentAegisType);
		// Bravery is current at the start, so only a Bravery platform has its collider on.
		Assert.Equal(aegis == EAegisType.Bravery, platform.Collider.enabled);
		Drop(10, 5);
		// Landing on a solid platform leaves the player at 3; otherwise it falls through to the
		// ground at 0.
		Assert.Equal(aegis == EAegisType.Bravery ? 3f : 0f, m_player.Position.y, 2);
		Assert.True(m_player.SelectAegis(EAegisType.Ardour));
		// After the switch to Ardour, a Bravery platform goes off and its rider falls to 0; under
		// an Ardour platform the player was already at 0.
		Steps(60);
		Assert.Equal(aegis == EAegisType.Ardour, platform.Collider.enabled);
		Assert.Equal(0f, m_player.Position.y, 2);
		Drop(10, 5);
		Assert.Equal(aegis == EAegisType.Ardour ? 3f : 0f, m_player.Position.y, 2);
		NoErrors();
	}

	[Theory]
	[InlineData(true, 7.5f)]
	[InlineData(false, 0f)]
	public void A_bumper_throws_the_player_landing_on_it_up_by_its_height_while_enabled(bool enabled, float minRise)
	{
		// A bumper slab with its top at y 1 and a bump height of 8.
		Level(() => Add<BumperPlatform>(Slab("Bumper", 10, 1).gameObject, "BumperEnabled", enabled, "BumpHeight", 8f));
		Drop(10, 3);
		float top = 0;
		// Tracks the highest point over 1.5 s after landing.
		for (int i = 0; i < 90; i++) { Steps(1); top = Mathf.Max(top, m_player.Position.y); }
		// Subtracting the bumper's top of 1 gives the rise: between 7.49 and 8.3 when enabled, and
		// about zero when disabled, since top starts at the landing height.
		Assert.InRange(top - 1, minRise - 0.01f, enabled ? 8.3f : 0.01f);
		NoErrors();
	}

	[Fact]
	public void A_spring_platform_sinks_under_a_landing_and_settles_back_where_it_was()
	{
		SpringPlatform spring = null;
		// Both floating offsets are 0; the spring stops after 1 s.
		Level(() => spring = Add<SpringPlatform>(Slab("Spring", 10, 3).gameObject, "FloatingMinOffset", 0f, "FloatingMaxOffset", 0f, "SpringStopTimer", 1f));
		Assert.Equal(3f, spring.Position.y);
		Drop(10, 5);
		float low = 3;
		// Tracks the lowest point of the spring's top over half a second after the landing.
		for (int i = 0; i < 30; i++) { Steps(1); low = Mathf.Min(low, spring.Position.y); }
		Assert.InRange(low, 2.5f, 2.9f);
		// The rider stays on the spring's top, so both y values match.
		Assert.Equal(spring.Position.y, m_player.Position.y, 2);
		// Two more seconds bring it back to its start at 3.
		Steps(120);
		Assert.Equal(3f, spring.Position.y, 2);
		NoErrors();
	}

	[Theory]
	[InlineData(0f, 59)]
	[InlineData(0.5f, 29)]
	public void A_geyser_rises_by_its_destination_after_its_warning_time_less_the_time_already_elapsed_and_falls_back(float elapsed, int framesStill)
	{
		GeyserPlatform geyser = null;
		int completed = 0;
		// A slab with its top at 1 rising by (0, 4) to 5, at 4 units a second up and 8 down.
		Level(() => geyser = Add<GeyserPlatform>(Slab("Geyser", 10, 1).gameObject, "Destination", new Vector2(0, 4), "SpeedUp", 4f, "SpeedDown", 8f));
		// Counts finished moves: one after the rise, a second after the fall.
		geyser.MovementCompleted += (s, e) => completed++;
		Drop(10, 3);
		// The warning time is set before enabling, so SetGeyserEnabled sees it.
		geyser.BeforeEnabledDuration = 1;
		geyser.SetGeyserEnabled(true, elapsed);
		// With a 1 s warning, elapsed 0 leaves 59 frames still and elapsed 0.5 leaves 29, both
		// just under the remaining wait.
		Steps(framesStill);
		Assert.Equal(1f, geyser.Position.y);
		// The 4-unit rise at 4 a second takes 60 frames; 65 cover it, with the rider carried to 5.
		Steps(65);
		Assert.True(Mathf.Abs(geyser.Position.y - 5) < 0.01f && Mathf.Abs(m_player.Position.y - 5) < 0.05f && completed == 1);
		geyser.SetGeyserEnabled(false, 0);
		// The 4-unit fall at 8 a second takes 30 frames; 35 cover it.
		Steps(35);
		Assert.True(Mathf.Abs(geyser.Position.y - 1) < 0.01f && completed == 2);
		NoErrors();
	}

	// A lava fall (5 high, falling at 8 a second) switched off by its sequence while still pouring drains: once drained its
	// lethal zone is off, and the next switch on pours it again.
	[Fact]
	public void A_lava_fall_switched_off_while_pouring_drains_and_pours_again_on_the_next_switch_on()
	{
		LavaFall fall = null;
		Level(() =>
		{
			// The fall's top is at (-30, 5), away from the player.
			var go = Obj("LavaFall", x: -30, y: 5);
			var splash = Simulation.CreatePrefab("Splash", typeof(Animator), typeof(GameObjectGeneratorItem));
			Set(splash.GetComponent<GameObjectGeneratorItem>(), "Animator", splash.GetComponent<Animator>(), "Renderers", new Renderer[0]);
			fall = Add<LavaFall>(go, "SplashGenerator", Add<GameObjectGeneratorV2>(Obj("Splash", go.transform), "Prefab", splash.GetComponent<GameObjectGeneratorItem>()));
			// Every public field still null after creation gets a new child object, that child's
			// transform, or a new component of the field's type on a child.
			foreach (var f in typeof(LavaFall).GetFields().Where(f => f.GetValue(fall) == null))
				f.SetValue(fall, f.FieldType == typeof(GameObject) ? Obj(f.Name, go.transform) : f.FieldType == typeof(Transform) ? Obj(f.Name, go.transform).transform : Obj(f.Name, go.transform).AddComponent(f.FieldType));
			// The lethal zone starts off, so the first switch on must turn it on.
			fall.LethalZone.enabled = false;
		});
		fall.SetIsSequenceEnabled(true, 0, 2);
		Steps(10);
		Assert.True(fall.LethalZone.enabled);
		fall.SetIsSequenceEnabled(false, 0, 2);
		// At 8 a second the 5-unit fall drains in 0.625 s, within these 60 frames.
		Steps(60);
		Assert.False(fall.LethalZone.enabled);
		fall.SetIsSequenceEnabled(true, 0, 2);
		// Checked without a step: the new switch on turns the lethal zone back on at once.
		Assert.True(fall.LethalZone.enabled);
		NoErrors();
	}

	// A lava pool seen by the camera, its border at a 60 degree perspective: border and crests stay numbers, and frame after
	// frame the crests lean in by the same amount at both ends.
	[Fact]
	public void A_lava_pool_in_view_keeps_its_border_whole_and_its_crests_leaning_in_evenly()
	{
		Lava lava = null;
		Level(() =>
		{
			// The pool is centred at (3, 2), 4 wide and 2 high, inside the camera's view.
			var go = Obj("Lava", x: 3, y: 2);
			var wave = Obj("Wave", go.transform);
			lava = Add<Lava>(go, "WaveRenderer", Add<MeshRenderer>(wave), "WaveFilter", Add<MeshFilter>(wave), "WaveRendererVisibility", Add<RendererVisibility>(wave),
				"Waves", new[] { new Lava.Wave() }, "BorderPerspective", 60f, "Size", new Vector2(4, 2));
			// Fills every still-null public field except Crystals with a child's transform or a
			// new component on a child.
			foreach (var f in typeof(Lava).GetFields().Where(f => f.GetValue(lava) == null && f.Name != "Crystals"))
				f.SetValue(lava, f.FieldType == typeof(Transform) ? Obj(f.Name, go.transform).transform : Obj(f.Name, go.transform).AddComponent(f.FieldType));
		});
		Steps(3);
		Assert.True(lava.WaveRendererVisibility.IsVisibleByMainCamera);
		// Every third vertex of the wave mesh is taken as a crest.
		var crests = lava.WaveFilter.mesh.vertices.Where((v, i) => i % 3 == 0).ToArray();
		// First and last crests at opposite x means both ends lean in by the same amount.
		Assert.Equal(0f, crests[0].x + crests[crests.Length - 1].x, 4);
		Assert.All(lava.BorderFilter.mesh.vertices, v => Assert.False(float.IsNaN(v.x) || float.IsNaN(v.y)));
		NoErrors();
	}

	// A platform on a 4-unit line track (x 10..14, y 1), at 2 units a second; woken by riders of riderAegis if given.
	T TrackPlatform<T>(bool reverse, EAegisType? riderAegis = null) where T : FollowingTrackPlatform
	{
		// The track starts at (10, 1); its points are local, so the end is at (14, 1).
		var track = Add<Track>(Obj("Track", x: 10, y: 1), "Points", new List<Track.Point> { new Track.Point(), new Track.Point { Position = new Vector2(4, 0) } },
			"Edges", new List<Track.Edge> { new Track.Edge { Point1 = 0, Point2 = 1 } });
		// The platform is a 2-wide slab on the track's start.
		var go = Slab("Platform", 10, 1, 2).gameObject;
		var follower = Add<TrackFollower>(go, "Track", track, "Speed", 2f, "ReverseDirectionAtEnd", reverse);
		// Only a null aegis starts the platform active; any given aegis, Undefined included, turns
		// on the ground trigger instead.
		return Add<T>(go, "Follower", follower, "IsActive", riderAegis == null, "GroundActiveTrigger", riderAegis != null,
			"GroundActiveAegis", riderAegis ?? EAegisType.Undefined, "ResetTimer", 1f, "Renderer", Add<SpriteRenderer>(go));
	}

	[Theory]
	[InlineData(true, 12f, 0)]
	[InlineData(false, 14f, 1)]
	public void A_track_platform_follows_its_track_from_the_scene_start_and_at_its_end_turns_back_or_stops(bool reverse, float x, int ends)
	{
		FollowingTrackPlatform platform = null;
		Level(() => platform = TrackPlatform<FollowingTrackPlatform>(reverse));
		int reached = 0;
		platform.Follower.EndReached += (s, e) => reached++;
		// Runs to 180 frames (3 s) after load. At 2 a second the 4-unit track takes 2 s: turning
		// back gives 4 out and 2 back, x 12, with no end event; stopping leaves it at 14 with one.
		Steps(180 - 62);
		Assert.Equal(x, platform.Position.x, 1);
		Assert.Equal(ends, reached);
		NoErrors();
	}

	// A (deprecated) moving platform on a bezier edge of 0.5 s waits at its end point for the pause of that point.
	[Fact]
	public void A_moving_platform_on_a_curved_edge_waits_at_its_end_point_during_its_pause()
	{
		MovingPlatformDeprecated platform = null;
		Level(() =>
		{
			var box = Slab("Platform", 10, 3);
			// Active from the start, so its 0.5 s edge is done within the 62 frames Level waits.
			platform = Add<MovingPlatformDeprecated>(box.gameObject, "IsActive", true,
				"Points", new[] { new MovingPlatformDeprecated.Point(), new MovingPlatformDeprecated.Point { Position = new Vector2(4, 0), Pause = 5 } },
				"Edges", new[] { new MovingPlatformDeprecated.Edge { Point1 = 0, Point2 = 1, Type = MovingPlatformDeprecated.Edge.EType.Bezier,
					ControlPoint = new Vector2(2, 2), Duration = 0.5f, DurationReverse = 0.5f } });
		});
		// The end point (4, 0) from the slab at (10, 3) gives (14, 3), where the 5 s pause holds
		// it.
		Assert.Equal(14f, platform.Position.x, 1);
		Assert.Equal(3f, platform.Position.y, 1);
		NoErrors();
	}

	[Theory]
	[InlineData(EAegisType.Undefined)]
	[InlineData(EAegisType.Ardour)]
	public void A_ridden_track_platform_starts_under_a_rider_of_its_aegis_carries_it_and_goes_back_to_its_start_once_left_alone(EAegisType aegis)
	{
		FollowingTrackPlatform platform = null;
		// Undefined still makes the platform wait for a rider; it moves under any rider, while
		// Ardour waits until the rider holds Ardour.
		Level(() => platform = TrackPlatform<FollowingTrackPlatform>(false, aegis));
		// The rider holds Bravery here, so only the Undefined platform moves off.
		Drop(10, 3);
		Steps(30);
		Assert.Equal(platform.gameObject, m_player.Ground);
		Assert.Equal(aegis == EAegisType.Undefined, platform.Position.x > 10.5f);
		if (aegis != EAegisType.Undefined) { Assert.True(m_player.SelectAegis(aegis)); Steps(30); }
		Assert.True(platform.Position.x > 10.5f);
		Assert.Equal(platform.Position.x, m_player.Position.x, 1);
		// The player leaves for x 20.
		Drop(20, 0);
		Steps(30);
		// After half a second the Ardour platform is already inactive; the Undefined one is still
		// active.
		Assert.Equal(aegis == EAegisType.Undefined, platform.IsActive);
		Steps(40);
		Assert.False(platform.IsActive);
		// The 1 s reset timer has sent it back to its start at x 10.
		Assert.Equal(10f, platform.Position.x, 2);
		NoErrors();
	}

	// A platform rising on a slant carries its rider into a wall: the rider stops at the wall and stays still against it.
	[Fact]
	public void A_track_platform_rising_on_a_slant_carries_its_rider_up_to_a_wall_but_not_into_it()
	{
		FollowingTrackPlatform platform = null;
		Level(() =>
		{
			platform = TrackPlatform<FollowingTrackPlatform>(false, EAegisType.Ardour);
			(platform.Follower.Speed, platform.Follower.Track.Points[1].Position) = (6f, new Vector2(4, 2));
			// The wall's left face is at x 13, 12 high from the ground.
			Box(Obj("Wall", x: 13.5f, layer: "Obstacle"), 1, 12, 6, false);
		});
		Drop(10, 3);
		// The platform waits for an Ardour rider, so this starts it.
		Assert.True(m_player.SelectAegis(EAegisType.Ardour));
		float right = 0, shake = 0;
		for (int i = 0; i < 60; i++)
		{
			float x = m_player.Position.x;
			Steps(1);
			right = Mathf.Max(right, m_player.Position.x);
			// Frame-to-frame movement is measured only in frames 36 to 44, when the rider is
			// against the wall.
			if (i > 35 && i < 45) shake = Mathf.Max(shake, Mathf.Abs(m_player.Position.x - x));
		}
		Assert.True(platform.Position.x > 13.9f);
		// The rider's box is 1 wide, so against the face at 13 its centre stops at 12.5.
		Assert.InRange(right, 12.4f, 12.51f);
		Assert.True(shake < 0.001f, "shake " + shake);
		NoErrors();
	}

	// A bravery platform (tagged as the game tags it) breaks under an actor that breaks platforms: landing on it, or
	// standing on it when the power comes; it comes back after RespawnTime unless something stands in its place.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void A_bravery_platform_breaks_under_a_platform_breaker_and_comes_back_when_its_place_is_free(bool breakerLands)
	{
		BraveryBreakingPlatform platform = null;
		Level(() =>
		{
			// A slab with its top at y 2.
			var box = Slab("BraveryPlatform", 10, 2);
			box.gameObject.tag = "InstantBreakingPlatform";
			var body = Obj("Body", box.transform);
			// RespawnCheck looks at the Position layer, the layer of the player's position box.
			platform = Add<BraveryBreakingPlatform>(box.gameObject, "Bodies", new[] { body }, "m_body", body, "GroundCollider", box, "RespawnTime", 2f,
				"RespawnCheck", (LayerMask)LayerMask.GetMask("Position"), "DestroyFX", Obj("DestroyFX", box.transform), "RespawnFX", Obj("RespawnFX", box.transform),
				"DestroyEmitter", box.gameObject.AddComponent<FMODUnity.StudioEventEmitter>());
		});
		// Decides whether the landing itself breaks the platform.
		m_player.InstantBreakPlatform = breakerLands;
		Drop(10, 5);
		// A breaking landing drops the player to the ground at 0; otherwise it stands on the top
		// at 2.
		Assert.Equal(breakerLands ? 0f : 2f, m_player.Position.y, 2);
		// Turning the power on while standing breaks it in the other case too; a platform already
		// broken stays broken.
		m_player.InstantBreakPlatform = true;
		Steps(1);
		Assert.False(platform.GroundCollider.enabled || platform.Body.activeSelf);
		Drop(10, 0);
		// 2.5 s exceeds the 2 s RespawnTime, but the player's position box stands in its place.
		Steps(150);
		Assert.False(platform.GroundCollider.enabled);
		// Once the place is free it comes back within 40 frames.
		Drop(20, 0);
		Steps(40);
		Assert.True(platform.GroundCollider.enabled && platform.Body.activeSelf);
		NoErrors();
	}

	// A moving track platform breaks 1 s after a landing and comes back 1 s later, where it broke or at its start.
	[Theory]
	[InlineData(false, false)]
	[InlineData(true, true)]
	public void A_breaking_track_platform_breaks_a_while_after_a_landing_and_respawns_in_its_first_state(bool deactivate, bool atStart)
	{
		FollowingTrackBreakingPlatform platform = null;
		// The platform turns back at its track end and is active from the start, so it is moving
		// when landed on.
		Level(() => platform = Set(TrackPlatform<FollowingTrackBreakingPlatform>(true), "BreakTimer", 1f, "RespawnTimer", 1f,
			"DeactivateOnBreak", deactivate, "RespawnAtStartPosition", atStart));
		platform.Collider = platform.GetComponent<BoxCollider2D>(); // (the scene's reference to the platform's own box)
		// Dropped above wherever the platform has got to.
		Drop(platform.Position.x, 3);
		Steps(55);
		Assert.Equal(platform.gameObject, m_player.Ground);
		// 61 frames after the landing pass the 1 s BreakTimer.
		Steps(6);
		Assert.False(platform.Collider.enabled);
		Assert.Equal(!deactivate, platform.IsActive);
		Steps(60);
		// Its rider has fallen to the ground.
		Assert.Equal(0f, m_player.Position.y, 2);
		Assert.True(platform.Collider.enabled && platform.IsActive);
		Steps(1);
		// Respawned at the start and run one frame at 2 a second, it is at 10 + 2/60, about
		// 10.033.
		Assert.True(atStart == Mathf.Abs(platform.Position.x - 10.033f) < 0.01f, platform.Position.x.ToString());
		NoErrors();
	}
	#endregion

	#region Switches, doors, sequencers, generators and lethal zones
	[Theory]
	[InlineData(false, false)]
	[InlineData(true, true)]
	public void A_weight_switch_is_on_while_the_player_stands_on_it_and_stays_on_if_it_is_told_to(bool stayEnabled, bool onAfterLeaving)
	{
		Switch lever = null;
		Level(() =>
		{
			lever = Add<Switch>(Obj("Switch"));
			// The plate at x 10 is a 2 by 1 trigger covering y 0 to 1.
			Add<WeightSwitch>(Box(Obj("Plate", x: 10), 2, 1, 0.5f).gameObject, "Target", lever, "StayEnabled", stayEnabled);
		});
		Drop(10, 3);
		Assert.True(lever.IsEnabled);
		Drop(20, 0);
		// After leaving the plate the switch is on only if StayEnabled is set.
		Steps(5);
		Assert.Equal(onAfterLeaving, lever.IsEnabled);
		NoErrors();
	}

	// Two activable platforms stepped by a sequencer (period 2 s): A solid from 0 to 1 s, B from 0.5 to 1.5 s of each pass.
	[Theory]
	[InlineData(0f)]
	[InlineData(0.5f)]
	public void A_sequencer_makes_its_platforms_solid_in_turn_on_every_pass_after_its_initial_delay(float delay)
	{
		var platforms = new ActivablePlatform[2];
		Level(() =>
		{
			var items = new Sequencer.Item[2];
			for (int i = 0; i < 2; i++)
			{
				var box = Slab("Platform" + i, 10 + 5 * i, 3);
				platforms[i] = Add<ActivablePlatform>(box.gameObject, "Collider", box);
				// Platform i has its top at (10 + 5i, 3) and is solid from 0.5i to 1 + 0.5i s of
				// each pass.
				items[i] = new Sequencer.Item(Add<PlatformActivator>(Obj("Activator" + i), "Platform", platforms[i]), 0.5f * i, 1 + 0.5f * i);
			}
			// Both the repeat timer and the duration are 2 s, so a pass lasts 2 s.
			Add<Sequencer>(Obj("Sequencer"), "Items", items, "InitialDelay", delay, "m_repeatTimer", 2f, "m_duration", 2f);
		});
		// The scene was read 62 frames (1.03 s) ago; the sequencer started on the first of them.
		var seen = Enumerable.Range(0, 8).Select(_ => { Steps(15); return string.Concat(platforms.Select(p => p.Collider.enabled ? "1" : "0")); }).ToList();
		// Each sample is 0.25 s later, at t = 1.03 + 0.25(step + 1) - delay, taken modulo 2. With
		// no delay the first is 1.28: A's window (0 to 1) has ended, B's (0.5 to 1.5) holds,
		// giving 01.
		var expected = Enumerable.Range(0, 8).Select(step => 1.03f + 0.25f * (step + 1) - delay).Select(t => t % 2)
			.Select(t => (t < 1 ? "1" : "0") + (t >= 0.5f && t < 1.5f ? "1" : "0"));
		Assert.Equal(string.Join(",", expected), string.Join(",", seen));
		NoErrors();
	}

	// A sequencer switched off and on again starts a new pass and keeps stepping its platform (solid 0 to 1 s of every 2 s).
	[Fact]
	public void A_sequencer_switched_off_and_on_again_keeps_stepping_its_platform()
	{
		ActivablePlatform platform = null;
		Sequencer sequencer = null;
		Level(() =>
		{
			var box = Slab("Platform", 10, 3);
			platform = Add<ActivablePlatform>(box.gameObject, "Collider", box);
			sequencer = Add<Sequencer>(Obj("Sequencer"), "Items", new[] { new Sequencer.Item(Add<PlatformActivator>(Obj("Activator"), "Platform", platform), 0, 1) },
				"m_repeatTimer", 2f, "m_duration", 2f);
		});
		sequencer.enabled = false;
		// Turning it off and on starts a new pass from here.
		sequencer.enabled = true;
		Steps(5);
		var seen = Enumerable.Range(0, 8).Select(_ => { Steps(15); return platform.Collider.enabled ? "1" : "0"; }).ToList();
		// Samples fall 20, 35, 50 and so on up to 125 frames after the restart (0.33 to 2.08 s);
		// the platform is solid while that time modulo 2 is below 1.
		Assert.Equal("1,1,1,0,0,0,0,1", string.Join(",", seen));
		NoErrors();
	}

	// The poison bubble prefab: body, splash effects (taken out of it on Awake) and sounds.
	static PoisonBubble Bubble()
	{
		var go = new GameObject("PoisonBubble");
		// Kept inactive while its components are set, so they wake with their fields filled.
		go.SetActive(false);
		GameObject Child(string name) { var c = new GameObject(name); c.transform.SetParent(go.transform, false); return c; }
		var fx = Child("EndSplash");
		var bubble = Add<PoisonBubble>(go, "Body", Child("Body"), "Collider", Box(go, 1, 1), "StartSplashFXTransform", Child("StartSplash").transform, "EndSplashFXTransform", fx.transform,
			"EndSplashFXRenderer", fx.AddComponent<SpriteRenderer>(), "EndSplashFXController", fx.AddComponent<AnimatorController>(),
			"StaticEmitter", go.AddComponent<FMODUnity.StudioEventEmitter>(), "SplashEmitter", go.AddComponent<FMODUnity.StudioEventEmitter>());
		// Marked as an asset, then switched on.
		Simulation.MarkAsAsset(go).SetActive(true);
		return bubble;
	}

	[Fact]
	public void A_sequenced_projectile_generator_launches_one_arc_per_pass_to_its_apex_and_reuses_a_landed_projectile()
	{
		ProjectileObstacleGenerator generator = null;
		Level(() =>
		{
			// The generator is at (10, 1); the apex is (2, 3) from it, at (12, 4).
			generator = Add<ProjectileObstacleGenerator>(Obj("Generator", x: 10, y: 1), "Prefab", Bubble(), "TargetPosition", new Vector3(2, 3, 0));
			// One pass every 2 s launches the generator.
			Add<Sequencer>(Obj("Sequencer"), "Items", new[] { new Sequencer.Item(generator, 0, 1) }, "m_repeatTimer", 2f, "m_duration", 2f);
		});
		// The first pass's bubble has landed at twice the apex's distance; its splash ends and it goes back to the pool.
		var bubble = Assert.Single(generator.GetComponentsInChildren<PoisonBubble>(true));
		// Waits up to 10 frames for the bubble to land.
		for (int i = 0; i < 10 && bubble.Body.activeSelf; i++) Steps(1);
		Assert.False(bubble.Body.activeSelf);
		// Landing at twice the apex's 2 units of x puts it at about 14.
		Assert.InRange(bubble.Position.x, 13.9f, 14.1f);
		// Ending the splash deactivates the bubble.
		bubble.EndSplashFXController.Disable();
		Assert.False(bubble.gameObject.activeSelf);
		float top = 0;
		int launches = 0;
		// A launch is counted when the body goes from off to on between frames.
		for (int i = 0; i < 90; i++) { bool flying = bubble.Body.activeSelf; Steps(1); launches += !flying && bubble.Body.activeSelf ? 1 : 0; top = Mathf.Max(top, bubble.Position.y); }
		Assert.Equal(1, launches);
		// The apex height is the generator's 1 plus 3.
		Assert.InRange(top, 3.95f, 4.01f);
		// Still one bubble: the landed one was used again, not a new one made.
		Assert.Single(generator.GetComponentsInChildren<PoisonBubble>(true));
		NoErrors();
	}

	[Theory]
	[InlineData(2, 2, 7)]
	[InlineData(1, 3, 4)]
	public void A_generator_spawns_on_enable_then_its_amount_every_tick_until_its_duration_and_switches_off_once_they_are_gone(int min, int max, int minCount)
	{
		GameObjectGenerator generator = null;
		var prefab = Simulation.CreatePrefab("Leaf", typeof(AnimatorController));
		Level(() => generator = Add<GameObjectGenerator>(Obj("Generator", x: 10, y: 5), "Prefab", prefab, "Duration", 1f, "GenerationTick", 0.3f,
			"GenerationAmountMinValue", min, "GenerationAmountMaxValue", max, "Size", new Vector2(4, 2)));
		var leaves = generator.GetComponentsInChildren<AnimatorController>(false);
		// The upper bound allows one plus the maximum amount for each of three ticks, at 0.3, 0.6
		// and 0.9 s.
		Assert.InRange(leaves.Length, minCount, 1 + 3 * max);
		Assert.All(leaves, leaf => Assert.InRange(leaf.transform.position.x, 8f, 12f));
		Steps(60);
		// After a second no new leaf appears: the duration has ended.
		Assert.Equal(leaves.Length, generator.GetComponentsInChildren<AnimatorController>(false).Length);
		Assert.True(generator.gameObject.activeSelf);
		// Disabling every leaf lets the generator switch off on the next frame.
		foreach (var leaf in leaves) leaf.Disable();
		Steps(1);
		Assert.False(generator.gameObject.activeSelf);
		NoErrors();
	}

	// A switch turned on by the game's action goes off after its duration (1 s); turning it on again at 0.5 s restarts
	// that only if multiple turn-ons are allowed. Its arrow display follows it.
	[Theory]
	[InlineData(false, false)]
	[InlineData(true, true)]
	public void A_switch_goes_off_after_its_duration_which_a_second_turn_on_restarts_only_if_allowed(bool allowMultiple, bool onAt1_2s)
	{
		Switch lever = null;
		GameObject on = null, off = null;
		Level(() =>
		{
			// Stays on for 1 s after a turn-on.
			lever = Add<Switch>(Obj("Switch"), "EnabledDuration", 1f, "AllowMultipleEnabled", allowMultiple);
			(on, off) = (Obj("On", lever.transform), Obj("Off", lever.transform));
			Add<ArrowSwitchDisplay>(lever.gameObject, "Target", lever, "BodyOn", on, "BodyOff", off);
		});
		Assert.True(!on.activeSelf && off.activeSelf);
		// The switch and its display change at once, before any frame.
		lever.SendStatusChangeAction(true);
		Assert.True(lever.IsEnabled && on.activeSelf && !off.activeSelf);
		Steps(30);
		lever.SendStatusChangeAction(true);
		// This is 1.2 s after the first turn-on. Without multiple turn-ons the switch went off at
		// 1 s; with them the second turn-on restarted it to end at 1.5 s.
		Steps(42);
		Assert.Equal(onAt1_2s, lever.IsEnabled);
		// At 1.7 s it is off in both cases.
		Steps(30);
		Assert.True(!lever.IsEnabled && !on.activeSelf && off.activeSelf);
		NoErrors();
	}

	// A script waits on switch B alone, or on A and B together; a refused change (B off again) tells nothing.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Switch_conditions_send_their_event_once_their_switch_or_all_their_switches_have_changed(bool group)
	{
		Switch a = null, b = null;
		PlayMakerFSM script = null;
		Level(() =>
		{
			(a, b) = (Add<Switch>(Obj("A")), Add<Switch>(Obj("B")));
			// The events are named On and Off, matching the transitions below.
			var (opened, closed) = (HutongGames.PlayMaker.FsmEvent.GetFsmEvent("On"), HutongGames.PlayMaker.FsmEvent.GetFsmEvent("Off"));
			script = Add<PlayMakerFSM>(Obj("Script"));
			script.Fsm.AddState("Wait", group ? new Pankapu.Playmaker.SwitchesStatusChangedCondition { Targets = new[] { a, b }, EnabledEvent = opened, DisabledEvent = closed }
				: new Pankapu.Playmaker.SwitchStatusChangedCondition { Target = b, EnabledEvent = opened, DisabledEvent = closed }).AddTransition("On", "Open").AddTransition("Off", "Closed");
			script.Fsm.AddState("Open");
			script.Fsm.AddState("Closed");
		});
		// B is already off, so this change is refused.
		b.SendStatusChangeAction(false);
		a.SendStatusChangeAction(true);
		Steps(1);
		// A alone is not enough: B alone is waited on, or both together.
		Assert.Equal("Wait", script.ActiveStateName);
		// Turning B on completes either condition.
		b.SendStatusChangeAction(true);
		Steps(1);
		Assert.Equal("Open", script.ActiveStateName);
		NoErrors();
	}

	// A switch hit by an activated weapon whose ID it lists turns on.
	[Theory]
	[InlineData(EWeaponID.ArdourBowGround, true, true)]
	[InlineData(EWeaponID.ArdourBowAir, true, false)]
	[InlineData(EWeaponID.ArdourBowGround, false, false)]
	public void A_switch_hit_by_a_listed_and_active_weapon_turns_on(EWeaponID weaponID, bool activated, bool on)
	{
		Switch lever = null;
		HittingWeapon weapon = null;
		Level(() =>
		{
			lever = Add<Switch>(Obj("Switch"));
			// The target box at (10, 2) lists only ArdourBowGround.
			Add<SwitchActivableByWeapon>(Box(Obj("Target", x: 10, y: 2), 1, 1).gameObject, "Target", lever, "Weapons", new[] { EWeaponID.ArdourBowGround });
			var go = Obj("Weapon", x: 10, y: 2);
			weapon = Add<HittingWeapon>(go, "Owner", m_player, "WeaponID", weaponID, "Combos", new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo() } });
			// The weapon's box overlaps the target box, so the hit depends only on its ID and on
			// activation.
			Add<WeaponCollider>(Box(go, 1, 1).gameObject, "Weapon", weapon, "HitType", WeaponCollider.EHitType.HitObstacle);
		});
		Assert.False(lever.IsEnabled);
		if (activated) weapon.Activate();
		Steps(2);
		Assert.Equal(on, lever.IsEnabled);
		NoErrors();
	}

	// Door A (x 10) leads to door B (x -20); up in front of a locked door does nothing until it is unlocked. The Itopia
	// door over A hides its bars at the start if A is open, and its animator plays on each lock change. Door A and the
	// tint go on during cutscenes (as scenes set them).
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void A_door_takes_the_player_pressing_up_to_its_target_door_once_unlocked(bool locked)
	{
		Door door = null, target = null;
		GameObject bars = null;
		Animator animator = null;
		Level(() =>
		{
			var tint = Obj("Tint");
			Add<TintManager>(tint, "Camera", Add<Camera>(tint), "AffectedByPause", EPauseType.Pause);
			// Door B at x -20 has checkpoint 1, whose box covers y 0 to 4.
			target = Add<Door>(Box(Obj("DoorB", x: -20), 1, 2, 1).gameObject, "Checkpoint", Box(Add<Checkpoint>(Obj("CheckpointB", x: -20), "Index", 1).gameObject, 1, 4, 2).GetComponent<Checkpoint>());
			door = Add<Door>(Box(Obj("DoorA", x: 10), 1, 2, 1).gameObject, "TargetDoor", target, "StartLocked", locked, "AffectedByPause", EPauseType.Pause);
			(bars, animator) = (Obj("Bars", door.transform), Add<Animator>(Obj("Gate", door.transform), "enabled", false));
			Add<ItopiaDoor>(door.gameObject, "Door", door, "DisabledWhenOpened", new[] { bars }, "Animator", animator);
		});
		// The door's cutscene first walks the player to the door (turning it to face the door) and starts once it is there.
		var cutScene = (CutSceneAction)typeof(Door).GetField("m_cutScene", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(door);
		var starts = new List<(float x, bool right)>();
		cutScene.CutSceneStart += (s, e) => starts.Add((m_player.Position.x, m_player.LookingToTheRight));
		Assert.Equal(locked, bars.activeSelf);
		// The player's 1-wide box at 10.75 overlaps the door's box, which ends at 10.5.
		Drop(10.75f, 0);
		Assert.True(m_player.LookingToTheRight);
		Input.SetKey(KeyCode.UpArrow, true);
		Steps(120);
		// A locked door starts no cutscene.
		Assert.Equal(locked ? 0 : 1, starts.Count);
		Assert.Equal(locked ? 10.75f : -20f, m_player.Position.x);
		door.IsLocked = false;
		// The animator comes on only when unlocking changed the lock, which happens only for a
		// door that started locked.
		Assert.Equal(locked, animator.enabled);
		// With up still held, the now unlocked door takes the player through.
		if (locked) Steps(120);
		Input.SetKey(KeyCode.UpArrow, false);
		Assert.Equal(-20f, m_player.Position.x);
		// The cutscene began with the player walked back to x 10 and turned left to face the door.
		Assert.Equal((10f, false), (MathF.Round(starts.Single().x, 3), starts.Single().right));
		// Going through sets door B's checkpoint as the last one and leaves pause off.
		Assert.Equal((target.Checkpoint, EPauseType.None), (GameManager.Singleton.LastCheckPoint, GameManager.Singleton.PauseEnabled));
		NoErrors();
	}

	// A's delay is 0, B's 0.5 s; once both were shown and are off again, the sequencer ends and switches itself off.
	[Fact]
	public void A_game_object_sequencer_shows_its_targets_after_their_delays_and_ends_once_all_are_off_again()
	{
		GameObjectSequencer sequencer = null;
		GameObject a = null, b = null;
		Level(() =>
		{
			var room = Obj("Room");
			(a, b) = (Obj("A", room.transform), Obj("B", room.transform));
			sequencer = Add<GameObjectSequencer>(Obj("Sequencer", room.transform), "Items", new List<GameObjectSequencer.Item> {
				new GameObjectSequencer.Item { Target = a }, new GameObjectSequencer.Item { Target = b, Delay = 0.5f } });
			// All three start off, so the sequencer wakes only when switched on below.
			foreach (var go in new[] { a, b, sequencer.gameObject }) go.SetActive(false);
		});
		int last = 0, ends = 0;
		// The handler adds 10 if B is already on and 1 if not.
		sequencer.LastItemActivated += (s, e) => last += b.activeSelf ? 10 : 1;
		sequencer.End += (s, e) => ends++;
		sequencer.gameObject.SetActive(true);
		Assert.True(a.activeSelf && !b.activeSelf);
		Steps(29);
		Assert.True(!b.activeSelf && last == 0);
		Steps(2);
		// B shows at 31 frames (0.52 s), past its 0.5 s delay; last == 1 shows the event comes
		// before B is switched on.
		Assert.True(b.activeSelf && last == 1);
		a.SetActive(false);
		Steps(2);
		// With B still on, the sequencer neither ends nor switches off.
		Assert.True(sequencer.gameObject.activeSelf && ends == 0);
		b.SetActive(false);
		Steps(1);
		Assert.True(!sequencer.gameObject.activeSelf && ends == 1);
		NoErrors();
	}

	// A lethal zone (away from the player) is switched on 1 s after a watched actor comes near, and again once the
	// activator is armed again (after ReactivationDuration, if any) with the actor still near.
	[Theory]
	[InlineData(true, 0f, false)]
	[InlineData(true, 0.5f, true)]
	[InlineData(false, 0.5f, false)]
	public void A_proximity_activator_switches_its_lethal_zone_on_a_while_after_a_watched_actor_comes_near(bool includePlayer, float rearm, bool onAgain)
	{
		LethalZone zone = null;
		Level(() =>
		{
			// The zone is at x -30, away from the player, so it cannot hurt it.
			zone = Add<LethalZone>(Box(Obj("Lava", x: -30), 4, 1, 0.5f).gameObject);
			zone.enabled = false;
			// The activator's 4 by 4 box at x 10 covers y 0 to 4; no actors are listed, so only
			// the player can set it off.
			Add<LethalZoneProximityActivator>(Box(Obj("Activator", x: 10), 4, 4, 2).gameObject, "Actors", new Actor[0], "IncludePankapu", includePlayer,
				"LethalZone", zone, "Delay", 1f, "ReactivationDuration", rearm);
		});
		Drop(10, 0);
		// 55 frames is under the 1 s delay; 65 frames is past it.
		Steps(55);
		Assert.False(zone.enabled);
		Steps(10);
		Assert.Equal(includePlayer, zone.enabled);
		// Switched off by hand, so any later switch on comes from rearming.
		zone.enabled = false;
		// 100 frames is 1.67 s; a 0.5 s rearm plus the 1 s delay is 1.5 s, within it, while a
		// rearm of 0 gives no second switch on.
		Steps(100);
		Assert.Equal(onAgain, zone.enabled);
		NoErrors();
	}
	#endregion
}
