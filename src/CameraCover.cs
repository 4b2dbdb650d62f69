using UnityEngine;

/// <summary>
/// Ensures that the camera's only effect is to overlay over the scene
/// when it is in the world with a black backgorund.
/// </summary>
[AddComponentMenu("Welvidex/Camera/Camera Cover")]
public class CameraCover : MonoBehaviour {
    /// <summary>
    /// Applied once at wake; this component does not touch the camera again.
    /// </summary>
    public void Awake() {
        // Enforcing camera visibility bits in code to enforce simulation
        // independence.
        CameraVolume.SetCameraEnable(gameObject, false);
    }
}
