using UnityEngine;

/// <summary>
/// Camera Hud.
/// </summary>
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Welvidex/Camera/Camera Hud")]
public class CameraHud : MonoBehaviour {

    /// <summary>
    /// The ambient cast over themselues.
    /// </summary>
    public Color Ambient = Color.white;

    /// <summary>
    /// We use this to remove the ambient color from the rest of the scene.
    /// </summary>
    private Color mOldAmbient;

    /// <summary>
    /// The ambient effect.
    /// </summary>
    public void OnPreRender() {
        // Same swap as CameraCharacter: the global ambient is replaced only while this camera
        // renders, then restored so other cameras are unaffected.
        mOldAmbient = RenderSettings.ambientLight;
        RenderSettings.ambientLight = Ambient;
    }

    /// <summary>
    /// The ambient effect.
    /// </summary>
    public void OnPostRender() {
        RenderSettings.ambientLight = mOldAmbient;
    }
}
