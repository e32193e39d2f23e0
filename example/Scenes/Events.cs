// The host's scene builders for MenuEvent.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterEvents()
		{
			// Registering through MenuScene adds the menu music object after the events menu is
			// built.
			MenuScene("MenuEvent", MenuEvent);
		}

		/// <summary>
		/// Sets both how many cards a page holds and the x spacing in Card's caller.
		/// </summary>
		const int CardsPerPage = 5;

		/// <summary>The events menu: a page of cards per five events (one class each, championships after their class),
		/// bullets, the class panels and the hidden race, championship and prize-car panels.</summary>
		static void MenuEvent()
		{
			EventMenuController menu = Kit.Menu<EventMenuController>();
			Transform canvas = menu.canvas = menu.transform.parent;
			Kit.Label("textTitle", canvas, "Events").transform.localPosition = new Vector3(0, 480, 0);
			menu.buttonEscape = Kit.Button("buttonEscape", canvas, "Back");
			menu.buttonEscape.transform.localPosition = new Vector3(-800, 480, 0);

			// The content panel and every page fill the canvas, so the pages overlap and the
			// scripts choose which one shows.
			menu.panelContent = Stretched("panelContent", canvas);
			var events = ConfigurationController.instance.eventsConfiguration;
			// This is ceiling division: 12 events give (12 + 4) / 5 = 3 pages. No events give no
			// pages and no bullets.
			int pages = (events.Count + CardsPerPage - 1) / CardsPerPage;
			for (int p = 0; p < pages; p++)
			{
				Transform page = Stretched("Page " + (p + 1), menu.panelContent);
				// Slot k sits at x = (k - 2) * 320, so a full page spans -640 to 640. A short last
				// page fills from the left: with 12 events, page 3 has cards at -640 and -320.
				for (int k = 0; k < CardsPerPage && p * CardsPerPage + k < events.Count; k++)
					Card(events[p * CardsPerPage + k].id, page, (k - 2) * 320);
			}

			Transform bullets = Kit.UI("Bullets", canvas).transform;
			bullets.localPosition = new Vector3(0, -420, 0);
			// One bullet per page, numbered from 1 to match the page names.
			menu.imageBullets = Enumerable.Range(1, pages).Select(i => Kit.UI<Image>("imageBullets " + i, bullets)).ToArray();
			Transform classes = Kit.UI("Classes", canvas).transform;
			classes.localPosition = new Vector3(0, 380, 0);
			// The class panels are created in the order D, C, B, A.
			menu.panelsClass = new[] { "D", "C", "B", "A" }.Select(c =>
			{
				GameObject panel = Kit.UI("panelsClass " + c, classes);
				Kit.Label("Text", panel.transform, "Class " + c);
				return panel;
			}).ToArray();

			menu.panelRaceDetail = Kit.Panel("panelRaceDetail", canvas, out Transform race);
			// Specs without a colon get a bare object with the field's component. Only the buttons
			// get localised labels.
			Kit.Put(menu, race, "imageTrack", "imageFlag", "textEventName", "textEventDetails1", "textEventDetails2", "textEventDetails3",
				"buttonRace:Race", "buttonCancelDetail:Cancel");
			Place(menu.buttonRace, menu.buttonCancelDetail);

			menu.panelCCDetail = Kit.Panel("panelCCDetail", canvas, out Transform championship);
			Kit.Put(menu, championship, "textChampionship1", "textChampionship2", "textChampionship3",
				"textChampionshipDetails1", "textChampionshipDetails2", "panelRaces", "buttonChampionshipContinue:Continue", "buttonChampionshipCancel:Cancel");
			Place(menu.buttonChampionshipContinue, menu.buttonChampionshipCancel);

			// The row sits under the inactive Prefabs holder, so it stays hidden and serves as the
			// template the menu copies.
			GameObject row = Kit.UI("prefabRaceDetail", Kit.Prefabs(canvas), typeof(Image), typeof(RaceDetail));
			Kit.Put(row.GetComponent<RaceDetail>(), row.transform, "textRace", "textRaceName", "textPosition",
				"imageTrophy1", "imageTrophy2", "imageTrophy3", "imageFlag");
			menu.prefabRaceDetail = row;

			menu.panelPrizeCar = Kit.Panel("panelPrizeCar", canvas, out Transform prize);
			Kit.Label("Text", prize, "New car acquired");
			Kit.Put(menu, prize, "textPrizeCarName", "prizeCarAnchor", "buttonPrizeCarContinue:Continue");

			// Wire runs last and skips fields already set, so it fills only the fields not built
			// above.
			Kit.Wire(menu, canvas);
			MiniAvatarPanel();
		}

		/// <summary>A card for the event: poster, trophies, its race button and the mission button with the mission name.</summary>
		static void Card(int id, Transform page, float x)
		{
			// The card's id is set before its parts are built, right after its components.
			EventUI card = Kit.UI("EventUI " + id, page, typeof(Image), typeof(CanvasGroup), typeof(EventUI)).GetComponent<EventUI>();
			card.id = id;
			card.transform.localPosition = new Vector3(x, 0, 0);
			Kit.Put(card, card.transform, "imagePoster", "imageTrophyGold", "imageTrophySilver", "imageTrophyBronze", "textTrophy");
			card.buttonRace = CardButton("buttonRace", card.transform, -160);
			Kit.Label("Text", card.buttonRace.transform, "Race");
			card.buttonMissionRace = CardButton("buttonMissionRace", card.transform, -220);
			// The mission button gets its own CanvasGroup, separate from the card's.
			card.buttonMissionRace.gameObject.AddComponent<CanvasGroup>();
			// textMissionRace has no LocalizationText key, unlike the Race label.
			card.textMissionRace = Kit.UI<TextMeshProUGUI>("textMissionRace", card.buttonMissionRace.transform);
		}

		static MenuButton CardButton(string name, Transform card, float y)
		{
			GameObject go = Kit.UI(name, card, typeof(Image), typeof(MenuButton));
			// Card buttons sit below the card's centre: Race at -160, the mission button at -220.
			go.transform.localPosition = new Vector3(0, y, 0);
			return go.GetComponent<MenuButton>();
		}

		/// <summary>Two buttons side by side under a panel's contents (arrow keys move between them).</summary>
		static void Place(Button left, Button right)
		{
			// Both buttons share y = -300, 240 apart.
			left.transform.localPosition = new Vector3(-120, -300, 0);
			right.transform.localPosition = new Vector3(120, -300, 0);
		}

		static RectTransform Stretched(string name, Transform parent)
		{
			var rect = (RectTransform)Kit.UI(name, parent).transform;
			// With anchors from 0 to 1 and a zero sizeDelta, the rect exactly fills its parent.
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.sizeDelta = Vector2.zero;
			return rect;
		}
	}
}
