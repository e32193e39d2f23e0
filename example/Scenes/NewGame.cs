// The host's scene builders for MenuAvatar, MenuWelcome and MenuLobby.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterNewGame()
		{
		}
	}
}
