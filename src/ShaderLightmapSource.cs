/// <summary>
/// Where the level shaders take the lightmap from; the names are the shader keywords.
/// </summary>
public enum ShaderLightmapSource
{
	LM_CACHED,
	LM_UNITY
}
