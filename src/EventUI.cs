/*
 * Scales an event card up slightly while it or its race button holds the EventSystem selection,
 * and back to normal size otherwise. Each frame Update reads the current selection, moves
 * selection from the card to its race button when that button is interactable, and replaces any
 * running scale tween with one toward the new target size.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;

public class EventUI : Selectable
{
    public int id;

    public TextMeshProUGUI textMissionRace;
    public TextMeshProUGUI textTrophy;

    public Image imagePoster;
    public Image imageTrophyGold;
    public Image imageTrophySilver;
    public Image imageTrophyBronze;

    public MenuButton buttonRace;
    public MenuButton buttonMissionRace;

    Sequence scaleSequence;

    void Update()
    {
        if(EventSystem.current != null)
        {
            var go = EventSystem.current.currentSelectedGameObject;

            if(go == buttonRace.gameObject || go == this.gameObject)
            {
                // Selection lands on the card itself, so it is handed to the race button, and the
                // card's own Selectable highlight is cleared.
                if(go == this.gameObject && buttonRace.interactable)
                {
                    EventSystem.current.SetSelectedGameObject(buttonRace.gameObject);
                    OnDeselect(null);
                }

                // Killing the previous tween first stops two sequences from driving the scale at
                // once.
                if (scaleSequence != null)
                    scaleSequence.Kill();

                scaleSequence = DOTween.Sequence();
                scaleSequence.Append(transform.DOScale(1.025f, 0.25f));
            }
            else if(go != buttonRace.gameObject)
            {
                if (scaleSequence != null)
                    scaleSequence.Kill();

                scaleSequence = DOTween.Sequence();
                scaleSequence.Append(transform.DOScale(1f, 0.25f));
            }
        }
    }
}
