/*
 * Spawns pooled visual effects and plays sounds when a Health component reports damage or death.
 * Start subscribes to the chosen Health's damage and death events, and each event is run through
 * every configured filter. Each filter that accepts the event spawns its impact effects near the
 * hit and its exit effects on the far side of this object's collider. Awake pre-warms a pool for
 * every effect prefab, so pooled instances are initialized before the first hit.
 */
using System;
using UnityEngine;

[AddComponentMenu("Welvidex/Systems/Damage/Damage Effects")]
public class DamageEffects : MonoBehaviour
{
    public DamageFilter[] Filters;
    public Health HealthCompOverride;

    public enum DamageEffectFilter
    {
        Always,
        DamageOnly,
        DeathOnly,
        DamageType,
        HeadShotOnly,
    }

    [Serializable]
    public class DamageFilter
    {
        public float MinDamageAmount = 0.0f;
        /// <summary>
        /// The amount range is inclusive at both ends; if MaxDamageAmount is left at its default of
        /// zero, only events whose Amount is zero or less pass.
        /// </summary>
        public float MaxDamageAmount;

        public DamageEffectFilter Filter;
        public DamageInfo.DamageTypes DamageType;

        public bool RetainPrefabRotation;
        public bool KeepLocalPosition;
        /// <summary>
        /// Names an entry in a DamageTargets component on this object; null or empty keeps the
        /// computed hit position.
        /// </summary>
        public string PlaceAtDamageTarget;

        public GameObject[] ImpactEffects;
        public GameObject[] ExitEffects;
        public AudioSet ImpactSound;

        /// <summary>
        /// Rejects the event when Amount falls outside the range, then applies Filter: DeathOnly
        /// needs bDeath, DamageOnly needs it false, HeadShotOnly needs a head shot, and DamageType
        /// needs a matching type. Always accepts anything in range.
        /// </summary>
        public bool Valid(Health.DamageEventArgs e, bool bDeath)
        {
            if (e.Amount < MinDamageAmount ||
                e.Amount > MaxDamageAmount)
            {
                return false;
            }

            if (Filter == DamageEffectFilter.DeathOnly && !bDeath)
            {
                return false;
            }
            else if (Filter == DamageEffectFilter.DamageOnly && bDeath)
            {
                return false;
            }
            else if (Filter == DamageEffectFilter.HeadShotOnly && !e.HeadShot)
            {
                return false;
            }
            else if (Filter == DamageEffectFilter.DamageType && e.Damage.DamType != DamageType)
            {
                return false;
            }

            return true;
        }
    }

    private Health mHealth;

    private void Awake()
    {
        InitPools();
    }

    private void Start()
    {
        // HealthCompOverride lets these effects listen to a Health on another object. Without it
        // the Health on this GameObject is used, and with neither no events are ever handled.
        if (HealthCompOverride != null)
        {
            mHealth = HealthCompOverride;
        }
        else
        {
            mHealth = gameObject.GetComponent<Health>();
        }

        if (mHealth != null)
        {
            mHealth.DamageEvent += DamageEventHandler;
            mHealth.DeathEvent += DeathEventHandler;
        }
        else
        {
            Debug.LogWarning("Damage Effects didn't find a Health component.", this);
        }
    }

    private void DamageEventHandler(object sender, Health.DamageEventArgs e)
    {
        // A hit that will kill counts as a death for filtering, so DamageOnly filters skip it and
        // DeathOnly filters fire.
        PlayDamageFilters(e, e.WillKill);
    }

    private void DeathEventHandler(object sender, Health.DamageEventArgs e)
    {
        PlayDamageFilters(e, true);
    }

    private void PlayDamageFilters(Health.DamageEventArgs e, bool bDeath)
    {
        // Non-death events with zero or negative damage play nothing; deaths play regardless of
        // amount.
        if (this.Filters == null || this.Filters.Length <= 0 || (!bDeath && e.Damage.DamAmount <= 0))
        {
            return;
        }

        foreach (DamageFilter filter in this.Filters)
        {
            if (!filter.Valid(e, bDeath))
            {
                continue;
            }

            this.CreateHitEffects(filter, e);
            this.CreateExitHitEffects(filter, e);

            if (filter.ImpactSound != null)
            {
                filter.ImpactSound.Play(this.gameObject);
            }
        }
    }

    private void CreateHitEffects(DamageFilter c, Health.DamageEventArgs e)
    {
        Vector3 pos;
        Quaternion rot;

        CalculateHitTransform(e, out pos, out rot);

        foreach (GameObject prefab in c.ImpactEffects)
        {
            // RetainPrefabRotation keeps the prefab's authored rotation instead of facing back
            // toward the shot origin.
            Quaternion effectRotation = (c.RetainPrefabRotation) ? (prefab.transform.rotation) : (rot);

            Vector3 weaponEffectPosition = pos;
            if (c.PlaceAtDamageTarget != null && c.PlaceAtDamageTarget != string.Empty)
            {
                DamageTargets targets = this.GetComponent<DamageTargets>();
                if (targets != null)
                {
                    foreach (DamageTargets.TargetData t in targets.Targets)
                    {
                        if (t.TargetName == c.PlaceAtDamageTarget)
                        {
                            // The first target whose name matches wins, and the prefab's stored
                            // position acts as an offset from that target.
                            weaponEffectPosition = t.TargetBounds.transform.position + prefab.transform.position;
                            break;
                        }
                    }
                }
            }

            if (c.KeepLocalPosition)
            {
                weaponEffectPosition += prefab.transform.position;
            }

            DamageVFXPool.Spawn(prefab, weaponEffectPosition, effectRotation);
        }
    }

    private void CreateExitHitEffects(DamageFilter c, Health.DamageEventArgs e)
    {
        Vector3 pos;
        Quaternion rot;

        CalculateExitTransform(e, out pos, out rot);

        foreach (GameObject prefab in c.ExitEffects)
        {
            DamageVFXPool.Spawn(prefab, pos, rot);
        }
    }

    private void CalculateHitTransform(Health.DamageEventArgs e, out Vector3 pos, out Quaternion rot)
    {
        // Without an instigator, effects face along this object's negative forward; with one, they
        // face from the hit point toward the shot origin.
        Vector3 effectForward = -this.transform.forward;

        if (e.Instigator != null)
        {
            effectForward = e.Origin - e.Position;
        }

        // LookRotation needs a non-zero vector, so an origin equal to the hit point falls back to
        // identity.
        rot = Quaternion.identity;
        if (effectForward.sqrMagnitude > 0.0f)
        {
            rot = Quaternion.LookRotation(effectForward);
        }

        pos = e.Position;
        // The hit's y and z are kept but x is taken from this object, then the point moves 0.4
        // units toward the origin. E.g. hit (3,1,0), object x 0, origin (0,1,4): direction
        // (-0.6,0,0.8), result (-0.24,1,0.32).
        pos.x = transform.position.x;
        pos += effectForward.normalized * 0.4f;
    }

    private void CalculateExitTransform(Health.DamageEventArgs e, out Vector3 pos, out Quaternion rot)
    {
        Vector3 effectForward = -transform.forward;
        pos = e.Position;

        // The ray starts 2 units past the hit, on the side away from the origin, and points back
        // toward the origin. A hit on this object's own collider within those 2 units is the exit
        // surface, and the effect then faces along the shot's travel.
        if (e.Instigator != null && collider != null)
        {
            Vector3 shotDir = e.Origin - e.Position;
            float shotDirLen = shotDir.magnitude;
            if (shotDirLen > 0.0f)
            {
                shotDir /= shotDirLen;
            }
            else
            {
                // A zero-length direction falls back to forward so the ray still has a direction.
                shotDir = transform.forward;
            }

            Vector3 posOnRay = e.Position - shotDir * 2.0f;
            Ray r = new Ray(posOnRay, shotDir);
            RaycastHit testHit;
            if (collider.Raycast(r, out testHit, 2.0f))
            {
                effectForward = -shotDir;
                pos = testHit.point;
            }
        }

        rot = Quaternion.identity;
        if (effectForward.sqrMagnitude > 0.0f)
        {
            rot = Quaternion.LookRotation(effectForward);
        }

        // The final point is moved 0.1 units opposite the effect's facing direction.
        pos -= effectForward.normalized * 0.1f;
    }

    // GameObjects are created from a prefab. When they're instantiated they're not active, their components
    // don't get initialized, and their properties don't take on their desired state until much later.
    // This creates problems for damage effects starting the VFX because particle emitters will activate
    // as soon as they're initialized, rather than whenever the component is activated/enabled.  In addition
    // the Animation clips on game object hierarchies will start updating, causing a visual pop or animation
    // being out of sync when it's enabled/re-spawned.
    //
    // By instantiating the VFX objects ahead of time, we can ensure their components are initialized
    // long before we need them to be to avoid this.
    private void InitPools()
    {
        // Null filters, null arrays and null prefab entries are skipped; each remaining prefab
        // gets a pool.
        if (this.Filters != null)
        {
            for (int filterIndex = 0; filterIndex < this.Filters.Length; ++filterIndex)
            {
                DamageFilter filter = this.Filters[filterIndex];
                if (filter == null)
                {
                    continue;
                }

                if (filter.ImpactEffects != null)
                {
                    for (int effectIndex = 0; effectIndex < filter.ImpactEffects.Length; ++effectIndex)
                    {
                        GameObject template = filter.ImpactEffects[effectIndex];
                        if (template != null)
                        {
                            DamageVFXPool.InitPool(template);
                        }
                    }
                }

                if (filter.ExitEffects != null)
                {
                    for (int effectIndex = 0; effectIndex < filter.ExitEffects.Length; ++effectIndex)
                    {
                        GameObject template = filter.ExitEffects[effectIndex];
                        if (template != null)
                        {
                            DamageVFXPool.InitPool(template);
                        }
                    }
                }
            }
        }
    }
}
