// Stand-in for the other side of Photon PUN: the host's and tests' hand on the in-process game server, acting
// as the other players' clients (joining, leaving, sending RPCs, taking views), adding rooms other clients made,
// and dropping the connection. Each remote action reaches this client at the next frame, as a network
// event would; mistakes (no room, unknown player, no such RPC) are logged as errors.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonHost
{
	/// <summary>Another player named <paramref name="name"/> joins this client's room (if it is open and has space),
	/// carrying the same custom property keys as this client's player with its values copied; scripts get
	/// OnPhotonPlayerConnected.</summary>
	public static void RemoteJoin(string name)
	{
		if (!InRoom("remote join")) return;
		PhotonNetwork.Later(1, () =>
		{
			Room r = PhotonNetwork.room;
			if (r == null) { Debug.LogError("remote join: this client is in no room."); return; }
			if (!r.open || !r.HasSpace) { Debug.LogError("remote join: room '" + r.name + "' is " + (r.open ? "full." : "closed.")); return; }
			var p = new PhotonPlayer(false, 0, name);
			PhotonPlayer.Merge(p.customProperties, PhotonNetwork.player.customProperties);
			PhotonNetwork.RemoteEnter(p);
		});
	}

	/// <summary>The remote player so named leaves this client's room: OnMasterClientSwitched first if it was the
	/// master, then OnPhotonPlayerDisconnected; the views it owned come under the master client's control.</summary>
	public static void RemoteLeave(string name)
	{
		if (!InRoom("remote leave")) return;
		PhotonNetwork.Later(1, () =>
		{
			PhotonPlayer p = Remote(name, "remote leave");
			if (p != null) PhotonNetwork.RemoteExit(p);
		});
	}

	/// <summary>The remote player who joined last sends that RPC to the room: the first PhotonView here (lowest view
	/// ID) with a [PunRPC] method of that name runs it, the strings converted to its parameter types (int, float,
	/// double, bool, string, byte, short, long, an enum's name, PhotonPlayer by actor ID or name); a last
	/// PhotonMessageInfo parameter gets that player and the send time.</summary>
	public static void RemoteRpc(string method, params string[] args) => RemoteRpcFrom(null, method, args);

	/// <summary>As RemoteRpc, sent by the remote player so named (null: the one who joined last).</summary>
	public static void RemoteRpcFrom(string name, string method, params string[] args)
	{
		if (!InRoom("remote rpc")) return;
		double sent = PhotonNetwork.time;
		PhotonNetwork.Later(1, () =>
		{
			PhotonPlayer sender = Remote(name, "remote rpc");
			if (sender == null) return;
			string problem = "no PhotonView here has a [PunRPC] method named " + method + ".";
			foreach (PhotonView view in PhotonNetwork.AllViews())
				foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
					foreach (MethodInfo m in PhotonNetwork.RpcMethods(mb.GetType(), method))
					{
						object[] typed = Convert(m.GetParameters(), args ?? new string[0], out string why);
						if (typed == null) { problem = why; continue; }
						PhotonNetwork.Execute(view, new PhotonNetwork.RpcCall { viewID = view.viewID, method = method, args = typed, sender = sender, time = sent });
						return;
					}
			Debug.LogError("remote rpc: " + problem);
		});
	}

	/// <summary>The remote player so named takes over the view with that ID, as its client's
	/// PhotonView.TransferOwnership does (for example for the car its client spawned for it).</summary>
	public static void RemoteTakeOwnership(string name, int viewID)
	{
		if (!InRoom("remote take ownership")) return;
		PhotonNetwork.Later(1, () =>
		{
			PhotonPlayer p = Remote(name, "remote take ownership");
			PhotonView view = PhotonNetwork.GetView(viewID);
			if (view == null) Debug.LogError("remote take ownership: no PhotonView has ID " + viewID + ".");
			else if (p != null) view.ownerId = p.ID;
		});
	}

	/// <summary>Puts on the server a room that other clients created and are in (players: their names, default one
	/// "Remote"; the first is its master). Only the properties named in propertiesListedInLobby (default: all) show in
	/// the lobby and can be matched by JoinRandomRoom. Until this client joins it, its players have no custom
	/// properties; on joining they take this client's values, as RemoteJoin does. A name of null gets one made up.</summary>
	public static Room AddRoom(string name, Hashtable customProperties, int maxPlayers = 6, string[] players = null,
		bool open = true, bool visible = true, string[] propertiesListedInLobby = null)
	{
		name = name ?? PhotonNetwork.NewRoomName();
		if (PhotonNetwork.ServerRoom(name) != null)
		{
			Debug.LogError("add room: a room named '" + name + "' exists already.");
			return null;
		}
		customProperties = customProperties ?? new Hashtable();
		var room = new Room(name, new RoomOptions
		{
			MaxPlayers = (byte)maxPlayers, IsOpen = open, IsVisible = visible, CustomRoomProperties = customProperties,
			CustomRoomPropertiesForLobby = propertiesListedInLobby ?? customProperties.Keys.OfType<string>().ToArray()
		});
		foreach (string playerName in players == null || players.Length == 0 ? new[] { "Remote" } : players)
			room.players.Add(new PhotonPlayer(false, ++room.lastActorId, playerName) { mirrorsLocal = true });
		room.masterClientId = 1;
		PhotonNetwork.AddServerRoom(room);
		return room;
	}

	/// <summary>The connection drops: OnConnectionFail(cause) then OnDisconnectedFromPhoton at the next frame; this
	/// client is out of its room at once.</summary>
	public static void Disconnect(DisconnectCause cause = DisconnectCause.DisconnectByServerTimeout) => PhotonNetwork.LoseConnection(cause);

	static bool InRoom(string what)
	{
		if (PhotonNetwork.inRoom) return true;
		Debug.LogError(what + ": this client is in no room.");
		return false;
	}

	static PhotonPlayer Remote(string name, string what)
	{
		Room r = PhotonNetwork.room;
		PhotonPlayer p = r?.players.Where(x => !x.isLocal && (name == null || x.NickName == name)).OrderBy(x => x.ID).LastOrDefault();
		if (p == null) Debug.LogError(what + ": " + (r == null ? "this client is in no room." : name == null ? "no remote player is in the room." : "no remote player named '" + name + "' is in the room."));
		return p;
	}

	static object[] Convert(ParameterInfo[] ps, string[] given, out string why)
	{
		why = null;
		int n = ps.Length;
		bool withInfo = n > 0 && ps[n - 1].ParameterType == typeof(PhotonMessageInfo);
		int wanted = withInfo ? n - 1 : n;
		if (given.Length != wanted) { why = ps[0].Member.Name + " takes " + wanted + " argument(s), got " + given.Length + "."; return null; }
		var args = new object[withInfo ? n - 1 : n];
		for (int i = 0; i < wanted; i++)
		{
			args[i] = ConvertOne(ps[i].ParameterType, given[i]);
			if (args[i] == null) { why = "'" + given[i] + "' is no " + ps[i].ParameterType.Name + " (parameter " + ps[i].Name + ")."; return null; }
		}
		return args;
	}

	static object ConvertOne(Type t, string s)
	{
		CultureInfo inv = CultureInfo.InvariantCulture;
		if (t == typeof(string)) return s;
		if (t == typeof(int)) return int.TryParse(s, NumberStyles.Integer, inv, out int i) ? i : null;
		if (t == typeof(float)) return float.TryParse(s, NumberStyles.Float, inv, out float f) ? f : null;
		if (t == typeof(double)) return double.TryParse(s, NumberStyles.Float, inv, out double d) ? d : null;
		if (t == typeof(bool)) return bool.TryParse(s, out bool b) ? b : null;
		if (t == typeof(byte)) return byte.TryParse(s, NumberStyles.Integer, inv, out byte y) ? y : null;
		if (t == typeof(short)) return short.TryParse(s, NumberStyles.Integer, inv, out short h) ? h : null;
		if (t == typeof(long)) return long.TryParse(s, NumberStyles.Integer, inv, out long l) ? l : null;
		if (t.IsEnum) return Enum.TryParse(t, s, true, out object e) ? e : null;
		if (t == typeof(PhotonPlayer))
			return int.TryParse(s, NumberStyles.Integer, inv, out int id) ? PhotonPlayer.Find(id) : PhotonNetwork.room?.players.FirstOrDefault(p => p.NickName == s);
		return null;
	}
}
