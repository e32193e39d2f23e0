/*
 * Shows the welcome screen while the lobby scene loads additively in the background, held back
 * from activating. Start runs the typewriter text and an intro animation that ends with the
 * continue button wobbling. Submit skips the text, and when the text ends the mini car pops in.
 * Continue lets the lobby activate, triggers its entry animation, scrolls the camera down one
 * screen and then unloads this scene.
 */
using DG.Tweening;
using SmartLocalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Welcome menu controller.
/// </summary>
public class WelcomeMenuController : MenuController 
{
	#region Fields

	/// <summary>
	/// Button Continue
	/// </summary>
	[Header("Welcome")]
	public Button buttonContinue;

	/// <summary>
	/// The logo image.
	/// </summary>
	public Image imageLogo;

	/// <summary>
	/// The description text parent.
	/// </summary>
	public GameObject descriptionMask;

	/// <summary>
	/// The Archibald behaviour.
	/// </summary>
	public ArchibaldBehaviour achibaldBehaviour;

	/// <summary>
	/// The async operation.
	/// </summary>
	AsyncOperation asyncOperation;

	string stringWelcome;

	/// <summary>
	/// The main camera.
	/// </summary>
	public Camera mainCamera;

	Sequence seq;

	#endregion

	#region UnityMainThread

	void Start()
	{
		asyncOperation = SceneManager.LoadSceneAsync ("MenuLobby", LoadSceneMode.Additive);
		
		// The lobby stays loaded but inactive until the continue button sets this back to true.
		asyncOperation.allowSceneActivation = false;

		achibaldBehaviour.StartTypewriter ();

		achibaldBehaviour.onFinishTypewriter += this.OnFinishTypewriter;

		AnimateStart ();

		EventSystem.current.firstSelectedGameObject = buttonContinue.gameObject;

		SteamWrapper.SetAchievement ("CG_ACH_01");
	}

	void AnimateStart()
	{
		GameObject miniAvatarMobile = MiniAvatarController.instance.panelAvatarMini;
		GameObject miniCar = MiniAvatarController.instance.panelCar;

		achibaldBehaviour.archibaldFace.localScale = Vector2.zero;

		seq = DOTween.Sequence ();
		seq.SetEase (Ease.Linear);
		seq.SetUpdate (true);
		seq.SetAutoKill (false);

		float imageLogoPosY = imageLogo.transform.position.y;
		float miniAvatarMobilePosX = miniAvatarMobile.transform.position.x;

		// The logo starts at y 800 and the mini avatar at x 1200; the tweens below bring them back
		// to their saved positions.
		imageLogo.transform.position = new Vector3 (imageLogo.transform.position.x, 800, imageLogo.transform.position.z);
		miniAvatarMobile.transform.position = new Vector3 (1200, miniAvatarMobile.transform.position.y, miniAvatarMobile.transform.position.z);

		buttonContinue.transform.localScale = Vector3.zero;
		miniCar.transform.localScale = Vector2.zero;

		// Timeline: the logo drops 10 past its spot from 0 to 0.5 s and settles by 0.6, and the
		// avatar moves from 0.1 to 0.6 and settles by 0.65. The description slides 400 right from
		// 1.0 to 1.5, and the button then scales in until 1.8, since Append adds after the whole
		// sequence so far.
		seq.Insert (0, imageLogo.transform.DOMoveY (imageLogoPosY - 10, 0.5f));
		seq.Append (imageLogo.transform.DOMoveY (imageLogoPosY, 0.1f));

		seq.Insert(0.1f, miniAvatarMobile.transform.DOMoveX (miniAvatarMobilePosX - 2, 0.5f));
		seq.Append (miniAvatarMobile.transform.DOMoveX (miniAvatarMobilePosX, 0.05f));
		seq.Insert(1f, descriptionMask.transform.DOLocalMoveX (descriptionMask.transform.localPosition.x + 400, 0.5f));

		seq.Append(buttonContinue.transform.DOScale (Vector3.one, 0.3f).SetEase(Ease.Linear)).OnComplete (delegate {

			buttonContinue.interactable = true;
			EventSystem.current.SetSelectedGameObject(buttonContinue.gameObject);
			buttonContinue.gameObject.SetActive(false);
			buttonContinue.gameObject.SetActive(true);
			Sequence seq = DOTween.Sequence();
			seq.Append(buttonContinue.transform.DOLocalRotate(new Vector3(0, 0, 5), 0.075f));
			seq.Append(buttonContinue.transform.DOLocalRotate(new Vector3(0, 0, -5), 0.075f));
			// The wobble runs five loops of 0.15 seconds each, then returns the button to no
			// rotation.
			seq.SetLoops(5).OnComplete(delegate { buttonContinue.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.075f); });
		});
	}

	#endregion

	#region Methods

	/// <summary>
	/// Initialize the buttons.
	/// </summary>
	protected override void InitializeButtons()
	{
		base.InitializeButtons();

		buttonContinue.onClick.AddListener(delegate 
		{
			SoundManager.PlaySFX("menu_selection");
            
			buttonContinue.interactable = false;
			asyncOperation.allowSceneActivation = true;

			DOVirtual.DelayedCall(0.1f, ()=> LobbyMenuController.instance.AnimateFromWelcome());

			// An orthographic size is half the view height, so moving by twice it scrolls one full
			// screen. A size of 5 moves the camera down 10 units over 1.5 seconds before the
			// welcome scene is unloaded.
			mainCamera.transform.DOMoveY(mainCamera.transform.position.y - mainCamera.orthographicSize*2, 1.5f)
            	.OnComplete(()=> SceneManager.UnloadScene ("MenuWelcome"));
		});
	}


	/// <summary>
	/// Update this instance.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// Submit while the text is still typing jumps straight to its end.
		if (player.GetButtonDown("UISubmit") && achibaldBehaviour.runningText) 
		{
			achibaldBehaviour.EndTypeWriter ();		
		}
	}

	void OnFinishTypewriter()
	{
		GameObject miniCar = MiniAvatarController.instance.panelCar;
		Sequence seq = DOTween.Sequence ();
		seq.SetEase (Ease.Linear);
		seq.SetUpdate (true);
		// The mini car grows from the zero scale set in AnimateStart to full size, then the new
		// car message is shown.
		seq.Append(miniCar.transform.DOScale (1, 0.25f)).OnComplete (delegate {
			MiniAvatarController.instance.ShowRewardText(LanguageManager.Instance.GetTextValue ("New car acquired"));
		});
	}

	#endregion
}
