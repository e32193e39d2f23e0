/*
 * The avatar creation screen, where the player cycles helmet, goggles, moustache and face and
 * enters a name. Each left/right move on an AvatarButton writes the new id into playerData, swaps
 * the sprite from ConfigurationController and refreshes the "n/count" labels. Start loads the
 * stored choices, fills in the Steam persona name when Steam is up, and starts idle animations:
 * one cough, a repeating whistle and a repeating moustache wiggle. Continue proceeds only after
 * onEndEdit has accepted a name. Both leaving paths kill every tween first, so the
 * self-rescheduling delayed calls stop before this scene's images are unloaded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;
using Rewired;
using SmartLocalization;
using Steamworks;

public class AvatarMenuController : MenuController
{
	[Header("Buttons")]
	public Button buttonContinue; 

	public AvatarButton buttonAvatarHelmet;
	public AvatarButton buttonAvatarGoggles;
	public AvatarButton buttonAvatarMoustache;
	public AvatarButton buttonAvatarFace;

	[Header("Text")]
	public TextMeshProUGUI textAvatarHelmet;
	public TextMeshProUGUI textAvatarGoggle;
	public TextMeshProUGUI textAvatarMoustache;
	public TextMeshProUGUI textAvatarFace;
	public TextMeshProUGUI textNameError;
	public InputField inputTextName;

	[Header("Images")]
	public Image imageAvatarHelmet;
	public Image imageAvatarGoggle;
	public Image imageAvatarMoustache;
	public Image imageAvatarFace;
	public Image imageAvatarShadow;
	public Image imageAvatarMouth;
	public Image imageAvatarMouthCough;
	public Image imageAvatarMouthWhistle;

	/// <summary>
	/// Set to true by onEndEdit only for names of 3 or more characters. A later shorter edit sets
	/// it back to false.
	/// </summary>
	bool nameValid = false;

	void Start()
	{
		// Sets both the first-selected and the current object so the helmet button starts
		// highlighted.
		EventSystem.current.firstSelectedGameObject = buttonAvatarHelmet.gameObject;
		EventSystem.current.SetSelectedGameObject(buttonAvatarHelmet.gameObject);

		UpdateSelectionText();
		textNameError.text = string.Empty;

		imageAvatarHelmet.sprite = ConfigurationController.instance.GetAvatarHelmetById(playerData.avatarHelmetId).sprite;
		imageAvatarGoggle.sprite = ConfigurationController.instance.GetAvatarGoggleById(playerData.avatarGoggleId).sprite;
		imageAvatarMoustache.sprite = ConfigurationController.instance.GetAvatarMoustacheById(playerData.avatarMoustacheId).sprite;
		imageAvatarFace.sprite = ConfigurationController.instance.GetAvatarFaceById(playerData.avatarFaceId).sprite;
		// The shadow sprite comes from the same face entry as the face sprite, so the two always
		// match.
		imageAvatarShadow.sprite = ConfigurationController.instance.GetAvatarFaceById(playerData.avatarFaceId).shadowSprite;

		if(SteamManager.Initialized)
		{
			inputTextName.text = SteamFriends.GetPersonaName();
		}

		// Hides the alternate mouths so only the default mouth shows until an animation swaps
		// them.
		imageAvatarMouthCough.gameObject.SetActive(false);
		imageAvatarMouthWhistle.gameObject.SetActive(false);

		AnimateMouthCough();
		AnimateMouthWhistle();
		AnimateMoustache();

		if (MiniAvatarController.instance != null)
		{
			Destroy(MiniAvatarController.instance.gameObject);
		}
	}

	void AnimateMouthCough()
	{
		// Plays once, 2s after Start, and shows the cough mouth for 0.6s. Unlike the whistle, it
		// never reschedules itself.
		DOVirtual.DelayedCall(2f, () =>
		{
			SoundManager.PlaySFX("ehem");
			imageAvatarMouth.gameObject.SetActive(false);
			imageAvatarMouthCough.gameObject.SetActive(true);
			imageAvatarMouthWhistle.gameObject.SetActive(false);


			DOVirtual.DelayedCall(0.6f, () =>
			{
				imageAvatarMouth.gameObject.SetActive(true);
				imageAvatarMouthCough.gameObject.SetActive(false);
				imageAvatarMouthWhistle.gameObject.SetActive(false);
			});
		});
	}

	void AnimateMouthWhistle()
	{
		// Picks a new random wait each cycle. With the 4s whistle included, whistles start 14 to
		// 19s apart.
		float timeToNextWhistle = UnityEngine.Random.Range(10f, 15f);

		DOVirtual.DelayedCall(timeToNextWhistle, () =>
		{
			SoundManager.PlaySFX("whistle");
			imageAvatarMouth.gameObject.SetActive(false);
			imageAvatarMouthCough.gameObject.SetActive(false);
			imageAvatarMouthWhistle.gameObject.SetActive(true);


			DOVirtual.DelayedCall(4f, () =>
			{
				imageAvatarMouth.gameObject.SetActive(true);
				imageAvatarMouthCough.gameObject.SetActive(false);
				imageAvatarMouthWhistle.gameObject.SetActive(false);

				// Reschedules itself only after restoring the default mouth, so whistles never
				// overlap each other.
				AnimateMouthWhistle();
			});
		});
	}

	Sequence seqMoustache;
	void AnimateMoustache()
	{
		// Kills any previous wiggle before scheduling the next one, so at most one moustache
		// sequence runs.
		if(seqMoustache != null)
			seqMoustache.Kill();

		float timeToNewMoustacheAnim = UnityEngine.Random.Range(2f, 6f);

		DOVirtual.DelayedCall(timeToNewMoustacheAnim, () =>
		{
			seqMoustache = DOTween.Sequence();
			seqMoustache.Append(imageAvatarMoustache.transform.DOLocalRotate(new Vector3(0f, 0f, 5f), 0.075f, RotateMode.Fast));
			seqMoustache.Append(imageAvatarMoustache.transform.DOLocalRotate(new Vector3(0f, 0f, -5f), 0.075f, RotateMode.Fast));
			// Each pass is two 0.075s rotations to +5 and -5 degrees. Three loops take 0.45s, then
			// the moustache snaps back to 0 and the next wiggle is scheduled 2 to 6s later.
			seqMoustache.SetLoops(3).OnComplete(() =>
			{
				imageAvatarMoustache.transform.DOLocalRotate(new Vector3(0f, 0f, 0f), 0.075f, RotateMode.Fast);
				AnimateMoustache();
			});
		});
	}

	protected override void InitializeButtons()
	{
		base.InitializeButtons();

		buttonContinue.onClick.AddListener(() =>
		{
			if (nameValid)
			{
				SoundManager.PlaySFX("menu_selection");

				// Kills every tween, including the endless whistle and moustache loops, before the
				// scene is replaced.
				DOTween.KillAll();

				PlayerDataManager.Save();

				SceneManager.LoadScene("MenuWelcome");
			}
			else
			{
				// A failed Continue shows the localized error. Only a later valid edit clears it.
				textNameError.text = LanguageManager.Instance.GetTextValue("Your name error");
				SoundManager.PlaySFX("menu_negative_inactive_locked", false);
			}
		});

		inputTextName.onValueChanged.AddListener
		(
			text =>
			{
				// Caps the name at 15 characters. For example, pasting 20 characters keeps the
				// first 15. Assigning the shorter text fires this listener again, which then does
				// nothing.
				if(text.Length > 15)
				{
					inputTextName.text = text.Substring(0, 15);
				}
			}
		);

		inputTextName.onEndEdit.AddListener
		(
			text =>
			{
				SoundManager.PlaySFX("menu_selection");

				// The name is stored in playerData only when valid, so a rejected entry leaves the
				// previous name in place.
				if (text.Length < 3)
				{
					nameValid = false;
				}
				else
				{
					textNameError.text = string.Empty;
					nameValid = true;
					playerData.playerName = text;
				}
			}
		);

		// Each part button maps right to the next id and left to the previous one.
		buttonAvatarHelmet.onMoveRight += delegate
		{
			UpdateHelmet(true);
		};

		buttonAvatarHelmet.onMoveLeft += delegate
		{
			UpdateHelmet(false);
		};

		buttonAvatarGoggles.onMoveRight += delegate
		{
			UpdateGoggle(true);
		};

		buttonAvatarGoggles.onMoveLeft += delegate
		{
			UpdateGoggle(false);
		};

		buttonAvatarMoustache.onMoveRight += delegate
		{
			UpdateMoustache(true);
		};

		buttonAvatarMoustache.onMoveLeft += delegate
		{
			UpdateMoustache(false);
		};

		buttonAvatarFace.onMoveRight += delegate
		{
			UpdateFace(true);
		};

		buttonAvatarFace.onMoveLeft += delegate
		{
			UpdateFace(false);
		};
	}

	protected override void Update()
	{
		base.Update();

		if (IsCancelPressed())
		{
			DOTween.KillAll();
			SoundManager.PlaySFX("menu_cancel_back");
            SceneManager.LoadScene("MainMenu2");
		}

		GameObject selGO = EventSystem.current.currentSelectedGameObject;

		// While the name field is selected, submit moves selection to the selectable below it. The
		// up and down arrows end text editing.
		if (selGO && selGO == inputTextName.gameObject)
		{
			if (player.GetButtonDown("UISubmit"))
			{
				EventSystem.current.SetSelectedGameObject(inputTextName.FindSelectableOnDown().gameObject);
			}

			if (Input.GetKeyDown(KeyCode.UpArrow))
			{
				inputTextName.DeactivateInputField();
			}

			if (Input.GetKeyDown(KeyCode.DownArrow))
			{
				inputTextName.DeactivateInputField();
			}
		}
	}

	/// <summary>
	/// Applies the move to the helmet id and pushes the result to the image, label and sound.
	/// UpdateGoggle, UpdateMoustache and UpdateFace follow the same steps for their own lists.
	/// </summary>
	void UpdateHelmet(bool isRight)
	{
		int id = playerData.avatarHelmetId;

		if (isRight)
		{
			// Wraps around: with 5 helmets, right from 4 gives 0 and left from 0 gives 4. An empty
			// list gives 0 to the right and -1 to the left.
			id = (id >= ConfigurationController.instance.avatarHelmetsConfiguration.Count - 1) ? 0 : id += 1;
		}
		else
		{
			id = (id <= 0) ? ConfigurationController.instance.avatarHelmetsConfiguration.Count - 1 : id -= 1;
		}

		playerData.avatarHelmetId = id;
		imageAvatarHelmet.sprite = ConfigurationController.instance.GetAvatarHelmetById(id).sprite;

		UpdateSelectionText();

		SoundManager.PlaySFX("AvatarChange");
	}

	void UpdateGoggle(bool isRight)
	{
		int id = playerData.avatarGoggleId;

		if (isRight)
		{
			id = (id >= ConfigurationController.instance.avatarGogglesConfiguration.Count - 1) ? 0 : id += 1;
		}
		else
		{
			id = (id <= 0) ? ConfigurationController.instance.avatarGogglesConfiguration.Count - 1 : id -= 1;
		}
		
		playerData.avatarGoggleId = id;
		imageAvatarGoggle.sprite = ConfigurationController.instance.GetAvatarGoggleById(id).sprite;

		UpdateSelectionText();

		SoundManager.PlaySFX("AvatarChange");
	}

	void UpdateMoustache(bool isRight)
	{
		int id = playerData.avatarMoustacheId;

		if (isRight)
		{
			id = (id >= ConfigurationController.instance.avatarMoustachesConfiguration.Count - 1) ? 0 : id += 1;
		}
		else
		{
			id = (id <= 0) ? ConfigurationController.instance.avatarMoustachesConfiguration.Count - 1 : id -= 1;
		}
		
		playerData.avatarMoustacheId = id;
		imageAvatarMoustache.sprite = ConfigurationController.instance.GetAvatarMoustacheById(id).sprite;

		UpdateSelectionText();

		SoundManager.PlaySFX("AvatarChange");
	}

	void UpdateFace(bool isRight)
	{
		int id = playerData.avatarFaceId;

		if (isRight)
		{
			id = (id >= ConfigurationController.instance.avatarFacesConfiguration.Count - 1) ? 0 : id += 1;
		}
		else
		{
			id = (id <= 0) ? ConfigurationController.instance.avatarFacesConfiguration.Count - 1 : id -= 1;
		}
		
		playerData.avatarFaceId = id;
		imageAvatarFace.sprite = ConfigurationController.instance.GetAvatarFaceById(id).sprite;
		// Face changes also swap the matching shadow sprite.
		imageAvatarShadow.sprite = ConfigurationController.instance.GetAvatarFaceById(id).shadowSprite;

		UpdateSelectionText();

		SoundManager.PlaySFX("AvatarChange");
	}

	/// <summary>
	/// Labels are 1-based. For example, helmet id 0 of 5 helmets shows "1/5".
	/// </summary>
	void UpdateSelectionText()
	{
		textAvatarHelmet.text = (playerData.avatarHelmetId + 1) + "/" + ConfigurationController.instance.avatarHelmetsConfiguration.Count;
		textAvatarGoggle.text = (playerData.avatarGoggleId + 1) + "/" + ConfigurationController.instance.avatarGogglesConfiguration.Count;
		textAvatarMoustache.text = (playerData.avatarMoustacheId + 1) + "/" + ConfigurationController.instance.avatarMoustachesConfiguration.Count;
		textAvatarFace.text = (playerData.avatarFaceId + 1) + "/" + ConfigurationController.instance.avatarFacesConfiguration.Count;
	}
}
