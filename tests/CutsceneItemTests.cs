// Job 15: the CinemaDirector items that drive a level's actors, played by a cutscene on an actor track group.
using CinemaDirector;
using Pankapu;
using UnityEngine;
using Object = UnityEngine.Object;
using static UnityEngine.SceneFile;
using Xunit;

public class CutsceneItemTests
{
	readonly WorldTests m_world = new WorldTests();
	GangreynNPC m_npc;
	Cutscene m_cutscene;
	GameObject m_track;

	// A level (ground top at y = 0) with a walking NPC at x = 2 whose skeleton pops in and out on "Teleport",
	// and a cutscene of the given duration whose actor track names it.
	void Level(float duration = 2f, bool walker = true, bool spawned = true)
	{
		m_world.Level(() =>
		{
			var go = WorldTests.Obj("NPC", x: 2);
			m_npc = WorldTests.Body<GangreynNPC>(go, 1, 2);
			if (walker) EnemyTests.Walker(m_npc);
			else m_npc.Behaviour = Add<FlyingActorBehaviour>(go, "Actor", m_npc);
			var body = WorldTests.Skeleton(go, ("OK_pop", 0.5f), ("OK_depop", 0.5f), ("OK_talk", 2f), ("OK_sit", 1f), ("OK_static", 1f));
			Add<GangreynNPCAnimator>(go, "Actor", m_npc, "Skeletons", new[] { body },
				"Spawns", new[] { new ActorAnimator.SpawnType { ID = "Teleport" }, new ActorAnimator.SpawnType { ID = "Walk" } },
				"Despawns", new[] { new ActorAnimator.DespawnType("Teleport"), new ActorAnimator.DespawnType("Fade", duration: 0.5f) });
		});
		if (spawned) { EnemyTests.Spawn(m_npc); WorldTests.Steps(5); }
		Track(m_npc.transform, duration);
	}

	void Track(Transform actor, float duration)
	{
		var cut = new GameObject("Cutscene");
		m_cutscene = Add<Cutscene>(cut, "Duration", duration);
		m_track = new GameObject("Track");
		m_track.transform.SetParent(cut.transform, false);
		Add<ActorTrackGroup>(m_track, "Actor", actor);
	}

	T Item<T>(float at, params object[] fields) where T : TimelineItem
	{
		var item = Add<T>(m_track, fields);
		item.Firetime = at;
		return item;
	}

	static Transform Mark(float x, float y)
	{
		var t = new GameObject("Mark").transform;
		t.position = new Vector3(x, y, 0);
		return t;
	}

	string Playing { get { return m_npc.GetComponent<ActorAnimator>().Skeleton.state.GetCurrent(0)?.Animation.Name; } }

	bool Play()
	{
		bool finished = false;
		m_cutscene.CutsceneFinished += (o, e) => finished = true;
		m_cutscene.Play();
		WorldTests.Steps(Mathf.CeilToInt(m_cutscene.Duration * 60) + 2);
		return finished;
	}

	// Job 15: a cutscene pops the NPC in at a mark, has it talk, walks it to another mark and pops it out again.
	[Fact]
	public void A_cutscene_spawns_its_actor_plays_an_animation_walks_it_and_despawns_it()
	{
		Level(4f, spawned: false);
		Assert.False(m_npc.IsInGame);
		Item<ActorSpawn>(0f, "SpawnID", "Teleport", "SpawnPosition", Mark(-3, 0), "LookingToTheRight", false);
		Item<ActorPlayAnimation>(0.8f, "Animation", "OK_talk").Duration = 0.5f;
		Item<ActorMoveToTargetPosition>(1.5f, "TargetPosition", Mark(1, 0)).Duration = 1.5f;
		Item<ActorDespawn>(3.2f, "DespawnID", "Teleport");
		m_cutscene.Play();
		WorldTests.Steps(60);
		Assert.True(m_npc.IsInGame);
		Assert.Equal(-3f, m_npc.Position.x, 2);
		Assert.Equal("OK_talk", Playing);
		WorldTests.Steps(120);
		Assert.Equal(1f, m_npc.Position.x, 1);
		Assert.True(m_npc.LookingToTheRight);
		WorldTests.Steps(60);
		Assert.False(m_npc.IsInGame);
		Assert.Empty(Simulation.Exceptions);
	}

	// The spawn ID given is looked up in the animator (an empty one takes its first entry, whose pop animation plays);
	// without a spawn mark the actor spawns where it stands; the facing comes from the item.
	[Theory]
	[InlineData("Teleport", true, false, "OK_pop")]
	[InlineData("", true, false, "OK_pop")]
	[InlineData("Walk", false, true, "OK_static")]
	public void Actor_spawn_uses_the_named_spawn_at_its_mark_or_where_the_actor_stands(string id, bool mark, bool instant, string animation)
	{
		Level(spawned: false);
		var spawn = Item<ActorSpawn>(0f, "SpawnID", id, "SpawnPosition", mark ? Mark(-4, 3) : null, "LookingToTheRight", false, "InstantSpawn", instant);
		m_cutscene.Play();
		WorldTests.Steps(3);
		Assert.Equal(animation, Playing);
		Assert.Equal(id == "" ? "Teleport" : id, spawn.SpawnID);
		WorldTests.Steps(60);
		Assert.True(m_npc.IsInGame);
		Assert.False(m_npc.LookingToTheRight);
		Assert.Equal(mark ? -4f : 2f, m_npc.Position.x, 2);
		Assert.Equal(0f, m_npc.Position.y, 1);
	}

	// An empty despawn ID takes the animator's first despawn (pop out, then gone); a timed despawn ends after its time.
	[Theory]
	[InlineData("", "OK_depop")]
	[InlineData("Fade", "OK_static")]
	public void Actor_despawn_uses_the_named_despawn_and_the_actor_leaves_the_level(string id, string animation)
	{
		Level();
		Item<ActorDespawn>(0f, "DespawnID", id);
		m_cutscene.Play();
		WorldTests.Steps(3);
		Assert.Equal(animation, Playing);
		WorldTests.Steps(120);
		Assert.False(m_npc.IsInGame);
		Assert.False(m_npc.gameObject.activeSelf);
	}

	// An animation item blocks the animator while it runs; then the animator plays its idle animation again:
	// the one an idle item pushed, or the default once a clear item popped it.
	[Theory]
	[InlineData(false, "OK_sit")]
	[InlineData(true, "OK_static")]
	public void Actor_play_animation_blocks_while_it_runs_then_the_pushed_idle_animation_plays_unless_cleared(bool clear, string idle)
	{
		Level(3f);
		var animator = m_npc.GetComponent<ActorAnimator>();
		Item<ActorSetIdleAnimation>(0f, "Animation", "OK_sit");
		Item<ActorPlayAnimation>(0.5f, "Animation", "OK_talk", "Loop", true).Duration = 1f;
		if (clear) Item<ActorClearIdleAnimation>(1f);
		m_cutscene.Play();
		WorldTests.Steps(45);
		Assert.Equal("OK_talk", Playing);
		Assert.True(animator.IsPlayingBlockingAnimation);
		WorldTests.Steps(30);
		Assert.Equal("OK_talk", Playing);
		WorldTests.Steps(45);
		Assert.Equal(0, animator.BlockingAnimationCount);
		Assert.Equal(idle, Playing);
		Assert.Equal(idle, animator.IdleAnimation);
	}

	// A walking actor set somewhere is put on the ground below; any other keeps the exact position.
	[Theory]
	[InlineData(true, 0f)]
	[InlineData(false, 3f)]
	public void Actor_set_position_warps_a_walker_to_the_ground(bool walker, float y)
	{
		Level(1f, walker);
		Item<ActorSetPosition>(0.1f, "Position", Mark(-5, 3));
		m_cutscene.Play();
		WorldTests.Steps(7);
		Assert.Equal(-5f, m_npc.Position.x, 2);
		Assert.Equal(y, m_npc.Position.y, 1);
	}

	// The walk lasts the item's duration (half way at half time), even past the cutscene's end; a replay walks the actor again.
	[Fact]
	public void Actor_move_to_target_walks_over_the_items_duration_and_again_on_a_replay()
	{
		Level(2f);
		Item<ActorMoveToTargetPosition>(0f, "TargetPosition", Mark(-4, 0)).Duration = 2.5f;
		m_cutscene.Play();
		WorldTests.Steps(75);
		Assert.InRange(m_npc.Position.x, -1.5f, -0.5f);
		Assert.False(m_npc.LookingToTheRight);
		WorldTests.Steps(100);
		Assert.Equal(CutsceneState.Inactive, m_cutscene.State);
		Assert.Equal(-4f, m_npc.Position.x, 1);
		m_npc.Position = new Vector3(2, 0, 0);
		Assert.True(Play());
		WorldTests.Steps(40);
		Assert.Equal(-4f, m_npc.Position.x, 1);
		Assert.Empty(Simulation.Exceptions);
	}

	// A tint tween fades in over its share of the item's duration, then fades back out over its share, or ends at once without one.
	[Theory]
	[InlineData(0.5f, 0.5f)]
	[InlineData(0f, 0f)]
	public void Actor_tween_tint_fades_in_then_out_over_its_shares_of_the_duration(float fadeOut, float alphaAfter)
	{
		Level(3f);
		var skeleton = m_npc.GetComponent<ActorAnimator>().Skeleton;
		Item<ActorTweenTint>(0f, "StartTint", new Color(1, 0, 0, 0), "EndTint", new Color(1, 0, 0, 1), "FadeOutDuration", fadeOut).Duration = 2f;
		m_cutscene.Play();
		WorldTests.Steps(30);
		Assert.Equal(0.5f, skeleton.Tint.a, 1);
		WorldTests.Steps(60);
		Assert.Equal(alphaAfter, skeleton.Tint.a, 1);
		WorldTests.Steps(45);
		Assert.Equal(0f, skeleton.Tint.a, 2);
	}

	// The player (holding bravery and faith) takes the aegis the item names, whichever it holds now; the item is on the player's track.
	[Theory]
	[InlineData(EAegisType.Faith)]
	[InlineData(EAegisType.Bravery)]
	public void Actor_change_aegis_selects_the_named_aegis_on_the_player(EAegisType type)
	{
		m_world.Level(() =>
		{
			var player = m_world.m_player;
			Aegis Make(EAegisType t) => Add<Aegis>(WorldTests.Obj(t.ToString(), player.transform), "Owner", player, "StartUnlocked", true,
				"Data", Set(ScriptableObject.CreateInstance<AegisData>(), "AegisType", t, "Animyths", new AnimythData[0],
				"Levels", new[] { Set(ScriptableObject.CreateInstance<AegisLevelData>(), "ActionList", new ActionDataList()) }));
			Object.DestroyImmediate(player.AegisCollection[0].gameObject);
			Set(player, "AegisCollection", new[] { Make(EAegisType.Bravery), Make(EAegisType.Faith) });
		});
		WorldTests.Steps(30);
		var player = m_world.m_player;
		if (type == EAegisType.Bravery) player.SelectAegis(EAegisType.Faith, true);
		WorldTests.Steps(30);
		Track(player.transform, 1f);
		var other = type == EAegisType.Faith ? EAegisType.Bravery : EAegisType.Faith;
		Assert.Equal(other, player.CurrentAegisType);
		Item<ActorChangeAegis>(0.2f, "Aegis", type);
		Assert.True(Play());
		Assert.Equal(type, player.CurrentAegisType);
		Assert.Empty(Simulation.Exceptions);
	}

	// An orientation item's flip is undone at the cutscene's end in revert mode, kept in finalize mode.
	[Theory]
	[InlineData(RevertMode.Revert, 1f)]
	[InlineData(RevertMode.Finalize, -1f)]
	public void Set_orientation_is_reverted_at_the_end_only_in_revert_mode(RevertMode mode, float scaleX)
	{
		Level(1f);
		Item<SetOrientation>(0.2f, "LookAtTarget", Mark(-6, 0), "runtimeRevertMode", mode);
		m_cutscene.Play();
		WorldTests.Steps(30);
		Assert.Equal(-1f, m_npc.transform.localScale.x);
		WorldTests.Steps(40);
		Assert.Equal(CutsceneState.Inactive, m_cutscene.State);
		Assert.Equal(scaleX, m_npc.transform.localScale.x);
	}
}
