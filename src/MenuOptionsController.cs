/*
 * Runs the options scene's menu: a root panel opens the video, audio and language sub-panels or
 * the Rewired ControlMapper, and each sub-panel returns to the root and reselects the button that
 * opened it. Left and right moves on the AvatarButtons step the pending quality, resolution and
 * music values and refresh their labels. The Apply handlers then hand those values to Screen,
 * QualitySettings and PlayerData. Navigation follows the EventSystem selection, so every panel
 * switch sets both its first and its current selected object. Update sends the UICancel action to
 * the cancel button of the topmost open layer.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using TMPro;
using Rewired.UI.ControlMapper;

/// <summary>
/// Options screen loaded as its own scene; each sub-panel edits local copies of settings that are
/// only written to PlayerData on Apply, so Cancel just discards them. A language is switched at
/// once, and declining its confirmation switches back.
/// </summary>
public class MenuOptionsController : MenuController
{
    [Header("Menu")]
    public Canvas mainCanvas;
    public GameObject panelMenu;
    public Button buttonVideo;
    public Button buttonAudio;
    public Button buttonLanguage;
    public Button buttonControls;
    public Button buttonBack;

    [Header("Video")]
    public GameObject panelVideo;
    public AvatarButton buttonResolution;
    public AvatarButton buttonQuality;
    public TextMeshProUGUI textQuality;
    public TextMeshProUGUI textResolution;
    public Button buttonVideoApply;
    public Button buttonVideoCancel;
    /// <summary>
    /// Pending quality level and resolution index shown in the video panel; they are loaded when
    /// the panel opens and written back only by ApplyVideoSettings.
    /// </summary>
    int qualityValue;
    int resolutionValue;

    [Header("Audio")]
    public GameObject panelAudio;
    public AvatarButton buttonMenuMusic;
    public AvatarButton buttonRaceMusic;
    public TextMeshProUGUI textMenuMusic;
    public TextMeshProUGUI textRaceMusic;
    public Button buttonAudioApply;
    public Button buttonAudioCancel;
    /// <summary>
    /// Pending music toggles where true means the music plays; PlayerData stores the inverse as
    /// mute flags, so both the load step and the apply step negate them.
    /// </summary>
    bool menuMusicValue;
    bool raceMusicValue;

    [Header("Language")]
    public GameObject panelLanguage;
    public Button buttonEnglish;
    public Button buttonTurkish;
    public Button buttonPortuguese;
    public Button buttonLanguageCancel;
    /// <summary>
    /// Language saved when the language panel was opened, used to switch back when the confirmation
    /// is declined.
    /// </summary>
    string previousLang;

    [Header("Controls")]
    public ControlMapper controlMapper;

    /// <summary>
    /// Selection that was current in the scene that loaded this one, restored by the Back button so
    /// focus returns to the caller.
    /// </summary>
    GameObject firstSelected;

    string selectedLang = "en";

    public static MenuOptionsController instance;

    public delegate void OnOptionsClose();
    /// <summary>
    /// Invoked once when Back closes the options scene and then cleared, so a listener added for
    /// one visit does not fire on a later one.
    /// </summary>
    public OnOptionsClose onOptionsClose;

    Color buttonHighlightedColor = Utils.ConvertColor(215, 215, 185, 255);

    protected override void Awake()
    {
        base.Awake();
        // Each new controller overwrites the static reference, so it points at the most recently
        // awoken options screen.
        instance = this;
    }

    void Start()
    {
        // Must be read before the next line overwrites it; otherwise Back would have no earlier
        // selection to restore.
        firstSelected = EventSystem.current.firstSelectedGameObject;
        EventSystem.current.firstSelectedGameObject = buttonVideo.gameObject;
        EventSystem.current.SetSelectedGameObject(buttonVideo.gameObject);
    }

    protected override void InitializeButtons()
    {
        base.InitializeButtons();

        buttonVideo.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_selection");
            panelMenu.gameObject.SetActive(false);
            panelVideo.gameObject.SetActive(true);
            // Calling OnDeselect on the panel's buttons clears any selected visual state left from
            // an earlier visit before the intended button is selected below.
            buttonVideoCancel.OnDeselect(null);
            buttonVideoApply.OnDeselect(null);

            qualityValue = QualitySettings.GetQualityLevel();
            // The label is a localization key built by prefixing the current QualitySettings level
            // name, so each level name needs a matching entry.
            textQuality.text = LanguageManager.Instance.GetTextValue("Resolution " + QualitySettings.names[qualityValue]);

            resolutionValue = PlayerData.GetResolution();
            Resolution resolution = Utils.GetResolution(resolutionValue);
            textResolution.text = resolution.width + "x" + resolution.height;

            EventSystem.current.firstSelectedGameObject = buttonVideoCancel.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonVideoCancel.gameObject);
        });

        buttonAudio.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_selection");
            panelMenu.gameObject.SetActive(false);
            panelAudio.gameObject.SetActive(true);
            buttonAudioCancel.OnDeselect(null);
            buttonAudioApply.OnDeselect(null);

            menuMusicValue = !PlayerData.IsMenuMute();
            raceMusicValue = !PlayerData.IsRaceMute();

            textMenuMusic.text = LanguageManager.Instance.GetTextValue(menuMusicValue ? "on" : "off");
            textRaceMusic.text = LanguageManager.Instance.GetTextValue(raceMusicValue ? "on" : "off");

            EventSystem.current.firstSelectedGameObject = buttonAudioCancel.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonAudioCancel.gameObject);
        });

        buttonLanguage.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_selection");
            panelMenu.gameObject.SetActive(false);
            panelLanguage.gameObject.SetActive(true);
            buttonEnglish.OnDeselect(null);
            buttonTurkish.OnDeselect(null);
            buttonPortuguese.OnDeselect(null);
            buttonLanguageCancel.OnDeselect(null);

            EventSystem.current.firstSelectedGameObject = buttonEnglish.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonEnglish.gameObject);

            // Captured when the panel opens so a declined confirmation in LoadLanguage can restore
            // it; when no language is saved it falls back to "en".
            previousLang = PlayerData.GetLanguage();
            if (string.IsNullOrEmpty(previousLang))
            {
                previousLang = "en";
            }
        });

        buttonControls.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_selection");
            // The whole options canvas is hidden while the ControlMapper is open; the
            // ScreenClosedEvent handler below shows it again.
            mainCanvas.gameObject.SetActive(false);
            controlMapper.Open();
        });

        controlMapper.ScreenClosedEvent += () =>
        {
            mainCanvas.gameObject.SetActive(true);
            // The controls button is reselected after a 0.01 s delay that ignores time scale, so
            // it still runs when the time scale is zero.
            DOVirtual.DelayedCall(0.01f, () =>
            {
                selectedGameObject = buttonControls.gameObject;
                EventSystem.current.firstSelectedGameObject = buttonControls.gameObject;
                EventSystem.current.SetSelectedGameObject(buttonControls.gameObject);
            }, ignoreTimeScale: true);
        };

        // Quality and resolution step in the direction of the move, while each music toggle flips
        // on either direction because it has only two states.
        buttonQuality.onMoveLeft += () =>
        {
            CycleQuality(false);
        };

        buttonQuality.onMoveRight += () =>
        {
            CycleQuality(true);
        };

        buttonResolution.onMoveLeft += () =>
        {
            CycleResolution(false);
        };
        
        buttonResolution.onMoveRight += () =>
        {
            CycleResolution(true);
        };

        buttonMenuMusic.onMoveLeft += () =>
        {
            CycleMenuMusic();
        };

        buttonMenuMusic.onMoveRight += () =>
        {
            CycleMenuMusic();
        };

        buttonRaceMusic.onMoveLeft += () =>
        {
            CycleRaceMusic();
        };

        buttonRaceMusic.onMoveRight += () =>
        {
            CycleRaceMusic();
        };

        // Cancel handlers only hide the panel and reselect its opener; the pending values are
        // discarded and reloaded from the saved settings on the next open.
        buttonVideoCancel.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_cancel_back");
            panelVideo.SetActive(false);
            panelMenu.SetActive(true);
            EventSystem.current.firstSelectedGameObject = buttonVideo.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonVideo.gameObject);
        });

        buttonVideoApply.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_selection");
            ApplyVideoSettings();
            panelVideo.SetActive(false);
            panelMenu.SetActive(true);
            EventSystem.current.firstSelectedGameObject = buttonVideo.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonVideo.gameObject);
        });

        buttonAudioCancel.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_cancel_back");
            panelAudio.SetActive(false);
            panelMenu.SetActive(true);
            EventSystem.current.firstSelectedGameObject = buttonAudio.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonAudio.gameObject);
        });

        buttonAudioApply.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_selection");
            ApplyAudioSettings();
            panelAudio.SetActive(false);
            panelMenu.SetActive(true);
            EventSystem.current.firstSelectedGameObject = buttonAudio.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonAudio.gameObject);
        });

        buttonLanguageCancel.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_cancel_back");
            panelLanguage.SetActive(false);
            panelMenu.SetActive(true);
            selectedGameObject = buttonLanguage.gameObject;
            EventSystem.current.firstSelectedGameObject = buttonLanguage.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonLanguage.gameObject);
        });

        // Each language button passes its locale code and itself to LoadLanguage, which switches
        // at once and then asks for confirmation.
        buttonEnglish.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_selection");
            LoadLanguage("en", buttonEnglish.gameObject);
        });

        buttonPortuguese.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_selection");
            LoadLanguage("pt-BR", buttonPortuguese.gameObject);
        });

        buttonTurkish.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_selection");
            LoadLanguage("tr", buttonTurkish.gameObject);
        });

        buttonBack.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_cancel_back");
            // Focus is handed back to the caller's selection before the scene is unloaded, and the
            // close callback runs after the unload call.
            EventSystem.current.firstSelectedGameObject = firstSelected;
            EventSystem.current.SetSelectedGameObject(firstSelected);
            SceneManager.UnloadScene("MenuOptions");
            if (onOptionsClose != null)
            {
                onOptionsClose();
                onOptionsClose = null;
            }
        });
    }

    /// <summary>
    /// Flips the pending value and relabels it with the localized "on" or "off" text;
    /// CycleMenuMusic does the same for menu music, and nothing is saved until Apply.
    /// </summary>
    void CycleRaceMusic()
    {
        SoundManager.PlaySFX("menu_highlight");
        raceMusicValue = !raceMusicValue;
        textRaceMusic.text = LanguageManager.Instance.GetTextValue(raceMusicValue ? "on" : "off");
    }

    void CycleMenuMusic()
    {
        SoundManager.PlaySFX("menu_highlight");
        menuMusicValue = !menuMusicValue;
        textMenuMusic.text = LanguageManager.Instance.GetTextValue(menuMusicValue ? "on" : "off");
    }

    /// <summary>
    /// Steps the pending resolution index within 0 to 10. The sound plays only when the step stays
    /// in range: at 10, moving right gives 11, no sound plays, and the clamp returns it to 10, so
    /// the label does not change.
    /// </summary>
    void CycleResolution(bool isRight)
    {
        int min = 0, max = 10;
        resolutionValue += isRight ? 1 : -1;
        if (resolutionValue >= min && resolutionValue <= max)
        {
            SoundManager.PlaySFX("menu_highlight");
        }
        resolutionValue = Mathf.Clamp(resolutionValue, min, max);
        Resolution resolution = Utils.GetResolution(resolutionValue);
        textResolution.text = resolution.width + "x" + resolution.height;
    }

    void CycleQuality(bool isRight)
    {
        // Same stepping as CycleResolution but bounded by the number of quality levels, so with
        // six level names the range is 0 to 5.
        int min = 0, max = QualitySettings.names.Length - 1;
        qualityValue += isRight ? 1 : -1;
        if (qualityValue >= min && qualityValue <= max)
        {
            SoundManager.PlaySFX("menu_highlight");
        }
        qualityValue = Mathf.Clamp(qualityValue, min, max);
        textQuality.text = LanguageManager.Instance.GetTextValue("Resolution " + QualitySettings.names[qualityValue]);
    }

    void ApplyVideoSettings()
    {
        Resolution resolution = Utils.GetResolution(resolutionValue);
        // Keeps the current fullscreen mode; only the width and height come from the chosen index.
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        PlayerData.SetResolution(resolutionValue);

        QualitySettings.SetQualityLevel(qualityValue);
        PlayerData.SetQuality(qualityValue);
    }

    void ApplyAudioSettings()
    {
        PlayerData.SetMenuMute(!menuMusicValue);
        PlayerData.SetRaceMute(!raceMusicValue);
        // Each music object's static instance is reset only when FindObjectOfType finds that music
        // in a loaded scene.
        if (FindObjectOfType<MainMenuMusic>())
        {
            MainMenuMusic.instance.Reset();
        }
        if (FindObjectOfType<MainRaceMusic>())
        {
            MainRaceMusic.instance.Reset();
        }
    }

    void LoadLanguage(string lang, GameObject button)
    {
        // The language is switched before the prompt text is fetched, so the confirmation is
        // already worded in the new language.
        PlayerDataManager.instance.ChangeLanguage(lang);
        string confirmation = LanguageManager.Instance.GetTextValue("Language Confirmation");
        // The first callback runs on confirm and the second on decline; both end by invoking the
        // language cancel handler to return to the root panel.
        ShowConfirmationMessage(confirmation, button, () =>
        {
            selectedLang = lang;

            // Passing true includes inactive objects, so texts in hidden panels and in the closed
            // ControlMapper are refreshed too.
            LocalizationText[] mainLocalizationTexts = mainCanvas.transform.GetComponentsInChildren<LocalizationText>(true);
            foreach (LocalizationText locText in mainLocalizationTexts)
            {
                locText.LoadText();
            }

            LocalizationText[] controlsLocalizationTexts = controlMapper.transform.GetComponentsInChildren<LocalizationText>(true);
            foreach (LocalizationText locText in controlsLocalizationTexts)
            {
                locText.LoadText();
            }

            buttonLanguageCancel.onClick.Invoke();
        }, () =>
        {
            // Declining restores the language saved when the panel opened; the main canvas texts
            // were never reloaded, so they need no refresh here.
            PlayerDataManager.instance.ChangeLanguage(previousLang);
            buttonLanguageCancel.onClick.Invoke();
        });

        // Refreshes the message panel's texts, inactive ones included, so the prompt's own labels
        // appear in the newly chosen language.
        LocalizationText[] localizationTexts = panelMessage.gameObject.GetComponentsInChildren<LocalizationText>(true);
        foreach (LocalizationText locText in localizationTexts)
        {
            locText.LoadText();
        }
    }

    protected override void Update()
    {
        base.Update();
        // Cancel is checked layer by layer: the message panel first so it closes before the panel
        // under it, then the ControlMapper, then each sub-panel, and finally Back from the root
        // panel.
        if (player.GetButtonDown("UICancel"))
        {
            if (panelMessage.activeInHierarchy)
            {
                buttonMessageCancel.onClick.Invoke();
            }
            else if (controlMapper.isOpen)
            {
                SoundManager.PlaySFX("menu_cancel_back");
                controlMapper.Close(false);
            }
            else if (panelVideo.activeInHierarchy)
            {
                buttonVideoCancel.onClick.Invoke();
            }
            else if (panelAudio.activeInHierarchy)
            {
                buttonAudioCancel.onClick.Invoke();
            }
            else if (panelLanguage.activeInHierarchy)
            {
                buttonLanguageCancel.onClick.Invoke();
            }
            else if (panelMenu.activeInHierarchy)
            {
                buttonBack.onClick.Invoke();
            }
        }
    }
}
