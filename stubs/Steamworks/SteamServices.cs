// Stand-in for the store and sign-in service (Steamworks): DLC ownership (none unless a test sets it), overlay (off), achievements, stats and leaderboards kept locally.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamApps
	{
		private static readonly HashSet<uint> s_owned = new HashSet<uint>();

		static SteamApps() { UnityEngine.Simulation.Resetting += s_owned.Clear; }

		public static bool BIsDlcInstalled(AppId_t appID) { return s_owned.Contains(appID.m_AppId); }

		/// <summary>For tests only: makes a DLC owned (or not).</summary>
		public static void SetOwnedForTest(AppId_t appID, bool owned)
		{
			if (owned) s_owned.Add(appID.m_AppId);
			else s_owned.Remove(appID.m_AppId);
		}
	}

	public static class SteamUtils
	{
		public static bool IsOverlayEnabled() { return false; }
	}

	public static class SteamFriends
	{
		/// <summary>The overlay is off: the store page is not shown.</summary>
		public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag) { }
	}

	public static class SteamUserStats
	{
		private static readonly HashSet<string> s_achievements = new HashSet<string>();
		private static readonly Dictionary<string, int> s_stats = new Dictionary<string, int>();
		private static readonly List<string> s_leaderboards = new List<string>();
		private static readonly Dictionary<ulong, int> s_scores = new Dictionary<ulong, int>();

		static SteamUserStats()
		{
			UnityEngine.Simulation.Resetting += () => { s_achievements.Clear(); s_stats.Clear(); s_leaderboards.Clear(); s_scores.Clear(); };
		}

		public static bool SetAchievement(string pchName) { s_achievements.Add(pchName); return true; }
		public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = s_achievements.Contains(pchName); return true; }

		public static bool SetStat(string pchName, int nData) { s_stats[pchName] = nData; return true; }
		public static bool GetStat(string pchName, out int pData) { return s_stats.TryGetValue(pchName, out pData); }

		public static bool StoreStats() { return true; }

		/// <summary>Every board asked for by name exists; the result comes on the next RunCallbacks.</summary>
		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			int index = s_leaderboards.IndexOf(pchLeaderboardName);
			if (index < 0) { s_leaderboards.Add(pchLeaderboardName); index = s_leaderboards.Count - 1; }
			var result = new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)index + 1), m_bLeaderboardFound = 1 };
			return SteamAPI.Queue(result);
		}

		/// <summary>Keeps the player's score; with KeepBest a lower (faster) score than the kept one replaces it, as on time boards.</summary>
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			ulong board = hSteamLeaderboard.m_SteamLeaderboard;
			int kept;
			bool had = s_scores.TryGetValue(board, out kept);
			bool changed = !had || (eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest ? nScore < kept : nScore != kept);
			if (changed) s_scores[board] = nScore;
			var result = new LeaderboardScoreUploaded_t { m_bSuccess = 1, m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore, m_bScoreChanged = (byte)(changed ? 1 : 0) };
			return SteamAPI.Queue(result);
		}

		/// <summary>For tests only: the player's kept score on the board of that name.</summary>
		public static bool GetPlayerScoreForTest(string leaderboardName, out int score)
		{
			score = 0;
			int index = s_leaderboards.IndexOf(leaderboardName);
			return index >= 0 && s_scores.TryGetValue((ulong)index + 1, out score);
		}
	}
}
