/*
 * Tests the options scene loaded additively over the main menu, the language menu, and texts in
 * the chosen language, reading Play's show listing. In that listing, "scene:" lines name loaded
 * scenes, "selected:" names the focused button, and other lines give object paths and texts.
 * Options boots to MainMenu2 and opens Options; prefsPath lets a test restart on the same saved
 * file. Highlight tells whether an arrow press actually stepped, since the ends of a range step
 * silently.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Options over the main menu, the language menu and the texts shown in the chosen language.</summary>
	public class OptionsTests
	{
		/// <summary>The main menu with Options loaded over it.</summary>
		static Play Options(string prefsPath = null)
		{
			var play = new Play(prefsPath);
			// One second for the menu before clicking Options, and 0.5 s for the options scene to
			// load.
			play.Run("load MainMenu2", "wait 1", "click buttonOptions", "wait 0.5");
			return play;
		}

		static bool Highlight(string printed) => printed.Contains("sound: menu_highlight");

		[Fact]
		public void OptionsOpensOverTheMainMenuAndBackRestoresIt()
		{
			var play = Options();
			string shown = play.Run("show");
			Assert.Contains("scene: MenuOptions", shown);
			// The trailing "\n" matches the exact name, not a longer one such as buttonVideoApply.
			Assert.Contains("selected: buttonVideo\n", shown);
			// The main menu's buttons drop out of the listing while Options covers it.
			Assert.DoesNotContain("Canvas/buttonNewGame", shown);
			Assert.Equal("Video", play.Text("buttonVideo/Text"));

			// Back unloads Options, puts focus back on buttonOptions and shows the menu again.
			play.Run("click buttonBack");
			shown = play.Run("show");
			Assert.DoesNotContain("scene: MenuOptions", shown);
			Assert.Contains("selected: buttonOptions\n", shown);
			Assert.Equal("New Game", play.Text("Canvas/buttonNewGame/Text"));

			// Opened again, it hides the caller again and closes once more.
			play.Run("click buttonOptions", "wait 0.5");
			// Reopened, the menu is hidden again, and Escape closes Options the same way Back
			// does.
			Assert.Null(play.Text("Canvas/buttonNewGame/Text"));
			play.Run("press Escape");
			Assert.Equal("New Game", play.Text("Canvas/buttonNewGame/Text"));
		}

		[Fact]
		public void VideoApplySavesAndAppliesResolutionAndQuality()
		{
			var play = Options();
			play.Run("click buttonVideo");
			// Defaults on a fresh profile: 1920x1080 and High.
			Assert.Equal("1920x1080", play.Text("textResolution"));
			Assert.Equal("High", play.Text("textQuality"));

			play.Run("select buttonResolution", "press LeftArrow", "press LeftArrow", "select buttonQuality", "press RightArrow");
			Assert.Equal("1680x1050", play.Text("textResolution"));
			Assert.Equal("Very High", play.Text("textQuality"));
			play.Run("click buttonVideoApply");

			// Two steps down from resolution index 10 give 8, and one step up from quality 3 gives
			// 4; Apply stores both, sets the screen and quality, and keeps focus on Video.
			Assert.Equal(8, PlayerData.GetResolution());
			Assert.Equal(4, PlayerData.GetQuality());
			Assert.Equal(1680, Screen.width);
			Assert.Equal(1050, Screen.height);
			Assert.Equal(4, QualitySettings.GetQualityLevel());
			Assert.Contains("selected: buttonVideo\n", play.Run("show"));
		}

		[Fact]
		public void VideoStepsStopAtBothEndsWithoutSound()
		{
			var play = Options();
			play.Run("click buttonVideo", "select buttonResolution");
			// RightArrow at the highest resolution does not move and plays no sound.
			Assert.False(Highlight(play.Run("press RightArrow")));
			Assert.Equal("1920x1080", play.Text("textResolution"));
			// Ten steps down from index 10 reach index 0, each with a sound; the eleventh is
			// silent.
			for (int i = 0; i < 10; i++) Assert.True(Highlight(play.Run("press LeftArrow")));
			Assert.False(Highlight(play.Run("press LeftArrow")));
			Assert.Equal(Utils.GetResolution(0).width + "x" + Utils.GetResolution(0).height, play.Text("textResolution"));

			play.Run("select buttonQuality");
			// Quality 3 steps up twice to 5 (Ultra), and a third press is silent.
			for (int i = 0; i < 2; i++) Assert.True(Highlight(play.Run("press RightArrow")));
			Assert.False(Highlight(play.Run("press RightArrow")));
			Assert.Equal("Ultra", play.Text("textQuality"));
			// Five steps down reach 0 (Very Low), and the sixth press is silent.
			for (int i = 0; i < 5; i++) play.Run("press LeftArrow");
			Assert.False(Highlight(play.Run("press LeftArrow")));
			Assert.Equal("Very Low", play.Text("textQuality"));
		}

		[Fact]
		public void CancelDiscardsVideoAndAudioEdits()
		{
			var play = Options();
			// Cancel leaves the stored index 10, the 1920 width and quality 3, and reopening shows
			// the saved values.
			play.Run("click buttonVideo", "select buttonResolution", "press LeftArrow", "select buttonQuality", "press LeftArrow",
				"click buttonVideoCancel");
			Assert.Equal(10, PlayerData.GetResolution());
			Assert.Equal(1920, Screen.width);
			Assert.Equal(3, QualitySettings.GetQualityLevel());
			play.Run("click buttonVideo");
			Assert.Equal("1920x1080", play.Text("textResolution"));
			Assert.Equal("High", play.Text("textQuality"));

			// Toggling menu music to Off and then cancelling keeps it unmuted and shows On again.
			play.Run("press Escape", "click buttonAudio", "select buttonMenuMusic", "press RightArrow");
			Assert.Equal("Off", play.Text("textMenuMusic"));
			play.Run("click buttonAudioCancel");
			Assert.False(PlayerData.IsMenuMute());
			play.Run("click buttonAudio");
			Assert.Equal("On", play.Text("textMenuMusic"));
		}

		[Fact]
		public void AudioApplySavesTheMutesAndResetsTheMenuMusic()
		{
			var play = Options();
			// Either arrow toggles On to Off.
			play.Run("click buttonAudio", "select buttonMenuMusic", "press LeftArrow", "select buttonRaceMusic", "press RightArrow");
			Assert.Equal("Off", play.Text("textMenuMusic"));
			Assert.Equal("Off", play.Text("textRaceMusic"));
			// The menu music source stays unmuted until Apply.
			AudioSource music = GameObject.Find("MainMenuMusic").GetComponent<AudioSource>();
			Assert.False(music.mute);

			play.Run("click buttonAudioApply");
			Assert.True(PlayerData.IsMenuMute());
			Assert.True(PlayerData.IsRaceMute());
			Assert.True(music.mute);
		}

		[Fact]
		public void LanguageChosenInOptionsShowsEverywhereAndSurvivesARestart()
		{
			var play = Options();
			// The confirm message and its button are already in Turkish, while the English button
			// keeps its own name.
			play.Run("click buttonLanguage", "click buttonTurkish", "wait 0.5");
			Assert.Equal("Bu dil kullanılsın mı?", play.Text("textMessage"));
			Assert.Equal("Devam", play.Text("buttonMessageContinue/Text"));
			Assert.Equal("English", play.Text("buttonEnglish/Text"));

			// Confirming relabels Options and the control mapper in Turkish, keeps focus on
			// Language, and the main menu follows.
			play.Run("click buttonMessageContinue", "wait 0.5");
			Assert.Equal("Görüntü", play.Text("buttonVideo/Text"));
			Assert.Contains("selected: buttonLanguage\n", play.Run("show"));
			play.Run("click buttonControls");
			Assert.Equal("Hızlanma", play.Text("Key Acceleration/Text"));
			play.Run("press Escape", "click buttonBack");
			Assert.Equal("Yeni Oyun", play.Text("Canvas/buttonNewGame/Text"));

			// A restart on the same prefs file reads "tr" back, and the preload and menu texts
			// come up in Turkish.
			var restarted = new Play(play.PrefsPath);
			Assert.Equal("tr", PlayerData.GetLanguage());
			restarted.Run("wait 0.1");
			Assert.Equal("Yükleniyor", Preload.instance.textLoading.text);
			restarted.Run("load MainMenu2", "wait 1");
			Assert.Equal("Yeni Oyun", restarted.Text("Canvas/buttonNewGame/Text"));
		}

		[Fact]
		public void DecliningALanguageGoesBackToThePreviousOne()
		{
			var play = Options();
			// Declining puts back "en" and the English labels.
			play.Run("click buttonLanguage", "click buttonPortuguese", "wait 0.5");
			Assert.Equal("Usar este idioma?", play.Text("textMessage"));
			play.Run("click buttonMessageCancel", "wait 0.5");
			Assert.Equal("en", PlayerData.GetLanguage());
			Assert.Equal("Language", play.Text("buttonLanguage/Text"));
			play.Run("click buttonBack");
			Assert.Equal("New Game", play.Text("Canvas/buttonNewGame/Text"));
		}

		[Fact]
		public void ControlMapperHidesTheCanvasUntilEscape()
		{
			var play = Options();
			// The control mapper replaces the options canvas and shows each key binding.
			play.Run("click buttonControls");
			string shown = play.Run("show");
			Assert.DoesNotContain("buttonVideo", shown);
			Assert.Contains("controlMapper/Background/Key Acceleration/textKey: UpArrow", shown);

			// Escape closes the mapper and restores the options list, with focus on Controls.
			play.Run("press Escape", "wait 0.1");
			shown = play.Run("show");
			Assert.Contains("selected: buttonControls\n", shown);
			Assert.Contains("scene: MenuOptions", shown);
			Assert.DoesNotContain("controlMapper", shown);
			Assert.Equal("Video", play.Text("buttonVideo/Text"));
		}

		[Fact]
		public void EscapeClosesTheTopmostLayerFirst()
		{
			var play = Options();
			// Escape on the confirm message works like Cancel: the message goes, focus returns to
			// Language and "en" stays.
			play.Run("click buttonLanguage", "click buttonTurkish", "wait 0.5");
			play.Run("press Escape", "wait 0.5");
			string shown = play.Run("show");
			Assert.DoesNotContain("textMessage", shown);
			Assert.Contains("selected: buttonLanguage\n", shown);
			Assert.Equal("en", PlayerData.GetLanguage());

			// Escape in the audio panel goes back to the options list only.
			play.Run("click buttonAudio", "press Escape");
			Assert.Contains("selected: buttonAudio\n", play.Run("show"));
			Assert.Contains("scene: MenuOptions", play.Run("show"));

			// One more Escape closes Options and leaves no message panel behind.
			play.Run("press Escape");
			shown = play.Run("show");
			Assert.DoesNotContain("scene: MenuOptions", shown);
			Assert.DoesNotContain("panelMessage", shown);
		}

		[Fact]
		public void LanguageMenuSlidesInAndContinueGoesToTheMainMenuInThatLanguage()
		{
			var play = new Play();
			play.Run("load MenuLanguage", "wait 0.1");
			// The language buttons start away from y = 100 and slide there with a whoosh within
			// 1.5 s.
			Assert.NotEqual(100f, GameObject.Find("buttonEnglish").transform.position.y);
			Assert.Contains("sound: whoosh", play.Run("wait 1.5"));
			Assert.Equal(100f, GameObject.Find("buttonEnglish").transform.position.y, 2);
			Assert.Equal("English", play.Text("buttonEnglish/Text"));

			// The confirm message is already in Portuguese.
			play.Run("click buttonPortuguese", "wait 0.5");
			Assert.Equal("Usar este idioma?", play.Text("textMessage"));
			Assert.Equal("Continuar", play.Text("buttonMessageContinue/Text"));
			// For a moment after Continue the language scene is still loaded; a second later the
			// main menu shows Portuguese and "pt-BR" is stored.
			play.Run("click buttonMessageContinue", "wait 0.3");
			Assert.Contains("scene: MenuLanguage", play.Run("show"));
			play.Run("wait 1");
			Assert.Equal("Novo Jogo", play.Text("Canvas/buttonNewGame/Text"));
			Assert.Equal("pt-BR", PlayerData.GetLanguage());
		}

		[Fact]
		public void LanguageMenuCancelRestoresThePreviousLanguageAndEscapeGoesBack()
		{
			var play = new Play();
			play.Run("load MenuLanguage", "wait 1.5", "click buttonTurkish", "wait 0.5");
			// The language menu applies the choice before confirmation, so "tr" is stored while
			// the message is open.
			Assert.Equal("tr", PlayerData.GetLanguage());
			// Cancel restores "en" and keeps focus on the Turkish button; Escape then goes back to
			// MainMenu2 in English.
			play.Run("click buttonMessageCancel", "wait 0.5");
			Assert.Equal("en", PlayerData.GetLanguage());
			Assert.Contains("selected: buttonTurkish\n", play.Run("show"));

			play.Run("press Escape", "wait 1.5");
			Assert.Contains("scene: MainMenu2", play.Run("show"));
			Assert.Equal("New Game", play.Text("Canvas/buttonNewGame/Text"));
		}
	}
}
