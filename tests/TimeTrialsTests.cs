/*
 * Exercises SteamWrapper's leaderboard, stats and achievement calls against a SteamAPI that the
 * tests fill with remote entries and switch offline. It then covers the time trials menu, its
 * races and the result and leaderboard screens. Most wrapper calls answer through a callback only
 * after a 'wait', and Wrappers() then checks that no SteamWrapper object is left. A leaderboard
 * entry's car, color and avatar travel in a file made from its ToString text, which DownloadUGC
 * turns back into an entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>The Steam stand-in through SteamWrapper, the time trials menu, its races and leaderboards.</summary>
	public class TimeTrialsTests
	{
		/// <summary>
		/// Color and face are fixed; only the board, score, car and helmet vary between tests.
		/// </summary>
		static LeaderboardEntry Entry(string board, int score, int car = 21, int helmet = 2) => new LeaderboardEntry
		{
			leaderboardId = board, score = score, selectedCarId = car, carColorId = 4, avatarHelmetId = helmet,
			avatarFaceId = 1, playerName = "Player One"
		};

		/// <summary>
		/// The entry's file is the UTF-8 bytes of its ToString text.
		/// </summary>
		static byte[] File(LeaderboardEntry e) => Encoding.UTF8.GetBytes(e.ToString());

		static bool Upload(Play play, LeaderboardEntry e)
		{
			// done stays null until the callback runs; if the 1 s wait does not let it run, .Value
			// throws.
			bool? done = null;
			SteamWrapper.UploadScore(e, ok => done = ok);
			play.Run("wait 1");
			return done.Value;
		}

		/// <summary>
		/// Counts live SteamWrapper objects; each test expects 0 once its requests have completed.
		/// </summary>
		static int Wrappers() => Object.FindObjectsOfType<SteamWrapper>().Length;

		[Fact]
		public void UploadedScoreComesBackWithRowsAndFile()
		{
			var play = new Play();
			play.Run("wait 1");
			// Adds five rivals scoring 61,000 to 65,000 in steps of 1,000.
			for (int i = 1; i <= 5; i++) SteamAPI.AddRemoteEntry("TimeTrial1", "Rival " + i, 60_000 + i * 1000);

			LeaderboardEntry mine = null;
			bool? found = null;
			SteamWrapper.LoadEntryForUser("TimeTrial1", (ok, e) => { found = ok; mine = e; });
			play.Run("wait 1");
			Assert.True(found);
			// Before any upload the lookup succeeds but finds no entry for the user.
			Assert.Null(mine);

			Assert.True(Upload(play, Entry("TimeTrial1", 62_500)));
			SteamWrapper.LoadEntryForUser("TimeTrial1", (ok, e) => mine = e);
			List<LeaderboardEntry> top = null;
			SteamWrapper.LoadEntries("TimeTrial1", (ok, list) => top = list);
			play.Run("wait 1");
			// 62,500 falls between Rival 2 (62,000) and Rival 3 (63,000), so the user ranks third
			// and sits in the middle of the five top rows.
			Assert.Equal((62_500, 3), (mine.score, mine.globalRank));
			Assert.Equal(new[] { "Rival 1", "Rival 2", "Player One", "Rival 3", "Rival 4" }, top.Select(e => e.playerName));
			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, top.Select(e => e.globalRank));

			LeaderboardEntry back = null;
			SteamWrapper.DownloadUGC(top[2], (ok, e) => back = e);
			play.Run("wait 1");
			// The downloaded entry carries the uploaded car, color and helmet, read from its file.
			Assert.Equal((62_500, 21, 4, 2, "TimeTrial1"), (back.score, back.selectedCarId, back.carColorId, back.avatarHelmetId, back.leaderboardId));
			Assert.Equal(0, Wrappers());
		}

		[Fact]
		public void StatOnlyRisesAndShowsProgressWhenItRose()
		{
			var play = new Play();
			play.Run("wait 1");
			// 5 is above the stored stat, so it is sent with progress 5/26. The later 3 is lower,
			// sends nothing and leaves the stat at 5; 9 raises it again and shows 9/26.
			SteamWrapper.UpdateMaxStat("MAX_CARS_COLLECTED", "CG_ACH_20", 5, 26);
			string first = play.Run("wait 1");
			Assert.Contains("steam: stat MAX_CARS_COLLECTED = 5", first);
			Assert.Contains("steam: progress CG_ACH_20 5/26", first);

			SteamWrapper.UpdateMaxStat("MAX_CARS_COLLECTED", "CG_ACH_20", 3, 26);
			string lower = play.Run("wait 1");
			Assert.DoesNotContain("steam: stat", lower);
			Assert.DoesNotContain("steam: progress", lower);
			SteamUserStats.GetStat("MAX_CARS_COLLECTED", out int kept);
			Assert.Equal(5, kept);

			SteamWrapper.UpdateMaxStat("MAX_CARS_COLLECTED", "CG_ACH_20", 9, 26);
			Assert.Contains("steam: progress CG_ACH_20 9/26", play.Run("wait 1"));
			Assert.Equal(0, Wrappers());
		}

		[Fact]
		public void AchievementsUnlockInBothFormsAndClear()
		{
			var play = new Play();
			play.Run("wait 1");
			SteamWrapper.SetAchievement("CG_ACH_01");
			Assert.Contains("steam: achievement CG_ACH_01", play.Run("wait 1"));
			bool? direct = null;
			// With a callback, SetAchievement reports before any wait; the form without a callback
			// shows up only in the output after a wait.
			SteamWrapper.SetAchievement("CG_ACH_19", ok => direct = ok);
			Assert.True(direct);
			SteamUserStats.GetAchievement("CG_ACH_19", out bool unlocked);
			Assert.True(unlocked);
			Assert.Equal(0, Wrappers());

			// Clearing resets stats and achievements; the 10 s wait checks that no wrapper is left
			// behind afterwards.
			SteamWrapper.ClearAchievements();
			Assert.Contains("steam: stats and achievements reset", play.Run("wait 1"));
			SteamUserStats.GetAchievement("CG_ACH_01", out unlocked);
			Assert.False(unlocked);
			play.Run("wait 10");
			Assert.Equal(0, Wrappers());
		}

		[Fact]
		public void WithSteamAbsentEveryRequestFails()
		{
			var play = new Play();
			play.Run("wait 1");
			Assert.True(SteamManager.Initialized);
			// Offline, SteamManager reports it is not initialized. Every request then fails:
			// callbacks get false with null data, the direct SetAchievement gets false, and no
			// 'steam:' line is written.
			play.Run("steam offline");
			Assert.False(SteamManager.Initialized);

			var results = new List<bool>();
			SteamWrapper.UploadScore(Entry("TimeTrial1", 60_000), ok => results.Add(ok));
			SteamWrapper.LoadEntries("TimeTrial1", (ok, list) => results.Add(ok || list != null));
			SteamWrapper.LoadEntryForUser("TimeTrial1", (ok, e) => results.Add(ok || e != null));
			SteamWrapper.DownloadUGC(Entry("TimeTrial1", 60_000), (ok, e) => results.Add(ok || e != null));
			bool? direct = null;
			SteamWrapper.SetAchievement("CG_ACH_02", ok => direct = ok);
			SteamWrapper.SetAchievement("CG_ACH_03");
			SteamWrapper.UpdateMaxStat("MAX_SPEED_RECORD", "CG_ACH_18", 50, 60);
			Assert.DoesNotContain("steam:", play.Run("wait 1"));
			Assert.Equal(new[] { false, false, false, false }, results);
			Assert.False(direct);
			Assert.Equal(0, Wrappers());
		}

		static TimeTrialUI Card(int id) => GameObject.Find("TimeTrialUI " + id).GetComponent<TimeTrialUI>();

		[Fact]
		public void ListShowsPostersTrophiesAndRankingsThenDetail()
		{
			var play = new Play().ToMainMenu();
			SteamAPI.AddRemoteEntry("TimeTrial2", "Rival", 50_000);
			Assert.True(Upload(play, Entry("TimeTrial2", 60_000)));
			// Trial 2's best of 60,000 shows the gold trophy, while trial 3's 200,000 does not.
			// Trial 2 ranks second behind the rival's 50,000, and that rank is stored in the
			// profile; trial 3 has no uploaded score and no ranking line.
			Play.Profile.UpdateTimeTrialScore(2, 60_000, -1);
			Play.Profile.UpdateTimeTrialScore(3, 200_000, -1);
			play.Run("load MenuTimeTrials", "wait 1");

			Assert.Equal("TimeTrial Poster 2", Card(2).imagePoster.sprite.name);
			Assert.True(Card(2).imageTrophyGold.enabled);
			Assert.False(Card(3).imageTrophyGold.enabled);
			Assert.Equal("Global ranking: Second", play.Text("TimeTrialUI 2/textGlobalRanking"));
			Assert.Null(play.Text("TimeTrialUI 3/textGlobalRanking"));
			Assert.Equal(2, Play.Profile.GetTimeTrialById(2).globalRank);

			play.Run("click TimeTrialUI 2/buttonRace", "wait 1");
			Assert.Equal("Time Trial: Provence Lavender Loop", play.Text("textTimeTrialName"));
			Assert.Equal("Set a lap time under 1:06.000 to win 8,000 coins.", play.Text("textTimeTrialDetail"));
			Assert.Equal("Best Time :1:00.000", play.Text("textPreviousRecord"));
			play.Run("press Escape", "wait 1");
			Assert.Null(play.Text("textTimeTrialName"));
			// Selecting card 7 and pressing Return opens a detail with no record; only the second
			// of the two page bullets then has red below 0.6.
			play.Run("select TimeTrialUI 7/buttonRace", "wait 1", "press Return", "wait 0.5");
			Assert.Equal("No previous record", play.Text("textPreviousRecord"));
			Assert.Equal(new[] { false, true }, Object.FindObjectOfType<TimeTrialsMenuController>().imageBullets.Select(b => b.color.r < 0.6f).ToArray());
		}

		[Fact]
		public void PrizeCarsComeOnceForTheirTimeTrials()
		{
			var play = new Play().ToMainMenu();
			// The two seeded times earn two prize cars, shown one at a time. Car 52 is in the
			// profile while the first panel shows, and car 53 only after Continue. A later visit
			// grants nothing more, leaving three cars.
			Play.Profile.UpdateTimeTrialScore(8, 80_000, -1);
			Play.Profile.UpdateTimeTrialScore(4, 87_000, -1);
			play.Run("load MenuTimeTrials", "wait 1");
			Assert.Equal("Desert Raid Truck", play.Text("textPrizeCarName"));
			Assert.NotNull(Play.Profile.GetCarById(52));
			Assert.Null(Play.Profile.GetCarById(53));

			play.Run("click buttonPrizeCarContinue", "wait 1");
			Assert.Equal("Sprint Kart", play.Text("textPrizeCarName"));
			Assert.NotNull(Play.Profile.GetCarById(53));
			play.Run("click buttonPrizeCarContinue", "wait 1");
			Assert.Null(play.Text("textPrizeCarName"));

			play.Run("load MenuTimeTrials", "wait 1");
			Assert.Null(play.Text("textPrizeCarName"));
			Assert.Equal(3, Play.Profile.cars.Count);
		}

		/// <summary>From the time trials menu into that time trial's race, after the countdown.</summary>
		static Play ToTimeTrial(Play play, int id)
		{
			// Opens the card, starts the race from the detail panel and waits 8 s, past the
			// countdown.
			play.Run("load MenuTimeTrials", "wait 1", "click TimeTrialUI " + id + "/buttonRace", "wait 0.5", "click panelRaceDetail/Background/buttonRace", "wait 8");
			return play;
		}

		[Fact]
		public void LapWithinGoalWinsUploadsAndListsTheLeaderboard()
		{
			var play = new Play().ToMainMenu();
			Play.Profile.playerName = "Ana";
			var rival = Entry("TimeTrial1", 50_000, car: 52, helmet: 3);
			// Rival has 50,000 and Slow 80,000, each with a file; the user already holds 84,000 on
			// the board.
			SteamAPI.AddRemoteEntry("TimeTrial1", "Rival", 50_000, File(rival));
			SteamAPI.AddRemoteEntry("TimeTrial1", "Slow", 80_000, File(Entry("TimeTrial1", 80_000, car: 12)));
			Assert.True(Upload(play, Entry("TimeTrial1", 84_000)));
			ToTimeTrial(play, 1);
			Assert.Equal("1:25.000", play.Text("textGoalTime"));

			// A time trial has no lap limit (totalLaps is int.MaxValue); the run ends with the
			// pause menu's Complete Event button.
			Assert.Equal(int.MaxValue, IRDSStatistics.totalLaps);
			Assert.Contains("sound: NewLap", play.Run("hold UpArrow 62"));
			Assert.NotNull(play.Text("textBestTime"));
			play.Run("press Escape", "wait 0.5");
			Assert.Equal("Complete Event", play.Text("buttonPauseExit/Text"));
			int coins = Play.Profile.coins;
			string completed = play.Run("click buttonPauseExit", "wait 0.5");
			// A goal lap sends the win stat and achievement progress 1/8 and pays 5,000. The
			// stored best must be a positive time of at most 85,000, the 1:25.000 goal.
			Assert.Contains("steam: stat TIME_TRIAL_EVENTS_WON = 1", completed);
			Assert.Contains("steam: progress CG_ACH_10 1/8", completed);
			string time = play.Text("textTimeTrialResultSuccessTime");
			Assert.Equal("Prize acquired: 5,000 coins", play.Text("textTimeTrialResultPrize"));
			Assert.Equal(coins + 5000, Play.Profile.coins);
			int score = Play.Profile.GetTimeTrialById(1).bestTime;
			Assert.InRange(score, 1, 85_000);

			play.Run("click buttonTimeTrialResultSuccessContinue", "wait 1");
			Assert.Equal("Time Challenge - Tuscan Hills", play.Text("textTimeChallengeLabel"));
			// The new best replaces the 84,000 row, so the user is second between Rival and Slow.
			// Rival's line shows car 52's name and helmet 3 from its file, and the list is
			// scrolled to a normalized position of 2/3.
			Assert.Equal("Player One", play.Text("Racer Line 2 - Player One/textName"));
			Assert.Equal(time, play.Text("Racer Line 2 - Player One/textTime"));
			Assert.Equal("0:50.000", play.Text("Racer Line 1 - Rival/textTime"));
			Assert.Equal("Desert Raid Truck", play.Text("Racer Line 1 - Rival/textCar"));
			var rivalLine = GameObject.Find("Racer Line 1 - Rival").GetComponent<RacerLineUI>();
			Assert.Equal("Helmet 3", rivalLine.imageAvatarHelmet.sprite.name);
			Assert.Equal("3", play.Text("Racer Line 3 - Slow/textPosition"));
			Assert.Equal(2f / 3, Object.FindObjectOfType<ScrollRect>().verticalNormalizedPosition, 3);

			play.Run("click buttonTimeTrialResultsContinue", "wait 1");
			Assert.Equal("Global ranking: Second", play.Text("TimeTrialUI 1/textGlobalRanking"));
			Assert.True(Card(1).imageTrophyGold.enabled);
			Assert.Equal(("Ana", Utils.GetCurrency(Play.Profile.coins)), (play.Text("playerName"), play.Text("playerCoins")));
			play.Run("click TimeTrialUI 1/buttonRace", "wait 1");
			Assert.Equal("Best Time :" + time, play.Text("textPreviousRecord"));
		}

		[Fact]
		public void AClaimedPrizeIsNotPaidAgain()
		{
			var play = new Play().ToMainMenu();
			// A best of 50,000 with its prize already claimed: a new goal lap shows the time but
			// no prize line and pays nothing.
			Play.Profile.UpdateTimeTrialScore(1, 50_000, -1, isPrizeClaimed: true);
			int coins = Play.Profile.coins;
			ToTimeTrial(play, 1).Run("hold UpArrow 62", "press Escape", "wait 0.5", "click buttonPauseExit", "wait 0.5");
			Assert.NotNull(play.Text("textTimeTrialResultSuccessTime"));
			Assert.Null(play.Text("textTimeTrialResultPrize"));
			Assert.Equal(coins, Play.Profile.coins);
		}

		[Fact]
		public void SlowerLapKeepsTheRowAndSteamAbsentGivesNoNetwork()
		{
			var play = new Play().ToMainMenu();
			// The uploaded 40,000 stays the user's row, since the new lap is slower, and the
			// unclaimed prize is still paid. Going offline before completing makes the leaderboard
			// screen show No Network, which stays on Try Again until Steam is back online.
			Assert.True(Upload(play, Entry("TimeTrial1", 40_000)));
			ToTimeTrial(play, 1).Run("hold UpArrow 62", "steam offline", "press Escape", "wait 0.5", "click buttonPauseExit", "wait 0.5");
			Assert.Equal("Prize acquired: 5,000 coins", play.Text("textTimeTrialResultPrize"));

			play.Run("click buttonTimeTrialResultSuccessContinue", "wait 1");
			Assert.Equal("No Network", play.Text("panelTimeTrialNoNetwork/No Network"));
			play.Run("click buttonTimeTrialNoNetworkTryAgain", "wait 1");
			Assert.Equal("No Network", play.Text("panelTimeTrialNoNetwork/No Network"));

			play.Run("steam online", "click buttonTimeTrialNoNetworkTryAgain", "wait 1");
			Assert.Null(play.Text("panelTimeTrialNoNetwork/No Network"));
			Assert.Equal("0:40.000", play.Text("Racer Line 1 - Player One/textTime"));
			Assert.Equal(0, Wrappers());
		}

		[Fact]
		public void CompletingWithoutAGoalLapFailsAndTryAgainRestarts()
		{
			var play = ToTimeTrial(new Play().ToMainMenu(), 2);
			int coins = Play.Profile.coins;
			// 5 s of driving gives no goal lap, so completing fails with a 0:00.000 time, no coins
			// and no profile entry for trial 2. Try Again reloads RaceProvence with its countdown.
			// After a second fail, Continue reaches the No Network panel, whose Continue returns
			// to the card list.
			play.Run("hold UpArrow 5", "press Escape", "wait 0.5", "click buttonPauseExit", "wait 0.5");
			Assert.Equal("Time Trial Failed", play.Text("panelTimeTrialResultFail/Time Trial Failed"));
			Assert.Equal("0:00.000", play.Text("textTimeTrialResultFailTime"));
			Assert.Equal(coins, Play.Profile.coins);
			Assert.Null(Play.Profile.GetTimeTrialById(2));

			play.Run("click buttonTimeTrialResultFailTryAgain", "wait 1");
			Assert.Null(play.Text("textTimeTrialResultFailTime"));
			Assert.Equal("RaceProvence", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.NotNull(play.Text("txtCounter"));

			play.Run("wait 7", "press Escape", "wait 0.5", "click buttonPauseExit", "wait 0.5", "click buttonTimeTrialResultFailContinue", "wait 1");
			Assert.Equal("No Network", play.Text("panelTimeTrialNoNetwork/No Network"));
			play.Run("click buttonTimeTrialNoNetworkContinue", "wait 1");
			Assert.NotNull(play.Text("TimeTrialUI 2/buttonRace/Text"));
		}
	}
}
