using UnityEngine;

/// <summary>
/// Camera to render the folks.
/// 
/// CLobbers camera depth.
/// </summary>
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Welvidex/Camera/Camera Character")]
public class CameraCharacter : MonoBehaviour {

    /// <summary>
    /// The ambient cast over themselues.
    /// </summary>
    public Color Ambient = Color.white;

    /// <summary>
    /// We use this to remove the ambient color from the rest of the scene.
    /// </summary>
    private Color mOldAmbient;

    /// <summary>
    /// The instance scene singleton.
    /// </summary>
    public static CameraCharacter Instance {
        get;
        private set;
    }

    /// <summary>
    /// If Awake.
    /// </summary>
    public void Awake() {
        // The first camera to wake becomes Instance; later ones only log an error.
        if (Instance == null) {
            Instance = this;
        }
        else {
            Debug.LogError("Multiple Character Cameras in scene.");
        }
    }

    /// <summary>
    /// If Destroyed.
    /// </summary>
    public void OnDestroy() {
        // Only the registered camera clears Instance, so destroying a duplicate leaves the
        // singleton in place.
        if (Instance == this) {
            Instance = null;
        }
    }

    /// <summary>
    /// LateUpdate.
    /// </summary>
    public void LateUpdate() {
        // Wanted to do a Component.CopyOf but couldn't find one
        // so we copy stuff over manually. Glitchy with some things,
        // but we don't really control everything right now, so you
        // get to deal with what you get.
        CameraClearFlags oldFlags = this.camera.clearFlags;
        Color oldColor = this.camera.backgroundColor;
        float oldDepth = this.camera.depth;
        int oldCullingMask = this.camera.cullingMask;

        // Copy over important settings from the current game camera
        Camera gameCam = Camera.main;
        // When set, the live camera takes precedence over Camera.main.
        if (CameraManager.LiveCamera != null) {
            gameCam = CameraManager.LiveCamera;
        }
        // CopyFrom overwrites every camera setting. Clear flags, background, depth and culling
        // mask are therefore saved before it and restored after it, so those four stay as set on
        // this camera while everything else follows the game camera each frame.
        this.camera.CopyFrom(gameCam);

        // Restore some presets
        this.camera.clearFlags = oldFlags;
        this.camera.backgroundColor = oldColor;
        this.camera.depth = oldDepth;
        this.camera.cullingMask = oldCullingMask;
    }

    /// <summary>
    /// The ambient effect.
    /// </summary>
    public void OnPreRender() {
        // Ambient light is global render state. It is swapped in only for this camera's render and
        // restored in OnPostRender, so other cameras keep the scene ambient.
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
