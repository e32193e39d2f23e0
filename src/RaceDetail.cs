/*
 * A race entry row that caches its own Image in Awake and recolors its two labels and its
 * background through Enable. The trophy, position and flag fields are only exposed for other code.
 */
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaceDetail : MonoBehaviour {
    public TextMeshProUGUI textRace;
    public TextMeshProUGUI textRaceName;
    public TextMeshProUGUI textPosition;
    public Image imageTrophy1;
    public Image imageTrophy2;
    public Image imageTrophy3;
    public Image imageFlag;

    private Image background;

    private Color disabledBackgroundColor = Utils.ConvertColor(225, 79, 56);
    private Color disabledTextColor = Utils.ConvertColor(209, 59, 38);
    private Color enabledBackgroundColor = Utils.ConvertColor(225, 79, 56);
    private Color enabledTextRaceColor = Utils.ConvertColor(132, 31, 16);
    private Color enabledTextRaceNameColor = Color.white;

    void Awake() {
        background = GetComponent<Image>();
    }

    /// <summary>
    /// Requires Awake to have run first. Both background colors hold the same RGB values, so only
    /// the text colors visibly change.
    /// </summary>
    public void Enable(bool enable) {
        if (enable) {
            textRace.color = enabledTextRaceColor;
            textRaceName.color = enabledTextRaceNameColor;
            background.color = enabledBackgroundColor;
        } else {
            textRace.color = disabledTextColor;
            textRaceName.color = disabledTextColor;
            background.color = disabledBackgroundColor;
        }
    }
}
