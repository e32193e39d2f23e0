/*
 * Plays the menu music through the MainMusic base and keeps a single copy alive across scene
 * loads. Outside the "MenuLobby" scene it also plays a distant-car sound at random intervals of 15
 * to 20 seconds. Awake sets the group and the menu flag before the base Start loads clips, so the
 * menu group is the one that gets played.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuMusic : MainMusic
{
    private const float MIN_TIME_DISTANT_CARS = 15;
    private const float MAX_TIME_DISTANT_CARS = 20;
    private float timeToPlayDistantCars;
    private float timeDistantCars;

    public AudioSource audioSourceDistantPass;

    protected virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
        // A second copy created by a later scene load is destroyed, which leaves the first
        // instance playing.
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        musicGroup = "MainMenu";
        isMainMenu = true;
        timeToPlayDistantCars = UnityEngine.Random.Range(MIN_TIME_DISTANT_CARS, MAX_TIME_DISTANT_CARS);
    }

    protected override void Update()
    {
        base.Update();
        
        // The timer keeps running while "MenuLobby" is active, so once a different scene is active
        // an overdue sound plays on the next frame.
        if (SceneManager.GetActiveScene().name != "MenuLobby" && timeDistantCars > timeToPlayDistantCars)
        {
            PlayDistantCars();
        }

        timeDistantCars += Time.deltaTime;
    }

    private void PlayDistantCars()
    {
        SoundManager.PlaySFX(audioSourceDistantPass, SoundManager.LoadFromGroup("DistantPass"));
        timeDistantCars = 0f;
        timeToPlayDistantCars = UnityEngine.Random.Range(MIN_TIME_DISTANT_CARS, MAX_TIME_DISTANT_CARS);
    }

    private static MainMenuMusic _instance;
    public static MainMenuMusic instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MainMenuMusic>();
                if (_instance == null)
                {
                    // When no instance exists in the scene, a hidden object that is not saved is
                    // created to host one.
                    GameObject obj = new GameObject();
                    obj.hideFlags = HideFlags.HideAndDontSave;
                    _instance = obj.AddComponent<MainMenuMusic>();
                }
            }

            return _instance;
        }
    }
}
