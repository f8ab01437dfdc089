namespace Pankapu
{
	/// <summary>
	/// The character the player plays in the current level; the game manager holds it and the save
	/// data reads its points and aegis from it.
	/// </summary>
	public interface IMainCharacter : IActor
	{
		EAegisType CurrentAegisType { get; }

		int CurrentLifePoints { get; }
		int TotalLifePoints { get; }

		int CurrentActionPoints { get; }
		int TotalActionPoints { get; }
	}
}
