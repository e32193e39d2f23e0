/*
 * Runs the first menu's entrance. Start selects Single Player, builds the intro sequence and loads
 * player data. AnimateStart moves the logo and images up by a screen height and the buttons
 * sideways by a screen width. One sequence then slides each back with a 10 unit overshoot and, at
 * the end, types the localized "Soon" text. Clicking Single Player plays that sequence backwards
 * and loads MainMenu2 once it is back at the start.
 */
using DG.Tweening;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Menu1Controller : MenuController
{
	//Main Menu
	[Header("Buttons")]
	public Button buttonSinglePlayer;
	public Button buttonMultiplayer;

	[Header("Other")]
	public Image imageSinglePlayer;
	public Image imageMultiPlayer;
	public Image imageLogo;

	public TextMeshProUGUI textSoon;
	
	Sequence seq;

	void Start ()
	{
		EventSystem.current.firstSelectedGameObject = buttonSinglePlayer.gameObject;
		EventSystem.current.SetSelectedGameObject(buttonSinglePlayer.gameObject);

		AnimateStart();

		PlayerDataManager.Load();
	}

	private void AnimateStart()
	{
		seq = DOTween.Sequence();
		seq.SetEase(Ease.OutSine);
		// Kept alive after finishing so the Single Player click can play it backwards.
		seq.SetAutoKill(false);

		var imageLogoOriginalY = imageLogo.transform.position.y; 
		var imageSinglePlayerOriginalY = imageSinglePlayer.transform.position.y;
		var imageMultiPlayerOriginalY = imageMultiPlayer.transform.position.y;

		var buttonSinglePlayerOriginalX = buttonSinglePlayer.transform.position.x;
		var buttonMultiplayerOriginalX = buttonMultiplayer.transform.position.x;

		var screenHeight = Utils.GetResolutionHeight();
		var screenWidth = Utils.GetResolutionWidth();
		
		imageLogo.transform.position = new Vector2(imageLogo.transform.position.x, imageLogo.transform.position.y + screenHeight);
		imageSinglePlayer.transform.position = new Vector2(imageSinglePlayer.transform.position.x, imageSinglePlayer.transform.position.y + screenHeight);
		imageMultiPlayer.transform.position = new Vector2(imageMultiPlayer.transform.position.x, imageMultiPlayer.transform.position.y + screenHeight);
		
		buttonSinglePlayer.transform.position = new Vector2(buttonSinglePlayer.transform.position.x - screenWidth, buttonSinglePlayer.transform.position.y);
		buttonMultiplayer.transform.position = new Vector2(buttonMultiplayer.transform.position.x + screenWidth, buttonMultiplayer.transform.position.y);

		textSoon.text = string.Empty;
		
		seq.Insert(0f, imageLogo.transform.DOMoveY(imageLogoOriginalY - 10, 0.5f));
		// Append places this after everything added so far, at 0.5 to 0.55 seconds.
		seq.Append(imageLogo.transform.DOMoveY(imageLogoOriginalY, 0.05f));
		
		// Starts are staggered. The Single Player image starts at 0, the Multiplayer image at 0.1,
		// and the buttons at 0.1 and 0.35. Each one snaps back 0.25 seconds after it starts.
		seq.Insert(0f,  imageSinglePlayer.transform.DOMoveY(imageSinglePlayerOriginalY - 10, 0.25f).OnComplete(() =>
		{
			SoundManager.PlaySFX("whoosh");
		}));
		seq.Insert(0.25f,  imageSinglePlayer.transform.DOMoveY(imageSinglePlayerOriginalY, 0.05f));
		
		seq.Insert(0.1f,  imageMultiPlayer.transform.DOMoveY(imageMultiPlayerOriginalY - 10, 0.25f).OnComplete(() =>
		{
			SoundManager.PlaySFX("whoosh");
		}));
		seq.Insert(0.35f,  imageMultiPlayer.transform.DOMoveY(imageMultiPlayerOriginalY, 0.05f));
		
		seq.Insert(0.1f,  buttonSinglePlayer.transform.DOMoveX(buttonSinglePlayerOriginalX + 10, 0.25f));
		seq.Insert(0.35f,  buttonSinglePlayer.transform.DOMoveX(buttonSinglePlayerOriginalX, 0.05f));
		
		seq.Insert(0.35f,  buttonMultiplayer.transform.DOMoveX(buttonMultiplayerOriginalX - 10, 0.25f));
		// Insert returns the sequence, so this OnComplete belongs to the whole sequence. The text
		// starts only once every tween has finished, at 0.65 seconds.
		seq.Insert(0.6f,  buttonMultiplayer.transform.DOMoveX(buttonMultiplayerOriginalX, 0.05f)).OnComplete(() =>
		{
			StartCoroutine(AnimateText(LanguageManager.Instance.GetTextValue("Soon"), textSoon, 0.01f));
		});
	}

	protected override void InitializeButtons()
	{
		base.InitializeButtons();

		buttonSinglePlayer.onClick.AddListener(() =>
		{
			// Ignored while the intro or a reverse is still playing.
			if (!seq.IsPlaying())
			{
                SoundManager.PlaySFX("menu_selection");
				// A backwards sequence pauses when it reaches its start, which fires this callback
				// and loads the next scene.
				seq.OnPause(() =>
				{
					SceneManager.LoadScene("MainMenu2");
				});
				seq.PlayBackwards();
			}
		});
		buttonMultiplayer.onClick.AddListener(() => {
		});
	}
}
