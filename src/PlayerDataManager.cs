using SmartLocalization;
using UnityEngine;

/// <summary>
/// Keeps the current player profile and stores it in PlayerPrefs as JSON under one key. The static
/// methods act on the scene's instance.
/// </summary>
public class PlayerDataManager : UnitySingleton<PlayerDataManager>
{
    public const string PLAYER_DATA_KEY = "Player Data";

    public PlayerData playerData = new PlayerData();

    /// <summary>
    /// Reads the saved profile; with nothing saved the profile is a new one.
    /// </summary>
    public static void Load()
    {
        PlayerData loaded = null;

        if (PlayerPrefs.HasKey(PLAYER_DATA_KEY))
        {
            loaded = JsonUtility.FromJson<PlayerData>(PlayerPrefs.GetString(PLAYER_DATA_KEY));
        }

        instance.playerData = loaded != null ? loaded : new PlayerData();
    }

    /// <summary>
    /// Each save counts in timesPlayed, so a profile that has been saved once is no longer new.
    /// </summary>
    public static void Save()
    {
        PlayerData playerData = instance.playerData;
        playerData.timesPlayed++;
        playerData.timestamp = System.DateTime.Now;

        PlayerPrefs.SetString(PLAYER_DATA_KEY, Serialize(playerData));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Starts a fresh profile. It is written only at the next Save, so the old one stays on disk
    /// until then.
    /// </summary>
    public static void Create()
    {
        instance.playerData = new PlayerData();
    }

    public static string Serialize(PlayerData playerData)
    {
        return JsonUtility.ToJson(playerData);
    }

    /// <summary>
    /// Switches the texts to the language and remembers the choice for the next start.
    /// </summary>
    public void ChangeLanguage(string code)
    {
        LanguageManager.Instance.ChangeLanguage(code);
        PlayerData.SetLanguage(code);
    }
}
