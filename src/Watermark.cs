using UnityEngine;

/// <summary>
/// A basic watermark.
/// </summary>
[AddComponentMenu("Welvidex/Menus/Watermark")]
public class Watermark : MonoBehaviour {
    /// <summary>
    /// Awake this instance.
    /// </summary>
    public void Awake() {
        // Checked only at Awake; later feature toggles do not show or hide the watermark.
        gameObject.SetActive(Configuration.IsEnabled(Configuration.Features.Watermark));
    }
}
