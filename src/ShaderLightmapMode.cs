/// <summary>
/// How a baked lightmap is read by the level shaders; the names are the shader keywords.
/// </summary>
public enum ShaderLightmapMode
{
	LM_LUMINANCE,
	LM_RGB
}
