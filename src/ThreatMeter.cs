/*
 * Tracks a threat value between MinThreatValue and MaxThreatValue and starts a level countdown
 * when it reaches the maximum. Start seeds the value from the current level's initial threat,
 * clamped, then applies any level-start change; SetLevelStartThreatChange applies its change
 * immediately only once Start has run. Stats events, subscribed in OnEnable and released in
 * OnDisable, either add one-off amounts or register ThreatSource entries. Each Update adds the
 * highest per-second rate among valid sources while the meter is below full. Every write goes
 * through the CurrentThreatValue setter, which caps at the maximum and then sets and activates the
 * LevelTimer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ThreatMeter : MonoBehaviour
{
    /// <summary>
    /// Lower bound for clamped adds; Start and level-start changes also keep the value at or below
    /// MaxThreatValue - MinThreatValue, which is 4 with the defaults.
    /// </summary>
    public const float MinThreatValue = 1f;
    /// <summary>
    /// One-off threat on a SensedByCamera event; at 0, cameras add threat only through their
    /// per-second source.
    /// </summary>
    public float SensedByCameraThreatAmount = 0.0f;

    private LevelTimer mLevelTimer = null;
    private PlayerSkillsModel mSkills = null;
    private float mCurrentThreatValue = 0.0f;
    /// <summary>
    /// Per-second threat sources, one entry per GameObject when added through AddThreatSource;
    /// Update prunes entries whose objects are no longer valid.
    /// </summary>
    private List<ThreatSource> CurrentThreats = new List<ThreatSource>(16);
    
    /// <summary>
    /// Fields ending in Amount are one-off changes, negative ones lowering threat; fields ending in
    /// PerSecond are rates for ThreatSource entries; each is scaled by the skill modifier for its
    /// event.
    /// </summary>
    public float MaxThreatValue = 5f;
    /// <summary>
    /// Countdown length set when the meter fills, multiplied by the skill timer modifier; a
    /// modifier of 1.5 gives 90 seconds.
    /// </summary>
    public float FullThreatTimerDuration = 60f;
    public float DeathContinueThreatAmount = 1f;
    public float SensedByAIThreatAmount = 0.2f;
    public float AIAwareThreatPerSecond = 0.1f;
    public float CameraAwareThreatPerSecond = 0.33f;
    public float SabotageThreatAmount = 0.5f;
    public float SabotageLowerThreatAmount = -0.5f;
    public float SabotageLevelTimerSeconds = 30f;
    public float HeadshotThreatAmount = -0.15f;
    public float StealthKillThreatAmount = -0.25f;
    public float BlowSafeOpenThreatAmount = 0.2f;
    public float AIOnRadioThreatPerSecond = 0.05f;
    public float AILeftBehindThreatAmount = 0.25f;
    public float SurrenderThreatAmount = -1f;
    public float SurrenderTimerDelaySeconds = 10f;
    public float ExplosiveThreatAddMultiplier = 1f;

    public float LevelStartChange { get; set; }
    public LevelTimer Timer { get { return mLevelTimer;  } }
    public bool HasStarted { get; private set; }
    /// <summary>
    /// With the defaults a value of 2.5 reads 0.5; Update stops accruing once this reaches 1.
    /// </summary>
    public float CurrentThreatPercent { get { return CurrentThreatValue / MaxThreatValue; } }

    public float CurrentThreatValue
    {
        get { return mCurrentThreatValue; }
        set
        {
            // Only a changed value is processed, so assigning the maximum again while full does
            // not restart the timer; lowering the value and raising it back to the maximum sets
            // and activates the timer again.
            if (mCurrentThreatValue != value)
            {
                mCurrentThreatValue = value;
                if (mCurrentThreatValue >= MaxThreatValue)
                {
                    mCurrentThreatValue = MaxThreatValue;
                    if (mLevelTimer != null)
                    {
                        // apply timer modifiers
                        float timerMultiplier = (mSkills != null) ? mSkills.GetTimerModifier() : 1f;
                        mLevelTimer.SetTime(timerMultiplier * FullThreatTimerDuration);

                        // start timer now
                        mLevelTimer.Activate();
                        HelpEventsModel.Show(HelpEvents.CountdownStarted);
                    }
                }
            }
        }
    }

    public float EndLevelThreatValue { get; set; }

    private void Start()
    {
        // Set first so that later SetLevelStartThreatChange calls apply immediately; a change
        // stored before this point is applied at the end of Start.
        HasStarted = true;

        // Looked up once; without a LevelTimer in the scene, the meter still caps at the maximum
        // but no countdown begins.
        mLevelTimer = FindObjectOfType(typeof(LevelTimer)) as LevelTimer;
        mSkills = GameStateManager.playerSkillsModel;

        float startingLevel = MinThreatValue;
        float maxLevelStart = MaxThreatValue - MinThreatValue;
        if (LevelFlow.Instance != null && LevelFlow.Instance.CurrentLevel != null)
        {
            // Clamped to [MinThreatValue, MaxThreatValue - MinThreatValue], so with the defaults
            // an initial threat of 7 becomes 4 and 0 becomes 1; the meter never starts full.
            CurrentThreatValue = Mathf.Clamp(LevelFlow.Instance.CurrentInitialThreatLevel, startingLevel, maxLevelStart);
        }
        else
        {
            CurrentThreatValue = startingLevel;
        }
        // Records the whole-number level before the level-start change is applied, so 2.7 records
        // 2.
        GameStateManager.scoreModel.InitialThreatLevel = Mathf.FloorToInt(CurrentThreatValue);
        ApplyLevelStartThreatChange();
    }

    public void SetLevelStartThreatChange(float levelStartThreatChange)
    {
        LevelStartChange = levelStartThreatChange;
        if (HasStarted)
        {
            ApplyLevelStartThreatChange();
        }
    }

    private void ApplyLevelStartThreatChange()
    {
        if (LevelStartChange != 0f)
        {
            // Same clamp as Start, so a level-start change can't fill the meter: with the
            // defaults, 3.5 + 2 becomes 4.
            CurrentThreatValue = Mathf.Clamp(CurrentThreatValue + LevelStartChange, MinThreatValue, MaxThreatValue - MinThreatValue);
        }
    }

    private void OnEnable()
    {
        StatsModel statsModel = GameStateManager.statsModel;
        if (statsModel != null)
        {
            // If statsModel is null when the component is enabled, no events arrive until the next
            // enable.
            statsModel.StatsEvent += OnStatsEvent;
        }
    }

    private void OnDisable()
    {
        StatsModel statsModel = GameStateManager.statsModel;
        if (statsModel != null)
        {
            statsModel.StatsEvent -= OnStatsEvent;
        }
    }

    private void Update()
    {
        // Per-second threat accrues only below full; once capped, sources are neither summed nor
        // pruned.
        if (CurrentThreatPercent < 1.0f)
        {
            // Get sum of all reasons to get threat from a threat source
            float threatPerSecond = 0f;
            int threatCount = CurrentThreats.Count;
            for (int i = 0; i < threatCount; ++i)
            {
                ThreatSource threat = CurrentThreats[i];
                bool isValid = true;
                // A source is invalid when its entry or object is gone, when the object is
                // inactive in the hierarchy, or when it has a Health at or below 0.
                if (threat == null || threat.SourceObject == null || !threat.SourceObject.activeInHierarchy)
                {
                    isValid = false;
                }
                else
                {
                    Health health = threat.SourceObject.GetComponent<Health>();
                    if (health != null && health.CurrentHealth <= 0f)
                    {
                        isValid = false;
                    }
                }
                if (isValid)
                {
                    // Aggregate threat levels by getting just the single highest incoming threat
                    threatPerSecond = Mathf.Max(threatPerSecond, threat.ThreatPerSecond);
                }
                else
                {
                    // Remove in reverse for loop index shuffling
                    CurrentThreats.RemoveAt(i);
                    // Stepping i back and shrinking the bound after RemoveAt makes the next pass
                    // read the element that shifted into slot i, so no source is skipped.
                    --i;
                    --threatCount;
                }
            }
            // Sources at 0.1 and 0.33 per second give 0.33, about 0.0055 per frame at 60 fps, so
            // one whole point takes about 3 seconds.
            if (threatPerSecond > 0f)
                AddThreatAmount(Time.deltaTime * threatPerSecond);
        }
    }

    private void AddThreatAmount(float amount)
    {
        AddThreatAmount(amount, false);
    }

    private void AddThreatAmount(float amount, bool limitWithinLevel)
    {
        // The help prompt fires only when a positive amount arrives while the value is at or below
        // 0.
        if (CurrentThreatValue <= 0f && amount > 0f)
        {
            HelpEventsModel.Show(HelpEvents.ThreatLevelStart);
        }
        // At or above the maximum nothing changes, negative amounts included, so this method
        // cannot lower a full meter.
        if (CurrentThreatValue < MaxThreatValue)
        {
            if (limitWithinLevel)
            {
                // Lowering within a level stops at the current whole number: 2.6 - 0.5 gives 2.1,
                // and 2.3 - 0.5 gives 2.0. Only when the value already sits on a whole number and
                // ThreatLevelLowering is enabled does it fall through to the general clamp, so 2.0
                // - 0.5 gives 1.5.
                if (amount < 0f)
                {
                    float startOfLevelFloor = Mathf.Floor(CurrentThreatValue);
                    if (!Configuration.IsEnabled(Configuration.Features.ThreatLevelLowering) || !Mathf.Approximately(startOfLevelFloor, CurrentThreatValue))
                    {
                        CurrentThreatValue = Mathf.Max(CurrentThreatValue + amount, startOfLevelFloor);
                        return;
                    }
                }
                else
                {
                    // Raising within a level stops at the next whole number: 2.6 + 1 gives 3.0
                    // rather than 3.6.
                    float endOfLevelFloor = Mathf.Floor(CurrentThreatValue) + 1f;
                    CurrentThreatValue = Mathf.Min(CurrentThreatValue + amount, endOfLevelFloor);
                    return;
                }
            }
            // The unrestricted path clamps to [MinThreatValue, MaxThreatValue]; reaching the
            // maximum starts the countdown through the setter.
            CurrentThreatValue = Mathf.Clamp(CurrentThreatValue + amount, MinThreatValue, MaxThreatValue);
        }
    }

    private void AddThreatSource(GameObject threatSource, float threatPerSecond)
    {
        ThreatSource src = null;
        // An existing entry for the same object keeps the higher of its old and new rates, so
        // repeated sense events never lower a rate; otherwise a new entry is added.
        for (int i = 0; i < CurrentThreats.Count; ++i)
        {
            ThreatSource currSrc = CurrentThreats[i];
            if ( currSrc.SourceObject == threatSource )
            {
                src = currSrc;
                break;
            }
        }
        if (src != null)
        {
            src.ThreatPerSecond = Mathf.Max(threatPerSecond, src.ThreatPerSecond);
        }
        else
        {
            CurrentThreats.Add(new ThreatSource(threatSource, threatPerSecond));
        }
    }
    private void RemoveThreatSource(GameObject threatSource)
    {
        // Removes every entry for the object whichever event created it, so SenseLostByCamera also
        // clears an AIRadioStart source on the same object.
        CurrentThreats.RemoveAll(t => t.SourceObject == threatSource);
    }

    private void OnStatsEvent(object sender, StatsEventArgs e)
    {
        // Each case is scaled by the skill modifier for this event type, which is 1 when no skills
        // model was found.
        float threatModifier = (mSkills != null) ? mSkills.GetThreatModifierForEvent(e.Type) : 1f;
        GameObject refObj = e.RefObject;
        switch (e.Type)
        {
            case StatsEventTypes.SensedByEnemy:
                // An AI with Health at or below 0 adds nothing, while objects without a Health
                // component always count.
                Health health = refObj.GetComponent<Health>();
                if (health == null || health.CurrentHealth > 0f) // AI must be alive
                {
                    AddThreatAmount(threatModifier * SensedByAIThreatAmount);
                    AddThreatSource(refObj, threatModifier * AIAwareThreatPerSecond);
                }
                break;
            case StatsEventTypes.SenseLostByEnemy:
                RemoveThreatSource(refObj);
                break;
            case StatsEventTypes.SensedByCamera:
                AddThreatAmount(threatModifier * SensedByCameraThreatAmount);
                AddThreatSource(refObj, threatModifier * CameraAwareThreatPerSecond);
                break;
            case StatsEventTypes.SenseLostByCamera:
                RemoveThreatSource(refObj);
                break;
            case StatsEventTypes.StealthKill:
                AddThreatAmount(threatModifier * StealthKillThreatAmount);
                break;
            case StatsEventTypes.Sabotage:
            {
                // Sabotage itself adds no threat; with ComputerWhiz it only delays an already
                // active countdown.
                bool hasComputerWhiz = (mSkills != null) && mSkills.IsAbility(PlayerSkillAbilities.ComputerWhiz);
                if (mLevelTimer != null && mLevelTimer.IsActive && hasComputerWhiz)
                {
                    mLevelTimer.Delay(SabotageLevelTimerSeconds, false);
                }
                break;
            }
            case StatsEventTypes.SabotageThreatRaised:
            {
                // Sabotage raises and lowers apply only before the countdown starts, and both stay
                // within the current whole level.
                bool hasLevelTimer = mLevelTimer != null && mLevelTimer.IsActive;
                if (!hasLevelTimer)
                {
                    AddThreatAmount(threatModifier * ExplosiveThreatAddMultiplier * SabotageThreatAmount, true);
                }
                break;
            }
            case StatsEventTypes.SabotageThreatLowered:
            {
                bool hasLevelTimer = mLevelTimer != null && mLevelTimer.IsActive;
                if (!hasLevelTimer)
                {
                    AddThreatAmount(threatModifier * SabotageLowerThreatAmount, true);
                }
                break;
            }
            case StatsEventTypes.HeadShot:
                AddThreatAmount(threatModifier * HeadshotThreatAmount);
                break;
            case StatsEventTypes.ContinueOnDeath:
            {
                // With ThreatLevelLimitedDeath enabled, 2.4 + 1 gives 3.0; without it, the result
                // is 3.4.
                bool limitWithinLevel = Configuration.IsEnabled(Configuration.Features.ThreatLevelLimitedDeath);
                AddThreatAmount(threatModifier * DeathContinueThreatAmount, limitWithinLevel);
                break;
            }
            case StatsEventTypes.BlowSafeOpen:
                AddThreatAmount(threatModifier * ExplosiveThreatAddMultiplier * BlowSafeOpenThreatAmount);
                break;
            case StatsEventTypes.AIRadioStart:
                AddThreatSource(refObj, threatModifier * AIOnRadioThreatPerSecond);
                break;
            case StatsEventTypes.AIRadioStop:
                RemoveThreatSource(refObj);
                break;
            case StatsEventTypes.AttackEnemyLeft:
                // Scaled by how many enemies were left, so three enemies add 0.75 with the
                // defaults.
                AddThreatAmount(threatModifier * AILeftBehindThreatAmount * e.Count);
                break;
            case StatsEventTypes.EnemySurrendered:
                // A surrender delays an active countdown or, before one starts, lowers threat by 1
                // with the defaults.
                if (mLevelTimer != null && mLevelTimer.IsActive)
                {
                    mLevelTimer.Delay(SurrenderTimerDelaySeconds, false);
                }
                else
                {
                    AddThreatAmount(threatModifier * SurrenderThreatAmount);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Mutable pair of an object and its rate; AddThreatSource raises ThreatPerSecond in place
    /// instead of adding a duplicate.
    /// </summary>
    private class ThreatSource
    {
        public GameObject SourceObject;
        public float ThreatPerSecond;
        public ThreatSource(GameObject sourceObject, float threatPerSecond)
        {
            SourceObject = sourceObject;
            ThreatPerSecond = threatPerSecond;
        }
    }
}
