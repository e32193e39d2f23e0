/*
 * A selectable button for the avatar screen. When selected it shows its background Image with a
 * looping white glow. When deselected it hides the background and shrinks the optional "Nav
 * Left"/"Nav Right" arrow children. Hovering with the pointer selects it through the EventSystem,
 * so the same selected look applies to mouse and gamepad. Left/right move events go to the
 * onMoveLeft/onMoveRight callbacks for a controller to cycle options, while up/down only play a
 * sound.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class AvatarButton : Button, IMoveHandler, IPointerEnterHandler, IEventSystemHandler, ISelectHandler, IDeselectHandler
{
    private Color buttonInactiveColor = Color.black;
    private Color buttonHighlightedColor = Utils.ConvertColor(215, 215, 185, 255);
    private Color buttonPressedColor = Color.white;
    private Color textInactiveColor = Utils.ConvertColor(251, 221, 195, 255);
    private Color textHighlightedColor = Color.black;
    private Color textPressedColor = Color.black;
    Image navLeftButton, navRightButton;
    Image imageButton;

    /// <summary>
    /// The one looping glow tween, created in OnSelect and killed in OnDeselect or before the next
    /// OnSelect builds a new one.
    /// </summary>
    Sequence glowSequence;

    public delegate void OnMoveRight();
    public OnMoveRight onMoveRight;

    public delegate void OnMoveLeft();
    public OnMoveRight onMoveLeft;

    protected override void Awake()
    {
        base.Awake();

        var navLeft = transform.Find("Nav Left");
        var navRight = transform.Find("Nav Right");

        if(navLeft)
        {
            // Only the left child's presence is tested, so both arrow children are expected to
            // exist together.
            navLeftButton = navLeft.GetComponent<Image>();
            navRightButton = navRight.GetComponent<Image>();
            navLeft.transform.localScale = Vector2.one * 0.8f;
            // The negative scale mirrors the right arrow so it points the other way. The 0.8
            // factor matches the deselected size that OnDeselect tweens back to.
            navRight.transform.localScale = -Vector2.one * 0.8f;
        }
        
        imageButton = GetComponent<Image>();
        // Runs the deselect path once so the button starts hidden and its arrows start dark and
        // shrunk, even before any selection event.
        OnDeselect(null);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        imageButton.enabled = true;

        if(navLeftButton)
        {
            navLeftButton.color = buttonHighlightedColor;
            navRightButton.color = buttonHighlightedColor;
            // The right arrow grows to -1 rather than 1 so it stays mirrored while enlarging.
            navRightButton.transform.DOScale(-1, 0.5f);
            navLeftButton.transform.DOScale(1, 0.5f);
        }

        imageButton.color = buttonHighlightedColor;

        // Kills any running glow first, so two looping sequences never fight over the same colors.
        if (glowSequence != null)
            glowSequence.Kill();

        glowSequence = DOTween.Sequence();
        // One glow cycle is 0.75s to white and 0.75s back to the highlight color, a 1.5s period.
        // Join makes the arrows fade in step with the background.
        glowSequence.Append(imageButton.DOColor(Color.white, 0.75f));
        if (navLeftButton)
        {
            glowSequence.Join(navLeftButton.DOColor(Color.white, 0.75f));
            glowSequence.Join(navRightButton.DOColor(Color.white, 0.75f));
        }

        glowSequence.Append(imageButton.DOColor(buttonHighlightedColor, 0.75f));
        if (navLeftButton)
        {
            glowSequence.Join(navLeftButton.DOColor(buttonHighlightedColor, 0.75f));
            glowSequence.Join(navRightButton.DOColor(buttonHighlightedColor, 0.75f));
        }

        // A loop count of -1 repeats the glow until it is killed.
        glowSequence.SetEase(Ease.Linear).SetLoops(-1);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        if (glowSequence != null)
            glowSequence.Kill();

        imageButton.enabled = false;

        if (navLeftButton)
        {
            navLeftButton.color = buttonInactiveColor;
            navRightButton.color = buttonInactiveColor;
            navRightButton.transform.DOScale(-0.8f, 0.5f);
            navLeftButton.transform.DOScale(0.8f, 0.5f);
        }

    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        // Selecting on hover routes the mouse through OnSelect, so pointer and gamepad get the
        // same highlight and sound.
        EventSystem.current.SetSelectedGameObject(gameObject);
        SoundManager.PlaySFX("menu_highlight");
    }

    public override void OnMove(AxisEventData eventData)
    {
        base.OnMove(eventData);
        
        // Up/down only change which button is selected, so they just play the highlight sound.
        // Left/right are handed to the callbacks below.
        if (eventData.moveDir == MoveDirection.Up || eventData.moveDir == MoveDirection.Down)
        {
            SoundManager.PlaySFX("menu_highlight");
        }

        if (eventData.moveDir == MoveDirection.Right && onMoveRight != null) onMoveRight();
        if (eventData.moveDir == MoveDirection.Left && onMoveLeft != null) onMoveLeft();
    }
}
