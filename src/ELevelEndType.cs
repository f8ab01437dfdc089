namespace Pankapu
{
	/// <summary>
	/// How a level ended: a level's end, a part's end, a completion.
	/// </summary>
	public enum ELevelEndType
	{
		Normal,
		// The same end as Normal: GameManager picks the next scene on EndLevel, GameDataManager and HUD commit on Normal.
		EndLevel = Normal,
		EndPartLevel,
		Completed,
	}
}
