/*
 * Stops every car that has finished the race, checking all drivers each physics step. Start also
 * sets the manager's roadWidth from lapCountWidth.
 */
using UnityEngine;

public class EndRaceForceStop : MonoBehaviour
{
    public float lapCountWidth = 20f;

    IRDSStatistics statistics;
    IRDSWPManager manager;
    IRDSManager mainManager;

    void Start()
    {
        mainManager = FindObjectOfType(typeof(IRDSManager)) as IRDSManager;
        // roadWidth is overwritten at Start with this component's lapCountWidth, 20 by default.
        mainManager.roadWidth = lapCountWidth;

        statistics = FindObjectOfType(typeof(IRDSStatistics)) as IRDSStatistics;
    }

    void FixedUpdate()
    {
        foreach (IRDSCarControllerAI car in statistics.GetAllDrivers())
        {
            // Testing enabled keeps a car from being handled twice. Disabling its AI here stops
            // the car and excludes it on later steps.
            if (car.GetEndRace() == true && car.enabled == true)
            {
                IRDSCarControllInput carInput = car.GetCarInputs();

                car.enabled = false;
                carInput.setThrottleInput(0);
                carInput.setBrakeInput(1);
                carInput.setHandBrakeInput(1);
            }
        }
    }
}
