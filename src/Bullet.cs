using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A rudimentary bullet. Several virtual methods are present so that more complex behaviors can derive from this class.
/// </summary>
[AddComponentMenu("Welvidex/Object/Projectiles/Bullet")]
public class Bullet : MonoBehaviour
{
    public Vector3          InitialDirection = Vector3.right;
    public float            InitialSpeed = 5f;
    /// <summary>
    /// MaxAge as captured in Start. OnDespawned restores it because Detonate(delay) overwrites
    /// MaxAge.
    /// </summary>
    private float           mInitialMaxAge = 0f;
    public float            MaxAge = 3f;
    public bool             DieOnImpact = true;
    public bool             DieOnImpactHealth = true;
    public DamageInfo[]     Damage;                 // The damage this bullet does
    public DamageInfo[]     DamageOnThrowback;      // The damage this bullet does to enemies
    public GameObject[]     DeathEffects;			// Prefab visual effects spawned when the bullet is destroyed.
    public AudioSet         DeathSound;
    public AudioSet         CollideSound;
    public AudioSet         DetonateWarnSound;
    public AudioSet         LaunchSound;
    public float            InitialPitchAdjustmentMin;
    public float            InitialPitchAdjustmentMax;
    public int              OnlyHitTeam = -1;       // If > -1 only characters that match the team will take damage

    public float            DroppedDetonateDelay = 1f; //The amount of time after being dropped that a the grenade explodes. 

    public float            TimeAfterLandingToDetonate = -1;   // If > 0, bomb will detonate after being on the ground for this amount of time.
    public float            InteractWindowSize = 0.15f;	       // This is the percentage of time after landing that the user can press the interact button to detonate the explosive.
    public float            InteractWindowMinimum = 0.35f;	   // Because we don't want to spamm the user. We want to them to think about when they are pressing this button
    public float            InteractWindowMaximum = 0.75f;	   // In this example, this prevents the big "clap" happening before the user even throws the gadget
    //   |----|--------....|     ASSUME THIS IS THE APPLICATION LENGTH
    //   0   0.35 0.15 .50  1    Clap will happen at the 0.35 - 0.50 window.
    
    private Vector3         mOrigin;
    public GameObject       Instigator { get; set; }
    public Gun              SourceGun { get; set; }

    /// <summary>
    /// The assembly where the projectile was launched from.
    /// </summary>
    public AssemblyActivationTracker FiredInAssembly { get; set; }

    //
    //	numeric modifiers
    //  (Add future modifiers here..)
    private float			mDamageModifier;		            //damage
    public float            DamageModifier
    {
        get { return mDamageModifier; }
        set { mDamageModifier = value; }
    }

    private bool            mWasThrownBack;                     //thrown it back
    public bool             WasThrownBack
    {
        get { return mWasThrownBack; }
        set { mWasThrownBack = value; }
    }
    //
    //
    //	velocity computed earlier and kept to remember contact normal
    private Vector3 mVelocity;

    /// <summary>
    /// Set for effect partners. RaycastMove still moves the bullet but checks no hits.
    /// </summary>
    private bool mSkipRaycasting = false;

	/// <summary>
	/// The elapsed time since this bullet first started.
	/// </summary>
	private float mAge = 0f;

	/// <summary>
	/// The effect partner for this object. Used for two part projectiles such as a jammer ball.
	/// </summary>
	private Bullet mEffectPartner;

    private Vector3 mThrowTarget;
    private bool mCollisionDisabledUntilNearThrowTarget = false;

    /// <summary>
    /// The colliders which we don't care about colliding with.
    /// </summary>
    private List<Collider> mIgnoreColliders = new List<Collider>(2);

    /// <summary>
    /// The collision bounds that the projectile ignores.
    /// </summary>
    private List<DMBounds> mIgnoreCollisionBounds = new List<DMBounds>(1);

    /// <summary>
    /// Gets whether the collider/rigidbody is active.
    /// </summary>
    protected bool IsPhysicalCollisionEnabled
    {
        get
        {
            // Zero means enabled. Each DisablePhysicalCollisions needs a matching
            // EnablePhysicalCollisions.
            return this.mPhysicalCollisionDisabledCount == 0;
        }
    }

    private int mPhysicalCollisionDisabledCount = 0;

    public float DetonateTimerPercent
    {
        // Zero until the first collision. A first collision may call Detonate(delay), which resets
        // mAge, so this becomes the share of the landing delay elapsed: 0.5 s of a 2 s delay gives
        // 0.25. With the default -1 the ratio is negative and clamps to 0.
        get { return this.mCollisionCount > 0 ? Mathf.Clamp01(mAge / TimeAfterLandingToDetonate) : 0f; }
    }

    public float InteractWindowLower { get; set; }
    public float InteractWindowUpper { get; set; }

    public void Start()
    {
        // Captured before any Detonate(delay) call can change MaxAge.
        this.mInitialMaxAge = MaxAge;
        // Pooled bullets are initialized in OnSpawned; only bullets created outside the pool
        // initialize here.
        if (!this.mIsSpawned)
        {
            this.Initialize();
        }
    }

    /// <summary>
    /// Resets all per-shot state so a bullet reused from the pool starts like a new one.
    /// </summary>
    public virtual void Initialize()
    {
        this.mAge = 0;
        this.mCollisionDisabledUntilNearThrowTarget = false;
        this.mCollisionCount = 0;
        this.mPhysicalCollisionDisabledCount = 0;
        this.mPlayedWarnSound = null;
        this.mPlayedLaunchSound = null;
        this.mSkipRaycasting = false;
        this.WasThrownBack = false;
        this.mOrigin = this.transform.position;
        if (!this.mHasCachedComponents)
        {
            // Done once per object, so the Health death handler is never subscribed twice across
            // pool reuses.
            this.CacheComponents();
        }

        // Must follow CacheComponents, which finds the rigidbody this writes to. Direction is the
        // transform's forward axis.
        this.InitVelocity(this.transform.forward, InitialSpeed);
        this.DamageModifier = 1f;

        if (this.TimeAfterLandingToDetonate > 0)
        {
            // Randomly choose a start position in the overall app window.
            this.InteractWindowLower = UnityEngine.Random.Range(this.InteractWindowMinimum, this.InteractWindowMaximum - this.InteractWindowSize);
            // Upper never passes the maximum: with minimum 0.35, maximum 0.75 and size 0.15, lower
            // falls in 0.35–0.60 and upper in 0.50–0.75.
            this.InteractWindowUpper = this.InteractWindowLower + this.InteractWindowSize;
        }
    }

    private bool mHasCachedComponents = false;

    /// <summary>
    /// The collider on this bullet.
    /// </summary>
    private Collider mCollider;

    /// <summary>
    /// The rigidbody on this bullet.
    /// </summary>
    private Rigidbody mRigidBody;

    /// <summary>
    /// The health component which determines if we should go boom.
    /// </summary>
    private Health mHealth;

    private void CacheComponents()
    {
        // Get the collider, enable it and make it a trigger while inside an ignore volume
        this.mCollider = this.collider;
        if (mCollider)
        {
            this.mCollider.enabled = true;
            // Starts as a trigger when spawned inside an ignore volume, so it does not shove what
            // it overlaps.
            this.mCollider.isTrigger = this.IsCollisionIgnored(this.transform.position);
        }

        // Get the rigidbody and enable collision detection
        this.mRigidBody = base.rigidbody;
        if (mRigidBody)
        {
            this.mRigidBody.detectCollisions = true;
        }

        mHealth = base.GetComponent<Health>();
        if (mHealth != null)
        {
            this.mHealth.DeathEvent += new Health.DeathEventHandler(this.DeathEventHandler);
        }

        this.mHasCachedComponents = true;
    }
        //
        //	effect the velocity given a new direction
        //	and base velocity
        public void InitVelocity(Vector3 dir, float speed)
	{
        // Kept even when no rigidbody moves the bullet, because RaycastMove, impact force and
        // trigger checks read it.
        this.mVelocity = dir * speed;

        // Null rigid body listed by last play test - just ignore set vel on null
		if (mRigidBody != null && !mRigidBody.isKinematic)
		{
			mRigidBody.velocity = this.mVelocity;
			mRigidBody.angularVelocity = Vector3.zero;
		}
	}

    public virtual void FixedUpdate()
    {
        // Trigger toggling needs both a rigidbody and a collider; the ignore-list reset below runs
        // regardless.
        if (mRigidBody && mCollider)
        {
            // Special case for thrown items
            if (this.mCollisionDisabledUntilNearThrowTarget)
            {
                // Compare the snap point updated
                float distanceTolerance = 2f;

                // Solid again only once falling and less than 2 units above the target height. For
                // a target at y = 10, that is below y = 12 while descending.
                if (this.mRigidBody.velocity.y < 0)
                {
                    if (this.transform.position.y < this.mThrowTarget.y + distanceTolerance)
                    {
                        // Turn the collider back on.
                        this.mCollider.isTrigger = false;

                        // Stop checking
                        this.mCollisionDisabledUntilNearThrowTarget = false;
                    }
                }
            }
            else
            {
                // Normal case - enable this trigger state if we're travelling towards an ignored collider
                this.mCollider.isTrigger = this.IsCollisionIgnored(this.transform.position);
            }
        }

        // The trigger collider has already moved away from this item (high velocity).. clear the ignore list
        // This will stop the player/spawnton from using this charge to detonate early
        if (!this.IsCollisionIgnored(this.transform.position))
        {
            // Once outside every ignore volume, the volumes are dropped entirely. Re-entering one
            // later no longer makes the bullet pass through.
            this.ResetIgnoreColliders();
        }
    }

    /// <summary>
    /// Updates the bullet
    /// </summary>
    public virtual void Update()
    {
        //
        //	since launch is raycast if no rigidbody keep the magic
        if (!mRigidBody)
        {
            // Without a rigidbody the bullet moves itself by raycast every frame.
            RaycastMove();
        }

		// If MaxAge is specified, inc. age and return to pool on expire
		if (MaxAge > 0f)
		{
			// Age accrues only while MaxAge is positive. With 0 or less the bullet never expires
			// by age.
			mAge += Time.deltaTime;
			if (mAge > MaxAge)
			{
                // Age strictly over MaxAge detonates, which also destroys or despawns the bullet.
                this.Detonate();
				 return;
			}
		}
	}

    /// <summary>
    /// True if this object has been spawned by an object pool.
    /// </summary>
    private bool mIsSpawned = false;

    /// <summary>
    /// Called when this object is spawned by an object pool.
    /// </summary>
    public virtual void OnSpawned()
    {
        this.mIsSpawned = true;
        this.Initialize();
        this.EnableVisuals();
    }

    /// <summary>
    /// Called when this object is despawned by an object pool.
    /// </summary>
    public virtual void OnDespawned()
    {
        // Undo the MaxAge written by Detonate(delay).
        this.MaxAge = this.mInitialMaxAge;
        this.mAge = 0f;
        this.FiredInAssembly = null;
        this.mIsSpawned = true; // We don't want to destroy the object if a late ImpactPhysics event is fired.

        this.EnableVisuals();
        this.ResetIgnoreColliders();
    }

    public virtual void OnDestroy()
    {
    }

    private AudioSetInstance mPlayedWarnSound;
    private AudioSetInstance mPlayedLaunchSound;

	/// <summary>
	/// Explodes it if it has the correct components.
	/// 
	/// Detonation will trigger an explosion emotion in the AI.
	/// </summary>
	public virtual void Detonate()
	{
        // Damage must be non-null. Order is sounds, AI and stats, effects, decal, DestroyBullet,
        // and then area damage.
        if (this.DeathSound != null)
        {
            this.DeathSound.Play(this.gameObject);
        }

        this.OnLaunchComplete();
        
        if (this.DetonateWarnSound != null && DetonateWarnSound.IsPlaying && this.mPlayedWarnSound != null)
        {
            this.DetonateWarnSound.Stop(this.mPlayedWarnSound);
            this.mPlayedWarnSound = null;
        }

		// Damage any objects in radius
		if (Damage.Length > 0 && (Damage[0].DamRadius > 0 && !Damage[0].UseRadiusForBulletFalloff))
		{
			// Only the first Damage entry decides whether this counts as an explosion for AI and
			// stats.
			AIManager.Instance.SendStealthEvent (StealthDef.StealthEventType.Explosion, base.gameObject, transform.position, this.FiredInAssembly);
			StatsModel stats = GameStateManager.statsModel;
			if ( stats != null )
				stats.AddEvent( StatsEventTypes.Explosion, 1, transform.position );
		}
		
		foreach (var deathEffect in this.DeathEffects)
		{
            GunVFXPool.Spawn(deathEffect, this.transform.position, Quaternion.identity);
		}

        // Create the ground plane decal if available
        GroundPlaneDecal decal = this.GetComponent<GroundPlaneDecal>();
        if (decal != null)
        {
            decal.CreateDecal();
        }

		DestroyBullet();
        // A thrown-back bullet uses DamageOnThrowback only when it has entries; otherwise it uses
        // the normal Damage.
        bool bThrowDamage = this.WasThrownBack && this.DamageOnThrowback != null && this.DamageOnThrowback.Length > 0;
        GameSys.Damage.ApplyInArea(bThrowDamage ? DamageOnThrowback : Damage, Instigator, transform.position);
	}

    /// <summary>
    /// Detonates the bullet after the specified delay.
    /// </summary>
    /// <param name="delay">The time to wait before detonating, in seconds.</param>
    public void Detonate(float delay)
    {
        // A zero or negative delay detonates now. Otherwise MaxAge becomes the delay and age
        // restarts, so Update detonates delay seconds later.
        if (delay <= 0f)
        {
            this.Detonate();
        }
        else
        {
            MaxAge = delay;
            this.Reset();
        }
    }

	/// <summary>
	/// Associates another bullet with this object. The other bullet will be despawned when this bullet expires or is destroyed. Typically used for jammer or shock bullets.
	/// </summary>
	/// <param name="effectPartner">Effect partner.</param>
	public void SetEffectPartner(Bullet effectPartner)
	{
		// Partner must be non-null. It becomes inert and is despawned with this bullet, and this
		// bullet's own renderers are hidden.
		this.mEffectPartner = effectPartner;
		this.mEffectPartner.SetAsEffectPartner();
        this.DisableVisuals();
	}

    /// <summary>
    /// Enables renderers on this object.
    /// </summary>
    private void EnableVisuals()
    {
        var line = this.GetComponentInChildren<LineRenderer>();
        if(line != null)
        {
            line.enabled = true;
        }

        var mesh = this.GetComponentInChildren<MeshRenderer>();
        if(mesh != null)
        {
            mesh.enabled = true;
        }
    }

    /// <summary>
    /// Disables renderers on this object.
    /// </summary>
    private void DisableVisuals()
    {
        var line = this.GetComponentInChildren<LineRenderer>();
        if(line != null)
        {
            line.enabled = false;
        }

        var mesh = this.GetComponentInChildren<MeshRenderer>();
        if(mesh != null)
        {
            mesh.enabled = false;
        }
    }

	/// <summary>
	/// This bullet will not raycast and will not be allowed to impact objects. The parent bullet that created this effect is responsible for despawn.
	/// </summary>
	public void SetAsEffectPartner()
	{
        // Disable collisions - use a more strict method?
        if (this.mCollider != null)
        {
            // Uses the cached collider and rigidbody. Before CacheComponents has run, only
            // raycasting is switched off.
            this.mCollider.enabled = false;
        }

        if (mRigidBody != null)
        {
            this.mRigidBody.detectCollisions = false;
        }

		this.mSkipRaycasting = true;
	}

    /// <summary>
    /// Called when the bullet is shot out of a gun.
    /// </summary>
    public void OnLaunch()
    {
        // The IsPlaying guard avoids stacking a second copy. Handles are kept so Detonate and
        // OnLaunchComplete can stop them.
        if (this.DetonateWarnSound != null && !this.DetonateWarnSound.IsPlaying)
        {
            this.mPlayedWarnSound = this.DetonateWarnSound.Play(this.gameObject);
        }

        if (this.LaunchSound != null && !this.LaunchSound.IsPlaying)
        {
            this.mPlayedLaunchSound = this.LaunchSound.Play(this.gameObject);
        }
    }

    /// <summary>
    /// Disables collisions against target until the bullet has squared by on the target.
    /// </summary>
    /// <param name="target">Where the object is target to snap.</param>
    public void DisableCollisionUntilNearTarget(Vector3 target)
    {
        // mCollider must already be cached. FixedUpdate makes the collider solid again near the
        // target, and only on bullets with a rigidbody and collider.
        this.mThrowTarget = target;

        this.mCollisionDisabledUntilNearThrowTarget = true;
        this.mCollider.isTrigger = true; // Soft collision - don't push our target around.
    }

    public void DroppedThrow()
    {
        // We want to wait a bit so the thrower doesn't get caught in the blast.  Assumes that the thrower is throwing forward so it won't and up
        // in the explosion.  Everyone else will be caught in the blast.
        this.Detonate(this.DroppedDetonateDelay);
    }

    /// <summary>
    /// Reset the time that a detonation is in process.  This is used for claymore.  It 
    /// makes it so that as soon as something enters the radius it waits for the detonation delay
    /// before it applies damage.
    /// </summary>
    public void Reset()
    {
        // Only age restarts; MaxAge keeps its current value.
        this.mAge = 0f;
    }

	/// <summary>
	/// Re-allows collisions from the bullet.
	/// </summary>
    private void ResetIgnoreColliders()
    {
        // Collisions are restored only if this bullet has a collider, but both lists are cleared
        // either way.
        if (this.mCollider)
        {
            foreach (var other in this.mIgnoreColliders)
            {
                Physics.IgnoreCollision(this.mCollider, other, false);
            }
        }

        this.mIgnoreColliders.Clear();
        this.mIgnoreCollisionBounds.Clear();
    }

	/// <summary>
	/// Ignores the collision between this bullet and another collider.
	/// </summary>
	/// <param name="other">Collider If the bullet should ignore collisions agains this object.</param>
	public void IgnoreCollision(Collider other)
	{
		this.IgnoreCollision(other, true);
	}
	
	/// <summary>
	/// Ignores the collision between this bullet and another collider.
	/// </summary>
	/// <param name="other">Collider If the bullet should ignore collisions agains this object.</param>
	public void IgnoreCollision(Collider other, bool ignore)
	{
        if (other == this.mCollider)
        {
            // This collider is from us, no need to avoid, skip
            return;
        }

        // Only pairs of existing, enabled colliders are changed and tracked; otherwise the call
        // does nothing.
        if (this.mCollider && this.mCollider.enabled && other && other.enabled)
        {
            Physics.IgnoreCollision(this.mCollider, other, ignore);

            // The list is kept free of duplicates.
            if (ignore && !this.IsIgnoring(other))
            {
                this.mIgnoreColliders.Add(other);
            }
            else if (!ignore)
            {
                this.mIgnoreColliders.Remove(other);
            }
        }
	}
	
	/// <summary>
	/// If the bullet is ignoring collisions against whatever collider.
	/// </summary>
	/// <returns><c>true</c>, if ignoring <c>false</c> otherwise.</returns>
	/// <param name="other">Other.</param>
	public bool IsIgnoring(Collider other)
	{
        return this.mIgnoreColliders.IndexOf(other) >= 0;
	}

    /// <summary>
    /// Returns true if the cached bounds are ignored.
    /// </summary>
    /// <param name="bounds"></param>
    /// <returns></returns>
    public bool IsIgnoring(DMBounds bounds)
    {
        return this.mIgnoreCollisionBounds.IndexOf(bounds) >= 0;
    }

    /// <summary>
    /// Ignores the collisions associated with the given bounds.
    /// </summary>
    /// <param name="bounds"></param>
    public void IgnoreCollisionBounds(DMBounds bounds)
    {
        this.IgnoreCollisionBounds(bounds, true);
    }

    /// <summary>
    /// Sets whether to ignore or reallow the given collision bounds.
    /// </summary>
    /// <param name="bounds"></param>
    public void IgnoreCollisionBounds(DMBounds bounds, bool ignore)
    {
        if (bounds == null)
        {
            throw new ArgumentNullException("bounds");
        }

        if (ignore && !this.IsIgnoring(bounds))
        {
            this.mIgnoreCollisionBounds.Add(bounds);
        }
        else if (!ignore)
        {
            this.mIgnoreCollisionBounds.Remove(bounds);
        }

	    // Collider-level ignoring happens only with a rigidbody. Raycast-moved bullets rely on the
	    // bounds list alone.
	    if (this.rigidbody)
		{
			this.IgnoreColliders(bounds, ignore);
        }
    }

	/// <summary>
	/// Ignores all colliders that intersect the specified bounds.
	/// </summary>
	/// <param name="bounds">Bounds.</param>
	/// <param name="bIgnore">If set to <c>true</c> ignore the collision, otherwise respect the collision.</param>
	private void IgnoreColliders(DMBounds bounds, bool bIgnore)
    {
		UnityEngine.Bounds gridBounds = bounds.GetBoundingBox();
		// The radius comes from the x width only. A box 4 units wide gives a sphere of radius 2
		// about its centre, whatever its height and depth.
		float fRadius = gridBounds.size.x * 0.5f;
		Collider[] overlapColliders = Physics.OverlapSphere(gridBounds.center, fRadius);
		foreach(var other in overlapColliders)
		{
			IgnoreCollision(other, bIgnore);
		}
    }
		
    /// <summary>
    /// Checks if the given position is within a collision-ignore volume.
    /// </summary>
    /// <param name="worldPos"></param>
    /// <returns></returns>
    public bool IsCollisionIgnored(Vector3 worldPos)
    {
        // With no ignore volumes, nothing is ignored.
        foreach (var bounds in this.mIgnoreCollisionBounds)
        {
            if (bounds.IsIntersect(worldPos))
            {
                return true;
            }
        }

        return false;
    }

    private void DisablePhysicalCollisions()
    {
        // Only the first nested disable turns collision off; later ones just count.
        if (++this.mPhysicalCollisionDisabledCount == 1)
        {
            if (this.mRigidBody)
            {
                this.mRigidBody.detectCollisions = false;
            }

            if (this.mCollider)
            {
                this.mCollider.enabled = false;
            }
        }
    }

    private void EnablePhysicalCollisions()
    {
        if (this.mPhysicalCollisionDisabledCount == 0)
        {
            // An unmatched enable is logged and ignored, leaving the count at zero.
            Debug.LogError("Collisions are already enabled. Make sure calls to DisableCollisions() and EnableCollisions() are matched.");
            return;
        }

        // Collision returns only when the last disable is undone.
        if (--this.mPhysicalCollisionDisabledCount == 0)
        {
            if (mRigidBody)
            {
                this.mRigidBody.detectCollisions = true;
            }

            if (this.mCollider)
            {
                this.mCollider.enabled = true;
            }
        }
    }
		
	/// <summary>
	/// Handles an impact with a physical body. Called by the rigidbody OnCollisionEnter() event listener.
	/// </summary>
	/// <param name="hitObject">Hit object.</param>
	/// <param name="hitPos">Hit position.</param>
	/// <param name="hitNormal">Hit normal.</param>
    private void ImpactPhysics(GameObject hitObject, Vector3 hitPos, Vector3 hitNormal)
    {
        // Called from RaycastMove for non-ignored physics hits. With SourceGun set, Damage needs
        // at least one entry.
        if (SourceGun != null)
        {
            SourceGun.HandleHeadshotTracking(hitObject, null, Damage[0]);
            SourceGun.PlayImpact(hitObject, null, hitPos, hitNormal, 0f);
        }


        // Get force from damage components
        if (hitObject.rigidbody)
        {
            // The impulse is the sum of DamForce along the launch direction. DamForce 3 and 2 with
            // velocity (10, 0, 0) push (5, 0, 0) at the hit point.
            float forceScale = 0;
            foreach (var damageComponent in Damage)
            {
                forceScale += damageComponent.DamForce;
            }

            Vector3 relativeForce = (mVelocity.normalized) * forceScale;
            hitObject.rigidbody.AddForceAtPosition(relativeForce, hitPos, ForceMode.Impulse);
        }

        Impact(hitObject, hitPos, hitNormal);
	}

	/// <summary>
	/// Called when the bullet collides with a rigidbody and when the raycast hits a rigidbody. This method is intended to handle non-damage impacts.
    ///
    /// This method is not called when an object impacts a static object, such as a wall or the ground.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="hitPos">Hit position.</param>
	/// <param name="hitNormal">Hit normal.</param>
	protected virtual void Impact(GameObject target, Vector3 hitPos, Vector3 hitNormal)
	{
        // DieOnImpact wins. Otherwise only targets with Health and an enabled DamageTargets stop
        // the bullet. target may be null when a contact has no other collider.
        if (this.DieOnImpact)
        {
            // Destroy the object
            this.Detonate();
        }
        else if (this.DieOnImpactHealth && target && (target.GetComponent<Health>() != null && target.GetComponent<DamageTargets>() != null && target.GetComponent<DamageTargets>().enabled))
        {
            // Check to see if a target has a health component and kill the bullet if he does
            this.Detonate();
        }
	}

    protected virtual void ImpactDamageTarget(GameObject hitObject, DamageTargets.RaycastHit hit, Vector3 hitNormal)
    {
        // Modifiers multiply: a target modifier of 2 with a bullet modifier of 1.5 scales damage
        // by 3.
        float damageModifier = hit.HitTarget.DamageModifier * this.DamageModifier;
        float totalTargetDamageApplied = 0f;
        float totalHumanDamageApplied = 0f;
		
		// Account the shot hit only once (radius damages only counts for once)
		StatsModel stats = GameStateManager.statsModel;
		if ( stats != null )
			stats.AddEvent( StatsEventTypes.ShotHit, 1, hit.HitObject.gameObject );
		
        if (SourceGun != null)
        {
            SourceGun.HandleHeadshotTracking(hitObject, hit.HitTarget, Damage[0]);
        }
        
		totalTargetDamageApplied += GameSys.Damage.ApplyToTarget(hitObject, Damage, damageModifier, gameObject, mOrigin, hit.HitPosition, hit.HitTarget);
        
        if (SourceGun != null)
        {
            SourceGun.PlayImpact(hitObject, hit.HitTarget, hit.HitPosition, hitNormal, totalTargetDamageApplied);
        }

        if (hit.HitObject.CompareTag("Player"))
        {
            totalHumanDamageApplied += totalTargetDamageApplied;
        }
    }

    protected void OnLaunchComplete()
    {
        if(this.LaunchSound != null && this.LaunchSound.IsPlaying && this.mPlayedLaunchSound != null)
        {
            this.LaunchSound.Stop(this.mPlayedLaunchSound);
            this.mPlayedLaunchSound = null;
        }
    }

    /// <summary>
    /// Destroys this bullet game object.
    /// </summary>
	protected void DestroyBullet()
	{
		// The partner is despawned only while still active, so it is not despawned twice.
		if (this.mEffectPartner != null && this.mEffectPartner.gameObject.activeSelf)
		{
            GunVFXPool.Despawn(this.mEffectPartner.gameObject);
		}

        // Pooled bullets go back to the pool; others are destroyed.
        if (this.mIsSpawned)
        {
            GunVFXPool.Despawn(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
	}

    /// <summary>
    /// Counts the number of times this object has collided with something.
    /// </summary>
    private int mCollisionCount = 0;

	/// <summary>
	/// Called when an object touches this bullet's trigger.
	/// </summary>
	/// <param name="otherCollider">Other collider.</param>
	public void OnTriggerEnter(Collider otherCollider)
	{
        // Only objects with Health, other than the instigator, are handled.
        Health health = otherCollider.GetComponent<Health>();
        if (health != null && otherCollider.gameObject != this.Instigator)
        {
            // The ray starts half a second of travel behind and spans one second's worth. At
            // velocity (20, 0, 0) it runs from 10 units behind to 10 ahead. A damage-target hit
            // has already applied damage and Impact.
            if (!this.RaycastDamageTargets(this.transform.position - this.mVelocity * 0.5f, this.mVelocity))
            {
                this.Impact(otherCollider.gameObject, this.transform.position, -this.mVelocity.normalized);
            }
        }


    }

	/// <summary>
	/// Called when an object hits this bullet's rigidbody.
	/// </summary>
	/// <param name="collision">Collision.</param>
	public void OnCollisionEnter(Collision collision)
	{
        // Only play once at the start of the bullet's life
        if (this.mCollisionCount < 1)
        {
            // Used for claymore to wait a bit after landing before detonating
            float lifeRemaining = this.MaxAge - this.mAge;
            // mCollisionCount also counts raycast hits, so an earlier one skips this block. This
            // only shortens the remaining life: MaxAge 10 at age 1 with a 2 s landing delay
            // detonates 2 s later, while with 1.5 s left the original expiry stands. A delay of 0
            // detonates on landing, and the default -1 disables this.
            if (TimeAfterLandingToDetonate >= 0f && lifeRemaining > TimeAfterLandingToDetonate )
            {
                this.Detonate(this.TimeAfterLandingToDetonate);
			}

            // Play the collision sound - but only play at the beginning of the bullet's life.
            if (this.CollideSound != null)
            {
                this.CollideSound.Play(this.gameObject);
            }
        }

        // Check if the target has any special modifications
        if (!this.RaycastDamageTargets(this.transform.position - this.mVelocity * 0.5f, this.mVelocity))
        {
            // Contact points are used only when no damage target was hit.
            ContactPoint cp = new ContactPoint();
            float distanceToPoint = float.MaxValue;

            // OnCollisionEnter() may report several contact points; use the one closest to the projectile.
            foreach (var contactPoint in collision.contacts)
            {
                // Ignore contacts inside an ignore volume, so the claymore does not detonate when an enemy walks near it.
                if (this.IsCollisionIgnored(contactPoint.point))
                {
                    // Skip this contact, it's in an ignore volume.
                    continue;
                }

                // Find the minimum distance.
                float testDist = (contactPoint.point - this.transform.position).sqrMagnitude;
                if (testDist < distanceToPoint)
                {
                    cp = contactPoint;
                    distanceToPoint = testDist;
                }
            }

            // Only impact if a usable contact point was found
            if (distanceToPoint > 0 && distanceToPoint < float.MaxValue)
            {
                // MaxValue means every contact lay in an ignore volume. A contact exactly at the
                // bullet's position (distance 0) is skipped as well.
                GameObject hitObject = cp.otherCollider ? cp.otherCollider.gameObject : null;
                this.Impact(hitObject, cp.point, cp.normal);
            }
        }

        // Increment the collision track.
        mCollisionCount++;
    }

    /// <summary>
    /// Performs a raycast move.
    /// </summary>
    private void RaycastMove()
    {
        // Moves first, then casts from the old position over the same segment. Speed 30 at 0.02 s
        // per frame checks 0.6 units.
        Vector3 origin = this.transform.position;
        Vector3 delta = this.mVelocity * Time.deltaTime;

        // Reposition
        this.transform.position += delta;

        // If no collision enabled, skip
        if (!this.mSkipRaycasting)
        {
            // Check for damage targets first
            if (!this.RaycastDamageTargets(origin, delta))
            {
                // Check for a physics object
                if (this.IsPhysicalCollisionEnabled)
                {
                    RaycastHit hit;
                    if (Physics.Raycast(origin, delta, out hit, delta.magnitude, Gun.DefaultWeaponRaycastMask))
                    {
                        // Triggers, CharacterControllers, ignored colliders and hits inside ignore
                        // volumes do not stop the bullet.
                        bool ignoreCollision = (hit.collider.isTrigger ||
                                                hit.collider is CharacterController ||
                                                this.IsIgnoring(hit.collider) ||
                                                this.IsCollisionIgnored(hit.point));

                        if (!ignoreCollision)
                        {
                            // Hit a physics object, impact it.
                            this.ImpactPhysics(hit.collider.gameObject, hit.point, hit.normal);

                            mCollisionCount++;
                        }
                    }

				    // Play spinning audio
				    if(this.SourceGun != null)
				    {
					    // Runs on every frame with physical collision, hit or miss. On a miss
					    // hit.collider is null.
					    this.SourceGun.HandleNearPlayerAudio(origin, this.transform.position, hit.collider);
				    }
                }
            }
        }
    }

    private bool RaycastDamageTargets(Vector3 origin, Vector3 delta)
    {
        DamageTargets.RaycastHit hit = new DamageTargets.RaycastHit();
        DamageTargets.RaycastHit[] hits = DamageTargets.Raycast(origin, delta, delta.magnitude, this.Instigator, -5);
        // The last qualifying hit in array order wins, not necessarily the nearest. Friendly
        // characters are skipped only when an instigator is set.
        foreach (var checkHit in hits)
        {
            // Don't hit self or ignored bounds or ignored colliders
            if (checkHit.HitObject == this.gameObject || this.IsCollisionIgnored(checkHit.HitPosition) || this.IsIgnoring(checkHit.HitObject.collider))
            {
                continue;
            }

            // Don't respond to hits against friendly characters
            if (this.Instigator != null && checkHit.HitObject.GetComponent<Character>() != null && !Team.IsEnemy(this.Instigator, checkHit.HitObject))
            {
                continue;
            }
            
            // Save as the last hit.
            hit = checkHit;
        }

        // Really hit something?
        if (hit.IsHit)
        {
            // The normal points back along the travel direction.
            Vector3 hitNormal = -delta.normalized;

            // ImpactDamage player
            this.ImpactDamageTarget(hit.HitObject, hit, hitNormal);

            // Runs after damage was applied, since Impact may detonate and remove the bullet.
            this.Impact(hit.HitObject, hit.HitPosition, hitNormal);

            mCollisionCount++;
        }

        return hit.IsHit;
    }

    /// <summary>
    /// Performs a raycast to determine location of impact when we impact a physical object
    /// </summary>
    /// <param name="target">The rigidbody one we hit.</param>
    protected virtual void DetectImpactPosition(GameObject target)
    {
        // Damage goes to target, not to the object the ray hit.
        DamageTargets.RaycastHit hit = new DamageTargets.RaycastHit();

        // Needs a rigidbody. The ray starts 1 unit behind and runs 2 units, covering 1 unit either
        // side of the bullet.
        Vector3 forward = this.mRigidBody.velocity.normalized;
        Vector3 start = this.transform.position - forward; // Make sure our raycast is rwd enough behind the bullet..no bullet catching
        Debug.DrawRay(start, forward, Color.red, 1, false);

        DamageTargets.RaycastHit[] hits = DamageTargets.Raycast(start, forward, 2f, Instigator, -5);

        // Check if we hit anything
        foreach (var checkHit in hits)
        {
            // Skip friendly characters
            if (this.Instigator != null)
            {
                if (checkHit.HitObject.GetComponent<Character>() != null && !Team.IsEnemy(checkHit.HitObject, this.Instigator))
                {
                    // Clear the hit .. we won't respond to this hit.
                    continue;
                }
            }

            // Save as the last hit.
            hit = checkHit;
        }

        // Really hit something?
        if (hit.IsHit)
        {
            // Account damage
            this.ImpactDamageTarget(target, hit, -forward);
        }
    }

	/// <summary>
	/// Fired when the bullet's own Health dies, so destroying the bullet sets it off.
	/// </summary>
	void DeathEventHandler(object sender, Health.DamageEventArgs e)
	{
        // An inactive bullet has already been despawned; detonating again would repeat its effects
        // and damage.
        if (this.gameObject.activeInHierarchy)
        {
            this.Detonate();
        }
        else
        {
            Debug.LogWarning("Recieved death event on an already despawned bullet.", this);
        }
	}
}
