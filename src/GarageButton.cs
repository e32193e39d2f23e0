/*
 * Drives the look of a garage purchase button as selection changes: a glowing indicator, and a
 * price background whose colour depends on hasMoney. Hover and submit events route into the same
 * select and deselect handlers. Awake calls OnDeselect, so the button starts with the indicator
 * hidden and the price colour at rest. OnSelect starts a looping glow tween, and OnDeselect or
 * OnSubmit kills it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GarageButton : MonoBehaviour, ISubmitHandler, IMoveHandler, IEventSystemHandler, IPointerEnterHandler, ISelectHandler, IDeselectHandler
{
    public bool hasMoney = true;
    public Image imageIndicator;
    public Image imagePriceBg;

    Sequence glowSequence;

    Color indicatorHighlightedColor = Utils.ConvertColor(215, 214, 185, 255);
    Color indicatorSelectedColor = Color.white;
    Color priceBgNormalColor = Utils.ConvertColor(226, 71, 44, 255);
    Color priceBgSelectedColor = Utils.ConvertColor(209, 52, 37, 255);
    /// <summary>
    /// Same colour as the normal price background, but with alpha 128 instead of 255, so the price
    /// looks faded when there is not enough money.
    /// </summary>
    Color priceBgDisabledColor = Utils.ConvertColor(226, 71, 44, 128);

    void Awake()
    {
        OnDeselect(null);
    }

    public void OnSelect(BaseEventData eventData)
    {
        imageIndicator.enabled = true;
        imageIndicator.color = indicatorHighlightedColor;

        // Each pair of assignments adds 1 and then subtracts 1, so offsetMax ends at its starting
        // value.
        RectTransform indicatorRect = imageIndicator.GetComponent<RectTransform>();
        indicatorRect.offsetMax = new Vector2(indicatorRect.offsetMax.x + 1.0f, indicatorRect.offsetMax.y);
        indicatorRect.offsetMax = new Vector2(indicatorRect.offsetMax.x - 1.0f, indicatorRect.offsetMax.y);

        // Needs a CarUI component on the same GameObject, or this lookup fails.
        RectTransform headRect = GetComponent<CarUI>().imageHead.GetComponent<RectTransform>();
        headRect.offsetMax = new Vector2(headRect.offsetMax.x + 1.0f, headRect.offsetMax.y);
        headRect.offsetMax = new Vector2(headRect.offsetMax.x - 1.0f, headRect.offsetMax.y);

        imagePriceBg.color = hasMoney ? priceBgSelectedColor : priceBgDisabledColor;

        if (glowSequence != null)
            glowSequence.Kill();

        // Each glow cycle lasts 1.5 s: 0.75 s fading to white, then 0.75 s fading back.
        // SetLoops(-1) repeats it until it is killed.
        glowSequence = DOTween.Sequence();
        glowSequence.Append(imageIndicator.DOColor(indicatorSelectedColor, 0.75f));
        glowSequence.Append(imageIndicator.DOColor(indicatorHighlightedColor, 0.75f));
        glowSequence.SetEase(Ease.Linear);
        glowSequence.SetLoops(-1);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (glowSequence != null)
            glowSequence.Kill();

        // The glow is killed before the indicator is hidden, so no tween keeps running on an
        // invisible image.
        imagePriceBg.color = hasMoney ? priceBgNormalColor : priceBgDisabledColor;
        imageIndicator.enabled = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering selects this button, so mouse and gamepad both reach the same OnSelect visuals.
        EventSystem.current.SetSelectedGameObject(gameObject);
        SoundManager.PlaySFX("menu_highlight");
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (glowSequence != null)
            glowSequence.Kill();

        // Stops the glow and holds the indicator at the selected colour as feedback for the press.
        imageIndicator.color = indicatorSelectedColor;
    }

    public void UpdatePriceBg(Color color)
    {
        // This colour lasts only until the next OnSelect or OnDeselect, which reset it from
        // hasMoney.
        imagePriceBg.color = color;
    }

    public void OnMove(AxisEventData eventData)
    {
        SoundManager.PlaySFX("menu_highlight");
    }
}
