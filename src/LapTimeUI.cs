/*
 * Holds one lap-time row's id, time text and star object.
 */
using System;
using TMPro;
using UnityEngine;

public class LapTimeUI : MonoBehaviour
{
    public Int32 id;
    public TextMeshProUGUI textLapTime;
    public GameObject star;
}
