namespace Pankapu
{
	/// <summary>
	/// Why a jump was applied.
	/// </summary>
	public enum EJumpReason
	{
		Regular,
	}
}
