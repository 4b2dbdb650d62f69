/*
 * Decides when an AI character uses its radio and starts it. ShouldActivate needs a desire to
 * radio plus either an active CSRadio or permission to start one. Desire comes from a forced
 * request, long awareness of a target, time since losing the target, or built-up surprise, and is
 * cancelled by recent damage or by radioing too long. Starting also checks distance to the
 * Player-tagged object, screen and z limits, jamming, combat activity, mind control, and finally
 * AIManager's permission. Enter and Exit report the radio start and stop to AIManager. The random
 * timing thresholds are rolled once per instance in the constructor.
 */
using System;
using UnityEngine;

/// <summary>
/// This state represents an AI character who is talking on a radio - which is public in the sense that
/// other characters from the AI's civilian group might hear it.
/// </summary>
public class AIRadio : AIController.AIFSM.AIState {

    /// <summary>
    /// Fetched in Enter, so IsRadioing is false before the first entry.
    /// </summary>
    private CSRadio mCSRadio;

    private Health mHealth;
    private Senses mSenses;
    private MindControl mMindControl;
    private AIFiringPattern mFiringPattern;
    private CharacterViewportBounds mCharacterViewportBounds;

    // Parameters for when the AI is curious about the player
    private const float MinTimeAwareOfTarget = 14.0f;
    private const float MaxTimeAwareOfTarget = 19.0f;
    private const float MinDelayAfterLosingTrackOfTarget = 5.0f;
    private const float MaxDelayAfterLosingTrackOfTarget = 8.0f;

    /// <summary>
    /// Seconds after LastDamageTime during which there is no desire. A LastDamageTime of 0 is
    /// treated as never damaged.
    /// </summary>
    private const float MinTimeSinceDamage = 8.0f;

    /// <summary>
    /// Limits on the absolute z coordinate of the AI while attacking and while not yet having seen
    /// the player.
    /// </summary>
    private const float NearZPlaneDistAttackingPlayer = 5.0f;
    private const float NearZPlaneDistOnSensingPlayer = 10.0f;

    /// <summary>
    /// Once CSRadio has been active this long, desire fails, so ShouldActivate drops the state.
    /// </summary>
    private const float MaxRadioDuration = 25.0f;

    // after resurprise parameters
    private const float DelayAfterResurpriseMajorEvent = 3f;
    private const float MinDelayAfterResurpriseMinorEvent = 6f;
    private const float MaxDelayAfterResurpriseMinorEvent = 10f;
    /// <summary>
    /// Surprise-driven desire lasts from the resurprise delay up to this age of the last surprise.
    /// While a radio call is already running, the upper limit does not apply.
    /// </summary>
    private const float TimeToForgetAfterResurprise = 20f;
    
    // range variables
    private const float MaxDistPossibleToRadioFrom = 20f;
    private const float MaxDistCanRadioLostSightOfPlayer = 14f;
    private const float MaxDistCanRadioNotSeenPlayer = 7.5f;

    /// <summary>
    /// Rolled per instance within the min/max constants, e.g. 16.3 s.
    /// </summary>
    float TimeAwareOfTarget = 0;
    float DelayAfterLosingTrackOfTarget = 0;

    float DelayAfterResurpriseMinorEvent = 0;
    
    // force ai to radio
    private bool mForceRadio = false;

    private AISurprised mAISurprised; // always access through property
    private AISurprised SurprisedState {
        get {
            if (mAISurprised == null) {
                mAISurprised = State<AISurprised>();
            }
            return mAISurprised;
        }
    }

    /// <summary>
    /// SurprisedState's TotalRadioTriggerValue must reach this before surprise can cause a call.
    /// </summary>
    private const float SurpriseRadioTriggerThreshold = 1f;

    public AIRadio(AIController.AIFSM fsm, Character Character, AIController Controller) : base(fsm, Character, Controller) {
        mHealth = Character.GetComponent<Health>();
        mSenses = Character.GetComponent<Senses>();
        mMindControl = Character.GetComponent<MindControl>();
        mFiringPattern = Character.GetComponent<AIFiringPattern>();
        mCharacterViewportBounds = Character.GetComponent<CharacterViewportBounds>();

        TimeAwareOfTarget = UnityEngine.Random.Range(MinTimeAwareOfTarget, MaxTimeAwareOfTarget);
        DelayAfterLosingTrackOfTarget = UnityEngine.Random.Range(MinDelayAfterLosingTrackOfTarget, MaxDelayAfterLosingTrackOfTarget);
        DelayAfterResurpriseMinorEvent = UnityEngine.Random.Range(MinDelayAfterResurpriseMinorEvent, MaxDelayAfterResurpriseMinorEvent);
    }

    #region State Methods

    public override bool ShouldActivate() {
        // While already radioing, the start checks are skipped, so only desire has to keep
        // holding.
        return HasDesireToRadio() && (IsRadioing() || IsAllowedToStartRadioing());
    }

    public void ForceAIRadio() {
        // Bypasses the timing triggers and every start check except a null controller. It does not
        // bypass CanUseRadio, relevance, the damage cooldown or the duration cap. Exit clears it.
        mForceRadio = true;
    }

    private bool IsRadioing() {
        return mCSRadio != null && mCSRadio.IsActive();
    }

    private bool HasDesireToRadio() {
        if (mAIController != null && mAIController.CanUseRadio && AIManager.Instance != null && AIManager.Instance.RadioIsRelevant()) {
            if (mCSRadio != null && mCSRadio.IsActive() && mCSRadio.TimeActive >= MaxRadioDuration) {
                return false;
            }
            
            // doesn't want to radio when taken damage recently
            if (mHealth.LastDamageTime != 0 && Time.time < (mHealth.LastDamageTime + MinTimeSinceDamage)) {
                return false;
            }

            if (mForceRadio) {
                return true;
            }

            // E.g. first sensed at t=100 with TimeAwareOfTarget 16: desire holds from t=116.
            if (mSenses.LastTarget != null && mSenses.LastTargetFirstSenseTime > 0 && Time.time >= mSenses.LastTargetFirstSenseTime + TimeAwareOfTarget) {
                return true;
            }

            // E.g. last sensed at t=200 with a delay of 6: desire holds from t=206.
            if (mSenses.LastTarget != null && mSenses.LastTargetFirstSenseTime > 0 && Time.time >= mSenses.TargetLastSenseTime + DelayAfterLosingTrackOfTarget) {
                return true;
            }

            // Surprise-driven calls are considered only at Alert or below.
            if (mAIController.AlertState <= AIController.AlertStates.Alert && SurprisedState != null && SurprisedState.TotalRadioTriggerValue >= SurpriseRadioTriggerThreshold) {
                // E.g. a minor event with a rolled delay of 7 and a surprise at t=50 gives desire
                // from t=57 to t=70, longer if already radioing. A major sense event drops the
                // delay to 3.
                float lTimeSinceLastSurprise = Time.time - SurprisedState.LastSurpriseTime;
                float lResurpriseThreshold = DelayAfterResurpriseMinorEvent;

                if (mSenses.LastTarget != null && mSenses.LastTargetFirstSenseTime > 0 && mSenses.LastSenseEvent.IsMajor) {
                    lResurpriseThreshold = DelayAfterResurpriseMajorEvent;
                }

                if (lTimeSinceLastSurprise > lResurpriseThreshold && (IsRadioing() || lTimeSinceLastSurprise < TimeToForgetAfterResurprise)) {
                    return true;
                }
               
            }
        }

        return false;
    }

    /// <summary>
    /// Local checks run first, so the request to AIManager is only made once all other conditions
    /// pass.
    /// </summary>
    private bool IsAllowedToStartRadioing() {
        if (mAIController == null) {
            return false;
        }

        if (mForceRadio) {
            return true;
        }

        if (!IsCurrentLocationAllowedToRadio()) {
            return false;
        }

        // Don't radio while in a burst:
        if (mFiringPattern != null && mFiringPattern.CurrentPhase == AIFiringPattern.PatternPhases.Burst) {
            return false;
        }

        if (mAIController.State<AIThrowProjectile>().IsActive()) {
            return false;
        }

        // Don't radio while advancing:
        if (mAIController.State<AIAdvance>().IsActive()) {
            return false;
        }

        if (mMindControl == null) {
            // Fetched again here in case the component was absent when the constructor ran.
            mMindControl = mCharacter.GetComponent<MindControl>();
        }
        if (mMindControl != null && mMindControl.IsMindControlled) {
            return false;
        }

        if (!AIManager.Instance.RequestPermissionToRadio()) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Range by situation: attacking is 20, and only within z 5 or inside a vestibule. Having seen
    /// the player is 14. Otherwise the AI must be within z 10, with range 20 if on screen and 7.5
    /// if not. E.g. unseen, off screen, player 8 away: 64 &gt; 56.25, so radioing is refused. With
    /// no Player-tagged object, every check is skipped and radioing is allowed.
    /// </summary>
    private bool IsCurrentLocationAllowedToRadio() {
        float lMaxDistCanRadio = MaxDistPossibleToRadioFrom;
        GameObject lPlayerCharacter = GameObject.FindGameObjectWithTag("Player");

        if (lPlayerCharacter != null) {
            float lDistSquared = (lPlayerCharacter.transform.position - mAIController.transform.position).sqrMagnitude;

            if (mAIController.AlertState == AIController.AlertStates.Attacking) {
                if (Mathf.Abs(mAIController.transform.position.z) > NearZPlaneDistAttackingPlayer) {
                    CSVestibule lCSVestibule = mCharacter.State<CSVestibule>();
                    if (lCSVestibule != null && lCSVestibule.IsActive() && lCSVestibule.CurrentPhase == CSVestibuleBase.Phase.Inside && lCSVestibule.VestibuleObject != null) {
                        // do nothing
                    } else {
                        // cannot radio since is not close to player and not in cover
                        return false;
                    }
                }

                lMaxDistCanRadio = MaxDistPossibleToRadioFrom;

            } else if (mAIController.HasSeenPlayer) {
                lMaxDistCanRadio = MaxDistCanRadioLostSightOfPlayer;

            } else {
                // this AI hasnt see player yet, isnt attacking or hasn't seen player yet
                if (Mathf.Abs(mAIController.transform.position.z) > NearZPlaneDistOnSensingPlayer) {
                    return false;
                }

                if (mCharacterViewportBounds != null && mCharacterViewportBounds.enabled && mCharacterViewportBounds.IsOnScreen) {
                    lMaxDistCanRadio = MaxDistPossibleToRadioFrom;
                } else {
                    lMaxDistCanRadio = MaxDistCanRadioNotSeenPlayer;
                }
            }

            // Squared comparison avoids a square root.
            if (lDistSquared > (lMaxDistCanRadio * lMaxDistCanRadio)) {
                return false;
            }

            if (AIRadioJammer.IsPositionJammed(mAIController.transform.position)) {
                return false;
            }
        }

        return true;
    }

    protected override void Enter(FSMState previousState) {
        // Reported before CSRadio starts. Exit reports the matching stop.
        AIManager.Instance.ReportRadioStart(mAIController);

        StatsModel level = GameStateManager.statsModel;
        mCSRadio = mCharacter.State<CSRadio>();
        mCSRadio.Activate(level);
    }

    protected override void Exit(FSMState newState) {
        // A forced call covers a single radio session.
        mForceRadio = false; // reset

        AIManager.Instance.ReportRadioStop(mAIController);
        base.Exit(newState);
    }

    #endregion

}
