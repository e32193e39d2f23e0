/*
 * Runs the time trials selection screen. Start lays the trial cards out as horizontal pages one
 * screen width apart and opens on the last trial raced. It fills each card's poster, gold trophy
 * and ranking, then checks for prize cars earned. Update follows the focused UI element and slides
 * the content to the page holding it, keeping the bullet indicators in step. Clicking a card opens
 * the race detail panel, whose race button saves the chosen trial and loads its scene. Focus
 * passes between cards, detail panel and prize panel through the EventSystem as each opens or
 * closes.
 */
using System;
using DG.Tweening;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Time Trials menu controller.
/// </summary>
public class TimeTrialsMenuController : MenuController 
{
	#region Fields

	/// <summary>
	/// The button escape.
	/// </summary>
	[Header("Main")]
	public Button buttonEscape;

	/// <summary>
	/// The content panel.
	/// </summary>
	public RectTransform panelContent;

	/// <summary>
	/// The panels.
	/// </summary>
	public GameObject[] panelsClass;

	/// <summary>
	/// The image bullets.
	/// </summary>
	public Image[] imageBullets;

	/// <summary>
	/// The image next.
	/// </summary>
	public Image imageNext;

	/// <summary>
	/// The image previous.
	/// </summary>
	public Image imagePrev;

	/// <summary>
	/// The panel race detail.
	/// </summary>
	[Header("Race Details")]
	public GameObject panelRaceDetail;

	/// <summary>
	/// The text time trial name.
	/// </summary>
	public TextMeshProUGUI textTimeTrialName;

	/// <summary>
	/// The text previous record.
	/// </summary>
	public TextMeshProUGUI textPreviousRecord;

	/// <summary>
	/// The text time trial detail.
	/// </summary>
	public TextMeshProUGUI textTimeTrialDetail;

	/// <summary>
	/// The button race.
	/// </summary>
	public Button buttonRace;

	/// <summary>
	/// The button cancel detail.
	/// </summary>
	public Button buttonCancelDetail;


	/// <summary>
	/// The panel prize car.
	/// </summary>
	[Header("Prize Car")]
	public GameObject panelPrizeCar;

	/// <summary>
	/// The text name of the car.
	/// </summary>
	public TextMeshProUGUI textPrizeCarName;

	/// <summary>
	/// The button prize car.
	/// </summary>
	public Button buttonPrizeCarContinue;

	/// <summary>
	/// The prize car anchor.
	/// </summary>
	public GameObject prizeCarAnchor;

	#endregion

	#region Private fields

	/// <summary>
	/// Time trial UIs.
	/// </summary>
	TimeTrialUI[] timeTrialsUI;

	/// <summary>
	/// The page.
	/// </summary>
	int page = 0;

	/// <summary>
	/// Sequence animation from page to page.
	/// </summary>
	Sequence sequencePage;


	#endregion

	#region Inspector fields

	/// <summary>
	/// The Time Trial Menu Controller instance.
	/// </summary>
	public static TimeTrialsMenuController instance;

	#endregion

	#region Scroll stuff

	/// <summary>
	/// The page width.
	/// </summary>
	float scrollCategory = 848;
	/// <summary>
	/// The trial card currently focused or opened; the detail panel, race start and prize panel
	/// dismissal all read its id.
	/// </summary>
	TimeTrialUI selectedTimeTrialUI;

	#endregion

	#region Bullet Constants

	/// <summary>
	/// The selected page color.
	/// </summary>
	Color selectedPageColor = Utils.ConvertColor (132, 30, 16, 255);

	/// <summary>
	/// The color of the pages not selected.
	/// </summary>
	Color deSelectedPageColor = Utils.ConvertColor (210, 75, 53, 255);

	#endregion

	#region Unity inspectors

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake() 
	{
		// The static instance points to the most recently awakened menu once base setup has run.
		base.Awake();
		instance = this;
	}

	#endregion

	#region Monobehaviour

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		// Page width comes from the screen resolution, replacing the 848 default. Each child of
		// panelContent is pushed right by i widths, so at a width of 1920 the third page (i = 2)
		// starts at 3840.
		scrollCategory = Screen.currentResolution.width;
		for(int i = 0; i < panelContent.transform.childCount; i++)
		{
			Transform child = panelContent.transform.GetChild(i);

			RectTransform panelGroup = child.GetComponent<RectTransform>();
			panelGroup.offsetMax = new Vector2(i*scrollCategory, panelContent.offsetMax.y);
			panelGroup.offsetMin = new Vector2(i*scrollCategory, panelContent.offsetMin.y);
		}

		// The saved id of the last trial raced decides which card gets focus and which page opens.
		var timeTrialId = playerData.lastTimeTrialId;

		timeTrialsUI = panelContent.GetComponentsInChildren<TimeTrialUI>();

		// Focus starts on the first card, so the array needs at least one entry; the loop below
		// moves focus if a card matches the saved id.
		EventSystem.current.SetSelectedGameObject(timeTrialsUI[0].gameObject);

		for (int i = 0; i < timeTrialsUI.Length; i++) 
		{
			TimeTrialUI timeTrialUI = timeTrialsUI [i];
			int id = timeTrialUI.id;
			ConfigurationController.TimeTrialConfiguration configuration = ConfigurationController.instance.GetTimeTrialById (id);

			if (id == timeTrialId) 
			{
				selectedTimeTrialUI = timeTrialUI;
				EventSystem.current.firstSelectedGameObject = timeTrialUI.gameObject;
				EventSystem.current.SetSelectedGameObject (timeTrialUI.gameObject);

				Transform parent = timeTrialUI.transform.parent;
				// The page number is the index of the card's parent among panelContent's children.
				for (int j = 0; j < panelContent.transform.childCount; j++) 
				{
					Transform child = panelContent.transform.GetChild (j);

					if (child == parent) 
					{
						page = j;
						 break;
					}
				}

				// Shifting the whole content left by page widths shows that page at once, without
				// animation; for example, page 1 at width 1920 gives offsets of -1920.
				panelContent.offsetMax = new Vector2(- page * scrollCategory, panelContent.offsetMax.y);
				panelContent.offsetMin = new Vector2(- page * scrollCategory, panelContent.offsetMin.y);
			}
			// Cards without a configuration keep their default look and get no click listener.
			if (configuration != null) 
			{
				timeTrialUI.imagePoster.sprite = configuration.posterImage;

				PlayerData.TimeTrialProfile timeTrialProfile = playerData.GetTimeTrialById (id);

				// Both trophy markers start hidden; only the gold one can be turned back on below.
				timeTrialUI.imageTrophyGold.enabled = false;
				timeTrialUI.textTrophy.enabled = false;

				if (timeTrialProfile != null) 
				{
					// The configured time is in seconds and the best time is in milliseconds. A
					// target of 90 becomes 90000, so a best time of 89500 earns gold.
					int configurationTime = configuration.time * 1000;

					int trophyType = 0;
					if (timeTrialProfile.bestTime <= configurationTime) 
						trophyType = 1;

					switch (trophyType) 
					{
					case 0:
						break;
					case 1:
						timeTrialUI.imageTrophyGold.enabled = true;
						break;
					}
				}

				// The stored rank shows first, with an empty label when the trial was never raced;
				// the leaderboard callback below can overwrite it.
				if (timeTrialProfile == null) 
				{
					timeTrialUI.textGlobalRanking.text = "";
				} 
				else 
				{
					timeTrialUI.textGlobalRanking.text = GetRankString(timeTrialProfile.globalRank);
				}


				// The callback is bound to this card, so its result updates this card's label and
				// the stored score for this id.
				SteamWrapper.LoadEntryForUser (configuration.leaderboardId, OnLeaderboardComplete(timeTrialUI));

				//Add events
				timeTrialUI.buttonRace.onClick.AddListener (OnClickTimeTrialUI (id));
			}

			// Runs on each pass with the current page; after the loop the bullets match the page
			// found for the saved id.
			UpdateBullets (page);
		}


		// Prize car 52 for trial 8 is checked first, and car 53 for trial 4 only when the first is
		// not awarded.
		if (!CheckPrizeCars(52, 8)) {
			CheckPrizeCars (53, 4);
		}
	}

	/// <summary>
	/// Turns a global rank into localized text. Ranks 1 to 3 use their own words, and any other
	/// value, including 0, is the number plus a localized suffix; 7 gives "7" followed by the
	/// suffix text. The result is inserted into the localized ranking format.
	/// </summary>
	static string GetRankString(int rank)
	{
		string rankString = string.Empty;

		switch (rank) 
		{
		case 1:
			rankString = LanguageManager.Instance.GetTextValue ("First");
			break;
		case 2:
			rankString = LanguageManager.Instance.GetTextValue ("Second");
			break;
		case 3:
			rankString = LanguageManager.Instance.GetTextValue ("Third");
			break;
		default:
			rankString = rank + LanguageManager.Instance.GetTextValue ("Number Suffix");
			break;
		}

		return string.Format(LanguageManager.Instance.GetTextValue ("Global Ranking Key"), rankString);
	}

	/// <summary>
	/// Builds a leaderboard callback tied to one card. On a successful load with an entry, it
	/// stores the entry's score and rank in the player data and shows the rank; otherwise it clears
	/// the card's ranking label.
	/// </summary>
	static Action<bool, LeaderboardEntry> OnLeaderboardComplete (TimeTrialUI timeTrialUI)
	{
		return (result, entry) => 
		{
			if (result && entry != null) 
			{
				if (entry != null) 
				{
					PlayerDataManager.instance.playerData.UpdateTimeTrialScore (timeTrialUI.id, entry.score, entry.globalRank);
					timeTrialUI.textGlobalRanking.text = TimeTrialsMenuController.GetRankString (entry.globalRank);
				}
			}
			else 
			{
				timeTrialUI.textGlobalRanking.text = string.Empty;
			}
		};
	}

	/// <summary>
	/// Colors the bullet at the given index as selected and the rest as not. The next arrow shows
	/// only before the last bullet and the previous arrow only after the first; with three bullets
	/// and page 2, only the previous arrow shows.
	/// </summary>
	void UpdateBullets(int page)
	{
		for (int i = 0; i < imageBullets.Length; i++) 
		{
			Image image = imageBullets[i];

			image.color = (i == page) ? selectedPageColor : deSelectedPageColor;
		}

		imageNext.gameObject.SetActive (page < imageBullets.Length - 1);
		imagePrev.gameObject.SetActive (page > 0);
	}

	/// <summary>
	/// Initialize the buttons.
	/// </summary>
	protected override void InitializeButtons()
	{
		base.InitializeButtons ();

		buttonEscape.onClick.AddListener(delegate 
		{
			SoundManager.PlaySFX("menu_cancel_back");
			SceneManager.LoadScene ("MenuLobby");
		});

		buttonCancelDetail.onClick.AddListener(delegate 
		{
			SoundManager.PlaySFX("menu_cancel_back");
			ShowPanelRaceDetail(false);
		});

		buttonRace.onClick.AddListener(delegate
		{
			StartRace();
		});	

		buttonPrizeCarContinue.onClick.AddListener(delegate
		{
			ShowPanelPrizeCar(false);

			// Closing the prize panel re-runs the prize checks, so a second earned car is shown
			// right after the first is dismissed.
			if (!CheckPrizeCars(52, 8)) 
			{
				CheckPrizeCars (53, 4);
			}
		});
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// Cancel is ignored while the preload screen is active. With the detail panel open, cancel
		// only closes that panel and returns, skipping the focus tracking below for that frame;
		// otherwise it leaves for the lobby.
		if (IsCancelPressed() && !Preload.instance.isActive) 
		{
			if (panelRaceDetail.activeInHierarchy) 
			{
				buttonCancelDetail.onClick.Invoke();
				return;
			} 
			else 
			{
				buttonEscape.onClick.Invoke ();
			}
		}

		GameObject currentFocus = EventSystem.current.currentSelectedGameObject;

		if(currentFocus != null)
		{
			// The focus may be a button inside a card, such as its race button, or the card
			// itself; either way the owning card is looked up.
			UnityEngine.UI.Selectable selectable = currentFocus.GetComponent<Button>();

			if(selectable == null)
				selectable = currentFocus.GetComponent<TimeTrialUI>();
			
			if(selectable)
			{
				TimeTrialUI timeTrialUI = selectable.GetComponentInParent<TimeTrialUI>();

				// A focused card is used directly.
				if(selectable.GetType() == typeof(TimeTrialUI))
					timeTrialUI = (TimeTrialUI)selectable;
				
				if(timeTrialUI)
				{
					selectedTimeTrialUI = timeTrialUI;
					EventSystem.current.firstSelectedGameObject = selectedTimeTrialUI.gameObject;

					Transform parent = selectedTimeTrialUI.transform.parent;
					// The new page is the index of the card's parent among the content children,
					// as in Start, and stays 0 if none matches.
					int newPage = 0;
					for (int j = 0; j < panelContent.transform.childCount; j++) 
					{
						Transform child = panelContent.transform.GetChild (j);
						
						if (child == parent) 
						{
							newPage = j;
							break;
						}
					}

					if(page != newPage)
					{
						page = newPage;
						
						UpdateBullets (page);

						// Killing the running slide without completing it leaves the content where
						// it is, so the new tween starts from the current position.
						if(sequencePage != null)
							sequencePage.Kill(false);
						
						sequencePage = DOTween.Sequence();
						
						// Both offsets move together over 0.5 seconds to minus page times the page
						// width, so the content's width does not change.
						sequencePage.Append(DOTween.To(()=> panelContent.offsetMax, x=> panelContent.offsetMax = x, 
						                               new Vector2(- page * scrollCategory, panelContent.offsetMax.y), 0.5f));
						
						sequencePage.Join(DOTween.To(()=> panelContent.offsetMin, x=> panelContent.offsetMin = x, 
						                             new Vector2(- page * scrollCategory, panelContent.offsetMin.y), 0.5f));
					}
				}
			}
		}
	}

	/// <summary>
	/// Ons the click time trial event.
	/// </summary>
	/// <returns>The click time trial event.</returns>
	/// <param name="eventId">Event identifier.</param>
	UnityAction OnClickTimeTrialUI(int eventId) 
	{
		// The returned action captures the card id and selects timeTrialsUI[eventId - 1]. Ids must
		// therefore run from 1 in the same order the cards are found under panelContent; id 3
		// selects the third card.
		return () => 
		{
			ConfigurationController.TimeTrialConfiguration timeTrialPropertyCurrent = ConfigurationController.instance.GetTimeTrialById (selectedTimeTrialUI.id);
			ConfigurationController.CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById(playerData.selectedCarId) ;

			selectedTimeTrialUI = timeTrialsUI [eventId - 1];
			EventSystem.current.firstSelectedGameObject = selectedTimeTrialUI.gameObject;

			ShowPanelRaceDetail (true);
		};
	}

	/// <summary>
	/// Shows the panel race detail.
	/// </summary>
	/// <param name="show">If set to <c>true</c> show.</param>
	void ShowPanelRaceDetail(bool show)
	{
		// Showing fills the name, target time, prize and previous record for the selected card and
		// moves focus to the race button; hiding sends focus back to that card.
		panelRaceDetail.SetActive (show);

		if (show) 
		{
			ConfigurationController.TimeTrialConfiguration timeTrialConfiguration = ConfigurationController.instance.GetTimeTrialById (selectedTimeTrialUI.id);
			ConfigurationController.RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationById(timeTrialConfiguration.raceId); 
			PlayerData.TimeTrialProfile timeTrialProfile = playerData.GetTimeTrialById (selectedTimeTrialUI.id);

			textTimeTrialName.text = string.Format (LanguageManager.Instance.GetTextValue ("Time Trials Name"), raceConfiguration.raceName);

			// The target time is passed in seconds, unlike the stored best time below.
			textTimeTrialDetail.text = string.Format (LanguageManager.Instance.GetTextValue("Time Trials Details 1"), 
			                                          Utils.GetTime(timeTrialConfiguration.time), Utils.GetCurrency(timeTrialConfiguration.prize));
				
			if (timeTrialProfile == null) 
			{
				textPreviousRecord.text = LanguageManager.Instance.GetTextValue("No Previous Record");
			} 
			else 
			{
				// Best time is stored in milliseconds and divided by 1000 for display, so 89500
				// shows as 1:29.500.
				textPreviousRecord.text = LanguageManager.Instance.GetTextValue("Best Time")+" :" + Utils.GetTime(timeTrialProfile.bestTime / 1000f);
			}

			// Setting both the first selected object and the current selection makes keyboard or
			// gamepad navigation start from the race button.
			EventSystem.current.firstSelectedGameObject = buttonRace.gameObject;
			EventSystem.current.SetSelectedGameObject (buttonRace.gameObject);
		} 
		else 
		{
			EventSystem.current.firstSelectedGameObject = selectedTimeTrialUI.gameObject;
			EventSystem.current.SetSelectedGameObject (selectedTimeTrialUI.gameObject);
		}
	}

	/// <summary>
	/// Starts the race.
	/// </summary>
	void StartRace()
	{
		playerData.raceType = PlayerData.RaceType.TIME_TRIAL;

		SoundManager.PlaySFX("race_button");
		ConfigurationController.TimeTrialConfiguration timeTrialConfiguration = ConfigurationController.instance.GetTimeTrialById (selectedTimeTrialUI.id);
			
		// The last trial id is saved before the scene loads, so this menu reopens on the same
		// trial afterwards.
		playerData.lastTimeTrialId =selectedTimeTrialUI.id;
		PlayerDataManager.Save ();
		ConfigurationController.RaceConfiguration raceConfiguration = ConfigurationController.instance.GetRaceConfigurationById(timeTrialConfiguration.raceId); 
		Preload.instance.LoadScene (raceConfiguration.sceneName);
	}

	/// <summary>
	/// Checks the new player cars.
	/// </summary>
	/// <returns><c>true</c>, if new cars exists, <c>false</c> otherwise.</returns>
	bool CheckPrizeCars(int carId, int timeTrialId) 
	{
		// Awards a prize car only when the player lacks it, has a record for the trial, and equals
		// or beats its target time in milliseconds. The car is added with its default color and
		// saved, then a preview is built under the anchor. Returning true lets callers skip the
		// next check.
		PlayerData.TimeTrialProfile timeTrialProfile = playerData.GetTimeTrialById (timeTrialId);
		ConfigurationController.TimeTrialConfiguration timeTrialConfiguration = ConfigurationController.instance.GetTimeTrialById (timeTrialId);

		bool carExists = (playerData.GetCarById (carId) != null);

		if (carExists == false && timeTrialProfile != null && timeTrialProfile.bestTime <= timeTrialConfiguration.time * 1000) 
		{
			ShowPanelPrizeCar (true);

			ConfigurationController.CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById (carId);
			ConfigurationController.ColorConfiguration colorConfiguration = ConfigurationController.instance.GetColorById (carConfiguration.defaultColorId);

			PlayerData.CarProfile carProfile = new PlayerData.CarProfile ();
			carProfile.id = carId;
			carProfile.colorId = carConfiguration.defaultColorId;

			playerData.cars.Add (carProfile);

			PlayerDataManager.Save ();

			if (carId == 50) 
			{
				SteamWrapper.SetAchievement ("CG_ACH_19");
			}

			textPrizeCarName.text = carConfiguration.carName;

			// Any previous preview under the anchor is removed before the new car is placed.
			foreach (Transform item in prizeCarAnchor.transform) 
			{
				Destroy (item.gameObject);
			}

			GameObject carClone = GameObject.Instantiate(carConfiguration.prefab);
			carClone.transform.SetParent (prizeCarAnchor.transform);
			carClone.transform.localPosition = Vector3.zero;
			// Local position, scale and rotation are reset so the preview sits exactly on the
			// anchor.
			carClone.transform.localScale = Vector3.one;
			carClone.transform.localRotation = Quaternion.identity;
			MeshRenderer meshRenderer = carClone.GetComponent<MeshRenderer> ();
			meshRenderer.material.color = colorConfiguration.color;
			// The layer is set on the root and its direct children only; deeper descendants keep
			// the prefab's layer.
			var layer = LayerMask.NameToLayer ("UI Avatar Mini");
			carClone.layer = layer;
			foreach (Transform item in carClone.transform) 
			{
				item.gameObject.layer = layer;
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Shows the panel prize car.
	/// </summary>
	/// <param name="show">If set to <c>true</c> show.</param>
	void ShowPanelPrizeCar(bool show)
	{
		//sequences shake and scale
		Sequence seq = DOTween.Sequence ();
		// Running on unscaled time lets the pop animation play even when the time scale is zero.
		seq.SetUpdate (true);
		Transform panelBackground = panelPrizeCar.transform.Find ("Background");

		if (show)
		{
			SoundManager.PlaySFX ("glitzer_popup");

			panelPrizeCar.SetActive (true);

			EventSystem.current.SetSelectedGameObject (buttonPrizeCarContinue.gameObject);
			EventSystem.current.firstSelectedGameObject = buttonPrizeCarContinue.gameObject;

			seq.OnComplete(delegate
			{
				panelPrizeCar.SetActive(false);
				panelPrizeCar.SetActive(true);
			});

			// Showing pops the background to 1.05, then 0.95, then back to 1 over 0.25 seconds.
			seq.Append (panelBackground.DOScale (1.05f, 0.15f));
			seq.Append (panelBackground.DOScale (0.95f, 0.05f));
			seq.Append (panelBackground.DOScale (1.0f, 0.05f));
		} 
		else 
		{
			// Focus returns to the selected card, or to the first card when none was selected.
			if (selectedTimeTrialUI != null) {
				EventSystem.current.firstSelectedGameObject = selectedTimeTrialUI.gameObject;
				EventSystem.current.SetSelectedGameObject (selectedTimeTrialUI.gameObject);
			} else {
				EventSystem.current.firstSelectedGameObject = timeTrialsUI [0].gameObject;
				EventSystem.current.SetSelectedGameObject (timeTrialsUI [0].gameObject);
			}

			seq.Append (panelBackground.DOScale (0.95f, 0.05f));
			seq.Append (panelBackground.DOScale (1.05f, 0.05f));
			// OnComplete attaches to the whole sequence, since Append returns it. The panel is
			// deactivated only after the 0.25 second shrink to zero ends.
			seq.Append (panelBackground.DOScale (0f, 0.15f)).OnComplete(delegate
        	{
				panelPrizeCar.SetActive(false);
        	});
		}
	}

	#endregion
}
