/*
 * Release notes screen. On start it focuses the continue button; pressing that button plays a
 * sound, unloads the ReleaseNotes scene through PreloadFade and hands focus back to
 * Menu2Controller.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ReleaseNotesController : MenuController {

    [Header("Buttons")]
    public Button buttonContinue;

    Sequence seq;


    // Start is called before the first frame update
    void Start() {

        EventSystem.current.firstSelectedGameObject = buttonContinue.gameObject;
        EventSystem.current.SetSelectedGameObject(buttonContinue.gameObject);

    }

    protected override void InitializeButtons() {
        base.InitializeButtons();

        buttonContinue.onClick.AddListener(() => {
            SoundManager.PlaySFX("menu_selection");

            PreloadFade.instance.UnloadScene("ReleaseNotes");

            // Focus goes to the new game button for a new player and to continue otherwise. Both
            // the first and the current selection are set, so keyboard and gamepad navigation
            // resumes there.
            bool isNew = playerData.IsNew();
            if (isNew) {
                EventSystem.current.firstSelectedGameObject = Menu2Controller.instance.buttonNewGame.gameObject;
                EventSystem.current.SetSelectedGameObject(Menu2Controller.instance.buttonNewGame.gameObject);
            }
            else {
                EventSystem.current.firstSelectedGameObject = Menu2Controller.instance.buttonContinue.gameObject;
                EventSystem.current.SetSelectedGameObject(Menu2Controller.instance.buttonContinue.gameObject);

            }
        });
    }

}
