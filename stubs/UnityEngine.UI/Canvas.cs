// Stand-in for the engine's Canvas and CanvasGroup: a canvas (ForceUpdateCanvases runs the layout groups now),
// and a group whose alpha, interactable and blocksRaycasts reach everything under it.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases() => UI.LayoutGroup.RebuildAll();
	}

	public class CanvasGroup : Behaviour
	{
		float _alpha = 1;
		public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
		/// <summary>False makes every Selectable under it non-interactable (Selectable.IsInteractable).</summary>
		public bool interactable { get; set; } = true;
		/// <summary>False lets clicks through (EventSystem.Click skips objects under it).</summary>
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}
}
