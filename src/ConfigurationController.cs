/*
 * Holds the game's configuration tables as serializable nested classes kept in public lists: cars
 * with their upgrade levels, pilots and AI settings, avatar parts, flags, colors, races,
 * championships, events, time trials and online events. It also provides lookups over those tables
 * by id, name or enum value. Every lookup scans its list in order and returns the first match.
 * When nothing matches, it returns null, or 0 for prize lookups, so callers must handle missing
 * entries. Car stats are read per upgrade level through CarConfiguration, and championship prizes
 * per race and finishing position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ConfigurationController : UnitySingleton<ConfigurationController>
{
	public enum Flag
	{
		UK,
		IT,
		FR,
		DE,
		EN,
		GD,
		BR,
		MA,
		SE,
		CH,
		US,
		CZ,
		AR
	}
	
	public enum ClassType
	{
		D,
		C,
		B,
		A,
		SPECIAL
	}

	public enum MissionType
	{
		TIME_TRIAL,
		CHECK_POINT,
		CONE,
		COIN_COLLECT,
		ANTI_CONE
	}

	/// <summary>
	/// Describes one car: its prefabs, price, flag, class and the list of upgrade levels from which
	/// its per-level stats are read.
	/// </summary>
	[System.Serializable]
	public class CarConfiguration
	{
		public int id;
		public GameObject prefab;
		public GameObject ingamePrefab;
		public bool isColorCustomizable = true;
		public Flag flag;
		public int price;
		public String carName;
		public int defaultColorId;
		/// <summary>
		/// Upgrade entries are matched by their level field, not by list position, so levels need
		/// not be contiguous or sorted.
		/// </summary>
		public List<CarConfigurationUpgrade> upgrades;
		public ClassType classType;

		/// <summary>
		/// Returns the first upgrade whose level equals upgradeLevel, or null when none does; the
		/// stat getters below build on it.
		/// </summary>
		public CarConfigurationUpgrade GetCarUpgrade(int upgradeLevel)
		{
			foreach (CarConfigurationUpgrade u in upgrades)
			{
				if (u.level == upgradeLevel) return u;
			}

			return null;
		}

		/// <summary>
		/// The handling, speed and acceleration getters return 0 for an unknown level rather than
		/// failing, so a missing level reads as a zero stat.
		/// </summary>
		public float GetHandling(int upgradeLevel)
		{
			CarConfigurationUpgrade u = GetCarUpgrade(upgradeLevel);
			if (u == null) return 0f;

			return u.handling;
		}
		
		public float GetSpeed(int upgradeLevel)
		{
			CarConfigurationUpgrade u = GetCarUpgrade(upgradeLevel);
			if (u == null) return 0f;

			return u.speed;
		}
		
		public float GetAcceleration(int upgradeLevel)
		{
			CarConfigurationUpgrade u = GetCarUpgrade(upgradeLevel);
			if (u == null) return 0f;

			return u.acceleration;
		}

		/// <summary>
		/// The top getters take the maximum over all upgrades, starting from 0. For handling values
		/// 2.5, 3.1 and 2.8 this returns 3.1, and an empty list or all-negative values give 0.
		/// </summary>
		public float GetTopHandling()
		{
			float topHandling = 0f;

			foreach (CarConfigurationUpgrade u in upgrades)
			{
				if (u.handling > topHandling) topHandling= u.handling;
			}

			return topHandling;
		}

		public float GetTopSpeed()
		{
			float topSpeed = 0f;

			foreach (CarConfigurationUpgrade u in upgrades)
			{
				if (u.speed > topSpeed) topSpeed = u.speed;
			}

			return topSpeed;
		}
		
		public float GetTopAcceleration()
		{
			float topAcceleration = 0f;

			foreach (CarConfigurationUpgrade u in upgrades)
			{
				if (u.acceleration > topAcceleration) topAcceleration = u.acceleration;
			}

			return topAcceleration;
		}
	}
	
	/// <summary>
	/// Looked up by id through GetPilotAIById.
	/// </summary>
	[System.Serializable]
	public class PilotAIConfiguration
	{
		public int id;
		public String name;
		public DriversSettings driverSettings;
	}
	
	/// <summary>
	/// One upgrade level of a car: the summary stats read by the CarConfiguration getters, plus a
	/// price and engine values.
	/// </summary>
	[System.Serializable]
	public class CarConfigurationUpgrade
	{
		public int level;
		public float handling;
		public float speed;
		public float acceleration;
		public int price;

		public float finalGearRatio;
		public float enginePower;
		public float engineMaxTorque;
		public float topSpeed;
	}
	
	[System.Serializable]
	public class AvatarConfiguration
	{
		public int id;
		public Sprite sprite;
		public Sprite shadowSprite;
	}
	
	/// <summary>
	/// Helmet entries extend the shared avatar entry with two colors; the goggle, moustache and
	/// face lists use the base type.
	/// </summary>
	[System.Serializable]
	public class AvatarHelmetConfiguration : AvatarConfiguration
	{
		public Color externalColor;
		public Color internalColor;
	}
	
	[System.Serializable]
	public class FlagConfiguration
	{
		public Flag flag;
		public Sprite sprite;
		public string location;
	}
	
	[System.Serializable]
	public class ColorConfiguration
	{
		public int id;
		public Color color;
	}

	[System.Serializable]
	public class RaceConfiguration
	{
		public int id;
		public string raceName;
		public int laps;
		public Flag flag;
		public Sprite trackImage;
		public string sceneName;
		public int length;
	}
	
	[System.Serializable]
	public class MissionConfiguration
	{
		public MissionType missionType;
		public List<int> prizes;
	}

	[System.Serializable]
	public class EventConfiguration
	{
		public int id;
		public String eventName;
		public int raceId;
		public bool isChampionship;
		public ClassType classType;
		/// <summary>
		/// Each entry refers to a pilot, a car and a color by id rather than holding them directly.
		/// </summary>
		public List<PilotEventConfiguration> pilots;
		[TextArea(3, 10)] public string description;
		public string descriptionKey;
		public Sprite posterImage;
		public MissionConfiguration missionConfiguration;
		public int championshipId;
		public List<int> prizes;

		/// <summary>
		/// Returns the first entry with a matching pilotId, or null.
		/// </summary>
		public PilotEventConfiguration GetPilotById(int pilotId)
		{
			foreach (PilotEventConfiguration p in pilots)
			{
				if (p.pilotId == pilotId) return p;
			}

			return null;
		}
	}
	
	[System.Serializable]
	public class ChampionshipConfiguration
	{
		public int id;
		public String name1;
		public string key1;
		public String name2;
		public string key2;
		public String name3;
		public string key3;
		/// <summary>
		/// Prize tables keyed by raceId; only the first table for a given race is ever consulted by
		/// the lookups below.
		/// </summary>
		public List<RacePrizeConfiguration> racePrizes;
		
		/// <summary>
		/// Returns the first prize table for raceId, or null when the championship has none.
		/// </summary>
		public RacePrizeConfiguration GetRacePrizeByRaceId(int raceId)
		{
			foreach (RacePrizeConfiguration r in racePrizes)
			{
				if (r.raceId == raceId) return r;
			}

			return null;
		}
		
		/// <summary>
		/// Looks up the prize for a 1-based finishing position in the first table for raceId.
		/// Returns 0 when the race has no table or the position lies beyond the list.
		/// </summary>
		public int GetRacePrizeByRacePosition(int raceId, int position)
		{
			foreach (RacePrizeConfiguration r in racePrizes)
			{
				if (r.raceId == raceId)
				{
					// Example: for prizes [500, 300, 100], position 2 returns prizes[1] = 300,
					// while position 4 exceeds the count of 3 and returns 0.
					if (position > r.prizes.Count) return 0;

					return r.prizes[position - 1];
				}
			}

			return 0;
		}
	}
	
	[System.Serializable]
	public class PilotConfiguration
	{
		public int id;
		public ClassType classType;
		public Flag flag;
		public string pilotName;
		public int aiId;
		public int helmetId;
		public int goggleId;
		public int moustacheId;
		public int faceId;
	}
	
	/// <summary>
	/// Entries of an event's pilots list, searched by pilotId in EventConfiguration.GetPilotById.
	/// </summary>
	[System.Serializable]
	public class PilotEventConfiguration
	{
		public int pilotId;
		public int carId;
		public int colorId;
	}
	
	[System.Serializable]
	public class RacePrizeConfiguration
	{
		public int raceId;
		public List<int> prizes;
	}

	[System.Serializable]
	public class TimeTrialConfiguration
	{
		public int id;
		public int raceId;
		public Sprite posterImage;
		public string leaderboardId;
		public int time;
		public int prize;
	}
	
	[System.Serializable]
	public class OnlineEventConfiguration
	{
		public int id;
		public string onlineEventName;
		public int raceId;
		public int laps;
		
		/// <summary>
		/// A separate prize list is kept for each player count from 2 to 6.
		/// </summary>
		public List<int> prizes2Players;
		public List<int> prizes3Players;
		public List<int> prizes4Players;
		public List<int> prizes5Players;
		public List<int> prizes6Players;

		public bool isClassRestricted;
		public ClassType classType;

		public Sprite posterImage;
	}
	
	/// <summary>
	/// Tables held as serialized data. The Get methods below search them in list order, so with
	/// duplicate ids only the first entry is ever returned.
	/// </summary>
	public List<PilotAIConfiguration> pilotsAIConfiguration;
	public List<PilotConfiguration> pilotsConfiguration;
	public List<CarConfiguration> carsConfiguration;
	public List<AvatarHelmetConfiguration> avatarHelmetsConfiguration;
	public List<AvatarConfiguration> avatarGogglesConfiguration;
	public List<AvatarConfiguration> avatarMoustachesConfiguration;
	public List<AvatarConfiguration> avatarFacesConfiguration;
	public List<FlagConfiguration> flagsConfiguration;
	public List<ColorConfiguration> colorsConfiguration;
	public List<RaceConfiguration> racesConfiguration;
	public List<ChampionshipConfiguration> championshipsConfiguration;
	public List<EventConfiguration> eventsConfiguration;
	public List<TimeTrialConfiguration> timeTrialsConfiguration;
	public List<OnlineEventConfiguration> onlineEventsConfiguration;

	/// <summary>
	/// Each id lookup scans its list linearly and returns null for an unknown id, so callers must
	/// check the result.
	/// </summary>
	public AvatarHelmetConfiguration GetAvatarHelmetById(int id)
	{
		foreach (AvatarHelmetConfiguration c in avatarHelmetsConfiguration)
		{
			if (c.id == id) return c;
		}

		return null;
	}
	
	public AvatarConfiguration GetAvatarGoggleById(int id)
	{
		foreach (AvatarConfiguration c in avatarGogglesConfiguration)
		{
			if (c.id == id) return c;
		}

		return null;
	}
	
	public AvatarConfiguration GetAvatarMoustacheById(int id)
	{
		foreach (AvatarConfiguration c in avatarMoustachesConfiguration)
		{
			if (c.id == id) return c;
		}

		return null;
	}
	
	public AvatarConfiguration GetAvatarFaceById(int id)
	{
		foreach (AvatarConfiguration c in avatarFacesConfiguration)
		{
			if (c.id == id) return c;
		}

		return null;
	}

	public CarConfiguration GetCarById(int id)
	{
		foreach (CarConfiguration c in carsConfiguration)
		{
			if (c.id == id) return c;
		}

		return null;
	}

	/// <summary>
	/// Matches on the Flag enum value; a flag with no entry yields null.
	/// </summary>
	public FlagConfiguration GetFlag(Flag flag)
	{
		foreach (FlagConfiguration f in flagsConfiguration)
		{
			if (f.flag == flag) return f;
		}

		return null;
	}
	
	public ColorConfiguration GetColorById(int colorId)
	{
		foreach (ColorConfiguration c in colorsConfiguration)
		{
			if (c.id == colorId) return c;
		}

		return null;
	}

	public EventConfiguration GetEventConfigurationById(int id)
	{
		foreach (EventConfiguration c in eventsConfiguration)
		{
			if (c.id == id) return c;
		}

		return null;
	}

	public RaceConfiguration GetRaceConfigurationById(int id)
	{
		foreach (RaceConfiguration r in racesConfiguration)
		{
			if (r.id == id) return r;
		}

		return null;
	}

	public ChampionshipConfiguration GetChampionshipConfigurationById(int id)
	{
		foreach (ChampionshipConfiguration c in championshipsConfiguration)
		{
			if (c.id == id) return c;
		}

		return null;
	}

	/// <summary>
	/// Compares scene names with ordinal, case-sensitive string equality, so the name must match
	/// the race entry exactly.
	/// </summary>
	public RaceConfiguration GetRaceConfigurationBySceneName(string sceneName)
	{
		foreach (RaceConfiguration r in racesConfiguration)
		{
			if (r.sceneName == sceneName) return r;
		}

		return null;
	}

	/// <summary>
	/// Pilot names are matched exactly and case-sensitively, and the first pilot with that name
	/// wins.
	/// </summary>
	public PilotConfiguration GetPilotByName(string pilotName)
	{
		foreach (PilotConfiguration p in pilotsConfiguration)
		{
			if (p.pilotName == pilotName) return p;
		}

		return null;
	}
	
	public PilotConfiguration GetPilotById(int id)
	{
		foreach (PilotConfiguration c in pilotsConfiguration)
		{
			if (c.id == id) return c;
		}

		return null;
	}

	public PilotAIConfiguration GetPilotAIById(int id)
	{
		foreach (PilotAIConfiguration c in pilotsAIConfiguration)
		{
			if (c.id == id) return c;
		}

		return null;
	}
	
	public TimeTrialConfiguration GetTimeTrialById(int id)
	{
		foreach (TimeTrialConfiguration c in timeTrialsConfiguration)
		{
			if (c.id == id) return c;
		}

		return null;
	}
	
	/// <summary>
	/// Online events are looked up the same way, giving null when the id is missing.
	/// </summary>
	public OnlineEventConfiguration GetOnlineEventConfigurationById(int id)
	{
		foreach (OnlineEventConfiguration c in onlineEventsConfiguration)
		{
			if (c.id == id) return c;
		}

		return null;
	}
}
