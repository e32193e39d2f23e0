// Stand-in for the Steam client API's value types: ids, handles, enums and the reply structs the scripts read.
using System;

namespace Steamworks
{
	[Serializable]
	public struct CSteamID : IEquatable<CSteamID>
	{
		public ulong m_SteamID;
		public static readonly CSteamID Nil = new CSteamID();
		public CSteamID(ulong id) { m_SteamID = id; }
		// An individual account in the public universe: the account number sits in the low 32 bits.
		internal static CSteamID ForAccount(uint account) => new CSteamID(0x0110000100000000UL | account);
		public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
		public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
		public bool Equals(CSteamID o) => m_SteamID == o.m_SteamID;
		public override bool Equals(object o) => o is CSteamID c && Equals(c);
		public override int GetHashCode() => m_SteamID.GetHashCode();
		public override string ToString() => m_SteamID.ToString();
	}

	public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
	{
		public ulong m_SteamAPICall;
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
		public SteamAPICall_t(ulong v) { m_SteamAPICall = v; }
		public static bool operator ==(SteamAPICall_t a, SteamAPICall_t b) => a.m_SteamAPICall == b.m_SteamAPICall;
		public static bool operator !=(SteamAPICall_t a, SteamAPICall_t b) => a.m_SteamAPICall != b.m_SteamAPICall;
		public bool Equals(SteamAPICall_t o) => m_SteamAPICall == o.m_SteamAPICall;
		public override bool Equals(object o) => o is SteamAPICall_t h && Equals(h);
		public override int GetHashCode() => m_SteamAPICall.GetHashCode();
		public override string ToString() => m_SteamAPICall.ToString();
	}

	/// <summary>
	/// Unlike the handle types in Steamworks.NET, this one has no == or != operator and no explicit
	/// conversion to or from ulong, so code here can compare handles only with Equals.
	/// </summary>
	public struct SteamLeaderboard_t : IEquatable<SteamLeaderboard_t>
	{
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t(ulong v) { m_SteamLeaderboard = v; }
		public bool Equals(SteamLeaderboard_t o) => m_SteamLeaderboard == o.m_SteamLeaderboard;
		public override bool Equals(object o) => o is SteamLeaderboard_t h && Equals(h);
		public override int GetHashCode() => m_SteamLeaderboard.GetHashCode();
		public override string ToString() => m_SteamLeaderboard.ToString();
	}

	/// <summary>
	/// Like SteamLeaderboard_t here, this type lacks the == and != operators and the ulong
	/// conversions that Steamworks.NET defines.
	/// </summary>
	public struct SteamLeaderboardEntries_t : IEquatable<SteamLeaderboardEntries_t>
	{
		public ulong m_SteamLeaderboardEntries;
		public SteamLeaderboardEntries_t(ulong v) { m_SteamLeaderboardEntries = v; }
		public bool Equals(SteamLeaderboardEntries_t o) => m_SteamLeaderboardEntries == o.m_SteamLeaderboardEntries;
		public override bool Equals(object o) => o is SteamLeaderboardEntries_t h && Equals(h);
		public override int GetHashCode() => m_SteamLeaderboardEntries.GetHashCode();
		public override string ToString() => m_SteamLeaderboardEntries.ToString();
	}

	public struct UGCHandle_t : IEquatable<UGCHandle_t>
	{
		public ulong m_UGCHandle;
		/// <summary>No content attached (all bits set).</summary>
		public static readonly UGCHandle_t Invalid = new UGCHandle_t(ulong.MaxValue);
		public UGCHandle_t(ulong v) { m_UGCHandle = v; }
		/// <summary>
		/// Only the conversion from ulong exists here; Steamworks.NET also has an explicit
		/// conversion from the handle back to ulong.
		/// </summary>
		public static explicit operator UGCHandle_t(ulong v) => new UGCHandle_t(v);
		public static bool operator ==(UGCHandle_t a, UGCHandle_t b) => a.m_UGCHandle == b.m_UGCHandle;
		public static bool operator !=(UGCHandle_t a, UGCHandle_t b) => a.m_UGCHandle != b.m_UGCHandle;
		public bool Equals(UGCHandle_t o) => m_UGCHandle == o.m_UGCHandle;
		public override bool Equals(object o) => o is UGCHandle_t h && Equals(h);
		public override int GetHashCode() => m_UGCHandle.GetHashCode();
		public override string ToString() => m_UGCHandle.ToString();
	}

	/// <summary>
	/// This type has no == or != operator and no uint conversions, although Steamworks.NET's
	/// AppId_t has them.
	/// </summary>
	public struct AppId_t : IEquatable<AppId_t>
	{
		public uint m_AppId;
		public AppId_t(uint v) { m_AppId = v; }
		public bool Equals(AppId_t o) => m_AppId == o.m_AppId;
		public override bool Equals(object o) => o is AppId_t h && Equals(h);
		public override int GetHashCode() => m_AppId.GetHashCode();
		public override string ToString() => m_AppId.ToString();
	}

	/// <summary>
	/// Only a few of the Steamworks EResult values are declared here, and they keep their real
	/// numbers.
	/// </summary>
	public enum EResult { k_EResultNone = 0, k_EResultOK = 1, k_EResultFail = 2, k_EResultNoConnection = 3, k_EResultInvalidParam = 8, k_EResultFileNotFound = 9 }
	public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal = 0, k_ELeaderboardDataRequestGlobalAroundUser = 1, k_ELeaderboardDataRequestFriends = 2, k_ELeaderboardDataRequestUsers = 3 }
	public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodNone = 0, k_ELeaderboardSortMethodAscending = 1, k_ELeaderboardSortMethodDescending = 2 }
	public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNone = 0, k_ELeaderboardDisplayTypeNumeric = 1, k_ELeaderboardDisplayTypeTimeSeconds = 2, k_ELeaderboardDisplayTypeTimeMilliSeconds = 3 }
	public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodNone = 0, k_ELeaderboardUploadScoreMethodKeepBest = 1, k_ELeaderboardUploadScoreMethodForceUpdate = 2 }
	public enum EUGCReadAction { k_EUGCRead_ContinueReadingUntilFinished = 0, k_EUGCRead_ContinueReading = 1, k_EUGCRead_Close = 2 }

	/// <summary>One downloaded leaderboard row.</summary>
	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
		public int m_cDetails;
		public UGCHandle_t m_hUGC;
	}

	// Replies. k_iCallback is the reply's id as the client numbers them (only printed by the scripts).
	public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; public CSteamID m_steamIDUser; }
	/// <summary>
	/// These two reply structs have no k_iCallback constant, unlike their Steamworks.NET
	/// counterparts.
	/// </summary>
	public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct LeaderboardFindResult_t { public const int k_iCallback = 1104; public SteamLeaderboard_t m_hSteamLeaderboard; public byte m_bLeaderboardFound; }
	public struct LeaderboardScoresDownloaded_t { public const int k_iCallback = 1105; public SteamLeaderboard_t m_hSteamLeaderboard; public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries; public int m_cEntryCount; }
	public struct LeaderboardScoreUploaded_t
	{
		public const int k_iCallback = 1106;
		public byte m_bSuccess;
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public int m_nScore;
		public byte m_bScoreChanged;
		public int m_nGlobalRankNew;
		public int m_nGlobalRankPrevious;
	}
	public struct LeaderboardUGCSet_t { public const int k_iCallback = 1111; public EResult m_eResult; public SteamLeaderboard_t m_hSteamLeaderboard; }
	public struct RemoteStorageFileShareResult_t { public const int k_iCallback = 1307; public EResult m_eResult; public UGCHandle_t m_hFile; public string m_rgchFilename; }
	public struct RemoteStorageDownloadUGCResult_t
	{
		public const int k_iCallback = 1317;
		public EResult m_eResult;
		public UGCHandle_t m_hFile;
		public AppId_t m_nAppID;
		public int m_nSizeInBytes;
		public string m_pchFileName;
		public ulong m_ulSteamIDOwner;
	}
}
