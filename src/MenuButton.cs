/*
 * A Button subclass that draws its own selection look: selecting sets highlight colors, scales up
 * slightly and starts an endless glow between white and the highlight color, while deselecting
 * restores the inactive colors and scale. Hovering selects the button, submitting shows pressed
 * colors, and isOnMoveEvent can block navigation away from it. Its tweens run on unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

public class MenuButton : Button, IPointerEnterHandler
{
    TextMeshProUGUI textButton;
    Image imageButton;

    Sequence glowSequence;

    public bool isTransitionScale = true;
    public bool isOnMoveEvent = true;

    /// <summary>
    /// Defaults used when transition is None; otherwise Awake takes the image colors from the
    /// Button's color block.
    /// </summary>
    Color buttonInactiveColor = Color.black;
    Color buttonHighlightedColor = ConvertColor(215, 215, 185, 255);
    Color buttonPressedColor = Color.white;

    Color textInactiveColor = ConvertColor(251, 221, 195,255);
    Color textHighlightedColor = Color.black;
    Color textPressedColor = Color.black;

    void Awake()
    {
        imageButton = GetComponent<Image>();
        textButton = transform.GetComponentInChildren<TextMeshProUGUI>();

        // With any transition set, the text keeps its authored color both when inactive and when
        // highlighted.
        if (transition != Transition.None)
        {
            buttonInactiveColor = colors.normalColor;
            buttonHighlightedColor = colors.highlightedColor;
            if (textButton)
                textInactiveColor = textHighlightedColor = textButton.color;
        }
        // ColorTint then gives highlighted text the same golden value as the default inactive
        // text.
        if (transition == Transition.ColorTint)
            textHighlightedColor = ConvertColor(251, 221, 195, 255);    // Text instead of black has Golden color

        // Applies the inactive look at startup without an event.
        OnDeselect(null);
    }

    public static Color ConvertColor(int r, int g, int b, int a)
    {
        // Maps channels from 0 to 255 onto Unity's 0 to 1 range, e.g. 215 becomes about 0.843.
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        imageButton.color = buttonHighlightedColor;

        if (textButton)
            textButton.color = textHighlightedColor;

        // The running glow is stopped first, so two loops never tween the same image color.
        if (glowSequence != null)
            glowSequence.Kill();

        // SetUpdate(true) uses unscaled time, so the effect still plays while Time.timeScale is 0.
        if (interactable && isTransitionScale)
            imageButton.transform.DOScale(1.05f, 0.25f).SetUpdate(true);

        glowSequence = DOTween.Sequence();
        glowSequence.SetUpdate(true);
        glowSequence.Append(imageButton.DOColor(Color.white, 0.75f)).Append(imageButton.DOColor(buttonHighlightedColor, 0.75f)).SetEase(Ease.Linear).SetLoops(-1);
}

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        // The glow must stop before the inactive color is set, or the loop would overwrite that
        // color.
        if (glowSequence != null)
            glowSequence.Kill();

        imageButton.color = buttonInactiveColor;

        if (textButton)
            textButton.color = textInactiveColor;

        if (interactable && isTransitionScale)
            imageButton.transform.DOScale(1, 0.25f).SetUpdate(true);
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        if (!interactable)
            return;

        // Hovering makes this the EventSystem selection, so mouse and keyboard share one highlight
        // and OnSelect supplies the visuals.
        EventSystem.current.SetSelectedGameObject(gameObject);
        
        SoundManager.PlaySFX("menu_highlight");
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        base.OnSubmit(eventData);
        if (!interactable)
            return;

        // Without stopping the glow, the pressed color would be tweened away.
        if (glowSequence != null)
            glowSequence.Kill();

        imageButton.color = buttonPressedColor;

        if (textButton)
            textButton.color = textPressedColor;
    }

    public override void OnMove(AxisEventData eventData)
    {
        // When false, the base call is skipped, so arrow or stick input neither moves focus off
        // this button nor plays a sound.
        if(isOnMoveEvent)
        {
            base.OnMove(eventData);
            SoundManager.PlaySFX("menu_highlight");
        }
        
    }
}
