namespace Pankapu
{
	/// <summary>
	/// Handler of a game event, called once for each priority layer it is registered at.
	/// </summary>
	public delegate void PankapuEventHandler(PankapuEventArgs args);
}
