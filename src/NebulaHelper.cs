namespace Pankapu
{
	/// <summary>
	/// Reads the nebula slot the player picks with the nebula keys: up is slot 0, right 1, down 2
	/// and left 3.
	/// </summary>
	public static class NebulaHelper
	{
		/// <summary>True when a nebula key was pressed this frame; slot is -1 otherwise.</summary>
		public static bool GetNebulaSlotByInput(out int slot)
		{
			PlayerPreferences.GameActions input = PlayerPreferences.GameInput;

			if (input.NebulaUp.WasPressed) slot = 0;
			else if (input.NebulaRight.WasPressed) slot = 1;
			else if (input.NebulaDown.WasPressed) slot = 2;
			else if (input.NebulaLeft.WasPressed) slot = 3;
			else slot = -1;

			return slot != -1;
		}
	}
}
