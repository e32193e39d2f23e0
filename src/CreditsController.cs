/*
 * Credits screen whose continue button plays a selection sound and asks PreloadFade to unload the
 * "Credits" scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

using DG.Tweening;

public class CreditsController : MenuController
{
    [Header("Buttons")]
    public Button buttonContinue;

    Sequence seq;

    protected override void InitializeButtons ( )
    {
        base.InitializeButtons();

        buttonContinue.onClick.AddListener(() =>
        {
            SoundManager.PlaySFX("menu_selection");

            PreloadFade.instance.UnloadScene("Credits");
        });
    }

    private void Start()
    {
        // Setting both the first-selected object and the current selection gives the button focus
        // at once, so navigation input can press it without a pointer.
        EventSystem.current.firstSelectedGameObject = buttonContinue.gameObject;
        EventSystem.current.SetSelectedGameObject(buttonContinue.gameObject);
    }
}
