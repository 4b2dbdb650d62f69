/*
 * Drives upper-body aiming on a character by holding four additive pose clips (up, down, left and
 * right) at a chosen normalized time, and plays an optional additive recoil clip. Awake subscribes
 * to the animation-set event, SetAimConfigInternal checks a config and caches its AnimationStates,
 * and each Update blends the additives in or out and turns the aim target's direction from the
 * shoulder into clip times. The same Update also decides whether the selected gun's laser sight is
 * on, based on the aim flags, recoil weight, reload state and the character's aim phase.
 * mCurrentConfig is the shared state: while it is null, no aim animation runs.
 */
using UnityEngine;

/// <summary>
/// CharacterAim requires the main character Animation component to have
/// 5 additive clips, properly configured:
/// - AimAnimation
/// - AimUpAnimation
/// - AimDownAnimation
/// - AimLeftAnimation
/// - AimRightAnimation
/// - RecoilAnimation (optional)
/// It's possible that some of those animations are "fake", that is, they don't
/// actually have animated curves. That can be used to deactivate part of the
/// system. For example, aiming doesn't work without AimUp and AimDown, but
/// works just fine without AimLeft and AimRight.
/// </summary>
[AddComponentMenu("Welvidex/Character/CharacterAim")]
public class CharacterAim : MonoBehaviour
{
    /// <summary>
    /// One named aim setup, holding the bones and clips for a weapon stance. Up and right limits
    /// are positive and down and left limits are negative, so dividing a clamped angle by its own
    /// limit always gives a ratio from 0 to 1.
    /// </summary>
    [System.Serializable]
    public class AimConfigData
    {
        public string Name;
        public Transform ShoulderBone;
        public Transform HandBone;
        public AnimationClip AimAnimation;
        public AnimationClip AimUpAnimation;
        public AnimationClip AimDownAnimation;
        public AnimationClip AimLeftAnimation;
        public AnimationClip AimRightAnimation;
        public AnimationClip RecoilAnimation;
        public float AimUpMaxAngle = 80f;
        public float AimDownMaxAngle = -80f;
        public float AimLeftMaxAngle = -80f;
        public float AimRightMaxAngle = 80f;

        /// <summary>
        /// Copies each field one by one; the Transform and AnimationClip fields are references, so
        /// the copy shares the same bones and clips.
        /// </summary>
        public AimConfigData(AimConfigData other)
        {
            Name = other.Name;
            ShoulderBone = other.ShoulderBone;
            HandBone = other.HandBone;
            AimAnimation = other.AimAnimation;
            AimUpAnimation = other.AimUpAnimation;
            AimDownAnimation = other.AimDownAnimation;
            AimLeftAnimation = other.AimLeftAnimation;
            AimRightAnimation = other.AimRightAnimation;
            RecoilAnimation = other.RecoilAnimation;
            AimUpMaxAngle = other.AimUpMaxAngle;
            AimDownMaxAngle = other.AimDownMaxAngle;
            AimLeftMaxAngle = other.AimLeftMaxAngle;
            AimRightMaxAngle = other.AimRightMaxAngle;
        }
    }

    /// <summary>
    /// Start selects entry 0 as the default, and SelectAimConfig looks entries up by Name.
    /// </summary>
    public AimConfigData[] AimConfig;
    /// <summary>
    /// Seconds used to blend additive weights in or out; SetAimConfigInternal uses 0 instead when
    /// the character is already fully aiming.
    /// </summary>
    public float AimBlendTime = 0.05f;
    private bool mLaserAllowed = true;

    /// <summary>
    /// Keeps the state name next to the cached AnimationState, because Animation.Rewind and
    /// Animation.Blend address states by name.
    /// </summary>
    private struct AnimStateHolder
    {
        public string stateName;
        public AnimationState state;

        /// <summary>
        /// The state is null when the Animation has no state with that name, and every later user
        /// checks for null before touching it.
        /// </summary>
        public void Set(string name, Animation animation)
        {
            stateName = name;
            state = animation[name];
        }
    }

    public bool AimRequested
    {
        get;
        set;
    }

    private bool mAimAllowed;
    /// <summary>
    /// True only while the flag is set and the timeout from DisableAim has passed; the timeout
    /// therefore takes effect without clearing the flag.
    /// </summary>
    public bool AimAllowed
    {
        get
        {
            return mAimAllowed && Time.time >= mTempDisableAimEndTime;
        }
        set
        {
            mAimAllowed = value;
        }
    }

    /// <summary>
    /// Absolute Time.time before which aiming is suppressed; 0 means no suppression.
    /// </summary>
    private float mTempDisableAimEndTime;

    public bool LaserAllowed
    {
        get
        {
            return mLaserAllowed;
        }
        set
        {
            mLaserAllowed = value;
        }
    }

    // Public for convenience
    public Vector3 AimTarget
    {
        get;
        set;
    }

    /// <summary>
    /// While a config is active its ShoulderBone can't be null, because SetAimConfigInternal drops
    /// any config that lacks one; with no config this falls back to the character root.
    /// </summary>
    public Vector3 CurrentShoulderPos
    {
        get
        {
            return mCurrentConfig != null ? mCurrentConfig.ShoulderBone.position : transform.position ;
        }
    }

    /// <summary>
    /// Checks the base aim state's weight against a threshold just under 1, so small float error in
    /// a finished blend still counts as fully aiming.
    /// </summary>
    public bool IsAiming
    {
        get
        {
            return mAimAnimState.state != null && mAimAnimState.state.enabled && mAimAnimState.state.weight > 0.99999f;
        }
    }

    public string CurrentAimConfig
    {
        get
        {
            return mCurrentConfig != null ? mCurrentConfig.Name : null;
        }
    }

    /// <summary>
    /// Any weight above zero counts, so this stays true during the recoil clip's blend-out.
    /// </summary>
    public bool IsRecoiling
    {
        get
        {
            return mRecoilAnimState.state != null && mRecoilAnimState.state.enabled && mRecoilAnimState.state.weight > 0;
        }
    }

    private Animation mAnimation;
    private Character mCharacter;
    private CharacterAnim mCharacterAnim;
    private WeaponSet mWeaponSet;

    /// <summary>
    /// Null while no valid config is set; Update then skips every aim animation step.
    /// </summary>
    private AimConfigData mCurrentConfig;

    /// <summary>
    /// Filled by SetAimConfigInternal; the left, right and recoil holders may keep a null state
    /// when their clips are absent.
    /// </summary>
    private AnimStateHolder mAimAnimState;
    private AnimStateHolder mAimUpAnimState;
    private AnimStateHolder mAimDownAnimState;
    private AnimStateHolder mAimLeftAnimState;
    private AnimStateHolder mAimRightAnimState;
    private AnimStateHolder mRecoilAnimState;

    /// <summary>
    /// Time.time of the last frame that wanted the laser, or 0 after a frame that didn't;
    /// UpdateGunLaser uses it to debounce.
    /// </summary>
    private float mLastShouldUseLaserTime;

    /// <summary>
    /// Compares references, so choosing the config that is already active does nothing and doesn't
    /// restart its blends; a name with no match also does nothing.
    /// </summary>
    public void SelectAimConfig(string name)
    {
        for (int i = 0; i < AimConfig.Length; ++i)
        {
            if (AimConfig[i].Name == name)
            {
                if (mCurrentConfig != AimConfig[i])
                {
                    SetAimConfigInternal(AimConfig[i]);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Re-runs setup on the current config so its states are looked up again in the Animation
    /// component; if no config is set, it just stores null again.
    /// </summary>
    public void ResetAimConfig()
    {
        SetAimConfigInternal(mCurrentConfig);
    }

    /// <summary>
    /// Restarts the clip from time 0 at full weight with no blend, so firing again mid-recoil
    /// starts the clip over instead of adding a second copy.
    /// </summary>
    public void PlayRecoil()
    {
        if (mCurrentConfig != null && mRecoilAnimState.state != null)
        {
            mAnimation.Rewind(mRecoilAnimState.stateName);
            mAnimation.Blend(mRecoilAnimState.stateName, 1, 0);
            mRecoilAnimState.state.speed = 1;
            mRecoilAnimState.state.weight = 1;
            // For some reason we need to manually sample here
            mAnimation.Sample();
        }
    }

    /// <summary>
    /// Only the event subscription happens here; the Animation component is fetched later in
    /// OnCreated and again in Update if it is still missing.
    /// </summary>
    public void Awake()
    {
        mCharacter = GetComponent<Character>();
        DMDebug.ValidateObject(mCharacter, "CharacterAim: Missing Character component.");
        mCharacterAnim = GetComponent<CharacterAnim>();
        DMDebug.ValidateObject(mCharacterAnim, "CharacterAim: Missing CharacterAnim component.");
        if (mCharacterAnim != null)
        {
            mCharacterAnim.AnimationSetChanged += OnAnimationSetChanged;
        }
    }

    /// <summary>
    /// Reads the Animation component from CharacterAnim, which has to exist already because Awake
    /// ran first.
    /// </summary>
    public void OnCreated()
    {
        mAnimation = mCharacterAnim.AnimationComponent;
        DMDebug.ValidateObject(mAnimation, "CharacterAim: Couldn't find Animation component.");
    }

    /// <summary>
    /// Sets up the first config as the default; if the array is null or empty, aiming stays off
    /// until SelectAimConfig finds a match.
    /// </summary>
    public void Start()
    {
        if (AimConfig != null && AimConfig.Length > 0)
        {
            SetAimConfigInternal(AimConfig[0]);
        }
    }
    /// <summary>
    /// Clears runtime state: mWeaponSet set to null makes Update look it up again, and
    /// mCurrentConfig set to null stops aim updates. Unity runs Start only once per instance, so
    /// the config stays null until SelectAimConfig is called.
    /// </summary>
    public void OnDespawned()
    {
        mCurrentConfig = null;
        mWeaponSet = null;
        AimRequested = false;
        mAimAllowed = false;
        mTempDisableAimEndTime = 0;
        mLaserAllowed = true;
        mLastShouldUseLaserTime = 0f;
    }

    /// <summary>
    /// Unsubscribes first, so CharacterAnim no longer keeps a delegate that points at this
    /// destroyed component.
    /// </summary>
    public void OnDestroy()
    {
        if (mCharacterAnim != null)
        {
            mCharacterAnim.AnimationSetChanged -= OnAnimationSetChanged;
        }
        mAnimation = null;
        mCharacter = null;
        mCharacterAnim = null;
        mWeaponSet = null;
        mCurrentConfig = null;
        mAimAnimState = default(AnimStateHolder);
        mAimUpAnimState = default(AnimStateHolder);
        mAimDownAnimState = default(AnimStateHolder);
        mAimLeftAnimState = default(AnimStateHolder);
        mAimRightAnimState = default(AnimStateHolder);
        mRecoilAnimState = default(AnimStateHolder);
        if (AimConfig != null)
        {
            System.Array.Clear (AimConfig, 0, AimConfig.Length);
        }
        AimConfig = null;
    }

    /// <summary>
    /// Runs the lookups before the aim and laser steps, because both of those depend on mAnimation
    /// and mWeaponSet.
    /// </summary>
    public void Update()
    {
        // The animation component is not in the first child object for characters that use split meshes,
        // so we may not have found it yet. If so, keep looking until we find it.
        if (mAnimation == null)
        {
            mAnimation = mCharacterAnim.AnimationComponent;
        }
        // Searches the Inventory every frame until it returns a WeaponSet.
        if (mWeaponSet == null)
        {
            Inventory inventory = GetComponent<Inventory>();
            DMDebug.ValidateObject(inventory, "CharacterAim: Missing Inventory component.");
            mWeaponSet = inventory.GetItemSet<WeaponSet>();
        }
        if (mCurrentConfig != null)
        {
            UpdateAimAnimations();
        }
        UpdateGunLaser();
    }

    /// <summary>
    /// Replaces any earlier timeout instead of extending it, so a shorter call made during a longer
    /// disable ends the disable sooner.
    /// </summary>
    public void DisableAim(float time)
    {
        mTempDisableAimEndTime = Time.time + time;
    }

    /// <summary>
    /// Sets each additive blend target to 1 or 0 every frame; the clip times are only updated while
    /// aiming is active.
    /// </summary>
    private void UpdateAimAnimations()
    {
        // If we're not aiming just reduce the additives to zero
        if (AimRequested && AimAllowed)
        {
            UpdateAdditiveState(mAimUpAnimState, true);
            UpdateAdditiveState(mAimDownAnimState, true);
            UpdateAdditiveState(mAimLeftAnimState, true);
            UpdateAdditiveState(mAimRightAnimState, true);
            UpdateAimAngle();
        }
        else
        {
            UpdateAdditiveState(mAimUpAnimState, false);
            UpdateAdditiveState(mAimDownAnimState, false);
            UpdateAdditiveState(mAimLeftAnimState, false);
            UpdateAdditiveState(mAimRightAnimState, false);
        }
    }

    /// <summary>
    /// Splits the shoulder-to-target vector, in the character's local space, into pitch and yaw,
    /// clamps each to its limits, and turns each into a 0 to 1 time on the matching clip.
    /// </summary>
    private void UpdateAimAngle()
    {
        // Measuring from the shoulder rather than the root keeps the angle correct for targets
        // that are close.
        Vector3 relativeTarget = AimTarget - mCurrentConfig.ShoulderBone.position;
        relativeTarget = transform.InverseTransformDirection(relativeTarget);

        // We want to know at which point of the blend animation we should sample
        // We also need to clamp the values we want to at availble animation/blend range
        float aimAngle = (Mathf.Atan2(relativeTarget.y, Mathf.Sqrt(relativeTarget.z * relativeTarget.z + relativeTarget.x * relativeTarget.x)) * Mathf.Rad2Deg);
        // Example with the default limits and a local offset of (0, 1, 1): pitch is atan2(1, 1) =
        // 45, so aimUpValue is 45 / 80 = 0.5625 and aimDownValue stays 0.
        aimAngle = Mathf.Clamp(aimAngle, mCurrentConfig.AimDownMaxAngle, mCurrentConfig.AimUpMaxAngle);
        float rotAngle = (Mathf.Atan2(relativeTarget.x, relativeTarget.z) * Mathf.Rad2Deg);
        rotAngle = Mathf.Clamp(rotAngle, mCurrentConfig.AimLeftMaxAngle, mCurrentConfig.AimRightMaxAngle);

        float aimUpValue = 0f;
        float aimDownValue = 0f;
        // Only one clip of each pair gets a nonzero time; with (0, -1, 1) the pitch is -45, so
        // aimDownValue is -45 / -80 = 0.5625.
        if (aimAngle > 0f)
        {
            aimUpValue = aimAngle / mCurrentConfig.AimUpMaxAngle;
        }
        if (aimAngle < 0f)
        {
            aimDownValue = aimAngle / mCurrentConfig.AimDownMaxAngle;
        }
        SetAdditiveTime(mAimUpAnimState.state, aimUpValue);
        SetAdditiveTime(mAimDownAnimState.state, aimDownValue);
        
        float aimLeftValue = 0f;
        float aimRightValue = 0f;
        if (rotAngle > 0f)
        {
            aimRightValue = rotAngle / mCurrentConfig.AimRightMaxAngle;
        }
        if (rotAngle < 0f)
        {
            aimLeftValue = rotAngle / mCurrentConfig.AimLeftMaxAngle;
        }
        SetAdditiveTime(mAimLeftAnimState.state, aimLeftValue);
        SetAdditiveTime(mAimRightAnimState.state, aimRightValue);
    }

    /// <summary>
    /// Blends the old config's additives out before switching. It then checks that the bones and
    /// the base, up and down clips are present in the Animation, and caches the states and blends
    /// them in.
    /// </summary>
    private void SetAimConfigInternal(AimConfigData config)
    {
        bool wasAiming = IsAiming;
        // Using zero blend time while already aiming makes a stance switch snap, instead of fading
        // through the unaimed pose.
        float blendTime = wasAiming ? 0f : AimBlendTime;
        if (mCurrentConfig != null)
        {
            EnableAdditiveState(mAimUpAnimState, false, blendTime);
            EnableAdditiveState(mAimDownAnimState, false, blendTime);
            EnableAdditiveState(mAimLeftAnimState, false, blendTime);
            EnableAdditiveState(mAimRightAnimState, false, blendTime);
        }
        mCurrentConfig = config;
        if (mCurrentConfig != null)
        {
            bool error = false;
            if (mCurrentConfig.ShoulderBone == null)
            {
                Debug.LogError("CharacterAim: Missing shoulder bone for Aim Config " + mCurrentConfig.Name);
                error = true;
            }
            if (mCurrentConfig.HandBone == null)
            {
                Debug.LogError("CharacterAim: Missing hand bone for Aim Config " + mCurrentConfig.Name);
                error = true;
            }
            // A clip on its own isn't enough; it also has to be registered in the Animation
            // component under the clip's name.
            if (mCurrentConfig.AimAnimation == null || mAnimation[mCurrentConfig.AimAnimation.name] == null)
            {
                Debug.LogError("CharacterAim: Missing aim animation for Aim Config " + mCurrentConfig.Name);
                error = true;
            }
            if (mCurrentConfig.AimUpAnimation == null || mAnimation[mCurrentConfig.AimUpAnimation.name] == null)
            {
                Debug.LogError("CharacterAim: Missing aim up animation for Aim Config " + mCurrentConfig.Name);
                error = true;
            }
            if (mCurrentConfig.AimDownAnimation == null || mAnimation[mCurrentConfig.AimDownAnimation.name] == null)
            {
                Debug.LogError("CharacterAim: Missing aim down animation for Aim Config " + mCurrentConfig.Name);
                error = true;
            }
            // On error the config is dropped; the old additives were already blended out above, so
            // the character ends up not aiming.
            if (error)
            {
                mCurrentConfig = null;
            }
        }
        if (mCurrentConfig != null)
        {
            // Initialize anim data and wrap modes
            mAimAnimState.Set(mCurrentConfig.AimAnimation.name, mAnimation);

            mAimUpAnimState.Set(mCurrentConfig.AimUpAnimation.name, mAnimation);
            mAimDownAnimState.Set(mCurrentConfig.AimDownAnimation.name, mAnimation);

            EnableAdditiveState(mAimUpAnimState, true, blendTime);
            EnableAdditiveState(mAimDownAnimState, true, blendTime);
            // Left and right are set up only as a pair; with either one missing both states are
            // cleared, and SetAdditiveTime skips them, so only pitch aiming stays active.
            if (mCurrentConfig.AimLeftAnimation != null && mCurrentConfig.AimRightAnimation != null)
            {
                mAimLeftAnimState.Set(mCurrentConfig.AimLeftAnimation.name, mAnimation);
                mAimRightAnimState.Set(mCurrentConfig.AimRightAnimation.name, mAnimation);
                EnableAdditiveState(mAimLeftAnimState, true, blendTime);
                EnableAdditiveState(mAimRightAnimState, true, blendTime);
            }
            else
            {
                mAimLeftAnimState.state = null;
                mAimRightAnimState.state = null;
            }
            if (mCurrentConfig.RecoilAnimation != null)
            {
                mRecoilAnimState.Set(mCurrentConfig.RecoilAnimation.name, mAnimation);
                if (mRecoilAnimState.state != null)
                {
                    // Recoil animations need to be additive since other clips may be playing at the same time
                    mRecoilAnimState.state.blendMode = AnimationBlendMode.Additive;
                    mRecoilAnimState.state.wrapMode = WrapMode.Once;
                }
            }
            else
            {
                mRecoilAnimState.state = null;
            }

            // Sets clip times at once, so the first blended frame already shows the correct pose
            // instead of the rewound neutral one.
            UpdateAimAngle();
        }
    }

    private void EnableAdditiveState(AnimStateHolder stateHolder, bool enable)
    {
        EnableAdditiveState(stateHolder, enable, AimBlendTime);
    }

    /// <summary>
    /// Each call sets the state's blend mode, wrap mode, speed and layer again, and then blends its
    /// weight toward 1 or 0.
    /// </summary>
    private void EnableAdditiveState(AnimStateHolder stateHolder, bool enable, float blendTime)
    {
        AnimationState animState = stateHolder.state;
        if (animState != null)
        {
            animState.enabled = enabled;
            // Animations need to be additive since other clips may be playing at the same time
            animState.blendMode = AnimationBlendMode.Additive;
            // With speed 0 and ClampForever, the time written by SetAdditiveTime holds as a fixed
            // pose, even at time equal to the clip length.
            animState.wrapMode = WrapMode.ClampForever;
            animState.speed = 0f;	// nobody expects the animation to keep running
            animState.layer = 2;	// avoid conflict with other additive stuff
            // Rewinding puts the clip back at time 0, its neutral end, until UpdateAimAngle sets
            // the real time.
            if (enable)
            {
                mAnimation.Rewind(stateHolder.stateName);
            }
            mAnimation.Blend(stateHolder.stateName, enable ? 1f : 0f, blendTime);
        }
    }

    /// <summary>
    /// For efficiency reasons we only need to enable additive states in SetAimConfig
    /// and when aiming is enabled/disabled, so we use this function instead of
    /// EnableAdditiveState for the standard updates.
    /// </summary>
    /// <param name="stateHolder">State holder.</param>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    private void UpdateAdditiveState(AnimStateHolder stateHolder, bool enable)
    {
        // Depends on EnableAdditiveState having already set the state's mode, speed and layer;
        // only the weight target is changed here.
        if (stateHolder.state != null)
        {
            mAnimation.Blend(stateHolder.stateName, enable ? 1f : 0f, AimBlendTime);
        }
    }

    /// <summary>
    /// Scales a 0 to 1 ratio to seconds and clamps it; for example 0.5625 on a 2-second clip gives
    /// 1.125.
    /// </summary>
    private void SetAdditiveTime(AnimationState state, float ratio)
    {
        if (state != null)
        {
            ratio = Mathf.Clamp(ratio * state.length, 0f, state.length);
            state.time = ratio;
        }
    }

    /// <summary>
    /// Works on the selected gun only; the laser stays off while the gun is reloading, while any
    /// recoil weight is present, or while the gun is not the one attached.
    /// </summary>
    private void UpdateGunLaser()
    {
        Gun gun = null;
        if (mWeaponSet != null)
        {
            gun = mWeaponSet.SelectedGun;
        }
        if (gun != null)
        {
            bool useLaser = AimRequested && AimAllowed && LaserAllowed && 
                (mRecoilAnimState.state == null || mRecoilAnimState.state.weight == 0f) && 
                !gun.IsReloading && mWeaponSet.AttachedGun == gun;
            if (useLaser)
            {
                // Handle special phase cases
                CSVestibule vestibule = mCharacter.State<CSVestibule>();
                CSStandAim standAim = mCharacter.State<CSStandAim>();
                // The vestibule state is checked before the stand-aim state, and the phase of
                // whichever one is active overrides the flags computed above.
                if(vestibule != null && vestibule.IsActive())
                {
                    useLaser = vestibule.CurrentPhase == CSVestibuleBase.Phase.Inside_Aiming;
                }
                else if (standAim != null && standAim.IsActive())
                {
                    useLaser = standAim.CurrentPhase == CSStandAim.Phase.Aim;
                }
            }

            // Since under some cases we could not be actively aiming, we need a timeout
            // to avoid turning the laser on and off quickly.
            bool newLaserEnable = useLaser;
            // Example: the first wanting frame at 10.00 finds the stored time 0, so the laser
            // stays off and 10.00 is saved; the next frame at 10.016 is within 0.3 s, so the laser
            // turns on.
            if(useLaser)
            {
                // Laser sight is disabled on the weapon if the time since
                // the last update is too long
                newLaserEnable = (Time.time - mLastShouldUseLaserTime) < 0.3f;
                mLastShouldUseLaserTime = Time.time;
            }
            else
            {
                // Resetting to 0 means that after any frame without the laser, it needs two
                // wanting frames in a row before it turns on again.
                mLastShouldUseLaserTime = 0f;
            }

            gun.LaserEnable = newLaserEnable;
            if (newLaserEnable)
            {
                gun.SetLaserTarget(AimTarget);
            }
            else
            {
                gun.ClearLaserTarget();
            }
        }
    }

    /// <summary>
    /// A new animation set may replace the AnimationStates, so the cached states are looked up
    /// again by calling ResetAimConfig.
    /// </summary>
    private void OnAnimationSetChanged(object sender, CharacterAnim.AnimationSetArgs e)
    {
        // Reinitialize the animations in the aim config
        ResetAimConfig();
    }
}
