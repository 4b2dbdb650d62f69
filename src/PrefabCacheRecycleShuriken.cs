using UnityEngine;

/// <summary>
/// Attach to an object with a ParticleSystem before it is instantiated with PrefabCache.
/// When activated, it will play the particle system.
/// Once the particle system is no longer alive, the object is recycled into the appropriate PrefabCache.
/// </summary>
[AddComponentMenu("Welvidex/Systems/Cache/Recycle Shuriken Particles")]
public class PrefabCacheRecycleShuriken : MonoBehaviour
{
    /// <summary>
    /// Runs each time the cache activates the object, so the effect replays on every reuse.
    /// </summary>
    void OnEnable()
    {
        if (particleSystem != null)
        {
            particleSystem.Play();
        }
    }

    void Update()
    {
        // IsAlive(true) includes child systems, so recycling waits for all of them; with no cache
        // the object is destroyed.
        if (particleSystem != null && !particleSystem.IsAlive(true))
        {
            PrefabCache.Recycle(gameObject);
        }
    }
}
