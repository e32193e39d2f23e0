// The host's scene builders for MenuOptions and MenuLanguage.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		static void RegisterOptions()
		{
		}
	}
}
