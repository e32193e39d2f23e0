/*
 * Holds a player's saved progress: coins, avatar and car choices, owned cars, event results, time
 * trial results and the current championship, with id lookups over each list. Static members read
 * and write device settings through PlayerPrefs: mute flags, resolution, quality, language and key
 * bindings. Each setting falls back to a default when its key is absent. A new instance starts
 * with one car, 50,000 coins and an empty championship.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class PlayerData
{
    public const string RACE_MUTE_KEY = "Race Mute key";
    public const string MENU_MUTE_KEY = "Menu Mute key";
    /// <summary>
    /// This is a prefix, not a full key: key bindings are stored under this text plus the binding
    /// name, for example "Key Map Brake".
    /// </summary>
    public const string KEY_MAP_KEY = "Key Map ";
    public const string RESOLUTION_KEY = "Resolution Key";
    public const string QUALITY_KEY = "Quality Key";
    public const string LANGUAGE_KEY = "Language Key";

    public enum RaceType
    {
        NORMAL,
        QUICK_RACE,
        TIME_TRIAL,
        ONLINE,
        CHAMPIONSHIP
    }

    /// <summary>
    /// Public so it is serialized with the rest; writing it directly skips the clamp applied by the
    /// coins property.
    /// </summary>
    public int _coins;
    public int avatarHelmetId;
    public int avatarGoggleId;
    public int avatarMoustacheId;
    public int avatarFaceId;
    public int selectedCarId;

    public int lastPlayedEventId;
    public int lastTimeTrialId;
    public int lastOnlineEventId;

    public string playerName;

    [Serializable]
    public class CarProfile
    {
        public int id;
        public int colorId;
        public int upgradeLevel;
        public int maxUpgradeLevel;
    }

    [Serializable]
    public class EventProfile
    {
        public int id;
        public int bestPosition;

        //Championship
        public int bestMissionPosition;
        public double bestMissionTime;
        public ChampionshipProfile championship;
    }

    /// <summary>
    /// ResetChampionship replaces this with an empty profile, and the constructor also calls
    /// ResetChampionship.
    /// </summary>
    public ChampionshipProfile currentChampionship;

    [Serializable]
    public class ChampionshipProfile
    {
        public int id;
        public List<RaceResultsProfile> racesResults;

        /// <summary>
        /// Returns the first result with a matching race id, or null when the race has no stored
        /// result.
        /// </summary>
        public RaceResultsProfile GetRaceResultById(int raceId)
        {
            foreach (RaceResultsProfile raceResultsProfile in racesResults)
            {
                if (raceResultsProfile.raceId == raceId)
                {
                    return raceResultsProfile;
                }
            }

            return null;
        }
    }

    [Serializable]
    public class RaceResultsProfile
    {
        public int raceId;
        public int bestPosition;

        public List<PilotResult> pilotResults;

        /// <summary>
        /// Uses the same first-match lookup over the race's pilot results and returns null when the
        /// pilot is absent.
        /// </summary>
        public PilotResult GetPilotResultById(int pilotId)
        {
            foreach (PilotResult pilotResult in pilotResults)
            {
                if (pilotResult.pilotId == pilotId)
                {
                    return pilotResult;
                }
            }

            return null;
        }
    }

    [Serializable]
    public class TimeTrialProfile
    {
        public int id;
        public int bestTime;
        public int globalRank;
        public bool isPrizeClaimed;
    }

    public int timesPlayed;
    public DateTime timestamp;
    public RaceType raceType;

    public List<CarProfile> cars = new List<CarProfile>();
    public List<EventProfile> events = new List<EventProfile>();
    public List<TimeTrialProfile> timeTrials = new List<TimeTrialProfile>();

    public PlayerData()
    {
        timesPlayed = 0;
        avatarHelmetId = 0;
        avatarGoggleId = 0;
        avatarMoustacheId = 0;
        avatarFaceId = 0;
        playerName = string.Empty;

        CarProfile car1 = new CarProfile();
        // The starting car and the initial selectedCarId share the id 10, so in a fresh profile
        // the selected car has a matching CarProfile.
        car1.id = 10;
        cars.Add(car1);

        events = new List<EventProfile>();
        timeTrials = new List<TimeTrialProfile>();

        selectedCarId = 10;
        // Goes through the coins property, so the starting amount is clamped like any other
        // assignment.
        coins = 50_000;

        ResetChampionship();
    }

    public int coins
    {
        get
        {
            return _coins;
        }
        set
        {
            _coins = value;
            // Keeps the balance in 0..999,999,999; for example, setting -200 stores 0 and setting
            // 1,500,000,000 stores 999,999,999.
            _coins = Mathf.Clamp(_coins, 0, 999999999);
        }
    }

    public bool IsNew()
    {
        // A profile counts as new until timesPlayed changes from 0.
        return timesPlayed == 0;
    }

    public override string ToString()
    {
        return PlayerDataManager.Serialize(this);
    }

    /// <summary>
    /// Each lookup below scans its list and returns the first entry whose id matches, or null if
    /// none does.
    /// </summary>
    public CarProfile GetCarById(int id)
    {
        foreach (CarProfile carProfile in cars)
        {
            if (carProfile.id == id)
            {
                return carProfile;
            }
        }

        return null;
    }

    public EventProfile GetEventById(int id)
    {
        foreach (PlayerData.EventProfile eventProfile in events)
        {
            if (eventProfile.id == id)
            {
                return eventProfile;
            }
        }

        return null;
    }

    public TimeTrialProfile GetTimeTrialById(int id)
    {
        foreach (PlayerData.TimeTrialProfile timeTrialProfile in timeTrials)
        {
            if (timeTrialProfile.id == id)
            {
                return timeTrialProfile;
            }
        }

        return null;
    }    

    public void UpdateTimeTrialScore(int timeTrialId, int score, int globalRank, bool isPrizeClaimed = false)
    {
        // Lower times are better. A missing entry is created with bestTime 999,999, so any score
        // under that replaces it. For instance, scores of 52,000 and then 54,000 leave bestTime at
        // 52,000.
        TimeTrialProfile timeTrialProfile = GetTimeTrialById(timeTrialId);

        if(timeTrialProfile == null)
        {
            timeTrialProfile = new TimeTrialProfile();
            timeTrialProfile.id = timeTrialId;
            timeTrialProfile.bestTime = 999_999;
            timeTrials.Add(timeTrialProfile);
        }

        if (score < timeTrialProfile.bestTime)
        {
            timeTrialProfile.bestTime = score;
        }

        // Only ever sets the flag to true; passing false leaves an earlier claim in place.
        if (isPrizeClaimed)
        {
            timeTrialProfile.isPrizeClaimed = isPrizeClaimed;
        }

        // A rank of zero or less counts as unknown and keeps the stored rank.
        if (globalRank > 0)
        {
            timeTrialProfile.globalRank = globalRank;
        }
    }

    /// <summary>
    /// Every listed event must exist with a best position of 1 to 3; a missing event or a position
    /// of 0 fails the check. With no ids the loop never runs and the result is true.
    /// </summary>
    public bool IsEventTop3(params int[] ids)
    {
        foreach (int id in ids)
        {
            PlayerData.EventProfile eventProfile = GetEventById(id);

            if (eventProfile == null || eventProfile.bestPosition < 1 || eventProfile.bestPosition > 3)
            {
                return false;
            }
        }

        return true;
    }

    public static bool IsRaceMute()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so an unset mute flag reads as not
        // muted.
        return PlayerPrefs.GetInt(RACE_MUTE_KEY) == 0 ? false : true;
    }

    public static void SetRaceMute(bool mute)
    {
        PlayerPrefs.SetInt(RACE_MUTE_KEY, mute ? 1 : 0);
    }

    public static bool IsMenuMute()
    {
        return PlayerPrefs.GetInt(MENU_MUTE_KEY) == 0 ? false : true;
    }

    public static void SetMenuMute(bool mute)
    {
        PlayerPrefs.SetInt(MENU_MUTE_KEY, mute ? 1 : 0);
    }

    public static int GetResolution()
    {
        int resolutionValue = 10;
        if (PlayerPrefs.HasKey(RESOLUTION_KEY))
        {
            resolutionValue = PlayerPrefs.GetInt(RESOLUTION_KEY);
        }
        return resolutionValue;
    }

    public static void SetResolution(int resolution)
    {
        PlayerPrefs.SetInt(RESOLUTION_KEY, resolution);
    }

    public static int GetQuality()
    {
        // An unsaved quality falls back to the level the game is currently running at.
        int qualityValue = QualitySettings.GetQualityLevel();
        if (PlayerPrefs.HasKey(QUALITY_KEY))
        {
            qualityValue = PlayerPrefs.GetInt(QUALITY_KEY);
        }
        return qualityValue;
    }

    public static void SetQuality(int quality)
    {
        PlayerPrefs.SetInt(QUALITY_KEY, quality);
    }

    public static string GetLanguage()
    {
        // Returns an empty string when no language has been saved.
        string language = string.Empty;
        if (PlayerPrefs.HasKey(LANGUAGE_KEY))
        {
            language = PlayerPrefs.GetString(LANGUAGE_KEY);
        }
        return language;
    }

    public static void SetLanguage(string language)
    {
        PlayerPrefs.SetString(LANGUAGE_KEY, language);
    }

    public static KeyCode GetKeyAcceleration()
    {
        // Each binding getter returns its default key (an arrow key, space or R) until a key has
        // been saved for it.
        return GetKeyBind("Acceleration", KeyCode.UpArrow);
    }

    public static void SetKeyAcceleration(KeyCode key)
    {
        SetKeyBind("Acceleration", key);
    }

    public static KeyCode GetKeyBrake()
    {
        return GetKeyBind("Brake", KeyCode.DownArrow);
    }

    public static void SetKeyBrake(KeyCode key)
    {
        SetKeyBind("Brake", key);
    }

    public static KeyCode GetKeyLeft()
    {
        return GetKeyBind("Left", KeyCode.LeftArrow);
    }

    public static void SetKeyLeft(KeyCode key)
    {
        SetKeyBind("Left", key);
    }

    public static KeyCode GetKeyRight()
    {
        return GetKeyBind("Right", KeyCode.RightArrow);
    }

    public static void SetKeyRight(KeyCode key)
    {
        SetKeyBind("Right", key);
    }

    public static KeyCode GetKeyHandBrake()
    {
        return GetKeyBind("HandBrake", KeyCode.Space);
    }

    public static void SetKeyHandBrake(KeyCode key)
    {
        SetKeyBind("HandBrake", key);
    }

    public static KeyCode GetKeyReset()
    {
        return GetKeyBind("Reset", KeyCode.R);
    }

    public static void SetKeyReset(KeyCode key)
    {
        SetKeyBind("Reset", key);
    }
    
    static KeyCode GetKeyBind(string bindingName, KeyCode defaultKeyCode)
    {
        if (PlayerPrefs.HasKey(PlayerData.KEY_MAP_KEY + bindingName))
        {
            // A KeyCode is stored as its integer value and cast back here.
            return (KeyCode)PlayerPrefs.GetInt(PlayerData.KEY_MAP_KEY + bindingName);
        }
        else
        {
            return defaultKeyCode;
        }
    }

    static void SetKeyBind(string bindingName, KeyCode key)
    {
        PlayerPrefs.SetInt(PlayerData.KEY_MAP_KEY + bindingName, (int)key);
    }

    public void AddEvent(EventProfile eventProfile)
    {
        // Replacing by id keeps at most one profile per event, and the new profile goes to the end
        // of the list.
        EventProfile currentEvent = GetEventById(eventProfile.id);

        if (currentEvent != null)
        {
            events.Remove(currentEvent);
        }

        events.Add(eventProfile);
    }

    public void ResetChampionship()
    {
        // The fresh profile has id 0 and an empty, non-null result list, so GetRaceResultById can
        // run on it right away.
        currentChampionship = new ChampionshipProfile();
        currentChampionship.racesResults = new List<RaceResultsProfile>();
    }
}
