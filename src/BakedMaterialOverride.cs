/*
 * Gives a baked mesh's renderer its own material copy with a cached lightmap and, when the parent
 * has a MaterialSnapshot, that snapshot's settings. SetLightmapData and OnEnable both go through
 * applyOverrides, which clones at most once. OnDisable calls clearOverrides, which puts the shared
 * material back and destroys the copy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BakedMaterialOverride : MonoBehaviour
{
    [SerializeField] 
    private Texture2D       m_lightmap_LUM;
    [SerializeField] 
    private Texture2D       m_lightmap_GRAD;
    [SerializeField] 
    private Vector4         m_lightmapTileOffset;

    /// <summary>
    /// Non-null only between the first applyOverrides that finds something to apply and the next
    /// clearOverrides, so it also marks whether a copy exists.
    /// </summary>
    private Material        m_clonedMaterial;
    private Material        m_originalMaterial;

    /// <summary>
    /// Assigning this array replaces the copy's whole keyword list.
    /// </summary>
    private static string[] s_cachedKeywords = new string[] { ShaderLightmapMode.LM_LUMINANCE.ToString(), ShaderLightmapSource.LM_CACHED.ToString() };

    public void SetLightmapData(Texture2D lightmapLUM, Texture2D lightmapGRAD, Vector4 lightmapTileOffset)
    {
        m_lightmap_LUM      = lightmapLUM;
        m_lightmap_GRAD     = lightmapGRAD;
        m_lightmapTileOffset = lightmapTileOffset;
        this.applyOverrides();
    }

    public void OnEnable()
    {
        // Assume never more than 1 material on object
        Renderer r = this.gameObject.renderer;
        if (r.sharedMaterials.Length != 1)
        {
            DMDebug.LogWarning("Baked mesh has > 1 material! Lightmap/Lighting override will not work!");
        }

        this.applyOverrides();
    }

    public void OnDisable()
    {
        this.clearOverrides();
    }

    private void clearOverrides()
    {
        // Restore the origin material
        if (null != m_clonedMaterial)
        {
            Renderer r = this.gameObject.renderer;
            r.sharedMaterial = m_originalMaterial;
            // DestroyImmediate also works in edit mode, where this component runs.
            DestroyImmediate(m_clonedMaterial);
            m_clonedMaterial = null;
        }
    }

    private void applyOverrides()
    {
        MaterialSnapshot snapshot = this.gameObject.transform.parent.GetComponent<MaterialSnapshot>();

        if (null != snapshot || null != m_lightmap_LUM)
        {
            if (null == m_clonedMaterial)
            {
                // Reading renderer.material makes Unity clone the shared material onto this
                // renderer, so the shared one is kept first for clearOverrides to restore. Later
                // reads return that same clone.
                m_originalMaterial = this.renderer.sharedMaterial;
                m_clonedMaterial = this.renderer.material;
            }

            if (null != snapshot)
            {
                snapshot.UpdateMaterial(this.renderer.material);
            }

            if (null != m_lightmap_LUM)
            {
                this.renderer.material.SetTexture("_CachedLightmap", m_lightmap_LUM);
                this.renderer.material.SetTexture("_CachedLightmapInd", m_lightmap_GRAD);
                this.renderer.material.SetVector("_CachedLightmapST", m_lightmapTileOffset);
                this.renderer.material.shaderKeywords = s_cachedKeywords;
            }
        }
    }
}
