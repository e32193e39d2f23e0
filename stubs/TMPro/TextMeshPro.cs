// Stand-in for TextMesh Pro's text components: TMP_Text (text, colour, alpha) with TextMeshProUGUI for canvases
// (the one kind the scripts use).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic, IDisplayedText
	{
		[SerializeField] string m_text = "";
		public virtual string text { get => m_text; set => m_text = value ?? ""; }
		/// <summary>The colour's alpha.</summary>
		public float alpha { get => color.a; set { Color c = color; c.a = value; color = c; } }
		public string displayedText => m_text;
	}

	public class TextMeshProUGUI : TMP_Text { }
}
