// Player combat of the Ardour and Faith aegises (job 8): action point costs, Faith's regeneration, the charged bow's lock-on markers;
// the aegis a cutscene asks for (job 15), a contact hit after a sword hit and an enemy weapon hit during invulnerability.
using Pankapu;
using UnityEngine;
using static UnityEngine.SceneFile;
using Xunit;

public class AegisWeaponTests
{
	readonly PlayTests m_level = new PlayTests(); // its ctor restarts the game and starts a new game

	// An attack costing action points spends them on its start; one costing more than the player has is refused.
	[Theory]
	[InlineData(0, true, 200)]
	[InlineData(50, true, 150)]
	[InlineData(250, false, 200)]
	public void AttackSpendsItsActionPointsCostOrIsRefused(int cost, bool attacks, int left)
	{
		m_level.StartLevel(p => ((HittingWeapon)p.GetComponent<Player>().AegisCollection[0].BaseWeapon).Combos.Items[0].ActionPointsCost = cost);
		var player = m_level.m_player;
		PlayTests.Hold(KeyCode.X, 1);
		Assert.Equal(attacks, player.CurrentAegis.BaseWeapon.IsAttacking);
		Assert.Equal(left, player.CurrentActionPoints);
	}

	// Faith regenerates ActionPointsGeneration[0] action points per full second while below the maximum, never above it.
	[Theory]
	[InlineData(100, 50, 100)]
	[InlineData(100, 65, 110)]
	[InlineData(100, 125, 120)]
	[InlineData(5, 125, 200)]
	public void FaithRegeneratesActionPointsEachSecondUpToMax(int spent, int frames, int expected)
	{
		GameDataManager.Singleton.CurrentData.SelectedAegis = EAegisType.Faith;
		m_level.StartLevel(p => ((FaithAegis)p.GetComponent<Player>().AegisCollection[2]).ActionPointsGeneration = new[] { 10, 20 });
		Assert.Equal(EAegisType.Faith, m_level.m_player.CurrentAegisType);
		m_level.Change(EFeatureType.ActionPoints, EOperationType.Add, -spent, EFeatureChangeReason.Undefined);
		PlayTests.Steps(frames);
		Assert.Equal(expected, m_level.m_player.CurrentActionPoints);
		Assert.Empty(Simulation.Exceptions);
	}

	// Charged bow lock-on markers pop up Index * 0.1 s after their first target, at the target; setting the target every
	// frame does not restart that delay.
	[Theory]
	[InlineData(0)]
	[InlineData(3)]
	public void ChargedBowMarkerShowsAfterItsIndexDelayAtTarget(int index)
	{
		var go = new GameObject("Marker");
		go.SetActive(false);
		var marker = Add<ArdourChargedBowTargeting>(go, "PopEmitter", Add<FMODUnity.StudioEventEmitter>(go));
		marker.Index = index;
		var target = new Vector3(3, 2, 0);
		for (int i = 0; i < index * 6 - 1; i++) { marker.TargetPosition = target; PlayTests.Steps(1); }
		Assert.False(go.activeSelf);
		marker.TargetPosition = target;
		PlayTests.Steps(2);
		Assert.True(go.activeSelf);
		Assert.Equal(target, marker.transform.position);
		marker.Hide();
		Assert.False(go.activeSelf);
	}

	// A Suwata bramble set left of its source on a closed ground whose top crosses the path's wrap (last point back to the
	// first): the walk goes on past the wrap onto the slope from (-10, 2) to (-5, 0) and lays it there, at height 0.8.
	[Fact]
	public void SuwataBrambleWalksPastTheGroundPathWrapOntoItsSlope()
	{
		var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Obstacle") }.AddComponent<PolygonCollider2D>();
		ground.points = new[] { new Vector2(0, 0), new Vector2(5, 0), new Vector2(5, -5), new Vector2(-10, -5), new Vector2(-10, 2), new Vector2(-5, 0) };
		var prefab = new GameObject("Bramble");
		var zone = Add<SuwataLethalZone>(prefab, "HitCollider", prefab.AddComponent<BoxCollider2D>(), "LethalZone", Add<LethalZone>(new GameObject("Lethal")));
		Simulation.MarkAsAsset(prefab);
		var manager = Add<SuwataBrambleManager>(new GameObject("Brambles"), "SuwataBramblePrefab", zone);
		var bramble = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.ToLeft, 0f, new Vector3(-7, 0.5f), 1f, 10, null, EAegisType.Ardour, null);
		manager.SpawnOnGround(ground, ground.gameObject, new Vector3(2, 0.5f), bramble);
		Assert.Equal(0.8f, bramble.Position.y, 3);
	}

	// Faith's base weapons follow the equipped nebula's group: Inyan and Timako swap in their own pair, others keep the default.
	[Theory]
	[InlineData(NebulaData.ENabulaGroup.Undefined, "BaseWeapon")]
	[InlineData(NebulaData.ENabulaGroup.Inyan, "InyanBaseGroundWeapon")]
	[InlineData(NebulaData.ENabulaGroup.Timako, "Nebula3BaseGroundWeapon")]
	[InlineData(NebulaData.ENabulaGroup.Suwata, "BaseWeapon")]
	public void FaithBaseWeaponFollowsEquippedNebula(NebulaData.ENabulaGroup group, string weapon)
	{
		Resources.Register("Nebula/F", Set(Fill(ScriptableObject.CreateInstance<NebulaData>()), "ID", 21, "Aegis", EAegisType.Faith, "Group", group));
		var data = GameDataManager.Singleton.CurrentData;
		data.SelectedAegis = EAegisType.Faith;
		data.EquipNebula(EAegisType.Faith, 21);
		m_level.StartLevel();
		var aegis = m_level.m_player.CurrentAegis;
		Assert.Equal(weapon, aegis.BaseWeapon.name);
		Assert.Equal(weapon == "BaseWeapon" ? "BaseAirWeapon" : weapon.Replace("Ground", "Air"), aegis.BaseAirWeapon.name);
		foreach (var w in aegis.GetComponentsInChildren<FaithBaseWeapon>(true))
			Assert.Equal(w == aegis.BaseWeapon || w == aegis.BaseAirWeapon, w.gameObject.activeSelf);
	}

	// A PlayMaker cutscene state whose player needs Bravery while Faith is held: the player changes aegis, then the
	// cutscene plays, ends its state and its pause.
	[Fact]
	public void CutsceneWaitsForTheNeededAegisThenPlays()
	{
		GameDataManager.Singleton.CurrentData.SelectedAegis = EAegisType.Faith;
		m_level.StartLevel();
		var player = m_level.m_player;
		var go = new GameObject("Cutscene");
		go.SetActive(false);
		var fsm = Add<PlayMakerFSM>(go);
		fsm.Fsm.AddState("Cutscene", new Pankapu.Playmaker.CutScene { Cutscene = Add<CinemaDirector.Cutscene>(go, "Duration", 0.5f), CameraEndInfoEnabled = false,
			TargetedActors = new[] { new Pankapu.Playmaker.CutScene.TargetedActorInfo { Actor = player, AegisNeeded = EAegisType.Bravery } } }).AddTransition("FINISHED", "After");
		fsm.Fsm.AddState("After");
		go.SetActive(true);
		PlayTests.Steps(120);
		Assert.Equal(EAegisType.Bravery, player.CurrentAegisType);
		Assert.Equal("After", fsm.ActiveStateName);
		Assert.Equal(EPauseType.None, GameManager.Singleton.PauseEnabled);
		Assert.Empty(Simulation.Exceptions);
	}

	// An enemy's body touching the player after the player's sword hit it: the contact hit carries no weapon, so the
	// sword does not take it for its own hit and grant its combo's action point gain.
	[Fact]
	public void ContactHitAfterSwordHitCarriesNoWeapon()
	{
		m_level.StartLevel(p =>
		{
			((HittingWeapon)p.GetComponent<Player>().AegisCollection[0].BaseWeapon).Combos.Items[0].ActionPointsGainOnHit = 10;
			p.Find("Body").GetComponent<Spine.Unity.SkeletonAnimation>().skeletonDataAsset.GetSkeletonData(true).AddAnimation("OK_attack_01", 0.4f,
				new[] { new Spine.Event(0.1f, new Spine.EventData("colliderActive")), new Spine.Event(0.3f, new Spine.EventData("colliderInactive")) });
		});
		var player = m_level.m_player;
		var enemy = WorldTests.Upaki(-3);
		WorldTests.Wake();
		PlayTests.Steps(2);
		player.Position = enemy.Position - new Vector3(1.5f, 1, 0);
		var hits = new System.Collections.Generic.List<(IGameElement, AbstractWeapon)>();
		EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Indicator,
			a => hits.Add((((LifePointsChangeEvent)a.Event).Target, ((LifePointsChangeEvent)a.Event).Weapon)));
		m_level.Change(EFeatureType.ActionPoints, EOperationType.Add, -50, EFeatureChangeReason.Undefined);
		PlayTests.Hold(KeyCode.X, 1);
		PlayTests.Steps(30);
		int points = player.CurrentActionPoints;
		enemy.Position = player.Position;
		PlayTests.Steps(2);
		Assert.Equal((enemy, player.CurrentAegis.BaseWeapon), hits[0]);
		Assert.Equal(((IGameElement)player, (AbstractWeapon)null), hits[hits.Count - 1]);
		Assert.Equal(275, player.CurrentLifePoints);
		Assert.Equal(points, player.CurrentActionPoints);
	}

	// An enemy's weapon hit (bounded for the player to at least 25 life points) within InvulnerabilityAfterHitDuration of
	// the first takes nothing; one after it takes its damages.
	[Fact]
	public void WeaponHitDuringInvulnerabilityTakesNothing()
	{
		m_level.StartLevel();
		var player = m_level.m_player;
		var enemy = WorldTests.Upaki(20);
		var weapon = Add<HittingWeapon>(enemy.gameObject, "Owner", enemy,
			"Combos", new HittingWeapon.ComboInfoList { Items = new[] { new HittingWeapon.ComboInfo { Damages = 25 } } });
		WorldTests.Wake();
		PlayTests.Steps(2);
		foreach (var (frames, life) in new[] { (0, 275), (30, 275), (40, 250) })
		{
			PlayTests.Steps(frames);
			weapon.Activate();
			weapon.Hit(EWeaponHitType.Actor, player, player.MainWeaponHitCollider.CurrentCollider, null, player.MainWeaponHitCollider, null);
			weapon.Desactivate();
			Assert.Equal(life, player.CurrentLifePoints);
		}
	}
}
