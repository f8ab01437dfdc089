namespace Pankapu
{
	/// <summary>
	/// Ground that breaks at once when a colliding element meets the subclass's condition.
	/// </summary>
	public abstract class AbstractInstantBreakingPlatform
		: Ground
	{
		public bool TryToBreak(IGroundedGameElement gameElement)
		{
			// Break runs only when the check passes; the result tells the caller whether it did.
			var result = this.CheckBreak(gameElement);
			if (result)
			{
				this.Break();
			}
			return result;
		}

		/// <summary>
		/// Checks if the breaking condition is met given the colliding object
		/// </summary>
		/// <returns><c>true</c>, if the breaking condition is met, <c>false</c> otherwise.</returns>
		/// <param name="gameElement">Colliding object</param>
		public abstract bool CheckBreak(IGroundedGameElement gameElement);

		public abstract void Break();
	}	
}
