using UnityEngine;

/// <summary>
/// Used internally by PrefabCache to track an instance.
/// </summary>
public class PrefabCacheTracking : MonoBehaviour
{
    /// <summary>
    /// Set by the owning Cache when the instance is created; Recycle reads it to return the object.
    /// </summary>
    internal PrefabCache.Cache cache;
}
