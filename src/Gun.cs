using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Notes: The following must be true for accurate lasers:
/// 1) The bullet to which the laser refers must be using a rigidbody
/// 2) The bullet's rigidbody must either not use gravity or must use an "initial pitch adjustment"
/// If both 1 and 2 are true (i.e., the bullet doesn't use gravity), the laser is always straight.
/// If 1 if false (i.e., the gun doesn't use bullets, but fires instant-hit, the laser is always straight.
/// </summary>
[AddComponentMenu("Welvidex/Object/Weapons/Gun")]
public class Gun : Weapon {

	// ---------------------------
	// SERIALIZABLE MEMBERS
	// ---------------------------

	public float MaxRange = 100;								// Max distance the ray should cast out to.
	public float Offset = 0.25f;									// Launch bullet or ray emitter at a distance in front of the shooter.

	public float RateOfFire = 1.0f;		// how many bullets can be fired per second by this gun.
	public const int TRAJECTORY_SEGMENTS = 10;					// How many line segments to draw for trajectory of a rigidbody projectile
	public bool IsInstantHit = false;							// Determines wether the bullet moves towards target or doesn't.
	public bool ExtraBulletsCauseDamage = false;				// whether each bullet immediately behind the first causes damage
    public int BulletsPerShot = 1;                     		// how many individual bullets this gun fires in a single shot
																// (if IsInstantHit, the extra bullets are fired from the same point
																// as the initial shot, in the same direction plus some error).
	
	public bool IsAutomaticFire = false;						// Gun will continue to fire projectile while trigger is depressed.
	public float AutoFirePenaltyMax;	
	public float AutoFirePenaltyTime;	
	
	public AmmoTypes AmmoType = AmmoTypes.BasicMagazine;

	// ammo
	public int ClipSize = 8;
	public float ReloadTime = 1f;
	public int ReloadCount = 8;
	public float ReloadThreshold = 0.25f;
	public float DryFireReloadDelay = 0.6f;
	
	// probability that "bonus" ammo will be added at start of battle
	public float FreeShotProbability = 0f;
	
	// whether damage is influenced by clip settings
	public float FullClipDamageModifier = 1f;
	public float EmptyClipDamageModifier = 1f;
	public float LowHealthDamageModifier = 1f;
	
	// How accurate this gun is, where 1.0 is a perfectly accurate gun, and 0.0 is a completely
	// inaccurate gun.  This is a probability.
	public AccuracyInfo Accuracy = new AccuracyInfo();
	
	public bool AlwaysFireFromMuzzle = false;					// by default, the player fires through the cover aim origin, but this overrides that
    public GameObject AmmoIndicator;							// optional visual indicator for ammo, turns off when ClipSize = 0
	private Bullet mBullet;										// Optional bullet prefab for launching.
	private Rigidbody mBulletRigidbody = null;					// nonnull if bullet found in child component
	private bool mBulletIsUsingGravity = false;                 // cached copy of bullet rigidbody useGravity value
	
	public bool IsSilenced = false;							// I said silenced, not silent
    public GameObject BulletType = null;                 		// prefab for bullet projectile, used
															// for instant-hit shots as well as regular ones
    public Vector3 LaserOffset = Vector3.zero;                 // local laser start pos
    public GameObject LaserType = null;                  	// optional model for laser sight
    public Material LaserMaterial_CoverView;            		// color for cover view laser
    public Material LaserMaterial_SideView;              		// color for side view laser
    public GameObject MuzzleFlashEffect = null;          	// optional effect to create at muzzle on each shot
    public GameObject MuzzleFlashLight = null;                  // optional light to spawn at muzzle on each shot
    public DamageInfo[] BackfireDamage = null;           	// Damage to apply when fire 'Backfires'
    public GameObject BackfireEffect = null;             	// Optional effect to spawn when gun 'Backfires'

	public int BulletHolePreload = -1;		// optional param for bullethole disposal/preloading


	public AudioSet GunShotSound = null;					// sound of the gun shot
	public AudioSet ReloadSound = null;						// sounds while reloading
	public AudioSet DryFireSound = null;					// sound played when attempt to fire when no bullets
	public AudioSet FiringSound = null;						// Optional Looping sound that plays while shooting.
	public AudioSet StopFiringSound = null; 				// Optional sound that plays when we stop firing.
	public AudioSet ImpactEnemySound = null;				// Sound when our bullet hits an enemy.
	public AudioSet ImpactEnemyHeadSound = null;			// Sound when our bullet hits an enemy in their head.
	public AudioSet ImpactPlayerSound = null;				// Sound when our bullet hits the player.
    public AudioSet ImpactObjectSound = null;                   // Sound when our bullet hits an object (not a character and not the player).

    public GameObject DefaultImpactEffect;                 // optional effect to spawn when the gun hits something

    public GameObject DefaultBulletHoleEffect;             // optional decal effect to plant on things we hit

    public float SoundVolume		= 1.0f;				    // volume when player shoots

    public Rumble FireRumble;                        				// rumble settings when firing this gun

    // ---------------------------
    // PRIVATE MEMBERS
    // ---------------------------

    private bool mIsFiring;
    private bool mIsReloading;
    private float mReloadAddAmmoTime;
    private float mLastShotTime;
    private float mNextShotTime;
    private GameObject mLaser;
    private GameObject mLaserStart;
    private GameObject mLastProjectile;
    private LineRenderer mLaserLine;
    private Material mCurrentLaserMaterial;
    private LineRenderer mLaserStartLine;
    private AmmoStore mAmmoStore;
    private float mNextReloadTime;
    private float mLastDryFireTime;

    // original values saved before upgrades are applied
    private bool mIsUpgraded;
    private float[] mOriginalDamage;
    private float[] mOriginalDamageRadius;
    private DamageInfo.DamageTypes[] mOriginalDamageType;
    private float mOriginalAccuracy;
    private float mOriginalReloadTime;
    private int mOriginalClipSize;
    private float mOriginalFullClipDamageModifier;
    private float mOriginalEmptyClipDamageModifier;
    private float mOriginalLowHealthDamageModifier;
    private float mOriginalFreeShotProbability;

    private bool mForceReloadRequested;
    private AudioSetInstance mFiringSoundInstance;
    private float mJamEndTime;
    private InventoryItem mInventoryItem;
    private float mInitialPitchAdjustment;
    private AudioSetInstance mReloadSoundInstance;

    private readonly float mLaserStartLength = 2f;
    private bool mHasLaserTarget = true;
    private Vector3 mLaserTarget = Vector3.zero;
    private List<Vector3> mLaserPoints = new List<Vector3>();

	// ---------------------------
	// PUBLIC PROPERTIES
	// ---------------------------

    public int CurrentAmmo { get; private set; }

    AssemblyActivationTracker LastFiredInAssembly { get; set; }

    public bool IsOnTarget { get; private set; }

    public void SetOnTarget(bool onTarget)
    {
        IsOnTarget = onTarget;
    }

    public static int DefaultWeaponRaycastMask
    {
        get
        {
            if (mDefaultWeaponRaycastMask == 0)
            {
                // Clears bit 2, Unity's built-in Ignore Raycast layer, and also masks out
                // BlockAISight. The result is computed on first use and cached in a static.
                mDefaultWeaponRaycastMask = ~4 & (int)DMLayerMask.LayerToInverseMask("BlockAISight");
            }
            return mDefaultWeaponRaycastMask;
        }
    }

    private void CacheBulletInfo()
    {
        if (BulletType != null)
        {
            Bullet[] bullets = BulletType.GetComponentsInChildren<Bullet>(true);
            if (bullets.Length > 0)
            {
                mBullet = bullets[0];
                if (mBullet != null)
                {
                    mBulletRigidbody = mBullet.rigidbody;
                    if (mBulletRigidbody != null) {
                        mBulletIsUsingGravity = mBulletRigidbody.useGravity;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns cached Bullet, null if none loaded.
    /// </summary>
    public Bullet GetBullet()
    {
        return mBullet;
    }

    /// <summary>
    /// Returns rigidbody from the cached Bullet; null if no bullet or bullet has no rigidbody.
    /// </summary>
    public Rigidbody GetBulletRigidbody()
    {
        return mBulletRigidbody;
    }

    /// <summary>
    /// Returns true if the currently loaded bullet is using a rigidbody AND has its useGravity property set.
    /// </summary>
    public bool IsBulletUsingGravity()
    {
        return mBulletIsUsingGravity;
    }

    /// <summary>
    /// returns true if can fire, false otherwise
    /// </summary>
    public bool CanFire
    {
        get
        {
            // All comparisons are strict, so a shot is possible only once Time.time has moved past
            // mNextShotTime and the jam end.
            return
                mNextShotTime < Time.time &&
                mJamEndTime < Time.time &&
                CurrentAmmo > 0 &&
                !IsReloading;
        }
    }

    /// <summary>
    /// Determines if the weapon is still within its reload time.
    /// </summary>
    public bool IsReloading
    {
        get { return Time.time < mNextReloadTime; }
    }

    /// <summary>
    /// Returns the world Time of the gun's last shot.
    /// </summary>
    public float LastShotTime
    {
        get { return mLastShotTime; }
    }

    public float ShotDelay
    {
        // A RateOfFire of 4 gives a 0.25 second delay; zero or negative means no delay.
        get { return RateOfFire > 0f ? 1f / RateOfFire : 0f; }
    }

    public Vector3 EffectMuzzlePosition
    {
        get { return transform.position + transform.rotation * LaserOffset; }
    }

    public Vector3 LogicalMuzzlePosition
    {
        get
        {
            // the player has some fudge factor going on that can make the default muzzle position
            // inaccurate, unless this flag is enabled
            if (!AlwaysFireFromMuzzle) {
                // Owner must be set unless AlwaysFireFromMuzzle is on. In the 2D cover aim, shots
                // start from the controller's aim origin instead of the muzzle.
                PlayerController pc = Owner.GetComponent<PlayerController>();
                if (pc != null && !pc.InSideViewAim && pc.AimConfig.Enable2DAimSystem)
                {
                    return pc.AimOrigin;
                }
            }

            return EffectMuzzlePosition;
        }
    }

    /// <summary>
    /// Tells the gun that the next shot will "backfire" dealing the preset amount of backfire damages 
    /// to the Owner and spawn a backfire effect at the gun muzzle.
    /// </summary>
    public bool Backfire { get; set; }

    public bool LaserEnable
    {
        get
        {
            if (mLaser != null)
            {
                return mLaser.gameObject.activeSelf;
            }
            return false;
        }
        set
        {
            if (mLaser != null)
            {
                // mLaserStart exists whenever mLaser does, because mLaserStartLength is positive.
                mLaser.gameObject.SetActive(value);
                mLaserStart.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// True for any automatic weapon when its clip is empty. Used by characters to determine when to re-press
    /// the trigger after reloading. This is necessary because by definition the trigger pull is cancelled 
    /// when the dry-fire sound happens.
    /// </summary>
    public bool TriggerOnPressOnly
    {
        get
        {
            if (IsAutomaticFire)
            {
                // Automatic guns report press-only for 0.2 seconds after a dry fire with an empty
                // clip, so callers know to re-press after reloading.
                return CurrentAmmo == 0 && (Time.time - mLastDryFireTime) < 0.2f;
            }

            return true;
        }
    }

	/// <summary>
	/// Indicates whether the firing sound is currently playing. Note that when this sets true, the firing sound begins
	/// playing. When it is set false, the firing sound stops and the stop firing sound is played (if any).
	/// </summary>
	public bool IsFiring
	{
		get
		{
			return mIsFiring;
		}
		set
		{
			if (value != mIsFiring)
			{
				if (value)
				{
					StartFiring();
				}
				else
				{
					StopFiring();
				}
			}
		}
	}

    public GameObject LastProjectile {
        get { return mLastProjectile; } 
        protected set { mLastProjectile = value; }
    }

	public bool Reloading
	{
		get { return mIsReloading; }
	}

    /// <summary>
    /// true if fires instant hit, meaning the bullet deals damage immediately
    /// </summary>
    public bool InstantHit
    {
        get { return IsInstantHit; }
    }

	public GunDef Definition
	{
		get
		{
			// cache component for performance
			if (mInventoryItem == null)
			{
				mInventoryItem = GetComponent<InventoryItem>();
			}

			// Requires an InventoryItem, and returns null when its definition is not a GunDef.
			return mInventoryItem.Definition as GunDef;
		}
	}

	// -------------------------------------------
	//  Begin/Stop firing features
	// -------------------------------------------

	/// <summary>
	/// Begins the firing state and plays the firing sound.
	/// </summary>
	public void StartFiring()
	{
		if (!mIsFiring)
		{
			if (FiringSound)
			{
                mFiringSoundInstance = FiringSound.Play(gameObject, SoundVolume);
			}
			mIsFiring = true;
		}
	}

	/// <summary>
	/// Ends the firing state and plays the stop firing sound.
	/// </summary>
	public void StopFiring()
	{
		if (mIsFiring)
		{
			if (mFiringSoundInstance != null)
			{
				FiringSound.Stop(mFiringSoundInstance);
				mFiringSoundInstance = null;
			}
			if (StopFiringSound)
			{
                StopFiringSound.Play(gameObject, SoundVolume);
			}
			mIsFiring = false;
		}
	}

    /// <summary>
    /// Launches our projectile
    /// </summary>
    public virtual bool Fire(Vector3 direction, float accuracyModifier, float damageModifier, AssemblyActivationTracker firedInAssembly)
    {
        if (!CanFire)
        {
            return false;
        }

        if (FiringSound) {
            // Restarts the looping sound if it ended or was never started, stopping any stale
            // instance first.
            if (mFiringSoundInstance == null || !mFiringSoundInstance.IsPlaying) {
                if (mFiringSoundInstance != null) {
                    mFiringSoundInstance.Stop();
                }

                mFiringSoundInstance = FiringSound.Play(gameObject, SoundVolume);
            }
        }

        this.LastFiredInAssembly = firedInAssembly;
        Analytics.OnGunFired(this);

        bool shotDamagedTarget = false;

        // Update our cached info
        mLastShotTime = Time.time;
        mNextShotTime = Time.time + ShotDelay;

        // Update damage modifier based on remaining gun ammo
        if (CurrentAmmo == ClipSize)
        {
            damageModifier *= FullClipDamageModifier;
        }
        if (CurrentAmmo == 1)
        {
            damageModifier *= EmptyClipDamageModifier;
        }

        // Update damage modifier based on our health
        if (LowHealthDamageModifier != 1f)
        {
            Health ownerHealth = Owner.GetComponent<Health>();
            // Applies at 25 percent health or lower.
            if (ownerHealth != null && ownerHealth.CurrentHealthPercent <= 0.25f)
            {
                damageModifier *= LowHealthDamageModifier;
            }
        }

        // Subtract from our ammo, obeying 'FreeShotProbability'
        int shotCost = 1;
        // A free shot fires normally and only skips the ammo cost. At 0.25, about one shot in four
        // is free.
        if (FreeShotProbability > 0.0f && Random.value < FreeShotProbability)
        {
            shotCost = 0;
        }
        CurrentAmmo -= shotCost;
        UpdateAmmoIndicator();

        Owner.SendMessage("PlayRecoil", SendMessageOptions.DontRequireReceiver);

        Vector3 origin = LogicalMuzzlePosition;
        Vector3 effectOrigin = EffectMuzzlePosition;

        // A backfire replaces the projectile. Ammo is still spent, and the shot sound, rumble and
        // stealth alert still happen. BackfireEffect must be set because its transform is read.
        if (Backfire)
        {
            GameSys.Damage.ApplyInArea(BackfireDamage, Owner, effectOrigin);

            // Spawn "Backfire" effect
            GunVFXPool.Spawn(BackfireEffect, effectOrigin, transform.rotation * BackfireEffect.transform.rotation);

            Backfire = false;
        }
        else
        {
            direction.Normalize();
            // Hit chance is Accuracy times accuracyModifier, so 0.8 and 0.5 give 0.4. A product of
            // 1 or more always hits.
            bool bShouldHit = Random.Range(0f, 1f) < Accuracy.Accuracy * accuracyModifier;

            if (!bShouldHit)
            {
                // The miss offset is a length added to the unit direction, not an angle. A length
                // of 0.5 turns the aim by at most 30 degrees, and by about 27 when perpendicular.
                // The result is not renormalized.
                Vector3 randomOffset = Random.onUnitSphere;
                randomOffset *= Random.Range(Accuracy.AngleToMissByMin, Accuracy.AngleToMissByMax);
                direction = direction + randomOffset;
            }

            // Only the first bullet's result is returned. Only the first bullet may take the
            // player's reticule target instead of raycasting.
            shotDamagedTarget = FireProjectile(origin, direction, effectOrigin, damageModifier, bShouldHit, true, firedInAssembly);

            // One spread value is drawn per shot and shared by all extra bullets. They scatter
            // around the first bullet's direction, even when that one was deflected by a miss.
            float extraBulletSpread = Random.Range(Accuracy.FireSpreadMin, Accuracy.FireSpreadMax);
            // Runs BulletsPerShot - 1 times, so a value of 1 or less fires no extra bullets.
            for (int i = BulletsPerShot - 1; i > 0; --i)
            {
                Vector3 thisDirection = extraBulletSpread > 0 ? RandomDirectionVector(direction, extraBulletSpread) : direction;
                if (ExtraBulletsCauseDamage)
                {
                    // Extra bullets always pass the hit test and never use the reticule override,
                    // so they always raycast along their own spread direction.
                    FireProjectile(origin, thisDirection, effectOrigin, damageModifier, true, false, firedInAssembly);
                }
                else
                {
                    // With zero damage and no hit test, instant-hit extras skip the damage
                    // raycast. They still scan for a surface to place impact effects and tracers.
                    FireProjectile(origin, thisDirection, effectOrigin, 0, false, false, firedInAssembly);
                }
            }

            if (MuzzleFlashEffect != null)
            {
                GunVFXPool.Spawn(MuzzleFlashEffect, effectOrigin + transform.rotation * MuzzleFlashEffect.transform.position,
                    transform.rotation * MuzzleFlashEffect.transform.rotation);
            }
        }

        if (GunShotSound != null)
        {
            GunShotSound.Play(gameObject, SoundVolume);
        }

        RumbleManager.Play(FireRumble);

        if (!IsSilenced)
        {
            AIManager.Instance.SendStealthEvent(StealthDef.StealthEventType.GunShot, Owner, effectOrigin, firedInAssembly);
        }

        Sparks.Spark(origin, Owner);

        return shotDamagedTarget;
    }

    // Fire in a specific direction, with standard accuracy
    public bool Fire(Vector3 direction)
    {
        return Fire(direction, 1.0f, 1.0f, null);
    }

    // Fire in straight-ahead direction, with standard accuracy
    public bool Fire()
    {
        return Fire(transform.forward, 1.0f, 1.0f, null);
    }

    public void DryFire()
    {
        mLastDryFireTime = Time.time;
        if (DryFireSound != null)
        {
            DryFireSound.Play(gameObject, SoundVolume);
        }
    }

    public void LoadInitialAmmo(AmmoStore store)
    {
        // Requests only the missing rounds, and the store may return fewer.
        AddAmmo(store, ClipSize - CurrentAmmo);
    }

    public void SetFullClip()
    {
        CurrentAmmo = ClipSize;
    }

    public void DEBUG_SetCurrentAmmo(int ammo)
    {
        CurrentAmmo = ammo;
    }

    /// <summary>
    /// Returns true if the gun should reload before its next idle break (when it is at or below its reload threshold).
    /// </summary>
    public bool ShouldReloadWhenIdle(AmmoStore store)
    {
        // ClipSize 8 with ReloadThreshold 0.25 gives 2, so an idle reload is wanted at 2 rounds or
        // fewer.
        int reloadAmount = Mathf.RoundToInt(ClipSize * ReloadThreshold);
        return CurrentAmmo <= reloadAmount && CanReload(store);
    }

    /// <summary>
    /// Returns true if the gun needs to be reloaded immediately in order to fire (when empty, for AIs only).
    /// </summary>
    public bool ShouldReloadImmediately(AmmoStore store)
    {
        // if no ammo left AI will automatically reload even if not idle
        if (!CanReload(store))
        {
            return false;
        }

        // if force reload requested (e.g., on player death), oblige it
        if (mForceReloadRequested)
        {
            return true;
        }
        // if we're out of ammo and owned by an AI, force it to reload
        else if (CurrentAmmo <= 0 && Owner != null && Owner.GetComponent<AIController>() != null)
        {
            return true;
        }

        return false;
    }

    public void RequestForceReload()
    {
        mForceReloadRequested = true;
    }

    public bool CanReload(AmmoStore store)
    {
        // Refused while a reload window is still running, and when the store holds none of this
        // ammo type.
        return store.GetAmmoCount(AmmoType) > 0 && Time.time >= mNextReloadTime;
    }

    /// <summary>
    /// Starts the weapon Reloading process.
    /// </summary>
    public void StartReload(AmmoStore store)
    {
        StartReload(store, ReloadTime);
    }

    public void StartReload(AmmoStore store, float reloadTime)
    {
        if (CanReload(store))
        {
            // if the gun is currently fired, stop firing it.
            if (IsFiring)
            {
                StopFiring();
            }

            // Reloading stays true until StopReload is called. IsReloading turns false on its own
            // once mNextReloadTime has passed.
            mIsReloading = true;
            mAmmoStore = store;
            mNextReloadTime = Time.time + reloadTime;
            // Ammo arrives at the halfway mark, not the end. With ReloadTime 1 started at t=10,
            // rounds are added at 10.5 and the reload window closes at 11.
            mReloadAddAmmoTime = Time.time + 0.5f*reloadTime;
            if (ReloadSound != null)
            {
                mReloadSoundInstance = ReloadSound.Play(gameObject, SoundVolume);
            }
        }
    }

    public void StopReload(bool succeed)
    {
        mIsReloading = false;
        mForceReloadRequested = false;
        mNextReloadTime = 0;
        // Adds ammo only if the halfway add has not already happened.
        if (succeed && mAmmoStore != null && mReloadAddAmmoTime > 0.0f) {
            Reload(mAmmoStore);
        }
        mAmmoStore = null;
        if (mReloadSoundInstance != null)
        {
            mReloadSoundInstance.Stop();
            mReloadSoundInstance = null;
        }
    }

    private void Reload(AmmoStore store)
    {
        // Zeroing the pending time first means the halfway add in Update and StopReload(true) add
        // ammo only once per reload between them.
        mReloadAddAmmoTime = 0;            
        // Asks for at most ReloadCount and never more than the free clip space. With ClipSize 8, 3
        // rounds left and ReloadCount 8, it requests 5, and the store may return fewer.
        int amount = Mathf.Min(ClipSize - CurrentAmmo, ReloadCount);
        AddAmmo(store, amount);
    }

    public void Empty(AmmoStore store)
    {
        // Loaded rounds go back to the store before the clip is zeroed.
        store.AddAmmo(AmmoType, CurrentAmmo);
        CurrentAmmo = 0;
        UpdateAmmoIndicator();
    }
    
    /// <summary>
    /// Upgrade a single field of the gun's properties by a multiplicative amount specified by change.
    /// </summary>
    public void UpgradeGun(GunUpgrades upgrade, float change)
    {
        // Originals are captured only on the first upgrade since the last reset. Repeated upgrades
        // compound, while ResetUpgrades always returns to the pre-upgrade values.
        if (!mIsUpgraded)
        {
            // save original values to reset later
            mIsUpgraded = true;
            mOriginalDamage = new float[Damage.Length];
            mOriginalDamageRadius = new float[Damage.Length];
            mOriginalDamageType = new DamageInfo.DamageTypes[Damage.Length];
            for (int i = 0; i < Damage.Length; ++i)
            {
                mOriginalDamage[i] = Damage[i].DamAmount;
                mOriginalDamageRadius[i] = Damage[i].DamRadius;
                mOriginalDamageType[i] = Damage[i].DamType;
            }
            mOriginalAccuracy = Accuracy.Accuracy;
            mOriginalClipSize = ClipSize;
            mOriginalReloadTime = ReloadTime;
            mOriginalFullClipDamageModifier = FullClipDamageModifier;
            mOriginalEmptyClipDamageModifier = EmptyClipDamageModifier;
            mOriginalLowHealthDamageModifier = LowHealthDamageModifier;
            mOriginalFreeShotProbability = FreeShotProbability;
        }

        switch (upgrade)
        {
            case GunUpgrades.None:
                break;
            case GunUpgrades.Damage:
                foreach (DamageInfo dmg in Damage)
                {
                    dmg.DamAmount = Mathf.Max(dmg.DamAmount * change, 0f);
                }
                break;
            case GunUpgrades.DamageRadius:
                foreach (DamageInfo dmg in Damage)
                {
                    dmg.DamRadius = Mathf.Max(dmg.DamRadius * change, 0f);
                }
                break;
            case GunUpgrades.Accuracy:
                // Clamped to 0..1 because it is used as a probability.
                Accuracy.Accuracy = Mathf.Clamp01(Accuracy.Accuracy * change);
                break;
            case GunUpgrades.MagazineSize:
                // Mathf.RoundToInt rounds halves to even, so 5 × 1.5 gives 8 and 3 × 1.5 gives 4.
                ClipSize = Mathf.Max(Mathf.RoundToInt((float)ClipSize * change), 0);
                break;
            case GunUpgrades.ReloadTime:
                ReloadTime = Mathf.Max(ReloadTime * change, 0f);
                break;
            case GunUpgrades.FullClipBonus:
                FullClipDamageModifier = Mathf.Max(FullClipDamageModifier * change, 0f);
                break;
            case GunUpgrades.EmptyClipBonus:
                EmptyClipDamageModifier = Mathf.Max(EmptyClipDamageModifier * change, 0f);
                break;
            case GunUpgrades.LowHealthBonus:
                LowHealthDamageModifier = Mathf.Max(LowHealthDamageModifier * change, 0f);
                break;
            case GunUpgrades.FreeShot:
                // Sets the value rather than multiplying it: a change of 1.25 gives a 0.25 chance
                // of a free shot.
                FreeShotProbability = Mathf.Max(change - 1.0f, 0.0f);
                break;
            case GunUpgrades.ArmorPiercing:
                if(change > 1.0f)
                {
                    Damage[0].DamType = DamageInfo.DamageTypes.BulletArmorPiercing;
                }
                break;
            default:
                DMDebug.LogError("Gun.UpgradeGun({0}): unrecognized GunUpgrade {1}", name, upgrade);
                break;
        }
    }
    
    /// <summary>
    /// Reset all the gun's properties to the values they had before being modified by UpgradeGun.
    /// </summary>
    public void ResetUpgrades()
    {
        if (mIsUpgraded)
        {
            mIsUpgraded = false;
            // Assumes Damage still has the length it had when the originals were saved.
            for (int i = 0; i < Damage.Length; ++i)
            {
                Damage[i].DamAmount = mOriginalDamage[i];
                Damage[i].DamRadius = mOriginalDamageRadius[i];
                Damage[i].DamType = mOriginalDamageType[i];
            }
            mOriginalDamage = null;
            mOriginalDamageRadius = null;
            Accuracy.Accuracy = mOriginalAccuracy;
            ClipSize = mOriginalClipSize;
            ReloadTime = mOriginalReloadTime;
            FullClipDamageModifier = mOriginalFullClipDamageModifier;
            EmptyClipDamageModifier = mOriginalEmptyClipDamageModifier;
            LowHealthDamageModifier = mOriginalLowHealthDamageModifier;
            FreeShotProbability = mOriginalFreeShotProbability;
        }
    }

    public void SetLaserTarget(Vector3 target)
    {
        mHasLaserTarget = true;
        mLaserTarget = target;
    }

    public void ClearLaserTarget()
    {
        mHasLaserTarget = false;
    }

    public void SetLaserForCoverView()
    {
        SetLaserMaterial(LaserMaterial_CoverView);
    }

    public void SetLaserForSideView()
    {
        SetLaserMaterial(LaserMaterial_SideView);
    }

    private void SetLaserMaterial(Material mat)
    {
        if (mat != null && mat != mCurrentLaserMaterial)
        {
            mCurrentLaserMaterial = mat;
            if (mLaserLine != null)
            {
                mLaserLine.material = mat;
            }
            if (mLaserStartLine != null)
            {
                mLaserStartLine.material = mat;
            }
        }
    }

    public bool HasLaserPoints()
    {
        return mLaserPoints.Count > 0;
    }

    public void AddLaserPoint(Vector3 point)
    {
        mLaserPoints.Add(point);
    }

    public void ClearLaserPoints()
    {
        mLaserPoints.Clear();
    }

    public void Jam(float time)
    {
        // Jams stack from whichever is later, now or the current end. If jammed until 5, Jam(2) at
        // time 3 ends at 7, and at time 6 it ends at 8.
        mJamEndTime = Mathf.Max(mJamEndTime, Time.time) + time;
    }

    private static Color OnTargetLaserColor = new Color(0.9f, 0.094f, 0.094f, 1f);
    private static Color DefaultLaserColor = new Color(1f, 0.6f, 0.0f, 1f);
    private static int mDefaultWeaponRaycastMask = 0;

    // ---------------------------------
    // PUBLIC METHODS
    // ---------------------------------

    public override void PostSelect()
    {
    }

    /// <summary>
    /// When the gun is deselected, make sure firing and reloading are stopped
    /// </summary>
    public override void PostDeselect()
    {
        if (IsFiring)
        {
            StopFiring();
        }

        if (mIsReloading)
        {
            StopReload(false);
        }
    }

    private void OnDisable()
    {
        if (IsFiring)
        {
            StopFiring();
        }
    }

    public override void Awake()
    {
        base.Awake();
        mNextShotTime = 0;
        // Guns start empty; ammo comes from LoadInitialAmmo or SetFullClip.
        CurrentAmmo = 0;
        InitVFXPools();
    }

    private void Start()
    {
        CacheBulletInfo();

        if (LaserType != null)
        {
            // Only activate on the player, since this is setup from Character as well
            if (Owner == null || !Owner.CompareTag("Player"))
            {
                return;
            }

            mLaser = (GameObject)Object.Instantiate(LaserType);
            if (mLaser != null)
            {
                mLaser.transform.parent = transform;
                mLaser.transform.localPosition = LaserOffset;
                mLaser.transform.localRotation = Quaternion.identity;
                mLaserLine = mLaser.GetComponent<LineRenderer>();
                if (mLaserLine)
                {
                    mLaserLine.useWorldSpace = true;
                    // A gravity bullet needs the full arc of vertices; a straight laser needs two.
                    int ctPoints = IsBulletUsingGravity() ? TRAJECTORY_SEGMENTS : 2;                
                    mLaserLine.SetVertexCount(ctPoints);
                    mLaserLine.enabled = true;

                    if (LaserMaterial_SideView != null)
                    {
                        mLaserLine.material = LaserMaterial_SideView;
                    }
                    mCurrentLaserMaterial = mLaserLine.material;
                }

                // Laser objects start hidden until LaserEnable is set.
                mLaser.gameObject.SetActive(false);
            }

            if (mLaserStartLength > 0)
            {
                mLaserStart = (GameObject)Object.Instantiate(LaserType);
                mLaserStart.transform.parent = transform;
                mLaserStart.transform.localPosition = LaserOffset;
                mLaserStart.transform.localRotation = Quaternion.identity;
                mLaserStartLine = mLaserStart.GetComponent<LineRenderer>();
                if (mLaserStartLine)
                {
                    mLaserStartLine.useWorldSpace = true;
                    mLaserStartLine.SetVertexCount(2);
                    mLaserStartLine.enabled = true;
                    mLaserStartLine.material = mCurrentLaserMaterial;
                }
                mLaserStart.gameObject.SetActive(false);
            }
        }
    }

    public void Update()
    {
        // Runs once per reload, because Reload zeroes mReloadAddAmmoTime.
        if (mAmmoStore != null && mReloadAddAmmoTime > 0 && Time.time > mReloadAddAmmoTime)
        {
            Reload(mAmmoStore);
        }

        if (mFiringSoundInstance != null)
        {
            // Avoid the rate-of-fire pitch variation when characters are frozen
            bool isSoundPaused = mFiringSoundInstance.IsPaused;
            bool isFrozen = Time.deltaTime == 0;
            
            // Pause and resume follow deltaTime every frame, so the loop resumes as soon as time
            // runs again.
            if (isFrozen && !isSoundPaused)
            {
                mFiringSoundInstance.Pause();
            }
            else if (isSoundPaused && !isFrozen)
            {
                mFiringSoundInstance.UnPause();
            }
        }
    }

    public void LateUpdate()
    {
        if (mLaser != null && mLaser.gameObject.activeSelf)
        {
            float totalLength = 0.0f;
            if (mLaserLine)
            {
                if (HasLaserPoints())
                {
                    int ctPoints = mLaserPoints.Count;

                    Vector3 p0 = mLaserPoints[0];
                    bool isFoundSplit = false;
                    int splitPointCount = 0;
                    Vector3 splitPoint = p0;
                    for (int i = 0; i < ctPoints; ++i)
                    {
                        Vector3 offset = mLaserPoints[i] - p0;
                        float segmentLength = offset.magnitude;
                        // The first point that reaches mLaserStartLength marks where the start
                        // line hands over to the main line.
                        if (!isFoundSplit && totalLength + segmentLength >= mLaserStartLength)
                        {
                            isFoundSplit = true;
                            splitPointCount = i - 1;
                            splitPoint = p0 + offset.normalized * (mLaserStartLength - totalLength);
                        }
                        totalLength += segmentLength;
                    }

                    // If the whole path is shorter than mLaserStartLength, the start line draws
                    // all of it and the main line is emptied.
                    if (!isFoundSplit)
                    {
                        mLaserStartLine.SetVertexCount(ctPoints);
                        mLaserLine.SetVertexCount(0);
                        for (int i = 0; i < ctPoints; ++i)
                        {
                            mLaserStartLine.SetPosition(i, mLaserPoints[i]);
                        }
                    }
                    else
                    {
                        mLaserStartLine.SetVertexCount(splitPointCount + 2);
                        mLaserLine.SetVertexCount(ctPoints - splitPointCount);

                        for (int i = 0; i <= splitPointCount; ++i)
                        {
                            mLaserStartLine.SetPosition(i, mLaserPoints[i]);
                        }
                        mLaserStartLine.SetPosition(splitPointCount + 1, splitPoint);
                        mLaserLine.SetPosition(0, splitPoint);
                        int beginIndex = splitPointCount + 1;
                        for (int i = beginIndex; i < ctPoints; ++i)
                        {
                            mLaserLine.SetPosition(1 + i - beginIndex, mLaserPoints[i]);
                        }
                    }
                }
                else
                {
                    Vector3 p0 = mLaserStart.transform.position;
                    // With no target set, the laser reaches 100 local units along the start
                    // object's X axis.
                    Vector3 p1 = mLaserStart.transform.TransformPoint(new Vector3(100, 0, 0));
                    if (mHasLaserTarget)
                    {
                        p1 = mLaserTarget;
                    }
                    if (IsBulletUsingGravity())
                    {
                        Vector3 dir = (p1 - p0).normalized;
                        const float timeStep = 0.1f;

                        // The drawn arc uses only the minimum pitch adjustment.
                        if (mBullet.InitialPitchAdjustmentMin != 0)
                        {
                            dir = AdjustDirection(dir, mBullet.InitialPitchAdjustmentMin);
                        }

                        Vector3 prevPos = p0;
                        Vector3 normal = Vector3.zero;
                        // Ten points 0.1 seconds apart draw the first 0.9 seconds of flight. The
                        // start line is not repositioned in this branch.
                        mLaserLine.SetVertexCount(TRAJECTORY_SEGMENTS);
                        {
                            for (int i = 0; i < TRAJECTORY_SEGMENTS; ++i) {
                                float elapsedTime = i * timeStep;
                                Vector3 pos = CalculateBulletPositionAtTime(p0, dir, elapsedTime);
                                normal = (pos - prevPos);
                                prevPos = pos;
                                totalLength += normal.magnitude;

                                mLaserLine.SetPosition(i, pos);
                            }                            
                        }
                    }
                    else
                    {
                        Vector3 offset = p1 - p0;
                        Vector3 dir = offset.normalized;
                        totalLength = offset.magnitude;
                        // The first stretch, at most mLaserStartLength (2) units, goes to the
                        // start line and the rest to the main line. A target 1.5 units away leaves
                        // the main line with zero length.
                        float firstSegmentLength = Mathf.Min(totalLength, mLaserStartLength);
                        Vector3 pmid = p0 + dir * firstSegmentLength;
                        mLaserStartLine.SetVertexCount(2);
                        mLaserLine.SetVertexCount(2);
                        mLaserStartLine.SetPosition(0, p0);
                        mLaserStartLine.SetPosition(1, pmid);
                        mLaserLine.SetPosition(0, pmid);
                        mLaserLine.SetPosition(1, p1);
                    }
                }

                Color laserColor = IsOnTarget ? OnTargetLaserColor : DefaultLaserColor;
                Color startLaserColor = laserColor;
                Color endLaserColor = laserColor;
                // The start line fades in from fully transparent at the muzzle.
                startLaserColor.a = 0;

                mLaserStartLine.SetColors(startLaserColor, laserColor);

                if (mOwnerCharacter != null)
                {
                    CSVestibule vestibuleState = mOwnerCharacter.State<CSVestibule>();
                    if (vestibuleState != null && vestibuleState.IsActive() && vestibuleState.VestibuleObject != null)
                    {
                        // While a vestibule state with an object is active, the far end of the
                        // laser also fades to transparent.
                        endLaserColor.a = 0f;
                    }
                }

                mLaserLine.SetColors(laserColor, endLaserColor);
            }
        }
    }

    #region Bullet trajectory calculation
    /// <summary>
    /// Calculates position if bullet is launched in direction startDir with initialPitchAdjustment
    /// offset after timeElapsed seconds.
    /// </summary>
    public Vector3 CalculateBulletPositionAtTime(Vector3 startPos, Vector3 startDir, float timeElapsed)
    {
        // Constant-acceleration motion. At speed 20 after 0.5 seconds, the bullet is 10 units
        // along startDir and about 1.23 units lower under the default gravity of 9.81. Requires a
        // cached bullet.
        Vector3 pos = startPos +
            startDir * mBullet.InitialSpeed * timeElapsed +
            0.5f * Physics.gravity * (timeElapsed * timeElapsed);

        return pos;
    }
    #endregion

    public override void OnDestroy()
    {
        base.OnDestroy();

        this.LastFiredInAssembly = null;

        mLaser = null;
        mLaserStart = null;
        mLastProjectile = null;
        mLaserLine = null;
        mLaserStartLine = null;
        mCurrentLaserMaterial = null;
        mInventoryItem = null;
        mFiringSoundInstance = null;
        mReloadSoundInstance = null;
        mAmmoStore = null;
    }

    public Vector3 GetFireDirection(Vector3 aimDirection)
    {
        if (mBullet != null && mBullet.InitialPitchAdjustmentMin != 0)
        {
            return AdjustDirection(aimDirection, mBullet.InitialPitchAdjustmentMin);
        }
        return aimDirection;
    }

    // ------------------------------
    // PRIVATE / PROTECTED METHODS
    // ------------------------------
    private Vector3 AdjustDirection(Vector3 direction, float pitchAdjustment)
    {
        // Rotates about the horizontal axis perpendicular to the aim, so only pitch changes;
        // positive values tilt the shot upward.
        Vector3 vecPerp = Vector3.Cross(direction, Vector3.up);
        Quaternion quat = Quaternion.AngleAxis(pitchAdjustment, vecPerp);
        return quat * direction;
    }

    private int AddAmmo(AmmoStore store, int desiredAmmo) {
        int amount = store.RemoveAmmo(AmmoType, desiredAmmo);
        CurrentAmmo += amount;
        UpdateAmmoIndicator();
        return amount;
    }

	/// <summary>
	/// Do everything involved in launching the actual projectile.
	/// NOTE: This is a little weird now, since there are normally two bullets fired from one gun, one for
	/// actual damaging and one for effects. The origin/effectOrigin, direction/effectDirection, damageModifier, and 
	/// bShouldHit parts are not relevant to the effect bullet object. The effect bullet is just like a slave that 
	/// follows the master around.
	/// 
	/// An exception: if it's an instant hit gun, there won't be an effect bullet. The effect bullet handles
	/// the calculation and propagation of bullet holes and trails.
	/// </summary>
	private bool FireProjectile(Vector3 origin, Vector3 direction, Vector3 effectOrigin, 
		float damageModifier, bool bShouldHit, bool bAllowPlayerControllerOverride, AssemblyActivationTracker firedInAssembly)
	{
		bool bDidDamageTarget = false;
		GameObject projectileObject = null;
		Bullet bullet = null;

		// Spawn our Bullet Prefab
		if (BulletType != null)
		{
            projectileObject = GunVFXPool.Spawn(BulletType, origin, Quaternion.LookRotation(direction));
			if (projectileObject != null)
			{
                bullet = projectileObject.GetComponent<Bullet>();
			}
		}

		// INSTANT HIT
        if (IsInstantHit)
		{
			Vector3 vecHitOffset = Vector3.zero;
			Vector3 hitPos = Vector3.zero;
            Vector3 hitNormal = Vector3.zero;
			GameObject hitObject = null;
            DamageTargets.TargetData hitTarget = null;

			// A player shot that passed the hit test skips raycasting. It takes the point, normal
			// and object that the PlayerController already resolved under the reticule.
			if (bAllowPlayerControllerOverride && mOwnerPlayerController && mOwnerCharacterAim && bShouldHit)
			{
				// Use actual target as reticule computed near front of shooter. We don't
				// raycast at all since PlayerController takes aim target from reticule
				hitPos = mOwnerCharacterAim.AimTarget;
                hitNormal = mOwnerPlayerController.AimedAtNormal;
                hitObject = mOwnerPlayerController.AimedAtObject;
                
				// Use a projectile to calculate our new forward direction
                vecHitOffset = hitPos - effectOrigin;
				// Direction is rebuilt from the effect origin, so the visual bullet heads for the
				// reticule point.
				direction = vecHitOffset.normalized;

				// Apply damage to any target we hit
                float damage = 0.0f;
                if (mOwnerPlayerController.AimedAtDamageTarget != null)
                {
                    hitTarget = mOwnerPlayerController.AimedAtDamageTargetData;
                    damage = ApplyHit(effectOrigin, hitPos, hitObject, hitTarget, damageModifier);
					bDidDamageTarget = damage > 0.0f;
				}

				// Play impact effects for any object we touched (even if1 we didn't damage)
                if (mOwnerPlayerController.AimedAtObject != null)
                {
                    PlayImpact(hitObject, hitTarget, hitPos, hitNormal, damage);
				}
            }
			else
			{
				// Only this raycast path applies Offset; the override path and the visual bullet
				// keep their own origins.
				origin = origin + direction * Offset; // apply fire offset

				// Use normal raycast
                DamageTargets.RaycastHit raycast = new DamageTargets.RaycastHit();
				float damage = 0;
				if (bShouldHit)
				{
					damage = DamageRaycast(origin, direction, MaxRange, damageModifier, out raycast);
                    bDidDamageTarget = raycast.IsHit;
                    hitObject = raycast.HitObject;
                    hitTarget = raycast.HitTarget;
                    hitPos = raycast.HitPosition;
                    // The surface normal is approximated as facing straight back along the shot.
                    hitNormal = -direction;
                    if (bDidDamageTarget)
					{
                        vecHitOffset = hitPos - origin;
					}
				}

				// Play impact effects for any object we touched (even if1 we didn't damage)
				// If we didn't connect with an object, that is determined by the bulletholesystem
				// in FX_BulletTracer
                bool isNearPlayer = false;
				if (bDidDamageTarget)
                {
                    PlayImpact(hitObject, hitTarget, hitPos, hitNormal, damage);
				}
                else
                {
                    // When nothing was damaged, the end point defaults to MaxRange along the shot.
                    // The scan below shortens it to the nearest non-trigger collider whose object
                    // is not the owner, so impacts and tracers stop at walls.
                    vecHitOffset = direction.normalized * MaxRange;
				
                    // Run this twice to SingleCast if we hit anything solid, for audio-tweaking.
                    RaycastHit output = new RaycastHit();
                    output.distance = float.MaxValue;
                    RaycastHit[] allHits = Physics.RaycastAll(origin, direction.normalized, MaxRange,
                        DefaultWeaponRaycastMask);
                    for (int i = 0; i < allHits.Length; ++i) {
                        if (allHits[i].collider == null)
                            continue;

                        // Ignore Triggers
                        if (allHits[i].collider.isTrigger)
                            continue;

                        // Ignore owner.
                        if (allHits[i].collider.gameObject == Owner)
                            continue;
                    
                        if (allHits[i].distance < output.distance) {
                            output = allHits[i];
                        }
                    }
                    if (output.collider != null)
                    {
                        hitPos = output.point;
                        hitObject = output.collider != null ? output.collider.gameObject : null;
                        hitNormal = output.normal;
                        vecHitOffset = output.point - origin;
                    }

                    if (hitObject)
                    {
                        PlayImpact(hitObject, null, hitPos, hitNormal, damage);
                    }

                    isNearPlayer = HandleNearPlayerAudio(origin, origin + vecHitOffset, output.collider);
				}

                // Debug line renderer
                Color lineColor = bDidDamageTarget ? Color.red : isNearPlayer ? Color.blue : Color.green;
                Debug.DrawLine(origin, hitPos, lineColor, 1.0f);
			}

            // Set Bullet Visual Effect, in instant hit, it is only a visual effect
            if (projectileObject != null)
            {
                projectileObject.transform.position = effectOrigin;
                // Default to its original orientation if no offset is needed
                projectileObject.transform.rotation = Quaternion.LookRotation(vecHitOffset);

                // Bullet will behave like bullets launch.
                if (bullet)
                {
                    if (bullet.InitialSpeed > 0)
                    {
                        // The visual bullet lives just long enough to reach the hit point: 30
                        // units at speed 150 gives a MaxAge of 0.2 seconds. With speed 0, MaxAge
                        // is left unchanged.
                        float f = vecHitOffset.magnitude / bullet.InitialSpeed;
                        bullet.MaxAge = f;
                    }
                    bullet.SetAsEffectPartner();
                    // Launched with a damage modifier of 0, because instant-hit damage was already
                    // applied above.
                    LaunchBulletProjectile(effectOrigin, direction, bullet, 0, firedInAssembly);
                }
                else
                {
                    FX_BulletTracer beam = projectileObject.GetComponent<FX_BulletTracer>();
                    if (beam != null)
                    {
                        beam.TraceBullet(effectOrigin, effectOrigin + vecHitOffset);
                    }
                }
            }
        }

		// PROJECTILE, has both a damaging and non-damaging bullet
		else if (bullet != null)
		{
			// When the logical origin is the muzzle, one bullet does both jobs. Otherwise the
			// damaging bullet flies from the aim origin, and an effect bullet flies from the
			// muzzle toward the reticule.
			if (origin == effectOrigin)
			{
				LaunchBulletProjectile(origin, direction, bullet, damageModifier, firedInAssembly);
			}
			else
			{
				Vector3 fxDir;
				Bullet fxBullet = GetEffectBullet(origin, direction, effectOrigin, out fxDir);
				bullet.SetEffectPartner(fxBullet);
				LaunchBulletProjectile(origin, direction, bullet, damageModifier, firedInAssembly);

				LaunchBulletProjectile(effectOrigin, fxDir, fxBullet, 0.0f, firedInAssembly);
			}
		}

		return bDidDamageTarget;
	}

    #region PlayImpact

    public void PlayImpact(GameObject hitObject, DamageTargets.TargetData hitTarget, Vector3 hitPosition, Vector3 hitNormal, float damageAmount)
    {
        PlayImpactEffect(hitObject, hitTarget, hitPosition, hitNormal, damageAmount);
        PlayImpactSound(hitObject, hitTarget, damageAmount);

        // Explosive gel uses this PlayImpact() path to create its explosion effect, so it gets no sparks.
        if (this.AmmoType != AmmoTypes.ExplosiveGel)
        {
            Sparks.Spark(hitPosition, this.Owner);
        }

        // Spark AI sensors when bullet hits general surfaces
        if (hitTarget == null)
        {
            // Lifts the alert point 3 cm off the surface along the normal.
            const float kSparkSmoothing = 0.03f;
            Vector3 position = hitPosition + hitNormal * kSparkSmoothing;
            AIManager.Instance.SendStealthEvent(StealthDef.StealthEventType.BulletImpact, this.gameObject, position, this.LastFiredInAssembly);
        }
    }

    protected void PlayImpactEffect(GameObject hitObject, DamageTargets.TargetData hitTarget, Vector3 hitPos, Vector3 hitNormal, float damageAmount)
    {
        // Was anything special defined to spawn on impacts?
        // (actually instantiating is handled elsewhere)
        if (hitObject.GetComponent<DamageEffects>() == null)
        {
            if (DefaultImpactEffect != null)
            {
                // Keeps the effect 1 cm off the surface, and it is skipped when the hit object has
                // its own DamageEffects.
                const float kEffectNormalOffset = 0.01f;
                GunVFXPool.Spawn(DefaultImpactEffect, hitPos + hitNormal * kEffectNormalOffset, Quaternion.LookRotation(hitNormal) * DefaultImpactEffect.transform.rotation); 
            }            
        }
    }

    protected void PlayImpactSound(GameObject hitObject, DamageTargets.TargetData hitTarget, float damageAmount)
    {
        // always play custom hit target sound if defined
        if (hitTarget != null && hitTarget.OverrideImpactSound != null)
        {
            // Precedence is the target's override sound, then the player (only when damaged), then
            // any Character with a head-shot check, then plain objects.
            hitTarget.OverrideImpactSound.Play(gameObject, SoundVolume);
        }
        else if (hitObject.CompareTag("Player"))
        {
            if (damageAmount > 0)
            {
                if (ImpactPlayerSound != null)
                {
                    ImpactPlayerSound.Play(gameObject, SoundVolume);
                }
            }
        }
        else if (hitObject.GetComponent<Character>() != null)
        {
            if (hitTarget != null && hitTarget.IsHeadShot && ImpactEnemyHeadSound != null)
            {
                ImpactEnemyHeadSound.Play(gameObject, SoundVolume);
            }
            else if (ImpactEnemySound != null)
            {
                ImpactEnemySound.Play(gameObject, SoundVolume);
            }
        }
        else if (ImpactObjectSound != null)
        {
            ImpactObjectSound.Play(gameObject, SoundVolume);
        }
    }

    private Bullet GetEffectBullet(Vector3 origin, Vector3 direction, Vector3 effectOrigin, out Vector3 effectDir)
    {
        // DirEffect only uses players reticule in direction as basis
        Vector3 targetPos = mOwnerCharacterAim.AimTarget;
        // Requires mOwnerCharacterAim. The passed direction is ignored; the effect bullet aims
        // from the muzzle at the reticule.
        effectDir = (targetPos - effectOrigin).normalized;

        GameObject bulletObject = GunVFXPool.Spawn(BulletType, effectOrigin, Quaternion.LookRotation(effectDir));
        return bulletObject.GetComponent<Bullet>();
    }
    #endregion

    /// <summary>
    /// Handles whether or not the player should "hear" being shot at. Casts against around the player
    /// to see if we would have possibly hit them based on their facing. 
    /// </summary>
    /// <param name="start">The start position of the raycast.</param>
    /// <param name="end">The end position of the raycast.</param>
    /// <param name="missCollider">Collider that we missed that is closest to the incoming bullet trajectory.</param>
    /// <returns>Whether or not the miss was near the player.</returns>
    public bool HandleNearPlayerAudio(Vector3 start, Vector3 end, Collider missCollider)
    {
        bool isMissNearPlayer = false;

        // Check for audio indicators near player
        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
        // Skipped when the shooter is the player.
        if (playerObject != null && playerObject != Owner)
        {
            WeaponMissAudioListener missListener = playerObject.GetComponent<WeaponMissAudioListener>();
            if (missListener != null)
            {
                // Try to hit the penumbra of the player
                if (missListener.CheckBulletBy(start, end))
                {
                    isMissNearPlayer = true;
                }
                else
                {
                    // Else, try to hit the dangerousObjects list
                    missListener.HandleMissImpact(end, missCollider);
                }
            }
        }

        return isMissNearPlayer;
    }
    #region LaunchProjectile
    private void LaunchBulletProjectile(Vector3 origin, Vector3 direction, Bullet bullet, float damageModifier, AssemblyActivationTracker firedInAssembly)
    {
        // The pitch is drawn fresh on every launch from the cached prefab's range, not the spawned
        // bullet's. The laser arc uses only the minimum, so the drawn arc matches a launch exactly
        // only when min and max are equal.
        mInitialPitchAdjustment = Random.Range(mBullet.InitialPitchAdjustmentMin, mBullet.InitialPitchAdjustmentMax);
        if (mInitialPitchAdjustment != 0)
        {
            direction = AdjustDirection(direction, mInitialPitchAdjustment);
        }

        bullet.Instigator = Owner != null ? Owner : null;

        // Update our bullet
        bullet.transform.position = origin;
        bullet.transform.localRotation = Quaternion.LookRotation(direction);
        bullet.InitialDirection = direction;
        bullet.SourceGun = this;
        bullet.FiredInAssembly = firedInAssembly;
        bullet.InitVelocity(direction, bullet.InitialSpeed);
        bullet.Damage = Damage;
        bullet.DamageModifier = damageModifier;
        // Owner must be non-null here, because its collider is read directly.
        bullet.IgnoreCollision(Owner.collider);

        if (mOwnerCharacter != null)
        {
            if (mOwnerCharacter.CurrentProjectileIgnoreBounds)
            {
                bullet.IgnoreCollisionBounds(mOwnerCharacter.CurrentProjectileIgnoreBounds);
            }

            CSVestibule vestibuleState = mOwnerCharacter.State<CSVestibule>();
            if (vestibuleState != null && vestibuleState.IsActive() && vestibuleState.VestibuleObject != null)
            {
                bullet.IgnoreCollision(vestibuleState.VestibuleObject.collider);
            }
        }

        bullet.OnLaunch();

        mLastProjectile = bullet.gameObject;
    }
    #endregion

    private static Vector3 RandomDirectionVector(Vector3 v, float angleDegrees)
    {
        // Halving turns the total spread into a plus-or-minus range. A spread of 10 gives a yaw
        // within ±5 degrees, which the integer roll of 0 to 359 then spins around the aim axis.
        angleDegrees *= 0.5f; // range of 360deg implied, but want to express total interval as range
        Quaternion randRot =
            Quaternion.LookRotation(v) *
            Quaternion.Euler(0, 0, (float)UnityEngine.Random.Range(0, 360)) *
            Quaternion.Euler(0, UnityEngine.Random.Range(-angleDegrees, angleDegrees), 0);
        return randRot * Vector3.forward;
    }

    // ------------------------------
    // PRIVATE METHODS
    // ------------------------------
    private void UpdateAmmoIndicator()
    {
        if (AmmoIndicator)
        {
            AmmoIndicator.SetActive(CurrentAmmo > 0);
        }
    }

    public void InitVFXPools()
    {
        // NOTE the numbers below bust be >= the max number of particles that can be alive at a given time
        // the given pool sizes must be large enough to avoid particles disappearing while still alive
        // but pools should also not be much larger than needed since large pools have an overhead cost
        const PoolLimitType kPoolLimitType = PoolLimitType.FIFOLimit;
        // Six pooled bullets are kept per pellet of a shot.
        GunVFXPool.InitPool(BulletType, 6 * BulletsPerShot, 6 * BulletsPerShot, kPoolLimitType);  // with prewarm overhead
        // A RateOfFire of 10 pools 4 impacts and 1 pools 1, each multiplied by BulletsPerShot.
        // Pools are sized from the values at Awake, so later changes do not resize them.
        int impactPoolSize = Mathf.CeilToInt(RateOfFire * 0.4f);
        GunVFXPool.InitPool(DefaultImpactEffect, impactPoolSize * BulletsPerShot,  impactPoolSize * BulletsPerShot, kPoolLimitType);  // without prewarm overhead
        GunVFXPool.InitPool(BackfireEffect,  2, 2, kPoolLimitType);  // with prewarm overhead
        GunVFXPool.InitPool(MuzzleFlashEffect,  6, 6 * BulletsPerShot, kPoolLimitType);  // with prewarm overhead

        if (BulletType != null) {
            // Only the prefab root is searched here, while CacheBulletInfo also looks in children.
            Bullet bullet = BulletType.GetComponent<Bullet>();
            InitDeathEffectPool(bullet, impactPoolSize * BulletsPerShot);
        }
    }

    /// <summary>
    /// if this has a bullet that must use dealth effect it will init pools for the death effects
    /// if no death effect (but still a bullet) don't bother initing a pool since we won't be using it
    /// </summary>
    public static void InitDeathEffectPool(Bullet bullet, int poolSize) {
        if (bullet != null) {
            foreach (GameObject deathEffect in bullet.DeathEffects) {               
                GunVFXPool.InitPool(deathEffect, poolSize, poolSize, PoolLimitType.FIFOLimit);
            }
        }
    }

    // ------------------------------
    //  INTERNAL CLASSES
    // ------------------------------
    [System.Serializable]
    public class AccuracyInfo
    {
        // shooting angle variations imposed when accuracy test fails (only affects instant-hit)
        public float AngleToMissByMin = 0.25f; // max angle by which to deviate when we attempt to miss
        public float AngleToMissByMax = 0.5f; // max angle by which to deviate when we attempt to miss

		public float FireSpreadMin;                    // direction deviation for bullets firred after the first one
		public float FireSpreadMax;                    // direction deviation for bullets firred after the first one

        // designer-specified parameters (0.0-1.0 where 1.0 is max accuracy)
        public float Accuracy = 1f; // probability shot will hit intended target
    }
}
