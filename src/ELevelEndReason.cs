namespace Pankapu
{
	/// <summary>
	/// Why a level ended.
	/// </summary>
	public enum ELevelEndReason
	{
		Undefined,
		Death,
		EndReached,
	}
}
