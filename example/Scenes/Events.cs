// The host's scene builders for MenuEvent.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterEvents()
		{
		}
	}
}
