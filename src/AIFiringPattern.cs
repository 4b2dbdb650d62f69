using UnityEngine;

/// <summary>
/// Runs an AI's shooting as a cycle. PrepareToFire waits, Burst fires shots (each delayed through
/// Tell when Tell &gt; 0), and Pause separates bursts. NotAiming is a break in cover or in the open
/// before StartPattern begins a new cycle. Accuracy ramps from AccuracyMin to AccuracyMax from the
/// start of each cycle.
/// </summary>
[AddComponentMenu("Welvidex/AI/AI Firing Pattern")]
public class AIFiringPattern : MonoBehaviour
{
    [System.Serializable]
    public class PatternData
    {
        public string Name;
        public float AccuracyMin = 0.25f;
        public float AccuracyMax = 1f;
        public float AccuracyIncreaseTimeMin = 2f;
        public float AccuracyIncreaseTimeMax = 2f;
        public float AccuracyPlayerModMin;
        public float AccuracyPlayerModMax = 1f;
        public float AccuracyPlayerModTimeMin = 1f;
        public float AccuracyPlayerModTimeMax = 2f;
        public float AccuracyOffscreenMod = 1f;
        public bool ScaleAccuracyOnNumEnemies = true;
        public float WaitTimeBeforeFireSequenceMin;
        public float WaitTimeBeforeFireSequenceMax = 1f;
        public int BurstCountMin = 1;
        public int BurstCountMax = 2;
        public float BurstPauseMin = 1f;
        public float BurstPauseMax = 3f;
        public int ShotCountMin = 3;
        public int ShotCountMax = 5;
        public float TimeInCoverMin = 2f;
        public float TimeInCoverMax = 5f;
        public float OpenCombatBreakTimeMin = 2f;
        public float OpenCombatBreakTimeMax = 5f;
        /// <summary>
        /// Seconds of delay before each shot. A value of 0 or less fires with no Tell phase.
        /// </summary>
        public float Tell;
    }

    public enum PatternPhases
    {
        Stopped,
        PrepareToFire,
        Burst,
        Tell,
        Pause,
        NotAiming
    }

    /// <summary>
    /// Initial pattern to employ for AI behavior.
    /// </summary>
    public PatternData Pattern;

    private Character mCharacter;
    private CharacterAim mCharacterAim;
    private AIController mAIController;
    private WeaponSet mWeaponSet;
    private CharacterViewportBounds mCharacterViewportBounds;
    private float mDamageModifier = 1f;

    private int mBurstCount;
    private int mBurstIndex;
    private int mShotCount;
    private int mShotIndex;
    private float mWaitTimeBeforeFireSequence;
    private float mPhaseEndTime;
    private float mAccuracyStartTime;
    private float mAccuracyIncreaseTime;
    private float mCurrentAccuracy;

    /// <summary>
    /// Static, so one player-cover time is shared by every AI. It stays 0 until PlayerLeftCover is
    /// first called.
    /// </summary>
    private static float mPlayerCoverTime;
    private float mPlayerModTime;

    /// <summary>
    /// Pattern being used to control behavior.
    /// </summary>
    public PatternData CurrentPattern
    {
        get;
        private set;
    }

    /// <summary>
    /// What phase in the firing pattern we are currently in.
    /// </summary>
    public PatternPhases CurrentPhase
    {
        get;
        private set;
    }

    /// <summary>
    /// Whether the AI is currently in a firing pattern.
    /// </summary>
    public bool IsActive
    {
        get
        {
            return CurrentPhase != PatternPhases.Stopped;
        }
    }

    /// <summary>
    /// Whether the AI is currently aiming.
    /// </summary>
    public bool IsAiming
    {
        get
        {
            // Tell and PrepareToFire do not count as aiming, although RequestAim runs during
            // PrepareToFire.
            return (CurrentPhase == PatternPhases.Burst ||
                    CurrentPhase == PatternPhases.Pause);
        }
    }

    /// <summary>
    /// Whether the AI is currently shooting.
    /// </summary>
    public bool IsShooting
    {
        get
        {
            return CurrentPhase == PatternPhases.Burst;
        }
    }

    /// <summary>
    /// Whether the AI is being suppressed.
    /// </summary>
    public bool IsSuppressing
    {
        get;
        set;
    }

    /// <summary>
    /// Sets the current firing pattern.
    /// </summary>
    /// <param name="pattern">The pattern to use.</param>
    public void SetPattern(PatternData pattern)
    {
        CurrentPattern = pattern;
    }

    /// <summary>
    /// Starts following the current firing pattern.
    /// </summary>
    public void StartPattern()
    {
        // If AIManager refuses, nothing changes. From NotAiming this is retried every frame once
        // the break has ended.
        if (CurrentPattern != null && AIManager.Instance.RequestShooting(mAIController))
        {
            // PrepareToFire below replaces this phase before the method returns.
            CurrentPhase = PatternPhases.Burst;

            // Each new pattern restarts the accuracy ramp from AccuracyMin.
            mCurrentAccuracy = CurrentPattern.AccuracyMin;
            mAccuracyStartTime = Time.time;
            mAccuracyIncreaseTime = Random.Range(CurrentPattern.AccuracyIncreaseTimeMin, CurrentPattern.AccuracyIncreaseTimeMax);
            mWaitTimeBeforeFireSequence = Random.Range(CurrentPattern.WaitTimeBeforeFireSequenceMin, CurrentPattern.WaitTimeBeforeFireSequenceMax);
            mPlayerModTime = Random.Range(CurrentPattern.AccuracyPlayerModTimeMin, CurrentPattern.AccuracyPlayerModTimeMax);
            // Integer Random.Range excludes the max, so 1 is added, as for shot counts, and the
            // defaults 1 and 2 give one or two bursts.
            mBurstCount = Random.Range(CurrentPattern.BurstCountMin, CurrentPattern.BurstCountMax + 1);
            mBurstIndex = 0;

            PrepareToFire();
        }
    }

    /// <summary>
    /// Stops the current firing pattern.
    /// </summary>
    public void StopPattern()
    {
        AIManager.Instance.ReportStopShooting(mAIController);

        CurrentPhase = PatternPhases.Stopped;
        // With the start time at 0, UpdateAccuracy leaves accuracy at 1 until the next
        // StartPattern.
        mCurrentAccuracy = 1f;
        mAccuracyStartTime = 0;

        if (mWeaponSet.SelectedGun != null)
        {
            mWeaponSet.SelectedGun.IsFiring = false;
        }
    }

    /// <summary>
    /// Stops shoting, so the AI character just aims.
    /// </summary>
    public void StopAiming()
    {
        AIManager.Instance.ReportStopShooting(mAIController);

        CurrentPhase = PatternPhases.NotAiming;

        CSVestibule vestibule = mCharacter.State<CSVestibule>();

        // Break length depends on the cover state: the TimeInCover range applies in cover, and the
        // OpenCombatBreakTime range applies otherwise.
        if (vestibule.IsActive())
        {
            mPhaseEndTime = Time.time + Random.Range(CurrentPattern.TimeInCoverMin, CurrentPattern.TimeInCoverMax);
        }
        else
        {
            mPhaseEndTime = Time.time + Random.Range(CurrentPattern.OpenCombatBreakTimeMin, CurrentPattern.OpenCombatBreakTimeMax);
        }

        if (mWeaponSet.SelectedGun != null)
        {
            mWeaponSet.SelectedGun.IsFiring = false;
        }
    }

    /// <summary>
    /// Called when the player character leaves cover.
    /// </summary>
    public static void PlayerLeftCover()
    {
        mPlayerCoverTime = Time.time;
    }

    /// <summary>
    /// Writes to the Pattern object itself, and the changes add up: ShotCountMin 3 with addShotMin
    /// 2 becomes 5, then 7 on a second call. Accuracy bounds are clamped, so AccuracyMax 1 plus 0.2
    /// stays 1. While CurrentPattern is the same object as Pattern, it sees these changes.
    /// </summary>
    public void ApplyModifiers(float damageModifier, float accuracyIncrease, int addShotMin, int addShotMax)
    {
        mDamageModifier = damageModifier;
        Pattern.AccuracyMin = Mathf.Clamp01(Pattern.AccuracyMin + accuracyIncrease);
        Pattern.AccuracyMax = Mathf.Clamp01(Pattern.AccuracyMax + accuracyIncrease);
        Pattern.ShotCountMin += addShotMin;
        Pattern.ShotCountMax += addShotMax;
    }

    #region MonoBehavior

    /// <summary>
    /// Gets components.
    /// </summary>
    public void Awake()
    {
        mCharacter = GetComponent<Character>();
        DMDebug.ValidateObject(mCharacter, "AIFiringPattern: Missing Character component.");
        mCharacterAim = GetComponent<CharacterAim>();
        DMDebug.ValidateObject(mCharacterAim, "AIFiringPattern: Missing CharacterAim component.");
        mAIController = GetComponent<AIController>();
        DMDebug.ValidateObject(mAIController, "AIFiringPattern: Missing AIController component.");
        // Optional. Without it the offscreen accuracy modifier is never applied.
        mCharacterViewportBounds = GetComponent<CharacterViewportBounds>();

        OnCreated();
    }

    /// <summary>
    /// Starts the initial firing pattern.
    /// </summary>
    public void OnCreated()
    {
        SetPattern(Pattern);
    }

    /// <summary>
    /// Gets the reference to the weapon set.
    /// </summary>
    public void Start()
    {
        Inventory inventory = GetComponent<Inventory>();
        DMDebug.ValidateObject(inventory, "AIFiringPattern: Missing Inventory component.");

        mWeaponSet = inventory.GetItemSet<WeaponSet>();
    }

    public void OnDestroy()
    {
        mCharacter = null;
        mCharacterAim = null;
        mAIController = null;
        mWeaponSet = null;
        mCharacterViewportBounds = null;
    }

    /// <summary>
    /// Handles action logic for the current phase the behavior is in.
    /// </summary>
    public void Update()
    {
        // Accuracy is recomputed every frame, even while the character cannot aim.
        UpdateAccuracy();

        if (CanCharacterAim())
        {
            switch (CurrentPhase)
            {
                case PatternPhases.Stopped:
                    if (!mCharacterAim.IsRecoiling) // dont play shooting animation idle anim while in an aim recoil. Fixes issue #123254 : A.I. plays shooting idle pose while in Hit reaction state
                    {
                        mCharacterAim.AimRequested = false;
                    }
                    break;

                case PatternPhases.PrepareToFire:
                    RequestAim();
                    // Suppression cuts the wait short and starts the burst at once.
                    if (mPhaseEndTime < Time.time || IsSuppressing)
                    {
                        StartBurst();
                    }
                    break;

                case PatternPhases.Burst:
                    UpdateBurst();
                    break;

                case PatternPhases.Tell:
                    UpdateTell();
                    break;

                case PatternPhases.Pause:
                    UpdatePause();
                    break;

                case PatternPhases.NotAiming:
                    if (!mCharacterAim.IsRecoiling)   // dont play shooting animation idle anim while in an aim recoil. Fixes issue #123254 : A.I. plays shooting idle pose while in Hit reaction state
                    {
                         mCharacterAim.AimRequested = false;
                    }
                    if (mPhaseEndTime < Time.time  || IsSuppressing)
                    {
                        // A reloading gun holds the break, and the check repeats each frame until
                        // reloading ends.
                        if (mWeaponSet.SelectedGun == null || mWeaponSet.SelectedGun.IsReloading == false)
                        {
                            StartPattern();
                        }
                    }
                    break;
            }
        }
        else
        {
            // Aiming is dropped but the phase is kept, so the pattern resumes where it was. Phase
            // timers keep running in the meantime.
            mCharacterAim.AimRequested = false;
        }
        
    }

    private void UpdateAccuracy()
    {
        // A start time of 0 marks a stopped pattern, and accuracy is then left at its last value.
        if (mAccuracyStartTime > 0)
        {
            // Each frame starts again from the base ramp value before the multipliers below, so
            // they never compound across frames.
            if (mAccuracyIncreaseTime <= 0)
            {
                mCurrentAccuracy = CurrentPattern.AccuracyMax;
            }
            else
            {
                // Example: AccuracyMin 0.25, AccuracyMax 1, ramp time 2 s and 1 s elapsed give
                // percent 0.5 and accuracy 0.25 + 0.75 × CubicInterpolate(0.5).
                float percent = (Time.time - mAccuracyStartTime) / mAccuracyIncreaseTime;

                if (percent >= 1)
                {
                    mCurrentAccuracy = CurrentPattern.AccuracyMax;
                }
                else
                {
                    float range = CurrentPattern.AccuracyMax - CurrentPattern.AccuracyMin;
                    mCurrentAccuracy = (range * DMCurve.CubicInterpolate(percent)) + CurrentPattern.AccuracyMin;
                }
            }

            // After the player leaves cover, the factor starts at AccuracyPlayerModMin and rises
            // to AccuracyPlayerModMax over mPlayerModTime. After that time no factor is applied. A
            // ramp time of 0 or less applies AccuracyPlayerModMax instead. With the default Min of
            // 0, accuracy is near 0 just after the player leaves cover.
            if (mPlayerModTime <= 0)
            {
                mCurrentAccuracy = mCurrentAccuracy * CurrentPattern.AccuracyPlayerModMax;
            }
            else
            {
                float percent = (Time.time - mPlayerCoverTime) / mPlayerModTime;

                if (percent < 1)
                {
                    float range = CurrentPattern.AccuracyPlayerModMax - CurrentPattern.AccuracyPlayerModMin;
                    float playerMod = (range * DMCurve.CubicInterpolate(percent)) + CurrentPattern.AccuracyPlayerModMin;

                    mCurrentAccuracy = mCurrentAccuracy * playerMod;
                }
            }

            if (AIManager.Instance != null && CurrentPattern.ScaleAccuracyOnNumEnemies)
            {
                mCurrentAccuracy = mCurrentAccuracy * AIManager.Instance.GetAccuracyScaleFromNumAttackingEnemies();
            }

            // Applies only while the character is known to be off screen.
            if (mCharacterViewportBounds != null && !mCharacterViewportBounds.IsOnScreen)
            {
                mCurrentAccuracy *= CurrentPattern.AccuracyOffscreenMod;
            }
        }
    }

    /// <summary>
    /// Requests that the AI aim, but not fire.
    /// </summary>
    private void RequestAim()
    {
        AIManager.Instance.ReportStartShooting(mAIController);

        mCharacterAim.AimRequested = true;
        mCharacterAim.AimTarget = mAIController.GetAimTarget();
    }

    /// <summary>
    /// Starts a round of shooting.
    /// </summary>
    private void StartBurst()
    {
        CurrentPhase = PatternPhases.Burst;

        // Adding 1 makes ShotCountMax reachable, so the defaults 3 and 5 give 3, 4 or 5 shots.
        mShotCount = Random.Range(CurrentPattern.ShotCountMin, CurrentPattern.ShotCountMax + 1);
        mShotIndex = 0;
    }

    /// <summary>
    /// Handles logic for the burst phase of shooting.
    /// </summary>
    private void UpdateBurst()
    {
        RequestAim();

        // An empty magazine ends the burst and starts a break instead of firing.
        if (mWeaponSet.SelectedGun != null && mWeaponSet.SelectedGun.CurrentAmmo == 0)
        {
            // Stop aiming.
            StopAiming();
        }
        else if (CanCharacterShoot())
        {
            // At most one shot per frame, and only when the selected gun is the attached one and
            // reports CanFire.
            if (mWeaponSet.SelectedGun != null &&
                mWeaponSet.AttachedGun == mWeaponSet.SelectedGun &&
                mWeaponSet.SelectedGun.CanFire)
            {
                if (CurrentPattern.Tell > 0)
                {
                    // The shot happens in UpdateTell once the Tell time has passed, and UpdateTell
                    // then returns to Burst.
                    StartTell();
                }
                else
                { 
                    Fire(); 
                    if (mWeaponSet.SelectedGun.CurrentAmmo == 0)
                    {
                        // Stop aiming.
                        StopAiming();
                    }
                    else if (mShotIndex >= mShotCount)
                    {
                        StartPause();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fires the weapon.
    /// </summary>
    private void Fire()
    {
        Gun gun = mWeaponSet.SelectedGun;

        Vector3 origin = gun.LogicalMuzzlePosition;
        // The direction runs from the muzzle to the current aim target, not from the character.
        Vector3 fireDirection = (mCharacterAim.AimTarget - origin).normalized;

        gun.IsFiring = true;

        gun.Fire(fireDirection, mCurrentAccuracy, mDamageModifier, mAIController.AssemblyTracker);
        mShotIndex++;
    }

    private void StartTell()
    {
        CurrentPhase = PatternPhases.Tell;
        mPhaseEndTime = Time.time + CurrentPattern.Tell;
    }

    private void UpdateTell()
    {
        if (Time.time >= mPhaseEndTime)
        {
            Fire();
            if (mWeaponSet.SelectedGun.CurrentAmmo == 0)
            {
                // Stop aiming.
                StopAiming();
            }
            else if (mShotIndex >= mShotCount)
            {
                StartPause();
            }
            else
            {
                CurrentPhase = PatternPhases.Burst;
            }
        }
    }

    /// <summary>
    /// Starts a pause between firing bursts.
    /// </summary>
    private void StartPause()
    {
        // Only reached right after Fire, which uses the selected gun.
        mWeaponSet.SelectedGun.IsFiring = false;
        CurrentPhase = PatternPhases.Pause;
        mPhaseEndTime = Time.time + Random.Range(CurrentPattern.BurstPauseMin, CurrentPattern.BurstPauseMax);
    }

    /// <summary>
    /// Handles logic for the pause phase of shooting.
    /// </summary>
    private void UpdatePause()
    {
        // Suppression skips the pause and starts a new burst without advancing mBurstIndex, so it
        // can keep the AI firing past its burst count.
        if (IsSuppressing)
        {
            StartBurst();
        }
        else
        {
            RequestAim();

            if (mPhaseEndTime < Time.time)
            {
                // With one burst, the first pause that ends leads straight to the break.
                mBurstIndex++;
                if (mBurstIndex < mBurstCount)
                {
                    StartBurst();
                }
                else
                {
                    StopAiming();
                }
            }
        }
    }

    /// <summary>
    /// Prepares the AI to fire.
    /// </summary>
    private void PrepareToFire()
    {
        CurrentPhase = PatternPhases.PrepareToFire;
        mPhaseEndTime = Time.time + mWaitTimeBeforeFireSequence;
    }

    /// <summary>
    /// Returns whether the character can aim.
    /// </summary>
    /// <returns></returns>
    private bool CanCharacterAim()
    {
        if (mCharacter.CurrentState == null)
        {
            return false;
        }

        // Tweaking out the way AI finish each other off. Issue #119186: All A.I. characters perform execution idle anims and then resume firing
        if (!mCharacter.CurrentState.CanAim)
        {
            // An active AIAdvance state lets the character aim even when the current state forbids
            // it.
            if (mAIController.State<AIAdvance>().IsActive() == false)
                return false;
        }
        // Issue #124118, AI can't fire if out of ammo.
        if (mWeaponSet.SelectedGun != null && mWeaponSet.SelectedGun.CurrentAmmo == 0)
        {
            return false;
        }

        // Permission is asked every frame, so AIManager can halt an AI mid-burst. The phase is
        // kept and its timers keep running.
        if (!AIManager.Instance.RequestShooting(mAIController))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns whether the character can shoot.
    /// </summary>
    /// <returns></returns>
    private bool CanCharacterShoot()
    {
        // The selected and attached weapons must match, so a selected weapon that is not attached
        // cannot fire.
        return mWeaponSet.SelectedWeapon != null &&
               mWeaponSet.SelectedWeapon == mWeaponSet.AttachedWeapon &&
               !mCharacter.IsHitReaction &&
               mCharacter.CurrentState.CanShoot;
    }

    #endregion
}
