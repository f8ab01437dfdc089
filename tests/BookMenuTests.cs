using System;
using System.Collections.Generic;
using System.Reflection;
using Pankapu;
using Pankapu.Helper;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static UnityEngine.SceneFile;
using Xunit;
using Dir = Pankapu.BookMenuMapPageMapChapter.Link.EDirection;

// The book menu's pages (inventory, map validation, quests, memoliths, mytholiths), the camera's forced modes and fades.
public class BookMenuTests
{
	public BookMenuTests()
	{
		GameRun.Restart();
		Resources.Register("GameDataVarsList", ScriptableObject.CreateInstance<GameDataVarList>());
		Asset<MainQuestOrder>("MainQuestOrder", "Order", new[] { Asset<QuestData>("Quests/Quest1", "ID", 1, "Objectives", new[] { new QuestData.Objective() }) });
		GameDataManager.Singleton.StartGame(0);
		BookMenu.FromSave = false;
		Add<MenuCursor>(Obj("MenuCursor"));
	}

	static GameDataManager.GameData Data { get { return GameDataManager.Singleton.CurrentData; } }

	static GameObject Obj(string name, Transform parent = null, bool active = true) { var go = new GameObject(name); go.SetActive(active); go.transform.SetParent(parent, false); return go; }

	// A data asset of the game's resources (loaded by the data classes from their folder).
	static T Asset<T>(string path, params object[] fields) where T : ScriptableObject { var a = Set(Fill(ScriptableObject.CreateInstance<T>()), fields); Resources.Register(path, a); return a; }

	static object LevelToLoad() { return typeof(Loading).GetField("s_levelToLoad", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }

	static Sprite NewSprite() { return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero); }
	static Image Img(GameObject parent, string name = "Image") { return Add<Image>(Obj(name, parent.transform)); }

	// The parts a scene gives a UI script: each empty sprite field its own sprite, each empty object (hidden) or plain UI
	// piece its own child.
	static readonly Type[] UiParts = { typeof(Text), typeof(Image), typeof(LocalizedUIText), typeof(FMODUnity.StudioEventEmitter) };
	static T Parts<T>(T c) where T : Component
	{
		foreach (var f in c.GetType().GetFields())
			if (f.GetValue(c) != null) continue;
			else if (f.FieldType == typeof(Sprite)) f.SetValue(c, NewSprite());
			else if (f.FieldType == typeof(GameObject)) f.SetValue(c, Obj(f.Name, c.transform, false));
			else if (Array.IndexOf(UiParts, f.FieldType) >= 0) f.SetValue(c, Fill(Obj(f.Name, c.transform).AddComponent(f.FieldType)));
		return c;
	}

	// A grid list as the book's pages hold it: `count` tiles in `cols` columns (each with its background and content
	// images), under the page's object.
	static TList Grid<TList, TItem>(Transform page, int count, int cols, params object[] fields) where TList : MenuContainer where TItem : MenuElement
	{
		var go = Obj(typeof(TList).Name, page, false);
		var items = new MenuElement[count];
		for (int i = 0; i < count; i++)
		{
			var tile = Obj("Item" + i, go.transform);
			items[i] = Add<TItem>(tile, "Background", Img(tile, "Background"), "Content", Img(tile, "Content"));
			if (items[i] is BookMenuInventoryPageWeaponListItem weapon) weapon.Display = Img(tile, "Display");
			if (items[i] is BookMenuQuestsObjectsListItem keyObject) keyObject.Display = Img(tile, "Display");
		}
		var list = Set(Add<TList>(go, "Childs", new MenuContainer.ChildsArray { Cols = cols, Rows = (count + cols - 1) / cols, Items = items }), fields);
		go.SetActive(true);
		return list;
	}

	// A nebula catch equips each of the group's nebulas in the first empty slot of its aegis (through the equip
	// action); when all four slots are taken it is not equipped.
	[Theory]
	[InlineData(0, 0)]
	[InlineData(2, 2)]
	[InlineData(4, -1)]
	public void Nebula_catch_equips_in_the_first_empty_slot(int filled, int expectedSlot)
	{
		var brave = Asset<NebulaData>("Nebula/N1", "ID", 11, "Aegis", EAegisType.Bravery, "Group", NebulaData.ENabulaGroup.Inyan);
		Asset<NebulaData>("Nebula/N2", "ID", 12, "Aegis", EAegisType.Ardour, "Group", NebulaData.ENabulaGroup.Inyan);
		Asset<NebulaData>("Nebula/N3", "ID", 13, "Aegis", EAegisType.Bravery, "Group", NebulaData.ENabulaGroup.Suwata);
		for (int i = 0; i < filled; i++) Data.SetNebulaAtSlot(EAegisType.Bravery, i, 90 + i);
		var equipped = new List<int>();
		GameDataManager.Singleton.AddListeners();
		EventDispatcher.Singleton.addEventHandler(EEventType.NebulaEquipSlot, EventDispatcher.EPriority.Display, a => equipped.Add(((NebulaEquipSlotEvent)a.Event).Nebula.ID));
		new NebulaCatchAction(NebulaData.ENabulaGroup.Inyan).Start();
		Assert.Contains(NebulaData.ENabulaGroup.Inyan, Data.CaughtNebulas);
		Assert.Equal(12, Data.GetNebulaAtSlot(EAegisType.Ardour, 0));
		for (int i = 0; i < 4; i++)
			Assert.Equal(i == expectedSlot ? brave.ID : i < filled ? 90 + i : 0, Data.GetNebulaAtSlot(EAegisType.Bravery, i));
		Assert.Equal(expectedSlot < 0 ? new[] { 12 } : new[] { 11, 12 }, equipped.ToArray());
	}

	// The inventory's weapon list shows, for the chosen aegis, the caught nebulas of that aegis only: one tile each
	// and the matching slots lit in order; the other slots are hidden.
	[Theory]
	[InlineData(EAegisType.Bravery, new[] { 1, 4 })]
	[InlineData(EAegisType.Ardour, new[] { 2 })]
	[InlineData(EAegisType.Faith, new int[0])]
	public void Inventory_lists_the_caught_nebulas_of_the_chosen_aegis(EAegisType aegis, int[] expected)
	{
		var visuals = new Dictionary<int, Sprite>();
		void Nebula(int id, EAegisType a, NebulaData.ENabulaGroup g) { Asset<NebulaData>("Nebula/N" + id, "ID", id, "Aegis", a, "Group", g, "BookMenuVisual", visuals[id] = NewSprite()); }
		Nebula(1, EAegisType.Bravery, NebulaData.ENabulaGroup.Suwata);
		Nebula(2, EAegisType.Ardour, NebulaData.ENabulaGroup.Suwata);
		Nebula(3, EAegisType.Bravery, NebulaData.ENabulaGroup.Inyan);
		Nebula(4, EAegisType.Bravery, NebulaData.ENabulaGroup.Timako);
		Data.CaughtNebulas.Add(NebulaData.ENabulaGroup.Suwata);
		Data.CaughtNebulas.Add(NebulaData.ENabulaGroup.Timako);
		var list = Grid<BookMenuInventoryPageWeaponList, BookMenuInventoryPageWeaponListItem>(null, 4, 4);
		list.Slots = Array.ConvertAll(new int[4], i => Img(list.gameObject, "Slot"));
		list.Aegis = aegis;
		Assert.Equal(expected.Length, list.Content.Length);
		for (int i = 0; i < 4; i++)
		{
			Assert.Equal(i < expected.Length, list.Slots[i].enabled);
			if (i < expected.Length) Assert.Same(visuals[expected[i]], list.Slots[i].sprite);
			Assert.Equal(i < expected.Length, list.Childs[i].gameObject.activeSelf);
		}
	}

	// Opened on a mytholith, the page turns to the tab of the mytholith's kind (place, enemy, character, other) and
	// selects it in that tab's list.
	[Theory]
	[InlineData(MytholithData.EType.Place, 0)]
	[InlineData(MytholithData.EType.Enemy, 1)]
	[InlineData(MytholithData.EType.Character, 2)]
	[InlineData(MytholithData.EType.Other, 3)]
	public void Mytholith_page_opens_on_the_tab_of_the_given_kind(MytholithData.EType type, int tab)
	{
		var types = new[] { MytholithData.EType.Place, MytholithData.EType.Enemy, MytholithData.EType.Character, MytholithData.EType.Other };
		var lists = new MenuElement[4];
		MytholithData shown = null;
		for (int i = 0; i < 4; i++)
		{
			var order = new List<MytholithData>();
			for (int id = 1; id <= 3; id++) order.Add(Asset<MytholithData>("Mytholiths/M" + i + id, "ID", 10 * i + id, "Type", types[i]));
			if (types[i] == type) shown = order[2];
			Asset<MytholithOrderData>("Mytholiths/Order" + i, "MytholithType", types[i], "Order", order);
			lists[i] = Grid<BookMenuMytholithsPageList, BookMenuMytholithsPageListItem>(null, 2, 2, "MytholithType", types[i]);
		}
		var go = Obj("MytholithsPage", active: false);
		var container = Add<MenuContainer>(Obj("Tabs", go.transform), "Childs", new MenuContainer.ChildsArray { Cols = 4, Items = lists });
		var page = Add<BookMenuMytholithsPage>(go, "Container", container);
		go.SetActive(true);
		page.Parameters = new Dictionary<string, object> { { "data", shown } };
		page.InitializeData();
		Assert.Same(lists[tab], container.SelectedChild);
		Assert.Same(shown, ((BookMenuMytholithsPageList)lists[tab]).SelectedContent);
		Assert.Empty(Simulation.Exceptions);
	}

	// A mytholith list shows its kind's mytholiths in the order asset's order: caught ones with their thumbnail,
	// the others as a plain dark tile.
	[Fact]
	public void Mytholith_list_shows_caught_thumbnails_and_hides_the_others()
	{
		const int caughtId = 2;
		var thumbs = new Sprite[3];
		var order = new List<MytholithData>();
		for (int id = 2; id >= 0; id--) order.Add(Asset<MytholithData>("Mytholiths/M" + id, "ID", id, "Type", MytholithData.EType.Enemy, "BookMenuThumb", thumbs[id] = NewSprite()));
		Asset<MytholithOrderData>("Mytholiths/Order", "MytholithType", MytholithData.EType.Enemy, "Order", order);
		Data.CaughtMytholiths.Add(caughtId);
		var list = Grid<BookMenuMytholithsPageList, BookMenuMytholithsPageListItem>(null, 4, 4, "MytholithType", MytholithData.EType.Enemy);
		list.InitializeData();
		for (int i = 0; i < 3; i++)
		{
			var item = (BookMenuMytholithsPageListItem)list.Childs[i];
			Assert.Same(order[i], item.Data);
			Assert.Same(order[i].ID == caughtId ? thumbs[caughtId] : null, item.Content.sprite);
			Assert.Equal(order[i].ID == caughtId ? item.UnselectedColor : item.NoDataColor, item.Content.color);
		}
		Assert.False(list.Childs[3].gameObject.activeSelf);
	}

	// The memolith page's chapter entry (named ..NN) picks arc NN: its memoliths fill the list, and the arc's player
	// is offered only once every memolith of the arc is caught (else a warning shows and validate goes to the list).
	[Theory]
	[InlineData(new[] { 21, 22 }, true)]
	[InlineData(new[] { 21 }, false)]
	[InlineData(new[] { 11, 12 }, false)]
	public void Memolith_arc_player_needs_every_memolith_of_the_arc(int[] caught, bool playable)
	{
		var arcs = new MemolithArcData[3];
		for (int a = 1; a <= 2; a++)
		{
			var order = new[] { Asset<MemolithData>("Memoliths/M" + a + "1", "ID", 10 * a + 1), Asset<MemolithData>("Memoliths/M" + a + "2", "ID", 10 * a + 2) };
			arcs[a] = Asset<MemolithArcData>("Memoliths/Arc" + a, "Index", a, "Order", order, "BookMenuVisual", NewSprite());
		}
		foreach (var id in caught) Data.CaughtMemoliths.Add(id);
		var go = Obj("MemolithsPage", active: false);
		var chapters = Add<MenuContainer>(Obj("Chapters", go.transform), "Childs", new MenuContainer.ChildsArray { Items = new MenuElement[] { Add<MenuElement>(Obj("Chapter02", go.transform)) } });
		var player = Add<MenuElement>(Obj("Player", go.transform));
		var right = Add<MenuContainer>(Obj("Right", go.transform), "Childs", new MenuContainer.ChildsArray { Items = new[] { player } });
		var list = Grid<BookMenuMemolithsPageList, BookMenuMemolithsPageListItem>(go.transform, 2, 2, "FullscreenImage", Add<BookMenuMemolithDisplay>(Obj("Fullscreen", go.transform, false)));
		var page = Add<BookMenuMemolithsPage>(go, "ChapterList", chapters, "RightContainer", right, "MemolithList", list, "Player", player,
			"PlayerImage", Img(go), "PlayerWarning", Obj("Warning", go.transform));
		go.SetActive(true);
		page.Initialize();
		Assert.Same(arcs[2], list.MemolithArc);
		Assert.Same(arcs[2].Order[1], ((BookMenuMemolithsPageListItem)list.Childs[1]).Data);
		Assert.Equal(!playable, page.PlayerWarning.activeSelf);
		Assert.Same(playable ? arcs[2].BookMenuVisual : null, page.PlayerImage.sprite);
		Simulation.Step();
		Input.SetKey(KeyCode.Return, true);
		Simulation.Step();
		Assert.Equal(playable, right.HasFocus);
		Assert.Equal(!playable, list.HasFocus);
		Assert.Empty(Simulation.Exceptions);
	}

	// The quest page focuses what can be browsed: the objectives (child 0) for a main quest with several free
	// objectives and no key object, the key objects (child 1) when there is no objective choice, the page itself when
	// there are both, nothing when there is neither. Closing the page gives back the cancel buttons it took.
	[Theory]
	[InlineData(false, 1, false, -1)]
	[InlineData(false, 2, false, 0)]
	[InlineData(true, 2, true, 1)]
	[InlineData(true, 2, false, -1)]
	[InlineData(true, 0, false, 1)]
	public void Quest_page_focuses_what_can_be_browsed_and_gives_cancel_back(bool keyObject, int objectives, bool sequenced, int focused)
	{
		var quest = QuestData.GetQuestById(1);
		quest.Objectives = Array.ConvertAll(new int[objectives], i => new QuestData.Objective());
		quest.SequencedObjectives = sequenced;
		if (objectives == 0) Data.StartedQuests.Clear();
		if (keyObject) Data.CaughtKeyObjects.Add(Asset<KeyObjectData>("KeyObjects/K5", "ID", 5).ID);
		var go = Obj("QuestsPage", active: false);
		var objectivesList = Add<MenuContainer>(Obj("Objectives", go.transform), "Childs", new MenuContainer.ChildsArray { Items = new[] { Add<MenuElement>(Obj("Objective", go.transform)) } });
		var description = Add<BookMenuQuestsObjectDescription>(Obj("Description", go.transform), "Description", Add<Text>(Obj("Text", go.transform)), "Title",
			Add<LocalizedUIText>(Obj("Title", go.transform), "Localization", new LocalizationInfo { Group = new LocalizationGroup(), Key = "" }, "Text", Add<Text>(Obj("TitleText", go.transform))));
		var objects = Grid<BookMenuQuestsObjectsList, BookMenuQuestsObjectsListItem>(go.transform, 2, 2, "Description", description);
		var container = Add<MenuContainer>(Obj("Container", go.transform), "Childs", new MenuContainer.ChildsArray { Cols = 2, Items = new MenuElement[] { objectivesList, objects } });
		var page = Add<BookMenuQuestsPage>(go, "Container", container, "ObjectsList", objects);
		go.SetActive(true);
		page.InitializeData();
		page.Initialize();
		Assert.Same(focused < 0 ? null : container.Childs[focused], container.FocusedChild);
		Assert.Equal(keyObject || focused >= 0, container.HasFocus);
		Assert.Equal(keyObject, objects.Childs[0].gameObject.activeSelf);
		Assert.Equal(focused == 1, description.gameObject.activeSelf);
		page.Uninitialize();
		Assert.Equal(0, objectivesList.DisableCancelButtonCount);
		Assert.Equal(0, objects.DisableCancelButtonCount);
		// Opened again once the quest's objectives have changed between sequenced and free.
		quest.SequencedObjectives = !sequenced;
		page.Initialize();
		page.Uninitialize();
		Assert.Equal(0, objectivesList.DisableCancelButtonCount);
		Assert.Equal(0, objects.DisableCancelButtonCount);
		Assert.Empty(Simulation.Exceptions);
	}

	// The map's launch dialog offers Play for chapters 1-2, and for later chapters only when the second episode is
	// owned (else Buy, which does nothing while the store overlay is off); validating Play loads the level's first part.
	[Theory]
	[InlineData(1, false, "C01_L02_P01")]
	[InlineData(3, false, null)]
	[InlineData(3, true, "C03_L02_P01")]
	public void Level_validation_offers_play_or_buy_by_chapter_and_ownership(int chapter, bool owned, string loaded)
	{
		Steamworks.SteamApps.SetOwnedForTest(new Steamworks.AppId_t(522750), owned);
		Asset<ChapterData>("Chapters/Chapter", "Chapter", chapter, "Levels", new[] { new ChapterData.LevelData(), new ChapterData.LevelData(), new ChapterData.LevelData() });
		SceneManager.RegisterScene("Loading", s => { });
		var validation = Set(LaunchDialog(null), "Chapter", chapter, "Level", 2, "Part", 1);
		var buttons = validation.Childs.Items;
		var go = validation.gameObject;
		go.SetActive(true);
		Assert.Equal(loaded != null, buttons[0].gameObject.activeSelf);
		Assert.Equal(loaded == null, buttons[1].gameObject.activeSelf);
		Assert.Same(buttons[loaded != null ? 0 : 1], validation.SelectedChild);
		Simulation.Step();
		Input.SetKey(KeyCode.Return, true);
		Simulation.Step();
		Assert.Equal(loaded, LevelToLoad());
		if (loaded == null) Assert.True(go.activeSelf);
		Assert.Empty(Simulation.Exceptions);
	}

	// The map's launch dialog (hidden): Play, Buy and TimeTrial buttons.
	static BookMenuMapPageMapValidation LaunchDialog(Transform parent)
	{
		var go = Obj("Validation", parent, false);
		MenuElement Button(string name) => Add<MenuElement>(Obj(name, go.transform));
		var buttons = new[] { Button("Play"), Button("Buy"), Button("TimeTrial") };
		return Parts(Add<BookMenuMapPageMapValidation>(go, "Childs", new MenuContainer.ChildsArray { Rows = 3, Items = buttons }, "ButtonsGroup", Obj("Buttons", go.transform).AddComponent<RectTransform>(),
			"PlayButton", buttons[0].gameObject, "BuyButton", buttons[1].gameObject));
	}

	// The view the camera takes: a forced mode (the forced-mode action) beats the zones' modes, of which the last added
	// wins; dropping them falls back in turn to the earlier zone's mode, then to following the player.
	[Fact]
	public void Forced_mode_beats_zone_modes_and_each_drop_falls_back()
	{
		var (cam, player) = SceneryTests.Level();
		Simulation.Steps(40);
		var zones = new[] { Add<CameraZone>(Obj("ZoneA", active: false)), Add<CameraZone>(Obj("ZoneB", active: false)) };
		cam.AddCameraTypeModifier(GameCamera.ECameraType.Fixed, null, new Vector2(3, 4), zones[0]);
		cam.AddCameraTypeModifier(GameCamera.ECameraType.Fixed, null, new Vector2(-3, 2), zones[1]);
		new CameraForcedModeAction { Target = cam, Mode = GameCamera.ECameraType.Fixed, CameraPosition = new Vector2(8, 1) }.Start();
		var seen = new List<Vector2>();
		void Settle() { Simulation.Steps(150); seen.Add(new Vector2(Mathf.Round(cam.Position.x * 10) / 10, Mathf.Round(cam.Position.y * 10) / 10)); }
		Settle();
		cam.ForcedModeEnabled = false;
		Settle();
		cam.RemoveCameraTypeModifier(zones[1]);
		Settle();
		cam.RemoveCameraTypeModifier(zones[0]);
		Settle();
		Assert.Equal(new[] { new Vector2(8, 1), new Vector2(-3, 2), new Vector2(3, 4), new Vector2(0, 1) }, seen);
		Assert.Empty(Simulation.Exceptions);
	}

	// The screen fade: a level's end fades to black in half a second and, once black, changes level (once); a level's
	// start fades back in without changing level; an outside cutscene's fade-out loads that cutscene instead.
	[Theory]
	[InlineData(EEventType.LevelEnd, 0f, 1f, 1, null)]
	[InlineData(EEventType.LevelStart, 1f, 0f, 0, null)]
	[InlineData(EEventType.ExternalCutsceneStart, 0f, 1f, 0, "Cutscene01")]
	public void Fade_reaches_its_end_and_raises_what_the_game_waits_for(EEventType start, float from, float to, int levelChanges, string cutscene)
	{
		Camera view = null;
		if (cutscene != null)
		{
			// In a level (its camera's level start over): the cutscene turns the level's cameras off.
			view = SceneryTests.Level().cam.Camera;
			Simulation.Steps(40);
		}
		var go = Obj("Fade", active: false);
		go.AddComponent<Image>();
		var fade = Add<CameraFade>(go);
		go.SetActive(true);
		fade.FadeValue = from;
		SceneManager.RegisterScene("Loading", s => { });
		Simulation.Step();
		int changes = 0;
		EventDispatcher.Singleton.addEventHandler(EEventType.LevelChange, EventDispatcher.EPriority.Indicator, a => changes++);
		EventDispatcher.Singleton.Dispatch(start == EEventType.LevelEnd ? new LevelEndEvent() : start == EEventType.LevelStart ? new LevelStartEvent() : (AbstractEvent)new ExternalCutsceneStartEvent { Scene = cutscene });
		Simulation.Steps(15, 1f / 60f);
		Assert.InRange(fade.FadeValue, 0.4f, 0.6f);
		Assert.Equal(0, changes);
		Simulation.Steps(30, 1f / 60f);
		Assert.Equal(to, fade.FadeValue);
		Assert.False(fade.IsFading);
		Assert.Equal(levelChanges, changes);
		Assert.Equal(cutscene, LevelToLoad());
		if (cutscene == null) return;
		Assert.False(view.enabled);
		// The cutscene's comic starts: the black overlay goes so that it shows.
		Add<Opertoon.Panoply.PanoplyController>(Obj("Comic"));
		Simulation.Step();
		Assert.Equal(0f, fade.FadeValue);
		Assert.Empty(Simulation.Exceptions);
	}

	// A level's start during the fade to black fades back in, and the screen turning clear changes no level.
	[Fact]
	public void Fade_in_during_a_fade_out_changes_no_level()
	{
		var go = Obj("Fade", active: false);
		go.AddComponent<Image>();
		var fade = Add<CameraFade>(go);
		go.SetActive(true);
		fade.FadeValue = 0f;
		SceneManager.RegisterScene("Loading", s => { });
		Simulation.Step();
		int changes = 0;
		EventDispatcher.Singleton.addEventHandler(EEventType.LevelChange, EventDispatcher.EPriority.Indicator, a => changes++);
		EventDispatcher.Singleton.Dispatch(new LevelEndEvent());
		Simulation.Steps(15, 1f / 60f);
		EventDispatcher.Singleton.Dispatch(new LevelStartEvent());
		Simulation.Steps(45, 1f / 60f);
		Assert.Equal(0f, fade.FadeValue);
		Assert.False(fade.IsFading);
		Assert.Equal(0, changes);
		Assert.Null(LevelToLoad());
		Assert.Empty(Simulation.Exceptions);
	}

	// The map page: chapters 1 and 2, each of nodes ('L' level n, 'W' waypoint, 'C' the way to chapter n) at their
	// places, joined by straight links (node a, node b, the direction leaving a, the one leaving b).
	static BookMenuMapPage MapPage()
	{
		var go = Obj("MapPage", active: false);
		var map = Parts(Add<BookMenuMapPageMap>(Obj("Map", go.transform), "ChapterTransition", Add<BookMenuMapChapterTransition>(Obj("Transition", go.transform, false))));
		map.Chapters = new[] {
			MapChapter(map, 1, new[] { ('L', 0, 0f, 0f), ('W', 0, 40f, 0f), ('L', 1, 80f, 0f), ('L', 2, -30f, -30f), ('L', 3, 0f, 40f), ('C', 2, -40f, 0f) },
				(0, 1, Dir.Right, Dir.Left), (1, 2, Dir.Right, Dir.Left), (0, 3, Dir.BottomLeft, Dir.TopRight), (0, 4, Dir.Top, Dir.Bottom), (0, 5, Dir.Left, Dir.Right)),
			MapChapter(map, 2, new[] { ('C', 1, -40f, 0f), ('L', 0, 0f, 0f) }, (0, 1, Dir.Right, Dir.Left)) };
		return Add<BookMenuMapPage>(go, "Map", map);
	}

	static BookMenuMapPageMapChapter MapChapter(BookMenuMapPageMap map, int number, (char kind, int n, float x, float y)[] nodes, params (int a, int b, Dir da, Dir db)[] links)
	{
		Asset<ChapterData>("Chapters/C" + number, "Chapter", number, "Levels", Array.ConvertAll(new int[4], i => new ChapterData.LevelData()));
		var go = Obj("Chapter" + number, map.transform, false);
		var background = Add<RawImage>(Obj("Background", go.transform));
		background.texture = new Texture2D(100, 100);
		var content = Obj("Content", go.transform).AddComponent<RectTransform>();
		var cursor = Obj("Cursor", Obj("Cursors", go.transform).AddComponent<RectTransform>()).AddComponent<RectTransform>();
		var chapter = Parts(Add<BookMenuMapPageMapChapter>(go, "Map", map, "Background", background, "Content", content, "CursorContainer", cursor.parent,
			"Cursor", Add<BookMenuMapPageMapCursor>(cursor.gameObject, "Map", map, "Transform", cursor), "Validation", LaunchDialog(go.transform), "LevelInfo", LevelInfo(go.transform)));
		chapter.Zoom = 2;
		foreach (var (kind, n, x, y) in nodes)
		{
			var node = Obj(kind + n.ToString(), content).AddComponent<RectTransform>();
			node.anchoredPosition = new Vector2(x, y);
			chapter.Nodes.Add(Add<BookMenuMapPageMapNode>(node.gameObject, "Chapter", kind == 'C' ? n : number, "Level", kind == 'L' ? n : -1, "LinkedToLevel", kind == 'L',
				"TransitionToChapter", kind == 'C', "Renderer", Img(node.gameObject), "Glow", Img(node.gameObject), "MainQuest", Obj("Quest", node, false), "SecondaryQuest", Img(node.gameObject).gameObject));
		}
		foreach (var (a, b, da, db) in links)
		{
			var line = Add<BookMenuMapPageMapLevelLink>(Obj("Link", content));
			line.StartPoint = chapter.Nodes[a].transform.localPosition;
			line.EndPoint = chapter.Nodes[b].transform.localPosition;
			line.ControlPoint = (line.StartPoint + line.EndPoint) / 2;
			chapter.Links.Add(new BookMenuMapPageMapChapter.Link(chapter.Nodes[a], chapter.Nodes[b], da, db) { LinkRenderer = line });
		}
		return chapter;
	}

	static BookMenuMapLevelInfo LevelInfo(Transform parent)
	{
		var go = Obj("LevelInfo", parent, false);
		return Parts(Add<BookMenuMapLevelInfo>(go, "MioSplinter", Asset<KeyObjectData>("KeyObjects/Mio", "ID", 7), "Objects", Array.ConvertAll(new int[5], i => Img(go, "Object"))));
	}

	static void Unlock(int chapter, int level, bool newly = false) { Data.UnlockLevel(chapter, level); if (!newly) Data.ClearNewlyUnlocked(chapter, level); }

	// Opening the map draws a link once two levels across its ends are unlocked (a waypoint stands for the levels
	// beyond it): one to a newly unlocked level is drawn in by an animation (at once when the book is opened from a
	// save), and the level is no longer new; a link to a locked level stays undrawn and the waypoint unreachable.
	[Theory]
	[InlineData(false, false, false, 0f)]
	[InlineData(true, false, false, 1f)]
	[InlineData(true, true, false, 0f)]
	[InlineData(true, true, true, 1f)]
	public void Map_draws_the_links_to_unlocked_levels(bool unlocked, bool newly, bool fromSave, float drawnAtOpen)
	{
		BookMenu.FromSave = fromSave;
		Unlock(1, 0);
		if (unlocked) Unlock(1, 1, newly);
		var page = MapPage();
		var chapter = page.Map.Chapters[0];
		var lines = chapter.Links.GetRange(0, 2).ConvertAll(l => l.LinkRenderer);
		page.gameObject.SetActive(true);
		page.InitializeData();
		Assert.All(lines, l => Assert.Equal(drawnAtOpen, l.LineProgress));
		Assert.Equal(unlocked, chapter.Nodes[1].Reachable);
		Assert.False(Data.IsNewlyUnlocked(1, 1));
		page.Initialize();
		Simulation.Steps(90, 1f / 30f);
		Assert.All(lines, l => Assert.Equal(unlocked ? 1f : 0f, l.LineProgress));
		Assert.Equal(unlocked ? Color.white : new Color(.84f, .76f, .56f, 1), chapter.Nodes[1].Renderer.color);
		Assert.Empty(Simulation.Exceptions);
	}

	// Two waypoints in a row each stand for the levels beyond the other: the map opens (no endless walk between them)
	// and draws the whole way between two unlocked levels.
	[Fact]
	public void Map_draws_a_way_through_two_waypoints_in_a_row()
	{
		Unlock(1, 0); Unlock(1, 1);
		var go = Obj("MapPage", active: false);
		var map = Parts(Add<BookMenuMapPageMap>(Obj("Map", go.transform), "ChapterTransition", Add<BookMenuMapChapterTransition>(Obj("Transition", go.transform, false))));
		map.Chapters = new[] { MapChapter(map, 1, new[] { ('L', 0, 0f, 0f), ('W', 0, 40f, 0f), ('W', 1, 80f, 0f), ('L', 1, 120f, 0f) },
			(0, 1, Dir.Right, Dir.Left), (1, 2, Dir.Right, Dir.Left), (2, 3, Dir.Right, Dir.Left)) };
		var page = Add<BookMenuMapPage>(go, "Map", map);
		go.SetActive(true);
		page.InitializeData();
		Assert.All(map.Chapters[0].Links, l => Assert.Equal(1f, l.LinkRenderer.LineProgress));
		Assert.True(map.Chapters[0].Nodes[2].Reachable);
		Assert.Empty(Simulation.Exceptions);
	}

	// The map's cursor walks along the link the stick points to (a diagonal when there is no straight one) to a
	// reachable node and shows that level's info (none on a waypoint); a locked level can't be reached; the way to
	// another chapter switches to it, next to its way back. Validate on a level opens the level's launch dialog.
	[Theory]
	[InlineData(KeyCode.RightArrow, 1, "W0", 40, 0, -1)]
	[InlineData(KeyCode.DownArrow, 1, "L2", -30, -30, 2)]
	[InlineData(KeyCode.UpArrow, 1, "L0", 0, 0, 0)]
	[InlineData(KeyCode.LeftArrow, 2, "L0", 0, 0, 0)]
	public void Map_cursor_follows_reachable_links(KeyCode key, int chapterShown, string node, float x, float y, int level)
	{
		Unlock(1, 0); Unlock(1, 1); Unlock(1, 2); Unlock(2, 0);
		var page = MapPage();
		page.gameObject.SetActive(true);
		page.InitializeData();
		page.Initialize();
		Simulation.Steps(2);
		Input.SetKey(key, true);
		Simulation.Step();
		Input.SetKey(key, false);
		Simulation.Steps(90, 1f / 30f);
		var transition = page.Map.ChapterTransition.gameObject;
		if (transition.activeSelf)
		{
			// The transition's clip switches the chapter halfway and hides itself at its end.
			transition.SendMessage("ThrowSwitch");
			transition.SendMessage("Disable");
			Simulation.Steps(90, 1f / 30f);
		}
		var chapter = page.Map.CurrentChapter;
		Assert.Same(page.Map.Chapters[chapterShown - 1], chapter);
		Assert.Equal(node, chapter.CurrentNode.name);
		Assert.Equal(new Vector2(x, y), chapter.Cursor.Transform.anchoredPosition);
		Assert.Equal(level >= 0, chapter.LevelInfo.gameObject.activeSelf);
		if (level >= 0) Assert.Equal(LevelHelper.GetNameKey(chapterShown, level), chapter.LevelInfo.LevelName.Localization.Key);
		Input.SetKey(KeyCode.Return, true);
		Simulation.Step();
		Assert.Equal(level >= 0, chapter.Validation.gameObject.activeSelf);
		Assert.Equal(level < 0, page.CancelButtonClosesMenu);
		if (level >= 0) Assert.Equal((chapterShown, level), (chapter.Validation.Chapter, chapter.Validation.Level));
		Assert.Empty(Simulation.Exceptions);
	}

	// The map opens on the game's current level; opened from a save, on the level of the main quest's first open
	// objective if that level is unlocked. A level without a node falls back to the chapter's last level.
	[Theory]
	[InlineData(false, 2, true, 1, "L1")]
	[InlineData(true, 2, true, 1, "L2")]
	[InlineData(true, 2, false, 1, "L1")]
	[InlineData(false, 2, false, 7, "L3")]
	public void Map_opens_on_the_current_or_quest_level(bool fromSave, int objectiveLevel, bool objectiveUnlocked, int current, string node)
	{
		BookMenu.FromSave = fromSave;
		QuestData.GetQuestById(1).Objectives = new[] { new QuestData.Objective { LinkedToLevel = true, Chapter = 1, Level = objectiveLevel } };
		if (objectiveUnlocked) Unlock(1, objectiveLevel);
		Data.SetCurrentLevel(1, current);
		var page = MapPage();
		page.gameObject.SetActive(true);
		page.InitializeData();
		var chapter = page.Map.CurrentChapter;
		Assert.Same(page.Map.Chapters[0], chapter);
		Assert.Equal(node, chapter.CurrentNode.name);
		Assert.Equal((Vector2)chapter.CurrentNode.transform.localPosition, chapter.Cursor.Transform.anchoredPosition);
		Assert.Equal(LevelHelper.GetNameKey(1, chapter.CurrentNode.Level), chapter.LevelInfo.LevelName.Localization.Key);
		Assert.Empty(Simulation.Exceptions);
	}

	// A level's info: the medal of its best time trial time (gold, silver, bronze limits in seconds, else lead; no time:
	// a black medal and dashes), each collectible of the level as an icon lit once caught, the other slots hidden, and
	// the mudjins (shown once the splinter is caught) in gold once all of the level's are caught.
	[Theory]
	[InlineData(0, null, 1)]
	[InlineData(40000, "TimeTrialGoldMedal", 2)]
	[InlineData(40001, "TimeTrialSilverMedal", 1)]
	[InlineData(60000, "TimeTrialBronzeMedal", 2)]
	[InlineData(60001, "TimeTrialLeadMedal", 1)]
	public void Level_info_shows_the_medal_and_the_caught_collectibles(int best, string medal, int mudjins)
	{
		var level = new ChapterData.LevelData { Mudjins = 2, LutaniteFragments = 2, BraveryForges = 1, HasTimeTrial = true, TimeTrialInfo = { Gold = 40, Silver = 50, Bronze = 60 } };
		Asset<ChapterData>("Chapters/C1", "Chapter", 1, "Levels", new[] { new ChapterData.LevelData(), level });
		Data.CaughtAnimyths.Add(Asset<AnimythData>("Animyths/A1", "ID", 1, "Type", EAnimythType.Forge, "Aegis", EAegisType.Bravery, "Chapter", 1, "Level", 1).ID);
		Data.ChaptersData.AddLutaniteFragment(1, 1, 1, 0);
		for (int i = 0; i < mudjins; i++) Data.ChaptersData.AddCaugthMudjin(1, 1, 1, i);
		Data.UnlockLevel(3, 1);
		if (best > 0) Data.ChaptersData.GetChapterData(1).GetLevelData(1).TimeTrialTimes.Add(best);
		var info = LevelInfo(null);
		Data.CaughtKeyObjects.Add(info.MioSplinter.ID);
		info.gameObject.SetActive(true);
		info.SetLevel(1, 1);
		Assert.True(info.MudjinsContainer.activeSelf && info.TimeTrialContainer.activeSelf);
		Assert.Equal("0" + mudjins + "/02", info.MudjinInLevel.text);
		Assert.Equal(mudjins == 2, info.MudjinGold.activeSelf);
		Assert.Equal(mudjins < 2, info.MudjinNormal.activeSelf);
		Assert.Equal(medal == null ? Color.black : Color.white, info.TimeTrialMedal.color);
		if (medal != null) Assert.Same(typeof(BookMenuMapLevelInfo).GetField(medal).GetValue(info), info.TimeTrialMedal.sprite);
		Assert.Equal(medal == null, info.TimeTrialBestTime.text == "---");
		var icons = new[] { info.LutaniteImage, info.LutaniteImage, info.BraveryForgeImage };
		for (int i = 0; i < info.Objects.Length; i++)
		{
			Assert.Equal(i < 3, info.Objects[i].gameObject.activeSelf);
			if (i < 3) Assert.Equal((icons[i], i == 1 ? new Color(0.3f, 0.3f, 0.3f, 1) : Color.white), (info.Objects[i].sprite, info.Objects[i].color));
		}
	}

	// The inventory's aegis list: Ardour and Faith stay dim and are skipped until their unlocking animyth is caught;
	// the chosen aegis is lit and shows its forge icon and its caught forges over all of its forges.
	[Theory]
	[InlineData(new int[0], EAegisType.Bravery, "00/01")]
	[InlineData(new[] { 1, 3, 4 }, EAegisType.Ardour, "01/02")]
	[InlineData(new[] { 2, 6 }, EAegisType.Faith, "01/01")]
	public void Inventory_offers_the_unlocked_aegises_with_their_forge_count(int[] caught, EAegisType shown, string forges)
	{
		var sounds = Simulation.CreatePrefab("InterfaceSoundManager", typeof(InterfaceSoundManager));
		Resources.Register("InterfaceSoundManager", Set(sounds.GetComponent<InterfaceSoundManager>(), "NavigationEmitter", sounds.AddComponent<FMODUnity.StudioEventEmitter>()));
		AnimythData Animyth(int id, EAnimythType type = EAnimythType.Animyth, EAegisType aegis = EAegisType.Bravery) => Asset<AnimythData>("Animyths/A" + id, "ID", id, "Type", type, "Aegis", aegis);
		foreach (var (id, aegis) in new[] { (3, EAegisType.Bravery), (4, EAegisType.Ardour), (5, EAegisType.Ardour), (6, EAegisType.Faith) }) Animyth(id, EAnimythType.Forge, aegis);
		foreach (var id in caught) Data.CaughtAnimyths.Add(id);
		var go = Obj("InventoryPage", active: false);
		MenuElement Aegis(EAegisType a) => Add<MenuBookInventoryPageAegis>(Obj(a.ToString(), go.transform), "Aegis", a, "Image", Img(go));
		var aegises = Add<MenuContainer>(Obj("Aegises", go.transform), "Childs", new MenuContainer.ChildsArray { Cols = 3, Rows = 1, Items = new[] { Aegis(EAegisType.Bravery), Aegis(EAegisType.Ardour), Aegis(EAegisType.Faith) } });
		var page = Parts(Add<BookMenuInventoryPage>(go, "AegisList", aegises, "NebulaList", Grid<BookMenuInventoryPageWeaponList, BookMenuInventoryPageWeaponListItem>(go.transform, 4, 4),
			"UnlockArdour", Animyth(1), "UnlockFaith", Animyth(2), "SwordThrowAnimyth", Animyth(7), "RodeoAttackAnimyth", Animyth(8), "ExplosionAnimyth", Animyth(9)));
		go.SetActive(true);
		page.InitializeData();
		page.Initialize();
		Simulation.Step();
		Input.SetKey(KeyCode.RightArrow, true);
		Simulation.Step();
		var selected = (MenuBookInventoryPageAegis)aegises.SelectedChild;
		Assert.Equal(shown, selected.Aegis);
		Assert.Equal(shown, page.NebulaList.Aegis);
		Assert.Equal(forges, page.ForgesCount.text);
		Assert.Same(shown == EAegisType.Bravery ? page.ForgeIconBravery : shown == EAegisType.Ardour ? page.ForgeIconArdour : page.ForgeIconFaith, page.ForgesIconDisplay.sprite);
		foreach (MenuBookInventoryPageAegis entry in aegises.Childs.Items)
		{
			bool unlocked = entry.Aegis == EAegisType.Bravery || Array.IndexOf(caught, entry.Aegis == EAegisType.Ardour ? 1 : 2) >= 0;
			Assert.Equal(unlocked, entry.enabled && entry.Image.enabled);
			Assert.Equal(entry == selected ? entry.SelectedColor : entry.UnselectedColor, entry.Image.color);
		}
		Assert.Empty(Simulation.Exceptions);
	}
}
