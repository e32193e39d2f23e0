// The host's scene builders for MenuAvatar, MenuWelcome and MenuLobby, and the player panel (MiniAvatarController)
// that the menus from the welcome on share.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterNewGame()
		{
			MenuScene("MenuAvatar", MenuAvatar);
			MenuScene("MenuWelcome", MenuWelcome);
			MenuScene("MenuLobby", MenuLobby);
		}

		static T At<T>(T c, float x, float y) where T : Component
		{
			c.transform.position = new Vector3(x, y, 0);
			return c;
		}

		/// <summary>A part chooser: the AvatarButton (its own Image), its label, its `n/N` counter and the two arrows.</summary>
		static AvatarButton AvatarPart(string name, Transform parent, string key, float y, out TextMeshProUGUI counter, string counterName)
		{
			AvatarButton b = At(Kit.UI(name, parent, typeof(Image), typeof(AvatarButton)).GetComponent<AvatarButton>(), 0, y);
			Kit.Label("Text", b.transform, key);
			counter = Kit.UI<TextMeshProUGUI>(counterName, b.transform);
			Kit.UI<Image>("Nav Left", b.transform);
			Kit.UI<Image>("Nav Right", b.transform);
			return b;
		}

		static void MenuAvatar()
		{
			AvatarMenuController menu = Kit.Menu<AvatarMenuController>();
			Transform canvas = menu.transform.parent;
			menu.buttonAvatarHelmet = AvatarPart("buttonAvatarHelmet", canvas, "Helmet", 200, out menu.textAvatarHelmet, "textAvatarHelmet");
			menu.buttonAvatarGoggles = AvatarPart("buttonAvatarGoggles", canvas, "Goggles", 150, out menu.textAvatarGoggle, "textAvatarGoggle");
			menu.buttonAvatarMoustache = AvatarPart("buttonAvatarMoustache", canvas, "Moustache", 100, out menu.textAvatarMoustache, "textAvatarMoustache");
			menu.buttonAvatarFace = AvatarPart("buttonAvatarFace", canvas, "Face", 50, out menu.textAvatarFace, "textAvatarFace");
			Kit.Label("labelName", canvas, "Your Name");
			menu.inputTextName = At(Kit.UI<InputField>("inputTextName", canvas), 0, 0);
			menu.textNameError = Kit.UI<TextMeshProUGUI>("textNameError", canvas);
			menu.buttonContinue = At(Kit.Button("buttonContinue", canvas, "Continue"), 0, -60);
			// The picture, drawn back to front, to the left of the choosers.
			Transform avatar = At(Kit.UI<RectTransform>("Avatar", canvas), -300, 100);
			Kit.Wire(menu, avatar, 0);
		}

		static void MenuWelcome()
		{
			WelcomeMenuController menu = Kit.Menu<WelcomeMenuController>();
			Transform canvas = menu.transform.parent;
			menu.mainCamera = OrthoCamera();
			menu.imageLogo = At(Kit.UI<Image>("imageLogo", canvas), 0, 300);
			Kit.Label("Title", menu.imageLogo.transform, "Welcome");
			menu.descriptionMask = Kit.UI("descriptionMask", canvas);
			ArchibaldBehaviour archibald = Kit.UI<ArchibaldBehaviour>("achibaldBehaviour", canvas);
			archibald.archibaldFace = Kit.UI("archibaldFace", archibald.transform).transform;
			archibald.textWelcome = Kit.UI<TextMeshProUGUI>("textWelcome", menu.descriptionMask.transform);
			menu.achibaldBehaviour = archibald;
			menu.buttonContinue = At(Kit.Button("buttonContinue", canvas, "Continue"), 0, -300);
			// Continue grows in with the intro, which makes it interactable when done.
			menu.buttonContinue.interactable = false;
			MiniAvatarPanel();
		}

		static void MenuLobby()
		{
			LobbyMenuController menu = Kit.Menu<LobbyMenuController>();
			Transform canvas = menu.transform.parent;
			menu.mainCanvas = canvas.GetComponent<Canvas>();
			menu.mainCamera = OrthoCamera();
			Column(menu, canvas, 100, "buttonGarage:Garage", "buttonEvents:Events", "buttonTimeTrials:Time Trials", "buttonOnline:Online", "buttonOptions:Options");
			menu.imageLobby = At(Kit.UI<Image>("imageLobby", canvas), 0, 300);
			Kit.Label("Title", menu.imageLobby.transform, "Lobby");
			menu.announcerAudioSource = Kit.UI<AudioSource>("announcerAudioSource", canvas);
			// The announcer's voice, a scene asset the lobby plays by name.
			SoundManager.AddClip(new AudioClip("anons_1", 20f));
			MiniAvatarPanel();
		}

		static Camera OrthoCamera()
		{
			var camera = new GameObject("mainCamera", typeof(Camera)).GetComponent<Camera>();
			camera.orthographic = true;
			camera.tag = "MainCamera";
			return camera;
		}

		/// <summary>
		/// The player panel (avatar, name, coins, selected car and class, reward text), as each menu scene from the welcome
		/// on holds it: the first one made keeps itself through scene loads, so a scene adds none while one lives.
		/// </summary>
		public static void MiniAvatarPanel()
		{
			if (MiniAvatarController.instance != null) return;
			MiniAvatarController mini = Kit.UI("MiniAvatarController", null, typeof(Canvas), typeof(MiniAvatarController)).GetComponent<MiniAvatarController>();
			mini.panelAvatarMini = Kit.UI("panelAvatarMini", mini.transform);
			mini.panelAvatarMini.transform.position = new Vector3(700, 400, 0);
			mini.panelCar = Kit.UI("panelCar", mini.transform);
			mini.panelCar.transform.position = new Vector3(700, 250, 0);
			mini.carAnchor = Kit.UI("carAnchor", mini.panelCar.transform);
			mini.carName = Kit.UI<TextMeshProUGUI>("carName", mini.panelCar.transform);
			mini.carClass = Kit.UI<TextMeshProUGUI>("carClass", mini.panelCar.transform);
			Kit.Wire(mini, mini.panelAvatarMini.transform, 0, "panelMessage", "textMessage", "buttonMessageContinue", "buttonMessageCancel");
			mini.textReward.gameObject.SetActive(false);
		}
	}
}
