using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attach this script to a GameObject in the first level that will be loaded to have a single global set of prefab instance caches that will stay poppulated throughout the entire game session.
/// This is useful for preloading commonly used prefabs (such as preloading a projectile's trail.)
/// </summary>
[AddComponentMenu("Welvidex/Systems/Cache/Prefab Cache")]
public class PrefabCache : MonoBehaviour
{
    [System.Serializable]
    public class PrefabGroup
    {
        /// <summary>
        /// These prefabs all share the same settings, for convenience.
        /// </summary>
        public GameObject[] Prefabs;

        /// <summary>
        /// The maximum overall number of instances that this prefab is allowed to allocate. If existing instances are still all in use, no new instances will be created until an existing instance is released.
        /// </summary>
        /// <remarks>This is enforced when instantiating a new object because without a size limit, potentially unlimited number of instances may be created with no way for the cache to know how many instances the application will really need when active.
        /// For instance, if a hundred projectiles quickly unload their magazines in a frame or two, and each projectile is approximately a second long,
        /// the cache would rapidly allocate a hundred instances and keep them around, despite the fact that only about ten instances would really have ever been needed.
        /// </remarks>
        public int Budget = 10;

        /// <summary>
        /// How many instances to proactively instantiate and recycle when this object is initially added to the scene. These will be destroyed on level complete.
        /// </summary>
        public int ReserveAtStartup = 0;

        /// <summary>
        /// Will proactively recyled older instances when there are less than this many free instances already available.
        /// </summary>
        /// <remarks>
        /// Example: PrefabCache.Recycle(obj) is called on a prefab instance that was instatiated using PrefadCacge.Instantiate(obj). setting this value to 5 means that the cache will proactively recycle the oldest in-use instance to as to always have at least 5 instances laying around that are immediately ready to use without instantiation.
        /// An example use case would be for projectiles burning out with a trail effect attached, the trail effect might switched back inactive mode, but remain in the scene so that the trail remains visible, but will use PrefabCache.Recycle() when it is time to recycle, and set this value to at least one.
        /// A trail effect can last a while so it has time to fade out, so it makes sense to proactively allow some frames to pass before the oldest instance is truly inactivated and added to the stack of available instances that PrefabCache.Instantiate will pull from the next time it is called.
        /// </remarks>
        public int RecycleWhenLessThan = 1;
    }

    /// <summary>
    /// One pool per prefab. FreeList calls these overrides to create, hand out, recycle and dispose
    /// instances, and receives the group's Budget.
    /// </summary>
    internal class Cache : FreeList<GameObject>
    {
        private PrefabCache cache;
        public GameObject prefab;
        public PrefabGroup group;

        public Cache(PrefabCache owner, PrefabGroup group, GameObject prefab) : base(group.Budget)
        {
            this.cache = owner;
            this.prefab = prefab;
            this.group = group;
            // Runs after the fields are set, because CreateInstance reads prefab and cache.
            Reserve(group.ReserveAtStartup);
        }

        protected override GameObject CreateInstance()
        {
            // New instances wait inactive under the cache object until handed out.
            GameObject result = (GameObject)Object.Instantiate(prefab);
            result.transform.parent = cache.transform;
            result.SetActive(false);

            // Reuses a tracking component already on the prefab. The link lets Recycle find this
            // pool from the instance alone.
            PrefabCacheTracking tracking = result.GetComponent<PrefabCacheTracking>();
            if (tracking == null)
            {
                tracking = result.AddComponent<PrefabCacheTracking>();
            }
            tracking.cache = this;

            return result;
        }

        protected override void ActivateInstance(GameObject instance)
        {
            // Unparented on hand-out so the instance no longer moves with, or is destroyed with,
            // the cache object.
            instance.transform.parent = null;
            instance.SetActive(true);
        }

        protected override bool RecycleInstance(GameObject instance)
        {
            // Equals(null) goes through Unity's overridden equality, so a destroyed instance
            // returns false and is left untouched.
            if(!instance.Equals(null))
            {
                instance.transform.parent = cache.transform;
                instance.SetActive(false);
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void DisposeInstance(GameObject instance)
        {
            GameObject.Destroy(instance);
        }
    }

    /// <summary>
    /// The groups defined for this cache.
    /// </summary>
    public PrefabGroup[] Groups;

    // cache of prefabs as keys. the map will not compare hashcodes of game objects because the GameObject equality has been overridden.
    private Dictionary<int, Cache> prefabMap;

    /// <summary>
    /// Set on quit so OnDestroy skips disposing instances while the application is shutting down.
    /// </summary>
    private bool bIsApplicationQuitting;
    /// <summary>
    /// Static, so the no-cache warning is logged only once.
    /// </summary>
    private static bool bWarnedAboutNoInstance = false;

    /// <summary>
    /// Uses the PrefabCache singleton's instance to instantiate a new cached instance. If there is no PrefabCache component in the scene, the prefab will be instantiated the normal way.
    /// </summary>
    /// <param name="prefab">A prefab instance to either clone normally or create from an existing cached instance. This prefab must have also been provided in the prefabs array that was provided to the nearest PrefabCache object.</param>
    /// <returns>A new GameObject that shares the same general properties as the provided prefab, but may come from an existing cached copy.</returns>
    /// <remarks>The GameObject will retain the same name as the provided prefab, minus any " (Clone)" that Object.Instantiate would normally append.</remarks>
    public static GameObject Instantiate(GameObject prefab)
    {
        if (prefab == null)
        {
            return null;
        }
        else if (globalInstance == null)
        {
            if (!bWarnedAboutNoInstance)
            {
                Debug.LogWarning("There is no PrefabCache component in the scene so objects will be instantiated on demand. This may have a performance impact on gameplay.");
                bWarnedAboutNoInstance = true;
            }
            return (GameObject)Object.Instantiate(prefab);
        }
        else
        {
            // Prefabs not listed in any group are instantiated normally and not pooled.
            return globalInstance.GetInstance(prefab, true);
        }
    }

    /// <summary>
    /// Uses the PrefabCache singleton's instance to instantiate a new cached instance. If there is no PrefabCache component in the scene, the prefab will be instantiated the normal way.
    /// </summary>
    /// <param name="prefab">A prefab instance to either clone normally or create from an existing cached instance. This prefab must have also been provided in the prefabs array that was provided to the nearest PrefabCache object.</param>
    /// <param name="position">The world position where the new object instance will be moved to.</param>
    /// <param name="rotation">The rotation that the new object instance will be rotated to.</param>
    /// <returns>A new GameObject that shares the same general properties as the provided prefab, but may come from an existing cached copy.</returns>
    /// <remarks>The GameObject will retain the same name as the provided prefab, minus any " (Clone)" that Object.Instantiate would normally append.</remarks>
    public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject inst = Instantiate(prefab);
        if(inst != null)
        {
            inst.transform.position = position;
            inst.transform.rotation = rotation;
        }
        return inst;
    }

    /// <summary>
    /// Uses the PrefabCache singleton's instance to recycle a prefab instance that has been tracked by a cache. 
    /// </summary>
    /// <param name="instance">A game object that has been instantiated using PrefabCache.Instantiate()</param>
    /// <returns>True if the object was actually found by a cache and the value of the cache's RecycleInstance() call.</returns>
    /// <remarks>If there is no PrefabCache component in the scene, the object will be destroyed the normal way.</remarks>
    public static bool Recycle(GameObject instance)
    {
        if (instance == null)
        {
            return false;
        }
        else if(globalInstance == null)
        {
            // Without a cache the object is destroyed and false returned, the same as for an
            // untracked object.
            GameObject.Destroy(instance);
            return false;
        }
        else
        {
            return globalInstance.RecycleInstance(instance);
        }
    }

    /// <summary>
    /// Initializes the static reference and initialized the dictionary of caches.
    /// </summary>
    public void Awake()
    {
        // A second PrefabCache logs a warning and builds no caches.
        if(globalInstance != null)
        {
            DMDebug.LogWarning("There is more than one PrefabCache component in the scene. Cache object {0} will be ignored.", gameObject.name);
            return;
        }
        globalInstance = this;
        InitCache();
    }

    public void OnDestroy()
    {
        if (globalInstance == this)
        {
            globalInstance = null;
        }
        if (!bIsApplicationQuitting)
        {
            ResetCache();
        }
    }

    public void OnApplicationQuit()
    {
        bIsApplicationQuitting = true;        
    }

    private void InitCache()
    {
        prefabMap = new Dictionary<int, Cache>();
        // A prefab listed in more than one group keeps the cache of the last group listed.
        foreach (var group in Groups)
        {
            InitGroup(group);
        }
    }

    private void ResetCache()
    {
        if (prefabMap != null)
        {
            foreach (var cache in prefabMap.Values)
            {
                cache.Dispose();
            }
            prefabMap.Clear();
            prefabMap = null;
        }
    }

    private void InitGroup(PrefabGroup group)
    {
        foreach (var prefab in group.Prefabs)
        {
            Cache cache = new Cache(this, group, prefab);
            // Keyed by instance ID, so callers must pass the prefab asset itself; a scene instance
            // of it has another ID and misses the cache.
            prefabMap[prefab.GetInstanceID()] = cache;
        }
    }

    /// <summary>
    /// Unknown prefabs are plainly instantiated when bInstantiate is true and throw when it is
    /// false.
    /// </summary>
    private GameObject GetInstance(GameObject prefab, bool bInstantiate)
    {
        Cache cache;
        // if the prefab is in the cache, return an instance of the cache
        if (!prefabMap.TryGetValue(prefab.GetInstanceID(), out cache))
        {
            if (!bInstantiate)
            {
                throw new System.ArgumentException("prefab", "Prefab is not in the list of objects cached by this cache");
            }

            // otherwise, just instantiate the prefab
            return (GameObject)Object.Instantiate(prefab);
        }

        // gotta recycle even if theres an item available on each cache instance, as we don't
        // want them building up forever and being explicitly recycled at some unknown prior time.
        // this forces us to constantly cycle instances to stay under the recycle limit
        while (cache.FreeItems < cache.group.RecycleWhenLessThan + 1)
        {
            cache.RecycleOldest();
        }

        GameObject result = cache.Get();
        return result;
    }

    private bool RecycleInstance(GameObject instance)
    {
        // Untracked objects are destroyed and report false.
        var tracker = instance.GetComponent<PrefabCacheTracking>();
        if (tracker == null)
        {
            // just destroy it if its not tracked
            GameObject.Destroy(instance);
            return false;
        }
        // Each tracker points at its own pool, so no prefab lookup is needed.
        return tracker.cache.Recycle(instance);
    }

    private static PrefabCache globalInstance = null;
}
