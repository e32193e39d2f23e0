/*
 * An on/off Selectable that flips its state on submit or left press, plays a sound, and shows
 * exactly one of its two child objects.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SwitchButton : Selectable, ISubmitHandler {
    public GameObject switchOn;
    public GameObject switchOff;
    public bool state;

    public void OnSubmit(BaseEventData eventData) {
        UpdateSwitch(!state);
        SoundManager.PlaySFX("menu_selection");
    }

    public override void OnPointerDown(PointerEventData eventData) {
        base.OnPointerDown(eventData);
        // The base call comes first so Selectable's press handling still runs; other buttons and
        // non-interactable switches do not toggle.
        if (eventData.button != PointerEventData.InputButton.Left || !IsInteractable())
            return;

        UpdateSwitch(!state);
        SoundManager.PlaySFX("menu_selection");
    }

    public override void OnSelect(BaseEventData eventData) {
        base.OnSelect(eventData);

        SoundManager.PlaySFX("menu_highlight");
    }


    /// <summary>
    /// Sets the state without sound. Both objects must be assigned.
    /// </summary>
    public void UpdateSwitch(bool state) {
        this.state = state;
        switchOn.SetActive(state);
        switchOff.SetActive(!state);

    }


}
