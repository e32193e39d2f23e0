// Stand-in for the Steam client's remote storage: cloud files written for this run, shared as content handles that
// any player can download and read back (the leaderboards attach them to entries).
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		class Content { public string name; public byte[] data; public CSteamID owner; }

		static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		static readonly Dictionary<ulong, Content> shared = new Dictionary<ulong, Content>();
		static readonly HashSet<ulong> downloaded = new HashSet<ulong>();

		internal static void Clear() { files.Clear(); shared.Clear(); downloaded.Clear(); }

		/// <summary>Shares a copy of the data as content owned by that user.</summary>
		internal static UGCHandle_t Publish(string name, byte[] data, CSteamID owner)
		{
			var h = new UGCHandle_t(SteamClient.NextHandle());
			shared[h.m_UGCHandle] = new Content { name = name, data = (byte[])data.Clone(), owner = owner };
			return h;
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			if (!SteamClient.Ready || string.IsNullOrEmpty(pchFile) || pvData == null || cubData < 0 || cubData > pvData.Length) return false;
			var copy = new byte[cubData];
			Array.Copy(pvData, copy, cubData);
			files[pchFile] = copy;
			return true;
		}

		/// <summary>Shares the file as it is now; the reply carries the new content handle.</summary>
		public static SteamAPICall_t FileShare(string pchFile)
		{
			if (!SteamClient.Ready) return SteamAPICall_t.Invalid;
			if (pchFile == null || !files.TryGetValue(pchFile, out byte[] data))
				return SteamClient.Reply(new RemoteStorageFileShareResult_t { m_eResult = EResult.k_EResultFileNotFound, m_hFile = UGCHandle_t.Invalid, m_rgchFilename = pchFile });
			UGCHandle_t h = Publish(pchFile, data, SteamClient.LocalUser);
			return SteamClient.Reply(new RemoteStorageFileShareResult_t { m_eResult = EResult.k_EResultOK, m_hFile = h, m_rgchFilename = pchFile });
		}

		/// <summary>Fetches shared content so GetUGCDetails and UGCRead can see it. The invalid handle gives no call.</summary>
		public static SteamAPICall_t UGCDownload(UGCHandle_t hContent, uint unPriority)
		{
			if (!SteamClient.Ready || hContent == UGCHandle_t.Invalid) return SteamAPICall_t.Invalid;
			if (!shared.TryGetValue(hContent.m_UGCHandle, out Content c))
				return SteamClient.Reply(new RemoteStorageDownloadUGCResult_t { m_eResult = EResult.k_EResultFileNotFound, m_hFile = hContent });
			downloaded.Add(hContent.m_UGCHandle);
			return SteamClient.Reply(new RemoteStorageDownloadUGCResult_t
			{
				m_eResult = EResult.k_EResultOK, m_hFile = hContent, m_nAppID = SteamClient.App, m_nSizeInBytes = c.data.Length,
				m_pchFileName = c.name, m_ulSteamIDOwner = c.owner.m_SteamID
			});
		}

		public static bool GetUGCDetails(UGCHandle_t hContent, out AppId_t pnAppID, out string ppchName, out int pnFileSizeInBytes, out CSteamID pSteamIDOwner)
		{
			pnAppID = default; ppchName = null; pnFileSizeInBytes = 0; pSteamIDOwner = CSteamID.Nil;
			if (!SteamClient.Ready || !downloaded.Contains(hContent.m_UGCHandle)) return false;
			Content c = shared[hContent.m_UGCHandle];
			pnAppID = SteamClient.App; ppchName = c.name; pnFileSizeInBytes = c.data.Length; pSteamIDOwner = c.owner;
			return true;
		}

		/// <summary>Reads downloaded content from an offset; Close (or reading to the end with ContinueReadingUntilFinished)
		/// lets the download go, so reading again needs another UGCDownload.</summary>
		public static int UGCRead(UGCHandle_t hContent, byte[] pvData, int cubDataToRead, uint cOffset, EUGCReadAction eAction)
		{
			if (!SteamClient.Ready || pvData == null || !downloaded.Contains(hContent.m_UGCHandle)) return 0;
			byte[] data = shared[hContent.m_UGCHandle].data;
			int n = cOffset >= data.Length ? 0 : Math.Max(0, Math.Min(Math.Min(cubDataToRead, pvData.Length), data.Length - (int)cOffset));
			if (n > 0) Array.Copy(data, (int)cOffset, pvData, 0, n);
			if (eAction == EUGCReadAction.k_EUGCRead_Close || (eAction == EUGCReadAction.k_EUGCRead_ContinueReadingUntilFinished && cOffset + n >= data.Length))
				downloaded.Remove(hContent.m_UGCHandle);
			return n;
		}
	}
}
