/*
 * Logs a message when the race ends for the car on this same GameObject.
 */
using UnityEngine;

public class FinishRaceEventTest : MonoBehaviour {

    public IRDSCarControllerAI car;

    // Use this for initialization
    void Start () {
        car = GetComponent<IRDSCarControllerAI>();

        car.onRaceEnd += OnRaceEnd;
    }

    /// <summary>
    /// Unsubscribing here drops the handler with the component.
    /// </summary>
    void OnDestroy()
    {
        car.onRaceEnd -= OnRaceEnd;
    }

    void OnRaceEnd()
    {
        Debug.Log("FINISHED!");
    }
}
