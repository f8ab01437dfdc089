namespace Pankapu
{
	/// <summary>
	/// Engine layers set by index from code (the first user layer onwards).
	/// </summary>
	public enum ELayerType
	{
		ObjectNegative = 8,
	}
}
