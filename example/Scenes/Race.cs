// The host's scene builders for every race scene named in Configuration.json: the IRDS race system sized to the
// race (lap length, laps), cameras and minimap, race music and ambience, the network RPC object, GameController and
// the in-race interface (HUD, countdown, pause, prize, results, time-trial and online panels).
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Utility;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterRaces()
		{
			foreach (string scene in ConfigurationController.instance.racesConfiguration.Select(r => r.sceneName).Distinct())
				Engine.RegisterScene(scene, () => RaceScene(scene));
		}

		/// <summary>
		/// Builds a whole race scene in order: the IRDS system, cameras, sound, the RPC object,
		/// GameController, then the interface and the scenery.
		/// </summary>
		static void RaceScene(string scene)
		{
			// The first race with this scene name wins. For example, two races on one scene with 3
			// and 5 laps both get `laps = 3` if the 3-lap race comes first. A match always exists,
			// because the scene names come from the same list in RegisterRaces.
			var race = ConfigurationController.instance.racesConfiguration.First(r => r.sceneName == scene);
			var system = new GameObject("IRDS", typeof(IRDSManager), typeof(IRDSStatistics), typeof(IRDSPlaceCars), typeof(EndRaceForceStop));
			// The level variables are added apart from the other IRDS components so that the
			// race's track length and lap count can be set on them.
			var variables = system.AddComponent<IRDSLevelLoadVariables>();
			variables.trackLength = race.length;
			variables.laps = race.laps;
			new GameObject("Waypoints", typeof(IRDSWPManager));

			new GameObject("Main Camera", typeof(Camera), typeof(AudioListener), typeof(IRDSCarCamera)).tag = "MainCamera";
			// The minimap camera is orthographic and sits 100 units above whatever FollowTarget
			// follows, giving a top-down map.
			var minimapCamera = new GameObject("Minimap Camera", typeof(Camera), typeof(FollowTarget));
			minimapCamera.tag = "MinimapCamera";
			minimapCamera.GetComponent<Camera>().orthographic = true;
			minimapCamera.GetComponent<FollowTarget>().offset = new Vector3(0, 100, 0);
			new GameObject("Minimap");

			new GameObject("MainRaceMusic", typeof(AudioSource), typeof(MainRaceMusic));
			new GameObject("AmbienceArea Start", typeof(AmbienceArea));
			new GameObject("AmbienceArea Forest", typeof(AmbienceArea));
			// The view ID is fixed at 1, as in the online menu's RPCManager. Each client builds
			// this scene the same way, so the room's RPCs reach the same view on all of them.
			var rpc = new GameObject("RPCManager", typeof(PhotonView), typeof(RPCManager));
			rpc.GetComponent<PhotonView>().viewID = 1;

			GameController game = new GameObject("GameController").AddComponent<GameController>();
			// The car indicator template is parented under the GameController's prefab holder, not
			// the scene root.
			game.carIndicatorPrefab = Kit.UI("carIndicatorPrefab", Kit.Prefabs(game.transform), typeof(SpriteRenderer), typeof(CarIndicator));
			Kit.Wire(game, 1, "carTestPrefab", "playerCar");

			// Order matters here. The music object and the two ambience areas are made above, so
			// RaceScenery finds them and adds no duplicates. It then gives each area its looping
			// clip named from the object's name: "AmbienceArea Forest" becomes "forest", giving
			// "ambience forest".
			RaceInterface();
			RaceScenery(new GameObject("Scenery").transform);
		}

		/// <summary>
		/// Builds the race interface on one canvas. Each block creates a panel's children and then
		/// reaches them through the InterfaceController fields filled so far. For that reason, a
		/// parent must be Put before its children are looked up.
		/// </summary>
		static void RaceInterface()
		{
			InterfaceController ui = Kit.Menu<InterfaceController>();
			Transform canvas = ui.transform.parent;
			ui.mainCanvas = canvas.GetComponent<Canvas>();
			Transform prefabs = Kit.Prefabs(canvas);

			// The HUD: lap, position, lap times, gauges, messages.
			Transform hud = Kit.UI("HUD", canvas).transform;
			Kit.Put(ui, hud, "lapGroup", "positionGroup", "lapTime", "gauges", "signChecker", "panelWrongWay", "newLap:New Lap", "finalLap:Final Lap",
				"txtFinish:Finish", "bestLap", "goalLap", "textLapTime", "textCompleteEvent:Complete Event", "playerNamePanel");
			Kit.Label("Lap", ui.lapGroup.transform, "Lap");
			Kit.Put(ui, ui.lapGroup.transform, "txtPlayerLap", "txtEndLap");
			Kit.Label("Position", ui.positionGroup.transform, "Position");
			Kit.Put(ui, ui.positionGroup.transform, "txtPosition");
			Kit.Put(ui, ui.lapTime.transform, "textTime");
			// The array is sized to six to match the loop below. Each row's id is its index, 0 to
			// 5.
			ui.lapTimesUI = new LapTimeUI[6];
			for (int i = 0; i < 6; i++)
			{
				LapTimeUI row = Kit.UI<LapTimeUI>("LapTimeUI " + (i + 1), ui.lapTime.transform);
				row.id = i;
				row.textLapTime = Kit.UI<TextMeshProUGUI>("textLapTime", row.transform);
				row.star = Kit.Label("star", row.transform, "Best Lap").gameObject;
				ui.lapTimesUI[i] = row;
			}
			Kit.Put(ui, ui.gauges.transform, "rpmNeedle", "speedNeedle");
			ui.rpmNeedleSpeed = ui.speedNeedleSpeed = 5f;
			Kit.Label("Wrong Way", ui.panelWrongWay.transform, "Wrong Way");
			// Wrong Way is hidden by alpha 0 rather than deactivated, so it stays active and can
			// be faded in. This is why it is missing from the hidden list at the end.
			ui.panelWrongWay.AddComponent<CanvasGroup>().alpha = 0;
			ui.playerNamePanel.AddComponent<CanvasGroup>();
			Kit.Label("Best Lap", ui.bestLap.transform, "Best Lap");
			Kit.Put(ui, ui.bestLap.transform, "textBestTime");
			Kit.Label("Goal Time", ui.goalLap.transform, "Goal Time");
			Kit.Put(ui, ui.goalLap.transform, "textGoalTime");

			Kit.Put(ui, canvas, "panelCounter", "panelOnlineCounter", "panelOnlineMessage", "panelOnlineFail", "panelBackgroundOverlay",
				"panelPause", "panelPrize", "panelResults", "panelChampionshipResults", "panelTimeTrialResultSuccess",
				"panelTimeTrialResultFail", "panelTimeTrialUploadScore", "panelTimeTrialNoNetwork", "panelTimeTrialResults");
			Kit.Put(ui, ui.panelCounter.transform, "txtCounter");
			Kit.Label("Race Starts In", ui.panelOnlineCounter.transform, "Race Starts In");
			Kit.Put(ui, ui.panelOnlineCounter.transform, "txtOnlineCounter");
			Kit.Put(ui, ui.panelOnlineMessage.transform, "textOnlineMessage");
			Kit.Put(ui, ui.panelOnlineFail.transform, "buttonOnlineFailContinue:Continue");

			Kit.Label("Pause", ui.panelPause.transform, "Pause");
			Kit.Put(ui, ui.panelPause.transform, "buttonPauseContinue:Continue", "buttonPauseRestart:Restart", "buttonPauseOptions:Options", "buttonPauseExit");
			// Only an empty text is made here. The exit button's wording is filled in at run time.
			Kit.UI<TextMeshProUGUI>("Text", ui.buttonPauseExit.transform);   // its label is set by the script (race or time trial)

			// The prize: a cup for the first three places, the place's name for the others, the coins won.
			ui.panelPrize.AddComponent<CanvasGroup>();
			Kit.Put(ui, ui.panelPrize.transform, "panelPrize1", "panelPrize2", "panelPrize3", "panelPrizeOther", "panelFireworks", "textEndRace",
				"textPrizeLabel:Prize", "textPrize", "textPrizePosition", "buttonContinuePrize:Continue");
			// The three place panels are reached by name through reflection. For i = 2 this reads
			// panelPrize2, labels it "Second Place", then Puts imagePrize2 and imagePrize2Bar and
			// gives the bar a CanvasGroup.
			for (int i = 1; i <= 3; i++)
			{
				Transform place = ((GameObject)RaceField(ui, "panelPrize" + i)).transform;
				Kit.Label("Place", place, new[] { "First Place", "Second Place", "Third Place" }[i - 1]);
				Kit.Put(ui, place, "imagePrize" + i, "imagePrize" + i + "Bar");
				((GameObject)RaceField(ui, "imagePrize" + i + "Bar")).AddComponent<CanvasGroup>();
			}

			ui.panelResults.AddComponent<CanvasGroup>();
			Kit.Put(ui, ui.panelResults.transform, "textResults", "textTimeResults", "panelRacers", "buttonContinueResults:Continue");
			// The results and championship rows are laid out by a grid on their racer panels.
			ui.panelRacers.AddComponent<GridLayoutGroup>();
			ui.racerLinePrefab = RaceLine(typeof(RacerLineUI), "racerLinePrefab", prefabs);
			ui.panelChampionshipResults.AddComponent<CanvasGroup>();
			Kit.Label("Results", ui.panelChampionshipResults.transform, "Results");
			Kit.Put(ui, ui.panelChampionshipResults.transform, "panelChampionshipRacers", "buttonContinueChampionshipResults:Continue");
			ui.panelChampionshipRacers.AddComponent<GridLayoutGroup>();
			ui.racerLineChampionshipPrefab = RaceLine(typeof(RacerLineChampionshipUI), "racerLineChampionshipPrefab", prefabs);

			// The names over the cars and the minimap bullets follow their car.
			ui.playerNamePrefab = Kit.UI("playerNamePrefab", prefabs, typeof(TextMeshProUGUI), typeof(FollowTarget));
			ui.minimapEnemyBulletPrefab = Kit.UI("minimapEnemyBulletPrefab", prefabs, typeof(SpriteRenderer), typeof(FollowTarget));
			ui.minimapPlayerBulletPrefab = Kit.UI("minimapPlayerBulletPrefab", prefabs, typeof(SpriteRenderer), typeof(FollowTarget));

			// Time trials: the result panels and the leaderboard.
			Kit.Label("Time Trial Complete", ui.panelTimeTrialResultSuccess.transform, "Time Trial Complete");
			Kit.Put(ui, ui.panelTimeTrialResultSuccess.transform, "textTimeTrialResultSuccessTime", "textTimeTrialResultPrize", "buttonTimeTrialResultSuccessContinue:Continue");
			Kit.Label("Time Trial Failed", ui.panelTimeTrialResultFail.transform, "Time Trial Failed");
			Kit.Put(ui, ui.panelTimeTrialResultFail.transform, "textTimeTrialResultFailTime", "buttonTimeTrialResultFailContinue:Continue", "buttonTimeTrialResultFailTryAgain:Try Again");
			Kit.Label("Uploading Score", ui.panelTimeTrialUploadScore.transform, "Uploading Score");
			Kit.Put(ui, ui.panelTimeTrialUploadScore.transform, "buttonTimeTrialUploadScoreSkip:Skip");
			Kit.Label("No Network", ui.panelTimeTrialNoNetwork.transform, "No Network");
			Kit.Put(ui, ui.panelTimeTrialNoNetwork.transform, "buttonTimeTrialNoNetworkContinue:Continue", "buttonTimeTrialNoNetworkTryAgain:Try Again");
			Kit.Put(ui, ui.panelTimeTrialResults.transform, "textTimeChallengeLabel", "scrollRectResults", "buttonTimeTrialResultsContinue:Continue");
			// The scroll rect is given a Viewport and a Content inside it.
			ui.scrollRectResults.viewport = Kit.UI<RectTransform>("Viewport", ui.scrollRectResults.transform);
			ui.scrollRectResults.content = Kit.UI<RectTransform>("Content", ui.scrollRectResults.viewport);

			// Wiring runs once every field above has been Put.
			Kit.Wire(ui, canvas, 0);
			// Panels are deactivated only after everything under them is built and wired. The lap
			// banners, the finish text and the fireworks also start hidden until the race shows
			// them.
			foreach (GameObject hidden in new[] { ui.panelCounter, ui.panelOnlineCounter, ui.panelOnlineMessage, ui.panelOnlineFail,
				ui.panelBackgroundOverlay, ui.panelPause, ui.panelPrize, ui.panelResults, ui.panelChampionshipResults, ui.panelFireworks,
				ui.panelTimeTrialResultSuccess, ui.panelTimeTrialResultFail, ui.panelTimeTrialUploadScore, ui.panelTimeTrialNoNetwork,
				ui.panelTimeTrialResults, ui.newLap, ui.finalLap, ui.txtFinish.gameObject, ui.textCompleteEvent.gameObject })
				hidden.SetActive(false);
		}

		/// <summary>A results row prefab: position, name, car, time or points and prize, the avatar, a blinking highlight.</summary>
		static GameObject RaceLine(Type type, string name, Transform prefabs)
		{
			// The row template carries its script type and a CanvasGroup, and it is parented under
			// the prefab holder.
			GameObject line = Kit.UI(name, prefabs, type, typeof(CanvasGroup));
			// The type is passed at run time, so the template works for both RacerLineUI and
			// RacerLineChampionshipUI. Its public imageBlink field is reached by reflection on the
			// next line and starts hidden.
			Kit.Wire(line.GetComponent(type), 0);
			((Component)type.GetField("imageBlink").GetValue(line.GetComponent(type))).gameObject.SetActive(false);
			return line;
		}

		/// <summary>
		/// Reads a public instance field by name. If no such field exists, GetField returns null
		/// and the call throws, so a name typo fails at scene build time.
		/// </summary>
		static object RaceField(Component script, string name) => script.GetType().GetField(name).GetValue(script);
	}
}
