namespace Pankapu
{
	/// <summary>
	/// How a level ended: a level's end, a part's end, a completion.
	/// </summary>
	public enum ELevelEndType
	{
		Normal,
		EndLevel,
		EndPartLevel,
		Completed,
	}
}
