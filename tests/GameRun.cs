// What every test class starts from: a new run of the game.
using System;
using System.Reflection;
using Pankapu;
using UnityEngine;

static class GameRun
{
	// The engine forgets all but the files on disk; the game's static state starts again.
	// The game manager goes first: its OnDestroy unhooks the game data manager, which must still be alive then.
	public static void Restart()
	{
		if (GameManager.Singleton) UnityEngine.Object.DestroyImmediate(GameManager.Singleton.gameObject);
		Simulation.Reset();
		Debug.Quiet = true;
		foreach (var type in new[] { typeof(EventDispatcher), typeof(GameDataManager), typeof(Loading), typeof(MytholithData), typeof(PlayerPreferences), typeof(QuestData),
			typeof(NebulaData), typeof(MemolithData), typeof(MemolithArcData), typeof(MytholithOrderData), typeof(ChapterData), typeof(AnimythData), typeof(KeyObjectData) })
			foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
				if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
		typeof(LocalizationManager).GetField("s_singleton", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		ActionManager.Singleton.ClearActions();
		GameManager.TimeTrialEnabled = LevelSelectionMenu.Enabled = KaiScreen.Enabled = false;
		GameManager.ForcedEntryPoint = -1;
	}
}
