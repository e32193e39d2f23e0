/*
 * Works as the race-scene counterpart of the menu music: one persistent instance plays the "Race"
 * group. With isMainMenu false, it takes its mute state from the race preference and removes
 * itself when a menu scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainRaceMusic : MainMusic
{
    protected virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        musicGroup = "Race";
        isMainMenu = false;
    }

    private static MainRaceMusic _instance;
    public static MainRaceMusic instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MainRaceMusic>();
                // When no instance exists in the scene, a hidden object that is not saved is
                // created to host one.
                if (_instance == null)
                {
                    GameObject obj = new GameObject();
                    obj.hideFlags = HideFlags.HideAndDontSave;
                    _instance = obj.AddComponent<MainRaceMusic>();
                }
            }

            return _instance;
        }
    }
}
