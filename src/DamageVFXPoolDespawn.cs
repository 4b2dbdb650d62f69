/*
 * Returns a spawned effect once its particles have finished, or after a time cap. Init gathers the
 * particle systems and legacy emitters under the object and restarts a coroutine that polls them
 * every half second; when none is alive, or MaxDespawnTime has passed, the object goes back to
 * Pool, or is destroyed if no pool is set.
 */
using UnityEngine;
using System.Collections;

public class DamageVFXPoolDespawn : MonoBehaviour
{
    private ParticleSystem[] mParticleSystems;
    private ParticleEmitter[] mParticleEmitters;

    public float MaxDespawnTime = 20.0f;

    public SpawnPool Pool { get; set; }

    public void Init()
    {
        mParticleSystems = GetComponentsInChildren<ParticleSystem>();
        mParticleEmitters = GetComponentsInChildren<ParticleEmitter>();

        // Stopping by name first keeps a single poll running when a reused object gets Init again,
        // and restarts its timer.
        StopCoroutine("WaitForDespawn");
        StartCoroutine("WaitForDespawn");
    }

    IEnumerator WaitForDespawn()
    {
        bool active = true;
        float startTime = Time.time;
        while (active)
        {
            yield return new WaitForSeconds(0.5f);

            // Checks land on half-second steps, so with the default 20 a still-playing effect is
            // returned at about 20.5 seconds.
            if (Time.time - startTime > MaxDespawnTime)
                break;

            active = false;
            foreach (var ps in mParticleSystems)
            {
                if (ps.IsAlive())
                {
                    active = true;
                    break;
                }
            }

            // Emitters are polled only when no particle system is alive.
            if (!active)
            {
                foreach (var pe in mParticleEmitters)
                {
                    if (pe.particleCount > 0)
                    {
                        active = true;
                        break;
                    }
                }
            }
        }

        // done, deactivate us
        if (Pool != null)
        {
            Pool.Despawn(transform);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
