/*
 * Shows a loading screen over a scene change. LoadScene fades in the background and starts looping
 * text and cog animations. After the fade it either starts an async load held back from activation
 * or, on the Photon path, starts a one-second timer. Update polls each frame while loading: once
 * the load reaches 0.9 progress, or the timer sets isDone, it waits 1.5 seconds and then runs a
 * circle transition. That transition hides the background and either activates the scene or asks
 * Photon to load it. isActive stays true from LoadScene until that transition callback runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Preload : UnitySingleton<Preload>
{
  [Header("UI")]
  public CanvasGroup background;

  public TextMeshProUGUI textLoading;

  public Transform cogInternal;

  AsyncOperation ao;

  bool isDone, loading;

  public bool isActive;

  bool isPhoton;

  string sceneName;

  void Start()
  {
    // Starts invisible and click-through; LoadScene turns raycast blocking on while the screen
    // covers the menu.
    background.blocksRaycasts = false;
    background.alpha = 0;
  }

  public static void Initialize(string scene)
  {
    instance.LoadScene(scene);
  }

  public void LoadScene(string scene, bool isPhoton = false)
  {
    this.isPhoton = isPhoton;

    sceneName = scene;

    isActive = true;

    // MainMenuMusic.instance is read without a check, so it must exist when a load starts.
    Destroy(MainMenuMusic.instance.gameObject);

    Animate();

    // Clears UI selection so no menu control behind the loading screen stays selected.
    EventSystem.current.SetSelectedGameObject(null);
    EventSystem.current.firstSelectedGameObject = null;

    background.blocksRaycasts = true;

    // SetUpdate(true) runs the fade on unscaled time, so it still plays when Time.timeScale is
    // zero.
    background.DOFade(1, 1).SetUpdate(true).OnComplete(() =>
    {
      if (isPhoton)
      {
        loading = true;

        // The final true makes the one-second wait ignore time scale as well.
        DOVirtual.DelayedCall(1, () => { isDone = true; }, true);
      }
      else
      {
        ao = SceneManager.LoadSceneAsync(scene);

        // With activation held back, the load stops at 0.9 progress until Update releases it after
        // the transition.
        ao.allowSceneActivation = false;

        loading = true;
      }
    });
  }

  void Animate()
  {
    Sequence textSequence = DOTween.Sequence();
    textSequence.Append(DOTween.To(() => textLoading.alpha, (x) => textLoading.alpha = x, 0.3f, 0.25f));
    textSequence.Append(DOTween.To(() => textLoading.alpha, (x) => textLoading.alpha = x, 1, 0.25f));
    // Alpha pulses from 1 to 0.3 and back every half second, repeating without end.
    textSequence.SetLoops(-1);

    Sequence cogSequence = DOTween.Sequence();
    // One full clockwise turn per second at constant speed, looping without end.
    cogSequence.Append(cogInternal.DORotate(new Vector3(0, 0, -360), 1, RotateMode.FastBeyond360).SetEase(Ease.Linear));
    cogSequence.SetLoops(-1);
  }

  void Update()
  {
    if (loading)
    {
      if (isDone)
      {
        // Cleared first so this branch schedules the transition only once.
        loading = false;

        DOVirtual.DelayedCall(1.5f, () =>
        {
          TransitionCircle.instance.StartTransition(null, () =>
          {
            // A zero-length fade hides the background at once, while the transition circle covers
            // the screen.
            background.DOFade(0, 0).SetUpdate(true);

            if (isPhoton)
            {
              PhotonNetwork.LoadLevel(sceneName);
            }
            else
            {
              ao.allowSceneActivation = true;
            }

            TransitionCircle.instance.EndTransition();

            isActive = false;
          });
        }, true);
      }
      else
      {
        // Unity reports 0.9 as the final progress while allowSceneActivation is false, so this
        // value means loading has finished.
        if (ao != null && ao.progress >= 0.9f)
        {
          if (!isDone)
          {
            isDone = true;
          }
        }
      }
    }
  }
}
