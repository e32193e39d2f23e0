using UnityEngine;

/// <summary>
/// Sits on every race car: the pilot's id, the helmet and body colours, and the link that hands the car's
/// finish (its IRDS onRaceEnd) to the GameController so the race gets positions and results.
/// </summary>
public class CarController : MonoBehaviour
{
    // Pilot id: 0 for the player offline, the pilot's configuration id for AI cars, the Photon actor ID online.
    public int id;

    [Header("Renderers")]
    public Renderer[] bodyRenderers;
    public Renderer[] helmetExternalRenderers;
    public Renderer[] helmetInternalRenderers;

    IRDSCarControllerAI carAI;

    void Awake()
    {
        // Subscribing in Awake attaches the handler as soon as the car is placed, before the race can end.
        carAI = GetComponent<IRDSCarControllerAI>();
        if (carAI != null)
            carAI.onRaceEnd += OnRaceEnd;
    }

    void OnDestroy()
    {
        if (carAI != null)
            carAI.onRaceEnd -= OnRaceEnd;
    }

    public void SetPilotColor(int helmetId)
    {
        ConfigurationController.AvatarHelmetConfiguration helmet = ConfigurationController.instance.GetAvatarHelmetById(helmetId);
        if (helmet == null)
            return;

        SetColor(helmetExternalRenderers, helmet.externalColor);
        SetColor(helmetInternalRenderers, helmet.internalColor);
    }

    public void SetCarColor(int colorId)
    {
        ConfigurationController.ColorConfiguration colorConfiguration = ConfigurationController.instance.GetColorById(colorId);
        if (colorConfiguration == null)
            return;

        SetColor(bodyRenderers, colorConfiguration.color);
    }

    void SetColor(Renderer[] renderers, Color color)
    {
        if (renderers == null)
            return;

        foreach (Renderer r in renderers)
        {
            if (r != null)
                r.material.color = color;
        }
    }

    void OnRaceEnd()
    {
        // The id is read when the race ends, since GameController and RPCManager set it after the car is placed.
        GameController gameController = GameController.instance != null ? GameController.instance : FindObjectOfType<GameController>();
        if (gameController != null)
            gameController.OnRaceEnd(id, carAI);
    }
}
