using UnityEngine;

/// <summary>
/// Pool for visual effect objects that will be removed after a certain age
/// </summary>
public class DamageVFXPool : VFXPool
{
    public const string PoolName = "DamageVFX";
    public const int DefaultPreload = 2;
    public const int DefaultCull = 2;

    /// <summary>
    /// When the prefab carries ParticleSystemProperties, the pool is built from its PrefabRef,
    /// matching the substitution Spawn makes.
    /// </summary>
    public static void InitPool(GameObject prefab, int preloadAmount, int cullAbove)
    {
        ParticleSystemProperties psp = prefab.GetComponent<ParticleSystemProperties>();
        if (psp != null)
        {
            InitPool(PoolName, psp.PropertyData.PrefabRef, preloadAmount, cullAbove, PoolLimitType.FIFOLimit);
        }
        else
        {
            InitPool(PoolName, prefab, preloadAmount, cullAbove, PoolLimitType.FIFOLimit);
        }
    }

    public static void InitPool(GameObject prefab)
    {
        if (prefab != null)
        {
            InitPool(prefab, DefaultPreload, DefaultCull);
        }
    }

    /// <summary>
    /// With ParticleSystemProperties the pooled PrefabRef is spawned and the properties are then
    /// applied to that instance. A missing PrefabRef falls back to the given prefab.
    /// </summary>
    public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject actualPrefab = prefab;
        ParticleSystemProperties psp = prefab.GetComponent<ParticleSystemProperties>();
        if (psp != null)
        {
            if (psp.PropertyData.PrefabRef == null)
            {
                Debug.LogWarning("[DamageVFXPool] Missing PrefabRef on ParticleSystemProperties: " + psp.name);
            }
            else
            {
                actualPrefab = psp.PropertyData.PrefabRef;
            }
        }

        GameObject retVal = Spawn(PoolName, actualPrefab, position, rotation);

        if (psp != null && psp.PropertyData.PrefabRef != null)
        {
            psp.ApplyToGameObject(retVal);
        }

        // IF we have particle emitters, assume they'll play indefinitely. This can be overriden by adding one
        // of these components by hand (like for X seconds to ensure the discovery or for a few extra seconds)
        if (retVal.GetComponent<ParticleEmitter>() == null && retVal.GetComponent<ParticleSystem>() == null)
        {
            DamageVFXPoolDespawn despawn = retVal.GetComponent<DamageVFXPoolDespawn>();
            if (despawn == null)
            {
                despawn = retVal.AddComponent<DamageVFXPoolDespawn>();

            }

            despawn.Pool = DamageVFXPool.GetPool();
            despawn.Init();
        }

        return retVal;
    }

    /// <summary>
    /// A DamageVFXPoolTracker will track another object's position, making it follow the object around
    /// </summary>
    public static void Track(GameObject vfx, Transform target, Vector3 posOffset, Quaternion rotOffset)
    {
        DamageVFXPoolTracker tag = vfx.GetComponent<DamageVFXPoolTracker>();
        if (tag == null)
        {
            tag = vfx.AddComponent<DamageVFXPoolTracker>();
        }

        // The pool lets the tracker despawn the effect once its target is gone.
        tag.Pool = DamageVFXPool.GetPool();
        tag.Track(target, posOffset, rotOffset);
    }

    /// <summary>
    /// new hides the VFXPool members, so calls made through this class always use the "DamageVFX"
    /// pool.
    /// </summary>
    public new static void Despawn(GameObject obj)
    {
        VFXPool.Despawn(PoolName, obj);
    }

    public new static SpawnPool GetPool()
    {
        return VFXPool.GetPool(PoolName);
    }
}
