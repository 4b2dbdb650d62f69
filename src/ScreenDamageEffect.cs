/*
 * Flashes a full-screen colored overlay when damage is reported. The static OnDamageEvent records
 * the time on the registered instance, and each LateUpdate fades this renderer's alpha from 1 to 0
 * over EffectDuration, hiding it when fully transparent. It also sizes and centers the object to
 * cover TargetCamera's view at ViewportDepth.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Rendering/Effects/Screen Damage Effect")]
public class ScreenDamageEffect : MonoBehaviour
{
    public static ScreenDamageEffect Instance { get; private set; }

    public Camera TargetCamera;
    public float ViewportDepth = 1.0f;

    public Color EffectColor = new Color(1.0f, 0.0f, 0.0f, 0.5f);
    public float EffectDuration = 0.25f;

    /// <summary>
    /// Starts far in the past, so no flash shows at startup.
    /// </summary>
    private float mLastDamageTime = -100.0f;

    public static void OnDamageEvent(Health.DamageEventArgs damageEvent)
    {
        if (Instance != null)
        {
            Instance.mLastDamageTime = Time.time;
        }
    }

    // Use this for initialization
    public void Start()
    {
        // Primitive singleton implementation
        if (Instance == null)
        {
            // Only the first instance registers; later ones never receive damage times from
            // OnDamageEvent.
            Instance = this;
        }
        else
        {
            Debug.LogError("ScreenDamageEffect: Multiple instances in level.");
            return;
        }

        DMDebug.ValidateObject(TargetCamera, "ScreenDamageEffect: Missing TargetCamera.");
    }

    public void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // Update is called once per frame
    public void LateUpdate()
    {
        float age = Time.time - mLastDamageTime;

        Color col = new Color(0, 0, 0, 0);

        if (EffectDuration > 0 && age <= EffectDuration)
        {
            // E.g. with the default 0.25 s duration, 0.1 s after a hit the alpha is 0.6;
            // EffectColor's own alpha is replaced.
            float relAlpha = 1.0f - age / EffectDuration;

            col = EffectColor;
            col.a = Mathf.Clamp(relAlpha, 0.0f, 1.0f);
        }

        if (renderer != null && renderer.material != null)
        {
            renderer.material.color = col;
            renderer.enabled = (col.a != 0.0f);
        }

        if (TargetCamera != null)
        {
            Vector3 bottomLeft = TargetCamera.ViewportToWorldPoint(new Vector3(0, 0, ViewportDepth));
            Vector3 topRight = TargetCamera.ViewportToWorldPoint(new Vector3(1, 1, ViewportDepth));
            // The span between the viewport corners at this depth is the world-space size of the
            // visible area, and the object is centered at its midpoint.
            Vector3 scale = topRight - bottomLeft;

            transform.position = bottomLeft + scale / 2;
            transform.localScale = scale;
        }
    }
}
