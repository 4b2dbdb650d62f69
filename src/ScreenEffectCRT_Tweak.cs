using UnityEngine;

/// <summary>
/// Full-screen CRT pass. The public fields are read on every Draw, so changes made at runtime show
/// on the next frame.
/// </summary>
internal class ScreenEffectCRT_Tweak : ScreenEffect
{
    // Scanlines texture
    public Texture2D ScanlinesTexture;
    
    // Screen color
    public Color ScreenColor = Color.white;

	// Size of scanlines
	public float ScanlinesSize = 80.0f;

	// Progress of scanlines efect (no effect at all -> gig overexposure)
	public float ScanlinesLerp = 0.5f;

	// Saturation of final image
	public float Saturation = 0.5f;

	// Curvature of final image (distortion amount)
	public float Curvature = 1.0f;

	// Amount of grayscale in the final image (If Saturation > 0)
	public float GrayOverexp = 1.2f;

    // Blit material
    private Material m_blitMat = null;


    /* PUBLIC FUNCTIONS */

    public override bool Create()
    {
        m_blitMat = DMShaderUtil.CreateShaderMaterial("Hidden/Blit CRT Tweak");

        // Returning false reports that no material was returned for the shader.
        return (m_blitMat != null);
    }

    public override void Destroy()
    {
        DestroyImmediate(m_blitMat);
    }

    public override bool ReplacesDestination()
    {
        // Draw writes the destination itself through Blit.
        return true;
    }

    public override void Draw(Camera postCamera, RenderTexture source, RenderTexture destination)
    {
        // Shader effect params
        m_blitMat.SetVector("_Color", ScreenColor);
        // These property names must match the ones declared by the "Hidden/Blit CRT Tweak" shader.
        m_blitMat.SetTexture("_Scanlines", ScanlinesTexture);
        m_blitMat.SetFloat("_ScanlinesSize", ScanlinesSize);
        m_blitMat.SetFloat("_ScanlinesLerp", ScanlinesLerp);
        m_blitMat.SetFloat("_Saturation", Saturation);
        m_blitMat.SetFloat("_Curvature", Curvature);
        m_blitMat.SetFloat("_GrayOverexp", GrayOverexp);

        
        // Draw the screen effect to the destination render texture
        Graphics.Blit(source, destination, m_blitMat);
    }
}
