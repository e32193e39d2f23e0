/*
 * Sends and receives the Photon RPCs that keep an online race in step: a shared countdown, ready
 * counting, car spawning, race start and end, and finish results. StartRace waits until ready
 * messages from every room player have arrived, spawns a car for each player on all clients, and a
 * second later starts the game. Countdown RPCs carry the sender's PhotonNetwork.time so that
 * receivers can subtract the time spent in transit.
 */
using UnityEngine;
using System.Collections;

public class RPCManager : Photon.MonoBehaviour
{
    public static RPCManager instance;
    private float countdownTimer;
    public bool countdownStarted;
    private int playersInRace;
    /// <summary>
    /// Raised every frame of a running countdown with the remaining seconds and true. It is also
    /// raised once with the given timer and false when a stop request arrives.
    /// </summary>
    public delegate void OnCountdown(float time, bool started);
    public static OnCountdown onCountdown;

    void Awake()
    {
        instance = this;
    }

    #region RPCs
    public void StartRPC(string rpcName, object[] parameters = null)
    {
        // The default target is AllBuffered, so the call also runs on the sender and is replayed
        // for players who join later.
        photonView.RPC(rpcName, PhotonTargets.AllBuffered, parameters);
    }

    public void StartRPC(string rpcName, PhotonTargets photonTargets, object[] parameters = null)
    {
        photonView.RPC(rpcName, photonTargets, parameters);
    }
    #endregion

    #region Countdown
    public void StopCountDown()
    {
        countdownStarted = false;
        StopCoroutine("CountdownCR");
    }

    public void StartCountdown(float timer, bool startCountdown)
    {
        StartRPC("StartCountdownRPC", PhotonTargets.AllBufferedViaServer, new object[] { timer, startCountdown, PhotonNetwork.time });
    }

    [PunRPC]
    void StartCountdownRPC(float timer, bool startCountdown, double countdownTimerStart)
    {
        // A start request that arrives while a countdown is running is ignored, so repeated starts
        // do not restart it.
        if (startCountdown && !countdownStarted)
        {
            countdownTimer = timer;
            countdownStarted = true;

            // Compensates for transit delay: a 30-second timer sent at network time 100.0 and
            // received at 100.4 starts at 29.6.
            countdownTimer -= (float)(PhotonNetwork.time - countdownTimerStart);

            StartCoroutine("CountdownCR");
        }
        else if(!startCountdown)
        {
            countdownStarted = false;
            StopCoroutine("CountdownCR");

            // reset for next start
            if(onCountdown != null)
            {
                onCountdown(timer, false);
            }
        }
    }
    #endregion

    #region Start Countdown
    public void StartRaceCountdown()
    {
        // tell all players in room to start. All players need to be in room before
        instance.StartRPC("StartRaceCountdownRPC", PhotonTargets.AllBufferedViaServer, new object[] { PhotonNetwork.time });
    }

    [PunRPC]
    void StartRaceCountdownRPC(double countdownTimerStart)
    {
        // The race countdown is fixed at 5 seconds, shortened by the time the RPC spent in
        // transit.
        float raceCountdown = 5f;
        raceCountdown -= (float)(PhotonNetwork.time - countdownTimerStart);

        StartCoroutine(InterfaceController.instance.StartCounterCR(raceCountdown));
    }
    #endregion

    IEnumerator CountdownCR()
    {
        // The loop checks before it decrements, so subscribers get one final value below zero
        // before it ends; for example, 0.01 minus a 0.016 frame gives -0.006.
        while (countdownTimer >= 0)
        {
            yield return new WaitForEndOfFrame();
            countdownTimer -= Time.deltaTime;

            if (onCountdown != null)
            {
                onCountdown(countdownTimer, true);                
            }
        }
    }

    #region Race
    public void SpawnCar(string playerName, int carId, int colorId, int avatarHelmetId, int upgradeLevel, PhotonPlayer photonPlayer, int viewId)
    {
        StartRPC("SpawnCarRPC", new object[] { playerName, viewId, carId, colorId, avatarHelmetId, upgradeLevel, photonPlayer });
    }

    [PunRPC]
    void SpawnCarRPC(string playerName, int viewId, int carId, int colorId, int avatarHelmetId, int upgradeLevel, PhotonPlayer photonPlayer)
    {
        ConfigurationController.CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById(carId);

        // Every client runs this for every car. Only the car whose player id matches the local
        // player's is marked as its own.
        bool isMine = photonPlayer.ID == PhotonNetwork.player.ID;
        IRDSCarControllerAI playerCar = GameController.instance.AddNewPlayerCar(carConfiguration.ingamePrefab, playerName, isMine);
        if (isMine)
        {
            GameController.instance.playerCar = playerCar;
        }
        
        PhotonView[] photonViews = playerCar.GetComponentsInChildren<PhotonView>();
        // All clients receive the same view id chosen by the caller, so the first PhotonView in
        // this car's hierarchy has a matching id everywhere.
        photonViews[0].viewID = viewId;

        ConfigurationController.CarConfigurationUpgrade carUpgrade = carConfiguration.GetCarUpgrade(upgradeLevel);
        GameController.instance.SetDriveTrain(playerCar, carConfiguration.classType, carUpgrade);
        GameController.instance.StartCoroutine(GameController.instance.SetCarSound(playerCar));
        GameController.instance.ConfigurePlayerCar(carId, playerCar, avatarHelmetId, colorId, isMine);
        InterfaceController.instance.SetPlayerName(playerCar, playerName, colorId);
        playerCar.isNetworkCar = true;

        // Input components are enabled only on the local player's car; the other cars keep them
        // off.
        playerCar.GetComponent<IRDSCarControllInput>().carPilot = isMine;
        playerCar.GetComponent<IRDSPlayerControlsRewired>().enabled = isMine;
        playerCar.GetComponent<IRDSPlayerControls>().enabled = isMine;

        playerCar.GetComponent<CarController>().id = photonPlayer.ID;
        if(isMine)
        {
            playerCar.GetComponent<PhotonView>().TransferOwnership(photonPlayer);
        }
    }

    public void StartRace()
    {
        StartCoroutine(StartRaceCR());
    }

    public IEnumerator StartRaceCR()
    {
        // playersInRace grows by one for each SendPlayerReadyRPC received here, and spawning waits
        // until it reaches the room's player count.
        while (playersInRace < PhotonNetwork.room.playerCount)
        {
            yield return null;
        }

        foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
        {
            // Each player must have set these four custom properties as ints, because the casts
            // unbox them.
            int carId = (int)photonPlayer.customProperties["carId"];
            int colorId = (int)photonPlayer.customProperties["carColorId"];
            int avatarHelmetId = (int)photonPlayer.customProperties["avatarHelmetId"];
            int upgradeLevel = (int)photonPlayer.customProperties["upgradeLevel"];

            // View ids are allocated on this client and passed in the RPC, rather than allocated
            // by each receiver.
            int viewId = PhotonNetwork.AllocateViewID();

            SpawnCar(photonPlayer.name, carId, colorId, avatarHelmetId, upgradeLevel, photonPlayer, viewId);
        }

        yield return new WaitForSeconds(1);

        StartRPC("StartRaceRPC");
    }

    [PunRPC]
    void StartRaceRPC()
    {
        GameController.instance.StartCoroutine(GameController.instance.StartGameCR());        
    }

    public void EndRaceOtherPlayers()
    {
        // Sent to All without buffering, so only players currently in the room end their race.
        StartRPC("EndRaceOtherPlayersRPC", PhotonTargets.All, new object[0]);
    }

    [PunRPC]
    void EndRaceOtherPlayersRPC()
    {
        // A local player whose car has finished gets the normal ending; a player still racing gets
        // the incomplete online ending.
        if (GameController.instance.playerCar.GetEndRace())
        {
            GameController.instance.EndRace();
        }
        else
        {
            GameController.instance.EndRaceOnlineNotComplete();
        }

        StopCountDown();
    }

    public void SendPlayerReady()
    {
        StartRPC("SendPlayerReadyRPC", PhotonTargets.All);
    }

    [PunRPC]
    void SendPlayerReadyRPC()
    {
        playersInRace++;
        
        print("SendPlayerReadyRPC: " + playersInRace);
    }
    #endregion

    public void StartRaceLobby()
    {
        StartRPC("StartRaceLobbyRPC");
    }

    [PunRPC]
    void StartRaceLobbyRPC()
    {
        OnlineMenuController.instance.StartRace();
    }

    #region TOP 3 RESULTS
    public void SendPlayerEndRace(int playerId, float totalTime)
    {
        StartRPC("SendPlayerEndRaceRPC", new object[] { playerId, totalTime });
    }

    [PunRPC]
    void SendPlayerEndRaceRPC(int playerId, float totalTime)
    {
        GameController.instance.UpdatePlayerResult(playerId, totalTime);
    }
    #endregion
}
