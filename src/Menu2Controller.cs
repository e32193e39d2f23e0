/*
 * Drives the main menu: on start it loads the player profile, shows Continue only for an existing
 * profile, focuses the first usable button and plays an intro where the logo drops in from above
 * and the buttons rise from below with small overshoots. Button listeners change scene through
 * TransitionCircle or PreloadFade, or ask for confirmation first when starting a New Game over an
 * existing profile and when quitting. Options loads additively; Update watches that load, then
 * hides the main canvas until OnOptionsClose shows it again and reloads its localized texts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using DG.Tweening;
using TMPro;
using SmartLocalization;

public class Menu2Controller : MenuController
{
    public Canvas mainCanvas;

    [Header("Buttons")]
    public Button buttonNewGame;
    public Button buttonContinue;
    public Button buttonQuickRace;
    public Button buttonOptions;
    public Button buttonCredits;
    public Button buttonExitGame;
    public Button buttonReleaseNotes;

    public Image imageLogo;
    public TextMeshProUGUI textVersion;

    /// <summary>
    /// Intro timeline built in AnimateStart; it is kept after finishing so the Continue listener
    /// can check whether it is still playing.
    /// </summary>
    Sequence seq;

    public static Menu2Controller instance;

    /// <summary>
    /// Pending additive load of the options scene; non-null only between the Options click and the
    /// Update frame that sees it finished.
    /// </summary>
    private AsyncOperation menuOptionsAO;

    private void Start()
    {
        instance = this;
        PlayerDataManager.Load();
        bool isNew = playerData.IsNew();
        buttonContinue.gameObject.SetActive(!isNew);
        textVersion.text = Constants.VERSION;   // Add version number

        // Focus goes to New Game for a fresh profile, where Continue is hidden, and to Continue
        // otherwise, so keyboard or gamepad input has a starting button.
        if (isNew)
        {
            EventSystem.current.firstSelectedGameObject = buttonNewGame.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonNewGame.gameObject);
        }
        else
        {
            EventSystem.current.firstSelectedGameObject = buttonContinue.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonContinue.gameObject);
        }

        // AnimateStart reads IsNew again to decide whether Continue gets a tween.
        AnimateStart();

        if (MiniAvatarController.instance != null)
            Destroy(MiniAvatarController.instance.gameObject);
    }

    private void AnimateStart()
    {
        bool isNew = playerData.IsNew();

        seq = DOTween.Sequence();
        seq.SetEase(Ease.Linear);
        seq.SetAutoKill(false);

        // The current layout positions are the tween targets, so they are read before the offsets
        // below move every element away by a full resolution height.
        float imageLogoTargetYPosition = imageLogo.transform.position.y;
        float buttonContinueTargetYPosition = buttonContinue.transform.position.y;
        float buttonNewGameTargetYPosition = buttonNewGame.transform.position.y;
        float buttonQuickRaceTargetYPosition = buttonQuickRace.transform.position.y;
        float buttonOptionsTargetYPosition = buttonOptions.transform.position.y;
        float buttonCreditsTargetYPosition = buttonCredits.transform.position.y;
        float buttonExitGameTargetYPosition = buttonExitGame.transform.position.y;
        float resolutionHeight = Utils.GetResolutionHeight();

        // Place logo above and buttons below the screen
        imageLogo.transform.position = new Vector3(imageLogo.transform.position.x, imageLogo.transform.position.y + resolutionHeight, imageLogo.transform.position.z);
        buttonContinue.transform.position = new Vector3(buttonContinue.transform.position.x, buttonContinue.transform.position.y - resolutionHeight, buttonContinue.transform.position.z);
        buttonNewGame.transform.position = new Vector3(buttonNewGame.transform.position.x, buttonNewGame.transform.position.y - resolutionHeight, buttonNewGame.transform.position.z);
        buttonQuickRace.transform.position = new Vector3(buttonQuickRace.transform.position.x, buttonQuickRace.transform.position.y - resolutionHeight, buttonQuickRace.transform.position.z);
        buttonOptions.transform.position = new Vector3(buttonOptions.transform.position.x, buttonOptions.transform.position.y - resolutionHeight, buttonOptions.transform.position.z);
        buttonCredits.transform.position = new Vector3(buttonCredits.transform.position.x, buttonCredits.transform.position.y - resolutionHeight, buttonCredits.transform.position.z);
        buttonExitGame.transform.position = new Vector3(buttonExitGame.transform.position.x, buttonExitGame.transform.position.y - resolutionHeight, buttonExitGame.transform.position.z);

        // The logo falls to 10 units below its target in 0.5 s; Append then adds a 0.1 s settle at
        // 0.5 s, where the sequence ends at that moment.
        seq.Insert(0, imageLogo.transform.DOMoveY(imageLogoTargetYPosition - 10, 0.5f)); // Go down first
        seq.Append(imageLogo.transform.DOMoveY(imageLogoTargetYPosition, 0.1f));

        // Stagger offset: each button starts 0.1 s after the previous one. With an existing
        // profile, Continue starts at 0, New Game 0.1, Quick Race 0.2, Options 0.3, Credits 0.4;
        // each overshoots 2.5 units above its target in 0.5 s, then settles in 0.1 s.
        float startDelay = 0;

        // ***** Continue button *****
        if (isNew == false)
        {
            seq.Insert(startDelay, buttonContinue.transform.DOMoveY(buttonContinueTargetYPosition + 2.5f, 0.5f).OnComplete(() => { SoundManager.PlaySFX("whoosh"); })); // Go up first
            seq.Insert(startDelay + 0.5f, buttonContinue.transform.DOMoveY(buttonContinueTargetYPosition, 0.1f));
            startDelay += 0.1f;
        }
        // ***** New Game button *****
        seq.Insert(startDelay, buttonNewGame.transform.DOMoveY(buttonNewGameTargetYPosition + 2.5f, 0.5f).OnComplete(() => { SoundManager.PlaySFX("whoosh");})); // Go up first
        seq.Insert(startDelay + 0.5f, buttonNewGame.transform.DOMoveY(buttonNewGameTargetYPosition, 0.1f));
        startDelay += 0.1f;
        // ***** Quick Race button *****
        seq.Insert(startDelay, buttonQuickRace.transform.DOMoveY(buttonQuickRaceTargetYPosition + 2.5f, 0.5f).OnComplete(() => { SoundManager.PlaySFX("whoosh"); })); // Go up first
        seq.Insert(startDelay + 0.5f, buttonQuickRace.transform.DOMoveY(buttonQuickRaceTargetYPosition, 0.1f));
        startDelay += 0.1f;
        // ***** Options button *****
        seq.Insert(startDelay, buttonOptions.transform.DOMoveY(buttonOptionsTargetYPosition + 2.5f, 0.5f).OnComplete(() => { SoundManager.PlaySFX("whoosh"); })); // Go up first
        seq.Insert(startDelay + 0.5f, buttonOptions.transform.DOMoveY(buttonOptionsTargetYPosition, 0.1f));
        startDelay += 0.1f;
        // ***** Credits button *****
        seq.Insert(startDelay, buttonCredits.transform.DOMoveY(buttonCreditsTargetYPosition + 2.5f, 0.5f).OnComplete(() => { SoundManager.PlaySFX("whoosh"); })); // Go up first
        seq.Insert(startDelay + 0.5f, buttonCredits.transform.DOMoveY(buttonCreditsTargetYPosition, 0.1f));
        // ***** Exit Game button *****
        seq.Insert(startDelay, buttonExitGame.transform.DOMoveY(buttonExitGameTargetYPosition + 2.5f, 0.5f).OnComplete(() => { SoundManager.PlaySFX("whoosh"); })); // Go up first
        // startDelay is not advanced after Credits, so Exit Game moves together with Credits.
        seq.Insert(startDelay + 0.5f, buttonExitGame.transform.DOMoveY(buttonExitGameTargetYPosition, 0.1f));
    }

    protected override void Update()
    {
        base.Update();

        // Cancel reuses the Exit button's listener and its confirmation, but only while no message
        // panel is showing and no additive scene such as options or credits is loaded.
        if (IsCancelPressed() && !panelMessage.activeInHierarchy && SceneManager.sceneCount == 1)
        {
            buttonExitGame.onClick.Invoke();
        }

        // Once the options scene has loaded, the close handler is subscribed and the main canvas
        // hidden; clearing the operation makes this run once per load.
        // MenuOptionsController.instance must be available by the time isDone is true.
        if (menuOptionsAO != null && menuOptionsAO.isDone == true)
        {
            MenuOptionsController.instance.onOptionsClose += OnOptionsClose;
            mainCanvas.gameObject.SetActive(false);
            menuOptionsAO = null;
        }
    }
    
    /// <summary>
    /// Wires the click listeners of all seven buttons on top of the base setup.
    /// </summary>
    protected override void InitializeButtons()
    {
        base.InitializeButtons();

        // New Game button
        buttonNewGame.onClick.AddListener(delegate
        {
            SoundManager.PlaySFX("menu_selection");

            // If is not New, show confirmation message
            if (playerData.IsNew() == false)
            {
                ShowConfirmationMessage(LanguageManager.Instance.GetTextValue("New Game Confirmation"), buttonNewGame.gameObject, delegate
                {
                    PlayerDataManager.Create();
                    TransitionCircle.instance.StartTransition("MenuAvatar");
                }, null);
            }
            else
            {
                PlayerDataManager.Create();
                TransitionCircle.instance.StartTransition("MenuAvatar");
            }
        });


        // Continue button
        buttonContinue.onClick.AddListener(delegate
        {
            // Clicks are ignored while the intro plays; once it completes IsPlaying is false, and
            // because the sequence is not auto-killed it can still be queried.
            if (seq.IsPlaying())
                return;

            SoundManager.PlaySFX("menu_selection");

            TransitionCircle.instance.StartTransition("MenuLobby");
        });

        // Quick Race button
        buttonQuickRace.onClick.AddListener(delegate
        {
            SoundManager.PlaySFX("menu_selection");

            // Integer Random.Range excludes the upper bound, so the event id is 1, 2 or 3; that
            // event's raceId then picks the race whose scene is loaded.
            int eventNumber = UnityEngine.Random.Range(1, 4);
            ConfigurationController.EventConfiguration config = ConfigurationController.instance.GetEventConfigurationById(eventNumber);
            string sceneName = ConfigurationController.instance.GetRaceConfigurationById(config.raceId).sceneName;

            playerData.lastPlayedEventId = eventNumber;
            playerData.raceType = PlayerData.RaceType.QUICK_RACE;

            // If is new, fetch playername from Steam
            if (playerData.IsNew())
            {
                // Quick Race on a fresh profile bypasses MenuAvatar, so a name is filled in here:
                // the Steam persona name when Steam is initialized, otherwise Player.
                if (SteamManager.Initialized)
                    playerData.playerName = Steamworks.SteamFriends.GetPersonaName();
                else
                    playerData.playerName = "Player";
            }

            TransitionCircle.instance.StartTransition(sceneName);
        });
        // Options button
        buttonOptions.onClick.AddListener(delegate {
            // Only starts the load; Update finishes the handover when it completes, and the main
            // canvas stays visible until then.
            menuOptionsAO = SceneManager.LoadSceneAsync("MenuOptions", LoadSceneMode.Additive);
            SoundManager.PlaySFX("menu_selection");
        });

        // Credits button
        buttonCredits.onClick.AddListener(delegate {
            SoundManager.PlaySFX("menu_selection");
            // Loading additively also makes sceneCount exceed 1, which blocks the Cancel shortcut
            // in Update while this scene is open.
            PreloadFade.instance.LoadScene("Credits", LoadSceneMode.Additive);
        });

        // Release Notes button
        buttonReleaseNotes.onClick.AddListener(delegate {
            SoundManager.PlaySFX("menu_selection");
            PreloadFade.instance.LoadScene("ReleaseNotes", LoadSceneMode.Additive);
        });

        // Exit Game button
        buttonExitGame.onClick.AddListener(delegate {
            SoundManager.PlaySFX("menu_selection");
            // The focused object is passed rather than the Exit button, because this listener also
            // runs from the Cancel shortcut, when focus may be on another button.
            ShowConfirmationMessage(LanguageManager.Instance.GetTextValue("Exit Game Confirmation"), EventSystem.current.currentSelectedGameObject, delegate
            {
                Application.Quit();
            }, null);
        });
    }

    private void OnOptionsClose()
    {
        // Update subscribes again after every options load, so unsubscribing here keeps handlers
        // from piling up over repeated visits.
        MenuOptionsController.instance.onOptionsClose -= OnOptionsClose;

        mainCanvas.gameObject.SetActive(true);
        EventSystem.current.SetSelectedGameObject(buttonOptions.gameObject);

        // Load texts for Reload when language change
        LocalizationText[] localizationTexts = mainCanvas.transform.GetComponentsInChildren<LocalizationText>(true);
        foreach (LocalizationText localizationText in localizationTexts)
            localizationText.LoadText();
    }

}
