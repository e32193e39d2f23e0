/*
 * Drives the boot sequence and the main menus through a Play harness, using text commands such as
 * wait, press, click and select. The tests check the loaded scenes, the selection, the texts and
 * the sound lines that the commands print. Helpers read the current selection from the EventSystem
 * and list the loaded scenes by parsing what the show command prints. Each test builds its own
 * Play, and a test that wants a saved profile calls PlayerDataManager.Save after the Play exists.
 * The waits are chosen so that each check falls before or after the moment a fade, a shake, a
 * slide or a scene change happens.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>Starting the game: Company, Intro, the main menus, the screens over them and the message panel.</summary>
	public class BootTests
	{
		static GameObject Find(string name) => GameObject.Find(name);
		/// <summary>
		/// Name of the selected object, or "none" when nothing is selected, so the asserts compare
		/// plain strings rather than dereferencing null.
		/// </summary>
		static string Selected => EventSystem.current.currentSelectedGameObject?.name ?? "none";
		/// <summary>
		/// Keeps only the show lines that begin with "scene: " and cuts those 7 characters off, so
		/// output listing scene: MainMenu2 and scene: Credits yields { "MainMenu2", "Credits" } in
		/// printed order.
		/// </summary>
		static string[] Scenes(Play play) => play.Run("show").Split('\n').Where(l => l.StartsWith("scene: ")).Select(l => l.Substring(7)).ToArray();
		/// <summary>
		/// GameObject.Find only returns active objects, so a panel that has been deactivated counts
		/// as not shown.
		/// </summary>
		static bool MessageShown => Find("panelMessage") != null;

		/// <summary>A start on a saved profile (Continue shown) or a new one, at the main menu once it has slid in.</summary>
		static Play AtMainMenu(bool saved = false)
		{
			var play = new Play();
			// Saving once the Play exists and before ToMainMenu leaves a stored profile, which is
			// what makes the menu offer Continue.
			if (saved) PlayerDataManager.Save();
			return play.ToMainMenu();
		}

		[Fact]
		public void BootAppliesTheSavedSettingsFadesTheLogoShakesTheIntroAndOpensTheMainMenu()
		{
			// With start: false nothing runs yet, so the resolution and quality stored below are
			// in place before Host.Start.
			var play = new Play(start: false);
			PlayerData.SetResolution(4);
			PlayerData.SetQuality(1);
			play.Host.Start();
			play.Run("wait 0.1");
			// Resolution preset 4 and quality level 1 were stored before start, and within 0.1 s
			// the boot has applied them.
			Assert.Equal(Utils.GetResolution(4).width, Screen.width);
			Assert.Equal(Utils.GetResolution(4).height, Screen.height);
			Assert.Equal(1, QualitySettings.GetQualityLevel());
			Assert.Contains("sound: intro_play_native", play.Lines);

			Image logo = Find("imageCompany").GetComponent<Image>();
			// At 0.1 s the logo is only partly visible; the range is wide so the check doesn't
			// depend on the exact fade curve.
			Assert.InRange(logo.color.a, 0.05f, 0.5f);
			// At 1.1 s and again at 3.1 s the logo holds full alpha; by 4.5 s it is fading out,
			// with Company still the only scene.
			play.Run("wait 1");
			Assert.Equal(1f, logo.color.a, 3);
			play.Run("wait 2");
			Assert.Equal(1f, logo.color.a, 3);
			play.Run("wait 1.4");
			Assert.InRange(logo.color.a, 0.1f, 0.9f);
			Assert.Equal(new[] { "Company" }, Scenes(play));

			// At 5.1 s the engine sound plays and Intro has replaced Company.
			Assert.Contains("sound: logo_engine", play.Run("wait 0.6"));
			Assert.Equal(new[] { "Intro" }, Scenes(play));
			Transform shaking = Find("imageLogo").transform;
			// Ten samples, 0.02 s apart, of the logo's z angle; DeltaAngle turns a value such as
			// 359.3 into -0.7, so the shake shows as swings on both sides of zero, each within
			// about 0.8 degrees.
			float[] turns = Enumerable.Range(0, 10).Select(_ => { play.Run("wait 0.02"); return Mathf.DeltaAngle(0, shaking.localEulerAngles.z); }).ToArray();
			Assert.InRange(turns.Max(), 0.6f, 0.81f);
			Assert.InRange(turns.Min(), -0.81f, -0.6f);

			// Intro is still running after another 4.6 s and has given way to MainMenu2 within the
			// next 0.2 s, which pins the switch between those two waits.
			play.Run("wait 4.6");
			Assert.Equal(new[] { "Intro" }, Scenes(play));
			play.Run("wait 0.2");
			Assert.Equal(new[] { "MainMenu2" }, Scenes(play));
		}

		[Fact]
		public void MainMenuShowsTheVersionAndContinueOnlyForASavedProfile()
		{
			// With a fresh profile there is no Continue text, so the selection starts on New Game
			// and Down moves straight to Quick Race.
			var play = AtMainMenu();
			Assert.Equal(Constants.VERSION, play.Text("textVersion"));
			Assert.Null(play.Text("buttonContinue/Text"));
			Assert.Equal("buttonNewGame", Selected);
			play.Run("press DownArrow");
			Assert.Equal("buttonQuickRace", Selected);

			// With a saved profile Continue gets the first selection; Down then Return presses New
			// Game, which asks before it drops the progress.
			play = AtMainMenu(saved: true);
			Assert.Equal("Continue", play.Text("buttonContinue/Text"));
			Assert.Equal("buttonContinue", Selected);
			play.Run("press DownArrow", "press Return", "wait 0.5");
			Assert.Equal("Start a new game? Your current progress will be lost.", play.Text("textMessage"));
		}

		[Fact]
		public void CreditsAndReleaseNotesOpenOverTheMenuAndContinueClosesThem()
		{
			var play = AtMainMenu();
			// Credits opens on top of MainMenu2: both scenes are listed and the menu's own texts
			// still resolve. Return closes Credits and hands the selection back to buttonCredits.
			play.Run("click buttonCredits", "wait 2");
			Assert.Equal(new[] { "MainMenu2", "Credits" }, Scenes(play));
			Assert.Equal("Credits", play.Text("CreditsCanvas/textTitle"));
			Assert.Equal("New Game", play.Text("buttonNewGame/Text"));
			Assert.Equal("buttonContinue", Selected);
			play.Run("press Return", "wait 2");
			Assert.Equal(new[] { "MainMenu2" }, Scenes(play));
			Assert.Equal("buttonCredits", Selected);

			// Release notes close in the same way, but the selection then goes to buttonNewGame
			// rather than to the button that opened them.
			play.Run("click buttonReleaseNotes", "wait 2");
			Assert.Equal(new[] { "MainMenu2", "ReleaseNotes" }, Scenes(play));
			Assert.Equal("Release Notes", play.Text("ReleaseNotesCanvas/textTitle"));
			play.Run("click ReleaseNotesCanvas/buttonContinue", "wait 2");
			Assert.Equal(new[] { "MainMenu2" }, Scenes(play));
			Assert.Equal("buttonNewGame", Selected);
		}

		[Fact]
		public void ExitGameAsksFirstCancelKeepsTheGameContinueQuits()
		{
			var play = AtMainMenu();
			// Credits is selected first to show that Cancel returns focus to the Exit button that
			// raised the prompt, not to the earlier selection.
			play.Run("select buttonCredits", "click buttonExitGame", "wait 0.5");
			Assert.Equal("Do you really want to quit the game?", play.Text("panelMessage/Background/textMessage"));
			Assert.Equal("buttonMessageCancel", Selected);
			play.Run("press Return", "wait 0.5");
			Assert.False(MessageShown);
			Assert.False(play.Host.Finished);
			Assert.Equal("buttonExitGame", Selected);

			// Escape raises the same prompt, and Continue ends the game, which shows as
			// Host.Finished.
			play.Run("press Escape", "wait 0.5");
			Assert.True(MessageShown);
			play.Run("click buttonMessageContinue");
			Assert.True(play.Host.Finished);
		}

		[Fact]
		public void EscapeOpensTheExitPromptOnlyWithoutAMessageOrAnotherScene()
		{
			var play = AtMainMenu();
			play.Run("click buttonCredits", "wait 2");
			// While Credits is loaded, Escape neither opens the prompt nor plays a sound.
			string pressed = play.Run("press Escape", "wait 0.5");
			Assert.False(MessageShown);
			Assert.DoesNotContain("sound:", pressed);
			play.Run("press Return", "wait 2");

			play.Run("select buttonQuickRace", "press Escape", "wait 0.5");
			Assert.True(MessageShown);
			// A second Escape while the prompt is up is silent and leaves the prompt open with
			// Cancel selected.
			Assert.DoesNotContain("sound:", play.Run("press Escape", "wait 0.5"));
			Assert.True(MessageShown);
			Assert.Equal("buttonMessageCancel", Selected);
			play.Run("press Return", "wait 0.5");
			Assert.False(MessageShown);
			Assert.Equal("buttonQuickRace", Selected);
		}

		[Fact]
		public void OlderMainMenuSlidesInWritesSoonAndSinglePlayerPlaysItBackToMainMenu2()
		{
			var play = new Play();
			play.Run("load MainMenu", "wait 0.1");
			Transform single = Find("buttonSinglePlayer").transform, logo = Find("imageLogo").transform;
			// In the older menu the logo starts above y 100. The first press of Single Player
			// brings the logo down to 0 within 0.6 s and puts the button at x -150.
			Assert.True(single.position.x < -100 && logo.position.y > 100);
			Assert.Equal("", play.Text("textSoon") ?? "");
			play.Run("click buttonSinglePlayer", "wait 0.6");
			Assert.Equal(new[] { "MainMenu" }, Scenes(play));
			Assert.Equal(-150f, single.position.x, 3);
			Assert.Equal(0f, logo.position.y, 3);
			// The text is typed out over time: 0.6 s after the press only part of it shows, and
			// 0.3 s later all of it does.
			string soon = play.Text("textSoon");
			Assert.True(soon.Length > 0 && soon.Length < "Coming soon!".Length, soon);
			play.Run("wait 0.3");
			Assert.Equal("Coming soon!", play.Text("textSoon"));

			play.Run("press RightArrow");
			Assert.Equal("buttonMultiplayer", Selected);
			// Pressing Single Player a second time plays the selection sound and sends the logo
			// back up. 0.3 s later MainMenu2 replaces MainMenu.
			Assert.Contains("sound: menu_selection", play.Run("press LeftArrow", "press Return", "wait 0.5"));
			Assert.Equal(new[] { "MainMenu" }, Scenes(play));
			Assert.True(single.position.x < -100 && logo.position.y > 100);
			play.Run("wait 0.3");
			Assert.Equal(new[] { "MainMenu2" }, Scenes(play));
		}

		[Fact]
		public void ClicksAreIgnoredWhileTheMenuSlidesIn()
		{
			var play = new Play();
			PlayerDataManager.Save();
			play.Run("load MainMenu2");
			// Clicks made in the first 0.3 s of the slide-in play no sound. One second in,
			// Continue responds, and about 4 s after that the lobby is the only scene.
			Assert.DoesNotContain("sound: menu_selection", play.Run("click buttonContinue", "wait 0.3", "click buttonContinue"));
			play.Run("wait 0.7");
			Assert.Contains("sound: menu_selection", play.Run("click buttonContinue"));
			play.Run("wait 4");
			Assert.Equal(new[] { "MenuLobby" }, Scenes(play));
		}

		[Fact]
		public void MessagePanelHandsFocusBackOnCancelAndAfterAPlainMessage()
		{
			var play = AtMainMenu(saved: true);
			// Options is selected before New Game is clicked. This shows that Cancel gives focus
			// to New Game, the button that raised the message, and that the profile stays
			// unchanged.
			play.Run("select buttonOptions", "click buttonNewGame", "wait 0.5");
			Assert.Equal("Start a new game? Your current progress will be lost.", play.Text("textMessage"));
			Assert.Equal("Cancel", play.Text("buttonMessageCancel/Text"));
			play.Run("click buttonMessageCancel", "wait 0.5");
			Assert.False(MessageShown);
			Assert.Equal("buttonNewGame", Selected);
			Assert.False(Play.Profile.IsNew());

			// With the time scale at zero, the plain message below still opens and closes as the
			// waits pass.
			Time.timeScale = 0;
			Menu2Controller.instance.ShowMessage("Plain", Find("buttonCredits"));
			play.Run("wait 0.5");
			Assert.Equal("Plain", play.Text("textMessage"));
			// A plain message has no Cancel and selects Continue. Continue keeps the selection 0.1
			// s after Return, and only once the panel has closed does focus pass to the object
			// given to ShowMessage.
			Assert.Null(play.Text("buttonMessageCancel/Text"));
			Assert.Equal("buttonMessageContinue", Selected);
			play.Run("press Return", "wait 0.1");
			Assert.Equal("buttonMessageContinue", Selected);
			play.Run("wait 0.3");
			Assert.False(MessageShown);
			Assert.Equal("buttonCredits", Selected);
		}
	}
}
