/*
 * One row of a race results table, holding the widgets for a pilot's position, name, car, time and
 * layered avatar images.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class RacerLineUI : MonoBehaviour
{
  public int pilotId;

  public TextMeshProUGUI textPosition;
  public TextMeshProUGUI textName;
  public TextMeshProUGUI textCar;
  public TextMeshProUGUI textTime;
  public Image imageAvatarHelmet;
  public Image imageAvatarGoggle;
  public Image imageAvatarMoustache;
  public Image imageAvatarFace;
  public Image imageBlink;

  public void Blink()
  {
    // Shows the highlight and loops its alpha between 0.25 and 0.75, 0.4 seconds each way, without
    // end.
    imageBlink.gameObject.SetActive(true);

    Sequence sequence = DOTween.Sequence();
    sequence.SetEase(Ease.Linear);
    sequence.Append(imageBlink.DOFade(0.25f, 0.4f));
    sequence.Append(imageBlink.DOFade(0.75f, 0.4f));
    sequence.SetLoops(-1);
  }
}
