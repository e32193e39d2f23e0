// The host's scene builders for MenuOnline: the online events as cards with their posters and open-room counts, the
// message panel shown while connecting and matchmaking, the lobby with six racer rows, and the room's RPCManager.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterOnline()
		{
			MenuScene("MenuOnline", MenuOnline);
		}

		static void MenuOnline()
		{
			OnlineMenuController menu = Kit.Menu<OnlineMenuController>();
			Transform canvas = menu.transform.parent;
			menu.buttonEscape = Kit.Button("buttonEscape", canvas, "Back");
			menu.mainCamera = OrthoCamera();

			menu.panelContent = Kit.UI<RectTransform>("panelContent", canvas);
			int i = 0;
			foreach (var e in ConfigurationController.instance.onlineEventsConfiguration)
			{
				OnlineEventUI card = Kit.UI<OnlineEventUI>("OnlineEventUI " + e.id, menu.panelContent);
				card.id = e.id;
				((RectTransform)card.transform).anchoredPosition = new Vector2(300 * (i % 3), -200 * (i++ / 3));
				card.imagePoster = Kit.UI<Image>("imagePoster", card.transform);
				card.textRoomCount = Kit.UI<TextMeshProUGUI>("textRoomCount", card.transform);
			}

			menu.panelLobby = Kit.UI("panelLobby", canvas);
			Kit.Label("Title", menu.panelLobby.transform, "Lobby");
			menu.panelRacers = Kit.UI("panelRacers", menu.panelLobby.transform);
			for (i = 1; i <= 6; i++)
			{
				RacerLineOnlineUI line = Kit.UI<RacerLineOnlineUI>("RacerLineOnlineUI " + i, menu.panelRacers.transform);
				line.textWaiting = Kit.Label("textWaiting", line.transform, "Waiting");
				Kit.Wire(line);
			}
			menu.textRaceStarts = Kit.Label("textRaceStarts", menu.panelLobby.transform, "Race Starts In");
			Kit.Wire(menu, menu.panelLobby.transform, 2, "panelOnlineMessage", "textOnlineMessage");
			menu.panelLobby.SetActive(false);

			menu.panelOnlineMessage = Kit.UI("panelOnlineMessage", canvas);
			menu.textOnlineMessage = Kit.UI<TextMeshProUGUI>("textOnlineMessage", Kit.UI("Background", menu.panelOnlineMessage.transform).transform);
			menu.panelOnlineMessage.SetActive(false);

			// The room's RPCs go through a scene view that every client has under the same ID.
			var rpc = new GameObject("RPCManager", typeof(PhotonView), typeof(RPCManager));
			rpc.GetComponent<PhotonView>().viewID = 1;
			MiniAvatarPanel();
		}
	}
}
