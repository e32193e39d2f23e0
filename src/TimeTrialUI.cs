/*
 * Event tile variant of EventUI that adds a global ranking text field.
 */
using TMPro;

public class TimeTrialUI : EventUI {
    public TextMeshProUGUI textGlobalRanking;
}
