using UnityEngine;

/// <summary>
/// Tightly binds our shaders and helper to our rendering.
/// </summary>
[AddComponentMenu("Welvidex/Rendering/Character Shadow Projector")]
public class CharacterShadow : MonoBehaviour
{
	/// <summary>
	/// Target rendering and projection bounds.
	/// </summary>
	public GameObject               Target;
    public bool                     RenderAllChildren;
    public bool                     GameplayCritical;

	/// <summary>
	/// Near and far casting distances, beyond which we should fade.
	/// </summary>
	public float					NearCastingDistance     = -0.05f;
	public float					FarCastingDistance      = 3.0f;
	
	/// <summary>
	/// Texture size and sample count, which control fidelity and
	/// performance within the shader itself.
	/// </summary>
	public int						TextureSize             = 256;
	
	/// <summary>
	/// Scale our bounds out or in to accommodate fuzzy silhouettes.
	/// </summary>
    [Range(0.2f, 1.1f)]
	public float					BoundsScale             = 1.0f;

	/// <summary>
	/// Percent fade range from camera near or camera far.
	/// </summary>
	[Range(0.01f, 0.9f)]
	public float					FadeOutLen              = 0.3f;
	/// <summary>
	/// Fade lengths are fractions of the camera range. The fade-out may cover up to 0.9 of it and
	/// the fade-in up to 0.5.
	/// </summary>
	[Range(0.01f, 0.5f)]
	public float					FadeInLen               = 0.1f;

	/// <summary>
	/// Blur spread controls the penumbra.
	/// </summary>
	[Range(0.5f, 2.5f)]
	public float					BlurSpread              = 1.5f;


	/// <summary>
	/// Color of the shadow.
	/// </summary>
	public Color					ShadowColor             = new Color(0, 0, 0, 0);

    /// <summary>
    /// Force-casters children will apply an offset matrix to all of their shadow casting
    /// </summary>
    public Vector3                  CasterOffset = new Vector3(0.75f, 2.8f, -0.1f);

    /// <summary>
    /// Blur the target shadow.
    /// </summary>
    public bool						Blur                    = false;
	
	/// <summary>
	/// Select our shaders.
	/// </summary>
    public Shader					ShadowShader;

	/// <summary>
	/// Public so CharacterShadowHelper can call it. Unity sends OnPreCull and OnPostRender only to
	/// components on a camera's GameObject.
	/// </summary>
	public void OnPreCull()
    { /* Empty */ }

	public void OnPostRender()
    { /* Empty */ }
}


/// <summary>
/// Shadows don't extend beyond camera near and far.  So to ensure that
/// we create all target textures, we have to associate a GameObject in
/// linear order with the project behavior so we can set it active/inactive
/// on request.
/// 
/// Besides, it is an easy way to sort to know when to call our OnPreRender
/// and OnPostRender functions.
/// </summary>
public class CharacterShadowHelper : MonoBehaviour
{
	/// <summary>
	/// Must be assigned, because both forwarding calls use it without a null check.
	/// </summary>
	public CharacterShadow characterShadow;

    /// <summary>
    /// This helper has to sit on a camera to receive these callbacks, which it then hands on to the
    /// shadow.
    /// </summary>
    private void OnPreCull()
    {
        characterShadow.OnPreCull();
    }

    private void OnPostRender()
    {
        characterShadow.OnPostRender();
    }
}


/// <summary>
/// GPU:Pool of shadow targets to allocate each one instead of finding every single one within the scene. 
/// Set a fixed Max. Triggered into the camera lists only when necessary. Only set active when rendering.
/// </summary>
public class CharacterShadowPool : MonoBehaviour
{
    // Maximum number of targets allowed to be rendered at any one time
    public const int    MAX_SHADOW_TARGETS = 8;

    /// <summary>
    /// The setter is private, so only this class assigns the shared instance.
    /// </summary>
    public static CharacterShadowPool   Instance { get; private set; }
}
