namespace Pankapu
{
	/// <summary>
	/// Per-type manager for GhostFaith actors; all behaviour comes from ActorManager.
	/// </summary>
	public class GhostFaithManager : ActorManager<GhostFaithManager> 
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
