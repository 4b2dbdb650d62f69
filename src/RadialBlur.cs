/*
 * Image effect that blurs the camera image outward from a world-space point projected into the
 * viewport, tinted with BlurColor, while BlurStrength is positive. At zero strength it copies the
 * image through unchanged. RadialBlurPulse drives these fields each frame.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Rendering/Effects/RadialBlur")]
public class RadialBlur : MonoBehaviour
{
    Material PostEffectMaterial;
    public Shader PostEffectShader;

    public Vector3 BlurCenter = new Vector3(-5, 3, 0);
    public float BlurRadius = 0.25f;
    public float BlurStrength = 1.0f;
    public Color BlurColor = new Color(1.0f, 0.5f, 0.5f, 1.0f);

    public void Start()
    {
        // Strength starts at zero, so the blur stays off until something raises it.
        BlurStrength = 0.0f;
    }

    public void End()
    {
        DestroyImmediate(PostEffectMaterial);
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // The material is created lazily on the first render, from PostEffectShader.
        if (PostEffectMaterial == null)
        {
            // Instaniate new material if necesssary
            PostEffectMaterial = new Material(PostEffectShader);
        }

        if (PostEffectMaterial != null)
        {
            if (BlurStrength > 0.0f)
            {
                Vector3 viewportCenter = camera.WorldToViewportPoint(BlurCenter);

                PostEffectMaterial.SetVector("Center", viewportCenter);
                PostEffectMaterial.SetFloat("Radius", BlurRadius);
                PostEffectMaterial.SetFloat("Strength", BlurStrength);
                PostEffectMaterial.SetColor("Tint", BlurColor);
                // Real time since startup ignores timeScale, so this value keeps changing every
                // frame even while the game is paused.
                PostEffectMaterial.SetFloat("RandomOffset", Time.realtimeSinceStartup);

                Graphics.Blit(source, destination, PostEffectMaterial);
            }
            else
            {
                Graphics.Blit(source, destination);
            }
        }
    }
}
