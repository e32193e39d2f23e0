/*
 * Drives a car at full throttle whenever its input component reports the car pilot is on, and
 * disables itself otherwise. Each LateUpdate before racing is allowed it holds throttle at 1. Once
 * racing it sets throttle from the current brake and shifts up one time.
 */
using UnityEngine;

public class AutoThrottle : MonoBehaviour
{
    public IRDSCarControllInput carInput;
    bool once;

    // Use this for initialization
    void Start()
    {
        carInput = GetComponent<IRDSCarControllInput>();

        if (!carInput.GetCarPilot())
        {
            this.enabled = false;
        }
    }

    void LateUpdate()
    {
        if (IRDSStatistics.GetCanRace())
        {
            // A car sitting in gear index 0 with no pedal input gets gear 2 requested when nearly
            // stopped. Otherwise it gets the handbrake.
            if (carInput.GetThrottleInput() == 0 && carInput.GetBrakeInput() == 0 && carInput.GetDrivetrain().GetGear() == 0)
            {
                if (carInput.GetCarSpeed() < 1)
                {
                    carInput.GetDrivetrain().gearWanted = 2;
                }
                else
                {
                    carInput.setHandBrakeInput(1);
                }
            }

            // Throttle is the complement of brake, so brake 0.3 gives throttle 0.7.
            carInput.setThrottleInput(1.0f - carInput.GetBrakeInput());

            // The once flag limits this shiftUp call to the first racing frame.
            if (!once)
            {
                once = true;
                carInput.shiftUp();
            }
        }
        else
        {
            carInput.setThrottleInput(1);
        }

    }
}
