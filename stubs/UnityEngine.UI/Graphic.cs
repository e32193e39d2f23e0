// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Image and Text: a colour, a sprite, a text; plus the
// IDisplayedText interface through which the host reads what a text component shows.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>Host helper: what a text component (Text, TMP_Text, InputField) shows on screen.</summary>
	public interface IDisplayedText { string displayedText { get; } }

	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		public virtual Color color { get => m_Color; set => m_Color = value; }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
	}

	public class Text : MaskableGraphic, IDisplayedText
	{
		[SerializeField] string m_Text = "";
		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
		public string displayedText => m_Text;
	}
}
