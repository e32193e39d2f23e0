/*
 * Wraps Steam leaderboard, cloud-file and stats calls in short-lived Unity objects. Each public
 * static method creates a new GameObject with this component. Its OnEnable starts Steam, registers
 * the result handlers and starts a queue runner, and the method then queues one coroutine on it.
 * That coroutine runs a chain of steps. Each step sets steamState to an in-progress value, issues
 * an asynchronous Steam call, and checks again every frame until the matching handler replaces
 * steamState with a success or error value; SteamAPI.RunCallbacks in Update delivers those
 * handlers. The handlers also store the handles that later steps read, so the steps must run in
 * the order the coroutines use, and results go back through the caller's onComplete before the
 * object destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using System;
using UnityEngine;

public class SteamWrapper : UnityEngine.MonoBehaviour
{

    #region Achievements

    /// <summary>
    /// Stat and achievement API names. Callers pass them as strings to UpdateMaxStat and
    /// SetAchievement, which hand them to SteamUserStats unchanged.
    /// </summary>
    public const string MAX_EVENTS_CLASS = "MAX_EVENTS_CLASS";
    public const string MAX_ITALIAN_CARS = "MAX_ITALIAN_CARS";

    public const string TIME_TRIAL_EVENTS_WON = "TIME_TRIAL_EVENTS_WON";
    public const string SINGLE_RACE_EVENTS_WON = "SINGLE_RACE_EVENTS_WON";
    public const string EVENTS_WON = "EVENTS_WON";

    public const string MAX_SPEED_RECORD = "MAX_SPEED_RECORD";
    public const string MAX_CARS_COLLECTED = "MAX_CARS_COLLECTED";

    public const string CG_ACH_01 = "CG_ACH_01";
    public const string CG_ACH_02 = "CG_ACH_02";
    public const string CG_ACH_03 = "CG_ACH_03";
    public const string CG_ACH_04 = "CG_ACH_04";
    public const string CG_ACH_05 = "CG_ACH_05";
    public const string CG_ACH_06 = "CG_ACH_06";
    public const string CG_ACH_07 = "CG_ACH_07";
    public const string CG_ACH_08 = "CG_ACH_08";
    public const string CG_ACH_09 = "CG_ACH_09";
    public const string CG_ACH_10 = "CG_ACH_10";
    public const string CG_ACH_11 = "CG_ACH_11";
    public const string CG_ACH_12 = "CG_ACH_12";
    public const string CG_ACH_13 = "CG_ACH_13";
    public const string CG_ACH_14 = "CG_ACH_14";
    public const string CG_ACH_15 = "CG_ACH_15";
    public const string CG_ACH_16 = "CG_ACH_16";
    public const string CG_ACH_17 = "CG_ACH_17";
    public const string CG_ACH_18 = "CG_ACH_18";
    public const string CG_ACH_19 = "CG_ACH_19";
    public const string CG_ACH_20 = "CG_ACH_20";
    
    #endregion

    /// <summary>
    /// Every upload writes and shares this one remote file name. Each upload therefore overwrites
    /// the previous content before the new file's handle is attached to the score.
    /// </summary>
    private const string FILE_NAME = "leaderboard.dat";

    #region Steamworks

    /// <summary>
    /// A CallResult delivers the answer to one specific API call. Each step passes the
    /// SteamAPICall_t it got back to Set, and the handler runs during a later
    /// SteamAPI.RunCallbacks.
    /// </summary>
    CallResult<LeaderboardFindResult_t> LeaderboardFindResult;
    CallResult<LeaderboardScoresDownloaded_t> LeaderboardScoresDownloaded;
    CallResult<LeaderboardScoreUploaded_t> LeaderboardScoreUploaded;
    CallResult<LeaderboardUGCSet_t> LeaderboardUGCSet;
    CallResult<RemoteStorageFileShareResult_t> RemoteStorageFileShareResult;
    CallResult<RemoteStorageDownloadUGCResult_t> RemoteStorageDownloadUGCResult;

    /// <summary>
    /// Handles written by the handlers and read by later steps. The find step supplies the
    /// leaderboard, the download step supplies the entries and their count, and file sharing or the
    /// entry being downloaded supplies the UGC handle.
    /// </summary>
    SteamLeaderboard_t m_SteamLeaderboard;
    SteamLeaderboardEntries_t m_SteamLeaderboardEntries;
    LeaderboardScoresDownloaded_t m_LeaderboardScoresDownloaded;
    UGCHandle_t m_UGCHandle;

    #endregion

    /// <summary>
    /// False when SteamAPI.Init failed. In that case Update neither pumps callbacks nor counts down
    /// the lifetime.
    /// </summary>
    bool isInitialized = false;

    /// <summary>
    /// Pending coroutines for this instance. The public static methods each put exactly one action
    /// here.
    /// </summary>
    Queue<IEnumerator> actions = new Queue<IEnumerator>();

    /// <summary>
    /// Progress flag shared by the waiting steps and the Steam handlers, which overwrite it. Only
    /// one step may be in flight per instance.
    /// </summary>
    public SteamState steamState;

    /// <summary>
    /// Seconds of frame time accumulated while Steam is initialised, compared against TIME_TO_LIVE.
    /// </summary>
    private float timeToLive = 0;
    public float TIME_TO_LIVE = 10f;

    /// <summary>
    /// Unlike the CallResults, these Callbacks are not bound to one call handle. They fire for any
    /// matching stats event while registered.
    /// </summary>
    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected Callback<UserStatsStored_t> m_UserStatsStored;

    private void OnEnable()
    {
        // The CallResults and Callbacks below are created even when init fails. The leaderboard
        // coroutines check isInitialized themselves and report false instead of calling Steam.
        isInitialized = SteamAPI.Init();

        LeaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
        LeaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
        LeaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
        LeaderboardUGCSet = CallResult<LeaderboardUGCSet_t>.Create(OnLeaderboardUGCSet);
        RemoteStorageFileShareResult = CallResult<RemoteStorageFileShareResult_t>.Create(OnRemoteStorageFileShareResult);
        RemoteStorageDownloadUGCResult = CallResult<RemoteStorageDownloadUGCResult_t>.Create(OnRemoteStorageDownloadUGCResult);

        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);

        // Keeps the wrapper alive across scene loads so that a pending Steam call can still
        // finish.
        DontDestroyOnLoad(gameObject);
        // When this runs the queue is still empty, because the static caller enqueues only after
        // AddComponent returns. The action is therefore picked up on a following frame.
        StartCoroutine(Process());
    }

    private void Update()
    {
        if (!isInitialized) return;

        // Lifetime limit. Destroying the object stops every coroutine on it, so a step whose
        // callback never arrives is cut off here and that action's onComplete is not invoked. With
        // the default of 10, this happens once ten seconds of deltaTime have added up.
        timeToLive += Time.deltaTime;
        if (timeToLive >= TIME_TO_LIVE)
        {
            Destroy(gameObject);
        }

        // Every handler below, and so every waiting loop in the Actions region, depends on this
        // pump running each frame. Destroy takes effect only after the current frame, so callbacks
        // are still pumped on the frame the limit is hit.
        SteamAPI.RunCallbacks();
    }

    

    #region Queue

    private void EnqueueAction(IEnumerator aAction)
    {
        actions.Enqueue(aAction);
    }

    /// <summary>
    /// Runs queued actions one after another until the object is destroyed. Yielding StartCoroutine
    /// makes the next action wait for the whole previous one, including its nested steps.
    /// </summary>
    private IEnumerator Process()
    {
        while (true)
        {
            if (actions.Count > 0)
            {
                yield return StartCoroutine(actions.Dequeue());
            }
            else
            {
                // Idle: checks the queue again next frame.
                yield return null;
            }
        }
    }

    #endregion

    #region Public

    /// <summary>
    /// Runs five steps in order: find the leaderboard, write the file, share it, upload the score,
    /// and attach the file. onComplete gets true only when all five succeed.
    /// </summary>
    public static void UploadScore(LeaderboardEntry entry, Action<bool> onComplete)
    {
        var sw = new GameObject("SteamWrapper_UploadScore_"+entry.leaderboardId).AddComponent<SteamWrapper>();
        sw.EnqueueAction(sw.UploadScoreCR(entry, onComplete));
    }

    /// <summary>
    /// Reports the global top entries, ranks 1 to 5, with player names and UGC handles filled in.
    /// </summary>
    public static void LoadEntries(string leaderboardId, Action<bool, List<LeaderboardEntry>> onComplete)
    {
        var sw = new GameObject("SteamWrapper_LoadEntries_" + leaderboardId).AddComponent<SteamWrapper>();
        sw.EnqueueAction(sw.DownloadEntriesCR(leaderboardId, onComplete));
    }

    /// <summary>
    /// Reports the signed-in user's entry. If the user has no entry, it reports success with a null
    /// entry.
    /// </summary>
    public static void LoadEntryForUser(string leaderboardId, Action<bool, LeaderboardEntry> onComplete)
    {
        var sw = new GameObject("SteamWrapper_LoadEntryForUser_" + leaderboardId).AddComponent<SteamWrapper>();
        sw.EnqueueAction(sw.LoadEntryForUserCR(leaderboardId, onComplete));
    }

    /// <summary>
    /// Fetches the file attached to entry.hUGC and returns its content parsed as a new
    /// LeaderboardEntry.
    /// </summary>
    public static void DownloadUGC(LeaderboardEntry entry, Action<bool, LeaderboardEntry> onComplete)
    {
        var sw = new GameObject("SteamWrapper_DownloadUGC_" + entry.steamIDUser).AddComponent<SteamWrapper>();
        sw.EnqueueAction(sw.DownloadUGCCR(entry, onComplete));
    }

    /// <summary>
    /// Keeps the stat at the larger of its stored value and statValue. When the stat grew, it also
    /// shows progress toward achName out of maxStatValue.
    /// </summary>
    public static void UpdateMaxStat(string statName, string achName, int statValue, int maxStatValue){
        var sw = new GameObject("SteamWrapper_UpdateMaxStat_" + statName).AddComponent<SteamWrapper>();
        sw.EnqueueAction(sw.UpdateMaxStatCR(statName, achName, statValue, maxStatValue));
    }

    /// <summary>
    /// Unlocks achName, then stores stats only if the unlock call returned true.
    /// </summary>
    public static void SetAchievement(string achName)
    {
        var sw = new GameObject("SteamWrapper_SetAchievement_" + achName).AddComponent<SteamWrapper>();
        sw.EnqueueAction(sw.SetAchievementCR(achName));
    }

    public static void ClearAchievements()
    {
        var sw = new GameObject("Clear Achievements").AddComponent<SteamWrapper>();
        sw.EnqueueAction(sw.ClearAchievementsCR());
    }


    #endregion

    #region Coroutines

    private IEnumerator ClearAchievementsCR(){
        // Passing true also clears achievements, not only stats. This coroutine does not destroy
        // its object; the lifetime limit in Update removes it.
        SteamUserStats.ResetAllStats(true);
        yield return null;
    }

    private IEnumerator SetAchievementCR(string achName)
    {
        // Stats are loaded before SetAchievement acts on them. The outcome of the request is not
        // checked, so the unlock below runs either way.
        yield return StartCoroutine(RequestCurrentStats());

        // set achievement
        if (SteamUserStats.SetAchievement(achName))
        {
            // Only a successful local unlock is committed to the server.
            yield return StartCoroutine(StoreStats());
        }

        Destroy(gameObject);
    }

    private IEnumerator UpdateMaxStatCR(string statName, string achName, int statValue, int maxStatValue)
    {
        yield return StartCoroutine(RequestCurrentStats());

        // Update max
        int storedValue;
        // If the stat name is unknown, nothing is written, stored or indicated.
        bool foundStat = SteamUserStats.GetStat(statName, out storedValue);
        if (foundStat)
        {
            // Example: stored 3 and statValue 5 writes 5, stores it, then indicates progress 5 of
            // maxStatValue. Stored 7 and statValue 5 writes 7 back unchanged, stores it, and shows
            // no progress.
            int maxStat = Math.Max(statValue, storedValue);
            SteamUserStats.SetStat(statName, maxStat);

            yield return StartCoroutine(StoreStats());

            // Progress is shown only when this call raised the stat, using the new maximum as the
            // current progress.
            if (statValue > storedValue)
            {
                SteamUserStats.IndicateAchievementProgress(achName,(uint)maxStat, (uint)maxStatValue);
            }
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Synchronous overload that reports SetAchievement's return value directly. It does not create
    /// a wrapper, request stats first, or store them afterwards, so the caller has to handle both.
    /// </summary>
    public static void SetAchievement(string achName, Action<bool> onComplete){
        onComplete(SteamUserStats.SetAchievement(achName));
    }

    private IEnumerator UploadScoreCR(LeaderboardEntry entry, Action<bool> onComplete)
    {
        // Fails at once. Update does not pump callbacks without Steam, so the waiting steps below
        // would never end.
        if (!isInitialized)
        {
            onComplete(false);
            Destroy(gameObject);
            yield break;
        }

        // Load Leaderboard
        yield return StartCoroutine(FindLeaderboard(entry.leaderboardId));
        if (steamState == SteamState.LOADING_LEADERBOARD_ERROR)
        {
            onComplete(false);
            yield break;
        }

        // Write file
        FileWrite(entry);
        // FileWrite is synchronous, so its state is final as soon as it returns.
        if (steamState == SteamState.WRITING_FILE_ERROR)
        {
            onComplete(false);
            Destroy(gameObject);
            yield break;
        }

        // File share
        yield return StartCoroutine(FileShare());
        // A successful share leaves the shared file's UGC handle in m_UGCHandle, which the attach
        // step below reads.
        if (steamState == SteamState.SHARING_FILE_ERROR)
        {
            onComplete(false);
            Destroy(gameObject);
            yield break;
        }

        // Upload score
        yield return StartCoroutine(UploadScore(entry.score));
        // Each check matches only its own step's error value. Any other state, including success,
        // moves on to the next step.
        if (steamState == SteamState.UPLOADING_SCORE_ERROR)
        {
            onComplete(false);
            Destroy(gameObject);
            yield break;
        }

        // Upload UGC (file)
        yield return StartCoroutine(AttachLeaderboardUGC());
        if (steamState == SteamState.ATTACHING_LEADERBOARD_UGC_ERROR)
        {
            onComplete(false);
            Destroy(gameObject);
            yield break;
        }

        onComplete(true);
        Destroy(gameObject);
    }

    private IEnumerator LoadEntryForUserCR(string leaderboardId, Action<bool, LeaderboardEntry> onComplete)
    {
        if (!isInitialized)
        {
            onComplete(false, null);
            Destroy(gameObject);
            yield break;
        }

        // Load Leaderboard
        yield return StartCoroutine(FindLeaderboard(leaderboardId));
        if (steamState == SteamState.LOADING_LEADERBOARD_ERROR)
        {
            onComplete(false, null);
            Destroy(gameObject);
            yield break;
        }

        // Load Leaderboard Entries
        yield return StartCoroutine(DownloadLeaderboardForUser());
        if (steamState == SteamState.DOWNLOAD_LEADERBOARD_ENTRIES_ERROR)
        {
            onComplete(false, null);
            Destroy(gameObject);
            yield break;
        }

        // Read Leaderboard Entries
        var lid = new LeaderboardEntry_t();
        // Only one user was requested, so their row, if any, is at index 0. The null buffer with
        // size 0 asks for no extra detail values.
        var result = SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, 0, out lid, null, 0);
        print("GetDownloadedLeaderboardEntry(" + m_SteamLeaderboardEntries + ", 0, out LeaderboardEntry, null, 0) - " + result + " -- " + lid.m_steamIDUser + " -- " + lid.m_nGlobalRank + " -- " + lid.m_nScore + " -- " + lid.m_cDetails + " -- " + lid.m_hUGC);

        // A user with no entry is not an error: onComplete gets true with a null entry.
        if (!result)
        {
            onComplete(true, null);
            Destroy(gameObject);
            yield break;
        }

        // Only id, rank and score are copied here. Player name and UGC handle are not set on this
        // path.
        var entry = new LeaderboardEntry();
        entry.steamIDUser = lid.m_steamIDUser;
        entry.globalRank = lid.m_nGlobalRank;
        entry.score = lid.m_nScore;

        onComplete(true, entry);
        Destroy(gameObject);
    }

    private IEnumerator DownloadEntriesCR(string leaderboardId, Action<bool, List<LeaderboardEntry>> onComplete)
    {
        if (!isInitialized)
        {
            onComplete(false, null);
            Destroy(gameObject);
            yield break;
        }

        // Load Leaderboard
        yield return StartCoroutine(FindLeaderboard(leaderboardId));
        if (steamState == SteamState.LOADING_LEADERBOARD_ERROR)
        {
            onComplete(false, null);
            Destroy(gameObject);
            yield break;
        }

        // Load Leaderboard Entries
        yield return StartCoroutine(DownloadLeaderboardEntries());
        if (steamState == SteamState.DOWNLOAD_LEADERBOARD_ENTRIES_ERROR)
        {
            onComplete(false, null);
            Destroy(gameObject);
            yield break;
        }

        // Read Leaderboard Entries
        var entries = new List<LeaderboardEntry>();
        // m_cEntryCount comes from OnLeaderboardScoresDownloaded. With the requested range of
        // ranks 1 to 5 it is at most five.
        for (int i = 0; i < m_LeaderboardScoresDownloaded.m_cEntryCount; i++)
        {
            var lid = new LeaderboardEntry_t();
            var result = SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, i, out lid, null, 0);
            print("GetDownloadedLeaderboardEntry(" + m_SteamLeaderboardEntries + ", 0, out LeaderboardEntry, null, 0) - " + result + " -- " + lid.m_steamIDUser + " -- " + lid.m_nGlobalRank + " -- " + lid.m_nScore + " -- " + lid.m_cDetails + " -- " + lid.m_hUGC);

            // Entries whose read fails are skipped. The list can then be shorter than the count,
            // or empty, and success is still reported.
            if (result)
            {
                var entry = new LeaderboardEntry();
                entry.steamIDUser = lid.m_steamIDUser;
                entry.playerName = SteamFriends.GetFriendPersonaName(lid.m_steamIDUser);
                entry.globalRank = lid.m_nGlobalRank;
                entry.score = lid.m_nScore;
                entry.hUGC = lid.m_hUGC;

                // After the loop this field holds the handle of the last entry read, and nothing
                // later in this coroutine reads it.
                m_UGCHandle = lid.m_hUGC;

                entries.Add(entry);
            }
        }

        onComplete(true, entries);
        Destroy(gameObject);
    }

    private IEnumerator DownloadUGCCR(LeaderboardEntry entry, Action<bool, LeaderboardEntry> onComplete)
    {
        if (!isInitialized)
        {
            onComplete(false, null);
            Destroy(gameObject);
            yield break;
        }

        // The download and read steps work on the field, so the caller's handle is copied into it
        // first.
        m_UGCHandle = entry.hUGC;

        // UGCDownload
        yield return StartCoroutine(UGCDownload());
        if (steamState == SteamState.DOWNLOADING_UGC_RESULT_ERROR)
        {
            onComplete(false, null);
            Destroy(gameObject);
            yield break;
        }

        // UGCRead
        string json = UGCRead();
        // UGCRead is synchronous and sets its error state only for a zero handle.
        if (steamState == SteamState.READING_UGC_RESULT_ERROR)
        {
            onComplete(false, null);
            Destroy(gameObject);
            yield break;
        }

        // Create Entry
        onComplete(true, UnityEngine.JsonUtility.FromJson<LeaderboardEntry>(json));
        Destroy(gameObject);
    }

    #endregion

    #region Actions

    private IEnumerator RequestCurrentStats()
    {
        steamState = SteamState.RECEIVING_STATS;

        // If the request cannot be sent at all, the state becomes an error at once and the wait
        // loop below is skipped. Otherwise OnUserStatsReceived ends the wait.
        if (!SteamUserStats.RequestCurrentStats()) steamState = SteamState.RECEIVING_STATS_ERROR;

        while (steamState == SteamState.RECEIVING_STATS)
        {
            yield return null;
        }

    }

    private IEnumerator StoreStats()
    {
        steamState = SteamState.STORING_STATS;

        // The return value is ignored. The wait ends when OnUserStatsStored fires, and that
        // handler sets success whatever the result.
        SteamUserStats.StoreStats();

        while (steamState == SteamState.STORING_STATS)
        {
            yield return null;
        }

    }

    private IEnumerator FindLeaderboard(string leaderboardId)
    {
        steamState = SteamState.LOADING_LEADERBOARD;

        var handle = SteamUserStats.FindLeaderboard(leaderboardId);
        // Set ties the answer to this call. OnLeaderboardFindResult then stores the leaderboard
        // handle that every later leaderboard step uses.
        LeaderboardFindResult.Set(handle, null);

        print("FindLeaderboard(" + leaderboardId + ") - " + handle);

        while (steamState == SteamState.LOADING_LEADERBOARD)
        {
            yield return null;
        }

    }

    private IEnumerator DownloadLeaderboardForUser()
    {
        steamState = SteamState.DOWNLOAD_LEADERBOARD_ENTRIES;

        // Asks only for the signed-in user's row.
        var Users = new CSteamID[] { SteamUser.GetSteamID() };
        var handle = SteamUserStats.DownloadLeaderboardEntriesForUsers(m_SteamLeaderboard, Users, Users.Length);
        LeaderboardScoresDownloaded.Set(handle, null);

        print("DownloadLeaderboardEntriesForUsers(" + m_SteamLeaderboard + ", " + Users + ", " + Users.Length + ") - " + handle);

        while (steamState == SteamState.DOWNLOAD_LEADERBOARD_ENTRIES)
        {
            yield return null;
        }

    }

    private IEnumerator DownloadLeaderboardEntries()
    {
        steamState = SteamState.DOWNLOAD_LEADERBOARD_ENTRIES;

        // Global ranks 1 through 5 inclusive, which is the top five.
        var handle = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 5);
        LeaderboardScoresDownloaded.Set(handle, null);

        print("DownloadLeaderboardEntries(" + m_SteamLeaderboard + ", ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 5) - " + handle);

        while (steamState == SteamState.DOWNLOAD_LEADERBOARD_ENTRIES)
        {
            yield return null;
        }

    }

    private IEnumerator UploadScore(int score)
    {
        steamState = SteamState.UPLOADING_SCORE;

        // ForceUpdate replaces the stored score even when the new score is lower. No detail ints
        // are sent.
        var handle = SteamUserStats.UploadLeaderboardScore(m_SteamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, score, null, 0);
        LeaderboardScoreUploaded.Set(handle, null);

        print("UploadLeaderboardScore(" + m_SteamLeaderboard + ", ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, " + score + ", null, 0) - " + handle);

        while (steamState == SteamState.UPLOADING_SCORE)
        {
            yield return null;
        }

    }

    private IEnumerator AttachLeaderboardUGC()
    {
        steamState = SteamState.ATTACHING_LEADERBOARD_UGC;

        // m_UGCHandle must already hold the handle that FileShare produced.
        var handle = SteamUserStats.AttachLeaderboardUGC(m_SteamLeaderboard, m_UGCHandle);
        LeaderboardUGCSet.Set(handle, null);

        print("SteamUserStats.AttachLeaderboardUGC(" + m_SteamLeaderboard + ", " + UGCHandle_t.Invalid + ") - " + handle);

        while (steamState == SteamState.ATTACHING_LEADERBOARD_UGC)
        {
            yield return null;
        }

    }

    private IEnumerator UGCDownload()
    {
        steamState = SteamState.DOWNLOADING_UGC_RESULT;

        // The second argument is the download priority passed to Steam.
        var handle = SteamRemoteStorage.UGCDownload(m_UGCHandle, 0);
        RemoteStorageDownloadUGCResult.Set(handle, null);

        print("UGCDownload(" + m_UGCHandle + ", 0) - " + handle);

        while (steamState == SteamState.DOWNLOADING_UGC_RESULT)
        {
            yield return null;
        }

    }

    private string UGCRead()
    {
        steamState = SteamState.READING_UGC_RESULT;

        int fileSizeInBytes = 0;
        AppId_t appId;
        string fileName;
        CSteamID steamIDOwner;
        // A zero handle is treated as no attached file: the state is set to error and an empty
        // string is returned.
        if (m_UGCHandle != (UGCHandle_t)0)
        {

            // Only the size is used below. The details call's success is logged but not checked.
            bool resultUGCDetails = SteamRemoteStorage.GetUGCDetails(m_UGCHandle, out appId, out fileName, out fileSizeInBytes, out steamIDOwner);

            print("GetUGCDetails(m_UGCHandle, out AppID, Name, out FileSizeInBytes, out SteamIDOwner) : " + resultUGCDetails + " -- " + appId + " -- " + fileName + " -- " + fileSizeInBytes + " -- " + steamIDOwner);
        }
        else
        {
            print("GetUGCDetails(m_UGCHandle, out AppID, Name, out FileSizeInBytes, out SteamIDOwner) : ");
            steamState = SteamState.READING_UGC_RESULT_ERROR;
            return string.Empty;
        }

        // The buffer is sized from the reported file size. Reading starts at offset 0 with
        // k_EUGCRead_Close, and only the nRead bytes actually read are decoded. On this path
        // steamState stays READING_UGC_RESULT, which the caller accepts because it checks only for
        // the error value.
        byte[] json = new byte[fileSizeInBytes];
        int nRead = SteamRemoteStorage.UGCRead(m_UGCHandle, json, fileSizeInBytes, 0, EUGCReadAction.k_EUGCRead_Close);
        string strJson = System.Text.Encoding.UTF8.GetString(json, 0, nRead);
        print("UGCRead(" + m_UGCHandle + ", Data, m_FileSizeInBytes, 0, EUGCReadAction.k_EUGCRead_Close) - " + nRead + " -- " + strJson);

        return strJson;
    }

    private void FileWrite(LeaderboardEntry entry)
    {
        steamState = SteamState.WRITING_FILE;

        // Whatever ToString returns is what DownloadUGC later parses as JSON.
        string json = entry.ToString();
        // The buffer is sized with UTF-8 so that multibyte characters fit. For example, a string
        // with one two-byte character makes Data one byte longer than json.Length.
        byte[] Data = new byte[System.Text.Encoding.UTF8.GetByteCount(json)];
        System.Text.Encoding.UTF8.GetBytes(json, 0, json.Length, Data, 0);
        bool result = SteamRemoteStorage.FileWrite(FILE_NAME, Data, Data.Length);

        print("FileWrite(leaderboard.dat, Data, " + Data.Length + ") - " + result);

        if (result)
        {
            steamState = SteamState.WRITING_FILE_SUCCESS;
        }
        else
        {
            steamState = SteamState.WRITING_FILE_ERROR;
        }

    }

    private IEnumerator FileShare()
    {
        steamState = SteamState.SHARING_FILE;

        SteamAPICall_t handle = SteamRemoteStorage.FileShare(FILE_NAME);
        // OnRemoteStorageFileShareResult sets m_UGCHandle to the shared file's handle, which is
        // then attached to the score.
        RemoteStorageFileShareResult.Set(handle, null);

        print("FileShare(leaderboard.dat) - " + handle);

        while (steamState == SteamState.SHARING_FILE)
        {
            yield return null;
        }

    }

    #endregion

    #region Steam Callbacks

    private void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
    {
        UnityEngine.Debug.Log("[" + LeaderboardFindResult_t.k_iCallback + " - LeaderboardFindResult] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_bLeaderboardFound);
        // Only m_bLeaderboardFound is checked. Zero means no leaderboard of that name and counts
        // as an error.
        if (pCallback.m_bLeaderboardFound != 0)
        {
            steamState = SteamState.LOADING_LEADERBOARD_SUCCESS;
            m_SteamLeaderboard = pCallback.m_hSteamLeaderboard;
        }
        else
        {
            steamState = SteamState.LOADING_LEADERBOARD_ERROR;
        }
    }

    void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {

        UnityEngine.Debug.Log("[" + LeaderboardScoresDownloaded_t.k_iCallback + " - LeaderboardScoresDownloaded] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_hSteamLeaderboardEntries + " -- " + pCallback.m_cEntryCount);

        m_SteamLeaderboardEntries = pCallback.m_hSteamLeaderboardEntries;
        // The whole result is kept because DownloadEntriesCR reads m_cEntryCount from it.
        m_LeaderboardScoresDownloaded = pCallback;

        // Only an I/O failure is an error. An empty download still succeeds and yields zero
        // entries.
        if (bIOFailure)
        {
            steamState = SteamState.DOWNLOAD_LEADERBOARD_ENTRIES_ERROR;
        }
        else
        {
            steamState = SteamState.DOWNLOAD_LEADERBOARD_ENTRIES_SUCCESS;
        }

    }

    void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
    {
        UnityEngine.Debug.Log("[" + LeaderboardScoreUploaded_t.k_iCallback + " - LeaderboardScoreUploaded] - " + pCallback.m_bSuccess + " -- " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_nScore + " -- " + pCallback.m_bScoreChanged + " -- " + pCallback.m_nGlobalRankNew + " -- " + pCallback.m_nGlobalRankPrevious);

        // Both a transport failure and an m_bSuccess of zero fail the upload.
        if (bIOFailure || pCallback.m_bSuccess == 0)
        {
            steamState = SteamState.UPLOADING_SCORE_ERROR;
        }
        else
        {
            steamState = SteamState.UPLOADING_SCORE_SUCCESS;
        }

    }

    void OnLeaderboardUGCSet(LeaderboardUGCSet_t pCallback, bool bIOFailure)
    {
        UnityEngine.Debug.Log("[" + LeaderboardUGCSet_t.k_iCallback + " - LeaderboardUGCSet] - " + pCallback.m_eResult + " -- " + pCallback.m_hSteamLeaderboard);

        // Only an I/O failure is checked here. m_eResult is logged but does not change the state.
        if (bIOFailure)
        {
            steamState = SteamState.ATTACHING_LEADERBOARD_UGC_ERROR;
        }
        else
        {
            steamState = SteamState.ATTACHING_LEADERBOARD_UGC_SUCCESS;
        }

    }

    private void OnRemoteStorageFileShareResult(RemoteStorageFileShareResult_t pCallback, bool bIOFailure)
    {
        UnityEngine.Debug.Log("[" + RemoteStorageFileShareResult_t.k_iCallback + " - RemoteStorageFileShareResult] - " + pCallback.m_eResult + " -- " + pCallback.m_hFile);

        if (pCallback.m_eResult == EResult.k_EResultOK)
        {
            
            steamState = SteamState.SHARING_FILE_SUCCESS;

            m_UGCHandle = pCallback.m_hFile;
        }
        else
        {
            steamState = SteamState.SHARING_FILE_ERROR;
        }

        // Checked after the result so that an I/O failure overrides a success state. In that case
        // m_UGCHandle may already have been set above.
        if (bIOFailure)
        {
            steamState = SteamState.SHARING_FILE_ERROR;
        }

    }

    private void OnRemoteStorageDownloadUGCResult(RemoteStorageDownloadUGCResult_t pCallback, bool bIOFailure)
    {
        UnityEngine.Debug.Log("[" + RemoteStorageDownloadUGCResult_t.k_iCallback + " - RemoteStorageDownloadUGCResult] - " + pCallback.m_eResult + " -- " + pCallback.m_hFile + " -- " + pCallback.m_nAppID + " -- " + pCallback.m_nSizeInBytes + " -- " + pCallback.m_pchFileName + " -- " + pCallback.m_ulSteamIDOwner);

        // Either a transport failure or any result other than OK fails the download.
        if (bIOFailure || pCallback.m_eResult != EResult.k_EResultOK)
        {
            steamState = SteamState.DOWNLOADING_UGC_RESULT_ERROR;
        }
        else
        {
            steamState = SteamState.DOWNLOADING_UGC_RESULT_SUCCESS;
        }

    }



    /// <summary>
    /// Any received-stats event ends the RequestCurrentStats wait, whether or not its result is OK.
    /// </summary>
    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {        steamState = pCallback.m_eResult == EResult.k_EResultOK ? SteamState.RECEIVING_STATS_SUCCESS : SteamState.RECEIVING_STATS_ERROR;    }

    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {        
        // Success is set without looking at the callback's result. That is what ends the
        // StoreStats wait.
        steamState = SteamState.STORING_STATS_SUCCESS;    }


    #endregion

    #region States

    /// <summary>
    /// Mostly groups of three: an in-progress value that a step waits on, then success and error
    /// values. The handlers write those, or FileWrite and UGCRead do directly. NONE is the default
    /// before any step runs.
    /// </summary>
    public enum SteamState
    {
        NONE,
        LOADING_LEADERBOARD,
        LOADING_LEADERBOARD_SUCCESS,
        LOADING_LEADERBOARD_ERROR,
        UPLOADING_SCORE,
        UPLOADING_SCORE_SUCCESS,
        UPLOADING_SCORE_ERROR,
        ATTACHING_LEADERBOARD_UGC,
        ATTACHING_LEADERBOARD_UGC_SUCCESS,
        ATTACHING_LEADERBOARD_UGC_ERROR,
        WRITING_FILE,
        WRITING_FILE_SUCCESS,
        WRITING_FILE_ERROR,
        SHARING_FILE,
        SHARING_FILE_SUCCESS,
        SHARING_FILE_ERROR,
        DOWNLOADING_UGC_RESULT,
        DOWNLOADING_UGC_RESULT_SUCCESS,
        DOWNLOADING_UGC_RESULT_ERROR,
        READING_UGC_RESULT,
        READING_UGC_RESULT_SUCCESS,
        READING_UGC_RESULT_ERROR,
        DOWNLOAD_LEADERBOARD_ENTRIES,
        DOWNLOAD_LEADERBOARD_ENTRIES_SUCCESS,
        DOWNLOAD_LEADERBOARD_ENTRIES_ERROR,
        RECEIVING_STATS,
        RECEIVING_STATS_SUCCESS,
        RECEIVING_STATS_ERROR,
        STORING_STATS,
        STORING_STATS_SUCCESS,
        STORING_STATS_ERROR,

    }

    #endregion
}
