// Stand-in for Rewired's input manager: one keyboard player per id, its actions read from UnityEngine.Input
// through a fixed key map.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		public static PlayerHelper players { get; } = new PlayerHelper();

		public class PlayerHelper
		{
			readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

			/// <summary>Every player id reads the same keyboard; a negative id has no player.</summary>
			public Player GetPlayer(int playerId)
			{
				if (playerId < 0) return null;
				if (!byId.TryGetValue(playerId, out Player player)) byId[playerId] = player = new Player(playerId);
				return player;
			}
		}
	}

	/// <summary>
	/// A player's actions. An action has positive keys and negative keys: its axis is +1 while a
	/// positive key is held, −1 while a negative one is, and it counts as a button on either.
	/// </summary>
	public class Player
	{
		static readonly Dictionary<string, KeyCode[][]> actions = new Dictionary<string, KeyCode[][]>
		{
			{ "UISubmit", Keys(new[] { KeyCode.Return }) },
			{ "UICancel", Keys(new[] { KeyCode.Escape }) },
			{ "Pause", Keys(new[] { KeyCode.Escape }) },
			{ "UIVertical", Keys(new[] { KeyCode.UpArrow }, new[] { KeyCode.DownArrow }) },
			{ "UIHorizontal", Keys(new[] { KeyCode.RightArrow }, new[] { KeyCode.LeftArrow }) },
			{ "Steering", Keys(new[] { KeyCode.RightArrow }, new[] { KeyCode.LeftArrow }) },
			{ "Throttle", Keys(new[] { KeyCode.UpArrow }) },
			{ "Brake", Keys(new[] { KeyCode.DownArrow }) },
			{ "handbrake", Keys(new[] { KeyCode.Space }) },
		};

		static KeyCode[][] Keys(KeyCode[] positive, KeyCode[] negative = null) => new[] { positive, negative ?? new KeyCode[0] };

		public int id { get; }

		internal Player(int id) { this.id = id; }

		public bool GetButton(string actionName) => Any(actionName, Input.GetKey);

		public bool GetButtonDown(string actionName) => Any(actionName, Input.GetKeyDown);

		public float GetAxis(string actionName)
		{
			if (!actions.TryGetValue(actionName, out KeyCode[][] keys)) return 0f;
			float value = 0f;
			foreach (KeyCode k in keys[0]) if (Input.GetKey(k)) { value += 1f; break; }
			foreach (KeyCode k in keys[1]) if (Input.GetKey(k)) { value -= 1f; break; }
			return value;
		}

		static bool Any(string actionName, System.Func<KeyCode, bool> test)
		{
			if (!actions.TryGetValue(actionName, out KeyCode[][] keys)) return false;
			foreach (KeyCode[] side in keys)
				foreach (KeyCode k in side)
					if (test(k)) return true;
			return false;
		}
	}
}
