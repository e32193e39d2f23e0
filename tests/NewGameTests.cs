/*
 * Drives the game through the Play helper's text commands (load, click, type, press, wait, show)
 * along the new-game path: main menu to avatar, avatar to welcome, welcome to lobby, and Continue
 * straight from the main menu to the lobby. Each test makes its own Play on a fresh prefs file,
 * and Load or MainMenuWithSavedProfile puts it in the starting scene. Assertions sit between waits
 * that bracket each transition. For example, the circle is checked 0.5 s after a click while
 * MainMenu2 is still loaded, and the new scene is checked a second later.
 */
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>New game: the avatar, the welcome, the lobby with the player panel, and Continue from the main menu.</summary>
	public class NewGameTests
	{
		/// <summary>
		/// The exact text expected in textNameError when Continue is refused for a name that is too
		/// short.
		/// </summary>
		const string NameError = "Your name must have 3 to 15 characters.";

		/// <summary>
		/// Names of every loaded scene in SceneManager index order, so an additive load shows as
		/// two entries and a test can tell that one scene replaced another.
		/// </summary>
		static string[] Scenes() => Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name).ToArray();

		/// <summary>
		/// Skips the boot and loads the scene directly; the 0.1 s wait lets the scene start before
		/// the test asserts.
		/// </summary>
		static Play Load(string scene)
		{
			var play = new Play();
			play.Run("load " + scene, "wait 0.1");
			return play;
		}

		/// <summary>The main menu again after saving a profile with that name and coins, so it offers Continue.</summary>
		static Play MainMenuWithSavedProfile(string name, int coins)
		{
			// Boots to the menu first so the profile manager exists, then edits the in-memory
			// profile.
			Play play = new Play().ToMainMenu();
			Play.Profile.playerName = name;
			Play.Profile.coins = coins;
			// Saving before the reload writes the name and coins to this Play's prefs file.
			PlayerDataManager.Save();
			// The 2 s wait gives the reloaded menu time before the caller clicks.
			play.Run("load MainMenu2", "wait 2");
			return play;
		}

		/// <summary>
		/// Counts whole lines equal to line, so "sound: a\nsound: a\nx" with "sound: a" gives 2.
		/// </summary>
		static int Count(string lines, string line) => lines.Split('\n').Count(l => l == line);

		[Fact]
		public void NewGameOnAFreshProfileCoversTheScreenWhileTheAvatarLoads()
		{
			Play play = new Play().ToMainMenu();
			play.Run("click buttonNewGame", "wait 0.5");
			// Half a second after the click the circle is active and fading in past 0.3, while
			// MainMenu2 is still the only scene, so the screen is covered before the switch.
			Assert.True(TransitionCircle.instance.isActive);
			Assert.True(TransitionCircle.instance.innerCircleRend.material.GetFloat("_FadeIn") > 0.3f);
			Assert.Equal(new[] { "MainMenu2" }, Scenes());

			// A second later MenuAvatar has replaced the menu; the fresh profile is new and holds
			// the 50,000 starting coins.
			play.Run("wait 1");
			Assert.Equal(new[] { "MenuAvatar" }, Scenes());
			Assert.True(Play.Profile.IsNew());
			Assert.Equal(50_000, Play.Profile.coins);
			// Two seconds more and the circle has finished.
			play.Run("wait 2");
			Assert.False(TransitionCircle.instance.isActive);
		}

		[Fact]
		public void NewGameWithASavedProfileAsksFirstAndCancelKeepsIt()
		{
			Play play = MainMenuWithSavedProfile("Ana", 1234);
			play.Run("click buttonNewGame", "wait 0.5");
			// With a saved profile, New Game asks for confirmation before anything is reset.
			Assert.Equal("Start a new game? Your current progress will be lost.", play.Text("textMessage"));

			// Cancel leaves the scene, the saved coins and the screen untouched.
			play.Run("click buttonMessageCancel", "wait 1.5");
			Assert.Equal(new[] { "MainMenu2" }, Scenes());
			Assert.Equal(1234, Play.Profile.coins);
			Assert.False(TransitionCircle.instance.isActive);

			// Confirming resets the profile: 50,000 coins and an empty name replace Ana's 1234.
			play.Run("click buttonNewGame", "wait 0.5", "click buttonMessageContinue", "wait 1.5");
			Assert.Equal(new[] { "MenuAvatar" }, Scenes());
			Assert.Equal(50_000, Play.Profile.coins);
			Assert.True(string.IsNullOrEmpty(Play.Profile.playerName));
		}

		[Fact]
		public void AvatarContinueSavesTheProfileAndOpensTheWelcome()
		{
			Play play = Load("MenuAvatar");
			// With no part selected yet, one RightArrow steps the helmet from 0 to 1; the reload
			// below checks that value.
			play.Run("press RightArrow", "select inputTextName", "type Alex", "click buttonContinue", "wait 0.1");
			Assert.Equal(new[] { "MenuWelcome" }, Scenes());

			// A new Play on the same prefs path, then Load, so the asserts read what was written
			// to the file rather than what is in memory.
			new Play(play.PrefsPath);
			PlayerDataManager.Load();
			Assert.Equal("Alex", Play.Profile.playerName);
			Assert.Equal(1, Play.Profile.avatarHelmetId);
		}

		[Theory]
		[InlineData("buttonAvatarHelmet", "textAvatarHelmet", "imageAvatarHelmet", "Helmet")]
		[InlineData("buttonAvatarGoggles", "textAvatarGoggle", "imageAvatarGoggle", "Goggle")]
		[InlineData("buttonAvatarMoustache", "textAvatarMoustache", "imageAvatarMoustache", "Moustache")]
		[InlineData("buttonAvatarFace", "textAvatarFace", "imageAvatarFace", "Face")]
		public void AvatarPartsStepAndWrapAtBothEnds(string button, string counter, string image, string kind)
		{
			Play play = Load("MenuAvatar");
			// The helmet count serves as n for all four parts.
			int n = ConfigurationController.instance.avatarHelmetsConfiguration.Count;
			Sprite Picture() => GameObject.Find(image).GetComponent<Image>().sprite;

			// LeftArrow on the first option wraps to the last. The counter is 1-based and the
			// sprite index 0-based, so with n = 5 it shows "5/5" and "Helmet 4".
			string printed = play.Run("select " + button, "press LeftArrow");
			Assert.Contains("sound: AvatarChange", printed);
			Assert.Equal(n + "/" + n, play.Text(counter));
			Assert.Equal(kind + " " + (n - 1), Picture().name);

			// RightArrow from the last option wraps back to "1/n" and sprite 0, then steps on to
			// "2/n" and sprite 1.
			play.Run("press RightArrow");
			Assert.Equal("1/" + n, play.Text(counter));
			Assert.Equal(kind + " 0", Picture().name);
			play.Run("press RightArrow");
			Assert.Equal("2/" + n, play.Text(counter));
			Assert.Equal(kind + " 1", Picture().name);
			// Stepping the face also swaps the shadow sprite to the matching index.
			if (kind == "Face") Assert.Equal("Face Shadow 1", GameObject.Find("imageAvatarShadow").GetComponent<Image>().sprite.name);

			// Exactly one counter differs from "1/n", so stepping one part leaves the others
			// alone.
			int changed = new[] { "textAvatarHelmet", "textAvatarGoggle", "textAvatarMoustache", "textAvatarFace" }.Count(t => play.Text(t) != "1/" + n);
			Assert.Equal(1, changed);
			// Selection stays on the stepped button; Substring(10) strips the ten-character
			// "selected: " prefix.
			Assert.Equal(button, play.Run("show").Split('\n').First(l => l.StartsWith("selected: ")).Substring(10));
		}

		[Fact]
		public void AvatarCoughsWhistlesAndTwitchesOnItsTimers()
		{
			Play play = Load("MenuAvatar");
			var menu = Object.FindObjectOfType<AvatarMenuController>();
			GameObject mouth = menu.imageAvatarMouth.gameObject, cough = menu.imageAvatarMouthCough.gameObject, whistle = menu.imageAvatarMouthWhistle.gameObject;
			Transform moustache = menu.imageAvatarMoustache.transform;
			Assert.False(cough.activeSelf || whistle.activeSelf);
			// Kept to check that the whistle does not come before about ten seconds.
			float start = Time.time;

			// About 2 s in, the cough plays "ehem" and swaps the mouth image for the cough image.
			Assert.Contains("sound: ehem", play.Run("wait 2"));
			Assert.True(cough.activeSelf);
			Assert.False(mouth.activeSelf);
			// After 0.7 s more the cough is over and the normal mouth is back.
			play.Run("wait 0.7");
			Assert.False(cough.activeSelf);
			Assert.True(mouth.activeSelf);

			// The moustache twitches every 2-6 s; the whistle comes after 10-15 s and lasts 4 s.
			bool twitched = false;
			string printed = "";
			// Polls in 0.02 s steps, at most 650 times (13 s), until the whistle sound is printed.
			// DeltaAngle turns a z angle of 359 into -1, so tilts either way count as a twitch.
			for (int i = 0; i < 650 && !printed.Contains("sound: whistle"); i++)
			{
				printed = play.Run("wait 0.02");
				twitched |= Mathf.Abs(Mathf.DeltaAngle(0, moustache.localEulerAngles.z)) > 1f;
			}
			Assert.True(twitched);
			Assert.Contains("sound: whistle", printed);
			Assert.True(Time.time - start > 9.9f);
			Assert.True(whistle.activeSelf);
			Assert.False(mouth.activeSelf);
			// The whistle image stays for its 4 s and then gives way to the mouth.
			play.Run("wait 4.1");
			Assert.False(whistle.activeSelf);
			Assert.True(mouth.activeSelf);
		}

		/// <summary>
		/// "Al" has 2 characters and is refused, "Ali" has 3 and passes, and the 23-character name
		/// is cut to its first 15.
		/// </summary>
		[Theory]
		[InlineData("Al", "Al", false)]
		[InlineData("Ali", "Ali", true)]
		[InlineData("Alexander the Great One", "Alexander the G", true)]
		public void NameKeeps15CharactersAndUnder3RefusesContinue(string typed, string kept, bool accepted)
		{
			Play play = Load("MenuAvatar");
			string printed = play.Run("select inputTextName", "type " + typed, "click buttonContinue", "wait 0.1");
			// An accepted name moves on to the welcome and is stored exactly as kept.
			if (accepted)
			{
				Assert.Equal(new[] { "MenuWelcome" }, Scenes());
				Assert.Equal(kept, Play.Profile.playerName);
				return;
			}
			// A refused name keeps the avatar scene and the typed text, shows the error and plays
			// the locked sound.
			Assert.Equal(new[] { "MenuAvatar" }, Scenes());
			Assert.Equal(kept, play.Text("inputTextName"));
			Assert.Equal(NameError, play.Text("textNameError"));
			Assert.Contains("sound: menu_negative_inactive_locked", printed);
		}

		[Theory]
		[InlineData(true, "Racer Rita")]
		[InlineData(false, null)]
		public void NameFieldStartsWithTheSteamPersonaNameWhenSteamIsPresent(bool present, string shown)
		{
			var play = new Play();
			// The persona name is set before the steam command and the scene load, so the field
			// can pick it up when the avatar scene starts.
			Steamworks.SteamFriends.PersonaName = "Racer Rita";
			play.Run(present ? "steam online" : "steam offline", "load MenuAvatar", "wait 0.1");
			// A null shown means the show listing has no text line for the field at all.
			Assert.Equal(shown, play.Text("inputTextName"));
		}

		[Fact]
		public void EscapeOnTheAvatarGoesBackToTheMainMenu()
		{
			Play play = Load("MenuAvatar");
			// Escape leaves the avatar screen without saving and reloads MainMenu2.
			play.Run("press Escape", "wait 0.1");
			Assert.Equal(new[] { "MainMenu2" }, Scenes());
		}

		[Fact]
		public void WelcomeWritesTheTextRewardsTheCarAndSlidesDownToTheLobby()
		{
			Play play = Load("MenuAvatar");
			// 0.3 s after Continue, the welcome has unlocked the first achievement and is still
			// typing its text.
			string printed = play.Run("select inputTextName", "type Alex", "click buttonContinue", "wait 0.3");
			Assert.Contains("steam: achievement CG_ACH_01", printed);
			string full = SmartLocalization.LanguageManager.Instance.GetTextValue("Welcome Text");
			string part = play.Text("textWelcome");
			// Partly typed: 4 to 19 characters, always a prefix of the localized full text. part
			// is passed so a failure shows it.
			Assert.True(part.Length > 3 && part.Length < 20 && full.StartsWith(part), part);
			Transform car = MiniAvatarController.instance.panelCar.transform;
			// The reward car panel starts at scale 0.
			Assert.Equal(0f, car.localScale.x);

			// Return finishes the typing at once.
			play.Run("press Return");
			Assert.Equal(full, play.Text("textWelcome"));
			// About 0.6 s later the car and the face have grown to scale 1, the chime has played
			// and the reward text is shown.
			printed = play.Run("wait 0.6");
			Assert.Equal(1f, car.localScale.x, 3);
			Assert.Equal(1f, Object.FindObjectOfType<ArchibaldBehaviour>().archibaldFace.localScale.x, 3);
			Assert.Contains("sound: chime", printed);
			Assert.Equal("New car acquired!", play.Text("textReward"));
			// The reward text is cleared about 3 s later.
			play.Run("wait 3");
			Assert.True(string.IsNullOrEmpty(play.Text("textReward")));

			// The camera is taken from the welcome controller while that scene is still loaded.
			Camera camera = Object.FindObjectOfType<WelcomeMenuController>().mainCamera;
			// Continue loads the lobby additively, so both scenes are loaded together while the
			// camera moves.
			play.Run("wait 1", "click buttonContinue", "wait 0.2");
			Assert.Equal(new[] { "MenuWelcome", "MenuLobby" }, Scenes());
			play.Run("wait 1.2");
			// orthographicSize is half the view height, so with size 5 the camera must be below y
			// = -8.5, nearly one full screen height down.
			Assert.True(camera.transform.position.y < -2 * camera.orthographicSize + 1.5f);
			// After 0.5 s more the welcome scene is unloaded and the lobby shows the new name.
			play.Run("wait 0.5");
			Assert.Equal(new[] { "MenuLobby" }, Scenes());
			Assert.Equal("Alex", play.Text("playerName"));
			play.Run("wait 1");
			Assert.True(LobbyMenuController.instance.imageLobby.gameObject.activeSelf);
			// The lobby panel is shown and MenuLobby has become the active scene.
			Assert.Equal("MenuLobby", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void ContinueFromTheMainMenuGoesThroughTheCircleToTheLobbyWithThePlayerPanel()
		{
			Play play = MainMenuWithSavedProfile("Ana", 1234);
			// Continue also covers the screen with the circle before leaving MainMenu2.
			play.Run("click buttonContinue", "wait 0.5");
			Assert.True(TransitionCircle.instance.isActive);
			Assert.Equal(new[] { "MainMenu2" }, Scenes());

			play.Run("wait 1");
			Assert.Equal(new[] { "MenuLobby" }, Scenes());
			Assert.Equal("Ana", play.Text("playerName"));
			// The panel shows the saved name, the coins through Utils.GetCurrency, and car 10 with
			// its class.
			Assert.Equal(Utils.GetCurrency(1234), play.Text("playerCoins"));
			Assert.Equal(ConfigurationController.instance.GetCarById(10).carName, play.Text("carName"));
			Assert.Equal("Class D", play.Text("carClass"));
			// The car anchor holds one car object.
			Assert.Equal(1, MiniAvatarController.instance.carAnchor.transform.childCount);
		}

		[Theory]
		[InlineData("buttonGarage", "MenuGarage")]
		[InlineData("buttonEvents", "MenuEvent")]
		[InlineData("buttonTimeTrials", "MenuTimeTrials")]
		[InlineData("buttonOnline", "MenuOnline")]
		public void LobbyButtonsLoadTheirScenesAndStopTheAnnouncer(string button, string scene)
		{
			Play play = Load("MenuLobby");
			LobbyMenuController lobby = LobbyMenuController.instance;
			// announcerTween is private, so it is read by reflection to check that the lobby stops
			// it.
			var announcer = (Tween)typeof(LobbyMenuController).GetField("announcerTween", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lobby);
			Assert.True(announcer.IsPlaying());
			string printed = play.Run("click " + button, "wait 0.1");
			// Passes if the target scene alone is loaded, or if the printed output names it in
			// quotes.
			Assert.True(Scenes().SequenceEqual(new[] { scene }) || printed.Contains("'" + scene + "'"), printed);
			Assert.False(announcer.IsPlaying());
		}

		[Fact]
		public void LobbyOptionsOpenOverItAndEscapeReturnsToTheMainMenu()
		{
			Play play = Load("MenuLobby");
			// Options loads additively over the lobby, and the lobby's main canvas is hidden
			// meanwhile.
			play.Run("click buttonOptions", "wait 0.5");
			Assert.Equal(new[] { "MenuLobby", "MenuOptions" }, Scenes());
			Assert.False(LobbyMenuController.instance.mainCanvas.gameObject.activeSelf);

			// A fresh lobby, so the Escape check does not start from the options layer.
			play = Load("MenuLobby");
			play.Run("press Escape", "wait 0.1");
			Assert.Equal(new[] { "MainMenu2" }, Scenes());
		}

		[Fact]
		public void AnnouncerPlaysAfter5To9SecondsRepeatsAndStopsWhenTheLobbyIsLeft()
		{
			Play play = Load("MenuLobby");
			// No announcement in the first 4.8 s, exactly one by 9.8 s, and one more within the
			// next 26 s.
			Assert.DoesNotContain("sound: anons_1", play.Run("wait 4.8"));
			Assert.Equal(1, Count(play.Run("wait 5"), "sound: anons_1"));
			Assert.Equal(1, Count(play.Run("wait 26"), "sound: anons_1"));

			// After Escape leaves the lobby, none plays in 40 s.
			play.Run("press Escape");
			Assert.Equal(0, Count(play.Run("wait 40"), "sound: anons_1"));
		}

		[Fact]
		public void PanelDebugKeysWinEveryEventAndAddCoins()
		{
			Play play = Load("MenuLobby");
			// Each modifier alone with M changes nothing, and coins stay at the starting 50,000.
			play.Run("press RightShift M", "press RightAlt M");
			Assert.Equal(50_000, Play.Profile.coins);

			// Both modifiers with M add 10,000,000: 50,000 + 10,000,000 = 10,050,000, and the
			// panel shows the new sum.
			play.Run("press RightAlt RightShift M");
			Assert.Equal(10_050_000, Play.Profile.coins);
			Assert.Equal(Utils.GetCurrency(10_050_000), play.Text("playerCoins"));

			// Both modifiers with U set every configured event's best position to 1.
			play.Run("press RightAlt RightShift U");
			foreach (var e in ConfigurationController.instance.eventsConfiguration)
				Assert.Equal(1, Play.Profile.GetEventById(e.id).bestPosition);
		}
	}
}
