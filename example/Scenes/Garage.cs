// The host's scene builders for MenuGarage.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterGarage()
		{
		}
	}
}
