using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

/*
 * This class makes the button "glow" when highlighted.
 */
public class GlowButton : MonoBehaviour, ISubmitHandler, IMoveHandler, IPointerEnterHandler, ISelectHandler, IDeselectHandler
{
    public Image imageIndicator;                                        // The button image component itself.

    private Color buttonInactiveColor    = Color.black;                  // The button's color when not highlighted.
    private Color buttonHighlightedColor = ConvertColor(215, 215, 185, 255); // Button highlight color.
    private Color buttonPressedColor     = Color.white;                  // Button pressed color.
    private Color textInactiveColor      = ConvertColor(251, 221, 195, 255); // Text color when button isn't highlighted.
    private Color textHighlightedColor   = Color.black;                  // color of text when default button is highlighted
    private Color textPressedColor       = Color.black;                  // color of text when default button is pressed

    private Sequence glowSequence;                                      // Holds the glow animation sequenece.

    
    /// <summary>
    /// Passing null works because OnDeselect never reads eventData. This hides the indicator and
    /// resets it to the inactive colour before any selection.
    /// </summary>
    private void Awake()
    {
        // Initializes the glow button.
        OnDeselect(null);
    }

    public static Color ConvertColor(int r, int g, int b, int a)
    {
        // For example, 215 maps to about 0.843.
        return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
    }

    // ISelectHandler
    public void OnSelect(BaseEventData eventData)
    {
        imageIndicator.enabled = true;
        imageIndicator.color = buttonHighlightedColor;

        // Kills the glow sequence so the button color can properly update.
        if (glowSequence != null)
            glowSequence.Kill();

        // Starts the glow sequence.
        glowSequence = DOTween.Sequence();
        // SetUpdate(true) runs the sequence on unscaled time, so the pulse keeps going while
        // Time.timeScale is 0, such as in a paused menu.
        glowSequence.SetUpdate(true);
        // One cycle fades to white and back over 1.5 seconds. SetLoops(-1) repeats it until the
        // sequence is killed.
        glowSequence.
            Append(imageIndicator.DOColor(Color.white, 0.75f)).
            Append(imageIndicator.DOColor(buttonHighlightedColor, 0.75f)).
            SetEase(Ease.Linear).
            SetLoops(-1);
    }

    // IDeselectHandler
    public void OnDeselect(BaseEventData eventData)
    {
        // Kills the glow sequence and disables the highlight.
        if (glowSequence != null) glowSequence.Kill();
        imageIndicator.enabled = false;
        imageIndicator.color = buttonInactiveColor;
    }

    // IPointerEnterHandler
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Selecting on hover sends mouse input through the same OnSelect glow path that keyboard
        // and controller navigation use.
        EventSystem.current.SetSelectedGameObject(gameObject);
        SoundManager.PlaySFX("menu_highlight");

    }


    // ISubmitHandler
    public void OnSubmit(BaseEventData eventData)
    {
        // Kills the glow sequence and changes the icon to be pressed.
        if (glowSequence != null) glowSequence.Kill();
        // The indicator stays enabled, so the pressed colour remains until the next select or
        // deselect.
        imageIndicator.color = buttonPressedColor;
    }

    public void OnMove(AxisEventData eventData)
    {
        // This plays on every move event the selected button receives, separately from the hover
        // sound in OnPointerEnter.
        SoundManager.PlaySFX("menu_highlight");
    }
}
