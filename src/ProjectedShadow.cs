using UnityEngine;

/// <summary>
/// Tightly binds our shaders and helper to our rendering.
/// </summary>
[AddComponentMenu("Welvidex/Rendering/Projected Shadow")]
public class ProjectedShadow : MonoBehaviour
{
    public enum ProjectionType
    { 
        /// <summary>
        /// The only member, so Projection defaults to Orthographic.
        /// </summary>
        Orthographic,
    }

    public ProjectionType   Projection;

    //Used with Perspective/FullyCustom. Defines a 0-Planar, 1-Tetrahedral, 2-Tetrahedral from ShadowSource.
    [Range(0.0f, 2.0f)]
    public float            FakePerspective;


    /// <summary>
    /// Orthographic size of the projection view.
    /// </summary>
    [Range(0.1f, 10.0f)]
    public float                OrthoSize           = 1.0f;

    /// <summary>
    /// Dynamically created until PerspectiveFOV is utilized.
    /// </summary>
	[Range(10.0f, 120.0f), HideInInspector]
    public float                PerspectiveFOV      = 30.0f;

	/// <summary>
	/// Configures near and far projection bias and size.
	/// </summary>
	[Range(0.01f, 50.0f)]
    public float                NearPlane           = 0.2f;
	/// <summary>
	/// The near and far ranges overlap (near up to 50, far from 1). FarPlane staying beyond
	/// NearPlane depends on the values set.
	/// </summary>
	[Range( 1.00f, 51.0f)]
    public float                FarPlane            = 7.0f;

    /// <summary>
    /// Has no Range attribute, so the Inspector accepts any value.
    /// </summary>
    public float                ShadowNear          = 1.0f;

	/// <summary>
	/// Locked to power of 2 to speed generation.
	/// </summary>
	public int                  TextureSize         = 256;


	/// <summary>
	/// Same ranges and defaults as the fade settings on CharacterShadow.
	/// </summary>
	[Range(0.01f, 0.9f)]
	public float					FadeOutLen = 0.3f;
	[Range(0.01f, 0.5f)]
	public float					FadeInLen = 0.1f;

    /// <summary>
    /// If within this margin away from a ground mesh surface, the shadow will lock to that surface rather than fading.
    /// </summary>
    [Range(0.0f, 2.0f)]
    public float                    CollisionMargin = 0.33f;


    /// <summary>
    /// Blur spread controls the penumbra.
    /// </summary>
    [Range(0.5f, 2.5f)]
    public float                    BlurSpread = 1.5f;

    /// <summary>
    /// Color of the shadow.
    /// </summary>
    public Color                    ShadowColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);

    /// <summary>
    /// Use a cookie for the shape of the shadow instead of the model.
    /// </summary>
    public Texture2D                ShadowCookie;

    /// <summary>
    /// Blur the target shadow.
    /// </summary>
    public bool                     Blur         = false;
    
    /// <summary>
    /// Select our shaders.
    /// </summary>
    public Shader                   ShadowShader;
}
