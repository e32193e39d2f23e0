// Stand-in for the Steam client API's start-up, reply dispatch (CallResult, Callback), user and friends: an in-process
// client whose replies are queued and handed out only inside SteamAPI.RunCallbacks, as the real client does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
	public static class SteamAPI
	{
		/// <summary>Whether the Steam client is running (host: `steam offline` / `steam online`; tests may set it).</summary>
		public static bool ClientPresent { get => SteamClient.present; set => SteamClient.present = value; }

		public static bool Init()
		{
			if (SteamClient.present) SteamClient.initialized = true;
			return SteamClient.present;
		}

		public static void Shutdown() => SteamClient.initialized = false;

		/// <summary>Hands every reply queued before this call to its CallResult / Callback listeners.</summary>
		public static void RunCallbacks() => SteamClient.Dispatch();

		/// <summary>Host/test helper: puts another player (made on first use of the name) on a leaderboard with that score, replacing
		/// the player's previous one, and attaches the given file as the entry's shared content; returns that player's id.</summary>
		public static CSteamID AddRemoteEntry(string leaderboard, string personaName, int score, byte[] ugcFile = null)
		{
			CSteamID user = SteamClient.RemoteUser(personaName);
			UGCHandle_t ugc = ugcFile == null ? UGCHandle_t.Invalid : SteamRemoteStorage.Publish("remote.dat", ugcFile, user);
			SteamUserStats.PutEntry(leaderboard, user, score, ugc);
			return user;
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() => SteamClient.Ready ? SteamClient.LocalUser : CSteamID.Nil;
	}

	public static class SteamFriends
	{
		/// <summary>The local player's persona name (default "Player One").</summary>
		public static string PersonaName { get => SteamClient.personaName; set => SteamClient.personaName = value; }

		public static string GetPersonaName() => SteamClient.Ready ? SteamClient.personaName : "";

		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			if (!SteamClient.Ready) return "";
			if (steamIDFriend == SteamClient.LocalUser) return SteamClient.personaName;
			return SteamClient.names.TryGetValue(steamIDFriend.m_SteamID, out string name) ? name : "[unknown]";
		}
	}

	/// <summary>Waits for the reply to one call at a time; Set replaces the call it waits for.</summary>
	public sealed class CallResult<T> : SteamClient.IPending
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		APIDispatchDelegate func;
		SteamAPICall_t call = SteamAPICall_t.Invalid;

		public CallResult(APIDispatchDelegate func = null) { this.func = func; }
		public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null) this.func = func;
			Cancel();
			call = hAPICall;
			if (call != SteamAPICall_t.Invalid) SteamClient.pending[call.m_SteamAPICall] = this;
		}

		public void Cancel()
		{
			if (call != SteamAPICall_t.Invalid && SteamClient.pending.TryGetValue(call.m_SteamAPICall, out var p) && p == this)
				SteamClient.pending.Remove(call.m_SteamAPICall);
			call = SteamAPICall_t.Invalid;
		}

		void SteamClient.IPending.Deliver(object reply, bool ioFailure)
		{
			call = SteamAPICall_t.Invalid;
			bool fit = reply is T;
			func?.Invoke(fit ? (T)reply : default, ioFailure || !fit);
		}
	}

	/// <summary>Hears every reply of type T (stats received / stored …) until unregistered or its owner object is destroyed.</summary>
	public sealed class Callback<T> : SteamClient.IListener
	{
		public delegate void DispatchDelegate(T param);
		readonly DispatchDelegate func;

		public Callback(DispatchDelegate func) { this.func = func; SteamClient.listeners.Add(this); }
		public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);

		bool SteamClient.IListener.Dead => func == null || (func.Target is UnityEngine.Object o && o == null);
		void SteamClient.IListener.Hear(object reply) { if (reply is T t) func(t); }
	}

	/// <summary>The in-process client: its switch, the local user, the other players, and the queue of replies.</summary>
	internal static class SteamClient
	{
		public interface IPending { void Deliver(object reply, bool ioFailure); }
		public interface IListener { bool Dead { get; } void Hear(object reply); }

		internal const string DefaultPersona = "Player One";
		internal static readonly AppId_t App = new AppId_t(1);              // this stand-in's own app id
		internal static readonly CSteamID LocalUser = CSteamID.ForAccount(1);
		internal static bool present = true, initialized;
		internal static string personaName = DefaultPersona;
		internal static bool Ready => present && initialized;

		internal static readonly Dictionary<ulong, string> names = new Dictionary<ulong, string>();
		static readonly Dictionary<string, CSteamID> users = new Dictionary<string, CSteamID>();
		internal static readonly Dictionary<ulong, IPending> pending = new Dictionary<ulong, IPending>();
		internal static readonly List<IListener> listeners = new List<IListener>();
		static readonly List<(ulong call, object reply)> replies = new List<(ulong, object)>();
		static ulong lastHandle;

		static SteamClient() { Engine.OnReset += Reset; }

		static void Reset()
		{
			present = true; initialized = false; personaName = DefaultPersona; lastHandle = 0;
			names.Clear(); users.Clear(); pending.Clear(); listeners.Clear(); replies.Clear();
			SteamUserStats.Clear();
			SteamRemoteStorage.Clear();
		}

		internal static ulong NextHandle() => ++lastHandle;

		/// <summary>Queues the reply to a call and returns the call's handle.</summary>
		internal static SteamAPICall_t Reply(object reply)
		{
			ulong call = NextHandle();
			replies.Add((call, reply));
			return new SteamAPICall_t(call);
		}

		/// <summary>Queues a reply for every Callback of its type.</summary>
		internal static void Broadcast(object reply) => replies.Add((0, reply));

		internal static CSteamID RemoteUser(string personaName)
		{
			if (users.TryGetValue(personaName, out CSteamID id)) return id;
			id = CSteamID.ForAccount((uint)users.Count + 2);
			users[personaName] = id;
			names[id.m_SteamID] = personaName;
			return id;
		}

		internal static void Dispatch()
		{
			if (replies.Count == 0) return;
			var batch = replies.ToArray();
			replies.Clear();
			foreach (var (call, reply) in batch)
			{
				try
				{
					if (call != 0)
					{
						// With the client gone before the reply came, the call ends in an IO failure.
						if (pending.Remove(call, out IPending p)) p.Deliver(present ? reply : null, !present);
					}
					else if (present)
					{
						listeners.RemoveAll(l => l.Dead);
						foreach (IListener l in listeners.ToArray())
						{
							try { if (!l.Dead) l.Hear(reply); }
							catch (Exception e) { Engine.Exception(e); }
						}
					}
				}
				catch (Exception e) { Engine.Exception(e); }
			}
		}
	}
}
