// Stand-in for the IRDS racing package's car components: the car/AI controller that drives the car along the lap
// (player inputs or AI pace), counts laps, times and positions and raises the race events; the input holder; the
// drivetrain (power, torque, top speed, gears, RPM); IRDS's own keyboard controls; the chase camera.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One race car. IRDSManager moves it every frame: the player's car from the inputs in IRDSCarControllInput, an AI car
/// (or a player car while carPilot is false) at a steady pace from its DriversSettings.
/// </summary>
[RequireComponent(typeof(IRDSCarControllInput))]
[RequireComponent(typeof(IRDSDrivetrain))]
[RequireComponent(typeof(Rigidbody))]
public class IRDSCarControllerAI : MonoBehaviour
{
    public int playerNumber;
    public bool isNetworkCar;
    public int racePosition;
    public DriversSettings driverSettings = new DriversSettings();
    [SerializeField] string driverName = "";
    [SerializeField] bool isPlayer;

    /// <summary>Raised once when the car completes its last lap.</summary>
    public event Action onRaceEnd;
    /// <summary>Raised at each completed lap with the lap now being driven (capped at the race's laps).</summary>
    public event Action<int> onLapCompletedValue;
    /// <summary>Raised when racePosition changes.</summary>
    public event Action onPositionChanged;
    /// <summary>Raised when the car starts (true) or stops (false) going the wrong way.</summary>
    public event Action<bool> onWrongWay;

    internal float distance;    // metres along the lap from the start line, negative behind it (grid)
    internal int endOrder;      // finishing order, 0 while racing
    float speed;                // m/s along the lap, negative when reversing
    float lateral, steer;
    int lapsDone;
    float raceTime, lapStart, lastLapTime, fastestLapTime, totalTime;
    bool endRace, wrongWay, rolled;
    List<float> lapTimes = new List<float>();

    public bool IsPlayer { get => isPlayer; set => isPlayer = value; }

    protected internal override void OnCloned()
    {
        lapTimes = new List<float>();
        onRaceEnd = null; onLapCompletedValue = null; onPositionChanged = null; onWrongWay = null;
    }

    void Awake()
    {
        Rigidbody body = GetComponent<Rigidbody>();
        if (body != null) body.isKinematic = true;   // the manager places the car; the body only reports velocity
    }

    internal void Setup(IRDSManager manager, string name, bool player, float gridDistance, float gridLateral)
    {
        driverName = name;
        isPlayer = player;
        distance = gridDistance;
        lateral = gridLateral;
        GetCarInputs().carPilot = player;
        PlaceOnTrack(manager);
    }

    public IRDSCarControllInput GetCarInputs() => GetComponent<IRDSCarControllInput>();
    public string GetDriverName() => driverName;
    public float GetCarSpeed() => Mathf.Abs(speed);
    public bool GetEndRace() => endRace;

    /// <summary>Marks the car's race as over (its race time stops); raises nothing.</summary>
    public void SetEndRace(bool value)
    {
        if (value && !endRace)
        {
            totalTime = raceTime;
            IRDSManager manager = IRDSManager.Get();
            endOrder = manager != null ? ++manager.finishedCount : 1;
        }
        else if (!value) endOrder = 0;
        endRace = value;
    }

    /// <summary>Race time at the finish (the running race time while still racing).</summary>
    public float GetTotalTime() => endRace ? totalTime : raceTime;
    public float GetCurrentTotalRaceTime() => GetTotalTime();
    /// <summary>Time of the lap just completed.</summary>
    public float GetEllapsedTime() => lastLapTime;
    public float GetCurrentLapTime() => raceTime - lapStart;
    /// <summary>Best lap so far, 0 before the first lap is done.</summary>
    public float GetFastestLapTime() => fastestLapTime;
    public List<float> GetLapTimes() => new List<float>(lapTimes);
    public bool GetWrongWay() => wrongWay;

    internal void SetPosition(int position)
    {
        if (racePosition == position) return;
        racePosition = position;
        IRDSManager.Raise(onPositionChanged);
    }

    internal void Simulate(IRDSManager manager, float dt)
    {
        IRDSCarControllInput input = GetCarInputs();
        IRDSDrivetrain drivetrain = GetComponent<IRDSDrivetrain>();
        float top = input.topSpeedLimit > 0f ? input.topSpeedLimit : 40f;
        bool aiDriving = enabled && !input.carPilot && !isNetworkCar;
        if (aiDriving)
        {
            // A steady pace: the car's top speed scaled by the pilot's top-speed factor and skill (slower after the finish).
            DriversSettings s = driverSettings ?? new DriversSettings();
            top *= s.topSpeedFactor * (0.85f + 0.15f * s.skill) * (endRace ? 0.5f : 1f);
            input.inputTorque = 0.7f + 0.3f * s.aggressiveness;
            input.brake = speed > top + 1f ? 0.3f : 0f;
            input.handbrake = 0f;
            input.inputSteer = Mathf.Clamp(-lateral * 0.2f, -1f, 1f);
        }
        float throttle = Mathf.Clamp01(input.inputTorque), brake = Mathf.Clamp01(input.brake), handbrake = Mathf.Clamp01(input.handbrake);
        steer = Mathf.Clamp(input.inputSteer, -1f, 1f);

        if (!IRDSStatistics.GetCanRace())
        {
            speed = 0f;
            drivetrain.UpdateEngine(0f, throttle, top);
            PlaceOnTrack(manager);
            return;
        }
        if (!rolled)
        {
            rolled = true;
            if (manager.RollingStart) speed = top * 0.5f;
        }

        if (brake > 0.05f && speed <= 0.1f && throttle < 0.05f && handbrake < 0.5f)
            speed = Mathf.Max(speed - drivetrain.reverseAcceleration * brake * dt, -drivetrain.reverseTopSpeed);   // reverse
        else if (speed < -0.1f)
            speed = Mathf.MoveTowards(speed, 0f, (drivetrain.brakeDeceleration * (throttle + handbrake) + drivetrain.Drag(speed)) * dt);
        else
        {
            float acceleration = throttle * drivetrain.DriveAcceleration(speed) - brake * drivetrain.brakeDeceleration
                - handbrake * drivetrain.handbrakeDeceleration - (throttle > 0f ? 0f : drivetrain.Drag(speed));
            speed = Mathf.Clamp(speed + acceleration * dt, 0f, Mathf.Max(top, speed - drivetrain.Drag(speed) * dt));
        }
        drivetrain.UpdateEngine(speed, throttle, top);

        float half = manager.roadWidth * 0.5f;
        lateral = Mathf.Clamp(lateral + steer * Mathf.Abs(speed) * 0.15f * dt, -half, half);
        distance += speed * dt;

        if (speed < -1f && !wrongWay) { wrongWay = true; IRDSManager.Raise(onWrongWay, true); }
        else if (speed > 1f && wrongWay) { wrongWay = false; IRDSManager.Raise(onWrongWay, false); }

        if (!endRace)
        {
            raceTime += dt;
            float length = manager.TrackLength;
            while (!endRace && distance >= (lapsDone + 1) * length)
            {
                // The moment the line was crossed inside this frame, so lap times do not depend on the frame length.
                float crossed = raceTime - (distance - (lapsDone + 1) * length) / Mathf.Max(speed, 0.01f);
                lapsDone++;
                lastLapTime = crossed - lapStart;
                lapStart = crossed;
                lapTimes.Add(lastLapTime);
                if (fastestLapTime <= 0f || lastLapTime < fastestLapTime) fastestLapTime = lastLapTime;
                bool finished = !manager.Endless && lapsDone >= manager.Laps;
                IRDSManager.Raise(onLapCompletedValue, manager.Endless ? lapsDone + 1 : Mathf.Min(lapsDone + 1, manager.Laps));
                if (finished)
                {
                    SetEndRace(true);
                    totalTime = crossed;
                    input.carPilot = false;   // the AI drives the car after the finish
                    IRDSManager.Raise(onRaceEnd);
                }
            }
        }
        PlaceOnTrack(manager);
    }

    /// <summary>The lap is a circle whose circumference is the lap length; the car sits on it at its distance.</summary>
    void PlaceOnTrack(IRDSManager manager)
    {
        float radius = manager.TrackLength / (2f * Mathf.PI);
        float angle = distance / radius;
        Vector3 forward = new Vector3(Mathf.Cos(angle), 0f, -Mathf.Sin(angle));
        transform.position = manager.Center + new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * (radius + lateral);
        float yaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg + steer * GetCarInputs().maxSteerLock * 0.5f;
        transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        Rigidbody body = GetComponent<Rigidbody>();
        if (body != null) body.velocity = forward * speed;
    }
}

/// <summary>The car's driving inputs (0..1 throttle, brake, handbrake; -1..1 steering) and its speed limit.</summary>
[RequireComponent(typeof(IRDSDrivetrain))]
public class IRDSCarControllInput : MonoBehaviour
{
    /// <summary>True while the player drives this car; false while the AI does.</summary>
    public bool carPilot;
    public IRDSPlayerControls playerControls;
    public float maxSteerLock = 30f;
    /// <summary>Top speed in m/s.</summary>
    public float topSpeedLimit = 40f;
    public float inputTorque, inputSteer, brake, handbrake;
    /// <summary>Driving aids that take over brake (auto1), steering (auto2) and throttle (auto3) from the player.</summary>
    public bool auto1, auto2, auto3;

    void Awake()
    {
        if (playerControls == null) playerControls = GetComponent<IRDSPlayerControls>();
    }

    public IRDSDrivetrain GetDrivetrain() => GetComponent<IRDSDrivetrain>();
    public float GetCarSpeed() { IRDSCarControllerAI car = GetComponent<IRDSCarControllerAI>(); return car != null ? car.GetCarSpeed() : 0f; }
    public bool GetGoPits() => false;
    public bool GetCarPilot() => carPilot;
    public void SetCarPilot(bool value) => carPilot = value;
    public float GetThrottleInput() => inputTorque;
    public float GetBrakeInput() => brake;
    public void setThrottleInput(float value) => inputTorque = value;
    public void setBrakeInput(float value) => brake = value;
    public void setHandBrakeInput(float value) => handbrake = value;
    public void shiftUp() => GetDrivetrain().gearWanted++;
}

/// <summary>Engine and gearbox: acceleration from power and torque, gears and RPM from the speed.</summary>
public class IRDSDrivetrain : MonoBehaviour
{
    public float maxPower = 60000f;     // W
    public float maxTorque = 120f;      // Nm
    public float finalDriveRatio = 4f;
    public float mass = 1200f;          // kg
    public float maxRPM = 7000f, idleRPM = 900f;
    public int gears = 5;
    public float brakeDeceleration = 10f, handbrakeDeceleration = 6f, reverseAcceleration = 3f, reverseTopSpeed = 7f;
    public bool startEngine;
    public int gearWanted;
    [SerializeField] bool automatic = true;
    bool engineOn;
    int gear = 1;       // 0 reverse, 1 neutral, 2 first...
    float rpm;

    public void SetFinalDriveRatio(float value) => finalDriveRatio = value;
    public void SetMaxPower(float value) => maxPower = value;
    public void SetMaxTorque(float value) => maxTorque = value;
    public float GetMaxRPM() => maxRPM;
    public float GetRPM() => rpm;
    public int GetGear() => gear;
    public bool GetAutomatic() => automatic;
    public void SetAutomatic(bool value) => automatic = value;

    /// <summary>m/s² at full throttle: torque-limited (first gear, 0.3 m wheels) at low speed, power-limited above.</summary>
    internal float DriveAcceleration(float speed)
    {
        float traction = maxTorque * finalDriveRatio * 3f / 0.3f;
        return Mathf.Min(traction, maxPower / Mathf.Max(Mathf.Abs(speed), 1f)) / mass;
    }

    /// <summary>Rolling resistance and air drag, m/s².</summary>
    internal float Drag(float speed) => 0.4f + 0.0004f * speed * speed;

    internal void UpdateEngine(float speed, float throttle, float topSpeed)
    {
        if (startEngine || throttle > 0f) engineOn = true;
        float v = Mathf.Abs(speed), band = Mathf.Max(topSpeed, 1f) / gears;
        if (speed < -0.1f) gear = 0;
        else if (v < 0.1f) gear = throttle > 0f ? 2 : 1;
        else gear = 2 + Mathf.Min(gears - 1, (int)(v / band));
        if (!engineOn) rpm = 0f;
        else if (gear == 1) rpm = idleRPM + throttle * (maxRPM - idleRPM) * 0.5f;
        else
        {
            float inGear = gear == 0 ? v / 7f : Mathf.Clamp01((v - band * (gear - 2)) / band);
            rpm = idleRPM + (maxRPM - idleRPM) * (0.3f + 0.7f * Mathf.Clamp01(inGear));
        }
    }
}

/// <summary>IRDS's own keyboard controls (arrows, Space for the handbrake) for the car the player drives; the game's
/// Rewired controls switch it off and drive the car instead, except on network cars.</summary>
public class IRDSPlayerControls : MonoBehaviour
{
    void Update()
    {
        IRDSCarControllInput input = GetComponent<IRDSCarControllInput>();
        if (input == null || !input.carPilot || Time.timeScale == 0f) return;
        input.inputTorque = Input.GetKey(KeyCode.UpArrow) ? 1f : 0f;
        input.brake = Input.GetKey(KeyCode.DownArrow) ? 1f : 0f;
        input.inputSteer = (Input.GetKey(KeyCode.RightArrow) ? 1f : 0f) - (Input.GetKey(KeyCode.LeftArrow) ? 1f : 0f);
        input.handbrake = Input.GetKey(KeyCode.Space) ? 1f : 0f;
    }
}

/// <summary>Chase camera: follows the target car from behind and above.</summary>
public class IRDSCarCamera : MonoBehaviour
{
    public Transform target;
    public float distance = 6f, height = 2.5f;

    /// <summary>Follows the car whose IRDSCarControllInput has this instance id.</summary>
    public void changeTarget(int carInputsInstanceId)
    {
        foreach (IRDSCarControllInput input in FindObjectsOfType<IRDSCarControllInput>())
            if (input.GetInstanceID() == carInputsInstanceId) target = input.transform;
    }

    void LateUpdate()
    {
        if (target == null) return;
        transform.position = target.position - target.forward * distance + Vector3.up * height;
        transform.LookAt(target.position + Vector3.up);
    }
}
