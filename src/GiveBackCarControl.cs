/*
 * When the race ends for a player car, this hands driving back to the car pilot. It also restores
 * automatic gearing if the drivetrain was automatic at Start.
 */
using UnityEngine;

[RequireComponent(typeof(IRDSCarControllerAI))]
public class GiveBackCarControl : MonoBehaviour
{
    IRDSCarControllerAI AI;
    bool isAutomatic;

    // Use this for initialization
    void Awake()
    {
        AI = GetComponent<IRDSCarControllerAI>();

        // The subscription is made in Awake, before any Start runs, so a race end signalled later
        // still reaches OnRaceEnd.
        AI.onRaceEnd += OnRaceEnd;
    }

    void Start()
    {
        // The gearbox mode is recorded once at Start, and OnRaceEnd restores it from this saved
        // flag.
        if (AI.GetCarInputs().GetDrivetrain().GetAutomatic() == true)
        {
            isAutomatic = true;
        }
    }

    void OnDestroy()
    {
        AI.onRaceEnd -= OnRaceEnd;
    }

    void OnRaceEnd()
    {
        if (AI.IsPlayer)
        {
            AI.GetCarInputs().SetCarPilot(true);
            if(isAutomatic)
            {
                AI.GetCarInputs().GetDrivetrain().SetAutomatic(true);
            }
            Debug.Log("OnRaceEnd, giving control back to player");
        }
    }
}
