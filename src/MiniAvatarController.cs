/*
 * Keeps one persistent panel that shows the player's avatar, name, coins and selected car, and
 * plays reward text. The first instance survives scene loads and later copies destroy themselves.
 * UpdateValues rebuilds each part from the player data and ConfigurationController and must be
 * called again after they change.
 */
using DG.Tweening;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MiniAvatarController : MenuController
{
    [Header("Images")]
    public Image imageAvatarHelmet;
    public Image imageAvatarGoggle;
    public Image imageAvatarMoustache;
    public Image imageAvatarFace;

    public TextMeshProUGUI playerName;
    public TextMeshProUGUI playerCoins;
    public TextMeshProUGUI carName;
    public TextMeshProUGUI carClass;
    public TextMeshProUGUI textReward;

    public GameObject carAnchor;
    public GameObject panelAvatarMini;

    public GameObject panelCar;

    private static MiniAvatarController _instance;

    /// <summary>
    /// Searches the scene when no instance is stored yet, for example before Awake has run.
    /// </summary>
    public static MiniAvatarController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<MiniAvatarController>();
            }

            return _instance;
        }
    }

    protected override void Awake()
    {
        // The object is made persistent before the duplicate check, and any later copy is
        // destroyed so only the first one remains across scenes.
        DontDestroyOnLoad(gameObject);
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        UpdateValues();
    }

    protected override void Update()
    {
        base.Update();
        // Right Alt plus Right Shift with U records every configured event with a best position of
        // 1; with M it adds 10,000,000 coins and refreshes the display.
        if (Input.GetKeyDown(KeyCode.U) && Input.GetKey(KeyCode.RightAlt) && Input.GetKey(KeyCode.RightShift))
        {
            foreach (ConfigurationController.EventConfiguration ev in ConfigurationController.instance.eventsConfiguration)
            {
                PlayerData.EventProfile eventProfile = new PlayerData.EventProfile();
                eventProfile.id = ev.id;
                eventProfile.bestPosition = 1;
                playerData.AddEvent(eventProfile);
            }
        }

        if (Input.GetKeyDown(KeyCode.M) && Input.GetKey(KeyCode.RightAlt) && Input.GetKey(KeyCode.RightShift))
        {
            playerData.coins += 10000000;
            instance.UpdateValues();
        }

    }

    public void UpdateValues()
    {
        imageAvatarHelmet.sprite = ConfigurationController.instance.GetAvatarHelmetById(playerData.avatarHelmetId).sprite;
        imageAvatarGoggle.sprite = ConfigurationController.instance.GetAvatarGoggleById(playerData.avatarGoggleId).sprite;
        imageAvatarMoustache.sprite = ConfigurationController.instance.GetAvatarMoustacheById(playerData.avatarMoustacheId).sprite;
        imageAvatarFace.sprite = ConfigurationController.instance.GetAvatarFaceById(playerData.avatarFaceId).sprite;

        // The name, coins and car fields are optional; Unity's null check skips any part this
        // instance does not reference.
        if (playerName)
        {
            playerName.text = playerData.playerName;
        }

        if (playerCoins)
        {
            playerCoins.text = Utils.GetCurrency(playerData.coins);
        }

        if (carAnchor)
        {
            ConfigurationController.CarConfiguration carConfiguration = ConfigurationController.instance.GetCarById(playerData.selectedCarId);
            PlayerData.CarProfile carProfile = playerData.GetCarById(playerData.selectedCarId);
            // The colour comes from the color id stored on the player's profile for this car, not
            // from the car configuration.
            ConfigurationController.ColorConfiguration colorConfiguration = ConfigurationController.instance.GetColorById(carProfile.colorId);

            carName.text = carConfiguration.carName;
            string classText = carConfiguration.classType.ToString();
            // Only the SPECIAL class is localized; other classes show their enum name after the
            // localized "Class" label.
            if (carConfiguration.classType == ConfigurationController.ClassType.SPECIAL)
            {
                classText = LanguageManager.Instance.GetTextValue("Special");
            }
            carClass.text = LanguageManager.Instance.GetTextValue("Class") + " " + classText;

            // Models already under the anchor are destroyed first, so repeated calls do not stack
            // cars.
            foreach(Transform obj in carAnchor.transform)
            {
                Destroy(obj.gameObject);
            }

            GameObject car = Instantiate(carConfiguration.prefab);
            car.transform.SetParent(carAnchor.transform);

            car.transform.localPosition = Vector3.zero;
            car.transform.localScale = Vector3.one;
            car.transform.localRotation = Quaternion.identity;
            car.GetComponent<MeshRenderer>().material.color = colorConfiguration.color;

            // Only the car and its direct children move to the "UI Avatar Mini" layer; deeper
            // descendants keep their own layer.
            int layerAvatarMini = LayerMask.NameToLayer("UI Avatar Mini");
            car.layer = layerAvatarMini;
            foreach (Transform child in car.transform)
            {
                child.gameObject.layer = layerAvatarMini;
            }
        }
        // Turning the panel off and on again runs OnDisable and OnEnable on its components after
        // the values change.
        panelAvatarMini.SetActive(false);
        panelAvatarMini.SetActive(true);
    }

    public void ShowRewardText(string text)
    {
        Sequence sequence = DOTween.Sequence();
        sequence.SetEase(Ease.Linear);
        sequence.SetUpdate(true);

        SoundManager.PlaySFX("chime");

        // AnimateText runs on the reward label, and after three seconds of unscaled time it runs
        // again with its last argument false.
        StartCoroutine(AnimateText(text, textReward, 0.01f));
        DOVirtual.DelayedCall(3, () =>
        {
            StartCoroutine(AnimateText(text, textReward, 0.01f, false));
        }, ignoreTimeScale: true);

        panelAvatarMini.SetActive(false);
        panelAvatarMini.SetActive(true);
    }
}
