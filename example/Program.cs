// The start: does the engine's part and no more. It registers the scenes with what their files would hold
// (objects, components, serialized values, the data assets they point to), runs the frame loop with scripted keys
// and prints what the game's own classes do. Every move, hit, spawn, pause and scene change below is the game's code.
using System;
using System.Collections.Generic;
using Pankapu;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using static UnityEngine.SceneFile;

/// <summary>
/// Builds each scene in code when the scene manager asks for it, then runs a fixed 1/60 s frame
/// loop with scripted keys. The static fields below are filled while the level scene is built and
/// then read by Main's script; they stay null until that scene has loaded.
/// </summary>
static class Program
{
	/// <summary>
	/// The one name used both to register the level's builder and to load it through Loading, so
	/// the two must match.
	/// </summary>
	const string Level = "C01_L01_P01";
	/// <summary>
	/// Set by BuildPlayer; Main's wait for the player checks it for null because it stays null
	/// until the level scene is built.
	/// </summary>
	static Player s_player;
	/// <summary>
	/// Set by BuildEnemy and read by the attack loop to steer the player toward the enemy.
	/// </summary>
	static Gelath s_enemy;
	/// <summary>
	/// Set by BuildLevel; the dialog loop reads its container's active state and its two labels.
	/// </summary>
	static DialogBox s_dialogBox;
	/// <summary>
	/// One group shared by the DataLoader in BuildLevel and by the resource paths registered in
	/// Main, so both resolve to the same localization path.
	/// </summary>
	static readonly LocalizationGroup s_levelTexts = new LocalizationGroup { Type = LocalizationGroup.EType.Level, IntParam1 = 1, IntParam2 = 1 };

	/// <summary>
	/// The order matters: builders and listeners are registered before the first load, and
	/// resources are registered before the scenes that read them.
	/// </summary>
	static void Main()
	{
		// Wake comes last so the FirstScreen root is activated only after its component is on it.
		SceneManager.RegisterScene("FirstScreen", s => { Add<FirstScreen>(Obj("FirstScreen")); Wake(); });
		SceneManager.RegisterScene("Loading", BuildLoading);
		SceneManager.RegisterScene("SplashScreen", s => { }); // logos only: no game class in it
		SceneManager.RegisterScene(Level, BuildLevel);
		SceneManager.RegisterScene("BookMenu", BuildBookMenu);
		SceneManager.sceneLoaded += (s, m) => Print("scene loaded: " + s.name + " (" + m + ")");
		SceneManager.sceneUnloaded += s => Print("scene unloaded: " + s.name);
		// Attached before any scene loads, so the level's first events are already printed.
		Listen();
		// The data assets the game loads from its resources.
		var vars = Asset<GameDataVarList>("GameDataVarsList");
		// The same name is set as the Gelath's DeathVar in BuildEnemy and read back near the end
		// of Main.
		vars.AddItem("C01_GelathDeaths");
		Resources.Register("GameDataVarsList", vars);
		Resources.Register("MainQuestOrder", Asset<MainQuestOrder>("MainQuestOrder", "Order", new[] { Asset<QuestData>("FirstQuest", "ID", 1) }));
		// The level's texts, as each language's localization asset holds them (read from its file).
		var texts = Asset<GameLocalizationData>("C01_L01", "m_keys", new List<string> { "NAME_DJAN", "DIALOG_DIALOG_01_STEP_000", "DIALOG_DIALOG_01_STEP_001" },
			"m_values", new List<string> { "Djan", "Welcome to the dream.", "Press a key when you are ready." });
		// Runs the deserialization callback by hand, as the engine would after reading a file,
		// because the key and value lists were set directly.
		texts.OnAfterDeserialize();
		// The same asset is registered under every language's path, so the texts are found
		// whichever language is selected.
		foreach (ELanguage language in Enum.GetValues(typeof(ELanguage)))
			Resources.Register(GameLocalizationData.GenerateResourcePath(language, s_levelTexts), texts);

		// The engine opens the first scene of the build.
		SceneManager.LoadScene("FirstScreen");
		// Stops as soon as the splash screen is active, or after 300 frames (5 s), whichever comes
		// first; a timeout raises no error.
		Until(() => SceneManager.GetActiveScene().name == "SplashScreen", 300);

		// What the main menu does on "new game": a save slot is started, the level is loaded through the loading screen.
		GameDataManager.Singleton.StartGame(0);
		// Single mode replaces the current scene, and the level is reached through the Loading
		// scene.
		Loading.LoadScene(Level, LoadSceneMode.Single, true);
		// Waits up to 600 frames (10 s). The null check is needed because s_player is set only
		// once BuildLevel has run.
		Until(() => s_player != null && s_player.IsInGame, 600);
		State("player in game");

		// Keys as the game's PlayerPreferences binds them by default: arrows move, Space jumps, X attacks, S picks the
		// next aegis, Escape pauses and, in the book menu, closes it.
		Print("-- run right");
		// Right is held for 40 frames and the state is printed every 10 frames, so 4 prints,
		// followed by one release frame.
		Hold(KeyCode.RightArrow, 40, 10);
		Print("-- jump");
		// Space is held for 12 frames with a print every 3 frames.
		Hold(KeyCode.Space, 12, 3);
		// Waits for the landing for up to 240 frames and prints every 5 frames.
		Until(() => s_player.IsGrounded, 240, 5);
		State("landed");
		Print("-- attack the enemy");
		// Walk toward the enemy, face it and strike when it is within reach.
		for (int i = 0; i < 200 && s_enemy.HasSpawned && !s_enemy.IsDead && !s_player.IsDead; i++)
		{
			// A lambda rather than a value, because the positions change inside Until; a positive
			// result means the enemy is to the right.
			Func<float> dx = () => s_enemy.Position.x - s_player.Position.x;
			// Captured once per pass, so a change of sign during the walk can be detected against
			// it.
			bool right = dx() > 0;
			var toward = right ? KeyCode.RightArrow : KeyCode.LeftArrow;
			// 1.4 units is the reach used here. At the start the player is at -6 and the enemy at
			// 6, so dx = 12 and the player walks first.
			if (Mathf.Abs(dx()) > 1.4f)
			{
				Input.SetKey(toward, true);
				// The walk ends once the player is in reach or the enemy has crossed to the other
				// side (the sign of dx flips), after at most 60 frames. The continue then
				// re-decides with fresh positions.
				Until(() => Mathf.Abs(dx()) <= 1.4f || dx() > 0 != right, 60);
				Input.SetKey(toward, false);
				// One frame with the key released, so the release is processed before the next
				// decision.
				Steps(1);
				continue;
			}
			// A dizzy player gets no input; the loop waits 10 frames and checks again.
			if (s_player.IsDizzy) { Steps(10); continue; }
			// Tapping toward the enemy turns the player to face it, for at most 20 frames.
			if (s_player.LookingToTheRight != right)
			{
				Input.SetKey(toward, true);
				Until(() => s_player.LookingToTheRight == right, 20);
				Input.SetKey(toward, false);
				Steps(1);
			}
			// X is pressed for 2 frames, then the script waits 24 frames (0.4 s, the length of the
			// first attack animation set in BuildPlayer) so the attack can play out.
			Hold(KeyCode.X, 2, 0);
			Steps(24);
			Print("enemy at " + s_enemy.Position.x.ToString("0.00") + ", life " + s_enemy.LifePointsFeature.Value + "; " + Describe(s_player));
		}
		// The loop above can end on a kill before the despawn has finished, so this waits up to
		// 240 frames for it.
		Until(() => !s_enemy.HasSpawned, 240);
		State("enemy gone");
		Print("game variable C01_GelathDeaths = " + GameDataManager.Singleton.CurrentData.GetIntVariable("C01_GelathDeaths"));
		Print("-- change aegis");
		Hold(KeyCode.S, 2, 0);
		Steps(30);
		State("aegis " + s_player.CurrentAegisType);
		Print("-- pause");
		// The first Escape opens the pause book and the second closes it. The waits leave room for
		// the book's fades, which FadeClips ends after 0.5 s each.
		Hold(KeyCode.Escape, 2, 0);
		Steps(60);
		Hold(KeyCode.Escape, 2, 0);
		Steps(90);
		Print("-- sandbox dialog key (F1), a key for each step");
		// F1 is handled by the Sandbox added in BuildLevel.
		Hold(KeyCode.F1, 2, 0);
		// At most 5 steps. Each Return advances the dialog, and the loop stops once the box's
		// container is inactive again.
		for (int i = 0; i < 5 && s_dialogBox.Container.activeSelf; i++)
		{
			Print("dialog box: " + s_dialogBox.Name.text + ": " + s_dialogBox.Text.text);
			Hold(KeyCode.Return, 2, 0);
		}
		Print("seen dialog DIALOG_01: " + GameDataManager.Singleton.HasSeenDialog("DIALOG_01"));
		State("end");
	}

	#region Frame loop
	/// <summary>
	/// Advances n fixed frames. When every is above zero the state is printed on each every-th
	/// frame; with 0 nothing is printed, and n ≤ 0 runs no frame.
	/// </summary>
	static void Steps(int n, int every = 0)
	{
		for (int i = 1; i <= n; i++)
		{
			Simulation.Step(1f / 60f);
			if (every > 0 && i % every == 0) State("");
		}
	}

	/// <summary>
	/// Checks done before each frame, so if it is already true no frame runs. At most maxFrames
	/// frames run, and the caller is not told whether done was reached.
	/// </summary>
	static void Until(Func<bool> done, int maxFrames, int every = 0)
	{
		for (int i = 1; i <= maxFrames && !done(); i++)
		{
			Simulation.Step(1f / 60f);
			if (every > 0 && i % every == 0) State("");
		}
	}

	/// <summary>
	/// The key is down for frames frames, then released with one extra frame so the release is
	/// seen. Hold(X, 2, 0) therefore takes 3 frames.
	/// </summary>
	static void Hold(KeyCode key, int frames, int every)
	{
		Input.SetKey(key, true);
		Steps(frames, every);
		Input.SetKey(key, false);
		Steps(1);
	}
	#endregion

	#region Printing
	/// <summary>
	/// Each line is prefixed with the engine's game time to two decimals.
	/// </summary>
	static void Print(string text) { Console.WriteLine("[" + Time.time.ToString("0.00") + "s] " + text); }

	/// <summary>
	/// An empty label drops the "label: " prefix and prints only the player's state.
	/// </summary>
	static void State(string what) { Print((what.Length > 0 ? what + ": " : "") + Describe(s_player)); }

	static string Describe(Player p)
	{
		return "player at (" + p.Position.x.ToString("0.00") + ", " + p.Position.y.ToString("0.00") + ")" +
			(p.IsGrounded ? " grounded" : " in the air") + ", life " + p.CurrentLifePoints + "/" + p.TotalLifePoints +
			", action points " + p.CurrentActionPoints + "/" + p.TotalActionPoints;
	}

	// Listens at the last priority, so only events that no validator cancelled are printed.
	static void Listen()
	{
		var types = new[] { EEventType.LevelStart, EEventType.SpawnEnd, EEventType.CheckpointActivate, EEventType.MovementStart,
			EEventType.MovementEnd, EEventType.JumpStart, EEventType.JumpEnd, EEventType.GroundChange, EEventType.AttackStart, EEventType.AttackEnd,
			EEventType.WeaponHit, EEventType.LifePointsChange, EEventType.ActionPointsChange, EEventType.DespawnStart, EEventType.DespawnEnd,
			EEventType.AegisChangeApply, EEventType.PauseStart, EEventType.PauseEnd, EEventType.DialogOpen, EEventType.DialogClosed };
		// Each type gets its own handler; event types missing from the list above are never
		// printed.
		foreach (var type in types)
			EventDispatcher.Singleton.addEventHandler(type, EventDispatcher.EPriority.Condition, args => Print("event " + Describe(args.Event)));
	}

	/// <summary>
	/// Reads the listed properties by name through reflection, so it works across event classes. A
	/// property the event's class does not have is skipped.
	/// </summary>
	static string Describe(AbstractEvent e)
	{
		var text = e.Type.ToString();
		foreach (var name in new[] { "Target", "Actor", "Weapon", "Checkpoint", "NewGround", "Modifier", "AegisType", "PauseType", "DialogID" })
		{
			// The weapon is printed only for attack events and WeaponHit, to keep the other lines
			// short.
			if (name == "Weapon" && !e.Type.ToString().Contains("Attack") && e.Type != EEventType.WeaponHit) continue;
			var p = e.GetType().GetProperty(name);
			var v = p != null ? p.GetValue(e) : null;
			// A destroyed Unity object tests false and becomes null, so it is skipped; a live one
			// prints its name.
			if (v is UnityEngine.Object o) v = o ? o.name : null;
			if (v != null) text += " " + name + "=" + v;
		}
		return text;
	}
	#endregion

	#region Scene files
	// An object as a scene file holds it; roots are built inactive and woken together once the scene is read.
	static readonly List<GameObject> s_roots = new List<GameObject>();

	/// <summary>
	/// A root is created inactive and queued for Wake only if active is true, so an inactive root
	/// stays off. A child takes its own active state at once but stays hidden until its root wakes.
	/// With worldPositionStays false, x and y are local to the parent.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, string layer = null, bool active = true)
	{
		var go = new GameObject(name);
		if (parent == null) { go.SetActive(false); if (active) s_roots.Add(go); }
		else { go.transform.SetParent(parent, false); go.SetActive(active); }
		go.transform.localPosition = new Vector3(x, y, 0);
		if (layer != null) go.layer = LayerMask.NameToLayer(layer);
		return go;
	}

	// A prefab the scene points to: out of the scene, copied by Instantiate.
	static T Prefab<T>(string name, params object[] fields) where T : Component { return Add<T>(Simulation.CreatePrefab(name), fields); }

	/// <summary>
	/// UI pieces need a RectTransform before their graphic component is added.
	/// </summary>
	static GameObject Ui(GameObject go) { go.AddComponent<RectTransform>(); return go; }

	/// <summary>
	/// Every scene builder must end with this call. The queue is cleared so the next scene starts
	/// with an empty list.
	/// </summary>
	static void Wake()
	{
		foreach (var go in s_roots) go.SetActive(true);
		s_roots.Clear();
	}

	/// <summary>
	/// The name is set before the fields are applied. As every call here passes them, the fields
	/// alternate a field name and its value.
	/// </summary>
	static T Asset<T>(string name, params object[] fields) where T : ScriptableObject
	{
		var asset = Fill(ScriptableObject.CreateInstance<T>());
		asset.name = name;
		return Set(asset, fields);
	}

	/// <summary>
	/// The offset is vertical only. For example, Box(go, 1, 2, 1) spans y 0 to 2, so the box rests
	/// on the object's origin.
	/// </summary>
	static BoxCollider2D Box(GameObject go, float w, float h, float oy = 0, bool trigger = true)
	{
		var box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(w, h);
		box.offset = new Vector2(0, oy);
		box.isTrigger = trigger;
		return box;
	}
	#endregion

	#region Scenes
	static void BuildLoading(Scene scene)
	{
		var cam = Add<Camera>(Obj("LoadingCamera"));
		var canvas = Obj("Canvas");
		var bar = Add<UnityEngine.UI.Image>(Ui(Obj("LoadingBar", canvas.transform)));
		bar.rectTransform.sizeDelta = new Vector2(400, 20);
		var text = Add<UnityEngine.UI.Text>(Ui(Obj("LoadingText", canvas.transform)));
		// The Loading component is handed the camera, bar and text built just above.
		Add<Loading>(Obj("Loading"), "Camera", cam, "LoadingBar", bar, "LoadingText", text);
		Wake();
	}

	static void BuildLevel(Scene scene)
	{
		Add<GameManager>(Obj("GameManager"));
		Add<InGameDialogManager>(Obj("InGameDialogManager"));
		Add<CacheManager>(Obj("CacheManager"));

		// Ground: a platform collider 60 units wide whose top is at y = 0.
		var ground = Add<PolygonCollider2D>(Obj("Ground", layer: "Obstacle"));
		ground.points = new[] { new Vector2(-30, -2), new Vector2(-30, 0), new Vector2(30, 0), new Vector2(30, -2) };

		// Index 0 is the default checkpoint, placed at x = -6 where the player starts.
		var cp = Add<Checkpoint>(Obj("Checkpoint0", x: -6), "Index", 0, "Default", true, "SpawnType", Checkpoint.ESpawnType.Instant);
		// A 4-high box offset by 2 spans y 0 to 4, standing on the ground's top.
		Box(cp.gameObject, 1, 4, 2);
		var cp1 = Add<Checkpoint>(Obj("Checkpoint1", x: -2), "Index", 1, "SpawnType", Checkpoint.ESpawnType.Instant);
		Box(cp1.gameObject, 1, 4, 2);

		// Built before the camera, because GameCamera targets the player's transform.
		var player = BuildPlayer();

		var camGo = Obj("MainCamera", x: -6, y: 3);
		camGo.tag = "MainCamera";
		// Set again after Obj to get z = -10, because Obj places every object at z = 0.
		camGo.transform.position = new Vector3(-6, 3, -10);
		var cam = Add<Camera>(camGo);
		// An orthographic size of 7 shows 14 units of height.
		cam.orthographicSize = 7;
		Add<Camera>(Obj("BlackBarCamera", camGo.transform));
		Add<GameCamera>(camGo, "Camera", cam, "Target", player.transform);

		// The enemy is placed at x = 6, 12 units to the right of the player's start.
		BuildEnemy(6);

		// The level's data loader (its texts and dialogs), the dialog box and mini hint panels, and the debug sandbox.
		var djan = Asset<DialogCharacterData>("Djan", "TranslationKey", "NAME_DJAN");
		var dialogs = Asset<DialogDataList>("C01_L01");
		// Two steps, both spoken by Djan; their texts are keyed by the STEP_000 and STEP_001
		// entries registered in Main.
		dialogs["DIALOG_01"] = new DialogData { Data = new[] { new DialogStepData { RightCharacter = djan }, new DialogStepData { RightCharacter = djan } } };
		Add<DataLoader>(Obj("DataLoader"), "LocalizationGroup", new[] { s_levelTexts }, "DialogAsset", dialogs);
		var ui = Obj("Interface");
		UnityEngine.UI.Text Label(GameObject panel, string name) => Add<UnityEngine.UI.Text>(Ui(Obj(name, panel.transform)));
		UnityEngine.UI.Image Image(GameObject panel) => Add<UnityEngine.UI.Image>(Ui(Obj("Image", panel.transform)));
		// Starts inactive; the dialog loop in Main reads its active state to know whether a dialog
		// is open.
		var box = Ui(Obj("DialogBox", ui.transform, active: false));
		s_dialogBox = Add<DialogBox>(ui, "Container", box, "Portrait", Image(box), "Name", Label(box, "Name"), "Text", Label(box, "Text"));
		var mini = Ui(Obj("HintMini", ui.transform, active: false));
		Add<HintMini>(ui, "Container", mini, "Image", Image(mini), "Text", Label(mini, "Text"));
		Add<Sandbox>(Obj("Sandbox"));
		Wake();
	}

	/// <summary>
	/// Events are spaced evenly within each animation at length·(i+1)/(n+1). For example, a 0.4 s
	/// attack with 4 events fires at 0.08, 0.16, 0.24 and 0.32 s. A null event array adds no
	/// events.
	/// </summary>
	static SkeletonAnimation Skeleton(GameObject owner, string name, bool active, params (string, float, string[])[] animations)
	{
		var data = Asset<SkeletonDataAsset>(name + "Data");
		var skeletonData = data.GetSkeletonData(true);
		foreach (var (anim, length, events) in animations)
		{
			var evs = new List<Spine.Event>();
			for (int i = 0; events != null && i < events.Length; i++)
				evs.Add(new Spine.Event(length * (i + 1) / (events.Length + 1), new Spine.EventData(events[i])));
			skeletonData.AddAnimation(anim, length, evs.ToArray());
		}
		return Add<SkeletonAnimation>(Obj(name, owner.transform, active: active), "skeletonDataAsset", data);
	}

	/// <summary>
	/// Adds three child colliders, each w×h and offset by h/2 so the feet sit at the actor's
	/// origin. The position box is solid, while the body-hit and weapon-hit boxes are triggers.
	/// </summary>
	static MovableActor Body<T>(GameObject go, float w, float h) where T : MovableActor
	{
		var actor = go.AddComponent<T>();
		var pos = Obj("Position", go.transform, layer: "Position");
		var body = Obj("BodyHit", go.transform, layer: "CharacterBodyHit");
		var hit = Obj("WeaponHit", go.transform, layer: "CharacterWeaponHit");
		// Both hit children carry the actor collider tag.
		body.tag = hit.tag = ActorCollider.ActorColliderTag;
		Set(actor, "PositionCollider", Add<PositionCollider>(pos, "Target", actor, "Collider", Box(pos, w, h, h / 2, false)),
			"BodyHitColliders", new[] { Add<ActorCollider>(body, "Actor", actor, "Type", ActorCollider.EType.BodyHit, "Collider", Box(body, w, h, h / 2)) },
			"WeaponHitColliders", new[] { Add<ActorCollider>(hit, "Actor", actor, "Type", ActorCollider.EType.WeaponHit, "Collider", Box(hit, w, h, h / 2)) });
		var gravity = Add<GravityBehaviourSelector>(go);
		Set(gravity, "Behaviours", new AbstractGravityBehaviour[] { Add<GravityBehaviour>(go, "PositionCollider", actor.PositionCollider.Collider,
			"PlatformLayers", (LayerMask)LayerMask.GetMask("Obstacle")), go.GetComponent<CircleGravityBehaviour>() });
		// The movement behaviour is set last because it needs the gravity selector built just
		// above.
		Set(actor, "Behaviour", Add<GravityActorMovementBehaviour>(go, "Actor", actor, "GravityBehaviourSelector", gravity));
		return actor;
	}

	static Player BuildPlayer()
	{
		var go = Obj("Player", x: -6);
		// The player's body is 1 wide and 2 high.
		var player = (Player)Body<Player>(go, 1, 2);
		s_player = player;
		// The first two attacks carry combo events so they can chain; the third, with only
		// collider events, ends the combo.
		var attacks = new[] { ("OK_attack_01", 0.4f, new[] { "comboStart", "colliderActive", "colliderInactive", "comboEnd" }),
			("OK_attack_02", 0.4f, new[] { "comboStart", "colliderActive", "colliderInactive", "comboEnd" }),
			("OK_attack_03", 0.5f, new[] { "colliderActive", "colliderInactive" }) };
		// Each aegis sits on its body skeleton: the animator shows one body, which wakes that aegis and its weapons.
		var bravery = BuildBravery(Skeleton(go, "BraveryBody", false, attacks), player);
		var faith = BuildFaith(Skeleton(go, "FaithBody", false, attacks), player);
		// Bravery comes first in the collection.
		Set(player, "AegisCollection", new Aegis[] { bravery, faith }, "CharacterBodyHitMask", (LayerMask)LayerMask.GetMask("CharacterBodyHit"));
		var steal = Simulation.CreatePrefab("LifeSteal");
		// The controller is saved disabled: the player's spawn end enables it.
		Add<PlayerController>(go, "Target", player, "Behaviour", player.Behaviour).enabled = false;
		Add<PlayerAnimator>(go, "Actor", player, "Skeletons", new[] { bravery.GetComponent<SkeletonAnimation>(), faith.GetComponent<SkeletonAnimation>() },
			"BraveryBody", bravery.GetComponent<SkeletonAnimation>(), "FaithBody", faith.GetComponent<SkeletonAnimation>(),
			"Behaviour", player.Behaviour, "BraverySwitch", Obj("BraverySwitchFX", go.transform, active: false),
			"FaithSwitch", Obj("FaithSwitchFX", go.transform, active: false), "_fxSpawnObject", Obj("SpawnFX", go.transform), "_fxDeathObject", Obj("DeathFX", go.transform),
			"LifeStealPrefab", Add<PankapuLifeStealDisplay>(steal, "Follower", Add<BezierCurveFollower>(steal)));
		return player;
	}

	/// <summary>
	/// Builds one level with an empty action list; the asset names take the aegis type in front, as
	/// in "BraveryData".
	/// </summary>
	static AegisData AegisData(EAegisType type)
	{
		var level = Asset<AegisLevelData>(type + "Level0", "ActionList", new ActionDataList());
		return Asset<AegisData>(type + "Data", "AegisType", type, "Damages", 25, "MaxCombo", 3, "MaxAirCombo", 2, "Levels", new[] { level });
	}

	static Aegis BuildBravery(SkeletonAnimation skeleton, Player owner)
	{
		var go = skeleton.gameObject;
		var aegis = go.AddComponent<BraveryAegis>();
		// One combo instance, with 34 damage, fills all three ground slots and both air slots.
		var combo = Fill(new HittingWeapon.ComboInfo { Damages = 34 });
		var sword = Weapon<BraverySwordGround>(go, "SwordGround", owner, skeleton, true, "Aegis", aegis,
			"Collision", (LayerMask)LayerMask.GetMask("CharacterWeaponHit"), "Combos", new HittingWeapon.ComboInfoList { Items = new[] { combo, combo, combo } });
		// The blade sits 1 unit ahead of and above the sword; its 2×1.5 box is the sword's hit
		// area.
		var blade = Obj("Blade", sword.transform, 1, 1);
		Add<WeaponCollider>(blade, "Weapon", sword, "Collider", Box(blade, 2, 1.5f));
		var air = Weapon<HittingWeapon>(go, "SwordAir", owner, skeleton, true, "Combos", new HittingWeapon.ComboInfoList { Items = new[] { combo, combo } });
		Add<BraverySwordAir>(air.gameObject, "Aegis", aegis, "Weapon", air, "Skeleton", skeleton);
		Set(aegis, "Data", AegisData(EAegisType.Bravery), "Owner", owner, "StartUnlocked", true, "ActionPointsGeneration", new[] { 25 },
			"MagnetKeyObject", Asset<KeyObjectData>("Magnet", "ID", 1),
			"BaseWeapon", sword, "BaseAirWeapon", air,
			"SpecialWeapon", Weapon<BraverySwordThrow>(go, "SwordThrow", owner, skeleton, true),
			"ChargedSpecialWeapon", Explosion(go, "Explosion", owner, skeleton, true),
			"SpecialAirWeapon", Weapon<HittingWeapon>(go, "Stomp", owner, skeleton, true),
			"InyanLaserBeam", Weapon<BraveryInyanLaserBeam>(go, "InyanLaserBeam", owner, skeleton, false),
			"InyanMineThrower", Weapon<BraveryInyanMineThrower>(go, "InyanMineThrower", owner, skeleton, false),
			"SuwataSatelliteThrower", Weapon<SuwataSatelliteThrower>(go, "SuwataSatelliteThrower", owner, skeleton, false),
			"TimakoDamageBoost", Weapon<BraveryTimakoDamageBoost>(go, "TimakoDamageBoost", owner, skeleton, false),
			"UspewaExplosion", Explosion(go, "UspewaExplosion", owner, skeleton, false),
			"InyanRodeoCrystalThrower", Obj("InyanRodeoCrystalThrower", go.transform, active: false),
			"UswpewaBlockFX", Obj("UspewaBlockFX", go.transform, active: false));
		// Gathers every weapon child, inactive ones included, so it must run after all of them are
		// created.
		Set(aegis, "Weapons", go.GetComponentsInChildren<AbstractWeapon>(true));
		return aegis;
	}

	static BraveryExplosion Explosion(GameObject aegis, string name, Actor owner, SkeletonAnimation skeleton, bool active)
	{
		var weapon = Weapon<BraveryExplosion>(aegis, name, owner, skeleton, active);
		return Set(weapon, "Explosions", Add<AnimatorController>(Obj("Explosions", weapon.transform)), "ExplosionFX", Skeleton(weapon.gameObject, "ExplosionFX", true));
	}

	static Aegis BuildFaith(SkeletonAnimation skeleton, Player owner)
	{
		var go = skeleton.gameObject;
		var aegis = go.AddComponent<FaithAegis>();
		// All Faith throwers share this one projectile prefab.
		var projectile = Prefab<FaithBaseWeaponProjectile>("FaithProjectile");
		T Thrower<T>(string name, bool active) where T : FaithBaseWeapon => Weapon<T>(go, name, owner, skeleton, active, "ProjectilePrefab", projectile);
		Set(aegis, "Data", AegisData(EAegisType.Faith), "Owner", owner, "StartUnlocked", true, "ActionPointsGeneration", new[] { 25 },
			"BaseWeapon", Thrower<FaithBaseGroundWeapon>("GroundWeapon", true), "BaseAirWeapon", Thrower<FaithBaseAirWeapon>("AirWeapon", true),
			"InyanBaseGroundWeapon", Thrower<FaithBaseGroundWeapon>("InyanGroundWeapon", false), "InyanBaseAirWeapon", Thrower<FaithBaseAirWeapon>("InyanAirWeapon", false),
			"Nebula3BaseGroundWeapon", Thrower<FaithBaseGroundWeapon>("TimakoGroundWeapon", false), "Nebula3BaseAirWeapon", Thrower<FaithBaseAirWeapon>("TimakoAirWeapon", false),
			// The specials this start never uses, kept off.
			"SpecialWeapon", Weapon<HittingWeapon>(go, "Special", owner, skeleton, false), "ChargedSpecialWeapon", Weapon<HittingWeapon>(go, "Charged", owner, skeleton, false),
			"SpecialAirWeapon", Weapon<HittingWeapon>(go, "SpecialAir", owner, skeleton, false));
		Set(aegis, "Weapons", go.GetComponentsInChildren<AbstractWeapon>(true));
		return aegis;
	}

	/// <summary>
	/// A weapon type with a public Combos field first gets a list of one default attack. The
	/// caller's fields are applied afterward, so a Combos passed in replaces it, as the sword's
	/// does.
	/// </summary>
	static T Weapon<T>(GameObject aegis, string name, Actor owner, SkeletonAnimation skeleton, bool active, params object[] fields) where T : AbstractWeapon
	{
		var weapon = Add<T>(Obj(name, aegis.transform, active: active), "Owner", owner, "Skeleton", skeleton);
		var combos = weapon.GetType().GetField("Combos");
		if (combos != null)
		{
			// One attack with the default values, as a combo list holds it.
			var items = combos.FieldType.GetField("Items");
			// A one-element array of the list's element type, built through reflection because T
			// varies.
			var list = Array.CreateInstance(items.FieldType.GetElementType(), 1);
			list.SetValue(Fill(Activator.CreateInstance(list.GetType().GetElementType())), 0);
			Set(weapon, "Combos", Set(Fill(Activator.CreateInstance(combos.FieldType)), "Items", list));
		}
		return Set(weapon, fields);
	}

	static void BuildEnemy(float x)
	{
		// Placed a little above the ground and not warped onto it: it drops and lands when it wakes.
		var activatorGo = Obj("EnemyActivator", x: x, y: 0.5f);
		var go = Obj("Gelath", activatorGo.transform);
		// The patrol limits are ±3 from the activator, so x = 3 and x = 9 in the world for an
		// enemy at 6.
		var left = Obj("PatrolLeft", activatorGo.transform, -3).transform;
		var right = Obj("PatrolRight", activatorGo.transform, 3).transform;
		// The enemy's body is 1×1.
		var gelath = Set((Gelath)Body<Gelath>(go, 1, 1), "DeathVar", "C01_GelathDeaths");
		s_enemy = gelath;
		var body = Skeleton(go, "GelathBody", true, ("OK_run", 1.2f, new[] { "startMoving", "endMoving" }), ("OK_jump_00_startup", 0.3f, new[] { "startJumping" }),
			("OK_jump_04_recover", 0.3f, null), ("OK_hit", 0.3f, null), ("OK_death", 0.5f, null));
		var animator = go.AddComponent<GelathAnimator>();
		var controller = Add<GelathController>(go, "Target", gelath, "Behaviour", gelath.Behaviour, "Animator", animator,
			"PatrolLeftLimit", left, "PatrolRightLimit", right);
		Set(animator, "Actor", gelath, "Skeletons", new[] { body }, "Body", body, "Behaviour", gelath.Behaviour, "Controller", controller);
		Add<ActorActivator>(activatorGo, "Actors", new List<Actor> { gelath }, "Behaviours", new List<AbstractActorMovementBehaviour> { gelath.Behaviour },
			"Animators", new List<ActorAnimator> { animator }, "Controllers", new List<ActorController> { controller }, "WarpToGround", false);
		// All four start disabled, and the activator is given the same four in its lists.
		foreach (var c in new Behaviour[] { gelath, animator, controller, gelath.Behaviour }) c.enabled = false;
		// Set after the ActorActivator component exists on the activator object.
		Set(gelath, "Activator", activatorGo.GetComponent<ActorActivator>());
	}

	// The book menu opened by a pause, without its pages: its fades, its controls and closing.
	static void BuildBookMenu(Scene scene)
	{
		Add<MenuCursor>(Obj("MenuCursor"));
		var go = Obj("BookMenu");
		Animator Anim(string name) => Add<Animator>(Obj(name, go.transform));
		SkeletonGraphic Graphic(string name) => Add<SkeletonGraphic>(Ui(Obj(name, go.transform)));
		// The back label's text is a child of the book, wrapped by the localized text component.
		var back = Add<LocalizedUIText>(Obj("Back", go.transform), "Text", Add<UnityEngine.UI.Text>(Ui(Obj("BackText", go.transform))));
		Add<BookMenu>(go, "Animator", Add<Animator>(go), "Camera", Obj("BookCamera", go.transform), "Background", Obj("Background", go.transform),
			"Darken", Obj("Darken", go.transform), "MusicPlayer", Obj("MusicPlayer", go.transform), "BookBackground", Graphic("BookBackground"),
			"PageContent", Graphic("PageContent"), "PageTurn", Graphic("PageTurn"), "PageTurnContent", Graphic("PageTurnContent"),
			"SwitchPageLeftKeyboard", Anim("LeftKeyboard"), "SwitchPageLeftConsole", Anim("LeftConsole"), "SwitchPageRightKeyboard", Anim("RightKeyboard"),
			"SwitchPageRightConsole", Anim("RightConsole"), "Back", back, "PopEventEmitter", Add<FMODUnity.StudioEventEmitter>(go),
			"PageEventEmitter", Add<FMODUnity.StudioEventEmitter>(Obj("PageSound", go.transform)));
		// Added to the same object as BookMenu, so its SendMessage calls reach BookMenu's
		// handlers.
		Add<FadeClips>(go);
		Wake();
	}
	#endregion
}

// The engine's animator playing the book's fade clips: as the clips say, each fade sends its end message when it is over.
sealed class FadeClips : MonoBehaviour
{
	/// <summary>
	/// Counted in unscaled time, so the fades progress even while a pause slows game time.
	/// </summary>
	float m_time;
	bool m_in, m_out;

	void Update()
	{
		m_time += Time.unscaledDeltaTime;
		// The fade-in message is sent only once, 0.5 s after the component starts.
		if (!m_in && m_time >= 0.5f) { m_in = true; SendMessage("FadeInFinished"); }
		// When the animator's "out" flag turns true, the timer restarts. 0.5 s later the fade-out
		// message is sent once and the component disables itself.
		if (!m_out && GetComponent<Animator>().GetBool("out")) { m_out = true; m_time = 0; }
		else if (m_out && m_time >= 0.5f) { enabled = false; SendMessage("FadeOutFinished"); }
	}
}
