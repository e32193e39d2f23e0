using UnityEngine;
using TMPro;
using SmartLocalization;

/// <summary>
/// Works on a TextMeshPro label and replaces its text with the localized value for the key.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizationText : MonoBehaviour
{
	TextMeshProUGUI text;
	public string key;

	void Awake()
	{
		text = GetComponent<TextMeshProUGUI>();

		// An empty key falls back to the label's text set in the editor, so that text doubles as
		// the key.
		if (string.IsNullOrEmpty(key))
		{
			key = text.text;
		}
	}

	void Start()
	{
		LoadText();
	}

	/// <summary>
	/// Runs Awake's setup again so LoadText also works if called before Awake has run.
	/// </summary>
	public void LoadText()
	{
		Awake();
		text.text = LanguageManager.Instance.GetTextValue(key);
	}
	
}
