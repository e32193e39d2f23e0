// The host's scene builders for MenuOptions and MenuLanguage.
using System;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterOptions()
		{
			Engine.RegisterScene("MenuOptions", MenuOptions);
			MenuScene("MenuLanguage", MenuLanguage);
		}

		/// <summary>
		/// Options, loaded over any caller: the controller and the control mapper beside its own canvas (the canvas
		/// hides while the mapper is open), the sub-panels hidden until chosen.
		/// </summary>
		static void MenuOptions()
		{
			var menu = new GameObject("MenuOptionsController").AddComponent<MenuOptionsController>();
			Transform canvas = Kit.UI("OptionsCanvas", null, typeof(Canvas)).transform;
			menu.mainCanvas = canvas.GetComponent<Canvas>();

			menu.panelMenu = Panel("panelMenu", canvas, "Options", out Transform main);
			Kit.Put(menu, main, "buttonVideo:Video", "buttonAudio:Audio", "buttonLanguage:Language", "buttonControls:Controls", "buttonBack:Back");

			menu.panelVideo = Panel("panelVideo", canvas, "Video", out Transform video);
			menu.buttonResolution = Choice("buttonResolution", video, "Resolution", out menu.textResolution);
			menu.buttonQuality = Choice("buttonQuality", video, "Quality", out menu.textQuality);
			Kit.Put(menu, video, "buttonVideoApply:Apply", "buttonVideoCancel:Cancel");

			menu.panelAudio = Panel("panelAudio", canvas, "Audio", out Transform audio);
			menu.buttonMenuMusic = Choice("buttonMenuMusic", audio, "Menu Music", out menu.textMenuMusic);
			menu.buttonRaceMusic = Choice("buttonRaceMusic", audio, "Race Music", out menu.textRaceMusic);
			Kit.Put(menu, audio, "buttonAudioApply:Apply", "buttonAudioCancel:Cancel");

			menu.panelLanguage = Panel("panelLanguage", canvas, "Language", out Transform language);
			Kit.Put(menu, language, "buttonEnglish:English", "buttonTurkish:Turkish", "buttonPortuguese:Portuguese", "buttonLanguageCancel:Cancel");

			foreach (Transform bg in new[] { main, video, audio, language }) Column(bg);
			Side(menu.buttonVideoApply, menu.buttonVideoCancel);
			Side(menu.buttonAudioApply, menu.buttonAudioCancel);
			menu.panelVideo.SetActive(false);
			menu.panelAudio.SetActive(false);
			menu.panelLanguage.SetActive(false);

			Kit.MessagePanel(menu, canvas);
			MessageButtons(menu);
			menu.controlMapper = ControlMapperScreen();
		}

		/// <summary>A panel, its title and items on its Background.</summary>
		static GameObject Panel(string name, Transform parent, string titleKey, out Transform bg)
		{
			GameObject panel = Kit.Panel(name, parent, out bg);
			panel.SetActive(true);
			Kit.Label("Title", bg, titleKey).transform.localPosition = new Vector3(0, 300, 0);
			return panel;
		}

		/// <summary>The items one under the other below the title, so up and down move between them.</summary>
		static void Column(Transform bg)
		{
			float y = 300;
			foreach (Transform item in bg)
				if (item.name != "Title") item.localPosition = new Vector3(0, y -= 100, 0);
		}

		/// <summary>Two buttons side by side where the first was.</summary>
		static void Side(Selectable left, Selectable right)
		{
			right.transform.localPosition = left.transform.localPosition + new Vector3(100, 0, 0);
			left.transform.localPosition += new Vector3(-100, 0, 0);
		}

		/// <summary>A setting chosen with left/right: its label, the value's text and the Nav Left/Nav Right arrows;
		/// left and right change the value, so only up and down move the selection.</summary>
		static AvatarButton Choice(string name, Transform parent, string labelKey, out TextMeshProUGUI value)
		{
			var button = Kit.UI(name, parent, typeof(Image), typeof(AvatarButton)).GetComponent<AvatarButton>();
			button.navigation = new Navigation { mode = Navigation.Mode.Vertical };
			Kit.Label("Text", button.transform, labelKey);
			value = Kit.UI<TextMeshProUGUI>(name.Replace("button", "text"), button.transform);
			Kit.UI<Image>("Nav Left", button.transform);
			Kit.UI<Image>("Nav Right", button.transform);
			return button;
		}

		static readonly (string key, Func<KeyCode> bound)[] Controls =
		{
			("Acceleration", PlayerData.GetKeyAcceleration), ("Brake", PlayerData.GetKeyBrake), ("Left", PlayerData.GetKeyLeft),
			("Right", PlayerData.GetKeyRight), ("HandBrake", PlayerData.GetKeyHandBrake), ("Reset", PlayerData.GetKeyReset),
		};

		/// <summary>The control mapper's screen: a row per action with its key, hidden until the mapper opens.</summary>
		static ControlMapper ControlMapperScreen()
		{
			ControlMapper mapper = Kit.UI<ControlMapper>("controlMapper", null);
			Transform screen = Kit.UI("Background", mapper.transform).transform;
			Kit.Label("Title", screen, "Controls");
			float y = 300;
			foreach (var (key, bound) in Controls)
			{
				var row = Kit.UI("Key " + key, screen, typeof(Image), typeof(KeymapConfigButton)).GetComponent<KeymapConfigButton>();
				row.transform.localPosition = new Vector3(0, y -= 100, 0);
				Kit.Label("Text", row.transform, key);
				row.textKey = Kit.UI<TextMeshProUGUI>("textKey", row.transform);
				row.textKey.text = bound().ToString();
				row.textPlaceholder = Kit.Label("textPlaceholder", row.transform, "Waiting");
			}
			screen.gameObject.SetActive(false);
			return mapper;
		}

		/// <summary>The language menu: logo and language buttons that slide in, the shared message panel.</summary>
		static void MenuLanguage()
		{
			MenuLanguageController menu = Kit.Menu<MenuLanguageController>();
			Transform canvas = menu.transform.parent;
			Kit.Label("Title", canvas, "Select Language").transform.localPosition = new Vector3(0, 250, 0);
			Kit.Put(menu, canvas, "buttonEnglish:English", "buttonTurkish:Turkish", "buttonPortuguese:Portuguese", "buttonBack:Back");
			Kit.Wire(menu, canvas);
			menu.imageLogo.transform.localPosition = new Vector3(0, 400, 0);
			float y = 200;
			foreach (Button b in new[] { menu.buttonEnglish, menu.buttonTurkish, menu.buttonPortuguese, menu.buttonBack })
				b.transform.localPosition = new Vector3(0, y -= 100, 0);
			MessageButtons(menu);
		}

		/// <summary>The message's Continue and Cancel side by side; left and right go only between the two.</summary>
		static void MessageButtons(MenuController menu)
		{
			Button left = menu.buttonMessageContinue, right = menu.buttonMessageCancel;
			Side(left, right);
			left.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnRight = right };
			right.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnLeft = left };
		}
	}
}
