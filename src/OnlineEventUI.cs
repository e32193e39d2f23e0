/*
 * Event button that shows selection by scaling its poster rather than through the button's own
 * selected look. Each frame it kills any running scale tween and starts a new one toward 1.1 while
 * the EventSystem has it selected, or back to 1 otherwise.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OnlineEventUI : Button
{
    public int id;
    public Image imagePoster;
    public TextMeshProUGUI textRoomCount;

    Sequence scaleSequence;

    void Update()
    {
        if (EventSystem.current != null)
        {
            GameObject buttonSelected = EventSystem.current.currentSelectedGameObject;
            if (buttonSelected == gameObject)
            {
                // While selected and interactable, OnDeselect clears the Selectable's own selected
                // visual state, but the EventSystem keeps this object selected.
                if (buttonSelected == gameObject && interactable)
                {
                    EventSystem.current.SetSelectedGameObject(gameObject);
                    OnDeselect(null);
                }
                if (scaleSequence != null)
                {
                    scaleSequence.Kill(false);
                }

                scaleSequence = DOTween.Sequence();
                scaleSequence.Append(imagePoster.transform.DOScale(1.1f, 0.15f));
            }
            else
            {
                if (buttonSelected != gameObject)
                {
                    if (scaleSequence != null)
                    {
                        scaleSequence.Kill(false);
                    }

                    scaleSequence = DOTween.Sequence();
                    scaleSequence.Append(imagePoster.transform.DOScale(1f, 0.25f));
                }
            }
        }
    }

    /// <summary>
    /// Adds the highlight sound to every navigation move made while this button is selected.
    /// </summary>
    public override void OnMove(AxisEventData eventData)
    {
        base.OnMove(eventData);
        SoundManager.PlaySFX("menu_highlight");
    }
}
