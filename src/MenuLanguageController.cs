/*
 * Language selection screen built on the shared menu base. Start plays an intro in which the logo
 * drops in from above and the three language buttons rise from below with staggered bounces.
 * Choosing a language applies it at once and then asks for confirmation in that language.
 * Confirming leaves to the main menu, and cancelling restores the language that was active when
 * the screen opened. Leaving plays the intro sequence in reverse and loads the main menu once it
 * returns to its start.
 */
using DG.Tweening;
using SmartLocalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuLanguageController : MenuController {
    #region Fields

    public static MenuLanguageController instance;

    [Header("Buttons")]
    public Button buttonEnglish;
    public Button buttonTurkish;
    public Button buttonPortuguese;
    public Button buttonBack;
    public Image imageLogo;

    /// <summary>
    /// Set only when a choice is confirmed. previousLang holds the language to restore on cancel;
    /// Start reads it from the saved data and uses "en" when none is saved.
    /// </summary>
    private string selectedLang = "en";
    private string previousLang;
    private Sequence seq;

    #endregion

    #region Methods -Initialize
    void Start() {
        instance = this;
        // English gets focus first, and the base Update reselects it whenever the selection is
        // lost.
        EventSystem.current.firstSelectedGameObject = buttonEnglish.gameObject;
        EventSystem.current.SetSelectedGameObject(buttonEnglish.gameObject);
        AnimateStart();

        previousLang = PlayerData.GetLanguage();
        if (string.IsNullOrEmpty(previousLang)) {
            previousLang = "en";
        }
    }

    void AnimateStart() {
        seq = DOTween.Sequence();
        seq.SetEase(Ease.Linear);
        // Kept alive after it plays so the back button can run it backwards.
        seq.SetAutoKill(false);

        float logoY = imageLogo.transform.position.y;
        float buttonEnglishY = buttonEnglish.transform.position.y;
        float buttonTurkishY = buttonTurkish.transform.position.y;
        float buttonPortugueseY = buttonPortuguese.transform.position.y;

        // Each element's rest Y is recorded first, then the element is moved one resolution height
        // off screen (the logo up, the buttons down) so the tweens bring it back.
        float resHeight = Utils.GetResolutionHeight();
        imageLogo.transform.position = new Vector3(imageLogo.transform.position.x, imageLogo.transform.position.y + resHeight, imageLogo.transform.position.z);
        buttonEnglish.transform.position = new Vector3(buttonEnglish.transform.position.x, buttonEnglish.transform.position.y - resHeight, buttonEnglish.transform.position.z);
        buttonTurkish.transform.position = new Vector3(buttonTurkish.transform.position.x, buttonTurkish.transform.position.y - resHeight, buttonTurkish.transform.position.z);
        buttonPortuguese.transform.position = new Vector3(buttonPortuguese.transform.position.x, buttonPortuguese.transform.position.y - resHeight, buttonPortuguese.transform.position.z);

        seq.Insert(0, imageLogo.transform.DOMoveY(logoY - 10f, 0.5f));
        // Append places this after the logo drop, so the logo settles between 0.5 s and 0.6 s.
        seq.Append(imageLogo.transform.DOMoveY(logoY, 0.1f));

        float interval = 0f;

        // Each button overshoots 2.5 units above its rest Y over 0.5 s, then settles in 0.1 s.
        // With a 0.1 s stagger, English ends at 0.6 s, Turkish at 0.7 s and Portuguese at 0.8 s,
        // which is the end of the sequence.
        seq.Insert(interval, buttonEnglish.transform.DOMoveY(buttonEnglishY + 2.5f, 0.5f).OnComplete(() => SoundManager.PlaySFX("whoosh")));
        seq.Insert(interval + 0.5f, buttonEnglish.transform.DOMoveY(buttonEnglishY, 0.1f));

        interval += 0.1f;

        seq.Insert(interval, buttonTurkish.transform.DOMoveY(buttonTurkishY + 2.5f, 0.5f).OnComplete(() => SoundManager.PlaySFX("whoosh")));
        seq.Insert(interval + 0.5f, buttonTurkish.transform.DOMoveY(buttonTurkishY, 0.1f));

        interval += 0.1f;

        seq.Insert(interval, buttonPortuguese.transform.DOMoveY(buttonPortugueseY + 2.5f, 0.5f).OnComplete(() => SoundManager.PlaySFX("whoosh")));
        seq.Insert(interval + 0.5f, buttonPortuguese.transform.DOMoveY(buttonPortugueseY, 0.1f));
    }

    protected override void Update() {
        base.Update();

        // Cancel acts as Back only while no message is showing and only one scene is loaded.
        if(player.GetButtonDown("UICancel") && !panelMessage.activeInHierarchy && SceneManager.sceneCount == 1) {
            buttonBack.onClick.Invoke();
        }
    }

    protected override void InitializeButtons() {
        base.InitializeButtons();

        buttonEnglish.onClick.AddListener(delegate {
            SoundManager.PlaySFX("menu_selection");
            LoadLanguage("en", buttonEnglish.gameObject);
        });

        buttonPortuguese.onClick.AddListener(delegate {
            SoundManager.PlaySFX("menu_selection");
            LoadLanguage("pt-BR", buttonPortuguese.gameObject);
        });

        buttonTurkish.onClick.AddListener(delegate {
            SoundManager.PlaySFX("menu_selection");
            LoadLanguage("tr", buttonTurkish.gameObject);
        });

        buttonBack.onClick.AddListener(() => {
            seq.OnPause(() => {                
                SceneManager.LoadScene("MainMenu2");
            }); //show at the last thing on seq..So after animate, we can goto main menu
            // Reversing the intro sends the logo and buttons back off screen before the scene
            // changes.
            seq.PlayBackwards();
        });
    }

    private void LoadLanguage(string lang, GameObject button) {
        // The language is applied before the prompt is read, so the confirmation text appears in
        // the chosen language.
        PlayerDataManager.instance.ChangeLanguage(lang);

        string message = LanguageManager.Instance.GetTextValue("Language Confirmation");

        ShowConfirmationMessage(message, button, delegate {
            selectedLang = lang;
            buttonBack.onClick.Invoke();
        }, delegate {
            // Cancel reverts to the language from when the screen opened, not to the last one
            // tried.
            PlayerDataManager.instance.ChangeLanguage(previousLang);
        });

        // Inactive children are included so every localized label on the panel reloads in the new
        // language.
        LocalizationText[] texts = panelMessage.gameObject.GetComponentsInChildren<LocalizationText>(true);

        for(int i = 0; i < texts.Length; i++) {
            texts[i].LoadText();
        }
    }
    #endregion
}
