/*
 * Drives whole races through the Play harness. Each test boots to the main menu, sets the profile
 * fields the menus would set (race type, event id, name), loads a race scene, then steers with
 * held keys or ends the player's race at once with the RightAlt RightShift Q chord. Results are
 * read from the singletons and from the lines Play prints, such as 'sound: ', 'scene: ', 'steam: '
 * and 'log: '. Helpers cut race 1 to one 300 m lap and wait for a given number of AI finishers, so
 * that placings can be forced. Most flows end by checking which scene the continue buttons lead
 * to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Racing: single races, the pause menu, quick race, championships, the finish, prizes and results.</summary>
	public class RaceTests
	{
		/// <summary>
		/// Only all three keys together end the race; pressing Q alone or with just one of the two
		/// modifiers leaves it running.
		/// </summary>
		const string EndRaceKeys = "press RightAlt RightShift Q";

		/// <summary>Boots, sets the profile as the menus would and loads the race scene; waits past the countdown.</summary>
		static Play Race(PlayerData.RaceType type, int eventId, string scene)
		{
			var play = new Play().ToMainMenu();
			PlayerData p = Play.Profile;
			// Set before the load so the race scene starts with this race type and event.
			p.raceType = type;
			p.lastPlayedEventId = eventId;
			p.playerName = "Ana";
			play.Run("load " + scene, "wait 6");
			return play;
		}

		/// <summary>
		/// These are expression-bodied, so each use reads the singleton again; after a restart Game
		/// is the new controller, which the pause test checks with NotSame.
		/// </summary>
		static GameController Game => GameController.instance;
		static InterfaceController UI => InterfaceController.instance;
		static IRDSCarControllerAI Player => GameController.instance.playerCar;
		static List<IRDSCarControllerAI> Cars => IRDSStatistics.instance.GetAllDriversList();
		static ConfigurationController Config => ConfigurationController.instance;
		/// <summary>
		/// Keeps the text after 'path: ' on every line of a show dump that contains it. For
		/// 'txtCounter: 3' with path txtCounter, the start is IndexOf + 10 + 2, giving '3'.
		/// </summary>
		static string[] Lines(string output, string path) =>
			output.Split('\n').Where(l => l.Contains(path + ": ")).Select(l => l.Substring(l.IndexOf(path + ": ") + path.Length + 2)).ToArray();

		[Fact]
		public void SingleRaceIsDrivenToThePrizeAndResultsThenBackToTheEvents()
		{
			var play = new Play().ToMainMenu();
			Play.Profile.GetCarById(10).upgradeLevel = 2;
			Play.Profile.playerName = "Ana";
			int coins = Play.Profile.coins;
			// The counter text is sampled every half second; a null entry means the counter was
			// not on screen at that sample.
			var counter = new List<string>();
			string output = play.Run("load MenuEvent", "wait 2", "click EventUI 1/buttonRace", "wait 1", "click panelRaceDetail/Background/buttonRace");
			string[] names = null;
			for (int i = 0; i < 30; i++)
			{
				output += "\n" + play.Run("wait 0.5");
				string shown = play.Run("show");
				counter.Add(Lines(shown, "txtCounter").FirstOrDefault());
				// The name tags are captured once, at the first sample showing '1', while the
				// countdown is still up; ??= keeps later samples from replacing them.
				if (counter.Last() == "1") names ??= Lines(shown, "playerNamePrefab(Clone)");
			}
			// Leading nulls from before the countdown are skipped and Distinct collapses repeated
			// samples, so the sequence must be exactly 3, 2, 1, START! and then hidden.
			Assert.Equal(new[] { "3", "2", "1", "START!", null }, counter.SkipWhile(c => c == null).Distinct());
			// Substring(7) drops the 7 characters of 'sound: ', so 'sound: RaceOne' gives
			// 'RaceOne'.
			Assert.Equal(new[] { "RaceThree", "RaceTwo", "RaceOne", "RaceStart" },
				output.Split('\n').Where(l => l.StartsWith("sound: Race")).Select(l => l.Substring(7)));

			// The event's AI pilots and the player, with the car's upgrade applied; names over the cars.
			var eventPilots = Config.GetEventConfigurationById(1).pilots.Select(x => Config.GetPilotById(x.pilotId).pilotName);
			// Both sides are sorted because only the set of names is checked: the event's pilots
			// plus the player.
			Assert.Equal(eventPilots.Append("Ana").OrderBy(n => n), names.OrderBy(n => n));
			var upgrade = Config.GetCarById(10).GetCarUpgrade(2);
			// Car 10 was given upgrade level 2 before the race. The drivetrain must therefore have
			// that upgrade's enginePower times 1000, and the top speed limit must be its topSpeed
			// divided by 3.6 (km/h to m/s), to 2 decimals.
			Assert.Equal(upgrade.enginePower * 1000, Player.GetComponent<IRDSDrivetrain>().maxPower);
			Assert.Equal(upgrade.topSpeed / 3.6f, Player.GetCarInputs().topSpeedLimit, 2);
			Assert.Equal("of 3", play.Text("txtEndLap"));

			// Backwards: the wrong-way panel fades in; forwards again it fades out.
			play.Run("hold DownArrow 5");
			Assert.True(Player.GetWrongWay());
			Assert.True(UI.panelWrongWay.GetComponent<CanvasGroup>().alpha > 0.9f);
			play.Run("hold UpArrow 4");
			Assert.Equal(0f, UI.panelWrongWay.GetComponent<CanvasGroup>().alpha);

			// Each 60 s of full throttle is expected to bring one new lap: lap 2 with the NewLap
			// sound, then lap 3 with FinalLap.
			output = play.Run("hold UpArrow 60");
			Assert.Equal("2", play.Text("txtPlayerLap"));
			Assert.Contains("sound: NewLap", output);
			Assert.NotEqual(0f, UI.speedNeedle.eulerAngles.z);
			Assert.NotEqual(0f, UI.rpmNeedle.eulerAngles.z);
			Assert.Equal(Player.racePosition.ToString(), play.Text("txtPosition"));
			output = play.Run("hold UpArrow 60");
			Assert.Equal("3", play.Text("txtPlayerLap"));
			Assert.Contains("sound: FinalLap", output);
			var laps = Player.GetLapTimes();
			// The newest lap is listed first: row 1 shows laps[1] and row 2 shows laps[0]. The
			// star marks the faster lap, and a tie goes to row 2.
			Assert.Equal(Utils.FloatToTimeStr(laps[1]), play.Text("LapTimeUI 1/textLapTime"));
			Assert.Equal(Utils.FloatToTimeStr(laps[0]), play.Text("LapTimeUI 2/textLapTime"));
			Assert.Equal(laps[1] < laps[0], UI.lapTimesUI[0].star.activeSelf);
			Assert.Equal(laps[1] >= laps[0], UI.lapTimesUI[1].star.activeSelf);

			// The last 80 s of throttle plus 8 s reach the prize panel. First place in event 1
			// pays 6,000 into the profile and records best position 1.
			output = play.Run("hold UpArrow 80", "wait 8");
			Assert.True(Player.GetEndRace());
			Assert.Equal("First Place", play.Text("panelPrize1/Place"));
			Assert.Equal("6,000", play.Text("textPrize"));
			Assert.Equal(coins + 6000, Play.Profile.coins);
			Assert.Equal(1, Play.Profile.GetEventById(1).bestPosition);

			output = play.Run("click buttonContinuePrize", "wait 4", "show");
			Assert.Equal(new[] { "Time", "Results" }, new[] { play.Text("textTimeResults"), play.Text("textResults") });
			Assert.Equal(6, Lines(output, "textName").Length);
			// The player's results line is the one with pilotId 0.
			var mine = UI.panelRacers.GetComponentsInChildren<RacerLineUI>().Single(l => l.pilotId == 0);
			Assert.Equal(("1", "Ana", Utils.FloatToTimeStr(Player.GetTotalTime())), (mine.textPosition.text, mine.textName.text, mine.textTime.text));
			Assert.Contains("scene: MenuEvent", play.Run("click buttonContinueResults", "wait 3", "show"));
			Assert.Equal(("Ana", Utils.GetCurrency(coins + 6000)), (play.Text("playerName"), play.Text("playerCoins")));
		}

		[Fact]
		public void PauseStopsTimeAndItsButtonsContinueRestartOpenOptionsAndExit()
		{
			var play = Race(PlayerData.RaceType.NORMAL, 1, "RaceTuscany");
			play.Run("hold UpArrow 2", "press Escape");
			Assert.Equal("Pause", play.Text("panelPause/Pause"));
			Assert.Equal("Exit Race", play.Text("buttonPauseExit/Text"));
			// Pause sets Time.timeScale to 0, so the lap timer text must not change while a key is
			// held.
			Assert.Equal(0f, Time.timeScale);
			string lapTime = play.Text("lapTime/textTime");
			play.Run("hold UpArrow 2");
			Assert.Equal(lapTime, play.Text("lapTime/textTime"));
			play.Run("click buttonPauseContinue", "hold UpArrow 1");
			Assert.Null(play.Text("panelPause/Pause"));
			Assert.Equal(1f, Time.timeScale);
			Assert.NotEqual(lapTime, play.Text("lapTime/textTime"));

			play.Run("press Escape", "click buttonPauseOptions", "wait 1");
			// While the options scene is open the race canvas is hidden; Escape returns to the
			// race, still paused.
			Assert.Contains("scene: MenuOptions", play.Run("show"));
			Assert.False(UI.mainCanvas.gameObject.activeSelf);
			play.Run("press Escape", "wait 1");
			Assert.DoesNotContain("scene: MenuOptions", play.Run("show"));
			Assert.Equal("Pause", play.Text("panelPause/Pause"));

			GameController before = Game;
			play.Run("click buttonPauseRestart", "wait 1");
			// Restart reloads the scene: there is a new GameController, time scale is back to 1
			// and the countdown shows 3 again.
			Assert.NotSame(before, Game);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal("3", play.Text("txtCounter"));

			// The 5 s wait lets the countdown end before pausing again; Exit Race from a normal
			// race leads to MenuEvent.
			play.Run("wait 5", "press Escape");
			Assert.Contains("scene: MenuEvent", play.Run("click buttonPauseExit", "wait 2", "show"));
		}

		[Fact]
		public void QuickRaceFromTheMainMenuPaysNothingAndReturnsToTheMainMenu()
		{
			var play = new Play().ToMainMenu();
			int coins = Play.Profile.coins;
			// The profile then holds QUICK_RACE and an event id from 1 to 3; that event's race
			// configuration names the scene expected to load.
			play.Run("steam offline", "click buttonQuickRace", "wait 3");
			PlayerData p = Play.Profile;
			Assert.Equal(PlayerData.RaceType.QUICK_RACE, p.raceType);
			Assert.InRange(p.lastPlayedEventId, 1, 3);
			string scene = Config.GetRaceConfigurationById(Config.GetEventConfigurationById(p.lastPlayedEventId).raceId).sceneName;
			Assert.Contains("scene: " + scene, play.Run("wait 6", "show"));
			// A quick race uses the name 'Player', not the profile's name, and one of cars 10 to
			// 13 at upgrade 0: Range(10, 4) yields 10, 11, 12 and 13.
			Assert.Equal("Player", Player.GetDriverName());
			var speeds = Enumerable.Range(10, 4).Select(id => Config.GetCarById(id).GetCarUpgrade(0).topSpeed / 3.6f);
			Assert.Contains(speeds, s => Mathf.Approximately(s, Player.GetCarInputs().topSpeedLimit));

			play.Run(EndRaceKeys, "wait 9");
			Assert.Equal("First Place", play.Text("panelPrize1/Place"));
			// A quick race win shows the place but no prize text, adds no coins and records no
			// event entry.
			Assert.Null(play.Text("textPrize"));
			Assert.Equal(coins, p.coins);
			Assert.Null(p.GetEventById(p.lastPlayedEventId));
			Assert.Contains("scene: MainMenu2", play.Run("click buttonContinuePrize", "wait 4", "click buttonContinueResults", "wait 3", "show"));
		}

		[Fact]
		public void ChampionshipRaceGivesPointsByPlaceToEveryPilotThenStandingsAndBackToTheEvents()
		{
			var play = new Play().ToMainMenu();
			PlayerData p = Play.Profile;
			p.ResetChampionship();
			p.currentChampionship.id = 1;
			int coins = p.coins;
			p.raceType = PlayerData.RaceType.CHAMPIONSHIP;
			p.lastPlayedEventId = 5;
			// Event 5 is played as the first race of championship 1; ending at once makes the
			// player the winner.
			play.Run("load RaceTuscany", "wait 6", EndRaceKeys, "wait 8");

			var race = Assert.Single(p.currentChampionship.racesResults);
			Assert.Equal(1, race.raceId);
			// Six results are stored, one for each pilot in the race, with 0 being the player.
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 6 }, race.pilotResults.Select(r => r.pilotId).OrderBy(i => i));
			foreach (PilotResult r in race.pilotResults)
				Assert.Equal(Utils.GetChampionshipPoints(Game.GetRaceResult(r.pilotId).position), r.points);
			Assert.Equal(10, race.GetPilotResultById(0).points);
			Assert.Equal(new[] { 10, 8, 6, 5, 4, 3 }, race.pilotResults.Select(r => r.points).OrderByDescending(x => x));
			// A championship race win pays 4,000. Races remain, so the event entry exists and
			// championship 1 stays current.
			Assert.Equal(coins + 4000, p.coins);
			Assert.NotNull(p.GetEventById(5));
			Assert.Equal(1, p.currentChampionship.id);

			string output = play.Run("show");
			Assert.Equal(6, Lines(output, "textPoints").Length);
			Assert.Contains("4,000", Lines(output, "textPrize"));
			play.Run("click buttonContinueChampionshipResults", "wait 5");
			Assert.Equal("Championship Standings", play.Text("textResults"));
			// The standings reuse the results lines with points in the time column; the first line
			// reads 10.
			Assert.Equal("10", play.Text("[1] RacerLineUI/textTime"));
			Assert.Contains("scene: MenuEvent", play.Run("click buttonContinueResults", "wait 3", "show"));
		}

		[Fact]
		public void LastChampionshipRacePaysTheEventPrizeForTheFinalStandingAndRecordsIt()
		{
			var play = new Play().ToMainMenu();
			PlayerData p = Play.Profile;
			p.ResetChampionship();
			p.currentChampionship.id = 1;
			// Two earlier races are seeded, each giving pilot 1 ten points and the player five: 20
			// against 10 before this race.
			foreach (int raceId in new[] { 1, 2 })
				p.currentChampionship.racesResults.Add(new PlayerData.RaceResultsProfile { raceId = raceId, pilotResults = new List<PilotResult>
					{ new PilotResult { pilotId = 1, points = 10 }, new PilotResult { pilotId = 0, points = 5 } } });
			p.AddEvent(new PlayerData.EventProfile { id = 5 });
			int coins = p.coins;
			p.raceType = PlayerData.RaceType.CHAMPIONSHIP;
			p.lastPlayedEventId = 5;
			play.Run("load RaceDesert", "wait 6");
			// With two races already recorded, the game flags this race as the championship's
			// last.
			Assert.True(Game.isLastChampionshipRace);
			play.Run(EndRaceKeys, "wait 8");

			// Race 3 won (4,000) and second in the standings (pilot 1 has more points): the event's second prize.
			Assert.Equal(1, Game.GetRaceResult(0).position);
			// 4,000 for the race win plus 12,000, the event's prize for second place in the
			// standings.
			Assert.Equal(coins + 4000 + 12000, p.coins);
			PlayerData.EventProfile recorded = p.GetEventById(5);
			Assert.Equal(2, recorded.bestPosition);
			Assert.Equal(3, recorded.championship.racesResults.Count);
			// The finished championship, now holding 3 races, is copied into event 5's record, and
			// the current championship id is reset to 0.
			Assert.Equal(0, p.currentChampionship.id);

			// The event's prize panel appears only after the championship results and standings
			// screens.
			play.Run("click buttonContinueChampionshipResults", "wait 5", "click buttonContinueResults", "wait 8");
			Assert.Equal("Second Place", play.Text("panelPrize2/Place"));
			Assert.Equal("12,000", play.Text("textPrize"));
			Assert.Contains("scene: MenuEvent", play.Run("click buttonContinuePrize", "wait 3", "show"));
		}

		/// <summary>A one-lap 300 m race: the player stays put until that many AI cars have finished, then ends.</summary>
		static string FinishAfter(Play play, int aiFinished)
		{
			// The player is never driven, so it stays on the grid. Polling every 0.1 s stops once
			// the wanted number of AI cars have finished; the chord then ends the player's race
			// just behind them.
			play.Run("load RaceTuscany", "wait 3");
			while (Cars.Count(c => !c.IsPlayer && c.GetEndRace()) < aiFinished) play.Run("wait 0.1");
			return play.Run(EndRaceKeys, "wait 9");
		}

		/// <summary>Boots and runs the race with race 1 cut to one lap of 300 m, then puts its laps and length back.</summary>
		static void OneLapRace(PlayerData.RaceType type, int eventId, Action<Play, PlayerData> run)
		{
			var play = new Play().ToMainMenu();
			// Race 1's configuration is shared. It is cut to 1 lap of 300 m here and set back to 3
			// laps and 2200 in finally, even when an assertion fails.
			var race = Config.GetRaceConfigurationById(1);
			(race.laps, race.length) = (1, 300);
			PlayerData p = Play.Profile;
			p.raceType = type;
			p.lastPlayedEventId = eventId;
			try { run(play, p); }
			finally { (race.laps, race.length) = (3, 2200); }
		}

		[Fact]
		public void SingleRacePlacesByFinishTimeAndPaysThePrizeOfThePlaceKeepingTheBest()
		{
			OneLapRace(PlayerData.RaceType.NORMAL, 1, (play, p) =>
			{
				int coins = p.coins;
				FinishAfter(play, 2);
				// Two AI cars finished first, so the player is third; every finished car's
				// position must equal its rank by total time: 1, 2, 3 and so on.
				Assert.Equal(3, Game.GetRaceResult(Player).position);
				var finished = Cars.Where(c => c.GetEndRace()).OrderBy(c => c.GetTotalTime()).Select(c => Game.GetRaceResult(c).position).ToList();
				Assert.Equal(Enumerable.Range(1, finished.Count), finished);
				Assert.Equal("Third Place", play.Text("panelPrize3/Place"));
				// Third place pays 2,400 and sets best position 3.
				Assert.Equal("2,400", play.Text("textPrize"));
				Assert.Equal(coins + 2400, p.coins);
				Assert.Equal(3, p.GetEventById(1).bestPosition);

				// A second race in the same Play ends fifth. There is no prize panel, but 900 is
				// still paid, and best position stays 3 because only a better place replaces it.
				FinishAfter(play, 4);
				Assert.Equal("Fifth Place", play.Text("textPrizePosition"));
				Assert.Equal("Better luck next time!", play.Text("textEndRace"));
				Assert.Null(play.Text("panelPrize3/Place"));
				Assert.Equal(coins + 2400 + 900, p.coins);
				Assert.Equal(3, p.GetEventById(1).bestPosition);
			});
		}

		[Fact]
		public void InAChampionshipRaceCarsStillRacingAtThePlayersFinishArePlacedBehindLaterFinishers()
		{
			OneLapRace(PlayerData.RaceType.CHAMPIONSHIP, 5, (play, p) =>
			{
				p.ResetChampionship();
				p.currentChampionship.id = 1;
				// The player's race is ended right after the first AI finish, making the player
				// second. The loop then waits in 0.02 s steps for a third finisher. All three must
				// be ranked by total time, so cars still racing at the player's finish are placed
				// behind later finishers.
				play.Run("load RaceTuscany", "wait 3");
				while (!Cars.Any(c => !c.IsPlayer && c.GetEndRace())) play.Run("wait 0.1");
				play.Run(EndRaceKeys);
				while (Cars.Count(c => c.GetEndRace()) < 3) play.Run("wait 0.02");
				Assert.Equal(new[] { 1, 2, 3 }, Cars.Where(c => c.GetEndRace()).OrderBy(c => c.GetTotalTime()).Select(c => Game.GetRaceResult(c).position));
				Assert.Equal(2, Game.GetRaceResult(Player).position);
			});
		}

		[Fact]
		public void RightAltRightShiftQEndsThePlayersRaceAtOnce()
		{
			var play = Race(PlayerData.RaceType.NORMAL, 1, "RaceTuscany");
			play.Run("press Q", "press RightAlt Q", "press RightShift Q");
			Assert.False(Player.GetEndRace());
			string output = play.Run(EndRaceKeys, "wait 0.1");
			Assert.True(Player.GetEndRace());
			// The race end is logged with 0. Because no AI car has finished, the chord puts the
			// player first.
			Assert.Contains("log: OnRaceEnd: 0", output);
			Assert.Equal("Finish", play.Text("txtFinish"));
			Assert.Equal(1, Game.GetRaceResult(Player).position);
		}

		[Fact]
		public void StatsAndAchievementsAreAskedForAfterEachRace()
		{
			var play = Race(PlayerData.RaceType.NORMAL, 1, "RaceTuscany");
			// Ending the first normal race at once sends these stats and unlocks CG_ACH_02;
			// MAX_SPEED_RECORD is 0 because the car never moved.
			string output = play.Run(EndRaceKeys, "wait 1");
			foreach (string stat in new[] { "MAX_EVENTS_CLASS = 1", "SINGLE_RACE_EVENTS_WON = 1", "EVENTS_WON = 1", "MAX_SPEED_RECORD = 0", "TIME_TRIAL_EVENTS_WON = 0" })
				Assert.Contains("steam: stat " + stat, output);
			Assert.Contains("steam: achievement CG_ACH_02", output);

			// A quick race next, driven a little: only the changed stat (the top speed) is sent again.
			Play.Profile.raceType = PlayerData.RaceType.QUICK_RACE;
			output = play.Run("load RaceTuscany", "wait 6", "hold UpArrow 5", EndRaceKeys, "wait 1");
			// Only the prefix is checked, since the top speed reached varies from run to run.
			Assert.Contains("steam: stat MAX_SPEED_RECORD = ", output);
			Assert.DoesNotContain("steam: stat SINGLE_RACE_EVENTS_WON", output);
		}
	}
}
