/*
 * Runs a security camera that plays a search animation while active. When its Senses report a
 * target, it stops the animation and turns the animated transform toward the target. After a short
 * per-target delay it sends a stealth warning, records a stat and plays an alert sound. When the
 * target is lost, it waits SenseLostResetDelay, rotates back to the rotation captured at level
 * start, then searches again. Awake wires up the vision-bounds, health and animation setup, Start
 * finds the breakable part and registers for level start, and Update polls the senses every frame.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Sensors/Security Camera")]
public class SecurityCamera : Sensor
{
    public GameObject AnimatedObject;
    public GameObject SearchLight;
    public GameObject AlertLight;
    public float AnimationSpeed = 1.0f;
    public float Volume = 1.0f;
    /// <summary>
    /// Seconds to wait after losing a target before the camera starts turning back toward its start
    /// rotation.
    /// </summary>
    public float SenseLostResetDelay = 2.0f;
    /// <summary>
    /// Degrees per second passed to RotateTowards while returning to the start rotation.
    /// </summary>
    public float cameraResetSpeed = 45.0f;
    /// <summary>
    /// When true, the camera only turns toward targets in front of this object's forward axis.
    /// Awake clears it for objects whose name contains "overhead".
    /// </summary>
    public bool LimitLookDirection = true;
    public string DisableAnimationName = "CameraDestroyed";
    public AudioSet MovementSound;
    public AudioSet DeactivatedSound;
    public AudioSet AlertedSound;

    public bool IsArmoredCamera { get; set; }
    /// <summary>
    /// Fallback clip used when SearchAnimationNames is empty or its chosen entry is unspecified.
    /// </summary>
    string DefaultSearchAnimationName = "CameraPan-90";
    public string[] SearchAnimationNames;
    /// <summary>
    /// Index into SearchAnimationNames, picked once in Awake and reused every time the search
    /// restarts.
    /// </summary>
    int searchAnimIndex;
    /// <summary>
    /// Seconds between sensing a target and raising the alarm. The longer DisguisedAlarmDelay
    /// applies to players with the camera-invisibility ability.
    /// </summary>
    float DefaultAlarmDelay = 0.06f;
    float DisguisedAlarmDelay = 0.93f;

    // Target
    public GameObject Target { get; set; }

    // State
    bool mIsTargetAlarmActive = false;
    /// <summary>
    /// Time.time at which the pending alarm fires; zero means no alarm is pending.
    /// </summary>
    float mAlarmDelayFinishTime = 0.0f;

    // Senses
    Senses mSenses;

    // In case we need to kill the camera if a breakable component is destroyed.
    bool mHadBreakable = false;
    Breakable mBreakable;

    // Animation
    Animation mAnimation;
    /// <summary>
    /// World rotation of the animated transform captured at level start. The camera returns here
    /// before resuming its search.
    /// </summary>
    Quaternion mAnimStartRotation;
    
    Quaternion mSenseBoundsRotationOffset;

    // Reset
    float mResetToStartRotationTime = 0.0f;

    // Sound
    AudioSetInstance mAlertedSoundInst;
    AudioSetInstance mMovementSoundInst;

    void Awake()
    {
        mAnimation = GetAnimationComponent();
        // Applies AnimationSpeed to every clip on the component before any of them is played.
        foreach (AnimationState animState in mAnimation)
        {
            animState.speed = AnimationSpeed;
        }

        if (SearchAnimationNames != null && SearchAnimationNames.Length > 0)
        {
            if ((GameStateManager.levelFlow.CurrentLevel != null) && (GameStateManager.levelFlow.CurrentLevel.LevelType == LevelDef.LevelTypes.Tutorial))
            {
                // Tutorial level camera always rotates the same direction so there's no confusion
                searchAnimIndex = 0;
            }
            else
            {
                // Always play different animation when active.
                searchAnimIndex = Random.Range(0, SearchAnimationNames.Length);
            }
        }

        // Reset animation to missing.
        mAnimation.clip = null;

        // Configure Senses
        mSenses = GetComponent<Senses>();

        // Bounds haven't been initalized yet
        if (!OverrideSensesData())
        {
            // The override is retried from OnVisionBoundsInit, which then unsubscribes itself so
            // it runs only once.
            mSenses.VisionBoundsInitializedEvent += OnVisionBoundsInit;
        }

        if (name.Contains("overhead"))
            LimitLookDirection = false;

        // Listen to camera death
        Health health = GetComponentInChildren<Health>();
        if (health != null)
        {
            // Death deactivates the camera and records a stat. Damage is used only to show a hint
            // for zero-damage hits on armored cameras.
            health.DeathEvent += OnDeath;
            health.DamageEvent += OnDamage;
        }

        if (AlertLight != null)
        {
            AlertLight.SetActive(false);
        }
        if (SearchLight != null)
        {
            SearchLight.SetActive(false);
        }
    }

    void Start()
    {
        mBreakable = GetComponentInChildren<Breakable>();
        mHadBreakable = (mBreakable != null);
		SecurityCameraEvents events = GetComponentInChildren<SecurityCameraEvents>();
		if (events != null)
		{
			events.ParentCamera = this;
		}
        // At level start the lights are set and the start rotation is captured. OnDestroy
        // deregisters this handler.
        LevelFlow.Instance.RegisterLevelStartEvent(OnLevelStart, false);
    }

    void OnDestroy()
    {
        // Deregister events
        if (mSenses != null)
        {
            mSenses.VisionBoundsInitializedEvent -= OnVisionBoundsInit;
        }

        // Cleanup references
        Target = null;
        mSenses = null;
        mAnimation = null;
        mAlertedSoundInst = null;
        mMovementSoundInst = null;

        if (LevelFlow.Instance != null)
        {
            LevelFlow.Instance.DeRegisterStartEvent(OnLevelStart);
        }
    }

    void OnLevelStart(object sender, LevelFlowEventArgs args)
    {
        UpdateLightActivation();

        // Make sure only the specified animation is playing
        if (IsActive)
        {
            // Sample applies the search clip's current pose at once, so the rotation read next
            // reflects the animation rather than the placed pose.
            if (PlaySearchAnim())
            {
                mAnimation.Sample();
            }

            mAnimStartRotation = mAnimation.transform.rotation;
        }
    }

    void OnVisionBoundsInit(object sender)
    {
        OverrideSensesData();
        mSenses.VisionBoundsInitializedEvent -= OnVisionBoundsInit;
    }

    /// <summary>
    /// Forces a short sense-loss time, zero loss distance and a fixed cone size on the first vision
    /// bounds. Returns false while Senses or its bounds are not available yet, so Awake can defer
    /// the call.
    /// </summary>
    bool OverrideSensesData()
    {
        if (mSenses && mSenses.VisionSenseBounds != null && mSenses.VisionSenseBounds.Length > 0)
        {
            mSenses.SenseConfig.SenseLostTime = 0.3f;
            mSenses.SenseConfig.SenseLostDist = 0.0f;

            DMBoundsCone boundsCone = mSenses.VisionSenseBounds[0].Bounds as DMBoundsCone;
            if (boundsCone != null)
            {
                boundsCone.BoundsLength = 4.4f;
                boundsCone.BoundsLargeRadius = 1.0f;
                boundsCone.BoundsSmallRadius = 0.1f;
            }
            return true;
        }
        
        return false;
    }

    // Called every frame
    void Update()
    {
        // Check for destruction.
        if (mHadBreakable && mBreakable == null)
        {
            // Clearing mHadBreakable makes this branch run only once after the breakable part
            // disappears.
            mHadBreakable = false;
            IsActive = false;           
            StatsModel statsModel = GameStateManager.statsModel;
			statsModel.AddEvent(StatsEventTypes.CameraDestroyed, 1, gameObject);
        }

        // Either detect targets or rotate back to original orientation
        if (IsActive)
        {
            // Mirrors the Senses target into Target. A new sense target starts the alarm delay,
            // and losing it releases Target, subject to LoseTarget's trigger-count check.
            if (mSenses != null)
            {
                //if target is null and senses have target
                if (Target==null && mSenses.Target !=null)
                    SenseTarget(mSenses.Target);
                else if (Target !=null && mSenses.Target ==null)
                    LoseTarget(Target);
            }

            if (Target)
            {
                if (mAnimation.isPlaying)
                {
                    mAnimation.Stop();
                }

                // The vector is measured from the animated transform, but the front check on the
                // next line uses this object's forward axis.
                Vector3 vecToTarget = Target.transform.position - mAnimation.transform.position;
                if (!LimitLookDirection || Vector3.Dot(transform.forward, vecToTarget) > 0)
                {
                    Quaternion senseBoundsRotation = mSenses.VisionSenseBounds[0].transform.rotation;
                    // This offset between the vision bounds and the animated transform is applied
                    // after LookRotation, so the vision cone, not the model's own forward axis,
                    // ends up pointing at the target.
                    Quaternion animRotationOffset = Quaternion.Inverse(senseBoundsRotation) * mAnimation.transform.rotation;

                    Quaternion cameraRotation = Quaternion.LookRotation(vecToTarget) * animRotationOffset;
                    // A Slerp factor of deltaTime times 10 eases the turn. At 60 fps, each frame
                    // covers about a sixth of the remaining angle.
                    mAnimation.transform.rotation = Quaternion.Slerp(mAnimation.transform.rotation, cameraRotation, Time.deltaTime * 10.0f);
                }

                // Fires once per target: mIsTargetAlarmActive blocks repeats, and a zero finish
                // time means no delay is running.
                if (!mIsTargetAlarmActive && (mAlarmDelayFinishTime > 0) && (Time.time >= mAlarmDelayFinishTime))
                {
                    StartTargetAlarm();
                }
            }
            else
            {
                // The return starts only after the search animation has stopped and
                // SenseLostResetDelay has passed since the loss.
                if (!mAnimation.isPlaying && Time.time >= mResetToStartRotationTime)
                {
                    float currentAngle = Quaternion.Angle(mAnimStartRotation, mAnimation.transform.rotation);
                    // Within half a degree the camera counts as returned and restarts its search.
                    // Otherwise it turns at cameraResetSpeed; for example, 45 degrees per second
                    // at 60 fps is 0.75 degrees per frame.
                    if (currentAngle > 0.5f)
                    {
                        mAnimation.transform.rotation = Quaternion.RotateTowards(mAnimation.transform.rotation, mAnimStartRotation, 
                                                                        Time.deltaTime * cameraResetSpeed);
                    }
                    else
                    {
                        PlaySearchAnim();
                    }
                }
            }
		}
	}

	/// <summary>
	/// Plays the clip chosen in Awake, or the default name if none is set. Returns false when that
	/// clip does not exist on the animation component.
	/// </summary>
	bool PlaySearchAnim()
	{
		bool play = false;
		if (SearchAnimationNames != null && SearchAnimationNames.Length > 0 && DMString.IsSpecified(SearchAnimationNames[searchAnimIndex]))
        {
			play = PlayAnim(SearchAnimationNames[searchAnimIndex]);
        }
		else
        {
			play = PlayAnim(DefaultSearchAnimationName);
        }
        return play;
    }

    /// <summary>
    /// Returns whether Animation.Play started the named clip. An unspecified name, a missing
    /// component or an unknown clip all give false.
    /// </summary>
    bool PlayAnim(string animName)
    {
        if (DMString.IsSpecified(animName) && (mAnimation != null) && (mAnimation[animName] != null))
        {
            return mAnimation.Play(animName);
        }
        
        return false;
    }

    /// <summary>
    /// Setting the active flag and clearing the finish time stop Update from firing again until
    /// LoseTarget resets them. The warning carries the target's current position and the root's
    /// activation tracker.
    /// </summary>
    protected void StartTargetAlarm()
    {
        mIsTargetAlarmActive = true;
        mAlarmDelayFinishTime = 0.0f;

        AIManager.Instance.SendStealthEvent(StealthDef.StealthEventType.AIWarnOfPlayer, Target, Target.transform.position,
                                            transform.root.GetComponent<AssemblyActivationTracker>());

        StatsModel statsModel = GameStateManager.statsModel;

        if (statsModel != null)
        {
            statsModel.AddEvent(StatsEventTypes.SensedByCamera, 1, gameObject);
        }

        if (AlertedSound != null)
        {
            mAlertedSoundInst = AlertedSound.Play(gameObject, Volume);
        }

        UpdateLightActivation();
    }

    /// <summary>
    /// Only objects tagged Player can get the longer delay, and only when the skills model reports
    /// InvisibleToCameras. With the default values this gives 0.06 s normally and 0.93 s with the
    /// ability.
    /// </summary>
    float GetAlarmDelay(GameObject target)
    {
        if (target.CompareTag("Player"))
        {
            PlayerSkillsModel skillsModel = GameStateManager.playerSkillsModel;
            if ((skillsModel != null) && (skillsModel.IsAbility(PlayerSkillAbilities.InvisibleToCameras)))
            {
                return DisguisedAlarmDelay;
            }
        }

        return DefaultAlarmDelay;
    }

    /// <summary>
    /// Ignores new targets while one is already held or while the camera is inactive. Update raises
    /// the alarm once Time.time reaches the stored finish time.
    /// </summary>
    protected void SenseTarget(GameObject target)
    {
        if (IsActive && (Target == null))
        {
            Target = target;

            float alarmDelay = GetAlarmDelay(target);
            mAlarmDelayFinishTime = Time.time + alarmDelay;
        }
    }

    /// <summary>
    /// Releases only the current target, and only while the inherited trigger count is zero. It
    /// cancels any pending or active alarm, stops the alert sound and schedules the return to the
    /// start rotation.
    /// </summary>
    protected void LoseTarget(GameObject target)
    {
        if ((Target == target) && (mTriggerCount == 0))
        {
            mIsTargetAlarmActive = false;
            mAlarmDelayFinishTime = 0.0f;

            StatsModel statsModel = GameStateManager.statsModel;
            if (statsModel != null)
            {
                statsModel.AddEvent(StatsEventTypes.SenseLostByCamera, 1, gameObject);
            }

            if (mAlertedSoundInst != null && mAlertedSoundInst.IsPlaying)
            {
                AlertedSound.Stop(mAlertedSoundInst);
            }

            Target = null;
            mResetToStartRotationTime = Time.time + SenseLostResetDelay;
            UpdateLightActivation();
        }
    }

    /// <summary>
    /// The search light is on while active without a target, and the alert light while active with
    /// one. Both are off when the camera is inactive.
    /// </summary>
    private void UpdateLightActivation()
    {
        bool isAlerted = (Target != null);

        if (SearchLight != null)
        {
            SearchLight.SetActive(IsActive && !isAlerted);
        }

        if (AlertLight != null)
        {
            AlertLight.SetActive(IsActive && isAlerted);
        }
    }

    /// <summary>
    /// Restarts searching only if no clip is already playing, then re-enables senses and refreshes
    /// the lights.
    /// </summary>
    protected override void OnActivated()
    {
        base.OnActivated();

        if (!mAnimation.isPlaying)
        {
            PlaySearchAnim();
        }

        if (mSenses != null)
        {
            mSenses.enabled = true;
        }

        UpdateLightActivation();
    }

    /// <summary>
    /// Senses are disabled first, so Update no longer feeds in targets. The disable clip then
    /// replaces the search animation, and any held target is released through LoseTarget, which
    /// still requires a zero trigger count.
    /// </summary>
    protected override void OnDeactivated()
    {
        base.OnDeactivated();

        if (mSenses != null)
        {
            mSenses.enabled = false;
        }

        mAnimation.Stop();
        PlayAnim(DisableAnimationName);

        if (Target != null)
        {
            LoseTarget(Target);
        }

        if (MovementSound != null && mMovementSoundInst != null)
        {
            MovementSound.Stop(mMovementSoundInst);
        }

        if (DeactivatedSound != null)
        {
            DeactivatedSound.Play(gameObject, Volume);
        }

        UpdateLightActivation();
    }

    /// <summary>
    /// Records either the armored or the regular destroyed-camera stat, then deactivates the
    /// camera.
    /// </summary>
    private void OnDeath(object sender, Health.DamageEventArgs args)
    {
        StatsModel statsModel = GameStateManager.statsModel;
        if (statsModel != null)
        {
            if (IsArmoredCamera)
            {
                statsModel.AddEvent(StatsEventTypes.CameraArmoredDestroyed, 1, gameObject);
            }
            else
            {
                statsModel.AddEvent(StatsEventTypes.CameraDestroyed, 1, gameObject);
            }
        }

        IsActive = false;
    }

    private void OnDamage(object sender, Health.DamageEventArgs args)
    {
        // A hit that deals zero damage to an armored camera shows a hint about shooting it.
        if (args.Amount == 0 && IsArmoredCamera)
        {
            HelpEventsModel.Show(HelpEvents.ArmoredCameraTryToShoot);
        }
    }

    public void PlayMovementSound()
    {
        if (MovementSound != null)
        {
            // Keeps the played instance so OnDeactivated can stop it.
            mMovementSoundInst = MovementSound.Play(gameObject, Volume);
        }
    }

    Animation GetAnimationComponent()
    {
        // Uses the animation on AnimatedObject when one is assigned, otherwise this object's own
        // animation.
        return AnimatedObject ? AnimatedObject.animation : animation;
    }
}
