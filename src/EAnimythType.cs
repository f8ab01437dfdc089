namespace Pankapu
{
	/// <summary>
	/// Kind of an animyth: a regular one or a forge.
	/// </summary>
	public enum EAnimythType
	{
		Undefined,
		Animyth,
		Forge,
	}
}
