using UnityEngine;


/// <summary>
/// Record of metadata for a baked set of resources including materials, meshes, and lightmaps
/// </summary>
public class BakedAssemblyResources : ScriptableObject
{

    /// <summary>
    /// Current bake version.  Differing bake versions will force bake to occur so
    /// old format bakes will be automatically updated.
    /// </summary>
    public static int CurrentVersion = 4;

    // Version of the bake that produced these resources.
    public int BakeVersion;

    // Time of the last bake for this assembly.

    public double LastBakeTime;
    
    // Time of the last bake of the procedural level
    public double LastLevelUpdateTime;

    // Total size of all the art in this assembly, meshes and textures combined.
    public int AllMemory;
    
    // Total size of all the mesh in this assembly.
    public int AllMeshMemory;

    // Total size of the art in the assembly, does not include meshes.
    public int AllTextureMemory;
    
    // Size of all the meshes that were combined in the last bake.
    public int BakeMeshMemory;
    
    // Size of lightmaps in the last bake.
    public int LightmapMemory;
        
    // Percentage of space in all the lightmaps that was used for meshes.
    public float LightmapPercentUsed;
    
    // List of all the lightmaps in this bake
    public string[] Lightmaps;
    
    // List of all the materials in this bake
    public string[] Materials;
    
    // List of all the meshes in this bake
    public string[] Meshes;
}
