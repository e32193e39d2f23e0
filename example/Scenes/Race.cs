// The host's scene builders for every race scene named in Configuration.json.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterRaces()
		{
		}
	}
}
