using UnityEngine;

/// <summary>
/// Due to size constraints we're sending down multiple levels one after the other,
/// however the lightmap arrays get compacted after each assembly.
/// So depending on the level the object has different lightmap values.
/// This class gets around that by using cached values only on dynamic objects
/// that aren't part of the assembly.
/// </summary>
public class DynamicObjectLightmapGlue : MonoBehaviour 
{
    [System.Serializable]
    public class Entry
    {
        public GameObject Target;
        public Vector4 LightmapST;
        public Texture2D Lightmap;
        public Texture2D LightmapInd;
    }

    public Entry[] Entries;
    /// <summary>
    /// Keyword names come from the enum member names through ToString.
    /// </summary>
    private static string[] s_cachedKeywordsLumGrad = new string[]{ShaderLightmapMode.LM_LUMINANCE.ToString(), ShaderLightmapSource.LM_CACHED.ToString()};

	/// <summary>
	/// Reapplies each target's cached lightmaps and scale-offset every time this object is enabled.
	/// Entries or targets that are null are skipped. renderer.materials yields this renderer's own
	/// material instances, so shared materials keep their values.
	/// </summary>
	void OnEnable () 
    {
        foreach(Entry e in Entries)
        {
            if (e == null || e.Target == null)
            {
                continue;
            }
            Renderer renderer = e.Target.GetComponent<Renderer>();
            if (renderer != null)
            {
                Material[] mats = renderer.materials;
                foreach (Material m in mats)
                {
                    m.SetTexture("_CachedLightmap", e.Lightmap);
                    m.SetTexture("_CachedLightmapInd", e.LightmapInd);
                    m.SetVector("_CachedLightmapST", e.LightmapST);
                    // Replaces every keyword on the material with just the luminance and
                    // cached-source pair.
                    m.shaderKeywords = s_cachedKeywordsLumGrad;
                }
            }
        }
	}
}
