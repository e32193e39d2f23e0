/*
 * Checks the events menu through Play.At, which boots the game, lets each test fill in the profile
 * and then enters MenuEvent. Place records the same best finishing position for each listed event
 * id. OwnCar adds a car and makes it the selected one, so each test states its unlocks and its
 * garage in a single setup lambda. The asserts find cards by their "EventUI id" names and read the
 * EventMenuController panels and the profile. They follow a race start through the loading screen
 * to the race scene that the show command lists. Some tests reload MenuEvent to see what the
 * profile alone brings back.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>The events menu: the cards and their unlocks, single events, championships, prize cars, the loading screen.</summary>
	public class EventsTests
	{
		/// <summary>Boots, lets the profile be set up, then enters the events menu.</summary>
		static Play Enter(Action<PlayerData> setup = null) => Play.At("MenuEvent", setup);

		/// <summary>
		/// One EventProfile is added per id, all with the same bestPosition; position 0 is used
		/// further down for a championship that was started but not finished.
		/// </summary>
		static void Place(PlayerData p, int position, params int[] ids)
		{
			foreach (int id in ids) p.AddEvent(new PlayerData.EventProfile { id = id, bestPosition = position });
		}

		static void OwnCar(PlayerData p, int id)
		{
			// colorId 1 gives the car a colour, and making it selectedCarId means the class check
			// runs against this car.
			p.cars.Add(new PlayerData.CarProfile { id = id, colorId = 1 });
			p.selectedCarId = id;
		}

		/// <summary>
		/// Cards are found by name, so a card must be active and named "EventUI " followed by its
		/// id.
		/// </summary>
		static EventUI Card(int id) => GameObject.Find("EventUI " + id).GetComponent<EventUI>();
		static EventMenuController Menu => EventMenuController.instance;
		/// <summary>The selected card (also when one of its buttons holds the selection), else the selected object.</summary>
		static string Selected
		{
			get
			{
				GameObject go = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
				// GetComponentInParent maps a selected race or mission button back to its card, so
				// the asserts can name the card whichever child holds focus.
				EventUI card = go ? go.GetComponentInParent<EventUI>() : null;
				return card ? card.name : go ? go.name : "none";
			}
		}

		[Fact]
		public void ListShowsPostersMissionsTrophiesAndLocks()
		{
			// Best positions 1, 2, 3 and 5 on events 1 to 4 give gold, silver, bronze and a
			// written "Fifth"; the gold card shows no trophy text.
			var play = Enter(p => { Place(p, 1, 1); Place(p, 2, 2); Place(p, 3, 3); Place(p, 5, 4); });
			Assert.Equal("Poster 3", Card(3).imagePoster.sprite.name);
			Assert.Equal("Time trial", play.Text("EventUI 1/buttonMissionRace/textMissionRace"));
			Assert.Equal("Cone challenge", play.Text("EventUI 3/buttonMissionRace/textMissionRace"));
			Assert.False(Card(5).buttonMissionRace.gameObject.activeSelf);

			Assert.True(Card(1).imageTrophyGold.enabled);
			Assert.True(Card(2).imageTrophySilver.enabled && !Card(2).imageTrophyGold.enabled);
			Assert.True(Card(3).imageTrophyBronze.enabled);
			Assert.Equal("Fifth", play.Text("EventUI 4/textTrophy"));
			Assert.Null(play.Text("EventUI 1/textTrophy"));

			// Only the gold card's mission button can be used, and card 2's is shown at half
			// alpha. Card 6 is locked and the whole card drops to half alpha, while card 4 stays
			// at full alpha.
			Assert.True(Card(1).buttonMissionRace.interactable);
			Assert.False(Card(2).buttonMissionRace.interactable);
			Assert.Equal(0.5f, Card(2).buttonMissionRace.GetComponent<CanvasGroup>().alpha);
			Assert.Equal(1f, Card(4).GetComponent<CanvasGroup>().alpha);
			Assert.False(Card(6).buttonRace.interactable);
			Assert.Equal(0.5f, Card(6).GetComponent<CanvasGroup>().alpha);
		}

		[Fact]
		public void PagesFollowSelectionAndLastPlayedEventIsSelected()
		{
			// Events 1 to 4 are won and event 4 was played last, so the selection opens on card 4
			// and the content starts at offset 0.
			var play = Enter(p => { Place(p, 1, 1, 2, 3, 4); p.lastPlayedEventId = 4; });
			Assert.Equal("EventUI 4", Selected);
			Assert.Equal(0f, Menu.panelContent.offsetMin.x);

			// Two presses right go from card 4 to card 6, which is on the next page. The content
			// shifts by one 1920 page, the second bullet differs from the first and third, and
			// both arrows show.
			play.Run("press RightArrow", "press RightArrow", "wait 1");
			Assert.Equal("EventUI 6", Selected);
			Assert.Equal(-1920f, Menu.panelContent.offsetMin.x);
			Assert.NotEqual(Menu.imageBullets[0].color, Menu.imageBullets[1].color);
			Assert.Equal(Menu.imageBullets[0].color, Menu.imageBullets[2].color);
			Assert.True(Menu.imagePrev.gameObject.activeSelf && Menu.imageNext.gameObject.activeSelf);
			Assert.Equal(230 / 255f, Menu.panelsClass[1].GetComponentInChildren<TextMeshProUGUI>().color.r, 3);

			// The profile is changed after entry, and reloading the scene rebuilds the cards from
			// it. Event 22 is selected on the fifth page, at offset -4 × 1920 = -7680, where no
			// next arrow is shown.
			Place(Play.Profile, 1, 21);
			Play.Profile.lastPlayedEventId = 22;
			play.Run("load MenuEvent", "wait 1");
			Assert.Equal("EventUI 22", Selected);
			Assert.Equal(-4 * 1920f, Menu.panelContent.offsetMin.x);
			Assert.False(Menu.imageNext.gameObject.activeSelf);
		}

		[Fact]
		public void UnlockRules()
		{
			// Third places on events 1 to 3 open card 1 but not 5 or 7. Adding a fourth place on
			// event 4 still leaves 6 locked.
			Enter(p => Place(p, 3, 1, 2, 3));
			Assert.True(Card(1).buttonRace.interactable);
			Assert.False(Card(5).buttonRace.interactable);
			Assert.False(Card(7).buttonRace.interactable);

			Enter(p => { Place(p, 3, 1, 2, 3); Place(p, 4, 4); });
			Assert.False(Card(6).buttonRace.interactable);

			// Second places on 1 to 4 and 6 to 9 open 5, 6, 10 and 11, but not 15 or 16.
			Enter(p => Place(p, 2, 1, 2, 3, 4, 6, 7, 8, 9));
			Assert.True(Card(5).buttonRace.interactable && Card(6).buttonRace.interactable && Card(10).buttonRace.interactable);
			Assert.True(Card(11).buttonRace.interactable && Card(15).buttonRace.interactable == false);
			Assert.False(Card(16).buttonRace.interactable);

			// Wins on 11 to 14 and 20 plus a fourth place on 21 open 16 and 21, while 20 and 22
			// stay locked.
			Enter(p => { Place(p, 1, 11, 12, 13, 14, 20); Place(p, 4, 21); });
			Assert.True(Card(16).buttonRace.interactable && Card(21).buttonRace.interactable);
			Assert.False(Card(20).buttonRace.interactable);
			Assert.False(Card(22).buttonRace.interactable);
		}

		[Fact]
		public void AChampionshipOnlyStartedOpensNoNextOne()
		{
			// Position 0 on event 20 doesn't count as finishing it. So 21, which the previous test
			// opens with a win on 20, stays locked.
			Enter(p => { Place(p, 1, 11, 12, 13, 14); Place(p, 0, 20); });
			Assert.False(Card(21).buttonRace.interactable);
		}

		[Fact]
		public void SingleEventShowsDetailsAndRaceGoesThroughLoadingScreen()
		{
			var play = Enter();
			// Return on the first card opens event 1's detail panel and moves the selection to its
			// race button.
			play.Run("press Return", "wait 0.5");
			Assert.True(Menu.panelRaceDetail.activeSelf);
			Assert.Equal("Sunday Sprint", play.Text("textEventName"));
			Assert.Equal("Race 1 | Italy | Class D", play.Text("textEventDetails1"));
			Assert.StartsWith("A relaxed Sunday sprint", play.Text("textEventDetails2"));
			// The prize is written with a thousands separator, so 6000 shows as 6,000.
			Assert.Equal("Length: 2200 m   Laps: 3   Prize: 6,000 coins", play.Text("textEventDetails3"));
			Assert.Equal("Track 1", Menu.imageTrack.sprite.name);
			Assert.Equal("Flag IT", Menu.imageFlag.sprite.name);
			Assert.Equal(Menu.buttonRace.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);

			// A second Return starts at once: the loading screen turns on and event 1 is stored as
			// the last played normal race. 5 s later RaceTuscany is loaded and the loading screen
			// is off.
			string output = play.Run("press Return");
			Assert.Contains("sound: race_button", output);
			Assert.True(Preload.instance.isActive);
			Assert.Equal(1, Play.Profile.lastPlayedEventId);
			Assert.Equal(PlayerData.RaceType.NORMAL, Play.Profile.raceType);
			Assert.Contains("RaceTuscany", play.Run("wait 5", "show"));
			Assert.False(Preload.instance.isActive);
		}

		[Fact]
		public void SingleRaceWithChampionshipUnderWayAsksAndDropsIt()
		{
			// With championship 2 under way, the first Return opens event 2's details. The second
			// tries to race and raises the warning with Cancel preselected.
			var play = Enter(p => p.currentChampionship.id = 2);
			play.Run("select EventUI 2/buttonRace", "press Return", "wait 0.5", "press Return", "wait 0.5");
			Assert.Equal("A championship is in progress. Starting this will abandon it. Continue?", play.Text("textMessage"));
			Assert.Equal("buttonMessageCancel", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);

			// Cancel starts nothing and keeps championship 2. Accepting the warning then resets
			// the championship id to 0 before RaceProvence loads.
			play.Run("press Return", "wait 0.5");
			Assert.False(Preload.instance.isActive);
			Assert.Equal(2, Play.Profile.currentChampionship.id);

			play.Run("press Return", "wait 0.5", "click buttonMessageContinue");
			Assert.Equal(0, Play.Profile.currentChampionship.id);
			Assert.True(Preload.instance.isActive);
			Assert.Contains("RaceProvence", play.Run("wait 5", "show"));
		}

		[Fact]
		public void WrongClassCarShowsClassErrorAndStartsNothing()
		{
			// Car 20 doesn't meet event 1's class D rule, so Return shows the class error instead
			// of the details. Dismissing it returns focus to card 1 and records no event.
			var play = Enter(p => OwnCar(p, 20));
			play.Run("press Return", "wait 0.5");
			Assert.Equal("This event needs a Class D car. Choose one in the Garage.", play.Text("textMessage"));
			Assert.False(Menu.panelRaceDetail.activeSelf);

			play.Run("press Return", "wait 0.5");
			Assert.False(Menu.panelMessage.activeSelf);
			Assert.Equal("EventUI 1", Selected);
			Assert.False(Preload.instance.isActive);
			Assert.Equal(0, Play.Profile.lastPlayedEventId);
		}

		[Fact]
		public void ClassCheckLetsSpecialCarsIntoClassAOnly()
		{
			// Car 50 passes the class check for event 16, but event 1's class D check refuses it.
			var play = Enter(p => { Place(p, 1, 11, 12, 13, 14); OwnCar(p, 50); });
			play.Run("select EventUI 16/buttonRace", "press Return", "wait 0.5");
			Assert.True(Menu.panelRaceDetail.activeSelf);

			play.Run("press Escape", "select EventUI 1/buttonRace", "press Return", "wait 0.5");
			Assert.False(Menu.panelRaceDetail.activeSelf);
			Assert.Equal("This event needs a Class D car. Choose one in the Garage.", play.Text("textMessage"));
		}

		[Fact]
		public void ChampionshipPanelListsRacesAndContinueStartsItAskingFirstWhenAnotherIsUnderWay()
		{
			// Championship 2 (class C) is under way: with a class D car its panel doesn't reopen on entry.
			var play = Enter(p => { Place(p, 3, 1, 2, 3, 4); p.currentChampionship.id = 2; });
			// Card 5's Return opens the championship panel with one row per race. The flag marks
			// the race to run next, here the first.
			Assert.False(Menu.panelCCDetail.activeSelf);
			play.Run("select EventUI 5/buttonRace", "press Return", "wait 0.5");
			Assert.True(Menu.panelCCDetail.activeSelf);
			Assert.Equal("Championship for Class D cars. Three races, points for every finish.", play.Text("textChampionshipDetails1"));
			Assert.Equal("Prizes: 1st place 20000 coins, 2nd place 12000 coins, 3rd place 8000 coins.", play.Text("textChampionshipDetails2"));
			RaceDetail[] rows = Menu.panelRaces.GetComponentsInChildren<RaceDetail>();
			Assert.Equal(new[] { "Tuscan Hills", "Provence Lavender Loop", "Nevada Dust Bowl" }, rows.Select(r => r.textRaceName.text));
			Assert.Equal("Race 2 :", rows[1].textRace.text);
			Assert.Equal(new[] { true, false, false }, rows.Select(r => r.imageFlag.enabled));

			// Continue while championship 2 is under way asks first. Accepting switches to
			// championship 1, stores a championship race with event 5 last played, and loads its
			// first race.
			play.Run("press Return", "wait 0.5");
			Assert.Equal("A championship is in progress. Starting this will abandon it. Continue?", play.Text("textMessage"));
			Assert.Equal(2, Play.Profile.currentChampionship.id);
			play.Run("click buttonMessageContinue");
			Assert.Equal(1, Play.Profile.currentChampionship.id);
			Assert.Equal(PlayerData.RaceType.CHAMPIONSHIP, Play.Profile.raceType);
			Assert.Equal(5, Play.Profile.lastPlayedEventId);
			Assert.True(Preload.instance.isActive);
			Assert.Contains("RaceTuscany", play.Run("wait 5", "show"));
		}

		[Fact]
		public void ChampionshipUnderWayReopensOnEntryAndContinuesWithNextRace()
		{
			// Results for races 1 and 2 of championship 1 make its panel open by itself on entry,
			// with Continue selected.
			var play = Enter(p =>
			{
				Place(p, 3, 1, 2, 3, 4);
				p.currentChampionship.id = 1;
				p.currentChampionship.racesResults.Add(new PlayerData.RaceResultsProfile { raceId = 1, bestPosition = 2 });
				p.currentChampionship.racesResults.Add(new PlayerData.RaceResultsProfile { raceId = 2, bestPosition = 5 });
			});
			Assert.True(Menu.panelCCDetail.activeSelf);
			Assert.Equal(Menu.buttonChampionshipContinue.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
			RaceDetail[] rows = Menu.panelRaces.GetComponentsInChildren<RaceDetail>();
			// Rows show a trophy for the second place and the word Fifth for the fifth place. The
			// flag sits on race 3, the next one, which has no position text yet.
			Assert.True(rows[0].imageTrophy2.enabled && !rows[0].imageFlag.enabled);
			Assert.Equal("Fifth", rows[1].textPosition.text);
			Assert.True(rows[2].imageFlag.enabled && !rows[2].textPosition.enabled);

			// Continue adds no result and loads the third race, RaceDesert.
			play.Run("press Return");
			Assert.Equal(1, Play.Profile.currentChampionship.id);
			Assert.Equal(2, Play.Profile.currentChampionship.racesResults.Count);
			Assert.True(Preload.instance.isActive);
			Assert.Contains("RaceDesert", play.Run("wait 5", "show"));
		}

		[Fact]
		public void PrizeCarsAreGivenOnceOneAfterTheOther()
		{
			// Wins on 20 and 22 earn cars 50 and 51. Only 50 is handed over and shown at first,
			// with a single model under the anchor.
			var play = Enter(p => Place(p, 1, 20, 22));
			Assert.True(Menu.panelPrizeCar.activeSelf);
			Assert.Equal("Berlinette des Cols", play.Text("textPrizeCarName"));
			Assert.NotNull(Play.Profile.GetCarById(50));
			Assert.Null(Play.Profile.GetCarById(51));
			Assert.Single(Menu.prizeCarAnchor.transform.Cast<Transform>());

			// Each Return hands over the next car, and after 1 s the new panel's background is
			// back at full scale. After both cars the panel closes with three cars owned, and
			// reloading MenuEvent offers neither car again.
			play.Run("press Return", "wait 1");
			Assert.True(Menu.panelPrizeCar.activeSelf);
			Assert.Equal("Gravel Rally Special", play.Text("textPrizeCarName"));
			Assert.Equal(1f, Menu.panelPrizeCar.transform.Find("Background").localScale.x, 2);

			play.Run("press Return", "wait 1");
			Assert.False(Menu.panelPrizeCar.activeSelf);
			Assert.Equal(3, Play.Profile.cars.Count);

			play.Run("load MenuEvent", "wait 1");
			Assert.False(Menu.panelPrizeCar.activeSelf);
			Assert.Equal(3, Play.Profile.cars.Count);
		}

		[Fact]
		public void EscapeClosesPanelElseReturnsToLobby()
		{
			var play = Enter();
			// Escape first closes the detail panel with the back sound and puts focus back on card
			// 1, still in MenuEvent. Only a second Escape goes to the lobby.
			play.Run("press Return", "wait 0.5");
			string output = play.Run("press Escape", "wait 0.5");
			Assert.Contains("sound: menu_cancel_back", output);
			Assert.False(Menu.panelRaceDetail.activeSelf);
			Assert.Equal("EventUI 1", Selected);
			Assert.Contains("scene: MenuEvent", play.Run("show"));

			Assert.Contains("MenuLobby", play.Run("press Escape", "wait 0.5", "show"));
		}
	}
}
