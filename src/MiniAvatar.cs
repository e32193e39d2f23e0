/*
 * Shows the player's avatar by setting four images to the helmet, goggle, moustache and face
 * sprites that ConfigurationController returns for the ids in the shared player data; this runs at
 * Start, and UpdateValues must be called again after those ids change.
 */
using DG.Tweening;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MiniAvatar : MonoBehaviour
{
    [Header("Images")]
    public Image imageAvatarHelmet;
    public Image imageAvatarGoggle;
    public Image imageAvatarMoustache;
    public Image imageAvatarFace;

    public PlayerData playerData { get { return PlayerDataManager.instance.playerData; } }

    void Start()
    {
        UpdateValues();
    }

    public void UpdateValues()
    {
        imageAvatarHelmet.sprite = ConfigurationController.instance.GetAvatarHelmetById(playerData.avatarHelmetId).sprite;
        imageAvatarGoggle.sprite = ConfigurationController.instance.GetAvatarGoggleById(playerData.avatarGoggleId).sprite;
        imageAvatarMoustache.sprite = ConfigurationController.instance.GetAvatarMoustacheById(playerData.avatarMoustacheId).sprite;
        imageAvatarFace.sprite = ConfigurationController.instance.GetAvatarFaceById(playerData.avatarFaceId).sprite;
    }
}
