// Stand-in for Photon PUN's data types: players, rooms, room options, lobbies, RPC targets and the enums the
// scripts pass around. The rooms live in the in-process server kept by PhotonNetwork.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

/// <summary>Marks a method that PhotonView.RPC can call by name.</summary>
[System.AttributeUsage(System.AttributeTargets.Method)]
public class PunRPC : System.Attribute { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
public enum PhotonLogLevel { ErrorsOnly, Informational, Full }
public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }
public enum MatchmakingMode : byte { FillRoom = 0, SerialMatching = 1, RandomMatching = 2 }
public enum DisconnectCause
{
	DisconnectByServerUserLimit, ExceptionOnConnect, DisconnectByServerTimeout, DisconnectByServerLogic, Exception,
	InvalidAuthentication, MaxCcuReached, InvalidRegion, SecurityExceptionOnConnect, DisconnectByClientTimeout,
	InternalReceiveException, AuthenticationTicketExpired
}

public class TypedLobby
{
	public string Name;
	public LobbyType Type;
	public TypedLobby() { Name = string.Empty; Type = LobbyType.Default; }
	public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }
}

public class RoomOptions
{
	public byte MaxPlayers;
	public bool IsOpen = true;
	public bool IsVisible = true;
	public Hashtable CustomRoomProperties;
	public string[] CustomRoomPropertiesForLobby = new string[0];
	public bool CleanupCacheOnLeave = PhotonNetwork.autoCleanUpPlayerObjects;
}

/// <summary>Sender and send time of an RPC, passed to a [PunRPC] method whose last parameter takes it.</summary>
public struct PhotonMessageInfo
{
	readonly double time;
	public readonly PhotonPlayer sender;
	public readonly PhotonView photonView;
	public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view) { sender = player; time = timestamp; photonView = view; }
	public double timestamp => time;
	public override string ToString() => "[PhotonMessageInfo: Sender='" + sender + "' Time=" + timestamp + "]";
}

public class PhotonPlayer
{
	internal int actorID;
	internal bool mirrorsLocal;	// a player added by PhotonHost.AddRoom takes the local player's property values on join
	public readonly bool isLocal;
	public string NickName { get; set; } = string.Empty;
	public Hashtable customProperties { get; internal set; } = new Hashtable();

	public PhotonPlayer(bool isLocal, int actorID, string name) { this.isLocal = isLocal; this.actorID = actorID; NickName = name ?? string.Empty; }

	public int ID => actorID;
	public string name { get => NickName; set => NickName = value; }

	/// <summary>Merges the given properties (a null value removes its key) and tells every script.</summary>
	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null) return;
		Merge(customProperties, propertiesToSet);
		PhotonNetwork.Callback("OnPhotonPlayerPropertiesChanged", new object[] { this, propertiesToSet.Clone() });
	}

	internal static void Merge(Hashtable target, Hashtable changes)
	{
		foreach (var pair in changes)
		{
			if (pair.Value == null) target.Remove(pair.Key);
			else target[pair.Key] = pair.Value;
		}
	}

	/// <summary>The player with that actor ID in the current room, or null.</summary>
	public static PhotonPlayer Find(int ID) => PhotonNetwork.room?.players.FirstOrDefault(p => p.actorID == ID);

	public override string ToString() => string.IsNullOrEmpty(NickName) ? "#" + ID.ToString("00") : "#" + ID.ToString("00") + " '" + NickName + "'";
}

/// <summary>A room as the lobby lists it: only the custom properties named for the lobby are included.</summary>
public class RoomInfo
{
	protected string nameField;
	protected bool openField = true, visibleField = true;
	protected int maxPlayersField;
	protected Hashtable customPropertiesField = new Hashtable();
	int listedCount;

	internal RoomInfo() { }
	internal RoomInfo(Room room)
	{
		nameField = room.name; openField = room.open; visibleField = room.visible; maxPlayersField = room.maxPlayers;
		listedCount = room.playerCount;
		foreach (string key in room.propertiesListedInLobby)
			if (room.customProperties.ContainsKey(key)) customPropertiesField[key] = room.customProperties[key];
	}

	public string name => nameField;
	public bool open => openField;
	public bool visible => visibleField;
	public int maxPlayers => maxPlayersField;
	public int playerCount => CountPlayers();
	public Hashtable customProperties => customPropertiesField;
	internal virtual int CountPlayers() => listedCount;
	public override string ToString() => "Room: '" + name + "' " + (visible ? "visible" : "hidden") + "," + (open ? "open" : "closed") + " " + maxPlayers + " players.";
}

/// <summary>A room of the in-process server; PhotonNetwork.room is the one this client is in.</summary>
public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal readonly List<PhotonNetwork.RpcCall> bufferedRpcs = new List<PhotonNetwork.RpcCall>();
	internal int masterClientId, lastActorId;
	internal bool cleanupCacheOnLeave;
	public string[] propertiesListedInLobby { get; internal set; } = new string[0];

	internal Room(string name, RoomOptions options)
	{
		nameField = name;
		options = options ?? new RoomOptions();
		maxPlayersField = options.MaxPlayers;
		openField = options.IsOpen;
		visibleField = options.IsVisible;
		cleanupCacheOnLeave = options.CleanupCacheOnLeave;
		if (options.CustomRoomProperties != null) PhotonPlayer.Merge(customPropertiesField, options.CustomRoomProperties);
		propertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
	}

	public new bool open { get => openField; set { if (openField == value) return; openField = value; PhotonNetwork.RoomListChanged(); } }
	public new bool visible { get => visibleField; set { if (visibleField == value) return; visibleField = value; PhotonNetwork.RoomListChanged(); } }
	public new int maxPlayers { get => maxPlayersField; set { maxPlayersField = value; PhotonNetwork.RoomListChanged(); } }
	internal override int CountPlayers() => players.Count;

	/// <summary>Merges the given properties (a null value removes its key) and tells every script.</summary>
	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null) return;
		PhotonPlayer.Merge(customPropertiesField, propertiesToSet);
		PhotonNetwork.RoomListChanged();
		if (PhotonNetwork.room == this)
			PhotonNetwork.Callback("OnPhotonCustomRoomPropertiesChanged", propertiesToSet.Clone());
	}

	internal bool HasSpace => maxPlayersField == 0 || players.Count < maxPlayersField;
}
