/*
 * Runs the online event menu. On start it collects the event tiles and racer rows, fills posters
 * from configuration, and either connects to Photon or, if already connected, counts open rooms
 * for each event. While the component is enabled, MultiplayerConnector callbacks switch the screen
 * between a status message panel, the event list and a room lobby of up to six racer rows.
 * Clicking a tile checks the car class, publishes car and avatar ids as player properties, then
 * joins a room for that event. In a room, the master client runs an RPC countdown and starts the
 * race at zero. selectedEventUI is shared by clicks, focus tracking, ShowLobby and StartRace.
 */
using DG.Tweening;
using ExitGames.Client.Photon;
using Steamworks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static ConfigurationController;
using static PlayerData;

public class OnlineMenuController : MenuController {

    /// <summary>
    /// Localized template passed to string.Format with the event's class name as its only argument.
    /// </summary>
    private const string TEXT_CLASS_ERROR_KEY = "Class Error";
    /// <summary>
    /// Localized template formatted with the number of open rooms for one event.
    /// </summary>
    private const string TEXT_OPEN_RACES_KEY = "Open Races";

    public Button buttonEscape;

    public RectTransform panelContent;

    public Camera mainCamera;

    [Header("Main")]
    public float lobbyCountdown = 300;

    [Header("Online Message")]
    public GameObject panelOnlineMessage;
    public TextMeshProUGUI textOnlineMessage;

    [Header("Lobby")]
    public GameObject panelLobby;
    public GameObject panelRacers;
    public TextMeshProUGUI textRaceStarts;
    public TextMeshProUGUI textLobbyTimer;
    public TextMeshProUGUI textLobbyName;

    /// <summary>
    /// UpdateRacersLobby indexes slots 0 to 5, so at least six rows must exist under panelRacers.
    /// </summary>
    private RacerLineOnlineUI[] racerLinesOnlineUI;
    /// <summary>
    /// The click handler finds a tile as onlineEventsUI[eventId - 1], so the tile at position i in
    /// hierarchy order must carry id i + 1.
    /// </summary>
    private OnlineEventUI[] onlineEventsUI;
    /// <summary>
    /// Tile last clicked or focused; ShowLobby reads its id for the lobby name and StartRace reads
    /// it for the race configuration.
    /// </summary>
    private OnlineEventUI selectedEventUI;

    /// <summary>
    /// Static handle assigned in Awake; a later Awake replaces it.
    /// </summary>
    public static OnlineMenuController instance;

    /// <summary>
    /// Pressed color
    /// </summary>
    private Color selectedPageColor = Utils.ConvertColor(132, 30, 16);

    /// <summary>
    /// Normal color
    /// </summary>
    private Color deSelectedPageColor = Utils.ConvertColor(210, 75, 53);

    protected override void Awake() {
        base.Awake();
        OnlineMenuController.instance = this;
    }


    // Start is called before the first frame update
    private void Start() {

        // The true flag includes inactive children, so rows already hidden in the scene are still
        // collected.
        racerLinesOnlineUI = panelRacers.GetComponentsInChildren<RacerLineOnlineUI>(true);

        // Only active tiles are collected, and at least one is required because element 0 becomes
        // the default selection.
        onlineEventsUI = panelContent.GetComponentsInChildren<OnlineEventUI>();

        selectedEventUI = onlineEventsUI[0];
        // Focus is cleared while connecting; ConnectToPhoton or OnJoinedLobby_Online later
        // restores the first selection to the chosen tile.
        EventSystem.current.firstSelectedGameObject = null;
        EventSystem.current.SetSelectedGameObject(null);

        foreach (OnlineEventUI onlineEventUI in onlineEventsUI) {
            int eventId = onlineEventUI.id;

            // A tile without a configuration gets no poster and no click listener.
            OnlineEventConfiguration onlineEventConfiguration = ConfigurationController.instance.GetOnlineEventConfigurationById(eventId);
            if (onlineEventConfiguration != null) {
                onlineEventUI.imagePoster.sprite = onlineEventConfiguration.posterImage;

                // listener
                onlineEventUI.onClick.AddListener(OnClickEventUI(eventId));
            }
        }
        MiniAvatarController.instance.gameObject.SetActive(true);

        // Must run after onlineEventsUI is filled, because the already-connected branch refreshes
        // room counts from it at once.
        ConnectToPhoton();
    }


    private void ConnectToPhoton() {

        // When not connected, the connection is only started here; the event list becomes usable
        // in OnJoinedLobby_Online.
        if (!PhotonNetwork.connected) {
            MultiplayerConnector.instance.Connect();

            ShowOnlineMessage(true);
            textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("ConnectToPhoton");
        }
        else {
            RefreshRoomList();
            EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;
        }
    }

    /// <summary>
    /// Static events are subscribed here and removed one for one in OnDisable, so a disabled or
    /// destroyed menu no longer receives network callbacks.
    /// </summary>
    private void OnEnable() {
        MultiplayerConnector.onConnectedToMaster += OnConnectedToMaster_Online;
        MultiplayerConnector.onDisconnectedFromPhoton += OnDisconnectedFromPhoton_Online;
        MultiplayerConnector.onJoinedRoom += OnJoinedRoom_Online;
        MultiplayerConnector.onLeftRoom += OnLeftRoom_Online;
        MultiplayerConnector.onPhotonRandomJoinFailed += OnPhotonRandomJoinFailed_Online;
        MultiplayerConnector.onPhotonPlayerConnected += OnPhotonPlayerConnected_Online;
        MultiplayerConnector.onPhotonPlayerDisconnected += OnPhotonPlayerDisconnected_Online;
        MultiplayerConnector.onJoinedLobby += OnJoinedLobby_Online;
        MultiplayerConnector.onReceivedRoomListUpdate += OnReceivedRoomListUpdate_Online;
        MultiplayerConnector.onPhotonMaxCccuReached += OnPhotonMaxCccuReached_Online;

        RPCManager.onCountdown += OnCountdown;
    }

    private void OnDisable() {
        MultiplayerConnector.onConnectedToMaster -= OnConnectedToMaster_Online;
        MultiplayerConnector.onDisconnectedFromPhoton -= OnDisconnectedFromPhoton_Online;
        MultiplayerConnector.onJoinedRoom -= OnJoinedRoom_Online;
        MultiplayerConnector.onLeftRoom -= OnLeftRoom_Online;
        MultiplayerConnector.onPhotonRandomJoinFailed -= OnPhotonRandomJoinFailed_Online;
        MultiplayerConnector.onPhotonPlayerConnected -= OnPhotonPlayerConnected_Online;
        MultiplayerConnector.onPhotonPlayerDisconnected -= OnPhotonPlayerDisconnected_Online;
        MultiplayerConnector.onJoinedLobby -= OnJoinedLobby_Online;
        MultiplayerConnector.onReceivedRoomListUpdate -= OnReceivedRoomListUpdate_Online;
        MultiplayerConnector.onPhotonMaxCccuReached -= OnPhotonMaxCccuReached_Online;

        RPCManager.onCountdown -= OnCountdown;
    }


    private void OnConnectedToMaster_Online() {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnConnectedToMaster");

    }

    private void OnJoinedLobby_Online() {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnJoinedLobby");
        // Hiding the message panel does not bring back the mini avatar, which is why it is
        // re-enabled below.
        ShowOnlineMessage(false);

        RefreshRoomList();

        EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;

        MiniAvatarController.instance.gameObject.SetActive(true);
    }

    private void OnReceivedRoomListUpdate_Online() {
        RefreshRoomList();
    }

    private void OnPhotonMaxCccuReached_Online() {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnPhotonMaxCccuReached");
        ShowOnlineMessage(true);

        // After five seconds the player is sent back to MenuLobby; the true argument makes DOTween
        // ignore Time.timeScale for the delay.
        DOVirtual.DelayedCall(5, () => {
            UnityEngine.SceneManagement.SceneManager.LoadScene("MenuLobby");
        }, true);
    }

    private void RefreshRoomList() {
        // Outside the lobby no room list is read and the tiles keep their previous counts.
        if (PhotonNetwork.insideLobby) {
            Dictionary<int, int> roomInfoCounters = new Dictionary<int, int>();
            RoomInfo[] rooms = PhotonNetwork.GetRoomList();
            foreach (RoomInfo roomInfo in rooms) {
                // Every listed room is read through the "C0" custom property as an int event id
                // before the open check. Example: open rooms with ids 2, 2 and 5 plus a closed
                // room with id 2 give {2: 2, 5: 1}.
                int id = (int)roomInfo.customProperties["C0"];
                if (roomInfo.open) {
                    if (roomInfoCounters.ContainsKey(id)) {
                        roomInfoCounters[id]++;
                    }
                    else {
                        roomInfoCounters.Add(id, 1);
                    }
                }
            }

            // Tiles whose id has no open room show 0.
            foreach (OnlineEventUI onlineEventUI in onlineEventsUI) {
                int roomCount = 0;
                if (roomInfoCounters.ContainsKey(onlineEventUI.id)) {
                    roomCount = roomInfoCounters[onlineEventUI.id];
                }
                onlineEventUI.textRoomCount.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue(TEXT_OPEN_RACES_KEY), roomCount);
            }
        }
    }

    private void OnDisconnectedFromPhoton_Online() {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnDisconnectedFromPhoton");
        ShowOnlineMessage(true);

        // The disconnect message stays up for 1.5 seconds, ignoring time scale, and then the scene
        // returns to MenuLobby.
        DOVirtual.DelayedCall(1.5f, () => {
            ShowOnlineMessage(false);

            UnityEngine.SceneManagement.SceneManager.LoadScene("MenuLobby");

        }, true);
    }

    private void OnJoinedRoom_Online() {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnJoinedRoom");
        // Racer rows are filled at once, but the lobby panel only replaces the message after 1.5
        // seconds.
        UpdateRacersLobby();

        DOVirtual.DelayedCall(1.5f, () => {
            ShowOnlineMessage(false);
            ShowLobby(true);
        }, true);
    }

    private void OnPhotonRandomJoinFailed_Online() {
        // Only the status text changes; the message panel stays visible.
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("OnPhotonRandomJoinFailed");
    }

    private void OnPhotonPlayerConnected_Online(PhotonPlayer player) {
        UpdateRacersLobby();

        // Only the master client starts the countdown. It needs two or more players, and the
        // countdownStarted check stops a third or later arrival from restarting it.
        if (PhotonNetwork.isMasterClient && PhotonNetwork.playerList.Length > 1 && !RPCManager.instance.countdownStarted) {
            RPCManager.instance.StartCountdown(lobbyCountdown, true);
        }
    }

    private void OnPhotonPlayerDisconnected_Online(PhotonPlayer player) {
        UpdateRacersLobby();

        // When the master client is alone again, the countdown is stopped and the lobby waits for
        // players.
        if (PhotonNetwork.isMasterClient && PhotonNetwork.playerList.Length <= 1) {
            RPCManager.instance.StopCountDown();
        }
    }

    /// <summary>
    /// Receives the remaining seconds from RPCManager; calls with isCounting false are ignored.
    /// </summary>
    private void OnCountdown(float timer, bool isCounting) {

        if (isCounting) {
            textRaceStarts.gameObject.SetActive(true);
            if (timer >= 0) {
                // The value is truncated for display, so 12.7 shows "12"; negative values are not
                // shown.
                textLobbyTimer.text = ((int)timer).ToString();
            }
            // At zero or below, only the master client asks RPCManager to start the race, but
            // every client stops its countdown. A value of exactly 0 is both displayed and acted
            // on.
            if (timer <= 0) {
                if (PhotonNetwork.isMasterClient) { RPCManager.instance.StartRaceLobby(); }
                RPCManager.instance.StopCountDown();
            }
        }

    }

    /// <summary>
    /// The leaving message stays up after the room is left; room counts are refreshed and the local
    /// countdown is stopped.
    /// </summary>
    private void OnLeftRoom_Online() {
        textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Leaving Race");
        ShowOnlineMessage(true);

        RefreshRoomList();

        // Stop race countdown
        RPCManager.instance.StopCountDown();
    }

    protected override void InitializeButtons() {
        base.InitializeButtons();

        // The button itself does not disconnect; the cancel key path in Update disconnects first
        // and then invokes this same handler.
        buttonEscape.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_cancel_back");
            UnityEngine.SceneManagement.SceneManager.LoadScene("MenuLobby");
        });
    }


    // Update is called once per frame
    protected override void Update() {
        base.Update();

        // Cancel is ignored during Preload and while the message panel is shown, so it cannot
        // interrupt a connect or a join. In the lobby it leaves the room; otherwise it disconnects
        // and returns to MenuLobby.
        if (IsCancelPressed() && !Preload.instance.isActive && !panelOnlineMessage.activeInHierarchy) {

            if (panelLobby.activeInHierarchy) {
                SoundManager.PlaySFX("menu_cancel_back");
                PhotonNetwork.LeaveRoom();
                ShowLobby(false);
                textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Leaving Race");
                ShowOnlineMessage(true);
            }
            else {
                MultiplayerConnector.instance.Disconnect();

                buttonEscape.onClick.Invoke();
            }
        }

        // Focus tracking: when the focused object is a Button inside a tile, or the tile itself,
        // that tile becomes selectedEventUI and the first selection, so later focus returns there.
        GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
        if (selectedObject != null) {
            Selectable selectable = selectedObject.GetComponent<Button>();
            if (selectable == null) {
                selectable = selectedObject.GetComponent<OnlineEventUI>();
            }

            if (selectable) {
                OnlineEventUI selectedEvent = selectable.GetComponentInParent<OnlineEventUI>();
                if (selectable.GetType() == typeof(OnlineEventUI)) {
                    selectedEvent = (OnlineEventUI)selectable;
                }

                if (selectedEvent) {
                    selectedEventUI = selectedEvent;
                    EventSystem.current.firstSelectedGameObject = selectedEventUI.gameObject;
                }
            }
        }
    }

    /// <summary>
    /// Class rule: cars match events of their own class, and class A events also accept SPECIAL
    /// cars. An A car on a SPECIAL event fails.
    /// </summary>
    private static bool CheckCarClass(ClassType carClass, ClassType eventClass) {
        return carClass == eventClass ||
            eventClass == ClassType.A && carClass == ClassType.SPECIAL;
    }


    /// <summary>
    /// Configuration and the selected car are looked up on each click, so a car changed after Start
    /// is still checked.
    /// </summary>
    private UnityAction OnClickEventUI(int eventId) {
        return new UnityAction(() => {
            SoundManager.PlaySFX("menu_select");

            OnlineEventConfiguration eventConfiguration = ConfigurationController.instance.GetOnlineEventConfigurationById(eventId);
            CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById(playerData.selectedCarId);

            // A restricted event with the wrong car shows a message with the tile passed in, and
            // returns without joining.
            if (eventConfiguration.isClassRestricted && !CheckCarClass(carConfiguration.classType, eventConfiguration.classType)) {
                string textClassError = SmartLocalization.LanguageManager.Instance.GetTextValue(TEXT_CLASS_ERROR_KEY);
                string textFinal = string.Format(textClassError, eventConfiguration.classType.ToString());

                ShowMessage(textFinal, onlineEventsUI[eventId - 1].gameObject);
                return;
            }

            selectedEventUI = onlineEventsUI[eventId - 1];
            // Focus is cleared so nothing stays selected while the join runs.
            EventSystem.current.firstSelectedGameObject = null;
            EventSystem.current.SetSelectedGameObject(null);

            // Getting online photon settings for every player
            CarProfile selectedCarProfile = playerData.GetCarById(playerData.selectedCarId);
            int carColorId = selectedCarProfile.colorId;

            // Every key except upgradeLevel is read back as an int by UpdateRacersLobby on each
            // client, so the key names must match there.
            Hashtable playerHashtable = new Hashtable();
            playerHashtable.Add("carId", playerData.selectedCarId);
            playerHashtable.Add("carColorId", carColorId);
            playerHashtable.Add("avatarFaceId", playerData.avatarFaceId);
            playerHashtable.Add("avatarGoggleId", playerData.avatarGoggleId);
            playerHashtable.Add("avatarHelmetId", playerData.avatarHelmetId);
            playerHashtable.Add("avatarMoustacheId", playerData.avatarMoustacheId);
            playerHashtable.Add("upgradeLevel", playerData.GetCarById(playerData.selectedCarId).upgradeLevel);


            // The properties are set before the join request, which UpdateRacersLobby then reads
            // when this player's row is drawn.
            PhotonNetwork.SetPlayerCustomProperties(playerHashtable);

            // The Steam persona name is used only when Steam is initialized; otherwise playerName
            // is left unchanged.
            if (SteamManager.Initialized) {
                PhotonNetwork.playerName = SteamFriends.GetPersonaName();
            }

            MultiplayerConnector.instance.JoinRoom(eventConfiguration.id);
            ShowOnlineMessage(true);

            textOnlineMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Looking for Open Races");
        });

    }

    /// <summary>
    /// Showing the panel hides the mini avatar, but hiding it does not restore the avatar;
    /// OnJoinedLobby_Online and ShowLobby(false) do that.
    /// </summary>
    private void ShowOnlineMessage(bool isShow) {
        panelOnlineMessage.SetActive(isShow);

        if (isShow) {
            MiniAvatarController.instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Showing the lobby sets the selected event's name and redraws the rows; hiding it brings back
    /// the mini avatar.
    /// </summary>
    private void ShowLobby(bool isShow) {
        panelLobby.SetActive(isShow);

        if (isShow) {
            OnlineEventConfiguration onlineEventConfiguration = ConfigurationController.instance.GetOnlineEventConfigurationById(selectedEventUI.id);
            textLobbyName.text = onlineEventConfiguration.onlineEventName;

            UpdateRacersLobby();
        }
        else {
            MiniAvatarController.instance.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Rows follow playerList order; with 3 players, rows 0 to 2 are filled and rows 3 to 5 are
    /// hidden. Each player must carry the int properties published by the click handler, and
    /// imageBlink marks the local player's row.
    /// </summary>
    private void UpdateRacersLobby() {
        PhotonPlayer[] photonPlayers = PhotonNetwork.playerList;

        for (int i = 0; i < 6; ++i) {
            RacerLineOnlineUI racerLineOnlineUI = racerLinesOnlineUI[i];
            if (photonPlayers.Length > i) {
                PhotonPlayer photonPlayer = photonPlayers[i];
                racerLineOnlineUI.SetActive(true);
                int carId = (int)photonPlayer.customProperties["carId"];
                int faceId = (int)photonPlayer.customProperties["avatarFaceId"];
                int goggleId = (int)photonPlayer.customProperties["avatarGoggleId"];
                int helmetId = (int)photonPlayer.customProperties["avatarHelmetId"];
                int moustacheId = (int)photonPlayer.customProperties["avatarMoustacheId"];

                CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById(carId);

                racerLineOnlineUI.textName.text = photonPlayer.name;
                racerLineOnlineUI.textCar.text = carConfiguration.carName;
                racerLineOnlineUI.imageBlink.gameObject.SetActive(photonPlayer.ID == PhotonNetwork.player.ID);

                racerLineOnlineUI.imageAvatarHelmet.sprite = ConfigurationController.instance.GetAvatarHelmetById(helmetId).sprite;
                racerLineOnlineUI.imageAvatarFace.sprite = ConfigurationController.instance.GetAvatarFaceById(faceId).sprite;
                racerLineOnlineUI.imageAvatarGoggle.sprite = ConfigurationController.instance.GetAvatarGoggleById(goggleId).sprite;
                racerLineOnlineUI.imageAvatarMoustache.sprite = ConfigurationController.instance.GetAvatarMoustacheById(moustacheId).sprite;
            }
            else {
                racerLineOnlineUI.SetActive(false);
            }
        }

        // Reads PhotonNetwork.room, so this only works inside a room. When alone, the race start
        // line is hidden and a waiting text replaces the timer.
        if (PhotonNetwork.room.playerCount == 1) {
            textRaceStarts.gameObject.SetActive(false);
            textLobbyTimer.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Waiting for players");
        }
    }

    /// <summary>
    /// Saves the race type and event id before loading the track. The master client closes the
    /// room, which also removes it from the open counts in RefreshRoomList.
    /// </summary>
    public void StartRace() {
        SoundManager.PlaySFX("race_button");

        OnlineEventConfiguration eventConfiguration = ConfigurationController.instance.GetOnlineEventConfigurationById(selectedEventUI.id);
        RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationById(eventConfiguration.raceId);

        playerData.raceType = RaceType.ONLINE;
        playerData.lastOnlineEventId = selectedEventUI.id;
        PlayerDataManager.Save();

        if (PhotonNetwork.isMasterClient) { PhotonNetwork.room.open = false; }


        Preload.instance.LoadScene(raceConfiguration.sceneName, false);

    }
}
