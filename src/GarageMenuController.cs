/*
 * Runs the garage menu, where each car tile gets a name, a flag, a spawned model, stat bars and a
 * price or status label, and a click on a tile rejects it, switches to an owned car or opens a
 * popup to buy or tune that car. Start lays out the category panels and shows owned special cars
 * before it collects the tiles, then fills them through InitializeCars and UpdateCars. UpdateCars
 * runs again after every purchase, tune or car switch, so labels and coin checks stay current. The
 * popup helpers share selectedCarId, colorPopupId and carModelPopup, and the click handler must
 * spawn carModelPopup before ShowPanelPopup, because SelectCarColor tints that model. Update
 * scrolls to the focused car's category, which is its id divided by ten, and sends the cancel
 * input either to closing the popup or to leaving for the lobby.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Utility;

public class GarageMenuController : MenuController
{
    [Header("ScrollView")]
    public Button buttonEscape;
    public RectTransform panelContent;

    /// <summary>
    /// Moved under the head image of whichever car is the player's current car each time UpdateCars
    /// runs.
    /// </summary>
    public GameObject avatarMini;

    [Header("Popup")]
    public TextMeshProUGUI carNamePopup;
    public GameObject carAnchorPopup;
    public GameObject carModelPopup;
    public GameObject panelPopup;
    /// <summary>
    /// Each stat has three sliders: a base one plus "Up" and "Down" ones that UpdateSliderPopup
    /// tweens to show the gain or loss of a previewed upgrade level; Start makes the fill of the Up
    /// and Down sliders blink.
    /// </summary>
    public Slider sliderHandlerPopup;
    public Slider sliderHandlerUpPopup;
    public Slider sliderHandlerDownPopup;
    public Slider sliderAccelerationPopup;
    public Slider sliderAccelerationUpPopup;
    public Slider sliderAccelerationDownPopup;
    public Slider sliderSpeedPopup;
    public Slider sliderSpeedUpPopup;
    public Slider sliderSpeedDownPopup;

    public Button buttonCancelPopup;
    public Button buttonContinuePopup;
    public AvatarButton buttonColorPopup;
    public AvatarButton buttonUpgradePopup;
    public Image imageFlagPopup;
    public TextMeshProUGUI textPricePopup;
    public TextMeshProUGUI textUpgradePopup;
    public TextMeshProUGUI textUpgradePricePopup;
    public Slider sliderUpgradePopup;

    public Camera mainCamera; 
    
    public Image imageGarage;
    public GameObject panelCategorySpecial;
    public CarUI[] carUISpecial;

    /// <summary>
    /// Colour chosen in the popup; Purchase writes it to the new car profile and Tune writes it to
    /// the owned one.
    /// </summary>
    public int colorPopupId = 0;

    /// <summary>
    /// Car the popup and its helpers act on. This is separate from playerData.selectedCarId, which
    /// is the car the player actually uses.
    /// </summary>
    private int selectedCarId;
    /// <summary>
    /// Button that gets focus back when the popup closes.
    /// </summary>
    private GameObject selectedCarButton;
    private CarUI[] carsUI;
    private ColorButton[] colorButtons;

    /// <summary>
    /// Category the content panel is scrolled to. It starts at 1, which matches an offset of zero,
    /// so only a change of category starts a scroll tween.
    /// </summary>
    private int carCategory = 1;


    /// <summary>
    /// Stat values are divided by these limits to fit the 0 to 1 slider range, so a handling of 75
    /// fills 0.75 of the bar.
    /// </summary>
    private const float maxHandling = 100;
    private const float maxSpeed = 100;
    private const float maxAcceleration = 100;

    public static GarageMenuController instance;

    public Transform canvas;
    public float popupCarRotationSpeed = 5;

    /// <summary>
    /// Height of one category panel; Start replaces this default with the measured height of the
    /// first child.
    /// </summary>
    private float scrollCategory = 848;

    protected override void Awake()
    {
        base.Awake();

        instance = this;
    }

    private void Start()
    {
        // Passing true also collects colour buttons on inactive objects, so the list is complete
        // while the popup is still hidden.
        colorButtons = panelPopup.transform.GetComponentsInChildren<ColorButton>(true);

        // Measured before the loop below, which uses this height to stack the panels.
        scrollCategory = panelContent.transform.GetChild(0).GetComponent<RectTransform>().rect.height;

        // Special tiles are switched on before carsUI is gathered, because GetComponentsInChildren
        // without true skips inactive objects, so special cars the player doesn't own never become
        // tiles.
        bool hasAlpine = playerData.GetCarById(50) != null;
        bool hasRally = playerData.GetCarById(51) != null;
        bool hasDakar = playerData.GetCarById(52) != null;
        bool hasKart = playerData.GetCarById(53) != null;
        if (hasAlpine || hasRally || hasDakar || hasKart)
        {
            panelCategorySpecial.SetActive(true);
            if (hasAlpine)
                carUISpecial[0].gameObject.SetActive(true);

            if (hasRally)
                carUISpecial[1].gameObject.SetActive(true);

            if (hasDakar)
                carUISpecial[2].gameObject.SetActive(true);

            if (hasKart)
                carUISpecial[3].gameObject.SetActive(true);
        }

        // The tile order here sets the order in which InitializeCars and UpdateCars walk the cars.
        carsUI = panelContent.GetComponentsInChildren<CarUI>();

        // Stacks the category panels vertically by index. With a height of 848, child 2 gets a top
        // of -1696 and a bottom of -2544.
        for (int i = 0; i < panelContent.transform.childCount; i++)
        {
            Transform child = panelContent.transform.GetChild(i);
            RectTransform childRect = child.GetComponent<RectTransform>();
            childRect.offsetMax = new Vector2(panelContent.offsetMax.x, i * -scrollCategory);
            childRect.offsetMin = new Vector2(panelContent.offsetMax.x, (i + 1) * -scrollCategory);
        }


        // InitializeCars must come first: UpdateCars reads the model it places under each car
        // anchor as that anchor's first child.
        InitializeCars();
        UpdateCars();

        BlinkSlider(sliderHandlerDownPopup);
        BlinkSlider(sliderHandlerUpPopup);
        BlinkSlider(sliderSpeedUpPopup);
        BlinkSlider(sliderSpeedDownPopup);
        BlinkSlider(sliderAccelerationUpPopup);
        BlinkSlider(sliderAccelerationDownPopup);

        // Achievements are checked once on entry as well as after each purchase.
        UpdateSteamworksStats();
    }

    protected override void InitializeButtons()
    {
        base.InitializeButtons();

        buttonEscape.onClick.AddListener
        (
            () =>
            {
                SoundManager.PlaySFX("menu_cancel_back");
                SceneManager.LoadScene("MenuLobby");

                selectedCarButton = EventSystem.current.currentSelectedGameObject;
            }
        );

        buttonCancelPopup.onClick.AddListener
        (
            () =>
            {
                ShowPanelPopup(false);

                SoundManager.PlaySFX("menu_cancel_back");
            }
        );

        buttonContinuePopup.onClick.AddListener
        (
            () =>
            {
                // No profile means the car isn't owned yet, so Continue buys it; otherwise
                // Continue applies the chosen colour and upgrade.
                PlayerData.CarProfile playerCar = playerData.GetCarById(selectedCarId);

                bool hasPurchase = playerCar == null;

                if (hasPurchase)
                {
                    Purchase(selectedCarId);
                }
                else
                {
                    Tune(selectedCarId);
                }
            }
        );

        buttonColorPopup.onClick.AddListener
        (
            () =>
            {
                // Clicking the colour or upgrade row moves focus to the control below it, the same
                // as pressing down.
                EventSystem.current.SetSelectedGameObject(buttonColorPopup.FindSelectableOnDown().gameObject);
            }
        );

        // Left and right on the colour row cycle colours and on the upgrade row step the upgrade
        // level; neither runs a click.
        buttonColorPopup.onMoveRight += () =>
        {
            UpdateColorButton(true);
        };
        buttonColorPopup.onMoveLeft += () =>
        {
            UpdateColorButton(false);
        };

        buttonUpgradePopup.onMoveRight += () =>
        {
            UpdateUpgradeButton(true);
        };

        buttonUpgradePopup.onMoveLeft += () =>
        {
            UpdateUpgradeButton(false);
        };

        buttonUpgradePopup.onClick.AddListener
        (
            () =>
            {
                EventSystem.current.SetSelectedGameObject(buttonUpgradePopup.FindSelectableOnDown().gameObject);
            }
        );
    }

    private void InitializeCars()
    {
        foreach (CarUI carUI in carsUI)
        {
            // Listeners and models are added here once per tile; UpdateCars then refreshes only
            // labels, sliders and colours and can run many times.
            ConfigurationController.CarConfiguration carConfig = ConfigurationController.instance.GetCarById(carUI.id);
            ConfigurationController.FlagConfiguration flagConfig = ConfigurationController.instance.GetFlag(carConfig.flag);

            carUI.textCarName.text = carConfig.carName;
            carUI.imageFlag.sprite = flagConfig.sprite;

            Button carButton = carUI.GetComponent<Button>();
            carButton.onClick.AddListener(OnClickCarUI(carUI, carButton));

            // The model is parented, then reset to the anchor's origin, unit scale and no rotation
            // so it sits exactly on the anchor.
            GameObject carGo = Instantiate(carConfig.prefab);

            carGo.transform.SetParent(carUI.carAnchor.transform);
            carGo.transform.localPosition = Vector3.zero;
            carGo.transform.localScale = Vector3.one;
            carGo.transform.localRotation = Quaternion.identity;

            if (playerData.selectedCarId == carUI.id)
            {
                // Category comes from the tens digit of the id, so id 34 is category 3 and the
                // panel is offset by 2 * scrollCategory, which brings that category into view at
                // once with no tween.
                int category = carUI.id / 10;

                // Focus is set directly only in the MenuGarage scene; elsewhere the tile is only
                // stored as the button to select first.
                if (SceneManager.GetActiveScene().name == "MenuGarage")
                {
                    EventSystem.current.SetSelectedGameObject(carUI.gameObject);
                }
                else
                {
                    selectedCarButton = carUI.gameObject;
                    EventSystem.current.firstSelectedGameObject = selectedCarButton;
                }
                panelContent.offsetMax = new Vector2(panelContent.offsetMax.x, (category - 1) * scrollCategory);
            }
        }
    }

    private void UpdateCars()
    {
        foreach (CarUI carUI in carsUI)
        {
            GarageButton garageButton = carUI.GetComponent<GarageButton>();

            ConfigurationController.CarConfiguration carConfig = ConfigurationController.instance.GetCarById(carUI.id);
            
            PlayerData.CarProfile playerCar = playerData.GetCarById(carUI.id);

            // An unowned car shows its level 0 stats; an owned one shows the stats of its current
            // upgradeLevel.
            carUI.sliderHandling.value = carConfig.GetHandling(playerCar == null ? 0 : playerCar.upgradeLevel) / maxHandling;
            carUI.sliderSpeed.value = carConfig.GetSpeed(playerCar == null ? 0 : playerCar.upgradeLevel) / maxSpeed;
            carUI.sliderAcceleration.value = carConfig.GetAcceleration(playerCar == null ? 0 : playerCar.upgradeLevel) / maxAcceleration;

            carUI.imageHead.enabled = playerCar != null;

            if (playerCar != null)
            {
                carUI.textCarPrice.text = LanguageManager.Instance.GetTextValue("Use");
            }
            else
            {
                carUI.textCarPrice.text = Utils.GetCurrency(carConfig.price);

                // hasMoney is set only for unowned cars, since owned ones have nothing to pay.
                garageButton.hasMoney = playerData.coins >= carConfig.price;
            }

            // The player's current car gets the mini avatar, and its label changes from "Use" to
            // "Tune", because a click on it opens tuning rather than switching.
            if (playerData.selectedCarId == carUI.id)
            {
                avatarMini.transform.SetParent(carUI.imageHead.transform);
                avatarMini.transform.localPosition = Vector3.zero;
                carUI.textCarPrice.text = LanguageManager.Instance.GetTextValue("Tune");
            }

            GameObject carModel = carUI.carAnchor.transform.GetChild(0).gameObject;
            // An unowned car is tinted with the car's default colour and an owned one with the
            // colour saved in its profile.
            int colorId = playerCar == null ? carConfig.defaultColorId : playerCar.colorId;
            ConfigurationController.ColorConfiguration colorConfig = ConfigurationController.instance.GetColorById(colorId);
            
            carModel.GetComponent<MeshRenderer>().material.color = colorConfig.color;

            // Every tile except the focused one is put back in its deselected look, so the refresh
            // doesn't leave stale highlights.
            if (EventSystem.current.currentSelectedGameObject != carUI.gameObject)
            {
                garageButton.OnDeselect(null);
            }
        }

        MiniAvatarController.instance.UpdateValues();
    }

    /// <summary>
    /// Builds a separate handler for each tile that captures that tile's CarUI and Button, so one
    /// method can serve every car.
    /// </summary>
    private UnityAction OnClickCarUI(CarUI carUI, Button carButton)
    {
        return () => 
        {
            // Remembered before any branch runs, so closing the popup later returns focus to this
            // tile.
            selectedCarButton = carButton.gameObject;
            EventSystem.current.firstSelectedGameObject = selectedCarButton;

            PlayerData.CarProfile playerCar = playerData.GetCarById(carUI.id);
            ConfigurationController.CarConfiguration carConfig = ConfigurationController.instance.GetCarById(carUI.id);
            
            bool isSelected = playerData.selectedCarId == carUI.id;
            bool hasCar = playerCar != null;
            bool hasPurchase = playerCar == null;
            bool hasMoneyForPurchase = playerData.coins >= carConfig.price;

            // The branches cover three cases: an unowned car the player can't afford plays the
            // locked sound; the current car or an affordable unowned car opens the popup; an owned
            // car that isn't current becomes the current car at once with no popup.
            if (hasPurchase && !hasMoneyForPurchase)
            {
                SoundManager.PlaySFX("menu_negative_inactive_locked");
            }
            else if (isSelected || hasPurchase)
            {  
                if (isSelected)
                {
                    SoundManager.PlaySFX("garage_tune");
                    // SelectCarUpgrade runs before selectedCarId is set further down, so it
                    // depends on Update having stored this tile's id while the tile had focus.
                    SelectCarUpgrade(playerCar.upgradeLevel);
                }

                // Removes the model from an earlier popup before a new one is spawned, so the
                // anchor holds at most one live car.
                foreach (Transform child in carAnchorPopup.transform)
                {
                    Destroy(child.gameObject);
                }

                carModelPopup = Instantiate(carConfig.prefab);
                
                carModelPopup.transform.SetParent(carAnchorPopup.transform);
                carModelPopup.transform.localPosition = Vector3.zero;
                carModelPopup.transform.localScale = Vector3.one;
                carModelPopup.transform.localRotation = Quaternion.identity;

                // Spins the popup model on its own Y axis at popupCarRotationSpeed degrees per
                // second; the move speed is a zero vector, so the model stays in place.
                AutoMoveAndRotate autoMoveAndRotate = carModelPopup.AddComponent<AutoMoveAndRotate>();
                AutoMoveAndRotate.Vector3andSpace rotationSpeed = new AutoMoveAndRotate.Vector3andSpace();
                rotationSpeed.value = new Vector3(0, popupCarRotationSpeed, 0);
                rotationSpeed.space = Space.Self;
                autoMoveAndRotate.rotateDegreesPerSecond = rotationSpeed;
                autoMoveAndRotate.moveUnitsPerSecond = new AutoMoveAndRotate.Vector3andSpace();

                // Only the current car or an unowned car reaches this branch, so an owned car
                // opens with its saved colour and a car for sale opens with its default colour.
                colorPopupId = isSelected ? playerCar.colorId : carConfig.defaultColorId;
                ConfigurationController.ColorConfiguration colorConfig = ConfigurationController.instance.GetColorById(colorPopupId);
                
                carModelPopup.GetComponent<MeshRenderer>().material.color = colorConfig.color;
                
                carNamePopup.text = carConfig.carName;

                // The base, Up and Down sliders all get the same value here, so no gain or loss
                // shows until SelectCarUpgrade compares two levels.
                float handlingPopup = carConfig.GetHandling(playerCar == null ? 0 : playerCar.upgradeLevel) / maxHandling;
                sliderHandlerPopup.value = handlingPopup;
                sliderHandlerUpPopup.value = handlingPopup;
                sliderHandlerDownPopup.value = handlingPopup;

                float accelerationPopup = carConfig.GetAcceleration(playerCar == null ? 0 : playerCar.upgradeLevel) / maxAcceleration;
                sliderAccelerationPopup.value = accelerationPopup;
                sliderAccelerationUpPopup.value = accelerationPopup;
                sliderAccelerationDownPopup.value = accelerationPopup;

                float speedPopup = carConfig.GetSpeed(playerCar == null ? 0 : playerCar.upgradeLevel) / maxSpeed;
                sliderSpeedPopup.value = speedPopup;
                sliderSpeedUpPopup.value = speedPopup;
                sliderSpeedDownPopup.value = speedPopup;

                textPricePopup.gameObject.SetActive(hasPurchase);
                textPricePopup.text = LanguageManager.Instance.GetTextValue("Buy for") + " " + Utils.GetCurrency(carConfig.price);

                // The upgrade row is hidden when buying (see below), so navigation goes straight
                // between the colour row and Continue/Cancel; when tuning it goes through the
                // upgrade row.
                Navigation navContinue = buttonContinuePopup.navigation;
                navContinue.selectOnUp = hasPurchase? buttonColorPopup : buttonUpgradePopup;
                buttonContinuePopup.navigation = navContinue;

                Navigation navCancel = buttonCancelPopup.navigation;
                navCancel.selectOnUp = hasPurchase? buttonColorPopup : buttonUpgradePopup;
                buttonCancelPopup.navigation = navCancel;

                Navigation navColor = buttonColorPopup.navigation;
                navColor.selectOnDown = hasPurchase? buttonContinuePopup : buttonUpgradePopup;
                buttonColorPopup.navigation = navColor;

                selectedCarId = carUI.id;

                // For cars with a fixed colour the colour row is made inert: no interaction, no
                // arrows, no background, and UpdateColorButton also returns early for them.
                bool isColorCustomizable = carConfig.isColorCustomizable;
                buttonColorPopup.interactable = isColorCustomizable;
                buttonColorPopup.GetComponent<AvatarButton>().enabled = isColorCustomizable;
                buttonColorPopup.transform.Find("Nav Left").gameObject.SetActive(isColorCustomizable);
                buttonColorPopup.transform.Find("Nav Right").gameObject.SetActive(isColorCustomizable);
                buttonColorPopup.image.enabled = isColorCustomizable;

                bool isSpecialCarClass = carConfig.classType == ConfigurationController.ClassType.SPECIAL;
                // Upgrades are offered only for owned cars that aren't in the SPECIAL class.
                buttonUpgradePopup.gameObject.SetActive(!hasPurchase && !isSpecialCarClass);
                ShowPanelPopup(true);
            }
            else if (hasCar)
            {
                SoundManager.PlaySFX("garage_use");
                
                playerData.selectedCarId = carUI.id;

                // The new current car is refreshed on screen before it is saved, so the avatar and
                // "Tune" label move to it at once.
                UpdateCars();

                PlayerDataManager.Save();
            }
        };
    }

    /// <summary>
    /// Opens or closes the popup with a short scale bounce and turns off the car tiles and the
    /// escape button while it is open.
    /// </summary>
    private void ShowPanelPopup(bool show)
    {
        Sequence seq = DOTween.Sequence();
        // SetUpdate(true) makes the tween ignore Time.timeScale, so the popup still animates if
        // the game is paused.
        seq.SetUpdate(true);

        if (show)
        {
            panelPopup.SetActive(true);

            buttonContinuePopup.GetComponent<MenuButton>().OnDeselect(null);
            buttonCancelPopup.GetComponent<MenuButton>().OnDeselect(null);

            ConfigurationController.CarConfiguration config = ConfigurationController.instance.GetCarById(selectedCarId);
            ConfigurationController.FlagConfiguration flag = ConfigurationController.instance.GetFlag(config.flag);
            imageFlagPopup.sprite = flag.sprite;

            // Fixed-colour cars start focus on Continue, because their colour row can't be used.
            GameObject selectedGo = config.isColorCustomizable?
                buttonColorPopup.gameObject:
                buttonContinuePopup.gameObject;

            EventSystem.current.SetSelectedGameObject(selectedGo);
            EventSystem.current.firstSelectedGameObject = selectedGo;
            
            // Needs carModelPopup to be set already, because SelectCarColor tints it.
            SelectCarColor(colorPopupId);

            // Opening scales from 0 to 1.05 in 0.15 s, then to 0.95 and back to 1 in 0.05 s each,
            // which gives an overshoot of 0.25 s in all.
            panelPopup.transform.localScale = Vector3.zero;

            seq.Append(panelPopup.transform.DOScale(1.05f, 0.15f));
            seq.Append(panelPopup.transform.DOScale(.95f, 0.05f));
            seq.Append(panelPopup.transform.DOScale(1f, 0.05f));
        }
        else
        {
            seq.Append(panelPopup.transform.DOScale(.95f, 0.05f));
            seq.Append(panelPopup.transform.DOScale(1.05f, 0.05f));
            // The panel is deactivated only when the shrink finishes, so it stays visible while it
            // closes; focus returns to the car tile at once.
            seq.Append(panelPopup.transform.DOScale(0, 0.15f)).OnComplete
            (
                () => 
                {
                    panelPopup.SetActive(false);
                }
            );

            EventSystem.current.SetSelectedGameObject(selectedCarButton);
            EventSystem.current.firstSelectedGameObject = selectedCarButton;
        }

        foreach (CarUI carUI in carsUI)
        {
            carUI.GetComponent<Button>().interactable = !show;
        }

        buttonEscape.interactable = !show;
    }

    /// <summary>
    /// Charges the price without checking coins here; the click handler opens the popup for an
    /// unowned car only when playerData.coins covers carConfig.price.
    /// </summary>
    private void Purchase(int id)
    {
        ConfigurationController.CarConfiguration config = ConfigurationController.instance.GetCarById(id);

        playerData.coins -= config.price;
        
        // The new profile takes the colour chosen in the popup; its other fields keep their
        // default values.
        PlayerData.CarProfile playerCar = new PlayerData.CarProfile();
        playerCar.id = id;
        playerCar.colorId = colorPopupId;
        playerData.cars.Add(playerCar);

        // Saved before the refresh and before the popup closes, so the new car is stored even if a
        // later step fails.
        PlayerDataManager.Save();

        UpdateCars();

        ShowPanelPopup(false);
        SoundManager.PlaySFX("buyCar");
        MiniAvatarController.instance.ShowRewardText(LanguageManager.Instance.GetTextValue("New car acquired"));
        UpdateSteamworksStats();
    }

    /// <summary>
    /// Checks achievement conditions against every owned car. Any exception is caught and logged,
    /// so Purchase and Start still finish if a lookup or a Steam call fails.
    /// </summary>
    private void UpdateSteamworksStats()
    {
        try
        {
            List<PlayerData.CarProfile> playerCars = playerData.cars;
            int howManyItalianCars = 0;
            foreach (PlayerData.CarProfile playerCar in playerCars)
            {
                ConfigurationController.CarConfiguration config = ConfigurationController.instance.GetCarById(playerCar.id);
                // US-flag cars count for this achievement unless the car id is 10.
                if (config.flag == ConfigurationController.Flag.US && config.id != 10)
                {
                    SteamWrapper.SetAchievement("CG_ACH_05");
                }
                if (config.flag == ConfigurationController.Flag.FR)
                {
                    SteamWrapper.SetAchievement("CG_ACH_06");
                }
                if (config.flag == ConfigurationController.Flag.IT)
                {
                    howManyItalianCars++;
                }
                if (config.id == 45 || config.id == 46)
                {
                    SteamWrapper.SetAchievement("CG_ACH_17");
                }
            }
            // The Italian count is passed to SteamWrapper.UpdateMaxStat together with a stat name,
            // an achievement name and a fixed number.
            SteamWrapper.UpdateMaxStat("MAX_ITALIAN_CARS", "CG_ACH_09", howManyItalianCars, 4);
            int howManyCollectedCars = 0;
            // A second pass counts every owned car that isn't in the SPECIAL class.
            foreach (PlayerData.CarProfile playerCar in playerCars)
            {
                ConfigurationController.CarConfiguration config = ConfigurationController.instance.GetCarById(playerCar.id);
                if (config.classType != ConfigurationController.ClassType.SPECIAL)
                {
                    howManyCollectedCars++;
                }
            }
            SteamWrapper.UpdateMaxStat("MAX_CARS_COLLECTED", "CG_ACH_20", howManyCollectedCars, 26);
        }
        catch (System.Exception err)
        {
            Debug.LogError(err.Message);
        }
    }

    /// <summary>
    /// Applies the popup's colour and upgrade level to an owned car. A level above maxUpgradeLevel
    /// must be paid for, while any level up to the highest one already bought is chosen again for
    /// free.
    /// </summary>
    private void Tune(int selectedCarId)
    {
        PlayerData.CarProfile playerCar = playerData.GetCarById(selectedCarId);

        playerCar.colorId = colorPopupId;

        int upgradeLevel = (int) sliderUpgradePopup.value;

        if (upgradeLevel > playerCar.maxUpgradeLevel)
        {       
            ConfigurationController.CarConfiguration config = ConfigurationController.instance.GetCarById(selectedCarId);

            ConfigurationController.CarConfigurationUpgrade upgrade = config.GetCarUpgrade(upgradeLevel);
            // Covers every level between the highest one bought and the target; for example, with
            // max 1 and target 3 the cost is the price of level 2 plus the price of level 3.
            int price = GetUpgradePrice(selectedCarId, playerCar.maxUpgradeLevel, upgradeLevel);
            if (playerData.coins >= price)
            {
                playerData.coins -= price;

                // Raising maxUpgradeLevel makes every level up to this one free to choose later.
                playerCar.maxUpgradeLevel = upgradeLevel;

                SoundManager.PlaySFX("buyCar");
                MiniAvatarController.instance.ShowRewardText(LanguageManager.Instance.GetTextValue("Car upgraded"));
                SteamWrapper.SetAchievement("CG_ACH_13");
            }
            else
            {
                SoundManager.PlaySFX("menu_cancel_back");
                // When the player can't pay, the method returns before saving and the popup stays
                // open.
                return;
            }
        }
        else
        {
            SoundManager.PlaySFX("menu_selection");
        }

        // Reached on a paid upgrade or on any free level change; both paths save, refresh the
        // tiles and close the popup.
        playerCar.upgradeLevel = upgradeLevel;

        PlayerDataManager.Save();

        UpdateCars();

        ShowPanelPopup(false);
    }

    protected override void Update()
    {
        base.Update();

        if (IsCancelPressed())
        {
            // Cancel is handled only in the MenuGarage scene: it closes an open popup, or else
            // leaves the way the escape button does.
            if (SceneManager.GetActiveScene().name == "MenuGarage")
            {
                if (panelPopup.activeInHierarchy)
                {
                    buttonCancelPopup.onClick.Invoke();
                    // Returning skips the focus tracking below for this frame.
                    return;
                }
                else
                {
                    buttonEscape.onClick.Invoke();
                }
            }
        }
        
        GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;

        if (EventSystem.current.currentSelectedGameObject != null)
        {
            // Focus on a car tile records its id and, on a change of category, tweens the content
            // panel there over 0.5 s; for example, id 27 gives category 2 and an offset of 1 *
            // scrollCategory.
            CarUI carUI = currentSelectedGameObject.GetComponent<CarUI>();
            if (carUI)
            {
                selectedCarId = carUI.id;
                int category = selectedCarId / 10;

                if (category != carCategory)
                {
                    // The first tile focused in a new category becomes the button to return to.
                    selectedCarButton = EventSystem.current.currentSelectedGameObject;
                    EventSystem.current.firstSelectedGameObject = selectedCarButton;

                    carCategory = category;
                    DOTween.To
                    (
                        () => panelContent.offsetMax, 
                        x => panelContent.offsetMax = x, 
                        new Vector2(panelContent.offsetMax.x, (category - 1) * scrollCategory), 
                        0.5f
                    );
                }
            }
        }
    }

    /// <summary>
    /// Steps the popup colour index and wraps it around the number of colour buttons. With 8
    /// buttons, right from 7 gives 0 and left from 0 gives 7. The result is then used as a colour
    /// id.
    /// </summary>
    private void UpdateColorButton(bool isRight)
    {
        ConfigurationController.CarConfiguration config = ConfigurationController.instance.GetCarById(selectedCarId);

        if (!config.isColorCustomizable)
        {
            return;
        }

        SoundManager.PlaySFX("menu_highlight");
        
        if (isRight)
        {
            colorPopupId = colorPopupId >= colorButtons.Length - 1? 0 : colorPopupId + 1;
        }
        else
        {
            colorPopupId = colorPopupId <= 0? colorButtons.Length - 1 : colorPopupId - 1;
        }

        SelectCarColor(colorPopupId);
    }

    private void UpdateUpgradeButton(bool isRight)
    {
        SoundManager.PlaySFX("menu_highlight");
        
        if (isRight)
        {
            // Unity's Slider clamps value to its min and max, so stepping past either end leaves
            // the level unchanged; the clamped value is then read back.
            sliderUpgradePopup.value += 1;
        }
        else
        {
            sliderUpgradePopup.value -= 1;
        }

        SelectCarUpgrade((int) sliderUpgradePopup.value);
    }

    /// <summary>
    /// Previews an upgrade level. It shows the level, and a price only when the level is above the
    /// highest one bought. For owned cars it compares each stat at this level with the stats of the
    /// car's current level.
    /// </summary>
    public void SelectCarUpgrade(int upgrade)
    {
        // Setting the slider here keeps it in step when this is called directly, as the click
        // handler does with the current upgrade level.
        sliderUpgradePopup.value = upgrade;

        ConfigurationController.CarConfiguration config = ConfigurationController.instance.GetCarById(selectedCarId);
        ConfigurationController.CarConfigurationUpgrade upgradeConfig = config.GetCarUpgrade(upgrade);
        PlayerData.CarProfile playerCar = playerData.GetCarById(selectedCarId);

        textUpgradePopup.text = LanguageManager.Instance.GetTextValue("Upgrade") + " " + upgrade;

        // Levels at or below maxUpgradeLevel show no price, because Tune charges nothing for them.
        if(playerCar != null && upgrade > playerCar.maxUpgradeLevel){
            textUpgradePricePopup.text = Utils.GetCurrency(GetUpgradePrice(selectedCarId, playerCar.maxUpgradeLevel, upgrade));
        }else{
            textUpgradePricePopup.text = string.Empty;
        }

        if (playerCar != null)
        {
            int playerUpgrade = playerCar.upgradeLevel;

            ConfigurationController.CarConfigurationUpgrade playerUpgradeConfig = config.GetCarUpgrade(upgrade);

            float handlingPopup = config.GetHandling(upgrade) / maxHandling;
            float handlingPlayerPopup = config.GetHandling(playerUpgrade) / maxHandling;
            UpdateSliderPopup(handlingPopup, handlingPlayerPopup, sliderHandlerPopup, sliderHandlerUpPopup, sliderHandlerDownPopup);
            
            float speedPopup = config.GetSpeed(upgrade) / maxSpeed;
            float speedPlayerPopup = config.GetSpeed(playerUpgrade) / maxSpeed;
            UpdateSliderPopup(speedPopup, speedPlayerPopup, sliderSpeedPopup, sliderSpeedUpPopup, sliderSpeedDownPopup);

            float accelerationPopup = config.GetAcceleration(upgrade) / maxAcceleration;
            float accelerationPlayerPopup = config.GetAcceleration(playerUpgrade) / maxAcceleration;
            UpdateSliderPopup(accelerationPopup, accelerationPlayerPopup, sliderAccelerationPopup, sliderAccelerationUpPopup, sliderAccelerationDownPopup);
        }
    }

    /// <summary>
    /// Loops forever: the fill fades to 0.3 alpha and back over 0.25 s each way, giving a blink
    /// cycle of 0.5 s.
    /// </summary>
    private void BlinkSlider(Slider slider)
    {
        Image fillImage = slider.fillRect.GetComponent<Image>();
        Sequence seq = DOTween.Sequence();
        seq.Append(fillImage.DOFade(.3f, 0.25f));
        seq.Append(fillImage.DOFade(1, 0.25f));
        seq.SetLoops(-1);
    }

    /// <summary>
    /// Adds the price of each level from playerUpgrade + 1 up to upgrade, inclusive; the sum is 0
    /// when upgrade isn't above playerUpgrade.
    /// </summary>
    private int GetUpgradePrice(int carId, int playerUpgrade, int upgrade)
    {
        ConfigurationController.CarConfiguration config = ConfigurationController.instance.GetCarById(carId);

        int price = 0;
        for(int i = playerUpgrade + 1; i <= upgrade; i++){
            ConfigurationController.CarConfigurationUpgrade upgradeConfig = config.GetCarUpgrade(i);

            price += upgradeConfig.price;
        }

        return price;
    }

    /// <summary>
    /// The base slider takes the lower of the two values, and the Up or Down slider tweens to the
    /// higher one while the other tweens to 0. With a preview of 0.6 and a current of 0.5, the base
    /// is 0.5, Up goes to 0.6 and Down to 0; with a preview of 0.4, the base is 0.4, Down goes to
    /// 0.5 and Up to 0.
    /// </summary>
    private void UpdateSliderPopup(float carValue, float playerValue, Slider sliderNormal, Slider sliderUp, Slider sliderDown)
    {
        sliderNormal.value = playerValue < carValue? playerValue : carValue;
        sliderUp.DOValue(playerValue > carValue? 0 : carValue, 0.1f);
        sliderDown.DOValue(playerValue > carValue? playerValue : 0, 0.1f);
    }

    /// <summary>
    /// For fixed-colour cars only the button with the car's default colour id stays visible, and
    /// its indicator image is hidden. The model is then tinted and the indicator is shown on the
    /// button whose colorId matches.
    /// </summary>
    public void SelectCarColor(int colorId)
    {
        ConfigurationController.CarConfiguration config = ConfigurationController.instance.GetCarById(selectedCarId);
        bool isColorCustomizable = config.isColorCustomizable;
        foreach (ColorButton colorButton in colorButtons)
        {
            colorButton.gameObject.SetActive(isColorCustomizable || (!isColorCustomizable && config.defaultColorId == colorButton.colorId));
            colorButton.imageIndicator.enabled = isColorCustomizable;
        }

        colorPopupId = colorId;
        ConfigurationController.ColorConfiguration colorConfig = ConfigurationController.instance.GetColorById(colorId);
        
        carModelPopup.GetComponent<MeshRenderer>().material.color = colorConfig.color;

        foreach (ColorButton colorButton in colorButtons)
        {
            colorButton.ShowIndicator(colorButton.colorId == colorId);
        }
    }
}
