using System.Collections;
using DG.Tweening;
using SmartLocalization;
using TMPro;
using UnityEngine;

/// <summary>
/// Archibald, the welcome screen's host: writes the welcome text out letter by letter, tells
/// onFinishTypewriter when the whole text is shown, and can be finished at once.
/// </summary>
public class ArchibaldBehaviour : MonoBehaviour
{
    public delegate void OnFinishTypewriter();

    public const string WELCOME_TEXT_KEY = "Welcome Text";

    public Transform archibaldFace;
    public TextMeshProUGUI textWelcome;

    /// <summary>
    /// Seconds between two letters, in unscaled time like the welcome screen's tweens.
    /// </summary>
    public float letterDelay = 0.03f;

    public OnFinishTypewriter onFinishTypewriter;

    [HideInInspector]
    public bool runningText;

    string fullText = string.Empty;
    Coroutine typewriter;

    public void StartTypewriter()
    {
        fullText = LanguageManager.Instance.GetTextValue(WELCOME_TEXT_KEY);
        textWelcome.text = string.Empty;
        runningText = true;
        // The welcome screen hides the face right after this call; it grows back in as Archibald starts talking.
        archibaldFace.DOScale(1f, 0.3f).SetUpdate(true);
        typewriter = StartCoroutine(TypewriterCR());
    }

    /// <summary>
    /// Shows the whole text now; does nothing once the text is done.
    /// </summary>
    public void EndTypeWriter()
    {
        if (!runningText)
            return;

        if (typewriter != null)
        {
            StopCoroutine(typewriter);
            typewriter = null;
        }

        textWelcome.text = fullText;
        FinishTypewriter();
    }

    IEnumerator TypewriterCR()
    {
        for (int i = 1; i <= fullText.Length; i++)
        {
            textWelcome.text = fullText.Substring(0, i);
            yield return new WaitForSecondsRealtime(letterDelay);
        }

        typewriter = null;
        FinishTypewriter();
    }

    void FinishTypewriter()
    {
        runningText = false;

        if (onFinishTypewriter != null)
            onFinishTypewriter();
    }
}
