// Stand-in for Photon PUN's PhotonNetwork: the client's connection, lobby, matchmaking, rooms, players, view IDs
// and RPCs, against an in-process game server (this client plus the remote players PhotonHost adds). Server
// replies and PUN's callbacks arrive from Engine.AfterUpdate, a frame after the request, and are sent to every
// MonoBehaviour on an active object that has a method of the callback's name, as PUN does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PhotonNetwork
{
	public const int MAX_VIEW_IDS = 1000;

	enum State { Disconnected, Connecting, Authenticating, JoiningLobby, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting }

	internal class RpcCall
	{
		public int viewID;
		public string method;
		public object[] args;
		public PhotonPlayer sender;
		public double time;
	}

	static State state;
	static bool lobby;
	static Room current;
	static int nextRoomName;
	static float epoch = -1;
	static bool roomListUpdatePending;
	static readonly List<Room> rooms = new List<Room>();
	static readonly List<(int due, Action action)> queue = new List<(int, Action)>();
	static readonly SortedDictionary<int, PhotonView> views = new SortedDictionary<int, PhotonView>();
	static readonly List<RpcCall> undelivered = new List<RpcCall>();
	static readonly HashSet<int> allocatedViewIds = new HashSet<int>();
	static readonly Dictionary<(Type, string), MethodInfo> callbackMethods = new Dictionary<(Type, string), MethodInfo>();

	public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;
	public static bool autoJoinLobby = true;
	public static bool automaticallySyncScene;
	public static bool autoCleanUpPlayerObjects = true;
	public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, -1, string.Empty);

	static PhotonNetwork()
	{
		Engine.AfterUpdate += Pump;
		Engine.OnReset += Reset;
	}

	static void Reset()
	{
		state = State.Disconnected; lobby = false; current = null; nextRoomName = 0; epoch = -1;
		roomListUpdatePending = false;
		rooms.Clear(); queue.Clear(); views.Clear(); undelivered.Clear(); allocatedViewIds.Clear();
		logLevel = PhotonLogLevel.ErrorsOnly; autoJoinLobby = true; automaticallySyncScene = false; autoCleanUpPlayerObjects = true;
		player = new PhotonPlayer(true, -1, string.Empty);
	}

	// ---- state ----
	public static bool connected => state != State.Disconnected && state != State.Connecting && state != State.Disconnecting;
	public static bool insideLobby => lobby;
	public static bool inRoom => state == State.Joined;
	public static Room room => inRoom ? current : null;
	public static bool isMasterClient => inRoom && current.masterClientId == player.ID;
	public static PhotonPlayer[] playerList => inRoom ? current.players.OrderBy(p => p.ID).ToArray() : new[] { player };
	public static string playerName { get => player.NickName; set => player.NickName = value ?? string.Empty; }

	/// <summary>The server's clock in seconds (millisecond steps), shared by every client; counted from the first connect.</summary>
	public static double time => epoch < 0 ? 0 : Math.Floor((Time.unscaledTime - epoch) * 1000.0 + 0.5) / 1000.0;

	// ---- connection ----
	public static bool ConnectUsingSettings(string version)
	{
		if (state != State.Disconnected)
		{
			Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
			return false;
		}
		state = State.Connecting;
		Later(1, () =>
		{
			if (epoch < 0) epoch = Time.unscaledTime;
			state = State.Authenticating;
			Broadcast("OnConnectedToPhoton");
			Later(1, ArriveOnMaster);
		});
		return true;
	}

	/// <summary>On the master server: joins the default lobby when autoJoinLobby is set (OnJoinedLobby then the room
	/// list), else OnConnectedToMaster. PUN calls OnConnectedToMaster only when it does not join the lobby.</summary>
	static void ArriveOnMaster()
	{
		if (!autoJoinLobby)
		{
			state = State.ConnectedToMaster;
			Broadcast("OnConnectedToMaster");
			return;
		}
		state = State.JoiningLobby;
		Later(1, () =>
		{
			state = State.JoinedLobby;
			lobby = true;
			Broadcast("OnJoinedLobby");
			Broadcast("OnReceivedRoomListUpdate");
		});
	}

	public static void Disconnect()
	{
		if (state == State.Disconnected || state == State.Disconnecting) return;
		LeaveServerRoom();
		DropPending();
		state = State.Disconnecting;
		Later(1, () =>
		{
			state = State.Disconnected;
			Broadcast("OnDisconnectedFromPhoton");
		});
	}

	/// <summary>The connection drops (PhotonHost.Disconnect): OnConnectionFail(cause), then OnDisconnectedFromPhoton.</summary>
	internal static void LoseConnection(DisconnectCause cause)
	{
		if (state == State.Disconnected || state == State.Disconnecting)
		{
			Debug.LogError("PhotonHost.Disconnect: this client is not connected.");
			return;
		}
		LeaveServerRoom();
		DropPending();
		state = State.Disconnected;
		Later(1, () =>
		{
			Broadcast("OnConnectionFail", cause);
			Broadcast("OnDisconnectedFromPhoton");
		});
	}

	/// <summary>Replies that were on their way are lost with the connection.</summary>
	static void DropPending()
	{
		queue.Clear();
		lobby = false;
		roomListUpdatePending = false;
	}

	// ---- lobby and matchmaking ----
	public static RoomInfo[] GetRoomList() => lobby ? ListedRooms().Select(r => new RoomInfo(r)).ToArray() : new RoomInfo[0];

	static IEnumerable<Room> ListedRooms() => rooms.Where(r => r.visible && r.playerCount > 0);

	internal static void RoomListChanged()
	{
		if (!lobby || roomListUpdatePending) return;
		roomListUpdatePending = true;
		Later(1, () =>
		{
			roomListUpdatePending = false;
			if (lobby) Broadcast("OnReceivedRoomListUpdate");
		});
	}

	static bool OnMaster(string operation)
	{
		if (state == State.ConnectedToMaster || state == State.JoinedLobby) return true;
		Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
		return false;
	}

	/// <summary>Joins an open, visible room with space whose lobby-listed properties hold every expected pair (and
	/// whose size is expectedMaxPlayers unless 0); else OnPhotonRandomJoinFailed. Rooms live in one default lobby:
	/// a lobby without a name is the default one, where SQL filters do not apply, so sqlLobbyFilter is not read.</summary>
	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
	{
		if (!OnMaster("JoinRandomRoom")) return false;
		State back = state;
		state = State.Joining;
		Later(1, () =>
		{
			List<Room> found = ListedRooms().Where(r => r.open && r.HasSpace
				&& (expectedMaxPlayers == 0 || r.maxPlayers == expectedMaxPlayers)
				&& Matches(r, expectedCustomRoomProperties)).ToList();
			if (found.Count == 0)
			{
				state = back;
				Broadcast("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" });
				return;
			}
			Room chosen = matchingType == MatchmakingMode.RandomMatching ? found[UnityEngine.Random.Range(0, found.Count)] : found[0];
			EnterRoom(chosen, false);
		});
		return true;
	}

	static bool Matches(Room r, Hashtable expected)
	{
		if (expected == null) return true;
		foreach (var pair in expected)
			if (!(pair.Key is string key) || !r.propertiesListedInLobby.Contains(key) || !Equals(r.customProperties[key], pair.Value)) return false;
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
	{
		if (!OnMaster("CreateRoom")) return false;
		State back = state;
		state = State.Joining;
		Later(1, () =>
		{
			string name = string.IsNullOrEmpty(roomName) ? NewRoomName() : roomName;
			if (rooms.Any(r => r.name == name))
			{
				state = back;
				Broadcast("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
				return;
			}
			var created = new Room(name, roomOptions);
			rooms.Add(created);
			EnterRoom(created, true);
		});
		return true;
	}

	internal static string NewRoomName() => "room-" + (++nextRoomName).ToString("0000", CultureInfo.InvariantCulture);

	internal static void AddServerRoom(Room r)
	{
		rooms.Add(r);
		RoomListChanged();
	}

	/// <summary>This client becomes an actor of the room: it leaves the lobby, gets the next actor number, is master
	/// of a room it created, and receives the room's buffered RPCs after OnJoinedRoom.</summary>
	static void EnterRoom(Room r, bool created)
	{
		lobby = false;
		current = r;
		player.actorID = ++r.lastActorId;
		r.players.Add(player);
		if (created || !r.players.Any(p => p.ID == r.masterClientId)) r.masterClientId = player.ID;
		foreach (PhotonPlayer p in r.players)
			if (p.mirrorsLocal) { p.mirrorsLocal = false; PhotonPlayer.Merge(p.customProperties, player.customProperties); }
		state = State.Joined;
		if (created) Broadcast("OnCreatedRoom");
		Broadcast("OnJoinedRoom");
		foreach (RpcCall call in r.bufferedRpcs.ToArray()) Receive(call);
	}

	public static bool LeaveRoom()
	{
		if (!inRoom)
		{
			Debug.LogWarning("PhotonNetwork.LeaveRoom() failed: this client is not in a room.");
			return false;
		}
		LeaveServerRoom();
		state = State.Leaving;
		Later(1, () =>
		{
			state = State.Authenticating;
			Broadcast("OnLeftRoom");
			Later(1, ArriveOnMaster);
		});
		return true;
	}

	/// <summary>Takes this client out of its room on the server (master passes to the lowest remaining actor; an
	/// empty room closes) and clears what the client kept for the room.</summary>
	static void LeaveServerRoom()
	{
		if (current == null) return;
		Room r = current;
		RemoveFromRoom(r, player);
		current = null;
		player.actorID = -1;
		undelivered.Clear();
		allocatedViewIds.Clear();
	}

	internal static void RemoveFromRoom(Room r, PhotonPlayer p)
	{
		r.players.Remove(p);
		if (r.cleanupCacheOnLeave) r.bufferedRpcs.RemoveAll(c => c.sender == p);
		if (r.players.Count == 0) rooms.Remove(r);
		else if (r.masterClientId == p.ID) r.masterClientId = r.players.Min(x => x.ID);
		RoomListChanged();
	}

	// ---- players ----
	public static void SetPlayerCustomProperties(Hashtable customProperties)
	{
		if (customProperties == null)
		{
			customProperties = new Hashtable();
			foreach (object key in player.customProperties.Keys) customProperties[key] = null;
		}
		player.SetCustomProperties(customProperties);
	}

	/// <summary>A remote player joins this client's room (PhotonHost.RemoteJoin).</summary>
	internal static void RemoteEnter(PhotonPlayer p)
	{
		Room r = current;
		p.actorID = ++r.lastActorId;
		r.players.Add(p);
		RoomListChanged();
		Broadcast("OnPhotonPlayerConnected", p);
	}

	/// <summary>A remote player leaves this client's room (PhotonHost.RemoteLeave): the master switches first when it
	/// was the master, then OnPhotonPlayerDisconnected. Views it owned are controlled by the master (PhotonView.isMine).</summary>
	internal static void RemoteExit(PhotonPlayer p)
	{
		Room r = current;
		int master = r.masterClientId;
		RemoveFromRoom(r, p);
		if (master != r.masterClientId) Broadcast("OnMasterClientSwitched", PhotonPlayer.Find(r.masterClientId));
		Broadcast("OnPhotonPlayerDisconnected", p);
	}

	// ---- scenes and views ----
	/// <summary>Loads the scene; the master client of a synced room also records it in the room property "curScn".</summary>
	public static void LoadLevel(string levelName)
	{
		if (automaticallySyncScene && isMasterClient) room.SetCustomProperties(new Hashtable { { "curScn", levelName } });
		SceneManager.LoadScene(levelName);
	}

	/// <summary>A view ID owned by this client: actor number * 1000 + the lowest free sub-ID.</summary>
	public static int AllocateViewID()
	{
		if (!inRoom)
		{
			Debug.LogError("AllocateViewID() failed: this client is in no room and has no actor number.");
			return 0;
		}
		for (int sub = 1; sub < MAX_VIEW_IDS; sub++)
		{
			int id = player.ID * MAX_VIEW_IDS + sub;
			if (allocatedViewIds.Contains(id) || GetView(id) != null) continue;
			allocatedViewIds.Add(id);
			return id;
		}
		Debug.LogError("AllocateViewID() failed: all " + (MAX_VIEW_IDS - 1) + " view IDs of player " + player.ID + " are in use.");
		return 0;
	}

	internal static PhotonView GetView(int viewID)
	{
		if (!views.TryGetValue(viewID, out PhotonView v)) return null;
		if (v == null) { views.Remove(viewID); return null; }
		return v;
	}

	internal static IEnumerable<PhotonView> AllViews() => views.Values.Where(v => v != null).ToArray();

	internal static void RegisterView(PhotonView view)
	{
		PhotonView old = GetView(view.viewID);
		if (old == view) return;
		if (old != null) Debug.LogError("PhotonView ID duplicate found: " + view.viewID + ". New: " + view.name + " old: " + old.name + ". The new view replaces the old one.");
		views[view.viewID] = view;
		if (undelivered.Any(c => c.viewID == view.viewID)) Later(0, DeliverUndelivered);
	}

	internal static void UnregisterView(PhotonView view, int viewID)
	{
		if (views.TryGetValue(viewID, out PhotonView v) && ReferenceEquals(v, view)) views.Remove(viewID);
	}

	// ---- RPCs ----
	internal static void Rpc(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
	{
		if (!connected)
		{
			Debug.LogError("Cannot send messages when not connected. Call of \"" + methodName + "\" is dropped.");
			return;
		}
		if (!inRoom)
		{
			Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is dropped.");
			return;
		}
		if (view.viewID == 0)
		{
			Debug.LogError("Illegal view ID:" + view.viewID + " method: " + methodName + " GO:" + view.name);
			return;
		}
		var call = new RpcCall { viewID = view.viewID, method = methodName, args = parameters ?? new object[0], sender = player, time = time };
		if (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered || target == PhotonTargets.AllBufferedViaServer)
			current.bufferedRpcs.Add(call);
		switch (target)
		{
			case PhotonTargets.All:
			case PhotonTargets.AllBuffered:
				Execute(view, call);
				break;
			case PhotonTargets.MasterClient:
				if (isMasterClient) Execute(view, call);
				break;
			case PhotonTargets.AllViaServer:
			case PhotonTargets.AllBufferedViaServer:
				Room sentIn = current;
				Later(1, () => { if (room == sentIn) Receive(call); });
				break;
		}
	}

	/// <summary>An RPC that reaches this client: run on the view with its ID, or kept until a view with that ID
	/// registers (as PUN holds messages while a level loads) for as long as this client stays in the room.</summary>
	internal static void Receive(RpcCall call)
	{
		PhotonView view = GetView(call.viewID);
		if (view != null) Execute(view, call);
		else undelivered.Add(call);
	}

	static void DeliverUndelivered()
	{
		foreach (RpcCall call in undelivered.ToArray())
		{
			PhotonView view = GetView(call.viewID);
			if (view == null || !undelivered.Remove(call)) continue;
			Execute(view, call);
		}
	}

	/// <summary>Calls every [PunRPC] method of that name whose parameters take the arguments, on every
	/// MonoBehaviour of the view's object; a last PhotonMessageInfo parameter gets sender and send time.</summary>
	internal static void Execute(PhotonView view, RpcCall call)
	{
		bool found = false;
		foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>())
		{
			foreach (MethodInfo m in RpcMethods(mb.GetType(), call.method))
			{
				object[] args = Fit(m.GetParameters(), call.args, new PhotonMessageInfo(call.sender, call.time, view));
				if (args == null) continue;
				found = true;
				try { m.Invoke(mb, args); }
				catch (TargetInvocationException e) { Engine.Exception(e.InnerException); }
				break;
			}
		}
		if (!found)
			Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + call.method + "\" marked with [PunRPC] that takes the arguments (" +
				string.Join(", ", call.args.Select(a => a == null ? "null" : a.GetType().Name)) + ").");
	}

	internal static IEnumerable<MethodInfo> RpcMethods(Type type, string name)
	{
		for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == name && m.IsDefined(typeof(PunRPC), true)) yield return m;
	}

	static object[] Fit(ParameterInfo[] ps, object[] given, PhotonMessageInfo info)
	{
		int n = ps.Length;
		bool withInfo = n > 0 && ps[n - 1].ParameterType == typeof(PhotonMessageInfo) && given.Length == n - 1;
		if (given.Length != (withInfo ? n - 1 : n)) return null;
		var args = new object[n];
		for (int i = 0; i < given.Length; i++)
		{
			Type pt = ps[i].ParameterType;
			if (given[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(given[i])) return null;
			args[i] = given[i];
		}
		if (withInfo) args[n - 1] = info;
		return args;
	}

	// ---- the queue and the callbacks ----
	internal static void Later(int frames, Action action)
	{
		queue.Add((Time.frameCount + frames, action));
	}

	/// <summary>PUN's callbacks for a change this client made itself (properties): delivered from the update hook.</summary>
	internal static void Callback(string method, object arg) => Later(0, () => Broadcast(method, arg));

	static void Pump()
	{
		int frame = Time.frameCount;
		for (int i = 0; i < queue.Count;)
		{
			if (queue[i].due > frame) { i++; continue; }
			Action action = queue[i].action;
			queue.RemoveAt(i);
			try { action(); }
			catch (Exception e) { Engine.Exception(e); }
		}
	}

	static readonly object NoArgument = new object();

	/// <summary>Sends a PUN callback to every MonoBehaviour on an active object that has a method of that name taking
	/// no parameter or one that takes the argument; exceptions are reported and the others still get it.</summary>
	internal static void Broadcast(string method, object arg) => BroadcastCore(method, arg);
	internal static void Broadcast(string method) => BroadcastCore(method, NoArgument);

	static void BroadcastCore(string method, object arg)
	{
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
		{
			var mb = (UnityEngine.MonoBehaviour)o;
			if (mb == null) continue;
			MethodInfo m = CallbackMethod(mb.GetType(), method);
			if (m == null) continue;
			ParameterInfo[] ps = m.GetParameters();
			object[] args;
			if (ps.Length == 0) args = null;
			else if (arg != NoArgument && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) args = new[] { arg };
			else continue;
			try { m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Engine.Exception(e.InnerException); }
		}
	}

	static MethodInfo CallbackMethod(Type type, string name)
	{
		if (callbackMethods.TryGetValue((type, name), out MethodInfo found)) return found;
		for (Type t = type; t != null && found == null; t = t.BaseType)
			found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
		return callbackMethods[(type, name)] = found;
	}

	// ---- for PhotonHost ----
	internal static Room ServerRoom(string name) => rooms.FirstOrDefault(r => r.name == name);
}
