/*
 * Shows a splash image while the "Intro" scene loads. Start applies the saved resolution and
 * quality, begins loading "Intro" with activation held back, and hides the image. It then fades
 * the image in over one second, holds it for stayTime seconds, fades it out over one second, and
 * only then lets the loaded scene activate.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using DG.Tweening;

public class CompanyMenuController : MenuController
{
    public Image imageCompany;

    [Header("Company")]
    public float stayTime = 3;

    protected override void InitializeButtons( ){ }

    void Start()
    {
        SoundManager.PlaySFX("intro_play_native");

        Resolution newResolution = Utils.GetResolution(PlayerData.GetResolution());

        Screen.SetResolution(newResolution.width, newResolution.height, true);
        QualitySettings.SetQualityLevel(PlayerData.GetQuality());

        AsyncOperation nextScene = SceneManager.LoadSceneAsync("Intro");
        nextScene.allowSceneActivation = false;

        {
            Color col = imageCompany.color;
            col.a = 0;
            imageCompany.color = col;
        }

        Sequence seq = DOTween.Sequence();

        seq.OnComplete(() => {
            nextScene.allowSceneActivation = true;
        });

        seq.Append(imageCompany.DOFade(1, 1));
        // Fading to the alpha the image already has acts as a pause of stayTime seconds.
        seq.Append(imageCompany.DOFade(1, stayTime));
        seq.Append(imageCompany.DOFade(0, 1));
    }
}
