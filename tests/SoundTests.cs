// Sound and music: the sound managers answer the game's events of their own actor with their emitters; interface sounds of menus.
using System;
using System.Linq;
using FMODUnity;
using Pankapu;
using UnityEngine;
using static UnityEngine.SceneFile;
using Xunit;

public class SoundTests
{
	/// <summary>
	/// xUnit builds a new instance of the class for every test case, so this restart runs before
	/// each case; Plays and NoErrors read global lists that would otherwise carry results from an
	/// earlier case.
	/// </summary>
	public SoundTests() { GameRun.Restart(); }

	#region Building (what a prefab holds)
	/// <summary>
	/// The object is switched off before any component is added, so Unity holds back Awake and
	/// OnEnable of what is added until the object is switched on again.
	/// </summary>
	static GameObject Asleep(string name) { var go = new GameObject(name); go.SetActive(false); return go; }

	// A sound manager on a sleeping object, each emitter field given an emitter whose event path is the field's name; then woken.
	static Component Manager(Type type, params object[] fields)
	{
		// The manager's object starts asleep so that its Awake and OnEnable cannot run before
		// every emitter field below has been filled.
		var go = Asleep(type.Name);
		// Fill runs on the new component first; the name/value pairs in fields, such as "Player",
		// me, are applied after it.
		var manager = Set(Fill(go.AddComponent(type)), fields);
		// Each public StudioEventEmitter field gets its own child object and emitter, and the
		// emitter's "Event" is the field's name. Plays and Emitter therefore find a sound by the
		// field name alone, for example "JumpEmitter".
		foreach (var f in type.GetFields().Where(f => f.FieldType == typeof(StudioEventEmitter)))
			f.SetValue(manager, Add<StudioEventEmitter>(new GameObject(f.Name) { transform = { parent = go.transform } }, "Event", f.Name));
		// Waking comes last, after every emitter is in place, which is the state a prefab is in
		// when it loads.
		go.SetActive(true);
		return manager;
	}
	/// <summary>
	/// Generic form of Manager, so a test can use typed fields such as
	/// sounds.SuwataSatelliteLoopEmitter without casting.
	/// </summary>
	static T Manager<T>(params object[] fields) where T : MonoBehaviour { return (T)Manager(typeof(T), fields); }

	// Actors and weapons as the events carry them; left asleep, the managers only compare them.
	static T Part<T>() where T : Component { return Asleep(typeof(T).Name).AddComponent<T>(); }
	/// <summary>
	/// The enemy's life value goes into LifePointsFeature.m_value, 1 by default. The hit and death
	/// row with life 0 and "Fall" plays the death sound, while the same row with life 1 does not.
	/// </summary>
	static Actor Enemy(Type type, int life = 1) { var e = (Actor)Asleep(type.Name).AddComponent(type); return Set(e, "LifePointsFeature", Set(new LifePointsFeature(e), "m_value", life)); }
	/// <summary>
	/// Only Owner and WeaponID are set; the managers tell weapons apart by these and by identity,
	/// and the object is never woken.
	/// </summary>
	static T Weapon<T>(Actor owner, EWeaponID id = default) where T : AbstractWeapon { return Set(Part<T>(), "Owner", owner, "WeaponID", id); }

	/// <summary>
	/// Reads the emitter field by reflection, so a test can reach an emitter of any manager type
	/// from its field name.
	/// </summary>
	static StudioEventEmitter Emitter(Component manager, string field) { return (StudioEventEmitter)manager.GetType().GetField(field).GetValue(manager); }
	/// <summary>
	/// Adds the StartCount of every created instance whose path is the field name. Two starts of
	/// one instance count as 2, and no instance at all counts as 0.
	/// </summary>
	static int Plays(string field) { return RuntimeManager.CreatedInstances.Where(i => i.Path == field).Sum(i => i.StartCount); }
	/// <summary>
	/// Reads the named parameter from the emitter's current event instance; the second out value is
	/// thrown away.
	/// </summary>
	static float Param(Component manager, string field, string name) { Emitter(manager, field).EventInstance.getParameterValue(name, out float value, out _); return value; }
	/// <summary>
	/// Events go through the same singleton dispatcher the game uses, so the managers receive them
	/// as they would in play.
	/// </summary>
	static void Send(AbstractEvent e) { EventDispatcher.Singleton.Dispatch(e); }
	/// <summary>
	/// The failure message joins every caught exception, one per line, so one failing case shows
	/// all of them.
	/// </summary>
	static void NoErrors() { Assert.True(Simulation.Exceptions.Count == 0, string.Join("\n", Simulation.Exceptions)); }
	#endregion

	// The player's sounds: each event of this player plays its emitter, the same event of another player or with another id does not.
	[Theory]
	[InlineData("Jump", true, "JumpEmitter", 1)]
	[InlineData("Jump", false, "JumpEmitter", 0)]
	[InlineData("Land", true, "LandEmitter", 1)]
	[InlineData("Land", false, "LandEmitter", 0)]
	[InlineData("LeaveGround", true, "LandEmitter", 0)]
	[InlineData("SpawnFrameLand", true, "LandEmitter", 0)]
	[InlineData("Death", true, "DeathEmitter", 1)]
	[InlineData("Death", false, "DeathEmitter", 0)]
	[InlineData("Fall", true, "DeathEmitter", 0)]
	[InlineData("Respawn", true, "SpawnEmitter", 1)]
	[InlineData("Teleport", true, "SpawnEmitter", 1)]
	[InlineData("Respawn", false, "SpawnEmitter", 0)]
	[InlineData("Level", true, "SpawnEmitter", 0)]
	[InlineData("AegisChange", true, "AegisSwitchEmitter", 1)]
	[InlineData("AegisChange", false, "AegisSwitchEmitter", 0)]
	[InlineData("NoActionPoints", true, "ActionPointsNeededEmitter", 1)]
	[InlineData("NoActionPoints", false, "ActionPointsNeededEmitter", 0)]
	public void Player_sounds_answer_the_events_of_its_own_player(string what, bool own, string emitter, int plays)
	{
		// This player is handed to the manager as its own player, and own == true sends the events
		// for it.
		var me = Part<Player>();
		var sounds = Manager<PlayerSoundManager>("Player", me, "PlayerAnimator", Part<PlayerAnimator>());
		// For own == false a second, unrelated player is the event target, and the expected play
		// count is 0.
		var who = own ? me : Part<Player>();
		// A non-null ground is what tells a landing apart from leaving the ground.
		var ground = new GameObject("Ground");
		switch (what)
		{
			case "Jump": Send(new JumpStartEvent { Target = who }); break;
			// LeaveGround sends a null NewGround and SpawnFrameLand sets FromSpawnFrame; the rows
			// expect no landing sound from either.
			case "Land": case "LeaveGround": case "SpawnFrameLand":
				Send(new GroundChangeEvent { Target = who, NewGround = what == "LeaveGround" ? null : ground, FromSpawnFrame = what == "SpawnFrameLand" }); break;
			// Only the DespawnType ID "Death" sounds; the "Fall" row expects 0 plays on
			// DeathEmitter.
			case "Death": case "Fall": Send(new DespawnStartEvent { Target = who, DespawnType = new ActorAnimator.DespawnType { ID = what } }); break;
			case "AegisChange": Send(new AegisChangeStartEvent { Target = who }); break;
			// A cancelled ActionPoints change is the only way the missing action points sound gets
			// played here.
			case "NoActionPoints": Send(new FeatureChangeCancelledEvent(EFeatureType.ActionPoints, who)); break;
			// Respawn, Teleport and Level all arrive as spawn starts with that ID. The first two
			// play SpawnEmitter and "Level" stays silent.
			default: Send(new SpawnStartEvent { Target = who, SpawnType = new ActorAnimator.SpawnType { ID = what } }); break;
		}
		Assert.Equal(plays, Plays(emitter));
		// No instance may be created on any other path, so each event touches only the emitter of
		// its own row.
		Assert.Equal(0, RuntimeManager.CreatedInstances.Count(i => i.Path != emitter));
		NoErrors();
	}

	// Overlapping satellites share one loop: it starts with the first and stops only when the last one ends.
	[Fact]
	public void Suwata_satellite_loop_plays_once_and_stops_with_the_last_satellite()
	{
		var me = Part<Player>();
		var sounds = Manager<PlayerSoundManager>("Player", me, "PlayerAnimator", Part<PlayerAnimator>());
		// Both satellites share the owner and the BraverySuwataSatellite id but are separate
		// weapon objects, which is how the two attacks overlap.
		var satellites = new[] { Weapon<HittingWeapon>(me, EWeaponID.BraverySuwataSatellite), Weapon<HittingWeapon>(me, EWeaponID.BraverySuwataSatellite) };
		foreach (var s in satellites) Send(new AttackStartEvent { Weapon = s });
		// Two attack starts give a single play: the second satellite joins the loop that is
		// already running.
		Assert.Equal(1, Plays("SuwataSatelliteLoopEmitter"));
		Send(new AttackEndEvent { Weapon = satellites[0] });
		// One satellite is still attacking, so its end must leave the shared loop going.
		Assert.True(sounds.SuwataSatelliteLoopEmitter.IsPlaying());
		Send(new AttackEndEvent { Weapon = satellites[1] });
		// The last end stops the loop.
		Assert.False(sounds.SuwataSatelliteLoopEmitter.IsPlaying());
	}

	// A nebula change plays its group's sound; unequipping (no nebula) is silent.
	[Theory]
	[InlineData(NebulaData.ENabulaGroup.Inyan, "InyanEmitter")]
	[InlineData(NebulaData.ENabulaGroup.Suwata, "SuwataEmitter")]
	[InlineData(NebulaData.ENabulaGroup.Timako, "TimakoEmitter")]
	[InlineData(NebulaData.ENabulaGroup.Uspewa, "UspewaEmitter")]
	[InlineData(null, null)]
	public void Nebula_change_plays_the_sound_of_its_group(NebulaData.ENabulaGroup? group, string emitter)
	{
		// The manager is not kept because the check reads only the created instances.
		Manager<PlayerSoundManager>("Player", Part<Player>(), "PlayerAnimator", Part<PlayerAnimator>());
		// A null group stands for unequipping, so the event carries a null NewNebula. Otherwise a
		// new NebulaData has its "Group" set.
		var nebula = group == null ? null : Set(ScriptableObject.CreateInstance<NebulaData>(), "Group", group.Value);
		Send(new NebulaChangeEvent { NewNebula = nebula });
		// The paths must match exactly: one instance on the group's emitter path, or none at all
		// for the null row.
		Assert.Equal(emitter == null ? new string[0] : new[] { emitter }, RuntimeManager.CreatedInstances.Select(i => i.Path).ToArray());
	}

	// An enemy's loop starts with its own movement or spawn and stops when its own movement or despawn ends it, not another's.
	[Theory]
	[InlineData(typeof(WormSoundManager), typeof(Worm), "MoveEmitter", "Movement")]
	[InlineData(typeof(BeybladeSoundManager), typeof(Beyblade), "SpinEmitter", "Movement")]
	[InlineData(typeof(GhostSoundManager), typeof(Ghost), "VoiceEmitter", "Spawn")]
	[InlineData(typeof(GelaflorSoundManager), typeof(Gelaflor), "SmokeEmitter", "Spawn")]
	[InlineData(typeof(ZoldateSoundManager), typeof(Zoldate), "AttackEmitter", "Attack")]
	[InlineData(typeof(ZoldalbinosSoundManager), typeof(Zoldalbinos), "AttackEmitter", "Attack")]
	[InlineData(typeof(CrystalTurretSoundManager), typeof(CrystalTurret), "AtkLoop", "Activation")]
	public void Loop_follows_the_movement_life_or_attack_of_its_own_actor(Type managerType, Type actorType, string loop, string kind)
	{
		var actor = Enemy(actorType);
		var emitter = Emitter(Manager(managerType, "Actor", actor), loop);
		// Weapons are cached per actor, so a Begin and its matching End carry the same weapon
		// object for the manager to compare.
		var weapons = new System.Collections.Generic.Dictionary<Actor, HittingWeapon>();
		HittingWeapon W(Actor a) { return weapons.TryGetValue(a, out var w) ? w : weapons[a] = Weapon<HittingWeapon>(a); }
		// An unknown kind, here "Activation", falls through to a weapon activation. A "Spawn" loop
		// is begun by a spawn start of any type.
		AbstractEvent Begin(Actor a) => kind switch { "Movement" => new MovementStartEvent { Target = a }, "Spawn" => new SpawnStartEvent { Target = a, SpawnType = new ActorAnimator.SpawnType() },
			"Attack" => new AttackStartEvent { Weapon = W(a) }, _ => new WeaponActivationEvent { Weapon = W(a) } };
		// A spawn loop ends on a despawn start, and an activation loop ends on the weapon's
		// deactivation event.
		AbstractEvent End(Actor a) => kind switch { "Movement" => new MovementEndEvent { Target = a }, "Spawn" => new DespawnStartEvent { Target = a, DespawnType = new ActorAnimator.DespawnType() },
			"Attack" => new AttackEndEvent { Weapon = W(a) }, _ => new WeaponDesactivationEvent { Weapon = W(a) } };
		// A second actor of the same type, so that only ownership tells the two apart.
		var other = Enemy(actorType);
		// The other actor starts first: the loop must stay silent.
		Send(Begin(other));
		Assert.False(emitter.IsPlaying());
		Send(Begin(actor));
		Assert.True(emitter.IsPlaying());
		// The other actor's end arrives while our actor's loop is running and must not cut it.
		Send(End(other));
		Assert.True(emitter.IsPlaying());
		Send(End(actor));
		Assert.False(emitter.IsPlaying());
		NoErrors();
	}

	// An enemy's hit, invocation and death sounds: its own events only; blocked hits, instant despawns and despawns of the living but by death silent.
	[Theory]
	[InlineData("Hit", true, 1, false, "HitEmitter", 1)]
	[InlineData("Hit", false, 1, false, "HitEmitter", 0)]
	[InlineData("BlockedHit", true, 1, false, "HitEmitter", 0)]
	[InlineData("Death", true, 1, false, "DeathEmitter", 1)]
	[InlineData("Death", true, 1, true, "DeathEmitter", 0)]
	[InlineData("Death", false, 1, false, "DeathEmitter", 0)]
	[InlineData("Fall", true, 0, false, "DeathEmitter", 1)]
	[InlineData("Fall", true, 1, false, "DeathEmitter", 0)]
	[InlineData("Invoked", true, 1, false, "InvokedEmitter", 1)]
	[InlineData("Invoked", false, 1, false, "InvokedEmitter", 0)]
	[InlineData("Respawn", true, 1, false, "InvokedEmitter", 0)]
	public void Enemy_sounds_answer_the_events_of_its_own_actor(string what, bool own, int life, bool instant, string emitter, int plays)
	{
		// The hit, death and spawn sounds come from the general enemy manager, so any enemy type
		// can serve. UpakiPatroller is used here with the row's life value.
		var enemy = Enemy(typeof(UpakiPatroller), life);
		Manager<EnemySoundManager>("Actor", enemy);
		var who = own ? enemy : Enemy(typeof(UpakiPatroller), life);
		// EndsWith catches both "Hit" and "BlockedHit", and only the second sets IsBlocked. Death
		// and Fall carry the row's InstantDespawn, and everything else is a spawn start.
		if (what.EndsWith("Hit")) Send(new WeaponHitEvent { Target = who, IsBlocked = what == "BlockedHit" });
		else if (what == "Death" || what == "Fall") Send(new DespawnStartEvent { Target = who, DespawnType = new ActorAnimator.DespawnType { ID = what }, InstantDespawn = instant });
		else Send(new SpawnStartEvent { Target = who, SpawnType = new ActorAnimator.SpawnType { ID = what } });
		Assert.Equal(plays, Plays(emitter));
		NoErrors();
	}

	// The faith aegis: the charge loop belongs to the charged special weapon only and stops when its preparation ends.
	[Theory]
	[InlineData(true, 1)]
	[InlineData(false, 0)]
	public void Faith_charge_loop_follows_the_charged_special_weapon(bool charged, int plays)
	{
		var owner = Part<Player>();
		// The charged and plain special weapons are two distinct weapons of the same owner, so the
		// row picks which one prepares.
		var aegis = Set(Part<FaithAegis>(), "Owner", owner, "ChargedSpecialWeapon", Weapon<HittingWeapon>(owner), "SpecialWeapon", Weapon<HittingWeapon>(owner));
		var sounds = Manager<FaithSoundManager>("Aegis", aegis);
		var weapon = charged ? aegis.ChargedSpecialWeapon : aegis.SpecialWeapon;
		Send(new AttackPreparationStartEvent { Weapon = weapon });
		Assert.Equal(plays, Plays("ChargeEmitter"));
		// The charge loop must be playing after a charged preparation and idle after a plain one.
		Assert.Equal(charged, sounds.ChargeEmitter.IsPlaying());
		// For the charged row the loop must stop once this end arrives.
		Send(new AttackPreparationEndEvent { Weapon = weapon });
		Assert.False(sounds.ChargeEmitter.IsPlaying());
	}

	// The faith aegis hurts only on its owner's losses of life points, not on heals nor on others' losses.
	[Theory]
	[InlineData(true, -1, 1)]
	[InlineData(true, 1, 0)]
	[InlineData(false, -1, 0)]
	public void Faith_hurt_sound_plays_on_its_owner_losses_only(bool own, int modifier, int plays)
	{
		var owner = Part<Player>();
		Manager<FaithSoundManager>("Aegis", Set(Part<FaithAegis>(), "Owner", owner));
		// A Modifier of -1 is a loss and +1 a heal; only the owner's loss plays the hurt sound.
		Send(new LifePointsChangeEvent { Target = own ? owner : Part<Player>(), Modifier = modifier });
		Assert.Equal(plays, Plays("HurtEmitter"));
	}

	// The bravery sword sends its combo step as a parameter; the throw sound is told its end rather than cut.
	[Theory]
	[InlineData(0)]
	[InlineData(2)]
	public void Bravery_sword_plays_with_the_combo_step_and_the_throw_ends_by_parameter(int combo)
	{
		var player = Part<Player>();
		// The skeleton has no animations, and the two weapons are separate objects so the manager
		// can tell the ground swing from the throw.
		var sounds = Manager<BraverySoundManager>("Player", player, "Skeleton", WorldTests.Skeleton(new GameObject("Body")),
			"SwordGround", Weapon<HittingWeapon>(player), "SwordThrow", Weapon<HittingWeapon>(player));
		Send(new AttackStartEvent { Weapon = sounds.SwordGround, Combo = combo });
		// The combo step from the start event is read back as the PARAM_NAME_COMBO parameter, for
		// example 2 for the second row.
		Assert.Equal(combo, Param(sounds, "SwordGroundEmitter", BraverySoundManager.PARAM_NAME_COMBO));
		Send(new AttackEndEvent { Weapon = sounds.SwordGround });
		// The ground swing is cut as soon as its attack ends.
		Assert.False(sounds.SwordGroundEmitter.IsPlaying());
		Send(new AttackStartEvent { Weapon = sounds.SwordThrow });
		// The throw starts with its PARAM_NAME_END parameter at 0.
		Assert.Equal(0f, Param(sounds, "SwordThrowEmitter", BraverySoundManager.PARAM_NAME_END));
		Send(new AttackEndEvent { Weapon = sounds.SwordThrow });
		// After the attack ends the throw sound is still playing; only PARAM_NAME_END has moved to
		// 1.
		Assert.True(sounds.SwordThrowEmitter.IsPlaying());
		Assert.Equal(1f, Param(sounds, "SwordThrowEmitter", BraverySoundManager.PARAM_NAME_END));
		NoErrors();
	}

	// Interface sounds of a menu: a move to another item sounds, a move against the menu's edge does not.
	[Theory]
	[InlineData(new[] { KeyCode.DownArrow }, 1)]
	[InlineData(new[] { KeyCode.UpArrow }, 0)]
	[InlineData(new[] { KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow }, 2)]
	[InlineData(new[] { KeyCode.RightArrow }, 0)]
	public void Menu_navigation_sounds_only_when_the_selection_moves(KeyCode[] keys, int plays)
	{
		// The interface sound manager lives in a prefab registered under its name, not in the
		// scene.
		var prefab = Simulation.CreatePrefab("InterfaceSoundManager", typeof(InterfaceSoundManager));
		// The navigation emitter's event is "Navigation", the path Plays counts below.
		Set(prefab.GetComponent<InterfaceSoundManager>(), "NavigationEmitter", Add<StudioEventEmitter>(prefab, "Event", "Navigation"));
		Resources.Register("InterfaceSoundManager", prefab);
		// A MenuCursor object is added alongside the menu before the menu wakes.
		Add<MenuCursor>(new GameObject("MenuCursor"));
		var go = Asleep("Menu");
		// Three items under the sleeping menu, so nothing wakes before the container is set.
		var items = Enumerable.Range(0, 3).Select(i => Add<MenuElement>(new GameObject("Item" + i) { transform = { parent = go.transform } })).ToArray();
		// A grid of 3 rows and one column: down moves through items 0 to 2, up from item 0 and
		// right both push against an edge.
		var menu = Add<MenuContainer>(go, "Childs", new MenuContainer.ChildsArray { Rows = 3, Items = items });
		go.SetActive(true);
		Simulation.Step();
		// Focus is given only after one step, once the woken menu has run a frame.
		menu.HasFocus = true;
		Simulation.Step();
		// Each key is held for one step, then released for 30 steps, so every press counts as one
		// move and not a held repeat.
		foreach (var key in keys) { Input.SetKey(key, true); Simulation.Step(); Input.SetKey(key, false); Simulation.Steps(30); }
		Assert.Equal(plays, Plays("Navigation"));
		// The selection starts at item 0 and each sound is one move, so plays is the new index.
		// For example, three downs give 2 plays and item 2, the last one.
		Assert.Same(items[Math.Min(plays, 2)], menu.SelectedChild);
		NoErrors();
	}
}
