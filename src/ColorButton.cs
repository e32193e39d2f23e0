/*
 * A color swatch. Awake paints its Image with the configured color for colorId, hovering asks
 * GarageMenuController to select that color, and ShowIndicator toggles a marker image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ColorButton : MonoBehaviour, IEventSystemHandler, IPointerEnterHandler 
{
	/// <summary>
	/// Read in Awake, so it must be set on the prefab or in the scene rather than later in code.
	/// </summary>
	public int colorId = 0;

	public Image imageIndicator;
	

	Sequence glowSequence;

	void Awake()
	{
        ConfigurationController.ColorConfiguration colorConfig = ConfigurationController.instance.GetColorById(colorId);
        GetComponent<UnityEngine.UI.Image>().color = colorConfig.color;
	}

	void Start()
	{
		
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		GarageMenuController.instance.SelectCarColor(colorId);
	}

	public void ShowIndicator(bool show)
	{
		imageIndicator.gameObject.SetActive(show);
    }
}
