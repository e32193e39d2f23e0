/*
 * Intro screen: plays the logo sound, applies the saved quality level and loads MainMenu2 in the
 * background. The new scene takes over after introTime seconds while the logo shakes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class IntroMenuController : MenuController
{
    public Image imageLogo;

    [Header("Intro")]
    public float introTime = 5f;

    private void Start()
    {
        SoundManager.PlaySFX("logo_engine");
        QualitySettings.SetQualityLevel(PlayerData.GetQuality());

        var nextScene = SceneManager.LoadSceneAsync("MainMenu2");
        // Held back so that an early finish of the load cannot switch scenes before the delayed
        // call allows it.
        nextScene.allowSceneActivation = false;

        DOVirtual.DelayedCall(introTime, () => { nextScene.allowSceneActivation = true; });

        var anim = DOTween.Sequence();
        anim.Append(imageLogo.transform.DOLocalRotate(new Vector3(0, 0, 0.8f), 0.075f));
        anim.Append(imageLogo.transform.DOLocalRotate(new Vector3(0, 0, -0.8f), 0.075f));
        anim.SetLoops(-1);
    }

    protected override void InitializeButtons()
    {
    }
}
