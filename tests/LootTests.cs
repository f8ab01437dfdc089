// Collectibles and quests: the catch rules of animyths, memoliths, mytholiths, nebulas and lutanite through the game's loots
// and catch actions, quests driven by cutscene items, and the data conditions that unlock memoliths and mytholiths.
using System;
using System.Linq;
using Pankapu;
using UnityEngine;
using static UnityEngine.SceneFile;
using static WorldTests;
using Xunit;

public class LootTests
{
	/// <summary>
	/// Each test builds its own world helper. W.Level builds a level and runs the given builder
	/// inside it, and W.m_player and W.Walk then drive that level's player.
	/// </summary>
	readonly WorldTests W = new WorldTests();
	/// <summary>
	/// This is a property, so it reads the current game data on every access; after NewGame or
	/// W.Level it shows the data those made, not an instance captured earlier.
	/// </summary>
	static GameDataManager.GameData Data => GameDataManager.Singleton.CurrentData;

	#region Builders (data assets and loots as a level holds them)
	// An actions list as the asset inspector fills it.
	class Actions : ActionDataList { public Actions(params IAbstractActionData[] data) { m_data = data; } }

	/// <summary>
	/// Sets the asset's fields by name and registers it under "Animyths/A" plus the ID (for example
	/// "Animyths/A3" for ID 3), which is where the game's lookups such as AnimythData.GetById and
	/// AnimythData.GetAll(chapter) find it.
	/// </summary>
	static AnimythData Animyth(int id, EAnimythType type = EAnimythType.Animyth, int chapter = 1, params IAbstractActionData[] actions)
	{
		var data = Set(ScriptableObject.CreateInstance<AnimythData>(), "ID", id, "Type", type, "Chapter", chapter, "Actions", new Actions(actions));
		Resources.Register("Animyths/A" + id, data);
		return data;
	}

	/// <summary>
	/// Builds an animyth loot at x with a box collider, a body child, an effect child and a
	/// floating component; the job test reads Body and FloatingObject to see the catch.
	/// </summary>
	static AnimythLoot SoulLocker(float x, AnimythData data)
	{
		var go = Obj("SoulLocker", x: x);
		var fx = Add<ParticleSystemController>(Obj("LootFX", go.transform), "ParticleSystems", new ParticleSystem[0]);
		fx.gameObject.SetActive(false);
		return Add<AnimythLoot>(go, "Collider", Box(go, 1, 1, 0.5f), "Data", data, "Body", Obj("Body", go.transform), "LootFX", fx, "FloatingObject", Add<FloatingObject>(go));
	}

	/// <summary>
	/// Picks the loot type from kind: "lutanite" and "nebula" get their own types, and any other
	/// kind, such as "fragment", falls through to a LutaniteFragmentLoot. All of them sit at x 20,
	/// and index becomes the loot's Index, or a nebula's LutaniteIndex.
	/// </summary>
	static Loot LevelLoot(string kind, int index)
	{
		var go = Obj(kind, x: 20);
		var box = Box(go, 1, 1, 0.5f);
		if (kind == "lutanite") return Add<LutaniteLoot>(go, "Collider", box, "Index", index);
		if (kind == "nebula")
			return Add<NebulaLoot>(go, "Collider", box, "NebulaGroup", NebulaData.ENabulaGroup.Suwata, "Body", Skeleton(go), "LutaniteIndex", index,
				"NearEmitter", Add<FMODUnity.StudioEventEmitter>(go), "LootEmitter", Add<FMODUnity.StudioEventEmitter>(go));
		var fx = Skeleton(go, ("Pop_rouge", 0.5f));
		fx.gameObject.SetActive(false);
		return Add<LutaniteFragmentLoot>(go, "Collider", box, "Index", index, "Body", Obj("Body", go.transform), "FX", fx, "Stele", Skeleton(go), "LootEmitter", Add<FMODUnity.StudioEventEmitter>(go));
	}

	/// <summary>
	/// Met once the variable is at least value. For example, IntAtLeast(2) on UpakiKills stays
	/// unmet after one Raise of 1 and is met after the second, as the memolith test checks.
	/// </summary>
	static DataCondition IntAtLeast(int value, string variable = "UpakiKills") =>
		new DataCondition { Type = DataCondition.EType.IntVariable, IntVar = variable, VarComparison = EComparisonType.HigherEqual, IntVarComparisonValue = value };

	// A mytholith (ID 7) unlocked by the given conditions; the game data manager wires it when the level's game manager wakes.
	static MytholithData Mytholith(params DataCondition[] conditions)
	{
		// The ID is fixed at 7, so every test checks CaughtMytholiths for 7, whatever conditions
		// it passes.
		var data = Set(ScriptableObject.CreateInstance<MytholithData>(), "ID", 7, "UnlockConditions", new DataConditionGroup { Conditions = conditions });
		Resources.Register("Mytholiths/M7", data);
		return data;
	}

	/// <summary>
	/// Runs the increment at once. Tests assert right after it, so any unlock it triggers must
	/// happen inside Start.
	/// </summary>
	static void Raise(string variable, int by) { new GameDataVarIncrementIntAction(variable, by).Start(); }

	/// <summary>
	/// Counts every event of the type from now on. The returned function reads the running count,
	/// so a test can take it before and after the actions it checks.
	/// </summary>
	static Func<int> Counter(EEventType type) { int n = 0; EventDispatcher.Singleton.addEventHandler(type, EventDispatcher.EPriority.Condition, a => n++); return () => n; }
	#endregion

	#region Job
	[Fact]
	public void Walking_into_an_animyth_records_it_runs_its_aegis_unlock_and_the_locker_goes_once_its_effect_ends()
	{
		AnimythLoot locker = null;
		// The animyth's only action unlocks the Ardour aegis. Its lock count is set to 1 below, so
		// the unlock shows as the count dropping to 0.
		var data = Animyth(3, EAnimythType.Animyth, 1, new UnlockAegisActionData { Aegis = EAegisType.Ardour });
		W.Level(() => locker = SoulLocker(6, data));
		var aegis = W.m_player.GetAegisByType(EAegisType.Ardour);
		aegis.LockCount = 1;
		Steps(30);
		// A walk of 4 stops short of the locker at x 6: nothing is caught yet and the body is
		// still shown. The walk of 6 below reaches it.
		W.Walk(4);
		Assert.False(GameDataManager.Singleton.HasCaughtAnimyth(3) || !locker.Body.activeSelf);
		W.Walk(6);
		Assert.True(GameDataManager.Singleton.HasCaughtAnimyth(3));
		Assert.Equal(0, aegis.LockCount);
		Assert.False(locker.Body.activeSelf || locker.FloatingObject.enabled);
		// The body and floating motion stop on the catch itself. The locker object stays active
		// until its effect ends, which the test expects within these 5 frames.
		Steps(5);
		Assert.False(locker.gameObject.activeSelf);
		Assert.Empty(Simulation.Exceptions);
	}
	#endregion

	#region Loot rules
	/// <summary>
	/// A loot counts as gone if it was caught before the level. Lutanites and fragments are also
	/// gone in a time trial even when not caught, while an uncaught animyth or nebula stays.
	/// </summary>
	[Theory]
	[InlineData("animyth", false, false, false)]
	[InlineData("animyth", true, false, true)]
	[InlineData("lutanite", true, false, true)]
	[InlineData("lutanite", false, true, true)]
	[InlineData("fragment", false, false, false)]
	[InlineData("fragment", true, false, true)]
	[InlineData("fragment", false, true, true)]
	[InlineData("nebula", false, false, false)]
	[InlineData("nebula", true, false, true)]
	public void A_loot_caught_before_or_in_a_time_trial_is_gone_when_the_level_starts(string kind, bool caught, bool timeTrial, bool gone)
	{
		var animyth = Animyth(3);
		NewGame();
		// One flag marks every kind as caught at once: animyth 3, the Suwata nebula group, and the
		// lutanite and fragment with index 2, which match LevelLoot(kind, 2).
		if (caught) { Data.CaughtAnimyths.Add(3); Data.CaughtNebulas.Add(NebulaData.ENabulaGroup.Suwata); Data.ChaptersData.AddLutanite(1, 1, 1, 2); Data.ChaptersData.AddLutaniteFragment(1, 1, 1, 2); }
		GameManager.TimeTrialEnabled = timeTrial;
		GameManager.TimeTrialInfo = new ChapterData.LevelData.TimeTrialData();
		Loot loot = null;
		W.Level(() => loot = kind == "animyth" ? SoulLocker(6, animyth) : LevelLoot(kind, 2));
		Steps(5);
		// A fragment stays in the scene, so it counts as gone when its collider is off or its body
		// is hidden. The other loots count as gone when destroyed (Unity's null test) or inactive.
		if (kind == "fragment") Assert.Equal(gone, !(loot.Collider.enabled && (loot as LutaniteFragmentLoot).Body.activeSelf));
		else Assert.Equal(gone, !loot || !loot.gameObject.activeSelf);
		Assert.Empty(Simulation.Exceptions);
	}

	/// <summary>
	/// A lutanite always adds 100 max life. A fragment adds 100 only when the count after its catch
	/// is a multiple of 4: from 3 to 4 and from 7 to 8 give 100, while from 0 to 1 and from 4 to 5
	/// give nothing.
	/// </summary>
	[Theory]
	[InlineData("lutanite", 0, 100)]
	[InlineData("fragment", 0, 0)]
	[InlineData("fragment", 3, 100)]
	[InlineData("fragment", 4, 0)]
	[InlineData("fragment", 7, 100)]
	public void A_lutanite_gives_100_max_life_and_a_fragment_only_when_it_makes_the_count_a_multiple_of_4_meeting_a_loot_condition(string kind, int fragmentsBefore, int gain)
	{
		NewGame();
		// These fragments go into chapter 2 while the scene is chapter 1. The rows with 3 and 7
		// still gain, so the multiple-of-4 rule counts fragments across chapters.
		for (int i = 0; i < fragmentsBefore; i++) Data.ChaptersData.AddLutaniteFragment(2, 1, 1, i);
		Loot loot = null;
		W.Level(() => loot = LevelLoot(kind, 5));
		Steps(60);
		int life = W.m_player.TotalLifePoints;
		// The loot condition is started before the catch, so it must be fulfilled by the
		// LootAction's Start itself.
		var condition = new LootCondition();
		condition.Start();
		Assert.False(condition.IsFulfilled);
		new LootAction(loot) { Looter = W.m_player }.Start();
		Assert.True(condition.IsFulfilled);
		// The life total is read only after 40 more frames, so the gain may arrive later than the
		// catch.
		Steps(40);
		Assert.Equal(life + gain, W.m_player.TotalLifePoints);
		Assert.True(kind == "lutanite" ? GameDataManager.Singleton.HasCaughtLutanite(1, 1, 1, 5) : GameDataManager.Singleton.HasCaughtLutaniteFragment(1, 1, 1, 5));
		Assert.False(loot.Collider.enabled);
		Assert.Empty(Simulation.Exceptions);
	}

	/// <summary>
	/// Bit i of filledArdourSlots means Ardour slot i already holds nebula 90+i, and ardourSlot is
	/// the first free slot, where 11 should land. For example, 0b0101 fills slots 0 and 2 with 90
	/// and 92, so 11 goes to slot 1 and slot 3 stays 0. With 0b1111 no slot is free, and -1 keeps
	/// 11 out of the expected array.
	/// </summary>
	[Theory]
	[InlineData(0b0000, 0)]
	[InlineData(0b0101, 1)]
	[InlineData(0b1111, -1)]
	public void A_caught_nebula_group_puts_each_of_its_nebulas_in_the_first_free_slot_of_its_aegis(int filledArdourSlots, int ardourSlot)
	{
		// Nebulas 11 and 12 belong to the Suwata group, for Ardour and Faith, and 13 belongs to
		// Inyan. Catching Suwata must therefore leave Bravery empty and put 12 in Faith's first
		// slot.
		foreach (var (id, aegis, group) in new[] { (11, EAegisType.Ardour, NebulaData.ENabulaGroup.Suwata), (12, EAegisType.Faith, NebulaData.ENabulaGroup.Suwata),
			(13, EAegisType.Bravery, NebulaData.ENabulaGroup.Inyan) })
			Resources.Register("Nebula/N" + id, Set(ScriptableObject.CreateInstance<NebulaData>(), "ID", id, "Aegis", aegis, "Group", group));
		W.Level();
		var expected = Enumerable.Range(0, 4).Select(i => (filledArdourSlots >> i & 1) == 1 ? 90 + i : i == ardourSlot ? 11 : 0).ToArray();
		// Only the pre-filled 90s (values above 11) are written. The expected 11 and the zeros are
		// left for the catch action to produce.
		for (int i = 0; i < 4; i++) if (expected[i] > 11) Data.SetNebulaAtSlot(EAegisType.Ardour, i, expected[i]);
		new NebulaCatchAction(NebulaData.ENabulaGroup.Suwata).Start();
		Assert.Equal(new[] { NebulaData.ENabulaGroup.Suwata }, Data.CaughtNebulas.ToArray());
		Assert.Equal(expected, Data.ArdourNebulaSlot);
		Assert.Equal(new[] { 12, 0, 0, 0 }, Data.FaithNebulaSlot);
		Assert.Equal(new int[4], Data.BraveryNebulaSlot);
	}
	#endregion

	#region Memoliths and mytholiths
	[Fact]
	public void A_memolith_unlocked_by_its_condition_shows_its_flash_pausing_the_game_until_it_fades_out_and_is_caught_once()
	{
		var visual = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
		// The memolith unlocks at UpakiKills of at least 2. The sprite is only compared by
		// identity against the display, so it needs no texture.
		var memolith = Set(ScriptableObject.CreateInstance<MemolithData>(), "ID", 4, "BookMenuVisual", visual, "UnlockConditions", new DataConditionGroup { Conditions = new[] { IntAtLeast(2) } });
		Resources.Register("Memoliths/M4", memolith);
		MemolithFlash flash = null;
		W.Level(() =>
		{
			var go = Obj("MemolithFlash");
			var container = Add<MemolithFlashContainer>(Obj("Container", go.transform));
			// The container starts inactive, and the test uses its active state as "the flash is
			// showing".
			container.gameObject.SetActive(false);
			flash = Add<MemolithFlash>(go, "Container", container, "ContainerAnimator", Add<Animator>(container.gameObject),
				"MemolithDisplay", Add<UnityEngine.UI.Image>(Obj("Display", go.transform)), "FadeInEmitter", Add<FMODUnity.StudioEventEmitter>(go, "Event", "event:/UI/MemolithFlash"));
		});
		var closed = Counter(EEventType.MemolithFlashClosed);
		Raise("UpakiKills", 1);
		Assert.False(flash.Container.gameObject.activeSelf || Data.CaughtMemoliths.Contains(4));
		Raise("UpakiKills", 1);
		Assert.Contains(4, Data.CaughtMemoliths);
		Assert.True(flash.Container.gameObject.activeSelf && flash.FadeInEmitter.IsPlaying());
		Assert.Same(visual, flash.MemolithDisplay.sprite);
		Assert.Equal(EPauseType.Memolith, GameManager.Singleton.PauseEnabled);
		// The fade in ends (its animation event); two seconds later the fade out starts, and its end lifts the pause.
		flash.Container.SendMessage("fadeInFinished");
		// With fadeInFinished sent by hand, the two-second wait before the fade out falls after
		// 115 frames and before 125 in this simulation.
		Steps(115);
		Assert.False(flash.ContainerAnimator.GetBool("out"));
		Steps(10);
		Assert.True(flash.ContainerAnimator.GetBool("out"));
		flash.Container.SendMessage("fadeOutFinished");
		Assert.False(GameManager.Singleton.IsPaused || flash.Container.gameObject.activeSelf);
		Assert.Equal(1, closed());
		// Caught again (a cutscene's catch): refused, no flash.
		var again = ActionPool<MemolithCatchAction>.GetAction();
		again.Memolith = memolith;
		again.Start();
		Assert.False(flash.Container.gameObject.activeSelf || GameManager.Singleton.IsPaused);
		Assert.Empty(Simulation.Exceptions);
	}

	[Fact]
	public void A_mytholith_unlocked_by_its_condition_is_caught_with_its_achievement_and_a_second_catch_is_refused()
	{
		// Met by a single raise. The later manual catch then tests that a second catch sends no
		// event and adds no duplicate.
		var mytholith = Mytholith(IntAtLeast(1));
		W.Level();
		var sent = Counter(EEventType.MytholithCatch);
		Raise("UpakiKills", 1);
		var again = ActionPool<MytholithCatchAction>.GetAction();
		again.Mytholith = mytholith;
		again.Start();
		Assert.Equal(1, sent());
		Assert.Equal(new[] { 7 }, Data.CaughtMytholiths.ToArray());
		// The achievement name carries the ID as three digits, so mytholith 7 maps to
		// "MYTHOLITH_007".
		Assert.True(Steamworks.SteamUserStats.GetAchievement("MYTHOLITH_007", out bool achieved) && achieved);
	}

	/// <summary>
	/// The base condition compares with 3. The variable is set before the level, so the check runs
	/// when the level wakes rather than on a change. For example, Lower with 2 holds (2 &lt; 3) and
	/// Lower with 3 does not.
	/// </summary>
	[Theory]
	[InlineData(EComparisonType.Equal, 3, true)]
	[InlineData(EComparisonType.Equal, 4, false)]
	[InlineData(EComparisonType.NotEqual, 3, false)]
	[InlineData(EComparisonType.Lower, 2, true)]
	[InlineData(EComparisonType.Lower, 3, false)]
	[InlineData(EComparisonType.LowerEqual, 3, true)]
	[InlineData(EComparisonType.Higher, 3, false)]
	[InlineData(EComparisonType.Higher, 4, true)]
	[InlineData(EComparisonType.HigherEqual, 2, false)]
	public void An_int_variable_condition_compares_the_variable_to_its_value(EComparisonType comparison, int variable, bool caught)
	{
		var condition = IntAtLeast(3);
		condition.VarComparison = comparison;
		Mytholith(condition);
		NewGame();
		Data.SetIntVariable("UpakiKills", variable);
		W.Level();
		Assert.Equal(caught, Data.CaughtMytholiths.Contains(7));
	}

	[Theory]
	[InlineData(DataCondition.EType.BoolVariable, 1, true)]
	[InlineData(DataCondition.EType.BoolVariable, 2, false)]
	[InlineData(DataCondition.EType.LevelStarted, 1, true)]
	[InlineData(DataCondition.EType.LevelStarted, 2, false)]
	[InlineData(DataCondition.EType.LevelEnded, 3, true)]
	[InlineData(DataCondition.EType.LevelEnded, 2, false)]
	[InlineData(DataCondition.EType.MudjinsCount, 1, true)]
	[InlineData(DataCondition.EType.MudjinsCount, 2, false)]
	[InlineData(DataCondition.EType.AnimythsCount, 1, true)]
	[InlineData(DataCondition.EType.AnimythsCount, 2, false)]
	public void Each_kind_of_data_condition_reads_its_own_game_data(DataCondition.EType type, int n, bool caught)
	{
		// The scene is chapter 1 level 1; level 3 was visited; chapter 1 has one mudjin; animyth 2 (of chapter 2) is caught.
		Animyth(1, EAnimythType.Forge);
		Animyth(2, EAnimythType.Animyth, 2);
		// Level is n and the bool is "Gate" plus n. Mudjins are counted in chapter n against at
		// least 2, and other counts against at least 1. Animyths are counted as forges for n = 1
		// and as plain animyths otherwise, so only the n = 1 rows (and the level 3 row) have
		// something to match.
		Mytholith(new DataCondition { Type = type, Chapter = type == DataCondition.EType.MudjinsCount ? n : 1, Level = n, BoolVar = "Gate" + n, BoolVarComparisonValue = true,
			VarComparison = EComparisonType.HigherEqual, IntVarComparisonValue = type == DataCondition.EType.MudjinsCount ? 2 : 1, AnimythType = n == 1 ? EAnimythType.Forge : EAnimythType.Animyth });
		NewGame();
		// Both gates must exist as bool variables for the set action and the condition to use
		// them. Gate2 is never set, so it stays false.
		foreach (var gate in new[] { "Gate1", "Gate2" }) GameDataVarList.Singleton.Items.Add(gate, new GameDataVarList.Var { Type = GameDataVarList.Var.EType.Bool });
		Data.VisitLevel(1, 3, 1);
		Data.CaughtAnimyths.Add(2);
		Data.ChaptersData.AddCaugthMudjin(1, 1, 1, 0);
		W.Level();
		// What the conditions listen to: a bool set, a forge caught, a mudjin caught in chapter 1.
		new GameDataVarSetBoolAction("Gate1", true).Start();
		new AnimythCatchAction(AnimythData.GetById(1)).Start();
		// The mudjin is stored before the count change action runs, so chapter 1 holds 2 when the
		// condition checks. Chapter 2 has none, which is why the n = 2 row fails. The
		// AnimythsCount n = 2 row fails because it counts chapter 1, while animyth 2 belongs to
		// chapter 2.
		Data.ChaptersData.AddCaugthMudjin(1, 1, 1, 1);
		new MudjinCountChangeAction { Modifier = 1, Chapter = 1, Operation = EOperationType.Add }.Start();
		Assert.Equal(caught, Data.CaughtMytholiths.Contains(7));
		Assert.Empty(Simulation.Exceptions);
	}

	[Theory]
	[InlineData(0, 0, false)]
	[InlineData(5, 0, false)]
	[InlineData(0, 5, false)]
	[InlineData(5, 5, true)]
	[InlineData(-1, -1, false)]
	public void A_condition_group_is_met_only_when_all_its_conditions_are_and_never_when_empty(int kills, int other, bool caught)
	{
		// A negative kills value selects an empty group. Its raises of -1 can't meet anything, and
		// an empty group must never be met.
		Mytholith(kills < 0 ? new DataCondition[0] : new[] { IntAtLeast(5), IntAtLeast(5, "Other") });
		NewGame();
		// "Other" is added to the variable list after NewGame so the second condition and Raise
		// have a variable to act on.
		GameDataVarList.Singleton.AddItem("Other");
		W.Level();
		Raise("Other", other);
		Raise("UpakiKills", kills);
		Assert.Equal(caught, Data.CaughtMytholiths.Contains(7));
	}

	// A chapter's memoliths and animyths come back in ID order, whatever order the assets load in.
	[Fact]
	public void A_chapters_memoliths_and_animyths_come_in_id_order()
	{
		// The assets register out of ID order (9, 2, 5), and the chapter 3 animyth must not appear
		// in chapter 2's list.
		foreach (var id in new[] { 9, 2, 5 })
		{
			Resources.Register("Memoliths/M" + id, Set(ScriptableObject.CreateInstance<MemolithData>(), "ID", id, "Chapter", 2));
			Animyth(id, chapter: 2);
		}
		Animyth(1, chapter: 3);
		Assert.Equal(new[] { 2, 5, 9 }, MemolithData.GetAll(2).Select(m => m.ID));
		Assert.Equal(new[] { 2, 5, 9 }, AnimythData.GetAll(2).Select(a => a.ID));
	}
	#endregion

	#region Quests from cutscenes
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void Cutscene_items_start_a_quest_complete_its_objective_and_end_it_with_its_reward_but_not_a_quest_never_started(bool withStart)
	{
		var key = Set(ScriptableObject.CreateInstance<KeyObjectData>(), "ID", 8);
		// Quest 5 has two objectives and rewards key object 8 when it ends.
		var quest = Set(Quest(5, new QuestData.Objective(), new QuestData.Objective()), "KeyObjectReward", new[] { key });
		CinemaDirector.Cutscene cutscene = null;
		W.Level(() =>
		{
			var go = Obj("Cutscene");
			// The cutscene lasts one second. Its items fire at 0.1 (start), 0.3 (objective 1) and
			// 0.5 (end).
			cutscene = Add<CinemaDirector.Cutscene>(go, "Duration", 1f);
			if (withStart) Add<CinemaDirector.QuestStart>(Obj("Start", go.transform), "Firetime", 0.1f, "Quest", quest);
			Add<CinemaDirector.QuestCompleteObjective>(Obj("Objective", go.transform), "Firetime", 0.3f, "Quest", quest, "Objective", 1);
			Add<CinemaDirector.QuestEnd>(Obj("End", go.transform), "Firetime", 0.5f, "Quest", quest);
		});
		cutscene.Play();
		// After 25 frames the objective item has fired and the end item has not. After 30 more,
		// the end has fired too. Without the start item, both later items must change nothing and
		// give no reward.
		Steps(25);
		Assert.Equal(withStart, Data.QuestHasBeenStarted(quest) && Data.QuestObjectiveHasBeenCompleted(quest, 1) && !Data.QuestObjectiveHasBeenCompleted(quest, 0));
		Steps(30);
		Assert.Equal(withStart, Data.QuestHasBeenCompleted(quest) && !Data.QuestHasBeenStarted(quest));
		Assert.Equal(withStart, Data.CaughtKeyObjects.Contains(8));
		Assert.Empty(Simulation.Exceptions);
	}
	#endregion
}
