/*
 * Reads a Rewired player's steering, throttle, brake and handbrake axes each frame and writes
 * shaped values into the car's IRDSCarControllInput. Start disables the script for non-player or
 * network cars and for a missing Rewired player, and it turns off the car's own playerControls
 * component. Update shapes input only while time runs and carPilot is set, and zeroes its outputs
 * when paused. Steering and throttle either ramp over time or go through a low-pass filter with
 * dead zone, chosen per axis by analogRawInputs. The brake either passes through or is filtered
 * the same way. The read-only properties expose the latest values.
 */
using UnityEngine;
using Rewired;

//This script is specifically for Rewired input by Guavaman Enterprises. Please check Rewired on Unity Asset Store.

[RequireComponent(typeof(IRDSDrivetrain))]
[RequireComponent(typeof(IRDSCarControllerAI))]
[RequireComponent(typeof(IRDSCarControllInput))]
public class IRDSPlayerControlsRewired : MonoBehaviour
{
    /// <summary>
    /// throttleTime and throttleReleaseTime are the seconds the ramped throttle takes to climb from
    /// 0 to 1 and fall back.
    /// </summary>
    public float throttleTime = 1f;
    public float throttleReleaseTime = 0.5f;
    public float throttleReleaseTimeTraction = 0.1f;

    /// <summary>
    /// The steer rate per second is 1 / (steerTime + veloSteerTime * speed). At 20 m/s with these
    /// defaults that is 1 / 3.2 ≈ 0.31, so full lock takes about 3.2 s.
    /// </summary>
    public float steerTime = 1.2f;
    public float veloSteerTime = 0.1f;
    /// <summary>
    /// The release times apply when steering moves back toward centre from its current side.
    /// </summary>
    public float steerReleaseTime = 0.6f;

    public float veloSteerReleaseTime = 0.0f;
    /// <summary>
    /// When steering lies beyond the slip-angle fraction, the rate is multiplied by 1 + gap *
    /// steerCorrectionFactor. Steering 0.5 against fAngle 0.2 gives a rate 2.2 times faster.
    /// </summary>
    public float steerCorrectionFactor = 4f;
    /// <summary>
    /// Handbrake seconds to reach 1 while held and to fall back to 0 when released.
    /// </summary>
    public float handbrakeTime = 1f;
    public float handbrakeReleaseTime = 1f;
    public float clutchTime = 1f;
    public float clutchReleaseTime = 0.5f;

    /// <summary>
    /// brake, throttle, steering and handbrake are the shaped outputs sent to carInputs.
    /// throttleInput and brakeInput hold the raw axis readings clamped to -1..1.
    /// </summary>
    private float brake = 0f;
    private float throttle = 0f;

    private float throttleInput = 0f;
    private float brakeInput = 0f;
    private float steering = 0f;
    private float handbrake = 0f;


    [HideInInspector] public bool isAISystemActive = false;
    IRDSCarControllInput carInputs;
    IRDSDrivetrain drivetrain;
    Transform myTransform;

    /// <summary>
    /// Rewired action names read from the player.
    /// </summary>
    public string steeringAxis = "Steering";
    public string throttleAxis = "Throttle";
    public string brakeAxis = "Brake";
    public string handbrakeButton = "handbrake";

    /// <summary>
    /// Filter settings for one axis, with one instance each for steering, throttle and brake.
    /// </summary>
    [System.Serializable]
    public class IRDSAnalogueRawInputs
    {

        //Please check Unity documentaion on Input.Acceleration, I have made this class for our needs.
        public bool analogRawInputs;

        /// <summary>
        /// With the defaults the factor is (1/60) / 1 ≈ 0.0167, so each frame the filtered value
        /// moves about 1.7% of the way toward the raw axis.
        /// </summary>
        public float updateInterval = 1.0f / 60.0f;
        /// <summary>
        /// This field is recomputed every frame before filtering, so a value typed into it does not
        /// last.
        /// </summary>
        public float LowPassFilterFactor;
        /// <summary>
        /// This holds the filter state between frames and is updated through ref.
        /// </summary>
        public float lowPassValue = 0f;
        /// <summary>
        /// Values within ±deadZone become 0, and values beyond it are rescaled to start at 0. With
        /// deadZone 0.01, a value of 0.505 maps to (0.505 - 0.01) / 0.99 = 0.5.
        /// </summary>
        public float deadZone = 0.01f;
        public float LowPassKernelWidthInSeconds = 1.0f;
        public float sensitivity = 1.0f;
    }

    [SerializeField]
    public IRDSAnalogueRawInputs steerRawInput = new IRDSAnalogueRawInputs();
    [SerializeField]
    public IRDSAnalogueRawInputs throttleRawInput = new IRDSAnalogueRawInputs();
    [SerializeField]
    public IRDSAnalogueRawInputs brakeRawInput = new IRDSAnalogueRawInputs();

    public float Brake
    {
        get { return brake; }
    }

    public float Throttle
    {
        get { return throttle; }
    }

    public float ThrottleInput
    {
        get { return throttleInput; }
    }

    public float BrakeInput
    {
        get { return brakeInput; }
    }

    public float Steering
    {
        get { return steering; }
    }

    public float Handbrake
    {
        get { return handbrake; }
    }

    #region Main Methods

    void Start()
    {
        body = GetComponent<Rigidbody>();
		// This records whether the AI component exists and is enabled at startup.
		isAISystemActive = (GetComponent<IRDSCarControllerAI>() != null) && (GetComponent<IRDSCarControllerAI>().enabled == true);
		carInputs = GetComponent<IRDSCarControllInput>();
		
		// The script returns before the rest of Start for AI opponents or network copies, and
		// being disabled, it never runs Update.
		if (!GetComponent<IRDSCarControllerAI>().IsPlayer || GetComponent<IRDSCarControllerAI>().isNetworkCar) {
			enabled = false;
			return;
		}
		
        drivetrain = GetComponent<IRDSDrivetrain>();
        myTransform = transform;

        // Zero times become float.Epsilon so the later 1/time and deltaTime/time divisions do not
        // divide by zero. The change then completes within one frame.
        if (handbrakeTime == 0)
            handbrakeTime = float.Epsilon;
        if (handbrakeReleaseTime == 0)
            handbrakeReleaseTime = float.Epsilon;
        if (throttleTime == 0)
            throttleTime = float.Epsilon;
        if (throttleReleaseTime == 0)
            throttleReleaseTime = float.Epsilon;
        if (clutchTime == 0)
            clutchTime = float.Epsilon;
        if (clutchReleaseTime == 0)
            clutchReleaseTime = float.Epsilon;
        if (steerTime == 0)
            steerTime = float.Epsilon;
        if (steerReleaseTime == 0)
            steerReleaseTime = float.Epsilon;

		// The Rewired player is chosen by the AI's playerNumber. The car's own playerControls is
		// switched off so it does not run alongside this script.
		rewiredPlayer = ReInput.players.GetPlayer(GetComponent<IRDSCarControllerAI>().playerNumber);
		if (carInputs.playerControls != null)
			carInputs.playerControls.enabled = false;
		if (rewiredPlayer == null)
			enabled = false;
    }

    void Update()
    {
        // While paused, every output is zeroed here, but nothing is written to carInputs on this
        // path.
        if (Time.timeScale != 0)
        {
            if (carInputs.carPilot && rewiredPlayer != null)
            {
                // handbrake feeds back into its own sum below. A NaN stays NaN through Clamp01, so
                // it would otherwise persist.
                if (float.IsNaN(handbrake))
                {
                    handbrake = 0;
                }
                CarControllerAnalogueInput();
            }
        }
        else
        {
            handbrake = 0;
            brake = 0;
            throttle = 0;
            throttleInput = 0;
            brakeInput = 0;
            steering = 0;
       }
    }

    #endregion
    #region Custom Methods

    void CarControllerAnalogueInput()
    {
        //Steering Control
        if (steerRawInput.analogRawInputs == false)
        {
            // The slip angle is the angle between velocity and the car's forward axis, taken from
            // the y of their cross product through asin. fAngle gives it as a fraction of
            // maxSteerLock, so 0.1 rad with a 20° lock (0.349 rad) gives about 0.29.
            Vector3 carDir = transform.forward;
            float fVelMag = body.velocity.magnitude;
            // At rest this divides by zero. The check below discards the resulting angle whenever speed
            // is under 1.
            Vector3 fVelDir = body.velocity * (1 / fVelMag);
            float slipAngle = -Mathf.Asin(Mathf.Clamp(Vector3.Cross(fVelDir, carDir).y, -1f, 1f));
            float fAngle = slipAngle / (carInputs.maxSteerLock * Mathf.Deg2Rad);
            if (fVelMag < 1f) fAngle = 0f;

            float fInput = 0f;

            fInput = rewiredPlayer.GetAxis(steeringAxis);

            if (fInput < steering)
            {
                // The release time applies when steering is still positive and moving toward
                // centre. Steering 0.5 at rest with steerReleaseTime 0.6 gives a rate of 1.67 per
                // second, about 0.028 per frame at 60 fps.
                float steerRate = steering > 0 ? 1f / (steerReleaseTime + veloSteerReleaseTime * fVelMag) : 1f / (steerTime + veloSteerTime * fVelMag);
                if (steering > fAngle) 				// caster effect strength; straight line stability
                    steerRate *= 1.0f + (steering - fAngle) * steerCorrectionFactor;
                steering -= steerRate * Time.deltaTime;
                // The step can overshoot the stick position, so steering is clamped back to it.
                if (fInput > steering) 				// analog safe check
                    steering = fInput;
            }
            else if (fInput > steering)
            {
                // This mirrors the decreasing branch for input to the right of the current
                // steering.
                float steerRate = steering < 0 ? 1f / (steerReleaseTime + veloSteerReleaseTime * fVelMag) : 1f / (steerTime + veloSteerTime * fVelMag);
                if (steering < fAngle) 				// caster effect strength; straight line stability
                    steerRate *= 1.0f + (fAngle - steering) * steerCorrectionFactor;
                steering += steerRate * Time.deltaTime;
                if (fInput < steering) 				// analog safe check
                    steering = fInput;
            }
        }
        //Analog Steering Control
        else
        {
            // The analog path sets steering directly from the filtered, dead-zoned axis times
            // sensitivity, with no ramp. The result is not clamped here.
            steerRawInput.LowPassFilterFactor = steerRawInput.updateInterval / steerRawInput.LowPassKernelWidthInSeconds; // tweakable

            float steerInput = rewiredPlayer.GetAxis(steeringAxis);

            float filteredSteer = LowPassFilterAccelerometer(steerInput, ref steerRawInput.lowPassValue, steerRawInput.LowPassFilterFactor);

            if (filteredSteer > steerRawInput.deadZone || filteredSteer < -steerRawInput.deadZone)
            {
                filteredSteer = Mathf.Sign(filteredSteer) * ((Mathf.Abs(filteredSteer) - steerRawInput.deadZone) / (1 - steerRawInput.deadZone));

                steering = filteredSteer * steerRawInput.sensitivity;
            }
            else
            {
                steering = 0;
            }
        }

        //Common Throttle and Brake
        throttleInput = Mathf.Clamp(rewiredPlayer.GetAxis(throttleAxis), -1.0f, 1.0f);
        brakeInput = Mathf.Clamp(rewiredPlayer.GetAxis(brakeAxis), -1.0f, 1.0f);

        // On the way to the pits above pitMaxSpeed, throttle input is zeroed, so the throttle
        // eases off or drops to zero depending on the path.
        if (carInputs.GetGoPits())
        {
            if (carInputs.GetCarSpeed() > IRDSWPManager.pitMaxSpeed)
            {
                throttleInput = 0;
            }
        }

        //Analog Throttle Control
        if (throttleRawInput.analogRawInputs == false)
        {
            // The ramp moves by Time.deltaTime / throttleTime toward the raw input. With
            // throttleTime 1 at 60 fps, 0 to 1 takes one second, and a half press settles
            // alternating one step around 0.5.
            if (throttleInput > throttle)
            {
                throttleAxisInput += Time.deltaTime / throttleTime;

                
            }
            else
            {
                throttleAxisInput -= Time.deltaTime / throttleReleaseTime;
            }
        }
        else
        {
            // This is the same filter, dead zone and sensitivity chain as analog steering, applied
            // to the throttle.
            throttleRawInput.LowPassFilterFactor = throttleRawInput.updateInterval / throttleRawInput.LowPassKernelWidthInSeconds; // tweakable

            float filteredThrottle = LowPassFilterAccelerometer(throttleInput, ref throttleRawInput.lowPassValue, throttleRawInput.LowPassFilterFactor);

            if (filteredThrottle > throttleRawInput.deadZone || filteredThrottle < -throttleRawInput.deadZone)
            {
                filteredThrottle = Mathf.Sign(filteredThrottle) * ((Mathf.Abs(filteredThrottle) - throttleRawInput.deadZone) / (1 - throttleRawInput.deadZone));

                throttleAxisInput = filteredThrottle * throttleRawInput.sensitivity;
            }
            else
            {
                throttleAxisInput = 0;
            }
        }

        // Clamping keeps the ramp accumulator within 0..1, so a release always starts from at most
        // 1. Negative raw throttle ends up as 0.
        throttleAxisInput = Mathf.Clamp01(throttleAxisInput);

        throttle = throttleAxisInput;

        //Analog Brake Control
        if (brakeRawInput.analogRawInputs == false)
        {
            // Without analog filtering, brake follows the raw axis directly with no ramp. Negative
            // values are clamped off below.
            brakeAxisInput = brakeInput;
        }
        else
        {
            brakeRawInput.LowPassFilterFactor = brakeRawInput.updateInterval / brakeRawInput.LowPassKernelWidthInSeconds; // tweakable

            float filteredBrake = LowPassFilterAccelerometer(brakeInput, ref brakeRawInput.lowPassValue, brakeRawInput.LowPassFilterFactor);

            if (filteredBrake > brakeRawInput.deadZone || filteredBrake < -brakeRawInput.deadZone)
            {
                filteredBrake = Mathf.Sign(filteredBrake) * ((Mathf.Abs(filteredBrake) - brakeRawInput.deadZone) / (1 - brakeRawInput.deadZone));

                brakeAxisInput = filteredBrake * brakeRawInput.sensitivity;
            }
            else
            {
                brakeAxisInput = 0;
            }
        }

        brake = brakeAxisInput;
        brake = Mathf.Clamp01(brake);


        // Holding the button raises handbrake by Time.deltaTime / handbrakeTime each frame, and
        // releasing lowers it by Time.deltaTime / handbrakeReleaseTime. With 1 s defaults, half a
        // second of holding gives 0.5.
        bool handbrakeButtonPressed = rewiredPlayer.GetButton(handbrakeButton);

        //Handbrake Control
        handbrake = Mathf.Clamp01(handbrake + ((handbrakeButtonPressed) ? +1f / handbrakeTime : -1f / handbrakeReleaseTime) * Time.deltaTime);

        brake = Mathf.Clamp01(brake);

        // In-Game Steering and Throttle Inputs
        if (!carInputs.auto2)
            carInputs.inputSteer = steering;
        // Brake and torque are written only while auto1 and auto3 are false, as steering is gated
        // by auto2. Handbrake is written on every call.
        if (!carInputs.auto1)
            carInputs.brake = brake;
        if (!carInputs.auto3)
            carInputs.inputTorque = throttle;
        carInputs.handbrake = handbrake;
    }

    #endregion
    #region Util

    private Rigidbody body;
	private Player rewiredPlayer;
    /// <summary>
    /// throttleAxisInput persists between frames as the throttle ramp state. brakeAxisInput holds
    /// the brake before clamping.
    /// </summary>
    float throttleAxisInput = 0f;
    float brakeAxisInput = 0f;
    float clutchInput = 0;

    /// <summary>
    /// This is an exponential moving average. Mathf.Lerp clamps the factor to 0..1, so 1 passes
    /// input through unchanged and 0 freezes the value. From 0 with a steady input of 1 and factor
    /// 1/60, the value after n frames is 1 - (59/60)^n, about 0.63 after 60 frames.
    /// </summary>
    float LowPassFilterAccelerometer(float input, ref float lowPassValue, float LowPassFilterFactor)
    {
        lowPassValue = Mathf.Lerp(lowPassValue, input, LowPassFilterFactor);

        return lowPassValue;
    }

    #endregion
}
