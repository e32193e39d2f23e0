// The host's scene builders for MenuTimeTrials: pages of time trial cards (`TimeTrialUI ID`) under panelContent with
// their page bullets and arrows, the race detail panel, the prize car panel and the player panel.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		const int TimeTrialsPerPage = 4;

		static void RegisterTimeTrials()
		{
			MenuScene("MenuTimeTrials", MenuTimeTrials);
		}

		static void MenuTimeTrials()
		{
			TimeTrialsMenuController menu = Kit.Menu<TimeTrialsMenuController>();
			Transform canvas = menu.transform.parent;
			menu.buttonEscape = Kit.Button("buttonEscape", canvas, "Back");
			menu.buttonEscape.transform.localPosition = new Vector3(-800, 450, 0);

			menu.panelContent = Kit.UI<RectTransform>("panelContent", canvas);
			var trials = ConfigurationController.instance.timeTrialsConfiguration;
			int pages = (trials.Count + TimeTrialsPerPage - 1) / TimeTrialsPerPage;
			menu.panelsClass = new GameObject[pages];
			menu.imageBullets = new Image[pages];
			Transform bullets = Kit.UI("Bullets", canvas).transform;
			for (int p = 0; p < pages; p++)
			{
				menu.panelsClass[p] = Kit.UI("Page " + (p + 1), menu.panelContent);
				menu.imageBullets[p] = Kit.UI<Image>("Bullet " + (p + 1), bullets);
			}
			for (int i = 0; i < trials.Count; i++)
				TimeTrialCard(trials[i].id, menu.panelsClass[i / TimeTrialsPerPage].transform, i % TimeTrialsPerPage);

			menu.panelRaceDetail = Kit.Panel("panelRaceDetail", canvas, out Transform detail);
			Kit.Put(menu, detail, "textTimeTrialName", "textTimeTrialDetail", "textPreviousRecord", "buttonRace:Race", "buttonCancelDetail:Cancel");

			menu.panelPrizeCar = Kit.Panel("panelPrizeCar", canvas, out Transform prize);
			Kit.Label("textNewCar", prize, "New car acquired");
			Kit.Put(menu, prize, "textPrizeCarName", "prizeCarAnchor", "buttonPrizeCarContinue:Continue");

			Kit.Wire(menu, canvas);
			MiniAvatarPanel();
		}

		/// <summary>A time trial card, in a row across its page (arrows move between cards): poster, trophies, ranking and
		/// its race button.</summary>
		static void TimeTrialCard(int id, Transform page, int column)
		{
			TimeTrialUI card = Kit.UI<TimeTrialUI>("TimeTrialUI " + id, page);
			card.transform.localPosition = new Vector3(-450 + 300 * column, 0, 0);
			card.id = id;
			card.buttonRace = TimeTrialCardButton("buttonRace", card.transform, "Race");
			card.buttonMissionRace = TimeTrialCardButton("buttonMissionRace", card.transform, null);
			card.buttonMissionRace.gameObject.SetActive(false);
			Kit.Wire(card);
		}

		/// <summary>A MenuButton: it colours the Image on its own object and the text under it.</summary>
		public static MenuButton TimeTrialCardButton(string name, Transform parent, string labelKey)
		{
			GameObject go = Kit.UI(name, parent, typeof(Image), typeof(MenuButton));
			if (labelKey != null) Kit.Label("Text", go.transform, labelKey);
			else Kit.UI<TextMeshProUGUI>("Text", go.transform);
			return go.GetComponent<MenuButton>();
		}
	}
}
