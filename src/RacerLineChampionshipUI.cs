/*
 * One row of a championship standings table, holding the widgets for a pilot's position, name,
 * car, points, prize and layered avatar images.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class RacerLineChampionshipUI : MonoBehaviour
{
  public int pilotId;

  public TextMeshProUGUI textPosition;
  public TextMeshProUGUI textName;
  public TextMeshProUGUI textCar;
  public TextMeshProUGUI textPoints;
  public TextMeshProUGUI textPrize;
  public Image imageAvatarHelmet;
  public Image imageAvatarGoggle;
  public Image imageAvatarMoustache;
  public Image imageAvatarFace;
  public Image imageBlink;

  public void Blink()
  {
    // Shows the highlight, then fades its alpha between 0.25 and 0.75 at 0.4 seconds per step,
    // repeating without end.
    imageBlink.gameObject.SetActive(true);

    Sequence sequence = DOTween.Sequence();
    sequence.SetEase(Ease.Linear);
    sequence.Append(imageBlink.DOFade(0.25f, 0.4f));
    sequence.Append(imageBlink.DOFade(0.75f, 0.4f));
    sequence.SetLoops(-1);
  }
}
