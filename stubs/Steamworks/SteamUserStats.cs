// Stand-in for the Steam client's user stats: stats and achievements kept for this run (each unlock, stored stat and
// progress notice printed as a `steam: …` line) and leaderboards with ranked entries, details and attached content.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
	/// <summary>
	/// Keeps stats, achievements and leaderboards in static collections until Clear, and queues
	/// each leaderboard result through SteamClient.Reply, so results reach callers at the next
	/// SteamAPI.RunCallbacks.
	/// </summary>
	public static class SteamUserStats
	{
		const int DetailsMax = 64;

		class Board
		{
			public SteamLeaderboard_t handle;
			public string name;
			public ELeaderboardSortMethod sort;
			public ELeaderboardDisplayType display;
			public readonly List<Row> rows = new List<Row>();
		}

		class Row
		{
			public CSteamID user;
			public int score;
			public int[] details = new int[0];
			public UGCHandle_t ugc = UGCHandle_t.Invalid;
			public long order;       // when the score was set: the earlier of two equal scores ranks first
		}

		static readonly Dictionary<string, Board> boardsByName = new Dictionary<string, Board>();
		static readonly Dictionary<ulong, Board> boards = new Dictionary<ulong, Board>();
		static readonly Dictionary<ulong, List<(LeaderboardEntry_t entry, int[] details)>> downloads = new Dictionary<ulong, List<(LeaderboardEntry_t, int[])>>();
		static readonly Dictionary<string, object> stats = new Dictionary<string, object>();
		static readonly Dictionary<string, object> stored = new Dictionary<string, object>();
		static readonly HashSet<string> achieved = new HashSet<string>();
		static long order;

		internal static void Clear()
		{
			boardsByName.Clear(); boards.Clear(); downloads.Clear(); stats.Clear(); stored.Clear(); achieved.Clear(); order = 0;
		}

		static bool Ready => SteamClient.Ready;

		// ---- stats and achievements ----

		public static bool RequestCurrentStats()
		{
			if (!Ready) return false;
			SteamClient.Broadcast(new UserStatsReceived_t { m_nGameID = SteamClient.App.m_AppId, m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamClient.LocalUser });
			return true;
		}

		/// <summary>Sends the stats changed since the last store (one `steam: stat NAME = VALUE` line each).</summary>
		public static bool StoreStats()
		{
			if (!Ready) return false;
			foreach (var kv in stats.ToList())
			{
				if (stored.TryGetValue(kv.Key, out object old) && old.Equals(kv.Value)) continue;
				stored[kv.Key] = kv.Value;
				Engine.Print("steam: stat " + kv.Key + " = " + Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
			}
			SteamClient.Broadcast(new UserStatsStored_t { m_nGameID = SteamClient.App.m_AppId, m_eResult = EResult.k_EResultOK });
			return true;
		}

		// A stat is an int or a float by its first use; reading or writing it as the other kind fails.
		public static bool GetStat(string pchName, out int pData) { pData = 0; return Get(pchName, ref pData); }
		public static bool SetStat(string pchName, int nData) => Set(pchName, nData);

		static bool Get<T>(string name, ref T value)
		{
			if (!Ready || string.IsNullOrEmpty(name)) return false;
			// Unlike the Steam client, where GetStat fails for a stat name not defined for the
			// app, an unknown name here succeeds with 0.
			if (!stats.TryGetValue(name, out object v)) return true;
			if (!(v is T t)) return false;
			value = t;
			return true;
		}

		static bool Set<T>(string name, T value)
		{
			if (!Ready || string.IsNullOrEmpty(name)) return false;
			if (stats.TryGetValue(name, out object v) && !(v is T)) return false;
			stats[name] = value;
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = Ready && pchName != null && achieved.Contains(pchName);
			return Ready && !string.IsNullOrEmpty(pchName);
		}

		/// <summary>Unlocks an achievement; the first unlock prints `steam: achievement NAME`.</summary>
		public static bool SetAchievement(string pchName)
		{
			// Unlike the Steam client, which fails for an achievement not defined for the app,
			// this stub accepts and unlocks any non-empty name.
			if (!Ready || string.IsNullOrEmpty(pchName)) return false;
			if (achieved.Add(pchName)) Engine.Print("steam: achievement " + pchName);
			return true;
		}

		/// <summary>Shows progress towards a locked achievement: prints `steam: progress NAME CUR/MAX`.</summary>
		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
		{
			if (!Ready || string.IsNullOrEmpty(pchName) || achieved.Contains(pchName)) return false;
			Engine.Print("steam: progress " + pchName + " " + nCurProgress + "/" + nMaxProgress);
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			if (!Ready) return false;
			stats.Clear(); stored.Clear();
			if (bAchievementsToo) achieved.Clear();
			Engine.Print(bAchievementsToo ? "steam: stats and achievements reset" : "steam: stats reset");
			return true;
		}

		// ---- leaderboards ----

		/// <summary>Finds a board by name. A board not met before is made as the boards the scripts look up by name alone
		/// are set up: lowest score first (times in milliseconds).</summary>
		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName) =>
			FindOrCreateLeaderboard(pchLeaderboardName, ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds);

		public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
		{
			if (!Ready) return SteamAPICall_t.Invalid;
			// FindLeaderboard also comes through here, so a board not met before is made; the
			// Steam client's FindLeaderboard instead reports such a board as not found.
			Board b = string.IsNullOrEmpty(pchLeaderboardName) ? null : BoardNamed(pchLeaderboardName, eLeaderboardSortMethod, eLeaderboardDisplayType);
			return SteamClient.Reply(new LeaderboardFindResult_t { m_hSteamLeaderboard = b?.handle ?? default, m_bLeaderboardFound = (byte)(b != null ? 1 : 0) });
		}

		static Board BoardNamed(string name, ELeaderboardSortMethod sort, ELeaderboardDisplayType display)
		{
			if (boardsByName.TryGetValue(name, out Board b)) return b;
			b = new Board { handle = new SteamLeaderboard_t(SteamClient.NextHandle()), name = name, sort = sort, display = display };
			boardsByName[name] = b;
			boards[b.handle.m_SteamLeaderboard] = b;
			return b;
		}

		static List<Row> Ranked(Board b)
		{
			return (b.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending ? b.rows.OrderByDescending(r => r.score) : b.rows.OrderBy(r => r.score))
				.ThenBy(r => r.order).ToList();
		}

		static int RankOf(Board b, CSteamID user)
		{
			List<Row> ranked = Ranked(b);
			int i = ranked.FindIndex(r => r.user == user);
			return i + 1;   // 0 when the user has no entry
		}

		static bool Better(Board b, int score, int than) =>
			b.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending ? score > than : score < than;

		/// <summary>Host side of SteamAPI.AddRemoteEntry: sets a user's row outright.</summary>
		internal static void PutEntry(string leaderboard, CSteamID user, int score, UGCHandle_t ugc)
		{
			Board b = BoardNamed(leaderboard, ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds);
			Row row = b.rows.Find(r => r.user == user);
			if (row == null) b.rows.Add(row = new Row { user = user });
			row.score = score; row.ugc = ugc; row.order = ++order;
		}

		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			if (!Ready || !boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out Board b)) return SteamAPICall_t.Invalid;
			if (cScoreDetailsCount < 0 || cScoreDetailsCount > DetailsMax || cScoreDetailsCount > (pScoreDetails?.Length ?? 0))
				return SteamClient.Reply(new LeaderboardScoreUploaded_t { m_bSuccess = 0, m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore });
			CSteamID me = SteamClient.LocalUser;
			int previous = RankOf(b, me);
			Row row = b.rows.Find(r => r.user == me);
			bool keepBest = eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest;
			bool changed = false;
			if (row == null || !keepBest || Better(b, nScore, row.score))
			{
				if (row == null) b.rows.Add(row = new Row { user = me });
				changed = previous == 0 || row.score != nScore;
				row.score = nScore;
				row.details = pScoreDetails == null ? new int[0] : pScoreDetails.Take(cScoreDetailsCount).ToArray();
				row.order = ++order;
			}
			return SteamClient.Reply(new LeaderboardScoreUploaded_t
			{
				m_bSuccess = 1, m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore, m_bScoreChanged = (byte)(changed ? 1 : 0),
				m_nGlobalRankNew = RankOf(b, me), m_nGlobalRankPrevious = previous
			});
		}

		/// <summary>Global: ranks nRangeStart..nRangeEnd. Around user: offsets from the local player's rank (none without an entry).
		/// Friends: the local player alone (no friends here).</summary>
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			if (!Ready || !boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out Board b)) return SteamAPICall_t.Invalid;
			List<Row> ranked = Ranked(b);
			int first = 0, last = -1;   // indexes into ranked
			switch (eLeaderboardDataRequest)
			{
				case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
					first = Math.Max(1, nRangeStart) - 1; last = Math.Min(nRangeEnd, ranked.Count) - 1;
					break;
				case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
					int mine = ranked.FindIndex(r => r.user == SteamClient.LocalUser);
					if (mine >= 0) { first = Math.Max(0, mine + nRangeStart); last = Math.Min(ranked.Count - 1, mine + nRangeEnd); }
					break;
				case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
					first = last = ranked.FindIndex(r => r.user == SteamClient.LocalUser);
					break;
			}
			return Downloaded(b, ranked, Enumerable.Range(first, Math.Max(0, last - first + 1)));
		}

		/// <summary>The rows of the users given that have one, best rank first.</summary>
		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			if (!Ready || !boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out Board b)) return SteamAPICall_t.Invalid;
			List<Row> ranked = Ranked(b);
			var wanted = new HashSet<CSteamID>((prgUsers ?? new CSteamID[0]).Take(Math.Max(0, cUsers)));
			return Downloaded(b, ranked, Enumerable.Range(0, ranked.Count).Where(i => wanted.Contains(ranked[i].user)));
		}

		static SteamAPICall_t Downloaded(Board b, List<Row> ranked, IEnumerable<int> indexes)
		{
			var rows = indexes.Select(i => (new LeaderboardEntry_t
			{
				m_steamIDUser = ranked[i].user, m_nGlobalRank = i + 1, m_nScore = ranked[i].score,
				m_cDetails = ranked[i].details.Length, m_hUGC = ranked[i].ugc
			}, (int[])ranked[i].details.Clone())).ToList();
			var h = new SteamLeaderboardEntries_t(SteamClient.NextHandle());
			downloads[h.m_SteamLeaderboardEntries] = rows;
			return SteamClient.Reply(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = b.handle, m_hSteamLeaderboardEntries = h, m_cEntryCount = rows.Count });
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = default;
			if (!Ready || !downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out var rows) || index < 0 || index >= rows.Count) return false;
			pLeaderboardEntry = rows[index].entry;
			if (pDetails != null) Array.Copy(rows[index].details, pDetails, Math.Min(rows[index].details.Length, Math.Min(Math.Max(0, cDetailsMax), pDetails.Length)));
			return true;
		}

		/// <summary>Attaches shared content to the local player's row (fails without a row).</summary>
		public static SteamAPICall_t AttachLeaderboardUGC(SteamLeaderboard_t hSteamLeaderboard, UGCHandle_t hUGC)
		{
			if (!Ready || !boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out Board b)) return SteamAPICall_t.Invalid;
			Row row = b.rows.Find(r => r.user == SteamClient.LocalUser);
			if (row != null) row.ugc = hUGC;
			return SteamClient.Reply(new LeaderboardUGCSet_t { m_hSteamLeaderboard = hSteamLeaderboard, m_eResult = row != null ? EResult.k_EResultOK : EResult.k_EResultFail });
		}
	}
}
