/*
 * Finds the player's car among the manager's opponents and logs a message when that car's race
 * ends.
 */
using UnityEngine;

public class FinishRaceEventGlobal : MonoBehaviour
{
    public IRDSCarControllerAI car;

    // Use this for initialization
    void Start()
    {
        // If several entries are players, the last one found in the loop is kept.
        foreach (IRDSCarControllerAI ai in IRDSManager.instance.OpponentsVar)
        {
            if (ai.IsPlayer)
            {
                car = ai;
            }
        }

        car.onRaceEnd += OnRaceEnd;
    }

    void OnDestroy()
    {
        car.onRaceEnd -= OnRaceEnd;
    }

    void OnRaceEnd()
    {
        Debug.Log("FINISHED!");
    }
}
