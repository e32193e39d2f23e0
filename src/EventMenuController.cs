/*
 * Drives an event-selection menu laid out as side-by-side pages of EventUI cards. Start positions
 * the pages one screen width apart, fills each card from the event configuration and the player's
 * saved results, decides which cards can be raced, and jumps to the page holding the last played
 * event. Update follows the UI selection and, when it moves to a card on another page, tweens the
 * content across and refreshes the page bullets and class highlight. Clicking a card opens a race
 * or championship detail panel, whose buttons save player data and load the race scene through
 * Preload. Prize-car checks run at start and again after the prize panel closes.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// selectedEventUI is the shared cursor that the detail panels, StartRace, StartChampionship and
/// UpdateClassesPanel all read, so it must point at the intended card before any of them run; the
/// static instance is set in Awake.
/// </summary>
public class EventMenuController : MenuController
{
    /// <summary>
    /// Localization values used as string.Format patterns: the race-details-1 pattern receives four
    /// arguments and the race-details-3 pattern three, so each translation must use matching
    /// placeholder indices.
    /// </summary>
    private const string TEXT_RACE_DETAILS_1_KEY = "Race Details 1";

    private const string TEXT_RACE_DETAILS_3_KEY = "Race Details 3";

    /// <summary>
    /// The championship-details-1 pattern receives one argument (the class name) and the
    /// championship-details-2 pattern three (the first three prizes).
    /// </summary>
    private const string TEXT_CHAMPIONSHIP_DETAILS_1_KEY = "Championship Details 1";

    private const string TEXT_CHAMPIONSHIP_DETAILS_2_KEY = "Championship Details 2";

    /// <summary>
    /// Pattern filled with the event's class name when the selected car's class does not fit the
    /// event; used both on card click and on championship start.
    /// </summary>
    private const string TEXT_CLASS_ERROR_KEY = "Class Error";

    [Header("Main")]

    public Button buttonEscape;

    /// <summary>
    /// Parent whose direct children are the page groups; each group holds EventUI cards, and
    /// scrolling moves this rect's horizontal offsets by whole page widths.
    /// </summary>
    public RectTransform panelContent;

    /// <summary>
    /// Bullet colours for the current page and the other pages, applied in UpdateBullets.
    /// </summary>
    private Color selectedPageColor = Utils.ConvertColor(132, 30, 16, 255);

    private Color deSelectedPageColor = Utils.ConvertColor(210, 75, 53, 255);

    /// <summary>
    /// Indexed by the integer value of ClassType in UpdateClassesPanel, so the array order must
    /// follow the enum order and cover every class an event can have.
    /// </summary>
    public GameObject[] panelsClass;

    /// <summary>
    /// One bullet per page; the array length also decides which page counts as last when showing
    /// the next arrow.
    /// </summary>
    public Image[] imageBullets;

    public Image imageNext;

    public Image imagePrev;

    public Camera mainCamera;

    public Image imageEvent;

    [Header("Race Details")]

    public GameObject panelRaceDetail;

    public Image imageTrack;

    public Image imageFlag;

    public TextMeshProUGUI textEventName;

    public TextMeshProUGUI textEventDetails1;

    public TextMeshProUGUI textEventDetails2;

    public TextMeshProUGUI textEventDetails3;

    public Button buttonRace;

    public Button buttonCancelDetail;

    [Header("Championship Details")]

    public GameObject panelCCDetail;

    public GameObject prefabRaceDetail;

    public GameObject panelRaces;

    public TextMeshProUGUI textChampionship1;

    public TextMeshProUGUI textChampionship2;

    public TextMeshProUGUI textChampionship3;

    public TextMeshProUGUI textChampionshipDetails1;

    public TextMeshProUGUI textChampionshipDetails2;

    public Button buttonChampionshipContinue;

    public Button buttonChampionshipCancel;

    [Header("Prize Car")]

    public GameObject panelPrizeCar;

    public TextMeshProUGUI textPrizeCarName;

    public Button buttonPrizeCarContinue;

    public GameObject prizeCarAnchor;

    /// <summary>
    /// Cards in hierarchy order as returned by GetComponentsInChildren; OnClickEventUI indexes it
    /// with eventId - 1, so card n in this order is expected to carry id n + 1.
    /// </summary>
    private EventUI[] eventsUI;

    /// <summary>
    /// Index of the page group currently shown, 0 being the leftmost; Start and Update find it by
    /// matching a card's parent against panelContent's children.
    /// </summary>
    private int page = 0;

    /// <summary>
    /// Page step in pixels; the initial value is overwritten with the screen resolution width at
    /// the top of Start, before any layout uses it.
    /// </summary>
    private float scrollCategory = 848.0f;

    /// <summary>
    /// Card the menu acts on. It stays null after Start if no card matches the last played event or
    /// the current championship; UpdateClassesPanel then falls back to class D and closing the
    /// prize panel selects the first card.
    /// </summary>
    private EventUI selectedEventUI;

    /// <summary>
    /// Running page-scroll tween; it is killed before a new one starts so two tweens never write
    /// the content offsets at the same time.
    /// </summary>
    private Sequence sequencePage;

    /// <summary>
    /// Text colours for class panels: every panel is reset to the default colour and only the
    /// selected event's class gets the highlight.
    /// </summary>
    private Color classColorDefault = Utils.ConvertColor(131, 30, 20, 255);

    private Color classColorSelected = Utils.ConvertColor(230, 230, 221, 255);

    public Transform canvas;

    public static EventMenuController instance;

    /// <summary>
    /// Registers the static instance after the base class has done its own Awake work.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    /////////////////////////////////////////////////////
    // Use this for initialization
    void Start()
    {
        // Uses the current screen width as the page step; on a 1920-pixel-wide resolution child i
        // is placed at 1920 * i, so page 2 starts at 3840.
        scrollCategory = Screen.currentResolution.width;

        // Shifting both offsets by the same amount moves each page group right without changing
        // its size, and the content's vertical offsets are copied so every group matches its
        // height.
        for (int i = 0; i < panelContent.transform.childCount; i++)
        {
            Transform child = panelContent.transform.GetChild(i);
            RectTransform panelGroup = child.GetComponent<RectTransform>();
            panelGroup.offsetMax = new Vector2(i * scrollCategory, panelContent.offsetMax.y);
            panelGroup.offsetMin = new Vector2(i * scrollCategory, panelContent.offsetMin.y);
        }

        int lastPlayedEvent = playerData.lastPlayedEventId;

        eventsUI = panelContent.GetComponentsInChildren<EventUI>();
        // Selects the first card before the loop so controller navigation has a target even when
        // no card matches the last played event.
        EventSystem.current.SetSelectedGameObject(eventsUI[0].gameObject);

        foreach (EventUI eventUI in eventsUI)
        {
            int eventId = eventUI.id;
            ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(eventId);

            // The last played card becomes the selection; its page is the index of its parent
            // among panelContent's children, with 0 kept if the parent is not a direct child.
            if (eventId == lastPlayedEvent)
            {
                selectedEventUI = eventUI;
                EventSystem.current.firstSelectedGameObject = eventUI.gameObject;
                EventSystem.current.SetSelectedGameObject(eventUI.gameObject);

                Transform panelGroup = eventUI.transform.parent;
                for (int i = 0; i < panelContent.transform.childCount; i++)
                {
                    Transform child = panelContent.transform.GetChild(i);
                    if (child == panelGroup)
                    {
                        page = i;
                        break;
                    }
                }

                // Places the content directly, without a tween, so the menu opens already on that
                // page; page 2 at width 1920 puts both offsets at -3840.
                panelContent.offsetMax = new Vector2(-page * scrollCategory, panelContent.offsetMax.y);
                panelContent.offsetMin = new Vector2(-page * scrollCategory, panelContent.offsetMin.y);
            }

            // Cards with no configuration keep their prefab state and get no click listener.
            if (eventConfiguration != null)
            {
                eventUI.imagePoster.sprite = eventConfiguration.posterImage;

                // Championship cards hide the mission button; single events label it by mission
                // type, and a mission type not listed leaves the label unchanged.
                if (eventConfiguration.isChampionship)
                {
                    eventUI.buttonMissionRace.gameObject.SetActive(false);
                }
                else
                {
                    switch (eventConfiguration.missionConfiguration.missionType)
                    {
                        case ConfigurationController.MissionType.ANTI_CONE:
                            eventUI.textMissionRace.text = "Anti-cone challenge";
                            break;
                        case ConfigurationController.MissionType.CHECK_POINT:
                            eventUI.textMissionRace.text = "Check point race";
                            break;
                        case ConfigurationController.MissionType.COIN_COLLECT:
                            eventUI.textMissionRace.text = "Coin collect";
                            break;
                        case ConfigurationController.MissionType.CONE:
                            eventUI.textMissionRace.text = "Cone challenge";
                            break;
                        case ConfigurationController.MissionType.TIME_TRIAL:
                            eventUI.textMissionRace.text = "Time trial";
                            break;
                    }
                }

                // All trophy markers and both buttons start off, then the unlock rules and the
                // best-position switch turn on what applies, so nothing from the prefab leaks
                // through.
                PlayerData.EventProfile eventProfile = playerData.GetEventById(eventId);
                eventUI.imageTrophyGold.enabled = false;
                eventUI.imageTrophySilver.enabled = false;
                eventUI.imageTrophyBronze.enabled = false;
                eventUI.textTrophy.enabled = false;
                eventUI.buttonRace.interactable = false;
                eventUI.buttonMissionRace.interactable = false;

                // A championship card unlocks from the event whose id is one lower: if that event
                // is also a championship, a top-three finish there is enough; otherwise the four
                // events before it must all be top three. For championship 5 after four single
                // events, events 1 to 4 must each be top three.
                if (eventConfiguration.isChampionship)
                {
                    ConfigurationController.EventConfiguration pastEventConfiguration = ConfigurationController.instance.GetEventConfigurationById(eventId - 1);
                    if (pastEventConfiguration.isChampionship)
                    {
                        eventUI.buttonRace.interactable = playerData.IsEventTop3(eventId - 1);
                    }
                    else
                    {
                        eventUI.buttonRace.interactable = playerData.IsEventTop3(eventId - 1) && playerData.IsEventTop3(eventId - 2) && playerData.IsEventTop3(eventId - 3) && playerData.IsEventTop3(eventId - 4);
                    }
                }
                else
                {
                    // Single events unlock by class: class D is always open, while C, B and A each
                    // need top-three finishes in a fixed group of four event ids; a class not
                    // listed here leaves the card locked.
                    switch (eventConfiguration.classType)
                    {
                        case ConfigurationController.ClassType.D:
                            eventUI.buttonRace.interactable = true;
                            break;
                        case ConfigurationController.ClassType.C:
                            eventUI.buttonRace.interactable = playerData.IsEventTop3(1, 2, 3, 4);
                            break;
                        case ConfigurationController.ClassType.B:
                            eventUI.buttonRace.interactable = playerData.IsEventTop3(6, 7, 8, 9);
                            break;
                        case ConfigurationController.ClassType.A:
                            eventUI.buttonRace.interactable = playerData.IsEventTop3(11, 12, 13, 14);
                            break;
                    }
                }

                // Best position 1 shows gold and is the only result that enables the mission
                // button; 2 and 3 show silver and bronze, 4 to 8 show a localized ordinal, 0 shows
                // nothing, and values above 8 enable the text without setting it.
                if (eventProfile != null)
                {
                    switch (eventProfile.bestPosition)
                    {
                        case 0:
                            break;
                        case 1:
                            eventUI.imageTrophyGold.enabled = true;
                            eventUI.buttonMissionRace.interactable = true;
                            break;
                        case 2:
                            eventUI.imageTrophySilver.enabled = true;
                            break;
                        case 3:
                            eventUI.imageTrophyBronze.enabled = true;
                            break;
                        default:
                            eventUI.textTrophy.enabled = true;
                            switch (eventProfile.bestPosition)
                            {
                                case 4:
                                    eventUI.textTrophy.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Fourth");
                                    break;
                                case 5:
                                    eventUI.textTrophy.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Fifth");
                                    break;
                                case 6:
                                    eventUI.textTrophy.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Sixth");
                                    break;
                                case 7:
                                    eventUI.textTrophy.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Seventh");
                                    break;
                                case 8:
                                    eventUI.textTrophy.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Eighth");
                                    break;
                            }
                            break;
                    }
                }

                // A locked card also locks its mission button, so a gold result on a locked event
                // still cannot open its mission; the whole card is dimmed to half alpha.
                if (eventUI.buttonRace.interactable == false)
                {
                    eventUI.buttonMissionRace.interactable = false;
                    eventUI.GetComponent<CanvasGroup>().alpha = 0.5f;
                }

                // The mission button is dimmed whenever it ends up disabled, which covers locked
                // cards, non-gold results and championship cards whose button is already hidden.
                if (eventUI.buttonMissionRace.interactable == false)
                {
                    eventUI.buttonMissionRace.GetComponent<CanvasGroup>().alpha = 0.5f;
                }

                // OnClickEventUI builds a separate delegate per card, so each listener keeps its
                // own eventId.
                eventUI.buttonRace.onClick.AddListener(OnClickEventUI(eventId));

                // With a championship in progress, the card belonging to it claims the selection;
                // because the loop runs in card order, whichever matching card (last played or
                // championship) comes later wins.
                if (playerData.currentChampionship.id != 0)
                {
                    if (eventConfiguration.championshipId == playerData.currentChampionship.id)
                    {
                        selectedEventUI = eventUI;
                        EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;
                    }
                }
            }

            // Called on every pass of the loop; the final call reflects the page found for the
            // selected card.
            UpdateBullets(page);
        }

        // Highlights the class of whichever card ended up selected, or class D if none was.
        UpdateClassesPanel();

        // Resuming a championship: if the selected car fits the event's class, the card's click
        // delegate is invoked directly so the championship panel opens without input. This needs
        // the loop above to have set selectedEventUI to the championship's card.
        if (playerData.currentChampionship.id != 0)
        {
            ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(selectedEventUI.id);
            ConfigurationController.CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById(playerData.selectedCarId);

            if (CheckCarClass(carConfiguration.classType, eventConfiguration.classType))
            {
                OnClickEventUI(selectedEventUI.id)();
            }
        }

        // Grants at most one prize car per check: car 51 for event 20 is considered only when car
        // 50 for event 22 was not granted.
        if (!CheckPrizeCars(50, 22))
        {
            CheckPrizeCars(51, 20);
        }
    }

    /////////////////////////////////////////////////////
    private void UpdateBullets(int page)
    {
        // Colours the bullet at page as selected and the others as not, then shows the next arrow
        // unless on the last bullet and the previous arrow unless on the first; with four bullets,
        // page 3 hides next and page 0 hides previous.
        for (int i = 0; i < imageBullets.Length; i++)
        {
            imageBullets[i].color = i == page ? selectedPageColor : deSelectedPageColor;
        }

        imageNext.gameObject.SetActive(page < imageBullets.Length - 1);
        imagePrev.gameObject.SetActive(page > 0);
    }

    /////////////////////////////////////////////////////
    protected override void InitializeButtons()
    {
        // Keeps the base class's button setup before adding this menu's listeners.
        base.InitializeButtons();

        // Escape leaves the event menu for the lobby scene.
        buttonEscape.onClick.AddListener(delegate
        {
            SoundManager.PlaySFX("menu_cancel_back");
            SceneManager.LoadScene("MenuLobby");
        });

        // Both cancel buttons close their panel, which also returns focus to the selected card.
        buttonCancelDetail.onClick.AddListener(delegate
        {
            SoundManager.PlaySFX("menu_cancel_back");
            ShowPanelRaceDetail(false);
        });

        buttonChampionshipCancel.onClick.AddListener(delegate
        {
            SoundManager.PlaySFX("menu_cancel_back");
            ShowPanelChampionshipDetail(false);
        });

        // Continuing a championship other than the one in progress asks for confirmation;
        // confirming discards the old progress and saves before StartChampionship runs. With no
        // championship in progress, or the same one, it starts directly.
        buttonChampionshipContinue.onClick.AddListener(delegate
        {
            ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(selectedEventUI.id);

            if (playerData.currentChampionship.id != 0 && playerData.currentChampionship.id != eventConfiguration.championshipId)
            {
                SoundManager.PlaySFX("menu_select");
                ShowConfirmationMessage(LanguageManager.Instance.GetTextValue("Championship Confirmation"), buttonChampionshipContinue.gameObject, delegate
                {
                    playerData.ResetChampionship();
                    PlayerDataManager.Save();
                    StartChampionship();
                }, null);
            }
            else
            {
                SoundManager.PlaySFX("menu_select");
                StartChampionship();
            }
        });

        // Any single race while a championship is in progress needs confirmation; confirming
        // resets the championship and saves before the race loads.
        buttonRace.onClick.AddListener(delegate
        {
            if (playerData.currentChampionship.id != 0)
            {
                SoundManager.PlaySFX("menu_select");
                ShowConfirmationMessage(LanguageManager.Instance.GetTextValue("Championship Confirmation"), buttonRace.gameObject, delegate
                {
                    playerData.ResetChampionship();
                    PlayerDataManager.Save();
                    StartRace();
                }, null);
            }
            else
            {
                StartRace();
            }
        });

        // Closing the prize panel re-runs the chained checks; car 50 is now owned, so the second
        // check can grant car 51 and reopen the panel.
        buttonPrizeCarContinue.onClick.AddListener(delegate
        {
            ShowPanelPrizeCar(false);

            if (!CheckPrizeCars(50, 22))
            {
                CheckPrizeCars(51, 20);
            }
        });           
    }

    /////////////////////////////////////////////////////
    protected override void Update()
    {
        base.Update();

        // Cancel closes the innermost panel first (race detail, then championship detail),
        // otherwise leaves to the lobby; it is ignored while Preload is active.
        if (IsCancelPressed() && !Preload.instance.isActive)
        {
            if (panelRaceDetail.activeInHierarchy)
            {
                buttonCancelDetail.onClick.Invoke();
                // Returning skips this frame's selection tracking once a panel has closed.
                return;
            }
            else if (panelCCDetail.activeInHierarchy)
            {
                buttonChampionshipCancel.onClick.Invoke();
                return;
            }
            else
            {
                buttonEscape.onClick.Invoke();
            }
        }

        // Tracks the current selection every frame: it may be a Button inside a card or the card
        // itself, which is fetched as a Selectable, so EventUI derives from Selectable.
        GameObject selectedGo = EventSystem.current.currentSelectedGameObject;
        if (selectedGo != null)
        {
            Selectable selectable = selectedGo.GetComponent<Button>();

            if (selectable == null)
            {
                selectable = selectedGo.GetComponent<EventUI>();
            }

            if (selectable)
            {
                // GetComponentInParent also checks the object itself, so a directly selected card
                // is found here; the type check covers that case explicitly.
                EventUI eventUI = selectable.GetComponentInParent<EventUI>();
                if (selectable.GetType() == typeof(EventUI))
                {
                    eventUI = (EventUI)selectable;
                }
      
                if (eventUI)
                {
                    selectedEventUI = eventUI;
                    EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;

                    // Same parent-matching lookup as in Start; a card whose parent is not a direct
                    // child of panelContent maps to page 0.
                    Transform panelGroup = selectedEventUI.transform.parent;
                    int newPage = 0;
                    for (int i = 0; i < panelContent.transform.childCount; i++)
                    {
                        Transform child = panelContent.transform.GetChild(i);
                        if (child == panelGroup)
                        {
                            newPage = i;
                            break;
                        }
                    }
                    
                    // Only a page change scrolls. The old tween is killed without completing, so
                    // its class-panel callback is skipped; the new one moves both offsets to -page
                    // * width over 0.5 seconds and refreshes the class highlight when it finishes.
                    if (page != newPage)
                    {
                        page = newPage;

                        UpdateBullets(page);

                        if (sequencePage != null)
                        {
                            sequencePage.Kill(false);
                        }

                        sequencePage = DOTween.Sequence();

                        sequencePage.Append(DOTween.To(() => panelContent.offsetMax, x => panelContent.offsetMax = x, new Vector2(-page * scrollCategory, panelContent.offsetMax.y), 0.5f));
                        sequencePage.Join(DOTween.To(() => panelContent.offsetMin, x => panelContent.offsetMin = x, new Vector2(-page * scrollCategory, panelContent.offsetMin.y), 0.5f));
                        sequencePage.OnComplete(new TweenCallback(delegate
                        {
                            UpdateClassesPanel();
                        }));
                    }
                }
            }
        }
    }

    /////////////////////////////////////////////////////
    private UnityEngine.Events.UnityAction OnClickEventUI(int eventId)
    {
        // Returns a delegate so each card's listener keeps its own eventId; Start also invokes it
        // immediately. The class check reads selectedEventUI, which Update's selection tracking
        // points at the card being clicked, while eventId picks the card used for focus and the
        // message anchor.
        return delegate
        {
            ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(selectedEventUI.id);
            ConfigurationController.CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById(playerData.selectedCarId);

            if (CheckCarClass(carConfiguration.classType, eventConfiguration.classType) == false)
            {
                string message = LanguageManager.Instance.GetTextValue(TEXT_CLASS_ERROR_KEY);
                string formattedMessage = string.Format(message, eventConfiguration.classType.ToString());
                // On a class mismatch the message anchors on the card at eventId - 1, so a card
                // with id 3 uses eventsUI[2].
                ShowMessage(formattedMessage, eventsUI[eventId - 1].gameObject);
            }
            else
            {
                // selectedEventUI is set before opening a panel because both detail panels read it
                // to fill their content.
                selectedEventUI = eventsUI[eventId - 1];
                EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;
                if (eventConfiguration.isChampionship)
                {
                    ShowPanelChampionshipDetail(true);
                }
                else
                {
                    ShowPanelRaceDetail(true);
                }
            }
        };
    }

    /////////////////////////////////////////////////////
    private bool CheckPrizeCars(int carId, int eventId)
    {
        // Grants a car only when the player does not own it yet and has a best position of 1 in
        // the given event; the return value tells callers whether a grant happened so checks can
        // be chained.
        PlayerData.EventProfile eventProfile = playerData.GetEventById(eventId);
        bool carFound = playerData.GetCarById(carId) != null;
        if (!carFound && eventProfile != null && eventProfile.bestPosition == 1)
        {
            // The panel is activated before its fields are filled; everything is set within this
            // call, so it is complete before the next frame renders.
            ShowPanelPrizeCar(true);

            ConfigurationController.CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById(carId);
            ConfigurationController.ColorConfiguration colorConfiguration = ConfigurationController.instance.GetColorById(carConfiguration.defaultColorId);

            // The new car profile takes the configured default colour and is saved at once, so the
            // grant persists regardless of how the panel is closed.
            PlayerData.CarProfile carProfile = new PlayerData.CarProfile();
            carProfile.id = carId;
            carProfile.colorId = carConfiguration.defaultColorId;

            playerData.cars.Add(carProfile);
            PlayerDataManager.Save();

            // Only car 50 also sets an achievement.
            if (carId == 50)
            {
                SteamWrapper.SetAchievement("CG_ACH_19");
            }

            textPrizeCarName.text = carConfiguration.carName;

            // Clears any previous preview so a second grant in the same session shows only the
            // newest car.
            foreach (Transform tr in prizeCarAnchor.transform)
            {
                Destroy(tr.gameObject);
            }

            // The preview sits at the anchor's origin with unit scale and no rotation, and the
            // prefab's root MeshRenderer is tinted with the default colour.
            GameObject go = Instantiate(carConfiguration.prefab);
            go.transform.SetParent(prizeCarAnchor.transform);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
            go.GetComponent<MeshRenderer>().material.color = colorConfiguration.color;

            // Moves the root and its direct children to the UI Avatar Mini layer; deeper
            // descendants keep their own layer.
            int layer = LayerMask.NameToLayer("UI Avatar Mini");
            go.layer = layer;
            foreach (Transform child in go.transform)
            {
                child.gameObject.layer = layer;
            }

            return true;
        }

        return false;
    }

    /////////////////////////////////////////////////////
    private void ShowPanelPrizeCar(bool show)
    {
        Sequence sequence = DOTween.Sequence();
        // SetUpdate(true) runs the sequence on unscaled time, so the pop animation plays even when
        // the time scale is zero.
        sequence.SetUpdate(true);
        Transform background = panelPrizeCar.transform.Find("Background");

        if (show)
        {
            SoundManager.PlaySFX("glitzer_popup");
            panelPrizeCar.SetActive(true);
            EventSystem.current.SetSelectedGameObject(buttonPrizeCarContinue.gameObject);
            EventSystem.current.firstSelectedGameObject = buttonPrizeCarContinue.gameObject;
            sequence.OnComplete(new TweenCallback(delegate
            {
                panelPrizeCar.SetActive(false);
                panelPrizeCar.SetActive(true);
            }));

            // Pop-in scales to 1.05, dips to 0.95 and settles at 1, 0.25 seconds in total; after a
            // previous close the background starts from scale 0.
            sequence.Append(background.DOScale(1.05f, 0.15f));
            sequence.Append(background.DOScale(0.95f, 0.05f));
            sequence.Append(background.DOScale(1.00f, 0.05f));
        }
        else
        {
            // Closing gives focus back to the selected card, or to the first card when none is
            // selected.
            if (selectedEventUI != null)
            {
                EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;
                EventSystem.current.SetSelectedGameObject(selectedEventUI.gameObject);
            }
            else
            {
                EventSystem.current.firstSelectedGameObject = eventsUI[0].gameObject;
                EventSystem.current.SetSelectedGameObject(eventsUI[0].gameObject);
            }

            // Pop-out reverses the bounce and shrinks to 0; the panel stays active until the
            // 0.25-second sequence completes.
            sequence.Append(background.DOScale(0.95f, 0.05f));
            sequence.Append(background.DOScale(1.05f, 0.05f));
            sequence.Append(background.DOScale(0f, 0.15f)).OnComplete(new TweenCallback(delegate
            {
                panelPrizeCar.SetActive(false);
            }));
        }

    }

    /////////////////////////////////////////////////////
    private void UpdateClassesPanel()
    {
        // Defaults to class D when no card is selected, resets every class panel's texts to the
        // default colour, then highlights panelsClass[(int)classType].
        ConfigurationController.ClassType classType = ConfigurationController.ClassType.D;

        if (selectedEventUI != null)
        {
            classType = ConfigurationController.instance.GetEventConfigurationById(selectedEventUI.id).classType;
        }

        foreach (GameObject panelClass in panelsClass)
        {
            foreach (TextMeshProUGUI text in panelClass.GetComponentsInChildren<TextMeshProUGUI>())
            {
                text.color = classColorDefault;
            }
        }

        GameObject panelClassSelected = panelsClass[(int)classType];
        foreach (TextMeshProUGUI text in panelClassSelected.GetComponentsInChildren<TextMeshProUGUI>())
        {
            text.color = classColorSelected;
        }
    }

    /////////////////////////////////////////////////////
    private void ShowPanelRaceDetail(bool show)
    {
        // The panel is toggled first; content is filled only when showing, from selectedEventUI's
        // event, its race configuration and that race's flag.
        panelRaceDetail.SetActive(show);

        if (show)
        {
            ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(selectedEventUI.id);
            ConfigurationController.RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationById(eventConfiguration.raceId);
            ConfigurationController.FlagConfiguration flagConfiguration = ConfigurationController.instance.GetFlag(raceConfiguration.flag);

            imageTrack.sprite = raceConfiguration.trackImage;
            imageFlag.sprite = flagConfiguration.sprite;

            textEventName.text = eventConfiguration.eventName;
            textEventDetails2.text = LanguageManager.Instance.GetTextValue(eventConfiguration.descriptionKey);
            // Arguments in order: localized race noun, event id, localized flag name and class
            // name; the flag enum's name doubles as its localization key.
            textEventDetails1.text = string.Format(LanguageManager.Instance.GetTextValue(TEXT_RACE_DETAILS_1_KEY),
                LanguageManager.Instance.GetTextValue("Race Noum"),
                eventConfiguration.id.ToString(),
                LanguageManager.Instance.GetTextValue(flagConfiguration.flag.ToString()),
                eventConfiguration.classType.ToString());

            // Arguments in order: race length, lap count and the first prize formatted by
            // Utils.GetCurrency, so the event needs at least one prize.
            textEventDetails3.text = string.Format(LanguageManager.Instance.GetTextValue(TEXT_RACE_DETAILS_3_KEY),
                raceConfiguration.length.ToString(),
                raceConfiguration.laps.ToString(),
                Utils.GetCurrency(eventConfiguration.prizes[0]));
                

            // Focus moves to the race button while the panel is open and back to the card when it
            // closes.
            EventSystem.current.firstSelectedGameObject = buttonRace.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonRace.gameObject);
        }
        else
        {
            EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;
            EventSystem.current.SetSelectedGameObject(selectedEventUI.gameObject);
        }
    }

    /////////////////////////////////////////////////////
    private void ShowPanelChampionshipDetail(bool show)
    {
        panelCCDetail.SetActive(show);

        if (show)
        {
            ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(selectedEventUI.id);
            ConfigurationController.ChampionshipConfiguration championshipConfiguration = ConfigurationController.instance.GetChampionshipConfigurationById(eventConfiguration.championshipId);

            textChampionship1.text = LanguageManager.Instance.GetTextValue(championshipConfiguration.key1);
            textChampionship2.text = LanguageManager.Instance.GetTextValue(championshipConfiguration.key2);
            textChampionship3.text = LanguageManager.Instance.GetTextValue(championshipConfiguration.key3);

            textChampionshipDetails1.text = string.Format(LanguageManager.Instance.GetTextValue(TEXT_CHAMPIONSHIP_DETAILS_1_KEY), 
                eventConfiguration.classType.ToString());

            // The first three prizes are passed unformatted, unlike the currency-formatted prize
            // in the race panel, so a championship event needs at least three prizes.
            textChampionshipDetails2.text = string.Format(LanguageManager.Instance.GetTextValue(TEXT_CHAMPIONSHIP_DETAILS_2_KEY), 
                eventConfiguration.prizes[0],
                eventConfiguration.prizes[1],
                eventConfiguration.prizes[2]);                

            // Removes rows from an earlier opening; Destroy takes effect at the end of the frame,
            // so old and new rows briefly coexist as children.
            foreach (Transform tr in panelRaces.transform)
            {
                Destroy(tr.gameObject);
            }

            PlayerData.ChampionshipProfile currentChampionship = playerData.currentChampionship;
            // Progress markers and the next-race pointer use saved results only when the
            // championship shown is the one in progress.
            bool isCurrentChampionship = currentChampionship.id == eventConfiguration.championshipId;            
            int nextRaceId = 0;

            if (isCurrentChampionship)
            {
                // The next race is the entry at the number of recorded results: two results point
                // at racePrizes[2]; zero results, or an id of 0, point at the first race.
                nextRaceId = currentChampionship.id == 0 || currentChampionship.racesResults.Count == 0 ? championshipConfiguration.racePrizes[0].raceId : championshipConfiguration.racePrizes[currentChampionship.racesResults.Count].raceId;
            }
            else
            {
                nextRaceId = championshipConfiguration.racePrizes[0].raceId;
            }

            // raceIndex counts from 1 for the row label, so the first row reads as race 1.
            int raceIndex = 0;
            foreach (ConfigurationController.RacePrizeConfiguration racePrize in championshipConfiguration.racePrizes)
            {
                int raceId = racePrize.raceId;
                raceIndex++;
                ConfigurationController.RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationById(raceId);

                GameObject raceDetailGo = Instantiate(prefabRaceDetail);
                raceDetailGo.transform.SetParent(panelRaces.transform, false);
                RaceDetail raceDetail = raceDetailGo.GetComponent<RaceDetail>();

                raceDetail.textRace.text = LanguageManager.Instance.GetTextValue("Race Noum") + " " + raceIndex + " :";
                raceDetail.textRaceName.text = raceConfiguration.raceName;

                // Each row starts enabled with every marker hidden; the flag then marks the next
                // race.
                raceDetail.textPosition.enabled = false;
                raceDetail.imageTrophy1.enabled = false;
                raceDetail.imageTrophy2.enabled = false;
                raceDetail.imageTrophy3.enabled = false;
                raceDetail.imageFlag.enabled = false;
                raceDetail.Enable(true);

                if (nextRaceId == raceId)
                {
                    raceDetail.imageFlag.enabled = true;
                }

                if (isCurrentChampionship)
                {
                    PlayerData.RaceResultsProfile raceResultProfile = currentChampionship.GetRaceResultById(raceId);
                    // A finished race (best position above 0) disables its row and shows a trophy
                    // for 1 to 3 or a localized ordinal for 4 to 8.
                    if (raceResultProfile != null && raceResultProfile.bestPosition > 0)
                    {
                        raceDetail.Enable(false);
                        switch (raceResultProfile.bestPosition)
                        {
                            case 1:
                                raceDetail.imageTrophy1.enabled = true;
                                break;
                            case 2:
                                raceDetail.imageTrophy2.enabled = true;
                                break;
                            case 3:
                                raceDetail.imageTrophy3.enabled = true;
                                break;
                            case 4:
                                raceDetail.textPosition.text = LanguageManager.Instance.GetTextValue("Fourth");
                                raceDetail.textPosition.enabled = true;
                                break;
                            case 5:
                                raceDetail.textPosition.text = LanguageManager.Instance.GetTextValue("Fifth");
                                raceDetail.textPosition.enabled = true;
                                break;
                            case 6:
                                raceDetail.textPosition.text = LanguageManager.Instance.GetTextValue("Sixth");
                                raceDetail.textPosition.enabled = true;
                                break;
                            case 7:
                                raceDetail.textPosition.text = LanguageManager.Instance.GetTextValue("Seventh");
                                raceDetail.textPosition.enabled = true;
                                break;
                            case 8:
                                raceDetail.textPosition.text = LanguageManager.Instance.GetTextValue("Eighth");
                                raceDetail.textPosition.enabled = true;
                                break;
                        }
                    }
                }
            }

            // Focus goes to the continue button while the panel is open.
            EventSystem.current.firstSelectedGameObject = buttonChampionshipContinue.gameObject;
            EventSystem.current.SetSelectedGameObject(buttonChampionshipContinue.gameObject);
        }
        else
        {
            // Closing restores the selection to the card; firstSelectedGameObject keeps the value
            // set when the card was clicked.
            EventSystem.current.SetSelectedGameObject(selectedEventUI.gameObject);
        }
    }
   
    /////////////////////////////////////////////////////
    private void StartRace()
    {
        // Marks a normal race, stores the event as last played so the menu reopens on its page,
        // saves, then loads the race scene through Preload.
        playerData.raceType = PlayerData.RaceType.NORMAL;
        SoundManager.PlaySFX("race_button");
        ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(selectedEventUI.id);
        ConfigurationController.RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationById(eventConfiguration.raceId);

        playerData.lastPlayedEventId = selectedEventUI.id;
        PlayerDataManager.Save();

        Preload.instance.LoadScene(raceConfiguration.sceneName, false);
    }

    /////////////////////////////////////////////////////
    private void StartChampionship()
    {
        // Also reached from the confirmation callback after a reset, so the car class is checked
        // again here.
        playerData.raceType = PlayerData.RaceType.CHAMPIONSHIP;

        ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(selectedEventUI.id);
        ConfigurationController.CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById(playerData.selectedCarId);

        if (CheckCarClass(carConfiguration.classType, eventConfiguration.classType) == false)
        {
            string message = LanguageManager.Instance.GetTextValue(TEXT_CLASS_ERROR_KEY);
            string formattedMessage = string.Format(message, eventConfiguration.classType.ToString());
            ShowMessage(formattedMessage, buttonChampionshipContinue.gameObject);
        }
        else
        {
            ConfigurationController.ChampionshipConfiguration championshipConfiguration = ConfigurationController.instance.GetChampionshipConfigurationById(eventConfiguration.championshipId);
            playerData.lastPlayedEventId = selectedEventUI.id;

            // A new championship record starts only when none is in progress; otherwise existing
            // results carry on.
            if (playerData.currentChampionship.id == 0)
            {
                playerData.ResetChampionship();
                playerData.currentChampionship.id = eventConfiguration.championshipId;
            }

            // The race to load is racePrizes at the result count, so with one recorded result the
            // second race loads; the count must stay below the number of races.
            int raceId = championshipConfiguration.racePrizes[playerData.currentChampionship.racesResults.Count].raceId;
            string sceneName = ConfigurationController.instance.GetRaceConfigurationById(raceId).sceneName;

            PlayerDataManager.Save();
            Preload.instance.LoadScene(sceneName, false);
        }
    }

    /// <summary>
    /// A car fits an event when the classes match exactly, with one extra rule: SPECIAL cars may
    /// also enter class A events.
    /// </summary>
    private static bool CheckCarClass(ConfigurationController.ClassType carClass, ConfigurationController.ClassType eventClass)
    {
        return carClass == eventClass || (carClass == ConfigurationController.ClassType.SPECIAL && eventClass == ConfigurationController.ClassType.A);
    }
}
