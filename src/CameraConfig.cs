using UnityEngine;

/// <summary>
/// Camera Config.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraConfig : MonoBehaviour {

    /// <summary>
    /// Does nothing; the component's only effect is requiring a Camera on the object.
    /// </summary>
    private void Awake() {
    }

}
