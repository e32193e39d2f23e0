/*
 * Checks the music, the ambience and the small scenery scripts of the menus and the RaceTuscany
 * scene, using the Play harness and lookups by GameObject name. Sound checks read the 'sound: '
 * lines, either from one Run's output or from play.Lines, the running list of all lines. Sounds
 * filters them by name prefix and strips the 7-character 'sound: ' tag. Scenery checks sample
 * transforms before and after a wait and compare angles or positions within a tolerance. Race
 * starts the first event's normal race, and a short wait catches the countdown.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Menu and race music, the sound scripts, the race scene's scenery and the finish and throttle helpers.</summary>
	public class SceneryTests
	{
		/// <summary>Boots to the main menu and loads the first event's race; waits past the countdown.</summary>
		static Play Race(float wait = 6)
		{
			var play = new Play().ToMainMenu();
			Play.Profile.raceType = PlayerData.RaceType.NORMAL;
			Play.Profile.lastPlayedEventId = 1;
			play.Run("load RaceTuscany", "wait " + wait);
			return play;
		}

		static string[] Sounds(IEnumerable<string> lines, string prefix) =>
			lines.Where(l => l.StartsWith("sound: " + prefix)).Select(l => l.Substring(7)).ToArray();

		static string[] Sounds(string output, string prefix) => Sounds(output.Split('\n'), prefix);

		/// <summary>
		/// GameObject.Find returns null for an inactive or missing object, so reading .transform
		/// then throws.
		/// </summary>
		static Transform Find(string name) => GameObject.Find(name).transform;

		static AudioSource Music(string name) => GameObject.Find(name).GetComponent<AudioSource>();

		static IRDSCarControllerAI Player => GameController.instance.playerCar;

		[Fact]
		public void MenuMusicPlaysEveryMainMenuClipOnceBeforeAnyRepeats()
		{
			var play = new Play().ToMainMenu();
			// 250 s covers five menu themes. The first three must be the three different clips in
			// any order, and the two that follow must differ from each other.
			play.Run("wait 250");
			string[] themes = Sounds(play.Lines, "menu_theme");
			Assert.Equal(5, themes.Length);
			Assert.Equal(new[] { "menu_theme_1", "menu_theme_2", "menu_theme_3" }, themes.Take(3).OrderBy(t => t));
			Assert.Equal(2, themes.Skip(3).Distinct().Count());
		}

		[Fact]
		public void EachMusicIsMutedByItsOwnSetting()
		{
			// start: false lets the mute setting be written before the host starts and the menu
			// music is created; each half of the test builds its own Play.
			var play = new Play(start: false);
			PlayerData.SetMenuMute(true);
			play.Host.Start();
			play.ToMainMenu();
			Assert.Empty(Sounds(play.Lines, "menu_theme"));
			Assert.True(Music("MainMenuMusic").mute);
			// Muting the menu alone must not silence the race theme; the second half checks the
			// reverse.
			Assert.NotEmpty(Sounds(play.Run("load RaceTuscany", "wait 2"), "race_theme"));

			play = new Play(start: false);
			PlayerData.SetRaceMute(true);
			play.Host.Start();
			play.ToMainMenu();
			Assert.NotEmpty(Sounds(play.Lines, "menu_theme"));
			Assert.Empty(Sounds(play.Run("load RaceTuscany", "wait 2"), "race_theme"));
			Assert.True(Music("MainRaceMusic").mute);
		}

		[Fact]
		public void MenuMusicIsGoneWhenTheLoadingScreenStartsOrARaceSceneLoads()
		{
			var play = new Play().ToMainMenu();
			// After two Return presses, Preload is active while the scene is still MenuEvent, yet
			// the menu music object is already gone and no theme plays for the next 70 s.
			play.Run("load MenuEvent", "wait 1");
			Assert.NotNull(GameObject.Find("MainMenuMusic"));
			play.Run("press Return", "wait 0.5", "press Return");
			Assert.True(Preload.instance.isActive);
			Assert.Contains("scene: MenuEvent", play.Run("show"));
			Assert.Null(GameObject.Find("MainMenuMusic"));
			Assert.Empty(Sounds(play.Run("wait 70"), "menu_theme"));

			// Quick race goes through the transition circle, not the loading screen: the race scene ends the music.
			play = new Play().ToMainMenu();
			// Half a second after Quick Race the music still exists; it is gone only once a race
			// scene is active.
			play.Run("click buttonQuickRace", "wait 0.5");
			Assert.NotNull(GameObject.Find("MainMenuMusic"));
			play.Run("wait 3");
			Assert.StartsWith("Race", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.Null(GameObject.Find("MainMenuMusic"));
		}

		[Fact]
		public void DistantCarsPassEvery15To20SecondsOutsideTheLobbyOnly()
		{
			var play = new Play().ToMainMenu();
			var passes = new List<int>();
			// Sampled once a second for 60 s: the distant pass must sound 2 to 4 times. The gap
			// bound of 21 allows for the 1 s sampling.
			for (int s = 1; s <= 60; s++)
				if (Sounds(play.Run("wait 1"), "distant_pass").Length > 0) passes.Add(s);
			Assert.InRange(passes.Count, 2, 4);
			// Zip with Skip(1) pairs each pass with the next: passes at 5, 22 and 40 give gaps of
			// 17 and 18.
			Assert.All(passes.Zip(passes.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 15, 21));

			Assert.Empty(Sounds(play.Run("load MenuLobby", "wait 40"), "distant_pass"));
			// The timer ran on in the lobby: the pass comes as soon as it is left.
			Assert.NotEmpty(Sounds(play.Run("load MainMenu2", "wait 0.1"), "distant_pass"));
		}

		[Fact]
		public void RaceMusicPlaysTheRaceGroupAndIsGoneBackInTheMenus()
		{
			var play = new Play().ToMainMenu();
			Play.Profile.raceType = PlayerData.RaceType.NORMAL;
			Play.Profile.lastPlayedEventId = 1;
			// 130 s of race music must cover three different race themes and no menu theme.
			string output = play.Run("load RaceTuscany", "wait 130");
			Assert.Equal(3, Sounds(output, "race_theme").Distinct().Count());
			Assert.Empty(Sounds(output, "menu_theme"));

			// A restart keeps the one race music playing: the restarted scene's copy is dropped before it starts.
			Assert.Empty(Sounds(play.Run("press Escape", "click buttonPauseRestart", "wait 6"), "race_theme"));
			// Exactly one MainRaceMusic is left after the restart, and it is not muted.
			Assert.Single(Object.FindObjectsOfType<MainRaceMusic>());
			Assert.False(Music("MainRaceMusic").mute);

			// Exiting to MenuEvent removes the race music object, and no race theme plays for the
			// next 70 s.
			play.Run("press Escape", "click buttonPauseExit", "wait 1");
			Assert.Contains("scene: MenuEvent", play.Run("show"));
			Assert.Null(GameObject.Find("MainRaceMusic"));
			Assert.Empty(Sounds(play.Run("wait 70"), "race_theme"));
		}

		[Fact]
		public void PauseSilencesTheRaceMusicAndTheAmbienceUntilTheRaceGoesOn()
		{
			var play = new Play().ToMainMenu();
			Play.Profile.raceType = PlayerData.RaceType.NORMAL;
			Play.Profile.lastPlayedEventId = 1;
			string output = play.Run("load RaceTuscany", "wait 6");
			// The forest area and the start area each start their ambience on load; the lines are
			// sorted because their order does not matter.
			Assert.Equal(new[] { "ambience forest", "ambience start" }, Sounds(output, "ambience").OrderBy(s => s));
			// Collected before pausing, so the same sources can be checked as muted on pause and
			// unmuted on continue.
			AudioSource[] ambience = Object.FindObjectsOfType<AmbienceArea>().Select(a => a.GetComponent<AudioSource>()).ToArray();

			play.Run("press Escape");
			Assert.True(InterfaceController.instance.panelPause.activeSelf);
			Assert.True(Music("MainRaceMusic").mute);
			Assert.All(ambience, a => Assert.True(a.mute));

			play.Run("click buttonPauseContinue");
			Assert.False(InterfaceController.instance.panelPause.activeSelf);
			Assert.False(Music("MainRaceMusic").mute);
			Assert.All(ambience, a => Assert.False(a.mute));
		}

		[Fact]
		public void PlaySoundAndCollidablePlayTheirNamedSound()
		{
			var play = Race();
			// from marks where this test's lines begin, so only the sounds it triggers are
			// compared; the empty prefix keeps every sound line.
			int from = play.Lines.Count;
			GameObject.Find("Crowd").SendMessage("Play");
			Assert.Equal(new[] { "crowd_cheer" }, Sounds(play.Lines.Skip(from), ""));
			// What hits the cone calls it, as the physics engine would.
			Transform cone = Find("Cone");
			cone.gameObject.SendMessage("Play", Player.transform.position);
			Assert.Equal(new[] { "crowd_cheer", "cone_hit" }, Sounds(play.Lines.Skip(from), ""));
		}

		[Fact]
		public void RotatorsTurnAtTheirSpeedAboutTheirAxis()
		{
			var play = Race();
			var rotators = new Dictionary<string, Vector3>
			{
				["Windmill"] = Vector3.right, ["Cogwheel"] = Vector3.right, ["Fan"] = Vector3.left, ["CogwheelOpposite"] = Vector3.left,
			};
			// The windmill's speed is set to 90, and the other rotators are expected to turn 30
			// degrees in 1 s. Each turn must lie within 1 degree of that angle about its axis.
			GameObject.Find("Windmill").GetComponent<windMillRotate>().speed = 90;
			var before = rotators.Keys.ToDictionary(n => n, n => Find(n).rotation);
			play.Run("wait 1");
			foreach (var r in rotators)
			{
				float degrees = r.Key == "Windmill" ? 90 : 30;
				// Inverse(before) * now gives the turn made during the wait, whatever the starting
				// orientation.
				Quaternion turned = Quaternion.Inverse(before[r.Key]) * Find(r.Key).rotation;
				Assert.True(Quaternion.Angle(turned, Quaternion.AngleAxis(degrees, r.Value)) < 1f, r.Key);
			}
		}

		[Fact]
		public void JumpGlidesBetweenItsPointsAndTheCameraFollowsBehindAndAbove()
		{
			var play = Race();
			// Sampled every 0.02 s for 2 s: the rock stays at pointB's x and moves between near 0
			// and just below pointB's height. The camera stays 10 units behind in z, at the rock's
			// x, above it and aimed at it (dot product over 0.999).
			Transform rock = Find("JumpingRock"), pointB = Find("pointB"), camera = Find("RockCamera");
			var heights = new List<float>();
			for (int i = 0; i < 100; i++)
			{
				play.Run("wait 0.02");
				heights.Add(rock.position.y);
				Assert.Equal(pointB.position.x, rock.position.x, 3);
				Assert.Equal(rock.position.z - 10, camera.position.z, 3);
				Assert.Equal(rock.position.x, camera.position.x, 3);
				Assert.True(camera.position.y > rock.position.y);
				Assert.True(Vector3.Dot(camera.forward, (rock.position - camera.position).normalized) > 0.999f);
			}
			Assert.InRange(heights.Min(), 0f, 0.2f);
			Assert.InRange(heights.Max(), pointB.position.y - 0.2f, pointB.position.y);
		}

		[Fact]
		public void BillboardFacesTheMainCameraAsItFollowsThePlayer()
		{
			var play = Race();
			Transform billboard = Find("Billboard"), camera = Camera.main.transform;
			Quaternion first = billboard.rotation;
			play.Run("hold UpArrow 4");
			Assert.NotEqual(first, billboard.rotation);
			// The billboard's forward axis points almost exactly away from the camera (dot below
			// -0.999); its rotation must also have changed as the camera moved.
			Assert.True(Vector3.Dot(billboard.forward, (camera.position - billboard.position).normalized) < -0.999f);
		}

		[Fact]
		public void CrateStaysPutUntilSomethingHitsItThenFalls()
		{
			var play = Race();
			Transform crate = Find("Crate");
			Vector3 start = crate.position;
			play.Run("hold UpArrow 3");
			Assert.Equal(start, crate.position);
			// The collision is sent by hand with the cone's collider; within 1 s the crate must
			// drop 4 to 6 units.
			crate.gameObject.SendMessage("OnCollisionEnter", new Collision(Find("Cone").GetComponent<Collider>()));
			play.Run("wait 1");
			Assert.InRange(start.y - crate.position.y, 4f, 6f);
		}

		[Fact]
		public void CarIndicatorSpinsOverThePlayersCarAndFadesOutAfterSevenSeconds()
		{
			// After a 1 s wait the indicator has turned 36 degrees. 4.5 s later it is still shown
			// and fully opaque, 1 s after that it is partly faded, and 1 s later it is disabled.
			var play = Race(1);
			Transform indicator = Player.transform.Find("carIndicatorPrefab(Clone)");
			SpriteRenderer sprite = indicator.GetComponent<SpriteRenderer>();
			Quaternion before = indicator.localRotation;
			play.Run("wait 1");
			Assert.Equal(36f, Quaternion.Angle(before, indicator.localRotation), 0);
			play.Run("wait 4.5");
			Assert.True(indicator.gameObject.activeSelf);
			Assert.Equal(1f, sprite.color.a);
			play.Run("wait 1");
			Assert.InRange(sprite.color.a, 0.1f, 0.9f);
			play.Run("wait 1");
			Assert.False(indicator.gameObject.activeSelf);
		}

		[Fact]
		public void FinishOfThePlayersCarIsLoggedByTheSceneAndTheCarsOwnLogger()
		{
			var play = Race(1);
			// The added component logs the player's finish alongside the scene. 150 s of throttle
			// must not finish the race yet; throttle is then held in 5 s steps until it does.
			// After 60 s more, 'FINISHED!' must appear exactly twice even though other cars have
			// also finished.
			Player.gameObject.AddComponent<FinishRaceEventTest>();
			string output = play.Run("hold UpArrow 150");
			Assert.False(Player.GetEndRace());
			Assert.DoesNotContain("log: FINISHED!", output);
			while (!Player.GetEndRace()) output += "\n" + play.Run("hold UpArrow 5");
			output += "\n" + play.Run("wait 60");
			Assert.Equal(2, output.Split('\n').Count(l => l == "log: FINISHED!"));
			Assert.True(IRDSStatistics.instance.GetAllDriversList().Count(c => c.GetEndRace()) > 1);
		}

		[Fact]
		public void AutoThrottleDrivesThePlayersCarWithFullThrottleLessTheBrake()
		{
			// Race(0.1) stops in the countdown. Racing is not yet allowed, but the script already
			// holds full throttle while the car stays at speed 0; the copy on an AI car is
			// disabled.
			var play = Race(0.1f);
			IRDSCarControllerAI ai = IRDSStatistics.instance.GetAllDriversList().First(c => c != Player);
			AutoThrottle auto = Player.gameObject.AddComponent<AutoThrottle>();
			AutoThrottle onAi = ai.gameObject.AddComponent<AutoThrottle>();
			play.Run("wait 0.1");
			Assert.False(IRDSStatistics.GetCanRace());
			Assert.Equal(1f, Player.GetCarInputs().GetThrottleInput());
			Assert.Equal(0f, Player.GetCarSpeed());
			Assert.False(onAi.enabled);

			play.Run("wait 8");
			Assert.True(IRDSStatistics.GetCanRace());
			Assert.True(Player.GetCarSpeed() > 10f);
			float speed = Player.GetCarSpeed();
			// Holding DownArrow for 1 s cuts the speed by over 5; once the key is released the
			// throttle is back at 1 and the speed recovers within 2 s.
			play.Run("hold DownArrow 1");
			Assert.True(Player.GetCarSpeed() < speed - 5f);
			play.Run("wait 2");
			Assert.True(Player.GetCarSpeed() > speed - 5f);
			Assert.Equal(1f, Player.GetCarInputs().GetThrottleInput());
		}
	}
}
