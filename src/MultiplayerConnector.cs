/*
 * Wraps Photon PUN connection and matchmaking, and republishes each PUN callback through static
 * delegates that other code subscribes to. Connect starts the server connection. Callers then use
 * JoinRoom, which looks for a random room tagged with the requested id in an SQL lobby and creates
 * one with that tag if none is found. Each Awake replaces instance, and the global PUN settings
 * are applied only while not yet connected.
 */
using UnityEngine;

public class MultiplayerConnector : Photon.PunBehaviour
{
    public string feedbackText;

    [Tooltip("The maximum number of players per room")]
    public byte maxPlayersPerRoom = 6;

    /// <summary>
    /// Overwritten by every Awake, so it refers to the most recently woken connector.
    /// </summary>
    public static MultiplayerConnector instance;
    public static OnMultiplayerEvent onConnectedToMaster;
    public static OnMultiplayerEvent onPhotonRandomJoinFailed;
    public static OnMultiplayerEvent onDisconnectedFromPhoton;
    public static OnMultiplayerEvent onJoinedRoom;
    public static OnMultiplayerEvent onLeftRoom;
    public static OnMultiplayerEvent onJoinedLobby;
    public static OnMultiplayerEvent onReceivedRoomListUpdate;
    public static OnMultiplayerEvent onPhotonMaxCccuReached;
    public static OnMultiplayerPlayerEvent onPhotonPlayerConnected;
    public static OnMultiplayerPlayerEvent onPhotonPlayerDisconnected;

    #region Private Vars
    private int roomId;
    /// <summary>
    /// Set by Connect and cleared on disconnect; it decides whether reaching the master server is
    /// reported to subscribers.
    /// </summary>
    private bool isConnecting;
    #endregion

    void Awake()
    {
        #region Singleton
        instance = this;

        if (!PhotonNetwork.connected)
        {
            PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;

            PhotonNetwork.autoJoinLobby = true;

            // Objects created by a player stay in the room when that player leaves.
            PhotonNetwork.autoCleanUpPlayerObjects = false;
            // #Critical
            // this makes sure we can use PhotonNetwork.LoadLevel() on the master client and all clients in the same room sync their level automatically
            PhotonNetwork.automaticallySyncScene = true;
        }

        #endregion
    }

    /// <summary>
    /// These are the signatures of the static events. Each event field stays null until something
    /// subscribes, which is why every raise is null-checked.
    /// </summary>
    public delegate void OnMultiplayerEvent();
    public delegate void OnMultiplayerPlayerEvent(PhotonPlayer photonPlayer);

    #region Public Methods
    public void Connect()
    {
        feedbackText = string.Empty;        
        // When the client is already connected nothing else happens here, so this call does not
        // raise onConnectedToMaster.
        isConnecting = true;

        // we check if we are connected or not, else we initiate the connection to the server.
        if (PhotonNetwork.connected)
        {
        }
        else
        {
            // #Critical, we must first and foremost connect to Photon Online Server.
            PhotonNetwork.ConnectUsingSettings(Constants.VERSION);
        }
    }

    public void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }

    public void JoinRoom(int id)
    {
        roomId = id;

        // The id goes into the custom room property "C0", which SQL lobbies expose for filtering.
        // For id 5 the filter reads "C0 = 5", so only rooms made for that same id match.
        TypedLobby typedLobby = new TypedLobby(null, LobbyType.SqlLobby);
        string sqlLobbyFilter = "C0 = " + id;

        PhotonNetwork.JoinRandomRoom(new ExitGames.Client.Photon.Hashtable() { { "C0", id } }, maxPlayersPerRoom, MatchmakingMode.RandomMatching, typedLobby, sqlLobbyFilter);
    }
    #endregion

    #region Photon.PunBehaviour CallBacks
    public override void OnConnectedToMaster()
    {
        Debug.Log("Connected to master");
        // Master connections reached while isConnecting is false are logged but not forwarded to
        // subscribers.
        if (isConnecting)
        {
            Debug.Log("OnConnectedToMaster() was called by PUN.");
            if (onConnectedToMaster != null)
            {
                onConnectedToMaster();
            }
        }
    }

    /// <summary>
    /// This method is called by PUN when joining a random room failed; a new room is created for the requested id.
    /// </summary>
    /// <param name="codeAndMsg">First value is an int (error code) and string (debug message).</param>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        // The new room carries the same "C0" value that JoinRoom searched for and lists it for the
        // lobby, so later JoinRoom calls with that id can find it through the SQL filter.
        RoomOptions roomOptions = new RoomOptions()
        {
            MaxPlayers = maxPlayersPerRoom,
            CustomRoomProperties = new ExitGames.Client.Photon.Hashtable() { { "C0", roomId } },
            CustomRoomPropertiesForLobby = new string[] { "C0" },
            IsVisible = true,
            IsOpen = true
        };
        
        TypedLobby typedLobby = new TypedLobby(null, LobbyType.SqlLobby);
        PhotonNetwork.CreateRoom(null, roomOptions, typedLobby);
        
        // Subscribers are notified once the create request is issued, not once the room exists;
        // OnJoinedRoom follows when creation succeeds.
        if (onPhotonRandomJoinFailed != null)
        {
            onPhotonRandomJoinFailed();
        }
    }

    public override void OnDisconnectedFromPhoton()
    {
        
        Debug.LogError("Disconnected");
        // Clearing the flag means a later master connection is not reported until Connect is
        // called again.
        isConnecting = false;
        
        if (onDisconnectedFromPhoton != null)
        {
            onDisconnectedFromPhoton();
        }
    }
    
    public override void OnJoinedRoom()
    {
        Debug.Log("OnJoinedRoom() called by PUN. ");
        if (onJoinedRoom != null)
        {
            onJoinedRoom();
        }
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        Debug.Log("OnPhotonPlayerConnected() called by PUN. " + newPlayer.ID);
        if (onPhotonPlayerConnected != null)
        {
            onPhotonPlayerConnected(newPlayer);
        }
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        // At the moment this can be used to find out if any player has left the game room.
        Debug.Log("OnPhotonPlayerDisconnected() called by PUN. " + otherPlayer.ID);
         
        if (onPhotonPlayerDisconnected != null)
        {
            onPhotonPlayerDisconnected(otherPlayer);
        }
    }

    /// <summary>
    /// Does a linear search of the current room's player list and returns null when no player has
    /// that id.
    /// </summary>
    public PhotonPlayer GetPhotonPlayerById(int pilotId)
    {
        PhotonPlayer[] photonPlayers = PhotonNetwork.playerList;
        foreach(PhotonPlayer photonPlayer in photonPlayers)
        {
            if(photonPlayer.ID == pilotId)
            {
                return photonPlayer;
            }
        }
        
        return null;
    }

    public override void OnLeftRoom()
    {
        Debug.Log("OnLeftRoom() called by PUN. ");
        if (onLeftRoom != null)
        {
            onLeftRoom();
        }
    }
    
    public override void OnJoinedLobby()
    {
        Debug.Log("OnJoinedLobby() called by PUN. ");
        if (onJoinedLobby != null)
        {
            onJoinedLobby();
        }
    }

    public override void OnReceivedRoomListUpdate()
    {
        Debug.Log("OnReceivedRoomListUpdate() called by PUN. ");
        if (onReceivedRoomListUpdate != null)
        {
            onReceivedRoomListUpdate();
        }
    }

    public override void OnPhotonMaxCccuReached()
    {
        Debug.Log("OnPhotonMaxCccuReached() called by PUN. ");
        if(onPhotonMaxCccuReached != null)
        {
            onPhotonMaxCccuReached();
        }
    }
    #endregion
}
