/*
 * Tests the online menu, rooms and races against PhotonHost, driven directly (AddRoom,
 * RemoteLeave, RemoteTakeOwnership, Disconnect) and through Play's "remote" commands, which act as
 * another player such as Bob. The helpers build on each other. Online connects and lists the event
 * cards, InLobby makes or joins a room for event 2, and InRace adds Bob, shortens the lobby
 * countdown, sends Bob's ready RPC and waits into the race. Car looks up a spawned car by its
 * Photon actor id, and the race tests steer progress by holding UpArrow.
 */
using System;
using System.Globalization;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>The online menu, its lobby and matchmaking, online races and leaving them, against the Photon stand-in.</summary>
	public class OnlineTests
	{
		/// <summary>The online menu, connected, with the event cards listed.</summary>
		static Play Online()
		{
			var play = new Play();
			// The 1 s wait covers connecting and entering the Photon lobby.
			play.Run("load MenuOnline", "wait 1");
			return play;
		}

		/// <summary>In the lobby of a room for the class D event (2), made by this client.</summary>
		static Play InLobby()
		{
			Play play = Online();
			// Event 2 takes a class D car, which fits the profile's car 10, so the join is not
			// refused.
			play.Run("click OnlineEventUI 2", "wait 2");
			return play;
		}

		/// <summary>
		/// In the race with Bob, both ready, the start countdown over. The lobby counts down from 3 s instead of the
		/// scene's 300 s (that countdown has its own test).
		/// </summary>
		static Play InRace()
		{
			Play play = InLobby();
			// Set before Bob joins, so his arrival starts a 3 s countdown.
			OnlineMenuController.instance.lobbyCountdown = 3;
			play.Run("remote join Bob", "wait 9");
			Assert.Equal("RaceTuscany", SceneManager.GetActiveScene().name);
			Assert.Equal("Waiting for players...", play.Text("textOnlineMessage"));
			// Bob's ready RPC, then 9 s for the race start countdown to finish.
			play.Run("remote rpc SendPlayerReadyRPC", "wait 9");
			return play;
		}

		/// <summary>
		/// Single throws unless exactly one driver has that actor id.
		/// </summary>
		static IRDSCarControllerAI Car(int actor) =>
			IRDSStatistics.instance.GetAllDriversList().Single(c => c.GetComponent<CarController>().id == actor);

		/// <summary>
		/// GameObject.Find returns only active objects, so this tells whether something is shown.
		/// </summary>
		static bool Active(string path) => GameObject.Find(path) != null;

		[Fact]
		public void ConnectingShowsMessagesThenEventsWithOpenRoomCounts()
		{
			var play = new Play();
			// At 0.02 s after the load the client is still connecting.
			play.Run("load MenuOnline", "wait 0.02");
			Assert.Equal("Connecting to the server...", play.Text("textOnlineMessage"));

			play.Run("wait 1");
			Assert.True(PhotonNetwork.insideLobby);
			// Once in the lobby the message is cleared, so Text finds no line.
			Assert.Null(play.Text("textOnlineMessage"));
			foreach (var e in ConfigurationController.instance.onlineEventsConfiguration)
			{
				// Each event card shows no open rooms and a poster sprite named after its id.
				Assert.Equal("Open races: 0", play.Text("OnlineEventUI " + e.id + "/textRoomCount"));
				Assert.Equal("Online Poster " + e.id, GameObject.Find("OnlineEventUI " + e.id + "/imagePoster").GetComponent<Image>().sprite.name);
			}
		}

		[Fact]
		public void ChoosingAnEventChecksTheClassThenJoinsAndShowsTheLobby()
		{
			Play play = Online();
			// Event 3 needs class C, so the client is refused before it touches any room.
			play.Run("click OnlineEventUI 3", "wait 0.5");
			Assert.Equal("This event needs a Class C car. Choose one in the Garage.", play.Text("textMessage"));
			Assert.False(PhotonNetwork.inRoom);

			// The message is dismissed, then event 2 is chosen.
			play.Run("click buttonMessageContinue", "wait 1", "click OnlineEventUI 2");
			Assert.Equal("Looking for open races...", play.Text("textOnlineMessage"));
			play.Run("wait 2");
			Assert.True(PhotonNetwork.inRoom);
			// Room property C0 carries the event id.
			Assert.Equal(2, PhotonNetwork.room.customProperties["C0"]);
			// The player's custom properties carry the car, color and avatar that others need to
			// draw this racer.
			Hashtable sent = PhotonNetwork.player.customProperties;
			Assert.Equal(10, sent["carId"]);
			Assert.Equal(Play.Profile.avatarHelmetId, sent["avatarHelmetId"]);
			Assert.Equal(Play.Profile.GetCarById(10).colorId, sent["carColorId"]);

			Assert.Equal("Class D Online", play.Text("textLobbyName"));
			Assert.Equal("Player One", play.Text("RacerLineOnlineUI 1/textName"));
			Assert.Equal("Hometown Runabout", play.Text("RacerLineOnlineUI 1/textCar"));
			// The client's own line blinks and slot 2 still waits for a second player.
			Assert.True(Active("RacerLineOnlineUI 1/imageBlink"));
			Assert.Equal("Waiting", play.Text("RacerLineOnlineUI 2/textWaiting"));
			Assert.Equal("Waiting for players...", play.Text("textLobbyTimer"));
			Assert.Null(play.Text("textRaceStarts"));
		}

		[Fact]
		public void SecondPlayerStartsTheCountdownAndAtZeroTheRaceLoadsForAll()
		{
			Play play = InLobby();
			// Bob's join starts the scene's 300 s countdown, which reads 290 to 299 a second
			// later.
			play.Run("remote join Bob", "wait 1");
			Assert.Equal("Bob", play.Text("RacerLineOnlineUI 2/textName"));
			Assert.False(Active("RacerLineOnlineUI 2/imageBlink"));
			Assert.Equal("Race Starts In", play.Text("textRaceStarts"));
			int left = int.Parse(play.Text("textLobbyTimer"));
			Assert.InRange(left, 290, 299);

			// Waiting left - 1 seconds lands the timer on 1.
			play.Run("wait " + (left - 1));
			Assert.Equal("1", play.Text("textLobbyTimer"));
			// At zero the preload screen shows, the room closes to new players and the profile
			// records an online race for event 2.
			play.Run("wait 2");
			Assert.True(UnitySingleton<Preload>.instance.isActive);
			Assert.False(PhotonNetwork.room.open);
			Assert.Equal(PlayerData.RaceType.ONLINE, Play.Profile.raceType);
			Assert.Equal(2, Play.Profile.lastOnlineEventId);
			play.Run("wait 5");
			Assert.Equal("RaceTuscany", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void EscapeLeavesTheRoomThenTheMenuAndALostConnectionReturnsToTheLobby()
		{
			Play play = InLobby();
			// The first Escape leaves only the room, with a message while it does.
			play.Run("remote join Bob", "wait 1", "press Escape");
			Assert.Equal("Leaving the race...", play.Text("textOnlineMessage"));
			play.Run("wait 1");
			Assert.False(PhotonNetwork.inRoom);
			Assert.Null(play.Text("textOnlineMessage"));
			// Bob is still in the room, so it now counts as one open race.
			Assert.Equal("Open races: 1", play.Text("OnlineEventUI 2/textRoomCount"));

			// A second Escape disconnects and returns to the MenuLobby scene.
			play.Run("press Escape", "wait 1");
			Assert.False(PhotonNetwork.connected);
			Assert.Equal("MenuLobby", SceneManager.GetActiveScene().name);

			play.Run("click buttonOnline", "wait 3");
			Assert.Equal("MenuOnline", SceneManager.GetActiveScene().name);
			// A host-side drop shows its message, then returns to MenuLobby after about 2 s.
			PhotonHost.Disconnect();
			play.Run("wait 0.1");
			Assert.Equal("Disconnected from the server.", play.Text("textOnlineMessage"));
			play.Run("wait 2");
			Assert.Equal("MenuLobby", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void RoomsAreCountedAndMatchedByTheirEventAndOpenState()
		{
			var play = new Play();
			// Rooms added before the menu loads; the closed event 2 room is not counted, the open
			// event 3 room is.
			PhotonHost.AddRoom("r3", new Hashtable { { "C0", 3 } }, players: new[] { "Dee" });
			PhotonHost.AddRoom("r2 closed", new Hashtable { { "C0", 2 } }, players: new[] { "Cid" }, open: false);
			play.Run("load MenuOnline", "wait 1");
			Assert.Equal("Open races: 0", play.Text("OnlineEventUI 2/textRoomCount"));
			Assert.Equal("Open races: 1", play.Text("OnlineEventUI 3/textRoomCount"));

			// No open room for event 2: this client makes one, listed for the lobby under C0.
			play.Run("click OnlineEventUI 2", "wait 0.02");
			// While the room is being made the menu says so.
			Assert.Equal("No open race found. Creating a new one...", play.Text("textOnlineMessage"));
			play.Run("wait 2");
			// The new room is neither preset room, this client is master, and only C0 is listed
			// for the lobby.
			Assert.DoesNotContain(PhotonNetwork.room.name, new[] { "r3", "r2 closed" });
			Assert.True(PhotonNetwork.isMasterClient);
			Assert.Equal(new[] { "C0" }, PhotonNetwork.room.propertiesListedInLobby);

			// After leaving, an open event 2 room with Ann shows in the count within 0.1 s.
			play.Run("press Escape", "wait 1");
			PhotonHost.AddRoom("r2", new Hashtable { { "C0", 2 } }, players: new[] { "Ann" });
			play.Run("wait 0.1");
			Assert.Equal("Open races: 1", play.Text("OnlineEventUI 2/textRoomCount"));
			// Choosing event 2 now joins Ann's room rather than making one, so this client is not
			// master and takes slot 2.
			play.Run("click OnlineEventUI 2", "wait 2");
			Assert.Equal("r2", PhotonNetwork.room.name);
			Assert.False(PhotonNetwork.isMasterClient);
			Assert.Equal("Ann", play.Text("RacerLineOnlineUI 1/textName"));
			Assert.True(Active("RacerLineOnlineUI 2/imageBlink"));
		}

		[Fact]
		public void OnlineRaceSpawnsACarPerPlayerAndEndsWhenAllHaveFinished()
		{
			Play play = InRace();
			// Bob is actor 2; the two cars get view ids 1001 and 1002.
			IRDSCarControllerAI mine = Car(PhotonNetwork.player.ID), bob = Car(2);
			Assert.Same(GameController.instance.playerCar, mine);
			Assert.Equal(1001, mine.GetComponent<PhotonView>().viewID);
			Assert.Equal(1002, bob.GetComponent<PhotonView>().viewID);
			Assert.True(mine.GetComponent<PhotonView>().isMine);
			// Only the local car is driven by input; Bob's car is not.
			Assert.True(mine.GetCarInputs().carPilot);
			Assert.False(bob.GetCarInputs().carPilot);
			Assert.Null(play.Text("textOnlineMessage"));

			int coins = Play.Profile.coins;
			// Bob's finish RPC carries time 100.5, shown below as 1:40.500 (100.5 s = 1 min 40.5
			// s).
			play.Run("hold UpArrow 100", "remote rpc SendPlayerEndRaceRPC 2 100.5");
			Assert.True(bob.GetEndRace());
			// The local car then finishes second, and the show listing holds the results lines.
			string results = play.Run("hold UpArrow 85", "wait 3", "show");
			Assert.Contains("log: Finished at 2", results);
			Assert.Contains("racerLinePrefab(Clone)/textName: Bob", results);
			Assert.Contains("racerLinePrefab(Clone)/textTime: 1:40.500", results);
			Assert.Contains("racerLinePrefab(Clone)/textCar: Hometown Runabout", results);

			// Second place pays 3,000, added to the coins taken before the race.
			play.Run("click buttonContinueResults", "wait 8");
			Assert.Equal("3,000", play.Text("textPrize"));
			Assert.Equal(coins + 3000, Play.Profile.coins);
			// Continue from the prize leaves the room and returns to MenuOnline.
			play.Run("click buttonContinuePrize", "wait 4");
			Assert.False(PhotonNetwork.inRoom);
			Assert.Equal("MenuOnline", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void FirstFinisherStartsTheCountdownAndAtZeroAFinisherGetsTheResults()
		{
			Play play = InRace();
			int coins = Play.Profile.coins;
			// Finishing first, alone, starts the online counter at 5 to 19.
			play.Run("hold UpArrow 172");
			int left = int.Parse(play.Text("txtOnlineCounter"));
			Assert.InRange(left, 5, 19);
			Assert.Null(play.Text("buttonContinueResults/Text"));

			// left + 6 seconds later the counter is gone, Continue is shown and first place has
			// paid 6,000, while Bob has not finished.
			play.Run("wait " + (left + 6));
			Assert.Equal("Continue", play.Text("buttonContinueResults/Text"));
			Assert.Null(play.Text("txtOnlineCounter"));
			Assert.Equal(coins + 6000, Play.Profile.coins);
			Assert.False(Car(2).GetEndRace());
		}

		[Fact]
		public void APlayerWhoHasNotFinishedWhenTheCountdownEndsGetsTheFailPanel()
		{
			Play play = InRace();
			play.Run("hold UpArrow 10", "remote rpc SendPlayerEndRaceRPC 2 95");
			// PhotonNetwork.time is written in invariant culture so the RPC argument has a '.'
			// decimal point; five seconds into a 20 s countdown the counter reads 13 to 15.
			play.Run("remote rpc StartCountdownRPC 20 true " + PhotonNetwork.time.ToString(CultureInfo.InvariantCulture), "wait 5");
			Assert.InRange(int.Parse(play.Text("txtOnlineCounter")), 13, 15);

			int coins = Play.Profile.coins;
			// The countdown runs out before the local car finishes: fail panel, race ended, no
			// prize.
			play.Run("hold UpArrow 16");
			Assert.Equal("Continue", play.Text("buttonOnlineFailContinue/Text"));
			Assert.True(GameController.instance.raceEnded);
			Assert.Equal(coins, Play.Profile.coins);
			play.Run("click buttonOnlineFailContinue", "wait 4");
			Assert.Equal("MenuOnline", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void APlayerLeavingMidRaceHandsTheirCarToTheMasterAndALostConnectionReturnsToTheLobby()
		{
			Play play = InRace();
			IRDSCarControllerAI bob = Car(2);
			// Bob takes ownership of his car's view 1002, so its owner is actor 2.
			PhotonHost.RemoteTakeOwnership("Bob", 1002);
			play.Run("wait 0.1");
			Assert.Equal(2, bob.GetComponent<PhotonView>().ownerId);

			// When Bob leaves, the master takes his car's view, stops treating it as a network
			// car, and the car keeps moving.
			PhotonHost.RemoteLeave("Bob");
			play.Run("wait 0.1");
			Assert.Equal(PhotonNetwork.player.ID, bob.GetComponent<PhotonView>().ownerId);
			Assert.False(bob.isNetworkCar);
			Vector3 before = bob.transform.position;
			play.Run("wait 2");
			Assert.NotEqual(before, bob.transform.position);

			// A lost connection mid-race shows its own message and returns to MenuLobby after
			// about 3 s.
			PhotonHost.Disconnect();
			play.Run("wait 0.1");
			Assert.Equal("Connection lost. Leaving the race...", play.Text("textOnlineMessage"));
			play.Run("wait 3");
			Assert.Equal("MenuLobby", SceneManager.GetActiveScene().name);
		}
	}
}
