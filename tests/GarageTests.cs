/*
 * Exercises the garage scene: the car cards named "CarUI id", the buy and tune popup, and what
 * each purchase or change writes to the saved profile. Garage enters MenuGarage through Play.At
 * with an optional profile setup. Car builds a car profile whose current and highest bought
 * upgrade levels are equal. Saved parses the JSON stored under PLAYER_DATA_KEY, so a test can tell
 * a saved change from one that exists only in memory. The tests start from 50,000 coins, and Steam
 * calls show up as "steam:" lines in the command output.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>The garage: the car list, buying, selecting and tuning cars, the collection stats, Escape.</summary>
	public class GarageTests
	{
		static Play Garage(Action<PlayerData> setup = null) => Play.At("MenuGarage", setup, 0.5f);

		/// <summary>
		/// upgradeLevel and maxUpgradeLevel both take level, as for a car on which every level up
		/// to it has been bought.
		/// </summary>
		static PlayerData.CarProfile Car(int id, int level = 0, int color = 0) =>
			new PlayerData.CarProfile { id = id, colorId = color, upgradeLevel = level, maxUpgradeLevel = level };

		/// <summary>The profile as last saved.</summary>
		static PlayerData Saved() => JsonUtility.FromJson<PlayerData>(PlayerPrefs.GetString(PlayerDataManager.PLAYER_DATA_KEY));

		/// <summary>
		/// Reads a Slider by object path; the object must be active, since GameObject.Find returns
		/// null otherwise.
		/// </summary>
		static float Value(string slider) => GameObject.Find(slider).GetComponent<Slider>().value;

		/// <summary>
		/// A popup that has been deactivated reads as closed, because Find only sees active
		/// objects.
		/// </summary>
		static bool PopupOpen => GameObject.Find("panelPopup") != null;

		[Fact]
		public void ListShowsNamePriceUseAndTuneAndScrollsToTheSelectedClass()
		{
			// Owned cars are 10, 21 at level 2, and 50. The list shows a price for cars not owned,
			// Use for owned ones and Tune for the selected car 10, which also carries the mini
			// avatar and the shown head image.
			Play play = Garage(p => { p.cars.Add(Car(21, level: 2)); p.cars.Add(Car(50)); });
			Assert.Equal("Piccola Sport", play.Text("CarUI 11/textCarName"));
			Assert.Equal("16,000", play.Text("CarUI 11/textCarPrice"));
			Assert.Equal("Use", play.Text("CarUI 21/textCarPrice"));
			Assert.Equal("Tune", play.Text("CarUI 10/textCarPrice"));
			Assert.Equal("Flag IT", GameObject.Find("CarUI 11/imageFlag").GetComponent<Image>().sprite.name);
			// The sliders show each car's stats, for car 21 those at its level 2.
			Assert.Equal(0.62f, Value("CarUI 21/sliderHandling"), 3);
			Assert.Equal(0.40f, Value("CarUI 11/sliderAcceleration"), 3);
			Assert.Equal("imageHead", GameObject.Find("avatarMini").transform.parent.name);
			Assert.Equal("CarUI 10", GameObject.Find("avatarMini").transform.parent.parent.name);
			Assert.True(GameObject.Find("CarUI 10/imageHead").GetComponent<Image>().enabled);
			Assert.False(GameObject.Find("CarUI 11/imageHead").GetComponent<Image>().enabled);
			// Special car 50 is listed because it is owned, while 51, which isn't owned, has no
			// card.
			Assert.Equal("Berlinette des Cols", play.Text("CarUI 50/textCarName"));
			Assert.Null(GameObject.Find("CarUI 51"));

			var content = GameObject.Find("panelContent").GetComponent<RectTransform>();
			Assert.Equal(0f, content.offsetMax.y);
			// Two presses down reach a card whose name starts with CarUI 2. The content then
			// scrolls by 848 to bring that card's class into view.
			play.Run("press DownArrow", "press DownArrow", "wait 0.6");
			Assert.StartsWith("selected: CarUI 2", play.Run("show").Split('\n')[1]);
			Assert.Equal(848f, content.offsetMax.y, 1);
		}

		[Fact]
		public void WithoutASpecialCarTheSpecialPanelStaysHidden()
		{
			// Without car 50 the special category panel isn't active, while class A's panel is.
			Garage();
			Assert.Null(GameObject.Find("panelCategorySpecial"));
			Assert.NotNull(GameObject.Find("panelCategoryA"));
		}

		[Fact]
		public void BuyingTakesTheCoinsAddsTheCarInItsColourAndSaves()
		{
			Play play = Garage();
			// Clicking an affordable car that isn't owned opens the buy popup with colour 4 marked
			// and no upgrade button.
			play.Run("click CarUI 13", "wait 0.5");
			Assert.Equal("Cornfield Coupe", play.Text("carNamePopup"));
			Assert.Equal("Buy for 22,000", play.Text("textPricePopup"));
			Assert.Equal(0.44f, Value("sliderHandlerPopup"), 3);
			Assert.Null(GameObject.Find("buttonUpgradePopup"));
			Assert.True(GameObject.Find("ColorButton 4/imageIndicator").activeSelf);

			// Right moves the colour from 4 to 5, Down reaches buy and Return buys. 22,000 off
			// 50,000 leaves 28,000 in memory, in the save and on screen, and the car keeps colour
			// 5. The collection stat rises to 2 with the new car.
			string lines = play.Run("press RightArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.Contains("sound: buyCar", lines);
			Assert.Contains("steam: achievement CG_ACH_05", lines);
			Assert.Contains("steam: stat MAX_CARS_COLLECTED = 2", lines);
			Assert.Equal(28_000, Play.Profile.coins);
			Assert.Equal(5, Play.Profile.GetCarById(13).colorId);
			Assert.Equal(5, Saved().GetCarById(13).colorId);
			Assert.Equal(28_000, Saved().coins);
			Assert.Equal("28,000", play.Text("playerCoins"));
			Assert.Equal("New car acquired!", play.Text("textReward"));
			Assert.Equal("Use", play.Text("CarUI 13/textCarPrice"));
			Assert.False(PopupOpen);
		}

		[Fact]
		public void ACarThePlayerCannotAffordPlaysTheLockedSoundAndNothingChanges()
		{
			Play play = Garage();
			// Car 40 costs more than the 50,000 on hand, so the click plays the locked sound and
			// opens no popup.
			string lines = play.Run("click CarUI 40", "wait 0.5");
			Assert.Contains("sound: menu_negative_inactive_locked", lines);
			Assert.False(PopupOpen);
			Assert.Equal(50_000, Play.Profile.coins);
			Assert.Null(Play.Profile.GetCarById(40));
			Assert.Equal("50,000", play.Text("playerCoins"));
		}

		[Fact]
		public void CancelOrEscapeClosesThePopupThenEscapeGoesBackToTheLobby()
		{
			Play play = Garage();
			// Cancel and Escape each close the popup without buying. Only an Escape with no popup
			// open leaves for the lobby.
			play.Run("click CarUI 11", "wait 0.5", "click buttonCancelPopup", "wait 0.5");
			Assert.False(PopupOpen);
			play.Run("click CarUI 11", "wait 0.5", "press Escape", "wait 0.5");
			Assert.False(PopupOpen);
			Assert.Equal("MenuGarage", SceneManager.GetActiveScene().name);
			Assert.Null(Play.Profile.GetCarById(11));
			Assert.Equal(50_000, Play.Profile.coins);

			string lines = play.Run("press Escape", "wait 0.5");
			Assert.Contains("sound: menu_cancel_back", lines);
			Assert.Equal("MenuLobby", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void SelectingAnOwnedCarMakesItTheSelectedCarAndSaves()
		{
			Play play = Garage(p => p.cars.Add(Car(21)));
			// Clicking an owned car that isn't selected uses it with no popup. It becomes the
			// saved selection, the Use and Tune labels swap, and the avatar moves to its card.
			string lines = play.Run("click CarUI 21", "wait 0.2");
			Assert.Contains("sound: garage_use", lines);
			Assert.False(PopupOpen);
			Assert.Equal(21, Play.Profile.selectedCarId);
			Assert.Equal(21, Saved().selectedCarId);
			Assert.Equal("Tune", play.Text("CarUI 21/textCarPrice"));
			Assert.Equal("Use", play.Text("CarUI 10/textCarPrice"));
			Assert.Equal("CarUI 21", GameObject.Find("avatarMini").transform.parent.parent.name);
			Assert.Equal("Svelta 1600", play.Text("carName"));
		}

		[Fact]
		public void TuningWrapsTheColoursComparesTheLevelAndChargesIt()
		{
			Play play = Garage();
			// Clicking the selected car opens the tune popup at upgrade 0. Left and Right move the
			// colour marker, which wraps between ColorButton 1 and 13, and only the current
			// colour's indicator is active.
			Assert.Contains("sound: garage_tune", play.Run("click CarUI 10", "wait 0.5"));
			Assert.Equal("Upgrade 0", play.Text("textUpgradePopup"));
			play.Run("press LeftArrow");
			Assert.True(GameObject.Find("ColorButton 13/imageIndicator").activeSelf);
			play.Run("press RightArrow", "press RightArrow");
			Assert.True(GameObject.Find("ColorButton 1/imageIndicator").activeSelf);
			Assert.Null(GameObject.Find("ColorButton 13/imageIndicator"));

			// Down then Right twice previews upgrade 2 at 3,000. Handling shows 0.38, the up
			// slider 0.48 and the down slider 0.
			play.Run("press DownArrow", "press RightArrow", "press RightArrow", "wait 0.3");
			Assert.Equal("Upgrade 2", play.Text("textUpgradePopup"));
			Assert.Equal("3,000", play.Text("textUpgradePricePopup"));
			Assert.Equal(0.38f, Value("sliderHandlerPopup"), 3);
			Assert.Equal(0.48f, Value("sliderHandlerUpPopup"), 3);
			Assert.Equal(0f, Value("sliderHandlerDownPopup"), 3);

			// Buying takes 3,000 off 50,000, leaving 47,000, and saves level 2 as both current and
			// highest with colour 1. The card's handling slider takes the new 0.48.
			string lines = play.Run("press DownArrow", "press Return", "wait 0.5");
			Assert.Contains("sound: buyCar", lines);
			Assert.Contains("steam: achievement CG_ACH_13", lines);
			PlayerData.CarProfile car = Saved().GetCarById(10);
			Assert.Equal((2, 2, 1), (car.upgradeLevel, car.maxUpgradeLevel, car.colorId));
			Assert.Equal(47_000, Saved().coins);
			Assert.Equal("47,000", play.Text("playerCoins"));
			Assert.Equal("Car upgraded!", play.Text("textReward"));
			Assert.Equal(0.48f, Value("CarUI 10/sliderHandling"), 3);
			Assert.False(PopupOpen);
		}

		[Fact]
		public void UpgradesChargeOnlyTheLevelsAboveTheHighestBought()
		{
			// With level 2 already bought, going down to 1 shows no price. Handling shows 0.43 and
			// the down slider 0.48, with the up slider at 0.
			Play play = Garage(p => p.GetCarById(10).upgradeLevel = p.GetCarById(10).maxUpgradeLevel = 2);
			play.Run("click CarUI 10", "wait 0.5", "press DownArrow", "press LeftArrow", "wait 0.3");
			Assert.Equal("Upgrade 1", play.Text("textUpgradePopup"));
			Assert.Null(play.Text("textUpgradePricePopup"));
			Assert.Equal(0.43f, Value("sliderHandlerPopup"), 3);
			Assert.Equal(0f, Value("sliderHandlerUpPopup"), 3);
			Assert.Equal(0.48f, Value("sliderHandlerDownPopup"), 3);

			// Confirming the free change plays the plain selection sound and saves level 1 with
			// the highest level kept at 2. Coins stay at 50,000.
			Assert.Contains("sound: menu_selection", play.Run("press DownArrow", "press Return", "wait 0.5"));
			Assert.Equal((1, 2), (Saved().GetCarById(10).upgradeLevel, Saved().GetCarById(10).maxUpgradeLevel));
			Assert.Equal(50_000, Saved().coins);

			// From level 1, going to 3 costs 2,500, against 3,000 for going from 0 to 2, since
			// only the levels above the highest bought one are charged. Saving raises both levels
			// to 3 and leaves 47,500.
			play.Run("click CarUI 10", "wait 0.5", "press DownArrow", "press RightArrow", "press RightArrow");
			Assert.Equal("2,500", play.Text("textUpgradePricePopup"));
			play.Run("press DownArrow", "press Return", "wait 0.5");
			Assert.Equal((3, 3), (Saved().GetCarById(10).upgradeLevel, Saved().GetCarById(10).maxUpgradeLevel));
			Assert.Equal(47_500, Saved().coins);
		}

		[Fact]
		public void AnUpgradeThePlayerCannotAffordIsRefusedAndNothingChanges()
		{
			// With 2,000 coins the 3,000 upgrade is refused with the back sound. The popup stays
			// open, the levels stay at 0 and nothing is saved: the key doesn't even exist.
			Play play = Garage(p => p.coins = 2000);
			play.Run("click CarUI 10", "wait 0.5", "press DownArrow", "press RightArrow", "press RightArrow", "press DownArrow");
			string lines = play.Run("press Return", "wait 0.5");
			Assert.Contains("sound: menu_cancel_back", lines);
			Assert.DoesNotContain("sound: buyCar", lines);
			Assert.True(PopupOpen);
			Assert.Equal(2000, Play.Profile.coins);
			Assert.Equal((0, 0), (Play.Profile.GetCarById(10).upgradeLevel, Play.Profile.GetCarById(10).maxUpgradeLevel));
			Assert.False(PlayerPrefs.HasKey(PlayerDataManager.PLAYER_DATA_KEY));
			Assert.Equal("2,000", play.Text("playerCoins"));
		}

		[Fact]
		public void ASpecialCarWithoutColourChoiceShowsOnlyItsColourAndNoUpgrade()
		{
			// Car 50 in colour 3 gets a single colour button, no upgrade button and Continue
			// preselected. Return keeps colour 3 and charges nothing.
			Play play = Garage(p => { p.cars.Add(Car(50, color: 3)); p.selectedCarId = 50; });
			play.Run("click CarUI 50", "wait 0.5");
			Assert.Equal("Berlinette des Cols", play.Text("carNamePopup"));
			Assert.Null(GameObject.Find("buttonUpgradePopup"));
			Assert.Equal(new[] { "ColorButton 3" }, UnityEngine.Object.FindObjectsOfType<ColorButton>().Select(b => b.name).ToArray());
			Assert.Equal("selected: buttonContinuePopup", play.Run("show").Split('\n')[1]);

			play.Run("press Return", "wait 0.5");
			Assert.Equal(3, Saved().GetCarById(50).colorId);
			Assert.Equal(50_000, Saved().coins);
		}

		[Fact]
		public void TheCollectionStatsAndAchievementsAreAskedForOnEntry()
		{
			Play play = new Play();
			// The cars are added to Play.Profile before MenuGarage loads, and entering the garage
			// alone reports the achievements and stats: 5 cars collected, 2 of them counted as
			// Italian.
			foreach (int id in new[] { 11, 21, 45, 50, 24 }) Play.Profile.cars.Add(Car(id));
			string lines = play.Run("load MenuGarage", "wait 0.5");
			Assert.Contains("steam: achievement CG_ACH_17", lines);
			Assert.Contains("steam: achievement CG_ACH_05", lines);
			Assert.Contains("steam: achievement CG_ACH_06", lines);
			Assert.Contains("steam: stat MAX_ITALIAN_CARS = 2", lines);
			Assert.Contains("steam: stat MAX_CARS_COLLECTED = 5", lines);
		}
	}
}
