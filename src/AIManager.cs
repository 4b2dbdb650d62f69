using System.Collections.Generic;
using UnityEngine;
using static Team;

/// <summary>
/// Tracks data about all managed AI in the scene and disperses information between individual AI
/// </summary>
public class AIManager : MonoBehaviour
{
    public TeamDef[] TeamRelationships;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before the manager wakes and after it
    /// is destroyed.
    /// </summary>
    public static AIManager Instance { get; private set; }

    /// <summary>
    /// The max number of AI that are allowed to be sending a scene radio at the same time.
    /// </summary>
    private const int MaxAIRadioing = 1;
    /// <summary>
    /// The max number of AI that are allowed to be investigating a noise at the same time.
    /// </summary>
    private const int MaxInvestigating = 1;
    /// <summary>
    /// The min delay between player warnings coming from different AI
    /// </summary>
    private const float AIWarningRepeatTime = 1.0f;
    /// <summary>
    /// The min delay between grenade throws coming from different AI
    /// </summary>
    private float ForcedDelayBetweenGrenadeThrows = 10.0f;
    /// <summary>
    /// Each reported throw draws the next gap between these bounds. The field above only covers the
    /// first throw: the first grenade needs Time.time of at least 10, and later ones come 15 to 22
    /// seconds apart.
    /// </summary>
    private const float ForcedDelayBetweenGrenadeThrowsMin = 15.0f;
    private const float ForcedDelayBetweenGrenadeThrowsMax = 22.0f;
    /// <summary>
    /// The min delay between different AI lunging towards cover
    /// </summary>
    private const float MinTimeBetweenCoverAdvances = 3.0f;
    /// <summary>
    /// The min delay between different AI charging towards the player
    /// </summary>
    private const float MinTimeBetweenCharges = 5.0f;
    /// <summary>
    /// The min delay between different AI broadcasting radios
    /// </summary>
    private const float MinTimeBetweenRadios = 18.0f;

    /// <summary>
    /// These stamps start at zero, so each gap is also measured from level start. For example, no
    /// charge is allowed before 5 seconds and no grenade before 10.
    /// </summary>
    private float mNextWarnOfPlayerTime = 0.0f;
    private float mLastGrenadeThrowTime = 0.0f;
    private float mLastCoverAdvanceTime = 0.0f;
    private float mLastChargeTime = 0.0f;
    private float mLastRadioStopTime = 0.0f;

    /// <summary>
    /// Holds AIs between ReportRadioStart and ReportRadioStop; its size is checked against
    /// MaxAIRadioing.
    /// </summary>
    private List<AIController> mRadioAI = new List<AIController>();

    /// <summary>
    /// A collection of pending  Investigation and wheither they've been delayed or not, we store this information here since AIs are 
    /// able to get destroyed. This will be used to delay investigations. Unity complains when trying to pass around destroyed objects 
    /// so we store and access this information here to be able to smoothly handle KO'd enemies encountering a noise that had been registered
    /// for them.
    /// </summary>
    public List<Senses.DelayedSenseEvent> DelayedSenseEvents = new List<Senses.DelayedSenseEvent>();
    
    /// <summary>Stealth Configuration defined in our .def files. We pres-et this by type for "cheaper" lookups each stealth event.</summary>
    private List<StealthDef>[] StealthConfig;

    private List<FightScalingDef> mFightScaling = new List<FightScalingDef>();

    #region Managing AIStateFight
    private enum FightPhase
    {
        None,
        Attack,
        Pause
    }
    private FightPhase mCurrentFightPhase = FightPhase.None;
    /// <summary>
    /// The time at which the next attack phase starts.
    /// </summary>
    private float mAttackPhaseStartTime = 0.0f;
    /// <summary>
    /// The amount of AI who can take part in the current attack
    /// </summary>
    private int mCurrentAttackSize = 0;
    /// <summary>
    /// The delay between adding each additional attacker into combat.
    /// </summary>
    private float mCurrentAttackStartSpacing = 0.0f;
    /// <summary>
    /// The time at which to add the next new attacker  (Need to save this time so we can delay it when AIs send false positive attacking signals).
    /// </summary>
    private float mNextAddAttackerTime = 0.0f;
    /// <summary>
    /// Represents how many attackers are currently allowed to attack
    /// </summary>
    private int mCurrentMaxAttackers = 0;
    /// <summary>
    /// Represents how many attackers have joined this attack phase
    /// </summary>
    private int mNumAttackersJoinedAttack = 0;
    /// <summary>
    /// AIs that joined the current attack and have not stopped shooting. When it empties after
    /// someone joined, the attack turns into a pause.
    /// </summary>
    private List<AIController> mShootingAI = new List<AIController>();
    /// <summary>
    /// A reference to the levels timer, so we don't play combat indicators when the level is over.
    /// </summary>
    private LevelTimer mLevelTimer = null;
    #endregion Managing AIStateFight

    /// <summary>
    /// All spawned AIs currently existing in the scene, whether they've been "allowed" to attack the player or not
    /// </summary>
    private List<AIController> mAllSpawnedAI = new List<AIController>();
    public List<AIController> AllSpawnedAI
    {
        get { return this.mAllSpawnedAI; }
    }
    /// <summary>
    /// All AI that are allowed to attack the player (i.e. have passed through the fight management)
    /// </summary>
    private List<AIController> mAttackingAI = new List<AIController>();
    /// <summary>
    /// All AI that are currently attacking the player, respecting or not the fight management
    /// </summary>
    private List<AIController> mUnmanagedAttackingAI = new List<AIController>();
    public int TotalAttackingAICount
    {
        // Feeds accuracy and the fight cues, so unmanaged attackers count here but never toward
        // fight phases.
        get { return mAttackingAI.Count + mUnmanagedAttackingAI.Count; }
    }
    public bool IsAttacking(AIController ai)
    {
        return mAttackingAI.Contains(ai) || mUnmanagedAttackingAI.Contains(ai);
    }
    /// <summary>
    /// All AI that are currently advancing to cover somewhere
    /// </summary>
    private List<AIController> mAdvancing = new List<AIController>();
    /// <summary>
    /// All AI that are currently investigating a noise
    /// </summary>
    private List<AIController> mInvestigating = new List<AIController>();

    [System.Diagnostics.Conditional("ENABLE_FIGHT_DEBUG_LOGGING")]
    void FightLog(string text)
    {
        Debug.Log(string.Format("AI Fight {0}: {1}", Time.time, text));
    }

    /// <summary>
    /// Gets the % accuracy given the number of enemies currently engaging in combat.
    /// </summary>
    public float GetAccuracyScaleFromNumAttackingEnemies()
    {
        float accuracyScale = 1.0f;
        // Each extra attacker takes 0.1 off, e.g. 3 attackers shoot at 0.8 of normal. Eight or
        // more stay at 0.3.
        switch (TotalAttackingAICount)
        {
            case 1: accuracyScale = 1.0f; break;
            case 2: accuracyScale = 0.9f; break;
            case 3: accuracyScale = 0.8f; break;
            case 4: accuracyScale = 0.7f; break;
            case 5: accuracyScale = 0.6f; break;
            case 6: accuracyScale = 0.5f; break;
            case 7: accuracyScale = 0.4f; break;
            case 8: accuracyScale = 0.3f; break;
            default: accuracyScale = 0.3f; break;
        }
        return accuracyScale;
    }

    /// <summary>
    /// Returns a bool that controls whether an AI can throw a grenade or they've already been forced to wait by 
    /// some other AI throwing a grenade first.
    /// </summary>
    public bool RequestPermissionToThrowGrenade()
    {
        // No grenades while an attack phase runs; they are only allowed during a pause or with no
        // fight.
        if(mCurrentFightPhase == FightPhase.Attack)
        {
            return false;
        }

        float timeSinceLast = Time.time - mLastGrenadeThrowTime;
        return (timeSinceLast >= ForcedDelayBetweenGrenadeThrows);
    }

    //////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Updating the time used to control grenade throw permision
    /// </summary>
    public void ReportGrenadeThrow()
    {
        ForcedDelayBetweenGrenadeThrows = Random.Range(ForcedDelayBetweenGrenadeThrowsMin, ForcedDelayBetweenGrenadeThrowsMax);
        mLastGrenadeThrowTime = Time.time;
    }

    /// <summary>
    /// Returns whether this AI is currently allowed to advance to cover.\
    /// </summary>
    public bool RequestPermissionToCoverAdvance()
    {
        // Cover advances, like grenades, are held back during an attack phase.
        if(mCurrentFightPhase == FightPhase.Attack)
        {
            return false;
        }
        
        float timeSinceLast = Time.time - mLastCoverAdvanceTime;
        return (timeSinceLast >= MinTimeBetweenCoverAdvances);
    }

    /// <summary>
    /// Call this when the AI moves to cover. This controls the delay until the next AI can do the same.
    /// </summary>
    public void ReportCoverAdvance()
    {        
        mLastCoverAdvanceTime = Time.time;
    }

    /// <summary>
    /// Returns whether we're allowed to advance towards the enemy.
    /// </summary>
    public bool RequestPermissionToAdvance()
    {
        // Only one AI may advance at a time. The list accepts duplicates, so each start report
        // needs exactly one stop report.
        bool request = (mAdvancing.Count < 1);

        return request;
    }

    public void ReportStartAdvancing(AIController controller)
    {
        mAdvancing.Add(controller);
    }
    public void ReportStopAdvancing(AIController controller)
    {
        mAdvancing.Remove(controller);
    }


    public bool RequestPermissionToInvestigate()
    {
        return (mInvestigating.Count < MaxInvestigating);
    }
    public void ReportInvestigating(AIController controller)
    {
        mInvestigating.Add(controller);
    }
    public void ReportStopInvestigating(AIController controller)
    {
        mInvestigating.Remove(controller);
    }


    public bool RequestPermissionToCharge()
    {
        // Strictly after the gap: after a charge at 20, the next is allowed once Time.time passes
        // 25.
        return Time.time > mLastChargeTime + MinTimeBetweenCharges;
    }
    public void ReportCharge()
    {
        mLastChargeTime = Time.time;
    }

    public bool RadioIsRelevant()
    {
        return (mLevelTimer == null || !mLevelTimer.IsActive);
    }
    
    public bool RequestPermissionToRadio()
    {
        bool request = true;
        
        if (request)
        {
            request = (mRadioAI.Count < MaxAIRadioing);
        }
        
        if (request)
        {
            // A stop time of zero means no radio has finished yet, so the first radio skips the
            // gap. After a stop at 40, the next radio may start after 58.
            request = (mLastRadioStopTime <= 0.0f || Time.time > mLastRadioStopTime + MinTimeBetweenRadios);
        }

        return request;
    }

    /// <summary>
    /// Let the AI Manager know this AI has started a scene radio coming from them.
    /// </summary>
    public void ReportRadioStart(AIController ai)
    {
        mRadioAI.Add(ai);
    }
    /// <summary>
    /// Report that the radio from the given AI is complete
    /// </summary>
    public void ReportRadioStop(AIController ai)
    {
        // The gap counts from when a radio ends, not from when it starts.
        mLastRadioStopTime = Time.time;

        mRadioAI.Remove(ai);
    }

    void Update()
    {
        Senses.UpdateDelayedSenseEvents(DelayedSenseEvents);
        UpdateWarnOfPlayer();
        UpdateFight();
    }

    public void Awake()
    {
        Instance = this;

        InitStealthConfig();
        InitVOManager();
        InitFightScaling();
        // The event is static, so OnDestroy must unsubscribe or the event would keep calling into
        // a destroyed manager.
        LevelTimer.TimerCreatedEvent += OnTimerCreated;
    }
    void OnTimerCreated(object sender, LevelTimerEventArgs args)
    {
        mLevelTimer = sender as LevelTimer;
    }
    public void OnDestroy()
    {
        Instance = null;

        mShootingAI.Clear();
        mAttackingAI.Clear();
        mUnmanagedAttackingAI.Clear();
        mAdvancing.Clear();
        mInvestigating.Clear();
        mLevelTimer = null;

        LevelTimer.TimerCreatedEvent -= OnTimerCreated;
    }


    ////////////////////////////////
    // Stealth System
    ////////////////////////////////
    void InitVOManager()
    {
        gameObject.AddComponent<VOManager>();
    }
    void InitStealthConfig()
    {
        // Initialize our table for stealth event types with enough rows to store each event type.
        int stealthEvents = System.Enum.GetValues(typeof(StealthDef.StealthEventType)).Length;
        // One bucket per event type, indexed by the enum's integer value. This assumes the values
        // run from 0 to count-1; any other value makes indexing throw.
        StealthConfig = new List<StealthDef>[stealthEvents];
        for (int i = 0; i < stealthEvents; i++)
        {
            StealthConfig[i] = new List<StealthDef>();
        }

        // Organize our configuration by stealth event type.
        StealthDef[] stealthDef = DefinitionManager.GetDefinitions<StealthDef>();
        foreach (StealthDef def in stealthDef)
        {
            StealthConfig[(int)def.EventType].Add(def);
        }
    }

    public void SendStealthEvent(StealthDef.StealthEventType eventType, GameObject source, Vector3 position, AssemblyActivationTracker limitToTrackerChildren)
    {
        for (int i = 0; i < StealthConfig[(int)eventType].Count; i++)
        {
            StealthDef stealthEventDef = StealthConfig[(int)eventType][i];
            if (stealthEventDef.EventType == eventType)
            {
                Senses.SendStealthEvent(source, position, stealthEventDef, limitToTrackerChildren);
            }
        }
    }
    
    #region Managing AIStateFight

    void InitFightScaling()
    {
        FightScalingDef[] allFightScaling = DefinitionManager.GetDefinitions<FightScalingDef>();
        mFightScaling.AddRange(allFightScaling);
    }
    
    /// <summary>
    /// Returns the fight scaling for the given number of AI
    /// </summary>
    public FightScalingDef GetFightScaling(int numAI)
    {
        // Clamp the index to the number of items we have
        int index = Mathf.Clamp(numAI, 0, mFightScaling.Count - 1);
        // Entry i is used for i managed attackers, and counts past the end reuse the last entry,
        // e.g. 7 attackers with 5 definitions use index 4. An empty table gives index -1 and
        // throws.
        return mFightScaling[index];
    }
    
    private bool IsSubjectToFightManagement(AIController ai)
    {
        // If an AI is constantly advancing, this means they want to get close and avoid being managed and counted
        // as attackers in the combat scale for icons.
        if (ai.ConstantlyAdvance)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Returns whether the specified AI is allowed to shoot at the player currently
    /// </summary>
    public bool RequestShooting(AIController ai)
    {
        // AI that do not respect fight management can always shoot
        if (!ai.RespectsFightManagement)
        {
            return true;
        }

        // Check if this AI is already shooting
        if(mShootingAI.Contains(ai))
        {
            // An AI already counted keeps shooting even if the cap has since dropped.
            return true;
        }

        // The joined count only grows within a phase, so an AI that stops shooting does not free a
        // slot until the next attack phase.
        return (mNumAttackersJoinedAttack < mCurrentMaxAttackers);
    }
    /// <summary>
    /// Report the AI has started shooting. This will increment the number of active attackers
    /// </summary>
    public void ReportStartShooting(AIController ai)
    {
        // Some AI do not respect fight management at all (mostly during scripted sequences)
        if (!ai.RespectsFightManagement)
        {
            return;
        }

        if(!mShootingAI.Contains(ai))
        {
            mShootingAI.Add(ai);
            // The Contains check makes each AI count once per phase.
            ++mNumAttackersJoinedAttack;
        }
    }
    /// <summary>
    /// Report the AI has stopped shooting.
    /// </summary>
    public void ReportStopShooting(AIController ai)
    {
        // Leaves mNumAttackersJoinedAttack unchanged; see RequestShooting.
        if(mShootingAI.Remove(ai))
        {
        }
    }
    /// <summary>
    /// Report that the AI is attacking. This tells the fight management to include this AI when
    /// scaling the fight system.
    /// </summary>
    public void ReportStartAttacking(AIController ai)
    {
        if (ai.RespectsFightManagement)
        {
            if (!mAttackingAI.Contains(ai))
            {
                // Only managed attackers drive the fight phases.
                mAttackingAI.Add(ai);
            }
        }
        else if (!mUnmanagedAttackingAI.Contains(ai))
        {
            mUnmanagedAttackingAI.Add(ai);
        }
    }

    public void ReportStopAttacking(AIController ai)
    {
        // Removed from both lists, since the flag may differ from when the AI started attacking.
        mAttackingAI.Remove(ai);
        mUnmanagedAttackingAI.Remove(ai);
    }

    public void ReportSpawn(AIController ai)
    {
        mAllSpawnedAI.AddUnique(ai);
    }

    public void ReportDespawn(AIController ai)
    {
        mAllSpawnedAI.Remove(ai);
    }

    public void ReportPlayerDeath()
    {
        // Only marks a death while attackers were counted last frame. The flag blocks the
        // won-fight cue and clears when attackers reach zero.
        if (mCurrentFightSize > 0)
        {
            mPlayerDiedDuringFight = true;
        }
    }

    bool ShouldSendWarning(AIController ai)
    {
        return ai != null && !ai.HasSurrendered;
    }
    /// <summary>
    /// A method to tell our AI that they should say or do stuff about the player. 
    /// This is rate limited so not all AI will do this stuff right away.
    /// </summary>
    void UpdateWarnOfPlayer()
    {
        float currentTime = Time.time;
        // At most one AI warns per second. Managed attackers get first pick, and the timer moves
        // on even if no one could warn.
        if (currentTime >= mNextWarnOfPlayerTime)
        {
            bool foundOne = false;

            foreach (AIController ai in mAttackingAI)
            {
                // Some AI will not be allowed to vocalize at this time.
                if (ShouldSendWarning(ai))
                {
                    ai.WarnOtherAI();
                    foundOne = true;
                    break;
                }
            }

            if (!foundOne)
            {
                foreach (AIController ai in mUnmanagedAttackingAI)
                {
                    if (ShouldSendWarning(ai))
                    {
                        ai.WarnOtherAI();
                        foundOne = true;
                        break;
                    }
                }
            }

            mNextWarnOfPlayerTime = currentTime + AIWarningRepeatTime;
        }
    }

    void UpdateFight()
    {
        // Phases follow managed attackers only; unmanaged attackers never start a fight or keep
        // one going.
        int numAttacking = mAttackingAI.Count;

        // If there are no managed attackers
        if (numAttacking == 0)
        {
            // but we were in a fight phase, end it
            if (mCurrentFightPhase != FightPhase.None)
            {
                EndFight();
            }
        }
        else
        {
            FightScalingDef fightDef = GetFightScaling(numAttacking);

            switch (mCurrentFightPhase)
            {
                case FightPhase.None:
                    if (numAttacking > 0)
                    {
                        StartFight(fightDef);
                    }
                    break;
                case FightPhase.Attack:
                    UpdateFightAttack(fightDef);
                    break;
                case FightPhase.Pause:
                    UpdateFightPause(fightDef);
                    break;
                default:
                    throw new System.NotImplementedException();
            }
        }

        UpdateFightAudio();
    }

    private int mCurrentFightSize;
    private int mCurrentFightPeakSize;
    private bool mPlayerDiedDuringFight;
    void UpdateFightAudio()
    {
        // Our minimum # of AI engaged in combat to trigger a sfx
        int mediumFightSize = 3;
        // The min # of AI engaged in combat to trigger a different sfx
        int largeFightSize = 5;

        // On mobile both thresholds are 3, so a fight of 3 already plays the large-fight cue.
        if(Configuration.Instance.CurrentGameplayPlatform == Configuration.GameplayPlatforms.Mobile)
        {
            largeFightSize = 3;
        }

        // If the # of attacking AI changed, update the audio
        int attackers = TotalAttackingAICount;
        if (attackers != mCurrentFightSize)
        {
            // It either increased or decreased
            bool wasIncrease = (attackers > mCurrentFightSize);
            
            // Store off the sz of our largest fight
            mCurrentFightPeakSize = Mathf.Max(mCurrentFightPeakSize, attackers);
            
            // If they've increased to the large fight size or above from below, play the alert sfx
            if (wasIncrease && attackers >= largeFightSize && mCurrentFightSize < largeFightSize)
            {
                DMUIManager.instance.Play(HudController.Instance.AudioSets.Combat_StartLargeFight);
            }
            else if (attackers == 0)
            {
                // The won cue needs a peak of at least three attackers and no player death during
                // the fight.
                if (mCurrentFightPeakSize >= mediumFightSize && !mPlayerDiedDuringFight )
                {
                    DMUIManager.instance.Play(HudController.Instance.AudioSets.Combat_WonMediumFight);
                }
                
                // They're back to 0 attackers
                mCurrentFightPeakSize = 0;

                mPlayerDiedDuringFight = false;
            }
        }

        // store off our current fight size
        mCurrentFightSize = attackers;
    }

    void UpdateFightAttack(FightScalingDef fightDef)
    {
        // Add attackers into the fight, one at a time
        if (mNextAddAttackerTime != 0.0f && mCurrentMaxAttackers < mCurrentAttackSize)
        {
            if (Time.time >= mNextAddAttackerTime)
            {
                mCurrentMaxAttackers++;

                if ( mCurrentMaxAttackers < mCurrentAttackSize)
                {
                    mNextAddAttackerTime = Time.time + mCurrentAttackStartSpacing;
                }
            }
        }
        // If we've hit masimum allowed attackers, pause when they die off
        else if (mNumAttackersJoinedAttack > 0 && mShootingAI.Count <= 0)
        {
            StartFightPause(fightDef);
        }
    }
    void UpdateFightPause(FightScalingDef fightDef)
    {
        // If pause is ended, restart another attack phase
        if (Time.time >= mAttackPhaseStartTime)
        {
            StartFightAttack(fightDef);
        }
    }

    void StartFightAttack(FightScalingDef fightDef)
    {
        mCurrentFightPhase = FightPhase.Attack;
        mNumAttackersJoinedAttack = 0;

        // The int Random.Range excludes its max, hence the +1, so both bounds can be drawn.
        mCurrentAttackSize = Random.Range(fightDef.AttackPhaseMinAttackers, fightDef.AttackPhaseMaxAttackers + 1);
        mCurrentMaxAttackers = 1;   // always one attacker at first

        // If we have more than 1 attacker in the fight, set times for adding additional attackers
        if (mCurrentAttackSize > 1)
        {
            // Later attackers are spread evenly over the window. For example, 3 attackers and a 4
            // second window give 2 second spacing: cap 1 at start, 2 at +2 s, 3 at +4 s.
            mCurrentAttackStartSpacing = fightDef.AttackPhaseStartWindow / (mCurrentAttackSize - 1);
            mNextAddAttackerTime = Time.time + mCurrentAttackStartSpacing;
        }
    }
    void StartFightPause(FightScalingDef fightDef)
    {
        // A cap of zero refuses new shooters for the whole pause.
        mCurrentMaxAttackers = 0;
        mCurrentAttackSize = 0;
        mCurrentAttackStartSpacing = 0.0f;
        mNextAddAttackerTime = 0.0f;

        mCurrentFightPhase = FightPhase.Pause;
        // The float Random.Range includes both ends.
        float pauseLength = Random.Range(fightDef.PausePhaseLengthMin, fightDef.PausePhaseLengthMax);
        mAttackPhaseStartTime = Time.time + pauseLength;
    }
    void StartFight(FightScalingDef fightDef)
    {
        StartFightAttack(fightDef);
    }

    /// <summary>
    /// Fight is over, clean up our variables
    /// </summary>
    void EndFight()
    {
        // mNumAttackersJoinedAttack is left as is; StartFightAttack resets it when the next fight
        // begins.
        mCurrentMaxAttackers = 0;
        mCurrentAttackSize = 0;
        mCurrentAttackStartSpacing = 0.0f;
        mNextAddAttackerTime = 0.0f;

        mCurrentFightPhase = FightPhase.None;
    }
    #endregion Managing AIStateFight
}
