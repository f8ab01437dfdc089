namespace Pankapu
{
	/// <summary>
	/// An actor of the game: the player's characters, their lures and the enemies.
	/// </summary>
	public interface IActor : IGameElement
	{
	}
}
