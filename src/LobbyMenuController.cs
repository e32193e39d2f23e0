/*
 * Runs the lobby menu. Awake publishes the instance and hides the lobby image, and Start selects
 * Garage and schedules a repeating announcer line. AnimateStart drops the image into place. Most
 * buttons stop the announcer and load another scene. Options instead loads MenuOptions additively.
 * Update waits for that load, then hides this canvas and subscribes to the options close event,
 * which OnOptionsClose undoes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LobbyMenuController : MenuController
{
	[Header("Buttons")]
	public Button buttonGarage;
	public Button buttonOptions;
	public Button buttonEvents;
	public Button buttonTimeTrials;
	public Button buttonOnline;

	public Image imageLobby;
	public Camera mainCamera;
	public Canvas mainCanvas;

	public static LobbyMenuController instance;
	Tween announcerTween;
	public AudioSource announcerAudioSource;
	AsyncOperation menuOptionsAO;

	protected override void Awake()
	{
		base.Awake();
		instance = this;
		imageLobby.gameObject.SetActive (false);
	}

	void Start ()
	{
		MiniAvatarController.instance.gameObject.SetActive (true);

		if (SceneManager.GetActiveScene().name == "MenuLobby") {
			AnimateStart();
		}
		
		EventSystem.current.firstSelectedGameObject = buttonGarage.gameObject;
		EventSystem.current.SetSelectedGameObject(buttonGarage.gameObject);

		// The int overload of Random.Range excludes its maximum, so this is a whole number from 5
		// to 9.
		float randomTime = Random.Range(5, 10);
		
		SoundManager.PlaySFX(announcerAudioSource, "anons_1", false, randomTime);
		// Loops forever with the same interval until StopAnnouncer kills it. For example, a
		// randomTime of 7 replays the line every 33 seconds.
		announcerTween = DOVirtual.DelayedCall(26f + randomTime, () =>
		{
			SoundManager.PlaySFX(announcerAudioSource, "anons_1");
		}).SetLoops(-1);
	}
	
	public void AnimateFromWelcome()
	{
		var cameraPosition = mainCamera.transform.position;
		// Starts the camera one full view height (twice the orthographic size) above its place, so
		// the 2 second move back down scrolls the lobby into view.
		mainCamera.transform.position = new Vector3(cameraPosition.x, cameraPosition.y + mainCamera.orthographicSize * 2, cameraPosition.z);

		var cameraSeq = DOTween.Sequence();
		cameraSeq.Append(mainCamera.transform.DOMoveY(cameraPosition.y, 2f)).OnComplete(() =>
		{
			AnimateStart();
		});

		EventSystem.current.SetSelectedGameObject(buttonGarage.gameObject);
	}
	
	private void AnimateStart()
	{
		imageLobby.gameObject.SetActive (true);

		var imageLobbyOriginalY = imageLobby.transform.position.y;

		// Starts 20 units high and overshoots to 1 unit below its original Y in 0.2 seconds, then
		// settles back in 0.1 seconds.
		imageLobby.transform.position = new Vector3(imageLobby.transform.position.x, imageLobby.transform.position.y + 20, imageLobby.transform.position.z);

		var s = DOTween.Sequence();
		s.SetEase(Ease.Linear);
		s.Append(imageLobby.transform.DOMoveY(imageLobbyOriginalY -1f, .2f));
		s.Append(imageLobby.transform.DOMoveY(imageLobbyOriginalY, .1f));
		
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("MenuLobby"));
	}

	protected override void InitializeButtons()
	{
		base.InitializeButtons();
		
		buttonGarage.onClick.AddListener(() =>
		{
			StopAnnouncer();
            SoundManager.PlaySFX("menu_selection");
            SceneManager.LoadScene("MenuGarage");
		});
		buttonOptions.onClick.AddListener(() =>
		{
			// Kept so Update can tell when the additive options scene has finished loading.
			menuOptionsAO = SceneManager.LoadSceneAsync("MenuOptions", LoadSceneMode.Additive);
			SoundManager.PlaySFX("menu_selection");
		});
		buttonEvents.onClick.AddListener(() =>
		{
			StopAnnouncer();
            SoundManager.PlaySFX("menu_selection");
            SceneManager.LoadScene("MenuEvent");
		});
		buttonTimeTrials.onClick.AddListener(() =>
		{
			StopAnnouncer();
            SoundManager.PlaySFX("menu_selection");
            SceneManager.LoadScene("MenuTimeTrials");
		});	
		buttonOnline.onClick.AddListener(() =>
		{
			StopAnnouncer();
            SoundManager.PlaySFX("menu_selection");
            SceneManager.LoadScene("MenuOnline");
		});
	}
	
	protected override void Update()
	{
		base.Update();

		// A sceneCount of 1 means no additive scene such as MenuOptions is loaded, so pressing
		// cancel inside options does not leave the lobby.
		if (IsCancelPressed() && SceneManager.sceneCount == 1)
		{
			StopAnnouncer();
			SceneManager.LoadScene("MainMenu2");
            SoundManager.PlaySFX("menu_negative_inactive_locked");
        }

		if(menuOptionsAO != null && menuOptionsAO.isDone)
		{
			// menuOptionsAO is cleared below, so this block runs once per load and the handler is
			// not added twice.
			MenuOptionsController.instance.onOptionsClose += OnOptionsClose;
			
			mainCanvas.gameObject.SetActive(false);

			menuOptionsAO = null;
		}
	}

	public void StopAnnouncer()
	{
		announcerTween.Kill(false);
	}

	void OnOptionsClose()
	{
		MenuOptionsController.instance.onOptionsClose -= OnOptionsClose;	
		mainCanvas.gameObject.SetActive(true);
		EventSystem.current.SetSelectedGameObject(buttonOptions.gameObject);
		// The true argument includes inactive children, so every localized text in the canvas
		// reloads and picks up any change made while options were open.
		LocalizationText[] localizationTexts = mainCanvas.transform.GetComponentsInChildren<LocalizationText>(true);
		foreach (var localizationText in localizationTexts)
		{
			localizationText.LoadText();
		}
	}
}
