/*
 * Builds a Material from a shader, either looked up by name or passed in directly. It returns null
 * and logs an error when the shader can't be found or isn't supported on this hardware, so callers
 * must check for null.
 */
using UnityEngine;

// ----------------------------------------------
// Utility functions that are useful for shaders
// ----------------------------------------------

public static class DMShaderUtil
{
    public static Material CreateShaderMaterial(string shaderName)
    {
        Shader s = Shader.Find(shaderName);
        if (s == null)
        {
            DMDebug.LogError("Cannot create Material for unknown shader: {0}", shaderName);
            return null;
        }

        return CreateShaderMaterial(s);
    }

    public static Material CreateShaderMaterial(Shader s)
    {
        if ((s == null) || (!s.isSupported))
        {
            DMDebug.LogError("Cannot create Material for null/unsupported shader: {0}", (s != null) ? s.name : "<null>");
            return null;
        }

        Material material = new Material(s);

        return material;
    }
}
