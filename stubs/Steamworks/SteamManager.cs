// Stand-in for the store and sign-in service (Steamworks): the game's usual start-up helper, always initialized here.
public static class SteamManager
{
	public static bool Initialized { get { return Steamworks.SteamAPI.IsInitialized; } }
}
