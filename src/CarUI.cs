/*
 * Holds inspector references for one car entry's display widgets, plus an id. Start and Update are
 * empty.
 */
using UnityEngine;

public class CarUI : MonoBehaviour 
{
	public int id;

	public TMPro.TextMeshProUGUI textCarName, textCarPrice;
	public UnityEngine.UI.Image imageFlag;
	public UnityEngine.UI.Slider sliderHandling, sliderAcceleration, sliderSpeed;
	public UnityEngine.UI.Image imageHead;
	public GameObject carAnchor;

	void Start () 
	{
		
	}

    void Update()
    {

    }


}
