/*
 * Drives the in-race HUD and every end-of-race screen. It starts the countdown, keeps the lap,
 * position, timer, gauge and minimap displays current each frame, and handles the pause menu. Once
 * the race ends it shows results, championship standings, prize and time-trial leaderboard panels
 * in turn. Other race code pushes state in through the public Update/Show methods, and
 * GameController.onGameStart and RPCManager.onCountdown trigger the race start and the online
 * finish countdown. Button listeners are wired once in InitializeButtons, and several end-of-race
 * paths later replace the results and prize Continue listeners to change where Continue leads.
 */
using DG.Tweening;
using Rewired;
using SmartLocalization;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Utility;

public class InterfaceController : MenuController 
{
	/// <summary>
	/// Needle angles are z rotations in degrees; the rpm needle sweeps clockwise from -4 at zero to
	/// -175 at the maximum value, and UpdateNeedle interpolates between them.
	/// </summary>
	private const float MIN_RPM_ANGLE = -4f;
	private const float MAX_RPM_ANGLE = -175f;
	/// <summary>
	/// The speed needle uses a wider sweep than the rpm needle, from 0 down to -240 degrees.
	/// </summary>
	private const float MIN_SPEED_ANGLE = 0f;
	private const float MAX_SPEED_ANGLE = -240f;
	/// <summary>
	/// Static handle to the live HUD, assigned in Awake; each scene load replaces it with the new
	/// instance.
	/// </summary>
	public static InterfaceController instance;
	/// <summary>
	/// Shake settings passed to DOShakePosition in ShakeGauges; the strength is applied on the x
	/// axis only, so the gauges jitter sideways.
	/// </summary>
	private const int SHAKE_VIBRATO = 100;
	private const float SHAKE_RANDOMNESS = 100f;
	private const float SHAKE_STRENGTH = 20f;

    [Header("In Game")]
    public TextMeshProUGUI txtPlayerLap;
    public TextMeshProUGUI txtEndLap;
	public TextMeshProUGUI txtFinish;
    public TextMeshProUGUI textTime;
    public GameObject panelWrongWay;
	public Color playerPosColor;
	public Color otherPosColor;
	public TextMeshProUGUI txtPosition;
    public GameObject newLap;
	public GameObject finalLap;
	public Transform rpmNeedle;
	public Transform speedNeedle;
	public float rpmNeedleSpeed;
	public float speedNeedleSpeed;
	public LapTimeUI[] lapTimesUI;
    public GameObject gauges;
    public GameObject signChecker;
	public GameObject lapGroup;
	public GameObject lapTime;
	public GameObject positionGroup;

    [Header("Time Trial")]
	public GameObject bestLap;
	public GameObject goalLap;
	public Text textBestTime;
	public Text textGoalTime;
    public TextMeshProUGUI textLapTime;
    public TextMeshProUGUI textCompleteEvent;

    [Header("Time Trial Result Success")]
    public GameObject panelTimeTrialResultSuccess;
    public Button buttonTimeTrialResultSuccessContinue;
    public TextMeshProUGUI textTimeTrialResultPrize;
    public TextMeshProUGUI textTimeTrialResultSuccessTime;

    [Header("Time Trial Result Fail")]
    public GameObject panelTimeTrialResultFail;
    public Button buttonTimeTrialResultFailContinue;
    public Button buttonTimeTrialResultFailTryAgain;
    public TextMeshProUGUI textTimeTrialResultFailTime;

    [Header("Time Trial Uploading Score")]
    public GameObject panelTimeTrialUploadScore;
    public Button buttonTimeTrialUploadScoreSkip;

    [Header("Time Trial No Network")]
    public GameObject panelTimeTrialNoNetwork;
    public Button buttonTimeTrialNoNetworkContinue;
    public Button buttonTimeTrialNoNetworkTryAgain;

    [Header("Time Trial Results")]
    public GameObject panelTimeTrialResults;
    public Button buttonTimeTrialResultsContinue;
    public ScrollRect scrollRectResults;
    public TextMeshProUGUI textTimeChallengeLabel;
    /// <summary>
    /// Child count of the leaderboard content, refreshed by CenterOnItem each time it runs and used
    /// as the divisor for the scroll position.
    /// </summary>
    private int timeTrialResultsCount;

    [Header("Results")]
    public GameObject panelResults;
    public GameObject panelRacers;
    public GameObject racerLinePrefab;
    public Button buttonContinueResults;
    public TextMeshProUGUI textTimeResults;
    public TextMeshProUGUI textResults;
    public GameObject panelBackgroundOverlay;

    [Header("ChampionshipResults")]
    public GameObject panelChampionshipResults;
    public GameObject panelChampionshipRacers;
    public GameObject racerLineChampionshipPrefab;
    public Button buttonContinueChampionshipResults;

    [Header("Prize")]
    public GameObject panelPrize;
	public TextMeshProUGUI textPrize;
	public TextMeshProUGUI textEndRace;
	public TextMeshProUGUI textPrizeLabel;
	public TextMeshProUGUI textPrizePosition;
    public Button buttonContinuePrize;
	public GameObject panelPrize1;
	public GameObject panelPrize2;
	public GameObject panelPrize3;
	public Image imagePrize1;
	public Image imagePrize2;
	public Image imagePrize3;
	public GameObject imagePrize1Bar;
	public GameObject imagePrize2Bar;
	public GameObject imagePrize3Bar;
	public GameObject panelPrizeOther;
    public GameObject panelFireworks;

    [Header("Minimap")]
	public GameObject minimapEnemyBulletPrefab;
    public GameObject minimapPlayerBulletPrefab;
    public int minimapMinZoom = 50;
	public int minimapMaxZoom = 100;

    [Header("Counter")]
	public GameObject panelCounter;
	public TextMeshProUGUI txtCounter;

	[Header("Online Counter")]
	public GameObject panelOnlineCounter;
	public TextMeshProUGUI txtOnlineCounter;

	[Header("Pause")]
    public GameObject panelPause;
    public Button buttonPauseContinue;
    public Button buttonPauseRestart;
    public Button buttonPauseOptions;
    public Button buttonPauseExit;
	/// <summary>
	/// Pending additive load of the options scene; Update polls it until it is done, then hooks the
	/// close event and clears it so the hook happens once.
	/// </summary>
	private AsyncOperation menuOptionsAO;
	public Canvas mainCanvas;

	[Header("Online Message")]
	public GameObject panelOnlineMessage;
    public TextMeshProUGUI textOnlineMessage;

	[Header("Online Fail")]
	public GameObject panelOnlineFail;
	public Button buttonOnlineFailContinue;

	[Header("Player Name")]
	public GameObject playerNamePrefab;
	public GameObject playerNamePanel;

	/// <summary>
	/// Cached in Awake so pausing can mute and unmute every ambience source without searching the
	/// scene again.
	/// </summary>
	public AmbienceArea[] ambienceAreas;



	private bool miniMapInitialized;
    /// <summary>
    /// Mirrors whether the pause panel is shown, so the pause input can toggle between opening the
    /// menu and pressing Continue.
    /// </summary>
    private bool isPaused;
	private Camera minimapCamera;

    /// <summary>
    /// Read-through to GameController on each access, so the HUD always targets whatever car
    /// GameController currently holds as the player.
    /// </summary>
    public IRDSCarControllerAI playerCar
    {
        get
        {
            return GameController.instance.playerCar;
        }
    }

    protected override void Awake()
    {
		// The base Awake runs first so anything MenuController sets up exists before this class
		// adds its own references.
		base.Awake();

		// FindObjectsOfType returns only active objects, so ambience areas that are inactive at
		// load are not muted by pause.
		ambienceAreas = GameObject.FindObjectsOfType<AmbienceArea>();
		instance = this;
        minimapCamera = GameObject.FindGameObjectWithTag("MinimapCamera").GetComponent<Camera>();
    }

    /// <summary>
    /// Sets up static labels and hides the HUD parts that do not apply to the current race type.
    /// Listeners for game start are attached here, so GameStart runs only after this frame's Start.
    /// </summary>
    void Start()
    {
		textTimeResults.text = LanguageManager.Instance.GetTextValue("Time");
		textResults.text = LanguageManager.Instance.GetTextValue("Results");

		// Any leftover mini avatar from the menus is destroyed so it does not carry into the race
		// scene.
		if(MiniAvatarController.instance != null)
		{
			Destroy(MiniAvatarController.instance.gameObject);
		}

        // Time.timeScale persists across scene loads, so it is reset here in case the previous
        // scene was left paused.
        Time.timeScale = 1;
        GameController.instance.onGameStart += GameStart;

        // Time trials have no opponents, so the name labels, lap counter, lap timer and position
        // are hidden, the goal time is shown instead, and the pause Exit button is relabelled to
        // end the trial and score it.
        if (playerData.raceType == PlayerData.RaceType.TIME_TRIAL)
        {
            playerNamePanel.SetActive(false);
            lapGroup.SetActive(false);
            lapTime.SetActive(false);
			positionGroup.SetActive(false);

			ConfigurationController.TimeTrialConfiguration timeTrialConfiguration = ConfigurationController.instance.GetTimeTrialById(playerData.lastTimeTrialId);
			textGoalTime.text = Utils.GetTime(timeTrialConfiguration.time);
			buttonPauseExit.GetComponentInChildren<TextMeshProUGUI>(true).text = LanguageManager.Instance.GetTextValue("Complete Event");
			textCompleteEvent.gameObject.SetActive(true);
        }
        else
        {
			buttonPauseExit.GetComponentInChildren<TextMeshProUGUI>(true).text = LanguageManager.Instance.GetTextValue("Exit Race");
			bestLap.SetActive(false);
			goalLap.SetActive(false);
			textLapTime.gameObject.SetActive(false);
		}

        txtPlayerLap.text = "1";

		// Online races wait for other players before GameStart, and restarting is disabled because
		// reloading the scene would only affect this client.
		if (playerData.raceType == PlayerData.RaceType.ONLINE)
        {
			string textOnline = LanguageManager.Instance.GetTextValue("Waiting for players");
            ShowOnlineMessage(true, textOnline);
        }

		if (playerData.raceType == PlayerData.RaceType.ONLINE)
		{
			buttonPauseRestart.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// The countdown subscription follows the enabled state so a disabled HUD stops receiving
    /// online countdown ticks.
    /// </summary>
    private void OnEnable()
    {
        RPCManager.onCountdown += OnCountdown;
    }

    private void OnDisable()
    {
        RPCManager.onCountdown -= OnCountdown;
    }

    /// <summary>
    /// Wires every menu button once. Some of these listeners are later removed and replaced by
    /// ShowEndGameCR, UpdateResultsChampionshipStandings and ShowPrize.
    /// </summary>
    protected override void InitializeButtons()
    {
        base.InitializeButtons();

        buttonPauseContinue.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_selection");
            ShowPause(false);
        });

        // Unpausing before the reload keeps the music and ambience state consistent; Start also
        // resets timeScale in the new scene.
        buttonPauseRestart.onClick.AddListener(() => {
			ShowPause(false);
			SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        });

        // The options scene is loaded additively on top of the race; Update finishes the hand-off
        // once the load completes.
        buttonPauseOptions.onClick.AddListener(() => {
			menuOptionsAO = SceneManager.LoadSceneAsync("MenuOptions", LoadSceneMode.Additive);
            SoundManager.PlaySFX("menu_selection");
        });

        buttonPauseExit.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_cancel_back");
            ShowPause(false);

			// Exit leads somewhere different for each race type. For a time trial it scores the
			// trial rather than leaving: the fastest lap decides success or failure and the race
			// is ended in place.
			switch (playerData.raceType)
            {
				case PlayerData.RaceType.NORMAL:
				case PlayerData.RaceType.CHAMPIONSHIP:
					SceneManager.LoadScene("MenuEvent");
					break;
                case PlayerData.RaceType.QUICK_RACE:
                    SceneManager.LoadScene("MainMenu2");
                    break;
                case PlayerData.RaceType.ONLINE:
                    PhotonNetwork.LeaveRoom();
                    break;
				case PlayerData.RaceType.TIME_TRIAL:
					textLapTime.gameObject.SetActive(false);
					ConfigurationController.TimeTrialConfiguration timeTrialConfiguration = ConfigurationController.instance.GetTimeTrialById(playerData.lastTimeTrialId);
					// Times are compared in whole milliseconds. For example, a fastest lap of
					// 62.345 s gives 62345, which passes a 65 s goal because it is at most 65000.
					// A lap time of 0 means no lap was finished, and that counts as a failure.
					int lapTimeInt = (int)(playerCar.GetFastestLapTime() * 1000);

                    // Player Exit
					if (lapTimeInt > 0 && lapTimeInt <= timeTrialConfiguration.time * 1000)
					{
						ShowTimeTrialResultSuccess(true);

						// The coin prize is paid only the first time. If the profile already marks
						// the prize claimed, 0 coins are added, while the score is still recorded
						// and the prize flag is set.
						int prizeCoins = playerData.GetTimeTrialById(playerData.lastTimeTrialId)?.isPrizeClaimed == true ? 0 : GameController.instance.GetPrize(0);

						playerData.UpdateTimeTrialScore(playerData.lastTimeTrialId, lapTimeInt, -1, isPrizeClaimed: true);
						playerData.coins += prizeCoins;
						PlayerDataManager.Save();
					}
					else
                    {
						ShowTimeTrialResultFail(true);
                    }

					ShowPause(false);
					playerCar.SetEndRace(true);
					GameController.instance.UpdateSteamworksStats();
					break;
            }
        });

        // Fades the prize panel out over half a second before opening the results panel, so the
        // two never overlap on screen.
        buttonContinuePrize.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_selection");
            panelPrize.GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(() => { 
				panelPrize.SetActive(false);
                ShowPanelResults();
				
            });
        });

        // Default Continue on the results panel; online and championship flows replace this
        // listener before it is reached.
        buttonContinueResults.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_selection");
			switch (playerData.raceType)
			{
				case PlayerData.RaceType.NORMAL:
				case PlayerData.RaceType.CHAMPIONSHIP:
					SceneManager.LoadScene("MenuEvent");
					break;
				case PlayerData.RaceType.QUICK_RACE:
					SceneManager.LoadScene("MainMenu2");
					break;
				case PlayerData.RaceType.ONLINE:
                    PhotonNetwork.LeaveRoom();
					break;
			}
		});

        // After championship race results, Continue leads to the results panel, which by then has
        // been refilled with the overall standings.
        buttonContinueChampionshipResults.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_selection");
            panelChampionshipResults.GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(() => {
                panelChampionshipResults.SetActive(false);
                ShowPanelResults();

            });
        });

        // Both the success and fail screens continue into the upload step, which then decides
        // whether the score is worth uploading.
        buttonTimeTrialResultSuccessContinue.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_selection");
			ShowTimeTrialResultSuccess(false);
			ShowTimeTrialUploadScore(true);
        });

		buttonTimeTrialResultFailContinue.onClick.AddListener(() => {
			SoundManager.PlaySFX("menu_selection");
			ShowTimeTrialResultFail(false);
			ShowTimeTrialUploadScore(true);
		});

		buttonTimeTrialResultFailTryAgain.onClick.AddListener(() => {
			SoundManager.PlaySFX("menu_selection");
			SceneManager.LoadScene(SceneManager.GetActiveScene().name);
		});

        // Skip bypasses the upload check and goes straight to fetching the leaderboard.
        buttonTimeTrialUploadScoreSkip.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_selection");
			DownloadTimeTrialEntries();
		});

        buttonTimeTrialResultsContinue.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_selection");
            SceneManager.LoadScene("MenuTimeTrials");
        });

        buttonTimeTrialNoNetworkContinue.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_selection");
            SceneManager.LoadScene("MenuTimeTrials");
        });

        // Reopening the upload panel runs the whole upload and download attempt again from the
        // start.
        buttonTimeTrialNoNetworkTryAgain.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_selection");
			ShowTimeTrialUploadScore(true);
			ShowTimeTrialNoNetwork(false);
        });

		buttonOnlineFailContinue.onClick.AddListener(() => {
			SoundManager.PlaySFX("menu_selection");
			PhotonNetwork.LeaveRoom();
		});
	}

    /// <summary>
    /// Creates a floating name label that tracks the given car. The label takes its RGB from the
    /// configured colour but keeps the prefab text's alpha, so the label's transparency stays as
    /// designed.
    /// </summary>
    public void SetPlayerName(IRDSCarControllerAI car, string playerName, int colorId)
	{
		Color color = ConfigurationController.instance.GetColorById(colorId).color;
		GameObject carNameObject = Instantiate(playerNamePrefab);
		TextMeshProUGUI textMeshPro = carNameObject.GetComponent<TextMeshProUGUI>();
		textMeshPro.text = playerName;
		color.a = textMeshPro.color.a;
		textMeshPro.color = color;

		FollowTarget followTarget = carNameObject.GetComponent<FollowTarget>();
		followTarget.target = car.transform;
		carNameObject.transform.SetParent(playerNamePanel.transform);
        carNameObject.transform.localScale = Vector3.one;
    }

	/// <summary>
	/// Runs from GameController.onGameStart. It fills the result rows and minimap markers for the
	/// drivers known at that moment, then starts the countdown.
	/// </summary>
	private void GameStart()
	{
		ShowOnlineMessage(false, string.Empty);
		InitializeResults();
		InitializeMinimap();

		// Online, only the master client starts the countdown, through RPCManager; other clients
		// presumably receive it through that path and do not run the local counter.
		if (playerData.raceType == PlayerData.RaceType.ONLINE)
		{
			if (PhotonNetwork.isMasterClient)
			{
				RPCManager.instance.StartRaceCountdown();
			}
		}
		else
        {
			StartCounter(5f);
		}
		ResetLapTime();
	}

    /// <summary>
    /// Starts the countdown coroutine; the coroutine is always started with 5 here, so the first
    /// step waits 1 second.
    /// </summary>
    private void StartCounter(float countDownTimer)
    {
		StartCoroutine(StartCounterCR(5f));
	}

    /// <summary>
    /// Shows 3, 2, 1, START! one second apart. The race starts when "1" appears, one second before
    /// START!. The first step waits 6 minus countDownTimer seconds: with 5 that is 1 s, and with 6
    /// or more the wait and the "three" sound are skipped entirely.
    /// </summary>
    public IEnumerator StartCounterCR(float countDownTimer)
	{
        // The statistics start-counter time is zeroed before the race is started two steps later.
        IRDSStatistics.instance.startCounterTime = 0;
		float timeDifference = 6f - countDownTimer;

		panelCounter.SetActive(true);

		txtCounter.text = "3";
        if (timeDifference > 0)
        {
            yield return new WaitForSeconds(timeDifference);
            SoundManager.PlaySFX("RaceThree");
        }

        yield return new WaitForSeconds(1f);
        txtCounter.text = "2";
        SoundManager.PlaySFX("RaceTwo");

        yield return new WaitForSeconds(1f);
        txtCounter.text = "1";
        SoundManager.PlaySFX("RaceOne");
        IRDSStatistics.instance.StartTheRace();

		yield return new WaitForSeconds(1f);
		txtCounter.text = "START!";
        SoundManager.PlaySFX("RaceStart");

		yield return new WaitForSeconds(1f);

        panelCounter.SetActive(false);

        // In offline events the floating name labels fade out once the race is under way.
        if (playerData.raceType == PlayerData.RaceType.NORMAL || playerData.raceType == PlayerData.RaceType.CHAMPIONSHIP)
		{
			playerNamePanel.GetComponent<CanvasGroup>().DOFade(0, 1);
		}
	}

	/// <summary>
	/// Rebuilds both the race-result rows and the championship rows, one pair per driver, from
	/// scratch. Each row is tagged with the driver's pilot id, and the later update methods look
	/// rows up by that id.
	/// </summary>
	private void InitializeResults()
	{
		// Unity's Destroy is deferred to the end of the frame, so these old children are gone
		// before any later lookup by pilot id runs.
		foreach (Transform child in panelRacers.transform)
		{
			Destroy(child.gameObject);
		}

		foreach (Transform child in panelChampionshipRacers.transform)
		{
			Destroy(child.gameObject);
		}

		List<IRDSCarControllerAI> list = IRDSStatistics.instance.GetAllDriversList();
		foreach (IRDSCarControllerAI driver in list)
		{
			GameObject go = Instantiate(racerLinePrefab);
			RacerLineUI racerLine = go.GetComponent<RacerLineUI>();

            GameObject goChampionship = Instantiate(racerLineChampionshipPrefab);
            RacerLineChampionshipUI racerLineChampionship = goChampionship.GetComponent<RacerLineChampionshipUI>();

            ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(playerData.lastPlayedEventId);

			int pilotId = GameController.instance.GetPilotId(driver);
			racerLine.pilotId = pilotId;

            // Row data comes from three sources. The local human driver uses playerData. A network
            // car uses its Photon player's custom properties. An AI driver uses its pilot
            // configuration, found by name, plus the car that the current event assigns to it.
            if (driver.IsPlayer && !driver.isNetworkCar)
            {
				ConfigurationController.CarConfiguration cc = ConfigurationController.instance.GetCarById(playerData.selectedCarId);

                racerLine.textName.text = playerData.playerName;
                racerLine.textCar.text = cc.carName;
                racerLine.imageAvatarHelmet.sprite = ConfigurationController.instance.GetAvatarHelmetById(playerData.avatarHelmetId).sprite;
                racerLine.imageAvatarGoggle.sprite = ConfigurationController.instance.GetAvatarGoggleById(playerData.avatarGoggleId).sprite;
                racerLine.imageAvatarMoustache.sprite = ConfigurationController.instance.GetAvatarMoustacheById(playerData.avatarMoustacheId).sprite;
                racerLine.imageAvatarFace.sprite = ConfigurationController.instance.GetAvatarFaceById(playerData.avatarFaceId).sprite;
            }
			else if (driver.isNetworkCar)
            {
				// The pilot id is used as a Photon player id here; the custom properties are cast
				// directly to int, so each key must be present and hold an int.
				PhotonPlayer photonPlayer = MultiplayerConnector.instance.GetPhotonPlayerById(pilotId);
                int carId = (int)photonPlayer.customProperties["carId"];
                int carColorId = (int)photonPlayer.customProperties["carColorId"];
                int avatarHelmetId = (int)photonPlayer.customProperties["avatarHelmetId"];
                int avatarFaceId = (int)photonPlayer.customProperties["avatarFaceId"];
                int avatarMoustacheId = (int)photonPlayer.customProperties["avatarMoustacheId"];
                int avatarGoggleId = (int)photonPlayer.customProperties["avatarGoggleId"];
                int upgradeLevel = (int)photonPlayer.customProperties["upgradeLevel"];

                racerLine.textName.text = driver.GetDriverName();
				racerLine.textCar.text = ConfigurationController.instance.GetCarById(carId).carName;
                racerLine.imageAvatarHelmet.sprite = ConfigurationController.instance.GetAvatarHelmetById(avatarHelmetId).sprite;
				racerLine.imageAvatarGoggle.sprite = ConfigurationController.instance.GetAvatarGoggleById(avatarGoggleId).sprite;
				racerLine.imageAvatarMoustache.sprite = ConfigurationController.instance.GetAvatarMoustacheById(avatarMoustacheId).sprite;
				racerLine.imageAvatarFace.sprite = ConfigurationController.instance.GetAvatarFaceById(avatarFaceId).sprite;
			}
            else
            {
				ConfigurationController.PilotConfiguration pilotConfig = ConfigurationController.instance.GetPilotByName(driver.GetDriverName());
				ConfigurationController.PilotEventConfiguration pilotEventConfiguration = eventConfiguration.GetPilotById(pilotConfig.id);
                ConfigurationController.CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById(pilotEventConfiguration.carId);

                racerLine.textName.text = driver.GetDriverName();
				racerLine.textCar.text = carConfiguration.carName;
                racerLine.imageAvatarHelmet.sprite = ConfigurationController.instance.GetAvatarHelmetById(pilotConfig.helmetId).sprite;
				racerLine.imageAvatarGoggle.sprite = ConfigurationController.instance.GetAvatarGoggleById(pilotConfig.goggleId).sprite;
				racerLine.imageAvatarMoustache.sprite = ConfigurationController.instance.GetAvatarMoustacheById(pilotConfig.moustacheId).sprite;
				racerLine.imageAvatarFace.sprite = ConfigurationController.instance.GetAvatarFaceById(pilotConfig.faceId).sprite;
			}

            // The championship row copies the name, car and avatar already resolved for the race
            // row instead of looking them up a second time.
            racerLineChampionship.pilotId = racerLine.pilotId;
            racerLineChampionship.textName.text = racerLine.textName.text;
            racerLineChampionship.textCar.text = racerLine.textCar.text;
            racerLineChampionship.imageAvatarHelmet.sprite = racerLine.imageAvatarHelmet.sprite;
            racerLineChampionship.imageAvatarGoggle.sprite = racerLine.imageAvatarGoggle.sprite;
            racerLineChampionship.imageAvatarMoustache.sprite = racerLine.imageAvatarMoustache.sprite;
            racerLineChampionship.imageAvatarFace.sprite = racerLine.imageAvatarFace.sprite;

			go.transform.SetParent(panelRacers.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;

            goChampionship.transform.SetParent(panelChampionshipRacers.transform);
            goChampionship.transform.localScale = Vector3.one;
            goChampionship.transform.localPosition = Vector3.zero;
        }
	}

	/// <summary>
	/// Shows the finish banner and disables the chase camera so the view stays put, then hands off
	/// to ShowEndGameCR.
	/// </summary>
	public void EndRaceUI()
	{
        SoundManager.PlaySFX("Finish");
		panelOnlineCounter.SetActive(false);
		txtFinish.gameObject.SetActive(true);
		Camera.main.GetComponent<IRDSCarCamera>().enabled = false;
		StartCoroutine(ShowEndGameCR());
	}

	/// <summary>
	/// The index selects which lap row to reveal; rows start hidden after ResetLapTime and appear
	/// one by one as laps complete.
	/// </summary>
	public void UpdateLapTimeUI(int i, float lapTime)
    {
        lapTimesUI[i].gameObject.SetActive(true);
        lapTimesUI[i].textLapTime.text = Utils.FloatToTimeStr(lapTime);
	}

    /// <summary>
    /// Clears the star from every lap row before setting it on bestTimeIdx, so only one row is
    /// marked at a time.
    /// </summary>
    public void UpdateBestLapTimeUI(float bestLapTime, int bestTimeIdx)
    {
        string timeString = Utils.FloatToTimeStr(bestLapTime);
        textBestTime.text = timeString;

        foreach (LapTimeUI lapTimeUI in lapTimesUI)
        {
            lapTimeUI.star.SetActive(false);
        }

        lapTimesUI[bestTimeIdx].star.SetActive(true);
    }

    /// <summary>
    /// Points the minimap camera at the player car and spawns one marker per driver that follows
    /// its car. The local car gets the player marker and all others get the enemy marker.
    /// </summary>
    private void InitializeMinimap()
	{
		Transform miniMap = GameObject.Find("Minimap").transform;
		minimapCamera.GetComponent<FollowTarget>().target = playerCar.transform;

		List <IRDSCarControllerAI> list = IRDSStatistics.instance.GetAllDriversList();

		foreach (IRDSCarControllerAI car in list)
		{
            GameObject minimapBullet = null;

            bool isPlayerCar = car.IsPlayer;

			// In online races the local car is found by matching the car's id to the local Photon
			// player id, and that result replaces the IsPlayer flag.
			if (playerData.raceType == PlayerData.RaceType.ONLINE)
            {
                isPlayerCar = car.GetComponent<CarController>().id == PhotonNetwork.player.ID;
            }

            if (isPlayerCar)
			{
                minimapBullet = Instantiate(minimapPlayerBulletPrefab);
            }
			else
			{
                minimapBullet = Instantiate(minimapEnemyBulletPrefab);
            }

            FollowTarget followTarget = minimapBullet.GetComponent<FollowTarget>();
			followTarget.target = car.transform;
			minimapBullet.transform.SetParent(miniMap);
		}
		miniMapInitialized = true;
	}

    /// <summary>
    /// Nothing after the base update runs before the race starts, so the pause input, HUD timer,
    /// minimap zoom and leaderboard scrolling all begin with the race.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (!GameController.instance.raceStarted)
        {
            return;
        }

        if (player.GetButtonDown("Pause") || Input.GetKeyDown(KeyCode.Escape))
        {            
            // Pause toggles only when no screen transition is playing, the race has not ended, and
            // the options scene is not already open.
            if (TransitionCircle.instance == null || !TransitionCircle.instance.isActive)
            {
                if (!GameController.instance.raceEnded)
                {
                    if (FindObjectOfType<MenuOptionsController>())
                    {
                        return;
                    }

                    if (isPaused)
                    {
                        buttonPauseContinue.onClick.Invoke();
                    }
                    else
                    {
                        // Setting firstSelectedGameObject before showing the menu gives controller
                        // navigation a starting button.
                        EventSystem.current.firstSelectedGameObject = buttonPauseContinue.gameObject;
                        ShowPause(true);
                    }
                }
            }
        }

		// Once the additive options scene has loaded, this subscribes to its close event and hides
		// the race canvas. Clearing the operation ensures this runs only once per load.
		if(menuOptionsAO != null && menuOptionsAO.isDone)
		{
			MenuOptionsController.instance.onOptionsClose += OnOptionsClose;
			mainCanvas.gameObject.SetActive(false);
			menuOptionsAO = null;
		}
		
		UpdateTopHud();
		UpdateMinimap();
		UpdateTimeTrialResults();
        UpdateLapTimeUI();
    }

    /// <summary>
    /// Lets the controller scroll the leaderboard by moving the content 50 units per frame while
    /// the axis is held. A positive axis moves the content down and a negative axis moves it up.
    /// </summary>
    private void UpdateTimeTrialResults()
    {
        if (playerData.raceType == PlayerData.RaceType.TIME_TRIAL && panelTimeTrialResults.activeInHierarchy)
        {
			if (player.GetAxis("UIVertical") > 0)
			{
				scrollRectResults.content.anchoredPosition = new Vector3(scrollRectResults.content.anchoredPosition.x, scrollRectResults.content.anchoredPosition.y - 50);
			}

			if (player.GetAxis("UIVertical") < 0)
			{
				scrollRectResults.content.anchoredPosition = new Vector3(scrollRectResults.content.anchoredPosition.x, scrollRectResults.content.anchoredPosition.y + 50);
            }
		}
    }

    /// <summary>
    /// Pause stops time only offline. Online races keep running for everyone, so only the menu,
    /// music and ambience change.
    /// </summary>
    private void ShowPause(bool show)
    {
		panelPause.SetActive(show);

        if (playerData.raceType != PlayerData.RaceType.ONLINE)
        {
            Time.timeScale = show ? 0 : 1;
        }

        if (show)
        {
            MainRaceMusic.instance.Mute();
        }
        else
        {
            MainRaceMusic.instance.Reset();
        }

		foreach (AmbienceArea ambienceArea in ambienceAreas)
		{
			ambienceArea.Mute(show);
        }

        isPaused = show;
    }

    /// <summary>
    /// The background overlay is switched on even when hiding, so it stays up while one result
    /// panel replaces another.
    /// </summary>
    private void ShowTimeTrialResultSuccess(bool show)
	{
		panelBackgroundOverlay.SetActive(true);

		panelTimeTrialResultSuccess.SetActive(show);

		if(show)
		{
			EventSystem.current.SetSelectedGameObject(buttonTimeTrialResultSuccessContinue.gameObject);
			EventSystem.current.firstSelectedGameObject = buttonTimeTrialResultSuccessContinue.gameObject;
			PlayerData.TimeTrialProfile timeTrialProfile = playerData.GetTimeTrialById(playerData.lastTimeTrialId);

			// The prize line is shown only when the trial has no profile yet or its prize is
			// unclaimed; otherwise it is blank.
			if (timeTrialProfile == null || !timeTrialProfile.isPrizeClaimed)
			{
				int prize = GameController.instance.GetPrize(0);
				textTimeTrialResultPrize.text = string.Format(LanguageManager.Instance.GetTextValue("Prize acquired"), Utils.GetCurrency(prize));
			}
			else
			{
				textTimeTrialResultPrize.text = string.Empty;
			}

			float lapTime = playerCar.GetFastestLapTime();
			textTimeTrialResultSuccessTime.text = Utils.FloatToTimeStr(lapTime);
        }
	}

	private void ShowTimeTrialResultFail(bool show)
	{
		panelBackgroundOverlay.SetActive(true);

		panelTimeTrialResultFail.SetActive(show);

		if (show)
		{
			EventSystem.current.SetSelectedGameObject(buttonTimeTrialResultFailContinue.gameObject);
			EventSystem.current.firstSelectedGameObject = buttonTimeTrialResultFailContinue.gameObject;

			float lapTime = playerCar.GetFastestLapTime();
			textTimeTrialResultFailTime.text = Utils.FloatToTimeStr(lapTime);
		}
	}

    /// <summary>
    /// Shows the no-network panel. The Try Again button is deselected first so that it is not left
    /// highlighted while focus moves to Continue.
    /// </summary>
    private void ShowTimeTrialNoNetwork(bool show)
    {
        panelTimeTrialNoNetwork.SetActive(show);

		if (show)
		{
			buttonTimeTrialNoNetworkTryAgain.OnDeselect(null);
			EventSystem.current.SetSelectedGameObject(buttonTimeTrialNoNetworkContinue.gameObject);
            EventSystem.current.firstSelectedGameObject = buttonTimeTrialNoNetworkContinue.gameObject;
        }
    }

    /// <summary>
    /// Opening this panel starts the upload flow. It reads the player's current leaderboard entry
    /// and uploads the new time only if there is no entry or the new time is faster. It then
    /// downloads the leaderboard, and falls back to the no-network panel if the upload fails.
    /// </summary>
    private void ShowTimeTrialUploadScore(bool show)
    {
		panelTimeTrialUploadScore.SetActive(show);

		if(show)
		{
			EventSystem.current.SetSelectedGameObject(buttonTimeTrialUploadScoreSkip.gameObject);
			EventSystem.current.firstSelectedGameObject = buttonTimeTrialUploadScoreSkip.gameObject;

			ConfigurationController.TimeTrialConfiguration timeTrialConfiguration = ConfigurationController.instance.GetTimeTrialById(playerData.lastTimeTrialId);
			PlayerData.TimeTrialProfile timeTrialProfile = playerData.GetTimeTrialById(playerData.lastTimeTrialId);
			PlayerData.CarProfile carProfile = playerData.GetCarById(playerData.selectedCarId);
			float lapTime = playerCar.GetFastestLapTime();
			// Scores are whole milliseconds and lower is better. For example, 61.2 s becomes
			// 61200, which replaces a stored 62345. A zero score means no lap was completed, so
			// the upload is skipped.
			int score = (int)(lapTime * 1000);

			if(score > 0)
			{
				SteamWrapper.LoadEntryForUser(timeTrialConfiguration.leaderboardId, (bool result, LeaderboardEntry entryScore) =>
				{
					if (result)
					{
                        if (entryScore == null || score < entryScore.score)
                        {
                            SteamWrapper.UploadScore(new LeaderboardEntry()
                            {
                                avatarFaceId = playerData.avatarFaceId,
                                avatarGoggleId = playerData.avatarGoggleId,
                                avatarHelmetId = playerData.avatarHelmetId,
                                avatarMoustacheId = playerData.avatarMoustacheId,
                                score = score,
                                leaderboardId = timeTrialConfiguration.leaderboardId,
                                playerName = SteamFriends.GetPersonaName(),
                                selectedCarId = playerData.selectedCarId,
                                carColorId = carProfile.colorId
                            }, (bool uploaded) =>
                            {
                                if (uploaded)
                                {
                                    DownloadTimeTrialEntries();
                                }
                                else
                                {
                                    ShowTimeTrialNoNetwork(true);
                                    ShowTimeTrialUploadScore(false);
                                }
                            }); 
                        }
                        else
                        {
                            DownloadTimeTrialEntries();
                        }
					}
					else
					{
						DownloadTimeTrialEntries();
					}
				});
			}
			else
			{
				DownloadTimeTrialEntries();
			}
        }
	}

	/// <summary>
	/// Fetches the trial's leaderboard. It shows the results panel only when the call succeeds and
	/// returns at least one entry; an empty board is treated the same as a network failure.
	/// </summary>
	private void DownloadTimeTrialEntries()
	{
		ConfigurationController.TimeTrialConfiguration timeTrialConfiguration = ConfigurationController.instance.GetTimeTrialById(playerData.lastTimeTrialId);
		string leaderboardId = timeTrialConfiguration.leaderboardId;
		SteamWrapper.LoadEntries(leaderboardId, (bool result, List<LeaderboardEntry> entries) =>
		{
			if (result && entries.Count > 0)
			{
                ShowTimeTrialResults(true, entries);
                ShowTimeTrialUploadScore(false);
            }
			else
			{
                ShowTimeTrialNoNetwork(true);
                ShowTimeTrialUploadScore(false);
            }
		});
	}

    /// <summary>
    /// Fills the scrolling leaderboard with one row per entry and marks the local Steam user's row.
    /// The car and avatar fields are filled in later, as each entry's downloaded data arrives.
    /// </summary>
    private void ShowTimeTrialResults(bool show, List<LeaderboardEntry> entries = null)
    {
        panelTimeTrialResults.SetActive(show);

        if (show)
		{
            EventSystem.current.SetSelectedGameObject(buttonTimeTrialResultsContinue.gameObject);
			EventSystem.current.firstSelectedGameObject = buttonTimeTrialResultsContinue.gameObject;

			ConfigurationController.RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationBySceneName(SceneManager.GetActiveScene().name);
            textTimeChallengeLabel.text = string.Format(LanguageManager.Instance.GetTextValue("Time Challenge Label"), raceConfiguration.raceName);

			foreach (Transform child in scrollRectResults.content.transform)
			{
				Destroy(child.gameObject);
			}

			Transform currentPlayerNameTransform = null;
			foreach (LeaderboardEntry leaderboardEntry in entries)
			{
				GameObject go = Instantiate(racerLinePrefab);
				RacerLineUI racerLine = go.GetComponent<RacerLineUI>();
				
				go.transform.SetParent(scrollRectResults.content.transform);
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				// The row's pilot id is set from the low bits of the Steam id cast to int.
				racerLine.pilotId = (int)leaderboardEntry.steamIDUser.m_SteamID;

				racerLine.textPosition.text = leaderboardEntry.globalRank.ToString();
				racerLine.textName.text = leaderboardEntry.playerName;
				racerLine.textCar.text = "...";
				// Scores are stored as milliseconds, so 62345 is shown as 62.345 seconds.
				racerLine.textTime.text = Utils.FloatToTimeStr((float)leaderboardEntry.score / 1000f);
                go.name = "Racer Line " + leaderboardEntry.globalRank + " - " + racerLine.textName.text;

                // Each row starts with "..." as its car; the callback built by
                // UpdateTimeTrialResult replaces it with the car and avatar sprites when the
                // download succeeds.
                SteamWrapper.DownloadUGC(leaderboardEntry, UpdateTimeTrialResult(racerLine));

				if (leaderboardEntry.steamIDUser == SteamUser.GetSteamID())
				{
					racerLine.Blink();
					currentPlayerNameTransform = racerLine.transform;
				}
			}

			// Layout is forced now so the content's size and child order are final before the
			// scroll position is computed.
			Canvas.ForceUpdateCanvases();
			if (currentPlayerNameTransform != null)
			{
				CenterOnItem(currentPlayerNameTransform.GetComponent<RectTransform>());
			}
		}       
    }

    /// <summary>
    /// Scrolls so the target row sits at its proportional place in the list. For example, sibling
    /// index 5 of 20 rows gives 1 - 5/20 = 0.75, because a normalized position of 1 is the top of
    /// the list.
    /// </summary>
    public void CenterOnItem(RectTransform target)
    {
		Transform containerRectTransform = scrollRectResults.transform;
		RectTransform viewportRectTransform = scrollRectResults.viewport.GetComponent<RectTransform>();
		RectTransform contentRectTransform = scrollRectResults.content;

		timeTrialResultsCount = scrollRectResults.content.transform.childCount;

        int siblingIndex = target.GetSiblingIndex();
        float verticalPosition = 1 - ((float)siblingIndex / (float)timeTrialResultsCount);
        scrollRectResults.verticalNormalizedPosition = verticalPosition;
		foreach (Transform child in  scrollRectResults.content.transform)
		{
			print(child.name);
		}
    }

    /// <summary>
    /// Builds a download callback bound to one row. It fills the car name and avatar sprites only
    /// when the download reports success with an entry; on failure the row keeps its placeholder.
    /// </summary>
    private static Action<bool, LeaderboardEntry> UpdateTimeTrialResult(RacerLineUI racerLine)
    {
		return (bool result, LeaderboardEntry entry) => {
			if (result && entry != null)
			{
				ConfigurationController.CarConfiguration cc = ConfigurationController.instance.GetCarById(entry.selectedCarId);
				racerLine.pilotId = 0;
				racerLine.textCar.text = cc.carName;
                racerLine.imageAvatarHelmet.sprite = ConfigurationController.instance.GetAvatarHelmetById(entry.avatarHelmetId).sprite;
                racerLine.imageAvatarGoggle.sprite = ConfigurationController.instance.GetAvatarGoggleById(entry.avatarGoggleId).sprite;
                racerLine.imageAvatarMoustache.sprite = ConfigurationController.instance.GetAvatarMoustacheById(entry.avatarMoustacheId).sprite;
                racerLine.imageAvatarFace.sprite = ConfigurationController.instance.GetAvatarFaceById(entry.avatarFaceId).sprite;
            }
        };
    }

    /// <summary>
    /// Refreshes the position or points and the time of every driver that has a result, and
    /// reorders the rows by race position. Drivers without a result yet are skipped.
    /// </summary>
    public void UpdateResultsUI()
    {
        List<IRDSCarControllerAI> list = IRDSStatistics.instance.GetAllDriversList();
        foreach (IRDSCarControllerAI driver in list)
        {
            RaceResult raceResult = GameController.instance.GetRaceResult(driver);
			if (raceResult == null)
			{
				continue;
			}

			int pilotId = GameController.instance.GetPilotId(driver);
            RacerLineUI racerLine = GetRacerLineByPilotId(pilotId);

			int currPosition = raceResult.position;
            int points = raceResult.points;
			bool isChampionshipMode = playerData.raceType == PlayerData.RaceType.CHAMPIONSHIP;
			// In championship mode the first column shows points for this race instead of the
			// position.
			racerLine.textPosition.text = isChampionshipMode ? points.ToString() : currPosition.ToString();

            if (raceResult.endedRace)
            {
                racerLine.textTime.text = Utils.FloatToTimeStr(raceResult.time);
            }
            else if (!isChampionshipMode)
            {
				racerLine.textTime.text = LanguageManager.Instance.GetTextValue("Running");
			}

            // Position 1 goes to sibling index 0, so the list order follows the finishing order.
            racerLine.transform.SetSiblingIndex(currPosition - 1);
        }
        // Toggling the GridLayoutGroup off and on makes the grid lay out the rows again in their
        // new sibling order.
        panelRacers.GetComponent<GridLayoutGroup>().enabled = false;
        panelRacers.GetComponent<GridLayoutGroup>().enabled = true;
    }

    /// <summary>
    /// Fills the championship rows with this race's position, points and prize money. The prize
    /// comes from the championship table, keyed by this race's id and the driver's finishing
    /// position.
    /// </summary>
    private void UpdateResultsChampionship()
	{
		List<IRDSCarControllerAI> list = IRDSStatistics.instance.GetAllDriversList();
		ConfigurationController.RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationBySceneName(SceneManager.GetActiveScene().name);
        ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(playerData.lastPlayedEventId);
        ConfigurationController.ChampionshipConfiguration championshipConfiguration = ConfigurationController.instance.GetChampionshipConfigurationById(eventConfiguration.championshipId);

		foreach (IRDSCarControllerAI driver in list)
		{
			RaceResult raceResult = GameController.instance.GetRaceResult(driver);
			int points = raceResult.points;
			int pilotId = raceResult.pilotId;
			int currPosition = raceResult.position;
			int racePrize = championshipConfiguration.GetRacePrizeByRacePosition(raceConfiguration.id, raceResult.position);

			RacerLineChampionshipUI racerLine = GetRacerLineChampionshipByPilotId(pilotId);
            racerLine.textPosition.text = currPosition.ToString();
            racerLine.textPoints.text = points.ToString();
			racerLine.textPrize.text = Utils.GetCurrency(racePrize);

			racerLine.transform.SetSiblingIndex(currPosition - 1);
		}
		panelChampionshipRacers.GetComponent<GridLayoutGroup>().enabled = false;
		panelChampionshipRacers.GetComponent<GridLayoutGroup>().enabled = true;
	}

    public void UpdateGaugeUI(float speed, float maxSpeed, float rpm, float maxRpm)
    {
        UpdateNeedle(rpm, maxRpm, MIN_RPM_ANGLE, MAX_RPM_ANGLE, rpmNeedle);
        UpdateNeedle(speed, maxSpeed, MIN_SPEED_ANGLE, MAX_SPEED_ANGLE, speedNeedle);
    }

	/// <summary>
	/// Maps the value onto the needle's sweep, then eases the current angle toward it. For example,
	/// rpm 3000 of 6000 gives t = 0.5 and a target of -4 + 0.5 × (-171) = -89.5°. Mathf.Lerp clamps
	/// t to 0..1, so over-range values pin the needle at the end of its sweep.
	/// </summary>
	private void UpdateNeedle(float value, float maxValue, float minAngle, float maxAngle, Transform needle)
	{
		float t = value / maxValue;
		float targetAngle = Mathf.Lerp(minAngle, maxAngle, t);
		// LerpAngle takes the shortest way around the circle, and the step grows with deltaTime
		// and the needle's own speed setting.
		Vector3 v = new Vector3(0f, 0f, Mathf.LerpAngle(needle.eulerAngles.z, targetAngle, Time.deltaTime * (needle == speedNeedle ? speedNeedleSpeed : rpmNeedleSpeed)));
		needle.eulerAngles = v;
	}

	/// <summary>
	/// Zooms the minimap out as the player speeds up. The target size is the minimum zoom plus the
	/// car speed, kept within the two zoom limits: speed 30 gives 80 with the defaults, while speed
	/// 70 gives 120, which is clamped to 100.
	/// </summary>
	private void UpdateMinimap()
	{
		if (minimapCamera)
		{
			minimapCamera.orthographicSize = Mathf.Lerp(minimapCamera.orthographicSize, Mathf.Clamp(minimapMinZoom + playerCar.GetCarSpeed(), minimapMinZoom, minimapMaxZoom), Time.deltaTime);
		}
		else
		{
			Debug.LogWarning("Please Set Up the minimap Camera");
		}
	}

    /// <summary>
    /// Updates the lap number immediately, and shows the new-lap or final-lap banner after a short
    /// delay.
    /// </summary>
    public void UpdateLapUI(int lap)
    {
        txtPlayerLap.text = lap.ToString();
		StartCoroutine(ShowLapMessage(lap));
	}

    public void UpdatePositionUI(int pos)
    {
        txtPosition.text = pos.ToString();
    }

	/// <summary>
	/// Shows 0 while the countdown panel is up, so the timer does not run before START! disappears.
	/// </summary>
	private void UpdateLapTimeUI()
    {
		float currentTime = 0.0f;
        if (!panelCounter.activeInHierarchy)
        {
			currentTime = playerCar.GetCurrentLapTime();
		}

		string lapTime = Utils.FloatToTimeStr(currentTime);
		textTime.text = lapTime;
        textLapTime.text = lapTime;
    }

	/// <summary>
	/// The wrong-way coroutine is started and stopped by name so the pending fade-in can be
	/// cancelled. Killing the running tween first stops an earlier fade-in from fighting the
	/// fade-out.
	/// </summary>
	public void UpdateWrongWay(bool isWrongWay)
	{
		if (isWrongWay)
		{
			StartCoroutine("OpenWrongWayCR");
		}
		else
		{
			StopCoroutine("OpenWrongWayCR");
			panelWrongWay.GetComponent<CanvasGroup>().DOKill();
            panelWrongWay.GetComponent<CanvasGroup>().DOFade(0, 1);
        }
	}

	private void UpdateTopHud()
	{
        txtEndLap.text = LanguageManager.Instance.GetTextValue("of") + " " + IRDSStatistics.totalLaps.ToString();
    }

	/// <summary>
	/// The wrong-way warning appears only after 2 seconds of driving the wrong way. The panel is
	/// made invisible at once and then fades in over 1 second.
	/// </summary>
	private IEnumerator OpenWrongWayCR()
	{
		float time = 2f;
		CanvasGroup canvasGroup = panelWrongWay.GetComponent<CanvasGroup>();

		canvasGroup.alpha = 0;

		yield return new WaitForSeconds(time);

		canvasGroup.DOKill();
		canvasGroup.DOFade(1, 1);
	}

    private void ResetLapTime()
    {
		foreach(LapTimeUI lapTimeUI in lapTimesUI)
		{
            lapTimeUI.gameObject.SetActive(false);
		}
    }

    private IEnumerator ShowImage(GameObject go, float time)
	{
		go.gameObject.SetActive(true);

		yield return new WaitForSeconds(time);

		go.gameObject.SetActive(false);
	}

    /// <summary>
    /// After a 2 second finish banner, the end-of-race flow branches. Championships show their race
    /// results and then the standings. Online races show results first and the prize after
    /// Continue. Other races go straight to the prize.
    /// </summary>
    private IEnumerator ShowEndGameCR()
	{
		yield return new WaitForSeconds(2);
		txtFinish.gameObject.SetActive(false);

		if (playerData.raceType == PlayerData.RaceType.CHAMPIONSHIP)
		{
			UpdateResultsChampionshipStandings();
			ShowPanelResultsChampionship();
		}
		else
		{
			RaceResult raceResult = GameController.instance.GetRaceResult(playerCar);
			int playerPos = raceResult.position;

			if (playerData.raceType == PlayerData.RaceType.ONLINE)
			{
				// If results are already showing, only the Continue button needs enabling;
				// otherwise the panel is opened, which enables Continue itself.
				if (!panelResults.activeInHierarchy)
                {
                    ShowPanelResults();
                }
                else
                {
                    EnableButtonContinueResults(true);
                }

                // Continue is forced interactable and rewired so that, online, it leads to the
                // prize screen instead of leaving the room.
                buttonContinueResults.interactable = true;
				buttonContinueResults.onClick.RemoveAllListeners();
                buttonContinueResults.onClick.AddListener(() => {
                    SoundManager.PlaySFX("menu_selection");
                    panelResults.SetActive(false);
					ShowPrize(playerPos);
				});
			}
			else
			{
				ShowPrize(playerPos);
			}
		}
	}

    /// <summary>
    /// Shows this race's championship rows with their fresh data. The panel fades in, then each row
    /// fades in, one after another. Continue appears after 4 seconds on unscaled time, so the
    /// reveal also plays while the game is paused.
    /// </summary>
    private void ShowPanelResultsChampionship()
	{
		panelBackgroundOverlay.SetActive(true);

		panelChampionshipResults.SetActive(true);

		buttonContinueChampionshipResults.gameObject.SetActive(false);
        UpdateResultsChampionship();

		panelChampionshipResults.GetComponent<CanvasGroup>().alpha = 0;

		List<CanvasGroup> racersLine = new List<CanvasGroup>();

		foreach (Transform child in panelChampionshipRacers.transform)
		{
			var cg = child.GetComponent<CanvasGroup>();
			racersLine.Add(cg);
			cg.gameObject.SetActive(false);
			RacerLineChampionshipUI racerLineUI = child.GetComponent<RacerLineChampionshipUI>();

			// Rows whose pilot id is 0 blink to stand out.
			if (racerLineUI.pilotId == 0)
			{
				racerLineUI.Blink();
			}
		}

		panelChampionshipResults.GetComponent<CanvasGroup>().DOFade(1, 0.5f).OnComplete(
		() =>
		{
			Sequence sequence = DOTween.Sequence();
			// SetUpdate(true) lets the row reveal run independently of Time.timeScale.
			sequence.SetUpdate(true);
			foreach (CanvasGroup cg in racersLine)
			{
				cg.gameObject.SetActive(true);
				cg.alpha = 0;
				sequence.Append(cg.DOFade(1, 0.2f));
			}
		});

		DOVirtual.DelayedCall(4f, () =>
		{
			buttonContinueChampionshipResults.gameObject.SetActive(true);
			buttonContinueChampionshipResults.transform.localScale = Vector3.zero;
			buttonContinueChampionshipResults.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.Linear);
			EventSystem.current.SetSelectedGameObject(buttonContinueChampionshipResults.gameObject);
			EventSystem.current.firstSelectedGameObject = buttonContinueChampionshipResults.gameObject;
		}, true);
	}

	/// <summary>
	/// Turns the shared results panel into the overall standings. It relabels the columns, ranks
	/// drivers by total points, and rewires Continue so the last championship race leads to the
	/// prize and any other race returns to the event menu.
	/// </summary>
	private void UpdateResultsChampionshipStandings()
	{
		textTimeResults.text = LanguageManager.Instance.GetTextValue("Points");
		textResults.text = LanguageManager.Instance.GetTextValue("Championship Standings");

		var list = GameController.instance.raceResults.ToList();

		//Sort the list by total points descending
		list.Sort((firstPair, nextPair) => {
			// Comparing next to first sorts in descending order. For example, totals of 30, 45 and
			// 12 rank as 45, 30, 12. List.Sort is not stable, so drivers tied on points may come
			// out in either order.
			return nextPair.Value.totalPoints.CompareTo(firstPair.Value.totalPoints);
		});

		int playerPosition = 0;
		int pos = 0;
		foreach (var p in list)
		{
			int points = p.Value.totalPoints;
			int pilotId = p.Key;
			pos++;

			RacerLineUI racerLine = GetRacerLineByPilotId(pilotId);
			racerLine.textPosition.text = pos.ToString();
			racerLine.textTime.text = points.ToString();
			racerLine.name = "[" + pos + "] RacerLineUI";
			racerLine.transform.SetSiblingIndex(pos - 1);

			// The rank of the row with pilot id 0 is passed to ShowPrize when the championship
			// ends.
			if (pilotId == 0)
			{
				playerPosition = pos;
			}
		}

		buttonContinueResults.onClick.RemoveAllListeners();
		buttonContinueResults.onClick.AddListener(() => {
			SoundManager.PlaySFX("menu_selection");
			if (GameController.instance.isLastChampionshipRace)
			{
				panelResults.SetActive(false);
				ShowPrize(playerPosition);
			}
			else
			{
				SceneManager.LoadScene("MenuEvent");
			}
		});

		panelRacers.GetComponent<GridLayoutGroup>().enabled = false;
		panelRacers.GetComponent<GridLayoutGroup>().enabled = true;

		EventSystem.current.SetSelectedGameObject(buttonContinueResults.gameObject);
		EventSystem.current.firstSelectedGameObject = buttonContinueResults.gameObject;
	}

	/// <summary>
	/// Sets whether Continue can be pressed. When enabling a hidden button, it waits 3 seconds of
	/// unscaled time, then focuses the button, shows it and scales it up from zero.
	/// </summary>
	public void EnableButtonContinueResults(bool isEnable)
	{
		buttonContinueResults.interactable = isEnable;

		if (isEnable && !buttonContinueResults.gameObject.activeInHierarchy)
		{
			DOVirtual.DelayedCall(3f, () =>
            {
                EventSystem.current.SetSelectedGameObject(buttonContinueResults.gameObject);
                EventSystem.current.firstSelectedGameObject = buttonContinueResults.gameObject;
                buttonContinueResults.OnSelect(null);

                buttonContinueResults.gameObject.SetActive(true);
                buttonContinueResults.transform.localScale = Vector3.zero;
                buttonContinueResults.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.Linear);
            }, true);
        }
	}

    /// <summary>
    /// Opens the results panel with Continue hidden. It fades the panel in and then reveals the
    /// rows one at a time, 0.2 s each, so 8 rows take 1.6 s. Online, Continue stays disabled until
    /// GameController reports that the online race has finished.
    /// </summary>
    public void ShowPanelResults()
    {
        panelResults.SetActive(true);
        panelBackgroundOverlay.SetActive(true);

		buttonContinueResults.gameObject.SetActive(false);

		panelResults.GetComponent<CanvasGroup>().alpha = 0;

		List<CanvasGroup> racersLine = new List<CanvasGroup>();

		foreach (Transform child in panelRacers.transform)
		{
			var cg = child.GetComponent<CanvasGroup>();
			racersLine.Add(cg);
			cg.gameObject.SetActive(false);
			RacerLineUI racerLine = child.GetComponent<RacerLineUI>();

			if (racerLine.pilotId == 0)
			{
				racerLine.Blink();
			}
		}

		panelResults.GetComponent<CanvasGroup>().DOFade(1, 0.5f).OnComplete(
		() =>
		{
			Sequence sequence = DOTween.Sequence();
			sequence.SetUpdate(true);
			foreach (CanvasGroup cg in racersLine)
			{
				cg.gameObject.SetActive(true);
				cg.alpha = 0;
				sequence.Append(cg.DOFade(1, 0.2f));
			}
		});

		bool buttonContinueResultsInteractable = true;
		if (playerData.raceType == PlayerData.RaceType.ONLINE)
		{
            buttonContinueResultsInteractable = GameController.instance.CheckOnlineGameEnd();
        }

        EnableButtonContinueResults(buttonContinueResultsInteractable);

		// Turning the panel off and on again makes its components run their disable and enable
		// callbacks once more after the setup above.
		panelResults.SetActive(false);
		panelResults.SetActive(true);
    }

    /// <summary>
    /// Linear search over the result rows; returns the first row with a matching pilot id, or null
    /// when none matches.
    /// </summary>
    private RacerLineUI GetRacerLineByPilotId(int pilotId)
	{
		foreach (Transform child in panelRacers.transform)
		{
			RacerLineUI racerLine = child.GetComponent<RacerLineUI>();
			if(racerLine.pilotId == pilotId)
			{
				return racerLine;
			}
		}

		return null;
	}

	private RacerLineChampionshipUI GetRacerLineChampionshipByPilotId(int pilotId)
	{
		foreach (Transform child in panelChampionshipRacers.transform)
		{
			RacerLineChampionshipUI racerLine = child.GetComponent<RacerLineChampionshipUI>();
			if (racerLine.pilotId == pilotId)
			{
				return racerLine;
			}
		}

		return null;
	}

	/// <summary>
	/// Shows the end-of-race prize screen for a finishing position. Trophy panels 1 to 3 or the
	/// "other" panel are chosen by position, and everything else starts hidden or transparent. A
	/// chain of unscaled delays then reveals the parts in order, and Continue appears about 5.5
	/// seconds after the call.
	/// </summary>
	private void ShowPrize(int playerPos)
	{
		panelBackgroundOverlay.gameObject.SetActive(true);

		panelPrize.SetActive(true);
		textPrize.gameObject.SetActive(false);
		textPrizeLabel.gameObject.SetActive(false);
        textPrizePosition.gameObject.SetActive(false);
        textEndRace.gameObject.SetActive(false);
		buttonContinuePrize.gameObject.SetActive(false);
		panelPrize1.SetActive(playerPos == 1);
		panelPrize2.SetActive(playerPos == 2);
		panelPrize3.SetActive(playerPos == 3);
		panelPrizeOther.SetActive(playerPos > 3);

		// A zero-length DOFade sets the alpha immediately, so each trophy and its bar start
		// invisible before fading in.
		imagePrize1.DOFade(0, 0);
		imagePrize2.DOFade(0, 0);
		imagePrize3.DOFade(0, 0);
		imagePrize1Bar.GetComponent<CanvasGroup>().DOFade(0, 0);
		imagePrize2Bar.GetComponent<CanvasGroup>().DOFade(0, 0);
		imagePrize3Bar.GetComponent<CanvasGroup>().DOFade(0, 0);
		imagePrize1.gameObject.SetActive(false);
		imagePrize2.gameObject.SetActive(false);
		imagePrize3.gameObject.SetActive(false);

		ConfigurationController.EventConfiguration eventConfiguration = ConfigurationController.instance.GetEventConfigurationById(playerData.lastPlayedEventId);
		int prize = GameController.instance.GetPrize(playerPos);

		if (playerPos <= 3)
		{
            SoundManager.PlaySFX("FinishCheer");
			panelFireworks.SetActive(true);
		}
		else
        {
			panelFireworks.SetActive(false);
            SoundManager.PlaySFX("RaceBadResult");
        }

		// The last championship race pays the event's overall prize by position instead: position
		// 2 reads prizes[1], so the array needs an entry for each possible position.
		if (GameController.instance.isLastChampionshipRace)
		{
			prize = eventConfiguration.prizes[playerPos - 1];
		}

		textPrize.text = Utils.GetCurrency(prize);
        textEndRace.text = playerPos <= 3 ? LanguageManager.Instance.GetTextValue("Well done") : LanguageManager.Instance.GetTextValue("Better Luck Next Time");

		// Position text exists only for 3rd to 8th place. It is shown only for positions above 3,
		// because the top three places have their own trophy panels.
		switch (playerPos)
		{
			case 3:
				textPrizePosition.text = LanguageManager.Instance.GetTextValue("Third Place");
				break;
			case 4:
				textPrizePosition.text = LanguageManager.Instance.GetTextValue("Fourth Place");
				break;
			case 5:
				textPrizePosition.text = LanguageManager.Instance.GetTextValue("Fifth Place");
				break;
			case 6:
				textPrizePosition.text = LanguageManager.Instance.GetTextValue("Sixth Place");
				break;
			case 7:
				textPrizePosition.text = LanguageManager.Instance.GetTextValue("Seventh Place");
				break;
			case 8:
				textPrizePosition.text = LanguageManager.Instance.GetTextValue("Eighth Place");
				break;
		}

		// Timeline from the call: at 2 s the trophy fades in, at 2.5 s the end text appears, at 3
		// s the prize label appears, and at 4 s the amount appears. The amount is shown only for
		// championship, normal and online races. Continue appears at 5.5 s.
		DOVirtual.DelayedCall(2f, () => {
			Sequence s = DOTween.Sequence();
			SoundManager.PlaySFX("cup_cling");

			imagePrize1.gameObject.SetActive(playerPos == 1);
			imagePrize2.gameObject.SetActive(playerPos == 2);
			imagePrize3.gameObject.SetActive(playerPos == 3);
            textPrizePosition.gameObject.SetActive(playerPos > 3);

            imagePrize1.DOFade(1f, 0.5f).OnComplete(() => {
				imagePrize1Bar.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
			});

            imagePrize2.DOFade(1f, 0.5f).OnComplete(() => {
				imagePrize2Bar.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
			});

            imagePrize3.DOFade(1f, 0.5f).OnComplete(() => {
				imagePrize3Bar.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
			});

			DOVirtual.DelayedCall(0.5f, () => {
                textEndRace.gameObject.SetActive(true);
				DOVirtual.DelayedCall(0.5f, () => {
					if (playerData.raceType == PlayerData.RaceType.CHAMPIONSHIP || playerData.raceType == PlayerData.RaceType.NORMAL || 
						playerData.raceType == PlayerData.RaceType.ONLINE)
					{
						textPrizeLabel.gameObject.SetActive(true);
						DOVirtual.DelayedCall(1f, () => {
							SoundManager.PlaySFX("cash_sfx");
							textPrize.gameObject.SetActive(true);
						}, true);
					}

					DOVirtual.DelayedCall(2.5f, () => {
                        buttonContinuePrize.gameObject.SetActive(true);
                        buttonContinuePrize.transform.localScale = Vector3.zero;

						buttonContinuePrize.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.Linear);
						EventSystem.current.SetSelectedGameObject(buttonContinuePrize.gameObject);
						EventSystem.current.firstSelectedGameObject = buttonContinuePrize.gameObject;
					}, true);
				}, true);
			}, true);
		}, true);

        // These listeners are set after the delayed reveal is scheduled but long before Continue
        // becomes visible. The final championship race returns to the event menu, and online races
        // leave the room.
        if(GameController.instance.isLastChampionshipRace)
        {
            textEndRace.text = eventConfiguration.eventName;

            buttonContinuePrize.onClick.RemoveAllListeners();
            buttonContinuePrize.onClick.AddListener(() => {
                SoundManager.PlaySFX("menu_selection");
                SceneManager.LoadScene("MenuEvent");
            });
        }

		if(playerData.raceType == PlayerData.RaceType.ONLINE)
		{
			buttonContinuePrize.onClick.RemoveAllListeners();
			buttonContinuePrize.onClick.AddListener(() => {
				SoundManager.PlaySFX("menu_selection");
				PhotonNetwork.LeaveRoom();
			});
		}
	}

	public void ShakeGauges()
	{
		gauges.transform.DOShakePosition(0.5f, new Vector3(SHAKE_STRENGTH, 0, 0), SHAKE_VIBRATO, SHAKE_RANDOMNESS, false);
	}

    /// <summary>
    /// The banner is checked 0.1 s after the lap changes and is skipped for one-lap races and once
    /// the race has ended. With 3 laps, reaching lap 2 shows "new lap" and lap 3 shows "final lap",
    /// except in time trials, where lap 3 shows nothing.
    /// </summary>
    private IEnumerator ShowLapMessage(int lap)
    {
        yield return new WaitForSeconds(0.1f);
        if ((IRDSStatistics.totalLaps > 1) && (!GameController.instance.raceEnded))
        {
            if (playerData.raceType != PlayerData.RaceType.TIME_TRIAL && lap == IRDSStatistics.totalLaps)
            {
                StartCoroutine(ShowImage(finalLap, 2f));
                SoundManager.PlaySFX("FinalLap");
                Debug.Log("Final Lap");
            }
            else if (lap < IRDSStatistics.totalLaps)
            {
                StartCoroutine(ShowImage(newLap, 2f));
                SoundManager.PlaySFX("NewLap");
                Debug.Log("NewLap");
            }
        }       
    }

	/// <summary>
	/// Undoes the options hand-off: it unsubscribes, shows the race canvas again, and returns focus
	/// to the Options button. It also reloads every localized text under the canvas, including
	/// inactive ones, so the labels are refreshed after the options scene closes.
	/// </summary>
	private void OnOptionsClose()
    {
        MenuOptionsController.instance.onOptionsClose -= OnOptionsClose;
		mainCanvas.gameObject.SetActive(true);

		EventSystem.current.SetSelectedGameObject(buttonPauseOptions.gameObject);

		LocalizationText[] localizationTextArray = mainCanvas.transform.GetComponentsInChildren<LocalizationText>(true);
		foreach (LocalizationText localizationText in localizationTextArray)
		{
			localizationText.LoadText();
		}
	}

	/// <summary>
	/// Handles online countdown ticks from RPCManager. The panel is visible while counting, and the
	/// timer is shown truncated, so 4.7 is shown as "4". When the timer reaches zero, the handler
	/// unsubscribes so this runs once, and the master client ends the race for the other players.
	/// </summary>
	private void OnCountdown(float timer, bool isCounting)
    {
		panelOnlineCounter.SetActive(isCounting);
		txtOnlineCounter.text = ((int)timer).ToString();

		if (timer <= 0 && isCounting)
		{
			isCounting = false;
			RPCManager.onCountdown -= OnCountdown;

			if (PhotonNetwork.isMasterClient)
			{
				RPCManager.instance.EndRaceOtherPlayers();
			}
		}
	}

    /// <summary>
    /// The message text is updated only when showing; hiding leaves the previous text in place.
    /// </summary>
    public void ShowOnlineMessage(bool isShow, string message = "")
    {
        panelOnlineMessage.SetActive(isShow);

        if (isShow)
        {
            textOnlineMessage.text = message;
        }
    }

	/// <summary>
	/// Shows the online failure panel and hides the online countdown. Focus goes to its Continue
	/// button, which leaves the room.
	/// </summary>
	public void ShowPanelOnlineFail(bool isShow)
	{
		SoundManager.PlaySFX("RaceBadResult");
		panelOnlineCounter.SetActive(false);
		panelOnlineFail.SetActive(isShow);
		EventSystem.current.firstSelectedGameObject = buttonOnlineFailContinue.gameObject;
	}
}
