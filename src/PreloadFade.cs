/*
 * A lighter loader that fades a full-screen CanvasGroup in over half a second, then starts an
 * async load (single or additive) or unloads a named scene. Update waits until the async operation
 * reaches 0.9 progress, then clears its flags and fades out, re-enabling clicks when the fade
 * ends. LoadScene stores the selected UI object and UnloadScene restores it, so focus returns
 * after an additive scene is removed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;
using UnityEngine.SceneManagement;

public class PreloadFade : UnitySingleton<PreloadFade>
{
  [Header("UI")]
  public CanvasGroup background;
  private AsyncOperation ao;
  private bool isDone, loading;
  private GameObject firstSelected;

  private void Start()
  {
    background.blocksRaycasts = false;
    background.alpha = 0;
  }

  public static void Initialize(string scene)
  {
    instance.LoadScene(scene);
  }

  public void LoadScene(string scene, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
  {
    firstSelected = EventSystem.current.currentSelectedGameObject;
    EventSystem.current.SetSelectedGameObject(null);
    EventSystem.current.firstSelectedGameObject = null;

    background.blocksRaycasts = true;

    background.DOFade(1, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
    {
      // Activation is not held back, so the scene switches as soon as loading completes.
      ao = SceneManager.LoadSceneAsync(scene, loadSceneMode);
      loading = true;
    });
  }

  internal void UnloadScene(string scene)
  {
    EventSystem.current.SetSelectedGameObject(firstSelected);
    EventSystem.current.firstSelectedGameObject = firstSelected;

    background.blocksRaycasts = true;

    background.DOFade(1, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
    {
      SceneManager.UnloadScene(scene);
      loading = true;
    });
  }

  private void Update()
  {
    if (loading)
    {
      if (isDone)
      {
        loading = false;
        // Both flags are reset so a later load or unload can complete again.
        isDone = false;

        background.DOFade(0, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
        {
          background.blocksRaycasts = false;
        });
      }
      else
      {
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
