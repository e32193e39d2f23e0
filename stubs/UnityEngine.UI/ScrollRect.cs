// Stand-in for UnityEngine.UI's ScrollRect: a content rect that scrolls inside a viewport; the vertical normalized
// position maps onto the content's anchored y (0 at the top, the hidden height at the bottom).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content, m_Viewport;
		float verticalWhenFits = 1;

		public RectTransform content { get => m_Content; set => m_Content = value; }
		public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
		RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

		float HiddenHeight => m_Content == null || viewRect == null ? 0 : m_Content.rect.height - viewRect.rect.height;

		/// <summary>1 shows the top of the content, 0 its bottom.</summary>
		public float verticalNormalizedPosition
		{
			get { float hidden = HiddenHeight; return hidden > 0 ? 1 - m_Content.anchoredPosition.y / hidden : verticalWhenFits; }
			set
			{
				float hidden = HiddenHeight;
				if (hidden <= 0) { verticalWhenFits = value; return; }
				m_Content.anchoredPosition = new Vector2(m_Content.anchoredPosition.x, (1 - value) * hidden);
			}
		}
	}
}
