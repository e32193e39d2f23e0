using UnityEngine;

public class AutoStartEngine : MonoBehaviour{

    // Use this for initialization
    void Start() {
        // Requests an engine start once on spawn. Nothing happens afterward.
        GetComponent<IRDSDrivetrain>().startEngine = true;
    }

    void Update() {

    }
}
