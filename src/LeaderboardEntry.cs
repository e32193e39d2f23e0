/*
 * Holds one leaderboard row: a Steam user with rank, score, name, avatar and car choices, plus a
 * content handle that is left out of serialization. ToString returns the serialized fields as JSON
 * through JsonUtility.
 */
using Steamworks;
using UnityEngine;

public class LeaderboardEntry
{
    public CSteamID steamIDUser;
    public int globalRank;
    public int score;
    public string leaderboardId;

    public int avatarHelmetId;
    public int avatarGoggleId;
    public int avatarMoustacheId;
    public int avatarFaceId;
    public int selectedCarId;
    public int carColorId;

    public string playerName;
    [System.NonSerialized] public UGCHandle_t hUGC;

    public string ToString()
    {
        return JsonUtility.ToJson(this);
    }
}
