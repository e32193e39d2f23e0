/*
 * Checks that the player's profile and the settings survive a restart: each test writes values,
 * then builds a new Play on the same PrefsPath and reads them back. The profile round trip goes
 * through PlayerDataManager.Save and Load. The settings go through PlayerData's static getters and
 * setters, with no Load or Save call. Defaults are asserted before anything is changed.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The profile and the settings persist.</summary>
	public class ProfileTests
	{
		[Fact]
		public void SavedProfileComesBackAfterRestart()
		{
			// A first Load on a new Play yields a new profile with 50,000 coins and car 10
			// selected; the assertions below pin those defaults.
			var play = new Play();
			PlayerDataManager.Load();
			Assert.True(Play.Profile.IsNew());
			Assert.Equal(50_000, Play.Profile.coins);
			Assert.Equal(10, Play.Profile.selectedCarId);

			PlayerData p = Play.Profile;
			p.coins = 1234;
			p.playerName = "Ana";
			p.avatarHelmetId = 2;
			p.avatarFaceId = 3;
			p.cars.Add(new PlayerData.CarProfile { id = 21, colorId = 4, upgradeLevel = 2, maxUpgradeLevel = 2 });
			p.events.Add(new PlayerData.EventProfile { id = 3, bestPosition = 1 });
			// Stores a best time of 61,000 for time trial 4 with its prize claimed; the 7 is
			// passed along and not checked after the reload.
			p.UpdateTimeTrialScore(4, 61000, 7, isPrizeClaimed: true);
			PlayerDataManager.Save();

			// Passing the first Play's PrefsPath reopens the same store, standing for a restart;
			// Load is called again so Play.Profile is read back from it.
			new Play(play.PrefsPath);
			PlayerDataManager.Load();
			PlayerData back = Play.Profile;
			Assert.False(back.IsNew());
			Assert.Equal(1234, back.coins);
			Assert.Equal("Ana", back.playerName);
			Assert.Equal(2, back.avatarHelmetId);
			Assert.Equal(3, back.avatarFaceId);
			Assert.Equal(4, back.GetCarById(21).colorId);
			Assert.Equal(2, back.GetCarById(21).upgradeLevel);
			Assert.Equal(1, back.GetEventById(3).bestPosition);
			Assert.Equal(61000, back.GetTimeTrialById(4).bestTime);
			Assert.True(back.GetTimeTrialById(4).isPrizeClaimed);
		}

		[Fact]
		public void SettingsGiveDefaultsUntilSet()
		{
			// start: false builds the harness without starting its host; the settings calls are
			// checked with no game running.
			var play = new Play(start: false);
			Assert.False(PlayerData.IsMenuMute());
			Assert.Equal(10, PlayerData.GetResolution());
			Assert.Equal(QualitySettings.GetQualityLevel(), PlayerData.GetQuality());
			Assert.Equal("", PlayerData.GetLanguage());
			Assert.Equal(KeyCode.UpArrow, PlayerData.GetKeyAcceleration());

			PlayerData.SetMenuMute(true);
			PlayerData.SetRaceMute(true);
			PlayerData.SetResolution(4);
			PlayerData.SetQuality(1);
			PlayerData.SetLanguage("tr");
			PlayerData.SetKeyAcceleration(KeyCode.W);

			// Only the store is reopened and no Save is called, so each setter is expected to
			// persist its value by itself.
			new Play(play.PrefsPath, start: false);
			Assert.True(PlayerData.IsMenuMute());
			Assert.True(PlayerData.IsRaceMute());
			Assert.Equal(4, PlayerData.GetResolution());
			Assert.Equal(1, PlayerData.GetQuality());
			Assert.Equal("tr", PlayerData.GetLanguage());
			Assert.Equal(KeyCode.W, PlayerData.GetKeyAcceleration());
		}
	}
}
