// The host's scene builders for MenuOnline.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterOnline()
		{
		}
	}
}
