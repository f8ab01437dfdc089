namespace Pankapu
{
	/// <summary>
	/// A boss, whose life the boss life bar shows.
	/// </summary>
	public interface IBoss
	{
		int MaxLifePoints { get; }
		/// <summary>Life left, from 1 (full) down to 0 or below.</summary>
		float LifeBarProgress { get; }
	}
}
