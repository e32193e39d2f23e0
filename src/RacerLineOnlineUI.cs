/*
 * One slot in an online racer list, with widgets for a pilot's name, car and layered avatar
 * images, plus a waiting label for an empty slot.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RacerLineOnlineUI : MonoBehaviour
{
  public int pilotId;

  public TextMeshProUGUI textWaiting;
  public TextMeshProUGUI textName;
  public TextMeshProUGUI textCar;

  public Image imageAvatarHelmet;
  public Image imageAvatarGoggle;
  public Image imageAvatarMoustache;
  public Image imageAvatarFace;
  public Image imageBlink;

  public void SetActive(bool isActive)
  {
    // True shows the highlight, name, car and avatar and hides the waiting text; false does the
    // reverse and leaves a waiting slot.
    imageBlink.gameObject.SetActive(isActive);

    textWaiting.gameObject.SetActive(!isActive);

    textName.gameObject.SetActive(isActive);
    textCar.gameObject.SetActive(isActive);
    imageAvatarHelmet.gameObject.SetActive(isActive);
    imageAvatarGoggle.gameObject.SetActive(isActive);
    imageAvatarMoustache.gameObject.SetActive(isActive);
    imageAvatarFace.gameObject.SetActive(isActive);
  }
}
