namespace Pankapu
{
	/// <summary>
	/// An element whose own time can be scaled by a TimeScaleAction; its TimeScaleValue listens
	/// for the time scale events aimed at it.
	/// </summary>
	public interface ITimeScaledGameElement : IGameElement
	{
	}
}
