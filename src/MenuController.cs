/*
 * Base class for menu screens. Awake hides the cursor, starts DOTween, lets subclasses wire their
 * buttons through InitializeButtons, applies any saved language and binds Rewired player 0. A
 * shared message panel serves both one-button notices and two-button confirmations. Each Show call
 * stores the callbacks and the object to refocus, and the panel's button listeners hide the panel,
 * run the stored callback and return focus. Update keeps some element selected so that gamepad
 * navigation keeps a target.
 */
using DG.Tweening;
using Rewired;
using SmartLocalization;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public abstract class MenuController : MonoBehaviour {
    #region Fields & Properties

    public delegate void OnContinueMessage();
    public delegate void OnCancelMessage();

    [Header("Message")]
    public GameObject panelMessage;
    public TextMeshProUGUI textMessage;
    public Button buttonMessageContinue;
    public Button buttonMessageCancel;

    /// <summary>
    /// Set by the Show methods and read by the panel button listeners. ShowMessage overwrites the
    /// continue callback but leaves the cancel one as it was.
    /// </summary>
    public OnContinueMessage onContinueMessage;
    public OnCancelMessage onCancelMessage;

    protected GameObject selectedGameObject;

    protected Player player;

    public PlayerData playerData { 
        get { 
            return PlayerDataManager.instance.playerData; 
        }
    }

    #endregion

    #region Methods - Initialize

    protected virtual void Awake() {
        Cursor.visible = false;

        DOTween.Init();

        // Virtual, so subclasses add their own listeners here. It runs before player is assigned.
        InitializeButtons();

        string lang = PlayerData.GetLanguage();
        // An empty saved language leaves the localization manager's current language in place.
        if(!string.IsNullOrEmpty(lang)) {
            LanguageManager.Instance.ChangeLanguage(PlayerData.GetLanguage());
        }

        player = ReInput.players.GetPlayer(0);
    }

    protected virtual void InitializeButtons() {
        // Without a message panel no message listeners are wired. The cancel button is optional.
        if(panelMessage) {
            buttonMessageContinue.onClick.AddListener(delegate {
                ShowPanelMessage(false);
                onContinueMessage();
            });

            if(buttonMessageCancel) {
                buttonMessageCancel.onClick.AddListener(delegate {
                    ShowPanelMessage(false);
                    if(onCancelMessage != null) onCancelMessage();

                    // Returns focus to the control that opened the dialog, so navigation resumes
                    // from there.
                    if(selectedGameObject) {
                        EventSystem.current.SetSelectedGameObject(selectedGameObject);
                    }
                });
            }
        }
    }

    #endregion

    #region Methods

    protected virtual void Update() {
        // When nothing is selected, this falls back to the scene's first selected object so
        // gamepad navigation keeps working.
        if(EventSystem.current != null && EventSystem.current.currentSelectedGameObject == null && EventSystem.current.firstSelectedGameObject != null) {
            EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
        }
    }

    /// <summary>
    /// Clearing both buttons' highlight first stops a stale selected look from the previous dialog.
    /// Focus lands on Cancel where there is one, so a careless confirm press declines.
    /// </summary>
    public void ShowConfirmationMessage(string message, GameObject selectedGameObject, OnContinueMessage onContinueMessage, OnCancelMessage onCancelMessage = null) {
        ShowPanelMessage(true);

        buttonMessageContinue.OnDeselect(null);
        if(buttonMessageCancel) {
            buttonMessageCancel.gameObject.SetActive(true);
            buttonMessageCancel.OnDeselect(null);
        }

        textMessage.text = message;
        this.onContinueMessage = onContinueMessage;
        this.onCancelMessage = onCancelMessage;
        this.selectedGameObject = selectedGameObject;

        EventSystem.current.SetSelectedGameObject(buttonMessageCancel ? buttonMessageCancel.gameObject : buttonMessageContinue.gameObject);
    }

    public void ShowMessage(string message, GameObject selectedGameObject) {
        textMessage.text = message;
        if(buttonMessageCancel) {
            buttonMessageCancel.gameObject.SetActive(false);
        }

        this.selectedGameObject = selectedGameObject;

        // Hiding the panel takes 0.05 + 0.05 + 0.15 = 0.25 s. This restores focus after the same
        // 0.25 s on unscaled time, once the panel has shrunk away.
        onContinueMessage = () => DOVirtual.DelayedCall(0.25f, () => {
            EventSystem.current.SetSelectedGameObject(selectedGameObject);
        }, true);

        ShowPanelMessage(true);

        EventSystem.current.SetSelectedGameObject(buttonMessageContinue.gameObject);
    }

    private void ShowPanelMessage(bool show) {
        // SetUpdate(true) runs the tween on unscaled time, so it still plays while timeScale is
        // zero.
        Sequence seq = DOTween.Sequence().SetUpdate(true);
        Transform bg = panelMessage.transform.Find("Background");

        // Showing scales the background to 1.05, 0.95 and then 1 over 0.15 + 0.05 + 0.05 = 0.25 s.
        // It starts from whatever scale the background has, for example 0 after a hide.
        if(show) {
            panelMessage.SetActive(true);
            // Once the pop finishes, the panel is switched off and on again, which reruns
            // OnDisable and OnEnable on its children.
            seq.OnComplete(() => {
                panelMessage.SetActive(false);
                panelMessage.SetActive(true);
            });

            seq.Append(bg.DOScale(1.05f, .15f));
            seq.Append(bg.DOScale(0.95f, .05f));
            seq.Append(bg.DOScale(1f, .05f));
        } else {
            seq.Append(bg.DOScale(0.95f, .05f));
            seq.Append(bg.DOScale(1.05f, .05f));
            // Append returns the sequence, so this OnComplete belongs to the whole hide sequence
            // and deactivates the panel only after the shrink to 0.
            seq.Append(bg.DOScale(0f, .15f)).OnComplete(delegate {
                panelMessage.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Coroutine that types the text into textUI one character every delay seconds, or erases it
    /// from the end when forward is false.
    /// </summary>
    protected IEnumerator AnimateText(string text, TextMeshProUGUI textUI, float delay, bool forward = true) {
        textUI.text = string.Empty;
        textUI.gameObject.SetActive(true);
        if(forward) {
            int textPosition = 0;
            while(textPosition < text.Length) {
                textUI.text += text[textPosition++];
                yield return new WaitForSeconds(delay);
            }
        } else {
            // The erase counts from Length down to 0 inclusive, so "abc" shows "abc", "ab", "a"
            // and then "", which is Length + 1 steps.
            int textPosition = text.Length;
            while(textPosition >= 0) {
                textUI.text = text.Substring(0, textPosition--);
                yield return new WaitForSeconds(delay);
            }
        }
    }

    protected bool IsCancelPressed() {
        // Reads the "UICancel" action of player 0 and ignores it while a TransitionCircle exists
        // and is active.
        return player.GetButtonDown("UICancel") && (TransitionCircle.instance == null || !TransitionCircle.instance.isActive);
    }

    #endregion
}
