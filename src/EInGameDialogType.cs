namespace Pankapu
{
	/// <summary>
	/// Kind of an in-game dialog; the value is the index of the display prefab in InGameDialogManager.
	/// </summary>
	public enum EInGameDialogType
	{
	}
}
