namespace Pankapu
{
	/// <summary>
	/// Pause kinds, as flags: the game manager's PauseEnabled holds every pause currently on and elements pause when it shares a flag with their AffectedByPause.
	/// </summary>
	[System.Flags]
	public enum EPauseType
	{
		None = 0,
		Undefined = 0,
		Pause = 1 << 0,
		Player = 1 << 1,
		CutScene = 1 << 2,
		ExternalCutscene = 1 << 3,
		Dialog = 1 << 4,
		Hint = 1 << 5,
		Memolith = 1 << 6,
		LevelLoading = 1 << 7,
		ALL = ~0,
	}
}
