// Stand-in for the IRDS racing package's scene objects: the race manager that drives every car along a lap of
// fixed length, the statistics (laps, start, drivers), the level settings, the car placer, the waypoint manager
// and the settings classes the scripts pass around.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>Holds the cars of the race and advances them every frame (scaled time, so a pause stops them).</summary>
public class IRDSManager : MonoBehaviour
{
    public enum RaceModes { SELECTABLE, FREEROAM }

    public static IRDSManager instance;
    /// <summary>Width of the road in metres: how far a car may steer off the racing line.</summary>
    public float roadWidth = 12f;
    /// <summary>Every car placed in the race, in placing order (grid order).</summary>
    public List<IRDSCarControllerAI> OpponentsVar = new List<IRDSCarControllerAI>();

    internal int finishedCount;
    IRDSLevelLoadVariables levelVariables;

    static IRDSManager() { Engine.OnReset += () => instance = null; }

    void Awake() { instance = this; }
    void OnDestroy() { if (instance == this) instance = null; }

    internal static IRDSManager Get() => instance ? instance : FindObjectOfType<IRDSManager>();

    internal IRDSLevelLoadVariables Variables => levelVariables ? levelVariables : (levelVariables = FindObjectOfType<IRDSLevelLoadVariables>());
    internal float TrackLength => Variables != null && Variables.trackLength > 1f ? Variables.trackLength : 1000f;
    internal bool Endless => Variables != null && Variables.raceModes == RaceModes.FREEROAM;
    internal bool RollingStart => Variables != null && Variables.raceStartType == IRDSLevelLoadVariables.RaceStartType.ROLLING;
    internal int Laps => Mathf.Max(1, Variables != null ? Variables.laps : IRDSStatistics.totalLaps);
    internal Vector3 Center { get { IRDSWPManager wp = FindObjectOfType<IRDSWPManager>(); return wp ? wp.transform.position : Vector3.zero; } }

    void Update()
    {
        float dt = Time.deltaTime;
        OpponentsVar.RemoveAll(c => c == null);
        if (dt <= 0f) return;
        foreach (IRDSCarControllerAI car in OpponentsVar.ToArray()) car.Simulate(this, dt);
        UpdatePositions();
    }

    /// <summary>Finished cars first in finishing order, then the others by distance driven.</summary>
    internal void UpdatePositions()
    {
        List<IRDSCarControllerAI> order = OpponentsVar.Where(c => c != null)
            .OrderBy(c => c.endOrder > 0 ? c.endOrder : int.MaxValue).ThenByDescending(c => c.distance).ToList();
        for (int i = 0; i < order.Count; i++) order[i].SetPosition(i + 1);
    }

    internal static void Raise(Delegate handlers, params object[] args)
    {
        if (handlers == null) return;
        foreach (Delegate d in handlers.GetInvocationList())
        {
            try { d.DynamicInvoke(args); }
            catch (Exception e) { Engine.Exception(e); }
        }
    }
}

/// <summary>The race's laps, its start (cars stand still until StartTheRace) and the list of drivers.</summary>
public class IRDSStatistics : MonoBehaviour
{
    public static IRDSStatistics instance;
    public static int totalLaps = 1;
    static bool canRace;
    public float startCounterTime;

    static IRDSStatistics() { Engine.OnReset += () => { instance = null; canRace = false; totalLaps = 1; }; }

    void Awake()
    {
        instance = this;
        canRace = false;
        ReadLaps();
    }

    // GameController sets the laps in its Awake, so they are read again once every Awake has run.
    void Start() { ReadLaps(); }

    void OnDestroy() { if (instance == this) instance = null; }

    static void ReadLaps()
    {
        IRDSLevelLoadVariables variables = FindObjectOfType<IRDSLevelLoadVariables>();
        if (variables != null) totalLaps = Mathf.Max(1, variables.laps);
    }

    /// <summary>Called once the cars are placed: reads the laps and gives every car its grid position.</summary>
    public static void Initialize()
    {
        ReadLaps();
        IRDSManager manager = IRDSManager.Get();
        if (manager != null) manager.UpdatePositions();
    }

    /// <summary>Releases the cars: from now on they drive and their clocks run.</summary>
    public void StartTheRace() { canRace = true; }

    public static bool GetCanRace() => canRace;

    public List<IRDSCarControllerAI> GetAllDriversList()
    {
        IRDSManager manager = IRDSManager.Get();
        return manager == null ? new List<IRDSCarControllerAI>() : manager.OpponentsVar.Where(c => c != null).ToList();
    }

    public IRDSCarControllerAI[] GetAllDrivers() => GetAllDriversList().ToArray();
}

/// <summary>The race scene's settings: lap length, laps, race mode and start, and the player's driving aids.</summary>
public class IRDSLevelLoadVariables : MonoBehaviour
{
    public enum RaceStartType { STANDING, ROLLING }

    /// <summary>Length of one lap in metres (the host sets the race's configured length).</summary>
    public float trackLength = 2000f;
    public int laps = 3;
    public IRDSManager.RaceModes raceModes = IRDSManager.RaceModes.SELECTABLE;
    public RaceStartType raceStartType = RaceStartType.STANDING;

    public float abs = 1f, esc, tcl, tclMinSpd = 5f, steerHelp;
    public bool enableABS = true, enableESC, enableTCL, enableSteerHelp;
    public bool autoBrake, autoSteering, autoThrottle, automaticClutch = true, automaticGearShifting = true;
    public int controlAsigments;
    public bool controlDigital = true, imACop, pitsAutoPilot, startEngineOnStart = true;
    public int preferredCameraView, selectedCar, selectedCarColor;
}

/// <summary>The player's choices handed to IRDSPlaceCars.AddNewPlayerCar (same meaning as in IRDSLevelLoadVariables).</summary>
[Serializable]
public class IRDSOtherPlayers
{
    public string playerName;
    public float abs, esc, tcl, tclMinSpd, steerHelp;
    public bool enableABS, enableESC, enableTCL, enableSteerHelp;
    public bool autoBrake, autoSteering, autoThrottle, automaticClutch, automaticGearShifting = true;
    public int controlAsigments;
    public bool controlDigital, imACop, pitsAutoPilot, startEngineOnStart = true;
    public int preferredCameraView, selectedCar, selectedCarColor;
}

/// <summary>An AI pilot's character: skill and top-speed factor set its pace, aggressiveness how hard it accelerates.</summary>
[Serializable]
public class DriversSettings
{
    [Range(0, 1)] public float skill = 1f;
    [Range(0, 1)] public float aggressiveness = 0.5f;
    [Range(0.5f, 1)] public float topSpeedFactor = 1f;
}

/// <summary>The track's waypoints: the lap is a circle around this object's position.</summary>
public class IRDSWPManager : MonoBehaviour
{
    /// <summary>Speed limit in the pit lane, m/s.</summary>
    public static float pitMaxSpeed = 22f;
}

/// <summary>Puts cars on the grid from their prefabs, one slot behind the other in the order they are added.</summary>
public class IRDSPlaceCars : MonoBehaviour
{
    /// <summary>Metres between two grid slots along the track.</summary>
    public float gridSpacing = 8f;
    /// <summary>Metres left and right of the racing line for the two grid columns.</summary>
    public float gridOffset = 2f;

    public IRDSCarControllerAI AddNewAICar(GameObject carPrefab, Color color, string driverName, DriversSettings[] driversSettings)
    {
        IRDSCarControllerAI car = Place(carPrefab, driverName, false);
        if (driversSettings != null && driversSettings.Length > 0 && driversSettings[0] != null)
            car.driverSettings = driversSettings[0];
        return car;
    }

    public IRDSCarControllerAI AddNewPlayerCar(GameObject carPrefab, IRDSOtherPlayers player, string playerName)
    {
        IRDSCarControllerAI car = Place(carPrefab, playerName, true);
        if (player != null)
        {
            IRDSDrivetrain drivetrain = car.GetComponent<IRDSDrivetrain>();
            drivetrain.SetAutomatic(player.automaticGearShifting);
            if (player.startEngineOnStart) drivetrain.startEngine = true;
        }
        return car;
    }

    IRDSCarControllerAI Place(GameObject carPrefab, string driverName, bool isPlayer)
    {
        IRDSManager manager = IRDSManager.Get();
        int slot = manager.OpponentsVar.Count;
        GameObject go = Instantiate(carPrefab);
        if (!go.activeSelf) go.SetActive(true);
        go.name = driverName;
        IRDSCarControllerAI car = go.GetComponent<IRDSCarControllerAI>() ?? go.AddComponent<IRDSCarControllerAI>();
        car.Setup(manager, driverName, isPlayer, -gridSpacing * slot, slot % 2 == 0 ? -gridOffset : gridOffset);
        manager.OpponentsVar.Add(car);
        return car;
    }
}
