namespace Pankapu
{
	/// <summary>
	/// Per-type manager for GhostBravery actors; all behaviour comes from ActorManager.
	/// </summary>
	public class GhostBraveryManager : ActorManager<GhostBraveryManager> 
	{
		// *** CONSTANTS
		// *** INSPECTOR
		// *** MEMBERS
		// *** PROPERTIES
		// *** CONSTRUCTORS
		// *** MONOBEHAVIOUR CALLBACKS
		// *** PUBLIC
		// *** PROTECTED
		// *** PRIVATE
	}
}
