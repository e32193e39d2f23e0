/*
 * A key-binding menu button that shows the bound key text and plays a highlight sound on
 * navigation moves. On deselect it goes back to its idle look.
 */
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class KeymapConfigButton : Button
{
    public TextMeshProUGUI textKey;
    public TextMeshProUGUI textPlaceholder;

    private Navigation nav;
    private bool isWaitForInput;

    protected override void Awake()
    {
        base.Awake();
        // Cached so OnDeselect can put the button's original navigation back.
        nav = navigation;
        OnDeselect(null);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        textPlaceholder.gameObject.SetActive(false);
        textKey.gameObject.SetActive(true);
        navigation = nav;
        isWaitForInput = false;
    }

    public override void OnMove(AxisEventData eventData)
    {
        base.OnMove(eventData);
        SoundManager.PlaySFX("menu_highlight");
    }
}
