// The host's scene builders for MenuGarage: a category panel per car class under panelContent holding a `CarUI ID`
// card per configured car (the special cars' cards hidden until owned), the buy/tune popup with its stat sliders,
// colour and upgrade rows (`Nav Left`/`Nav Right`) and a `ColorButton ID` per colour, and the player panel.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterGarage()
		{
			MenuScene("MenuGarage", MenuGarage);
		}

		static void MenuGarage()
		{
			GarageMenuController menu = Kit.Menu<GarageMenuController>();
			Transform canvas = menu.transform.parent;
			menu.canvas = canvas;
			menu.buttonEscape = GarageMenuButton("buttonEscape", canvas, "Back");
			menu.buttonEscape.transform.localPosition = new Vector3(-800, 500, 0);

			// The cards: one panel per class, four cards a row; the scripts stack the panels and scroll between them.
			menu.panelContent = Kit.UI<RectTransform>("panelContent", canvas);
			menu.panelContent.pivot = new Vector2(0.5f, 1);
			var cars = ConfigurationController.instance.carsConfiguration;
			foreach (ConfigurationController.ClassType type in System.Enum.GetValues(typeof(ConfigurationController.ClassType)))
			{
				bool special = type == ConfigurationController.ClassType.SPECIAL;
				GameObject panel = Kit.UI(special ? "panelCategorySpecial" : "panelCategory" + type, menu.panelContent);
				var rect = (RectTransform)panel.transform;
				rect.pivot = new Vector2(0.5f, 1);
				rect.sizeDelta = new Vector2(1200, 848);
				Kit.Label("Title", panel.transform, special ? "Special" : "Class " + type);
				CarUI[] cards = cars.Where(c => c.classType == type).OrderBy(c => c.id).Select((c, i) => CarCard(c.id, panel.transform, i)).ToArray();
				if (!special) continue;
				menu.panelCategorySpecial = panel;
				menu.carUISpecial = cards;
				foreach (CarUI card in cards) card.gameObject.SetActive(false);
				panel.SetActive(false);
			}

			// The player's head, put on the selected car's card.
			menu.avatarMini = Kit.UI("avatarMini", canvas);
			Kit.Wire(menu.avatarMini.AddComponent<MiniAvatar>());

			// The popup: car, flag, price, the stats (base, up and down bars), colour and upgrade rows, Continue/Cancel.
			menu.panelPopup = Kit.UI("panelPopup", canvas);
			Transform popup = menu.panelPopup.transform;
			menu.carNamePopup = Kit.UI<TextMeshProUGUI>("carNamePopup", popup);
			menu.imageFlagPopup = Kit.UI<Image>("imageFlagPopup", popup);
			menu.carAnchorPopup = Kit.UI("carAnchorPopup", popup);
			menu.textPricePopup = Kit.UI<TextMeshProUGUI>("textPricePopup", popup);
			foreach (var (stat, key) in new[] { ("Handler", "Handling"), ("Speed", "Speed"), ("Acceleration", "Acceleration") })
			{
				Transform row = Kit.UI(key, popup).transform;
				Kit.Label("Label", row, key);
				foreach (string bar in new[] { "", "Up", "Down" })
					typeof(GarageMenuController).GetField("slider" + stat + bar + "Popup").SetValue(menu, StatSlider("slider" + stat + bar + "Popup", row, 1));
			}

			menu.buttonColorPopup = RowButton("buttonColorPopup", popup, 0);
			Kit.Label("Text", menu.buttonColorPopup.transform, "Color");
			Transform colors = Kit.UI("Colors", popup).transform;
			foreach (var c in ConfigurationController.instance.colorsConfiguration)
			{
				ColorButton swatch = Kit.UI("ColorButton " + c.id, colors, typeof(Image), typeof(ColorButton)).GetComponent<ColorButton>();
				swatch.colorId = c.id;
				swatch.imageIndicator = Kit.UI<Image>("imageIndicator", swatch.transform);
			}

			menu.buttonUpgradePopup = RowButton("buttonUpgradePopup", popup, -100);
			Transform upgrade = menu.buttonUpgradePopup.transform;
			menu.textUpgradePopup = Kit.UI<TextMeshProUGUI>("textUpgradePopup", upgrade);
			menu.sliderUpgradePopup = StatSlider("sliderUpgradePopup", upgrade, 3);
			menu.sliderUpgradePopup.wholeNumbers = true;
			menu.textUpgradePricePopup = Kit.UI<TextMeshProUGUI>("textUpgradePricePopup", upgrade);

			menu.buttonContinuePopup = GarageMenuButton("buttonContinuePopup", popup, "Continue");
			menu.buttonCancelPopup = GarageMenuButton("buttonCancelPopup", popup, "Cancel");
			menu.buttonContinuePopup.transform.localPosition = new Vector3(-150, -200, 0);
			menu.buttonCancelPopup.transform.localPosition = new Vector3(150, -200, 0);
			// The rows keep left/right for their values; the scripts point Continue's and Cancel's up per car.
			Explicit(menu.buttonColorPopup, null, null, null, null);
			Explicit(menu.buttonUpgradePopup, menu.buttonColorPopup, menu.buttonContinuePopup, null, null);
			Explicit(menu.buttonContinuePopup, null, null, null, menu.buttonCancelPopup);
			Explicit(menu.buttonCancelPopup, null, null, menu.buttonContinuePopup, null);
			menu.panelPopup.SetActive(false);

			Kit.Wire(menu, canvas, 2, "carModelPopup");
			MiniAvatarPanel();
		}

		/// <summary>A car's card: its button, name, flag, price, stat sliders, head image and the anchor for its model.</summary>
		static CarUI CarCard(int id, Transform panel, int index)
		{
			GameObject go = Kit.UI("CarUI " + id, panel, typeof(Image), typeof(Button), typeof(GarageButton), typeof(CarUI));
			go.transform.localPosition = new Vector3(-450 + 300 * (index % 4), -212 - 424 * (index / 4), 0);
			CarUI card = go.GetComponent<CarUI>();
			card.id = id;
			Kit.Wire(card);
			Kit.Wire(go.GetComponent<GarageButton>());
			foreach (Slider s in new[] { card.sliderHandling, card.sliderAcceleration, card.sliderSpeed }) s.interactable = false;
			return card;
		}

		/// <summary>A display-only slider from 0 to max with its fill image (no navigation target).</summary>
		static Slider StatSlider(string name, Transform parent, float max)
		{
			Slider s = Kit.UI<Slider>(name, parent);
			s.maxValue = max;
			s.fillRect = Kit.UI("Fill", s.transform, typeof(Image)).GetComponent<RectTransform>();
			s.interactable = false;
			return s;
		}

		/// <summary>A MenuButton: its Image on its own object and the labelled text under it.</summary>
		static MenuButton GarageMenuButton(string name, Transform parent, string key)
		{
			MenuButton b = Kit.UI(name, parent, typeof(Image), typeof(MenuButton)).GetComponent<MenuButton>();
			Kit.Label("Text", b.transform, key);
			return b;
		}

		/// <summary>A popup row whose left/right steps a value, with its `Nav Left`/`Nav Right` arrows.</summary>
		static AvatarButton RowButton(string name, Transform parent, float y)
		{
			AvatarButton b = Kit.UI(name, parent, typeof(Image), typeof(AvatarButton)).GetComponent<AvatarButton>();
			b.transform.localPosition = new Vector3(0, y, 0);
			Kit.UI("Nav Left", b.transform, typeof(Image));
			Kit.UI("Nav Right", b.transform, typeof(Image));
			return b;
		}

		static void Explicit(Selectable s, Selectable up, Selectable down, Selectable left, Selectable right) =>
			s.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = up, selectOnDown = down, selectOnLeft = left, selectOnRight = right };
	}
}
