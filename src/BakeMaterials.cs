/*
 * Stores atlas and mesh-partition settings for a bake step in a serializable nested Config, so
 * Unity shows and saves them in the inspector. The component itself runs no code.
 */
using UnityEngine;

/**
* The component which should only be on the root prefab object.
**/
[AddComponentMenu("Welvidex/Systems/Level Bake/Bake Materials")]
public class BakeMaterials : MonoBehaviour
{
    [System.Serializable]
    public class Config
    {
        public Shader AtlasShader = null;
        public int AtlasCount = -1;
        public int MaxAtlasSize = 1024;
        public int TargetAtlasTextureSize = 256;
        public float AtlasScale = 0.5f;
        public int AtlasPadding = 2;
        public Vector3 MeshPartitionSize = new Vector3(10.0f, 10.0f, 20.0f);
        public bool SetUVPackMargin = true;
        public float UVPackMargin = 4.0f;
    }
    public Config BakeConfig = new Config();
}
