// The host's scene builders for MenuTimeTrials.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterTimeTrials()
		{
		}
	}
}
