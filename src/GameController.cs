/*
 * Runs one race scene from setup to results. Awake adjusts the level-load variables for time
 * trials and online races. Start either places the AI and player cars locally or publishes the
 * player's car and avatar to Photon and signals readiness. A coroutine then creates one RaceResult
 * per driver, keyed by pilot id. Lap, position and wrong-way events from the player's car drive
 * the HUD. Each finishing car goes through OnRaceEnd and UpdatePlayerResult, which re-rank all
 * drivers and, in championships, add up points. EndRace then pays prizes, stores event progress,
 * saves and updates Steam stats.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using ExitGames.Client.Photon;
using SmartLocalization;

/// <summary>
/// Scene-wide race controller, reached through the static instance that Awake assigns.
/// </summary>
public class GameController : MonoBehaviour
{
    public delegate void OnGameStart();
    public Sprite playerMinimapSprite;
    public GameObject carIndicatorPrefab;
    public GameObject carTestPrefab;
    IRDSPlaceCars irdsPlaceCars;
    /// <summary>
    /// Invoked once at the end of StartGameCR, after statistics are initialised and the camera
    /// targets the player's car.
    /// </summary>
    public OnGameStart onGameStart;
    public static GameController instance;
    IRDSOtherPlayers otherPlayers;
    /// <summary>
    /// The local player's car. It stays null until StartGame or the online flow assigns it, and
    /// Update does nothing before then.
    /// </summary>
    public IRDSCarControllerAI playerCar;
    /// <summary>
    /// Set by StartGameCR as soon as the result table starts being built.
    /// </summary>
    public bool raceStarted;
    /// <summary>
    /// Set once when the player's car reports the end of the race, or by the end-race methods. It
    /// also makes OnPositionChanged read ranked results instead of the live position.
    /// </summary>
    public bool raceEnded;
    public bool isLastChampionshipRace;
    /// <summary>
    /// One-based final championship standing of the player. It is written only on the last
    /// championship race, by UpdateChampionshipPoints, and EndRace uses it to index the event prize
    /// list.
    /// </summary>
    private int championshipPosition;

    /// <summary>
    /// One entry per driver in the current race, keyed by the value GetPilotId returns. Offline
    /// that is 0 for the player and the configured pilot id for each AI; online it is the
    /// CarController id.
    /// </summary>
    public Dictionary<int, RaceResult> raceResults = new Dictionary<int, RaceResult>();


    /// <summary>
    /// Last lap number reported by the player's car.
    /// </summary>
    private int lap = 1;
    /// <summary>
    /// The player's lap times, newest first, because OnLapCompletedValue adds each one at the
    /// front.
    /// </summary>
    private LinkedList<float> lapTimes = new LinkedList<float>();

    /// <summary>
    /// Highest speed read from the player's car during this scene. UpdateGauge raises it and
    /// UpdateSteamworksStats reports it.
    /// </summary>
    private float topSpeed;

    public PlayerData playerData
    {
        get
        {
            return PlayerDataManager.instance.playerData;
        }
    }

    /// <summary>
    /// Adjusts the level-load variables in Awake, which runs before any Start in the scene.
    /// </summary>
    private void Awake()
    {
        instance = this;
        irdsPlaceCars = FindObjectOfType<IRDSPlaceCars>();
        IRDSLevelLoadVariables irdsVariables = FindObjectOfType<IRDSLevelLoadVariables>();

        ConfigurationController.RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationBySceneName(SceneManager.GetActiveScene().name);

        // A time trial runs as free roam with a rolling start, and int.MaxValue laps, so a lap
        // count never ends it. Online races take their lap count from the race configuration
        // matched to the active scene name. Other race types keep the scene's own values.
        if (playerData.raceType == PlayerData.RaceType.TIME_TRIAL)
        {
            irdsVariables.raceModes = IRDSManager.RaceModes.FREEROAM;
            irdsVariables.raceStartType = IRDSLevelLoadVariables.RaceStartType.ROLLING;
            irdsVariables.laps = int.MaxValue;
        }
        else if (playerData.raceType == PlayerData.RaceType.ONLINE)
        {
            irdsVariables.raceModes = IRDSManager.RaceModes.SELECTABLE;
            irdsVariables.laps = raceConfiguration.laps;
        }

    }

    /// <summary>
    /// Copies the driving aids and control settings from the level-load variables into one
    /// IRDSOtherPlayers. AddNewPlayerCar later passes that object when it places the player car.
    /// The rest of Start chooses between local and online setup.
    /// </summary>
    private void Start()
    {
        IRDSLevelLoadVariables irdsVariables = FindObjectOfType<IRDSLevelLoadVariables>();

        otherPlayers = new IRDSOtherPlayers();

        otherPlayers.abs = irdsVariables.abs;
        otherPlayers.autoBrake = irdsVariables.autoBrake;
        otherPlayers.automaticClutch = irdsVariables.automaticClutch;
        otherPlayers.automaticGearShifting = irdsVariables.automaticGearShifting;
        otherPlayers.autoSteering = irdsVariables.autoSteering;
        otherPlayers.autoThrottle = irdsVariables.autoThrottle;
        otherPlayers.controlAsigments = irdsVariables.controlAsigments;
        otherPlayers.controlDigital = irdsVariables.controlDigital;
        otherPlayers.enableABS = irdsVariables.enableABS;
        otherPlayers.enableESC = irdsVariables.enableESC;
        otherPlayers.enableSteerHelp = irdsVariables.enableSteerHelp;
        otherPlayers.enableTCL = irdsVariables.enableTCL;
        otherPlayers.esc = irdsVariables.esc;
        otherPlayers.imACop = irdsVariables.imACop;
        otherPlayers.pitsAutoPilot = irdsVariables.pitsAutoPilot;
        otherPlayers.playerName = playerData.playerName;
        otherPlayers.preferredCameraView = irdsVariables.preferredCameraView;
        otherPlayers.selectedCar = irdsVariables.selectedCar;
        otherPlayers.selectedCarColor = irdsVariables.selectedCarColor;
        otherPlayers.startEngineOnStart = irdsVariables.startEngineOnStart;
        otherPlayers.steerHelp = irdsVariables.steerHelp;
        otherPlayers.tcl = irdsVariables.tcl;
        otherPlayers.tclMinSpd = irdsVariables.tclMinSpd;


        // Offline races build the whole grid here. Online, the player's car id, color, avatar
        // parts and upgrade level are published as Photon custom properties first, and
        // StartGameOnline then signals readiness.
        if (playerData.raceType != PlayerData.RaceType.ONLINE)
        {
            StartGame();
        }
        else
        {
            PlayerData.CarProfile carProfile = playerData.GetCarById(playerData.selectedCarId);

           ExitGames.Client.Photon.Hashtable playerProperties = new ExitGames.Client.Photon.Hashtable();
           playerProperties.Add("carId", playerData.selectedCarId);
            playerProperties.Add("carColorId", carProfile.colorId);

            playerProperties.Add("avatarFaceId", playerData.avatarFaceId);
            playerProperties.Add("avatarGoggleId", playerData.avatarGoggleId);
            playerProperties.Add("avatarHelmetId", playerData.avatarHelmetId);
            playerProperties.Add("avatarMoustacheId", playerData.avatarMoustacheId);
            playerProperties.Add("upgradeLevel", playerData.GetCarById(playerData.selectedCarId).upgradeLevel);

            PhotonNetwork.SetPlayerCustomProperties(playerProperties);
            StartGameOnline();
        }

        // This is the last championship race when the current scene's race id matches the raceId
        // of the final entry in the championship's racePrizes list. EndRace and
        // UpdateChampionshipPoints read the flag when the race ends.
        ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(playerData.lastPlayedEventId);

        if (playerData.raceType == PlayerData.RaceType.CHAMPIONSHIP)
        {
            ConfigurationController.ChampionshipConfiguration championship = ConfigurationController.instance.GetChampionshipConfigurationById(eventConfiguration.championshipId);
            ConfigurationController.RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationBySceneName(SceneManager.GetActiveScene().name);
            isLastChampionshipRace = championship.racePrizes[championship.racePrizes.Count - 1].raceId == raceConfiguration.id;
        }
    }

    /// <summary>
    /// Subscribes to the static multiplayer events. OnDisable removes the same three handlers, so a
    /// disabled or destroyed controller is no longer called.
    /// </summary>
    void OnEnable()
    {
        MultiplayerConnector.onLeftRoom += OnLeftRoom_GameController;
        MultiplayerConnector.onDisconnectedFromPhoton += OnDisconnectedFromPhoton_GameController;
        MultiplayerConnector.onPhotonPlayerDisconnected += OnPhotonPlayerDisconnected_GameController;
    }

    void OnDisable()
    {
        MultiplayerConnector.onLeftRoom -= OnLeftRoom_GameController;
        MultiplayerConnector.onDisconnectedFromPhoton -= OnDisconnectedFromPhoton_GameController;
        MultiplayerConnector.onPhotonPlayerDisconnected -= OnPhotonPlayerDisconnected_GameController;
    }

    /// <summary>
    /// Each frame: detect the end of the race, refresh the gauge, and check for a key combination
    /// that forces the finish.
    /// </summary>
    void Update()
    {
        if (playerCar == null)
            return;

        // Time trials never end through GetEndRace. Offline races call EndRace directly. Online
        // races only set the flag here, because their finish goes through OnRaceEnd and the RPC
        // calls.
        if (!raceEnded && playerData.raceType != PlayerData.RaceType.TIME_TRIAL)
        {
            if (playerCar.GetEndRace())
            {
                raceEnded = true;

                if (playerData.raceType != PlayerData.RaceType.ONLINE)
                {
                    EndRace();
                }
            }
        }

        UpdateGauge();

        // Q pressed while Right Alt and Right Shift are held. In a race this marks the player's
        // car as finished and runs the normal finish path with the player's pilot id. In a time
        // trial it clicks the pause menu's exit button.
        if (Input.GetKeyDown(KeyCode.Q) && Input.GetKey(KeyCode.RightAlt) && Input.GetKey(KeyCode.RightShift))
        {
            if (playerData.raceType != PlayerData.RaceType.TIME_TRIAL)
            {
                playerCar.SetEndRace(true);
                OnRaceEnd(GameController.instance.GetPilotId(playerCar), playerCar);

            }
            else
            {
                InterfaceController.instance.buttonPauseExit.onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Ends an online race for a player who did not finish. It shows the failure panel, saves
    /// player data and refreshes Steam stats, and no prize is granted.
    /// </summary>
    public void EndRaceOnlineNotComplete()
    {
        raceEnded = true;
        playerCar.SetEndRace(true);

        InterfaceController.instance.ShowPanelOnlineFail(true);

        Debug.Log("Did not finish the race");
        PlayerDataManager.Save();

        UpdateSteamworksStats();
    }

    /// <summary>
    /// Pays out and records the player's result once the race has ended. The position comes from
    /// the ranked raceResults table, so UpdatePlayerResult must already have run for the player. An
    /// event profile is created when the player has none for the last played event. The prize for
    /// that position is added to the coins. Normal and championship races store the profile, and
    /// the data is saved before the stats and end-of-race UI are updated.
    /// </summary>
    public void EndRace()
    {
        raceEnded = true;
        playerCar.SetEndRace(true);

        int playerPosition = GameController.instance.GetRaceResult(playerCar).position;
        Debug.Log("Finished at " + playerPosition);

        PlayerData.EventProfile eventProfile = playerData.GetEventById(playerData.lastPlayedEventId);

        if (eventProfile == null)
        {
            eventProfile = new PlayerData.EventProfile();
            eventProfile.id = playerData.lastPlayedEventId;
        }

        //Only save best position for single races
        if (playerData.raceType == PlayerData.RaceType.NORMAL)
        {
            if (eventProfile.bestPosition == 0 || playerPosition < eventProfile.bestPosition)
            {
                eventProfile.bestPosition = playerPosition;
            }
        }

        // GetPrize turns the one-based position into an index. For example, position 3 reads
        // prizes[2] in a normal event.
        int prize = GetPrize(playerPosition);

        playerData.coins += prize;

        //Only add prize to total if last championship race
        if (isLastChampionshipRace)
        {
            ConfigurationController.EventConfiguration ec = ConfigurationController.instance.GetEventConfigurationById(playerData.lastPlayedEventId);
            // On the last championship race the player gets the race prize plus the event prize
            // for the final standing (set by UpdateChampionshipPoints when the player finished).
            playerData.coins += ec.prizes[championshipPosition - 1];
            // The finished championship is copied into the event profile before ResetChampionship
            // clears the current one.
            eventProfile.championship = playerData.currentChampionship;
            playerData.ResetChampionship();

        }

        //If quick race, don't save in case the player wants to play a event/championship, also quick race prizes is zero
        if (playerData.raceType == PlayerData.RaceType.NORMAL)
        {
            playerData.AddEvent(eventProfile);
        }


        if (playerData.raceType == PlayerData.RaceType.CHAMPIONSHIP)
        {
            playerData.AddEvent(eventProfile);
        }


        PlayerDataManager.Save();

        UpdateSteamworksStats();

        InterfaceController.instance.EndRaceUI();
    }


    /// <summary>
    /// Sends the speed, RPM and maximum RPM of the player's car to the HUD, with the gauge's top
    /// end fixed at 70, and keeps the highest speed seen in topSpeed.
    /// </summary>
    void UpdateGauge()
    {

        float maxSpeed = 70f;
        float speed = playerCar.GetCarSpeed();
        topSpeed = Mathf.Max(speed, topSpeed);
        float maxRPM = playerCar.GetComponent<IRDSDrivetrain>().GetMaxRPM();
        float RPM = playerCar.GetComponent<IRDSDrivetrain>().GetRPM();

        InterfaceController.instance.UpdateGaugeUI(speed, maxSpeed, RPM, maxRPM);
    }



    /// <summary>
    /// Builds the offline grid. It resolves the player's car and upgrade configuration, adds every
    /// AI pilot listed for the event, adds and configures the player's car, and then starts
    /// StartGameCR. When carTestPrefab is set, every car uses that prefab, no car configuration is
    /// looked up, and the drivetrain is not changed.
    /// </summary>
    void StartGame()
    {
        ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(playerData.lastPlayedEventId);
        ConfigurationController.RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationBySceneName(SceneManager.GetActiveScene().name);

        ConfigurationController.CarConfiguration playerCarConfiguration = null;
        ConfigurationController.CarConfigurationUpgrade playerUpgradeConfiguration = null;

        int carId = playerData.selectedCarId;

        if (carTestPrefab == null)
        {
            switch (playerData.raceType)
            {
                case PlayerData.RaceType.QUICK_RACE:
                    // The integer Random.Range leaves out its upper bound, so a quick race picks
                    // car id 10, 11, 12 or 13 and always uses upgrade level 0. Other offline modes
                    // use the player's selected car at its stored upgrade level.
                    carId = UnityEngine.Random.Range(10, 14);
                    playerCarConfiguration = ConfigurationController.instance.GetCarById(carId);
                    playerUpgradeConfiguration = playerCarConfiguration.GetCarUpgrade(0);
                    break;
                case PlayerData.RaceType.NORMAL:
                case PlayerData.RaceType.TIME_TRIAL:
                case PlayerData.RaceType.CHAMPIONSHIP:
                    PlayerData.CarProfile carProfile = playerData.GetCarById(carId);
                    playerCarConfiguration = ConfigurationController.instance.GetCarById(carId);
                    playerUpgradeConfiguration = playerCarConfiguration.GetCarUpgrade(carProfile.upgradeLevel);
                    break;
                case PlayerData.RaceType.ONLINE:
                    break;
                default:
                    break;
            }
        }
        

        //Set AI pilots
        if (playerData.raceType == PlayerData.RaceType.NORMAL || playerData.raceType == PlayerData.RaceType.QUICK_RACE || playerData.raceType == PlayerData.RaceType.CHAMPIONSHIP)
        {
            List<ConfigurationController.PilotEventConfiguration> pilotEventConfigurations = eventConfiguration.pilots;
            foreach (ConfigurationController.PilotEventConfiguration pilotEventConfiguration in pilotEventConfigurations)
            {
                ConfigurationController.PilotConfiguration pilotConfiguration = ConfigurationController.instance.GetPilotById(pilotEventConfiguration.pilotId);
                ConfigurationController.CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById(pilotEventConfiguration.carId);
                ConfigurationController.PilotAIConfiguration pilotAIconfiguration = ConfigurationController.instance.GetPilotAIById(pilotConfiguration.aiId);

                IRDSCarControllerAI aICarController = irdsPlaceCars.AddNewAICar((carTestPrefab == null) ? carConfiguration.ingamePrefab : carTestPrefab,
                    Color.white, pilotConfiguration.pilotName, new DriversSettings[] { pilotAIconfiguration.driverSettings });

                CarController carController = aICarController.GetComponent<CarController>();
                //Set id for this car
                carController.id = pilotEventConfiguration.pilotId;

                carController.SetPilotColor(pilotConfiguration.helmetId);
                carController.SetCarColor(pilotEventConfiguration.colorId);

                // The Rewired player-input component is turned off on AI cars.
                carController.GetComponent<IRDSPlayerControlsRewired>().enabled = false;
                StartCoroutine(SetCarSound(aICarController));

                InterfaceController.instance.SetPlayerName(aICarController, pilotConfiguration.pilotName, pilotEventConfiguration.colorId);
            }
        }

        GameObject carPrefab = (carTestPrefab == null) ? playerCarConfiguration.ingamePrefab : carTestPrefab;

        playerCar = AddNewPlayerCar(carPrefab, playerData.playerName, true);

        int colorId = 0;
        if (playerData.raceType == PlayerData.RaceType.QUICK_RACE)
        {
            // Quick races pick a random color from 0 to 13. Other modes use the color stored in
            // the player's profile for the selected car.
            colorId = UnityEngine.Random.Range(0, 14);
        }
        else
        {
            colorId = playerData.GetCarById(carId).colorId;
        }

        InterfaceController.instance.SetPlayerName(playerCar, playerData.playerName, colorId);

        //Apply new motor configurations
        if(carTestPrefab == null)
        {
            SetDriveTrain(playerCar, playerCarConfiguration.classType, playerUpgradeConfiguration);
        }
     
        StartCoroutine(SetCarSound(playerCar));

        ConfigurePlayerCar(carId, playerCar, playerData.avatarHelmetId, colorId, true);

        StartCoroutine(StartGameCR());
    }

    /// <summary>
    /// Forwards the wrong-way state of the player's car to the HUD.
    /// </summary>
    void OnWrongWay(bool wrongWay)
    {
        InterfaceController.instance.UpdateWrongWay(wrongWay);
    }

    /// <summary>
    /// Sends this client's ready signal after a two-second DOTween delay. The master client also
    /// calls StartRace on the RPC manager straight away.
    /// </summary>
    public void StartGameOnline()
    {
        DOVirtual.DelayedCall(2f, () => RPCManager.instance.SendPlayerReady());

        if (PhotonNetwork.isMasterClient)
        {
            RPCManager.instance.StartRace();
        }
    }

    /// <summary>
    /// Places a car through IRDSPlaceCars with the driving settings that Start copied. Only when
    /// isPlayer is true are the lap, position and wrong-way events hooked to this controller, so
    /// those handlers always refer to the local player's car.
    /// </summary>
    public IRDSCarControllerAI AddNewPlayerCar(GameObject playerCarPrefab, string playerName, bool isPlayer)
    {
        IRDSCarControllerAI playerCar = irdsPlaceCars.AddNewPlayerCar(playerCarPrefab, otherPlayers, playerName);

        if (isPlayer)
        {
            playerCar.onLapCompletedValue += OnLapCompletedValue;
            playerCar.onPositionChanged += OnPositionChanged;
            playerCar.onWrongWay += OnWrongWay;
        }

        return playerCar;
    }

    /// <summary>
    /// Applies the upgrade's final drive ratio, power, torque and top-speed limit to a car unless
    /// its class is SPECIAL, which keeps the prefab's drivetrain. Power is multiplied by 1000. Top
    /// speed is multiplied by 0.2777778, which is 1/3.6, so a configured 180 becomes a limit of 50.
    /// The same car is returned.
    /// </summary>
    public IRDSCarControllerAI SetDriveTrain(IRDSCarControllerAI playerCar, ConfigurationController.ClassType classType, ConfigurationController.CarConfigurationUpgrade carUpgrade)
    {
        if (classType != ConfigurationController.ClassType.SPECIAL)
        {
            IRDSDrivetrain irdsPlayerDrivetrain = playerCar.GetComponent<IRDSDrivetrain>();
            IRDSCarControllInput irdsPlayerController = irdsPlayerDrivetrain.GetComponent<IRDSCarControllInput>();

            irdsPlayerDrivetrain.SetFinalDriveRatio(carUpgrade.finalGearRatio);
            irdsPlayerDrivetrain.SetMaxPower(carUpgrade.enginePower * 1000);
            irdsPlayerDrivetrain.SetMaxTorque(carUpgrade.engineMaxTorque);
            irdsPlayerController.topSpeedLimit = carUpgrade.topSpeed * 0.2777778f;
        }

        return playerCar;
    }

    /// <summary>
    /// Sets the helmet and car colors. For the player's car it also adds the indicator prefab as a
    /// child, 0.4 units above the car's origin.
    /// </summary>
    public void ConfigurePlayerCar(int carId, IRDSCarControllerAI playerCar, int avatarHelmetId, int colorId, bool isPlayerCar = true)
    {
        CarController playerCarController = playerCar.GetComponent<CarController>();

        playerCarController.SetPilotColor(avatarHelmetId);
        playerCarController.SetCarColor(colorId);


        //Add indicator on player car
        if (isPlayerCar)
        {
            GameObject indicator = Instantiate(carIndicatorPrefab);
            indicator.transform.SetParent(playerCar.transform);
            indicator.transform.localPosition = new Vector3(0, 0.4f, 0);
        }
    }

    /// <summary>
    /// Fills raceResults with one entry per driver from the statistics list. Duplicate pilot ids
    /// would make Dictionary.Add throw. It then waits one fixed update before initialising
    /// IRDSStatistics, points the car camera at the player's car, and raises onGameStart.
    /// </summary>
    public IEnumerator StartGameCR()
    {
        raceStarted = true;

        List<IRDSCarControllerAI> cars = IRDSStatistics.instance.GetAllDriversList();

        foreach (IRDSCarControllerAI car in cars)
        {
            int pilotId = GetPilotId(car);
            RaceResult raceResult = new RaceResult(pilotId);
            raceResults.Add(pilotId, raceResult);
        }

        yield return new WaitForFixedUpdate();
        IRDSStatistics.Initialize();

        IRDSCarCamera irdsCarCamera = FindObjectOfType<IRDSCarCamera>();
        IRDSLevelLoadVariables irdsLoadVariables = FindObjectOfType<IRDSLevelLoadVariables>();

        irdsCarCamera.changeTarget(playerCar.GetComponent<IRDSCarControllInput>().GetInstanceID());

        if (onGameStart != null)
            onGameStart.Invoke();

    }

    /// <summary>
    /// Waits one fixed update and then sets the car's root AudioSource to a max distance of 150. It
    /// copies that source's doppler, spread, rolloff, distances, pan and reverb mix to every
    /// AudioSource in the car's hierarchy, so all engine sounds fade the same way.
    /// </summary>
    public IEnumerator SetCarSound(IRDSCarControllerAI playerCar)
    {
        yield return new WaitForFixedUpdate();

        float maxDistance = 150;

        AudioSource mainAudioSource = playerCar.gameObject.GetComponent<AudioSource>();
        mainAudioSource.maxDistance = maxDistance;
        AudioSource[] audioSources = playerCar.transform.GetComponentsInChildren<AudioSource>();

        foreach (AudioSource audioSource in audioSources)
        {
            audioSource.dopplerLevel = mainAudioSource.dopplerLevel;

            audioSource.spread = mainAudioSource.spread;
            audioSource.rolloffMode = mainAudioSource.rolloffMode;
            audioSource.minDistance = mainAudioSource.minDistance;
            audioSource.maxDistance = mainAudioSource.maxDistance;

            audioSource.panStereo = mainAudioSource.panStereo;
            audioSource.reverbZoneMix = mainAudioSource.reverbZoneMix;
        }
    }

    /// <summary>
    /// Handles a car crossing the finish. Time trials ignore it. Offline, the result is simply
    /// recorded. Online, only the client that owns the car's PhotonView acts, so each finish is
    /// broadcast once.
    /// </summary>
    public void OnRaceEnd(int id, IRDSCarControllerAI carAI)
    {
        print("OnRaceEnd: " + id);

        if (playerData.raceType == PlayerData.RaceType.TIME_TRIAL)
            return;

        if (playerData.raceType == PlayerData.RaceType.ONLINE)
        {
            PhotonView photonView = carAI.GetComponent<PhotonView>();

            if (photonView.ownerId == PhotonNetwork.player.ID)
            {
                // gameEnded is read before UpdatePlayerResult flags this car, so it is true only
                // if every car, this one included, already reported the end of the race.
                bool gameEnded = CheckOnlineGameEnd();

                if (id == PhotonNetwork.player.ID)
                {
                    Camera.main.GetComponent<IRDSCarCamera>().enabled = false;

                    InterfaceController.instance.ShowPanelResults();
                }

                RPCManager.instance.SendPlayerEndRace(id, carAI.GetTotalTime());

                UpdatePlayerResult(id, carAI.GetTotalTime());

                // The finished car is no longer driven by its pilot's input.
                carAI.GetComponent<IRDSCarControllInput>().carPilot = false;

                // When all cars are done, the master client ends the race for the others.
                // Otherwise the first finisher starts a 20-second countdown, and the
                // countdownStarted flag keeps later finishers from starting it again.
                if (gameEnded)
                {
                    if (PhotonNetwork.isMasterClient)
                    {
                        RPCManager.instance.EndRaceOtherPlayers();
                    }
                }
                else
                {
                    if (!RPCManager.instance.countdownStarted)
                        RPCManager.instance.StartCountdown(20, true);
                }
            }
        }
        else
        {
            UpdatePlayerResult(id, carAI.GetTotalTime());
        }
    }

    /// <summary>
    /// Records a finished car and re-ranks every driver. The matching car is flagged as ended, its
    /// time is stored, and positions 1 to n are rewritten from the sorted copy of raceResults. For
    /// example, finished times 95 and 98 take positions 1 and 2, and the unfinished cars follow. In
    /// a championship, points and the results UI wait until the player's own finish, with pilot id
    /// 0.
    /// </summary>
    public void UpdatePlayerResult(int playerId, float totalTime)
    {
        List<IRDSCarControllerAI> irdsCars = IRDSStatistics.instance.GetAllDriversList();
        foreach (IRDSCarControllerAI car in irdsCars)
        {
            int pilotId = car.GetComponent<CarController>().id;

            if (pilotId == playerId)
            {
                car.SetEndRace(true);
            }
        }

        // The dictionary indexer throws if playerId has no entry, so StartGameCR must have filled
        // raceResults first.
        raceResults[playerId].endedRace = true;
        raceResults[playerId].time = totalTime;

        List<KeyValuePair<int, RaceResult>> raceResultList = raceResults.ToList();

        // Positions put the cars that have finished first, by ascending time, then the others. In a
        // championship the others hold their running time once the player has finished.
        raceResultList.Sort(delegate (KeyValuePair<int, RaceResult> firstPair,
            KeyValuePair<int, RaceResult> nextPair)
        {
            // A car that has ended sorts before one that has not, because the comparison is
            // reversed. Between two cars in the same state, the lower time comes first.
            if (firstPair.Value.endedRace != nextPair.Value.endedRace)
                return nextPair.Value.endedRace.CompareTo(firstPair.Value.endedRace);
            return firstPair.Value.time.CompareTo(nextPair.Value.time);
        }
        );

        for (int i = 0; i < raceResultList.Count; i++)
        {
            KeyValuePair<int, RaceResult> rank = raceResultList[i];
            rank.Value.position = i + 1;
        }

        bool isChampionship = playerData.raceType == PlayerData.RaceType.CHAMPIONSHIP;

        if (isChampionship)
        {
            if (playerId == 0) //Only update when the player ends
            {

                //Get remaining player race total time
                foreach (IRDSCarControllerAI car in irdsCars)
                {
                    int pilotId = car.GetComponent<CarController>().id;
                    raceResults[pilotId].time = car.GetCurrentTotalRaceTime();
                }

                UpdateChampionshipPoints();
                InterfaceController.instance.UpdateResultsUI();
            }
        }
        else
        {
            InterfaceController.instance.UpdateResultsUI();
        }

    }

    /// <summary>
    /// Returns true only when every car in the statistics list reports the end of the race, and
    /// also when the list is empty.
    /// </summary>
    public bool CheckOnlineGameEnd()
    {
        List<IRDSCarControllerAI> irdsCars = IRDSStatistics.instance.GetAllDriversList();

        foreach (IRDSCarControllerAI car in irdsCars)
        {
            if (!car.GetEndRace())
            {
                return false;
            }
        }
        return true;

    }

    /// <summary>
    /// Maps a car to its raceResults key. Online it uses the CarController id. Offline the player
    /// is 0 and an AI car gets the configured id of the pilot whose name matches its driver name,
    /// so pilot names must be distinct.
    /// </summary>
    public int GetPilotId(IRDSCarControllerAI car)
    {
        int pilotId = 0;

        if (playerData.raceType == PlayerData.RaceType.ONLINE)
        {
            CarController carController = car.GetComponent<CarController>();
            pilotId = carController.id;
        }
        else
        {
            if (!car.IsPlayer)
            {
                ConfigurationController.PilotConfiguration pilotConfiguration = ConfigurationController.instance.GetPilotByName(car.GetDriverName());
                pilotId = pilotConfiguration.id;
            }
        }

        return pilotId;
    }

    /// <summary>
    /// Both overloads read raceResults directly, so they throw for a pilot without an entry.
    /// </summary>
    public RaceResult GetRaceResult(IRDSCarControllerAI car)
    {
        int pilotId = GetPilotId(car);
        return GetRaceResult(pilotId);
    }

    public RaceResult GetRaceResult(int pilotId)
    {
        return raceResults[pilotId];
    }

    /// <summary>
    /// Takes the car's elapsed time as the time of the lap just completed, puts it at the front of
    /// lapTimes, refreshes the lap-time display, and then stores the new lap number for the HUD.
    /// </summary>
    void OnLapCompletedValue(int lap)
    {
        float lapTime = playerCar.GetEllapsedTime();

        lapTimes.AddFirst(lapTime);

        UpdateLapTime();

        this.lap = lap;

        InterfaceController.instance.UpdateLapUI(lap);
    }

    /// <summary>
    /// While racing, the HUD shows the car's live position. After the end, it shows the ranked
    /// position from raceResults, which can differ once finishers are sorted by time. The starting
    /// value of 6 is always replaced.
    /// </summary>
    void OnPositionChanged()
    {
        int playerPosition = 6;
        if (raceEnded)
        {
            RaceResult raceResult = GetRaceResult(playerCar);
            playerPosition = raceResult.position;
        }
        else
        {
            playerPosition = playerCar.racePosition;
        }

        InterfaceController.instance.UpdatePositionUI(playerPosition);
    }

    /// <summary>
    /// Shows at most the six most recent laps, with slot 0 the newest, and marks the slot holding
    /// the lowest of them. For example, laps recorded as 62.1, 60.5 and 61.0 are shown as 61.0,
    /// 60.5 and 62.1, so bestLapId is 1. The best time displayed comes from the car's own fastest
    /// lap, not from minLapTime.
    /// </summary>
    void UpdateLapTime()
    {
        int i = 0;
        int bestLapId = 0;
        float minLapTime = Mathf.Infinity;


        foreach (float lapTime in lapTimes)
        {
            if (i >= 6)
                break;

            Debug.Log(lapTime);
            InterfaceController.instance.UpdateLapTimeUI(i, lapTime);

            if (lapTime < minLapTime)
            {
                minLapTime = lapTime;
                bestLapId = i;
            }
            ++i;
        }

        InterfaceController.instance.UpdateBestLapTimeUI(playerCar.GetFastestLapTime(), bestLapId);
    }

    /// <summary>
    /// Recomputes the achievement stats from saved progress. Every failure inside is caught and
    /// logged, so stat errors never stop the end of a race.
    /// </summary>
    public void UpdateSteamworksStats()
    {
        try
        {
            int countClassA = 0;
            int countClassB = 0;
            int countClassC = 0;
            int countClassD = 0;
            int countChampionsClassA = 0;
            int countChampionsClassB = 0;
            int countChampionsClassC = 0;
            int countChampionsClassD = 0;

            // Only events whose best position is 1 count. Each is counted by class and by whether
            // it is a championship.
            foreach (PlayerData.EventProfile eventProfile in playerData.events)
            {
                ConfigurationController.EventConfiguration ec = ConfigurationController.instance.GetEventConfigurationById(eventProfile.id);

                if (eventProfile.bestPosition == 1)
                {
                    switch (ec.classType)
                    {
                        case ConfigurationController.ClassType.D:
                            if (ec.isChampionship)
                                countChampionsClassD++;
                            else
                                countClassD++;
                            break;
                        case ConfigurationController.ClassType.C:
                            if (ec.isChampionship)
                                countChampionsClassC++;
                            else
                                countClassC++;
                            break;
                        case ConfigurationController.ClassType.B:
                            if (ec.isChampionship)
                                countChampionsClassB++;
                            else
                                countClassB++;
                            break;
                        case ConfigurationController.ClassType.A:
                            if (ec.isChampionship)
                                countChampionsClassA++;
                            else
                                countClassA++;
                            break;
                    }
                }
            }

            // The largest single-class count of single-race wins feeds the per-class stat. Any
            // nonzero value also unlocks CG_ACH_02.
            int maxClassCountPosition = countClassD;
            if (countClassC > maxClassCountPosition)
                maxClassCountPosition = countClassC;
            if (countClassB > maxClassCountPosition)
                maxClassCountPosition = countClassB;
            if (countClassA > maxClassCountPosition)
                maxClassCountPosition = countClassA;

            int sumNumberEventsWon = countClassA + countClassB + countClassC + countClassD;
            int sumNumberChampionshipsWon = countChampionsClassA + countChampionsClassB + countChampionsClassC + countChampionsClassD;

            SteamWrapper.UpdateMaxStat("MAX_EVENTS_CLASS", "CG_ACH_04", maxClassCountPosition, 4);
            SteamWrapper.UpdateMaxStat("SINGLE_RACE_EVENTS_WON", "CG_ACH_14", sumNumberEventsWon, 16);
            SteamWrapper.UpdateMaxStat("EVENTS_WON", "CG_ACH_16", sumNumberEventsWon + sumNumberChampionshipsWon, 22);

            if (maxClassCountPosition > 0)
            {
                SteamWrapper.SetAchievement("CG_ACH_02");
            }

            // Each block below sets its own achievement only when the event just played is that
            // block's id and its stored best position is 1. The null-conditional operator makes a
            // missing event configuration match none of them.
            ConfigurationController.EventConfiguration lastPlayedEventConfiguration = ConfigurationController.instance.GetEventConfigurationById(playerData.lastPlayedEventId);

            if (lastPlayedEventConfiguration?.id == 5)
            {
                PlayerData.EventProfile eventProfile = playerData.GetEventById(5);
                if (eventProfile != null)
                {
                    if (eventProfile.bestPosition == 1)
                    {
                        SteamWrapper.SetAchievement("CG_ACH_03");
                    }
                }
            }

            if (lastPlayedEventConfiguration?.id == 15)
            {
                PlayerData.EventProfile eventProfile = playerData.GetEventById(15);
                if (eventProfile != null)
                {
                    if (eventProfile.bestPosition == 1)
                    {
                        SteamWrapper.SetAchievement("CG_ACH_07");
                    }
                }
            }

            if (lastPlayedEventConfiguration?.id == 10)
            {
                PlayerData.EventProfile eventProfile = playerData.GetEventById(10);
                if (eventProfile != null)
                {
                    if (eventProfile.bestPosition == 1)
                    {
                        SteamWrapper.SetAchievement("CG_ACH_08");
                    }
                }
            }

            if (lastPlayedEventConfiguration?.id == 18)
            {
                PlayerData.EventProfile eventProfile = playerData.GetEventById(18);
                if (eventProfile != null)
                {
                    if (eventProfile.bestPosition == 1)
                    {
                        SteamWrapper.SetAchievement("CG_ACH_11");
                    }
                }
            }


            if (lastPlayedEventConfiguration?.id == 19)
            {
                PlayerData.EventProfile eventProfile = playerData.GetEventById(19);
                if (eventProfile != null)
                {
                    if (eventProfile.bestPosition == 1)
                    {
                        SteamWrapper.SetAchievement("CG_ACH_12");
                    }
                }
            }

            if (lastPlayedEventConfiguration?.id == 22)
            {
                PlayerData.EventProfile eventProfile = playerData.GetEventById(22);
                if (eventProfile != null)
                {
                    if (eventProfile.bestPosition == 1)
                    {
                        SteamWrapper.SetAchievement("CG_ACH_15");
                    }
                }
            }

            // The top speed is truncated to an int before it is reported.
            SteamWrapper.UpdateMaxStat("MAX_SPEED_RECORD", "CG_ACH_18", (int)topSpeed, 60);

            int numberTimeTrialsWon = 0;
            foreach (PlayerData.TimeTrialProfile timeTrialProfile in playerData.timeTrials)
            {
                ConfigurationController.TimeTrialConfiguration timeTrialConfiguration = ConfigurationController.instance.GetTimeTrialById(timeTrialProfile.id);
                // The configured time is multiplied by 1000 before it is compared with the stored
                // best time, so a configured 90 accepts best times up to 90000. A trial counts as
                // won when it is at or under that limit.
                int maxTime = timeTrialConfiguration.time * 1000;

                if (timeTrialProfile.bestTime <= maxTime)
                {
                    numberTimeTrialsWon++;
                }
            }

            SteamWrapper.UpdateMaxStat("TIME_TRIAL_EVENTS_WON", "CG_ACH_10", numberTimeTrialsWon, 8);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    /// <summary>
    /// Returns the coin prize for a one-based position. Normal events index the event's prize list,
    /// and championships ask the championship for the current race's prize at that position. Online
    /// events pick the prize list that matches the number of drivers, from 2 to 6. Time trials pay
    /// a flat prize whatever the position. Quick races have no case here and get 0.
    /// </summary>
    public int GetPrize(int racePosition)
    {
        int prize = 0;

        switch (playerData.raceType)
        {
            case PlayerData.RaceType.NORMAL:
                ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(playerData.lastPlayedEventId);
                prize = eventConfiguration.prizes[racePosition - 1];
                break;
            case PlayerData.RaceType.CHAMPIONSHIP:
                ConfigurationController.EventConfiguration ec = ConfigurationController.instance.GetEventConfigurationById(playerData.lastPlayedEventId);
                ConfigurationController.RaceConfiguration rc = ConfigurationController.instance.GetRaceConfigurationBySceneName(SceneManager.GetActiveScene().name);
                ConfigurationController.ChampionshipConfiguration cc = ConfigurationController.instance.GetChampionshipConfigurationById(ec.championshipId);

                prize = cc.GetRacePrizeByRacePosition(rc.id, racePosition);
                break;
            case PlayerData.RaceType.ONLINE:
                ConfigurationController.OnlineEventConfiguration oec = ConfigurationController.instance.GetOnlineEventConfigurationById(playerData.lastOnlineEventId);
                List<int> prizes = null;
                switch (IRDSStatistics.instance.GetAllDriversList().Count)
                {
                    case 6:
                        prizes = oec.prizes6Players;
                        break;
                    case 5:
                        prizes = oec.prizes5Players;
                        break;
                    case 4:
                        prizes = oec.prizes4Players;
                        break;
                    case 3:
                        prizes = oec.prizes3Players;
                        break;
                    case 2:
                        prizes = oec.prizes2Players;
                        break;
                }
                prize = prizes[racePosition - 1];

                break;
            case PlayerData.RaceType.TIME_TRIAL:
                ConfigurationController.TimeTrialConfiguration ttc = ConfigurationController.instance.GetTimeTrialById(playerData.lastTimeTrialId);
                prize = ttc.prize;
                break;
        }

        return prize;
    }

    /// <summary>
    /// Runs once, when the player finishes a championship race. It appends this race's points per
    /// pilot to the current championship and adds the points of every stored race into each
    /// RaceResult's totalPoints. On the final race it ranks the drivers by total points to set
    /// championshipPosition and the event's best position, then saves.
    /// </summary>
    void UpdateChampionshipPoints()
    {
        ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(playerData.lastPlayedEventId);
        ConfigurationController.RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationBySceneName(SceneManager.GetActiveScene().name);
        ConfigurationController.ChampionshipConfiguration championshipConfiguration = ConfigurationController.instance.GetChampionshipConfigurationById(eventConfiguration.championshipId);

        List<ConfigurationController.PilotEventConfiguration> pilots = eventConfiguration.pilots;
        List<IRDSCarControllerAI> irdsCars = IRDSStatistics.instance.GetAllDriversList();

        //Current raceProfile
        PlayerData.RaceResultsProfile raceResultsProfile = new PlayerData.RaceResultsProfile();
        raceResultsProfile.raceId = raceConfiguration.id;
        raceResultsProfile.pilotResults = new List<PilotResult>();

        // The new race entry is added before it is filled. It is the same object, so the loop
        // below still fills it and the total includes this race.
        playerData.currentChampionship.racesResults.Add(raceResultsProfile);

        foreach (IRDSCarControllerAI car in irdsCars)
        {
            RaceResult raceResult = GetRaceResult(car);

            int position = raceResult.position;

            if (car.IsPlayer)
            {
                raceResultsProfile.bestPosition = position;
                PilotResult pilotResult = new PilotResult();
                // The player's points are stored under pilot id 0, the same key GetPilotId gives
                // the player offline.
                pilotResult.pilotId = 0;
                pilotResult.points = Utils.GetChampionshipPoints(position);
                raceResultsProfile.pilotResults.Add(pilotResult);
            }
            else
            {
                ConfigurationController.PilotConfiguration pilotConfiguration = ConfigurationController.instance.GetPilotByName(car.GetDriverName());

                PilotResult pilotResult = new PilotResult();
                pilotResult.pilotId = pilotConfiguration.id;
                pilotResult.points = Utils.GetChampionshipPoints(position);
                raceResultsProfile.pilotResults.Add(pilotResult);
            }
        }

        //Calculate championship points and update RaceProfile in the Current Championship
        foreach (PlayerData.RaceResultsProfile pilotRaceResults in playerData.currentChampionship.racesResults)
        {
            foreach (PilotResult pilotResult in pilotRaceResults.pilotResults)
            {
                // Every pilot stored in earlier races must also be in this race's raceResults, or
                // the lookup throws. points holds only the current race's score, while totalPoints
                // accumulates across all races.
                RaceResult raceResult = GetRaceResult(pilotResult.pilotId);
                raceResult.totalPoints += pilotResult.points;
                if (pilotRaceResults.raceId == raceConfiguration.id)
                {
                    raceResult.points = pilotResult.points;
                }
            }
        }

        //Save best position and prize
        if (isLastChampionshipRace)
        {
            List<KeyValuePair<int, RaceResult>> raceResultList = raceResults.ToList();

            // Ranks the drivers by total points, highest first. The player's index plus one is the
            // championship position, so if the player sits in index 2 of the sorted list,
            // championshipPosition is 3.
            raceResultList.Sort(delegate (KeyValuePair<int, RaceResult> firstPair,
                KeyValuePair<int, RaceResult> nextPair)
            {
                return nextPair.Value.totalPoints.CompareTo(firstPair.Value.totalPoints);
            }
            );

            int playerPosition = 0;

            for (int i = 0; i < raceResultList.Count; i++)
            {
                KeyValuePair<int, RaceResult> k = raceResultList[i];
                if (k.Key == 0)
                {
                    playerPosition = championshipPosition = i + 1;
                    break;
                }
            }


            PlayerData.EventProfile eventProfile = playerData.GetEventById(playerData.lastPlayedEventId);

            if (eventProfile.bestPosition == 0 || playerPosition < eventProfile.bestPosition)
            {
                eventProfile.bestPosition = playerPosition;
            }
        }

        PlayerDataManager.Save();
    }

    /// <summary>
    /// Leaving the room and losing the Photon connection both end in PlayerDisconnected, with the
    /// flag choosing the scene to return to.
    /// </summary>
    void OnLeftRoom_GameController()
    {
        print("Left Room");
        PlayerDisconnected(false);
    }

    void OnDisconnectedFromPhoton_GameController()
    {
        print("DisconnectedFromPhoton");
        PlayerDisconnected(true);
    }

    /// <summary>
    /// When a remote player drops, every client stops treating that player's car as a network car.
    /// The master client also takes over its PhotonView and turns it into a car driven neither by a
    /// player nor by a pilot's input.
    /// </summary>
    void OnPhotonPlayerDisconnected_GameController(PhotonPlayer photonPlayer)
    {
        print("PhotonPlayerDisconnected: " + photonPlayer.ID);

        List<IRDSCarControllerAI> irdsCars = IRDSStatistics.instance.GetAllDriversList();
        foreach (IRDSCarControllerAI car in irdsCars)
        {
            int pilotId = car.GetComponent<CarController>().id;

            if (pilotId == photonPlayer.ID)
            {
                if (PhotonNetwork.isMasterClient)
                {
                    PhotonView photonView = car.GetComponent<PhotonView>();
                    photonView.TransferOwnership(PhotonNetwork.player);
                    car.IsPlayer = false;
                    car.GetComponent<IRDSCarControllInput>().carPilot = false;
                }

                car.isNetworkCar = false;
                break;
            }
        }
    }

    /// <summary>
    /// Shows the localized disconnect message and, after two seconds, loads MenuLobby after a
    /// Photon disconnect or MenuOnline after leaving the room.
    /// </summary>
    void PlayerDisconnected(bool disconnectedFromPhoton)
    {
        string message = SmartLocalization.LanguageManager.Instance.GetTextValue("OnDisconnectedFromPhoton_Race");
        InterfaceController.instance.ShowOnlineMessage(true, message);

        DOVirtual.DelayedCall(2, () =>
        {
            if (disconnectedFromPhoton)
            {
                SceneManager.LoadScene("MenuLobby");
            }
            else
            {
                SceneManager.LoadScene("MenuOnline");
            }
        });
    }
}
