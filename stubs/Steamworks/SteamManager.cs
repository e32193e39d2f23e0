// Stand-in for the SteamManager script that ships with the Steam client bindings: one persistent object that starts
// the Steam API in Awake and pumps its replies every Update.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	static SteamManager s_instance;
	bool m_bInitialized;

	static SteamManager() { Engine.OnReset += () => s_instance = null; }

	/// <summary>The one manager; made (and kept across scenes) on first use when the scene holds none.</summary>
	public static SteamManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				SteamManager made = new GameObject("SteamManager").AddComponent<SteamManager>();
				if (s_instance == null) s_instance = made;
			}
			return s_instance;
		}
	}

	/// <summary>Whether SteamAPI.Init succeeded in Awake and the client is still running.</summary>
	public static bool Initialized => Instance.m_bInitialized && SteamAPI.ClientPresent;

	void Awake()
	{
		if (s_instance != null && s_instance != this)
		{
			Destroy(gameObject);
			return;
		}
		s_instance = this;
		DontDestroyOnLoad(gameObject);
		m_bInitialized = SteamAPI.Init();
		if (!m_bInitialized) Engine.Print("steam: client not running, Steam features are off");
	}

	void Update()
	{
		if (m_bInitialized) SteamAPI.RunCallbacks();
	}

	void OnDestroy()
	{
		if (s_instance != this) return;
		s_instance = null;
		if (m_bInitialized) SteamAPI.Shutdown();
	}
}
