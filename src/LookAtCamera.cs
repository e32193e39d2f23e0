using UnityEngine;

/// <summary>
/// Billboard that keeps this object facing the main camera, also in edit mode.
/// </summary>
[ExecuteInEditMode]
public class LookAtCamera : MonoBehaviour
{
    Camera cameraToLookAt;
    
    void Start()
    {
        cameraToLookAt = Camera.main;
    }

    private void LateUpdate()
    {        
        // LookAt points the forward axis at the camera; the 180 degree turn makes the visible side
        // face it.
        transform.LookAt(cameraToLookAt.transform);
        transform.Rotate(0f, 180, 0f); //make it look at camera correctly (not invert)
    }
}
