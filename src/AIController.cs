/*
 * Runs one AI-controlled character. Awake caches sibling components, subscribes to Health damage
 * and death events, and calls OnCreated, which builds a fresh AIFSM with its states and a fixed
 * priority list. Each Update copies the target from Senses, lets the FSM pick and run a state from
 * that list, maps the alert level onto the Character and a patrol path, and refreshes the
 * on-screen indicator. Damage and death feed surprise, stealth events, stats and PlayMaker events.
 * A static table shared by all instances tracks combat-group membership, and spawn, despawn and
 * destroy undo each other's registrations.
 */
using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;

[AddComponentMenu("Welvidex/AI/AI Controller")]
public class AIController : MonoBehaviour, PmaActions.IRefObject, IAutoUpgradeable {
  public float LedgeCheckDistance = 1f;
  public float LedgeCheckSize = 0.25f;
  public string StringIdHudName;

  public AIMovementPath DefaultPatrolPath;
  public AIMovementPath AlertPatrolPath;

  /// <summary>
  /// Legacy serialized path objects, read only by the IAutoUpgradeable methods, which build
  /// DefaultPatrolPath from them when it is unset.
  /// </summary>
  [SerializeField]
  private GameObject[] PathPoints; // Old data

  public string CombatGroup;
  public string DifficultyDefinition;

  public float AIWarningRange = 10f;
  public float ScoreBonus = 1f;
  public string EnemyType = "STAT_SCORE_GUARD_TYPE_WEAK";

  public bool RespectsFightManagement = true;

  public float AdvanceSpeed = 1f;
  public bool ConstantlyAdvance = false;

  public bool CanThrowGrenades = true;
  public bool CanUseRadio = true;
  public bool CanSurrender = true;
  public bool CanCharge = true;
  public bool CanAdvance = true;

  public float MinTargetDistance = 0;
  public bool HasSurrendered;

  public bool AlwaysBlockHandToHand = false;
  public Transform IndicatorTargetTransform = null;
  public AIInvestigate.Config InvestigateConfig;
  public KickBackConfigData KickBackConfig;
  public ShootConfigData ShootConfig;
  public LedgeTestData LedgeTest;
  public VestibuleConfigData VestibuleConfig;

  /// <summary>
  /// Runtime-only value; the attribute keeps it out of saved scene and prefab data.
  /// </summary>
  [System.NonSerialized]
  public float LastKickTime = 0f;

  #region Alert-state enumeration
  /// <summary>
  /// Declaration order is meaningful: the code compares states with &lt;, &gt; and &gt;=, so Normal
  /// &lt; Surprised &lt; Alert &lt; Attacking, and a new level must go in its rank position.
  /// </summary>
  public enum AlertStates {
    Normal,
    Surprised,
    Alert,
    Attacking,
  }
  private AlertStates mAlertState = AlertStates.Normal;

  /// <summary>
  /// Zero means no ContinueAttack line has played since the last despawn, which lets the first one
  /// fire as soon as the Attacking delay has passed.
  /// </summary>
  private float mLastContinueAttackEventTime = 0;

  private float mNextRewarnTime = 0f;
  #endregion

  #region Alert-state ranges
  public AlertConfigData AlertConfig;

  [System.Serializable]
  public class KickBackConfigData {
    public float Delay;
    public float DelayResetTime;
    public float Cooldown;
  }

  [System.Serializable]
  public class ShootConfigData {
    public float ShootRangeMin = 5f;
    public float ShootRangeMax = 5f;
    public float ShootRange = 5f;
    public float HitCoverChance = 0.3f;
    public float UseCoverChance = 1f;
    public float VestibuleDistMax = 15f;
    public float VestibuleTargetMin = 4f;
    public float DamageRadiusMargin = 2;
    public float KneelChance = 0.5f;
    public float PoseTimeMin = 2f;
    public float PoseTimeMax = 4f;
  }

  [System.Serializable]
  public class LedgeTestData {
    public float LedgeTestDistance = 1.25f;
    public float LedgeTestHeight = 1.5f;
    public float LedgeTestRadius = 0.25f;
  }

  [System.Serializable]
  public class VestibuleConfigData {
    public float PickNewVestibuleTime;
    public float SyncDistance = 0.1f;
  }

  [System.Serializable]
  public class AlertConfigData {
    public float NormalSurpriseTimeMin = 0.5f;
    public float NormalSurpriseTimeMax = 1f;
    public float NormalSurpriseMinRadius = 3f;
    public float NormalSurpriseMaxRadius = 10f;
    public float AlertSurpriseTimeMin = 0;
    public float AlertSurpriseTimeMax = 1f;
    public float AlertSurpriseMinRadius = 20f;
    public float AlertSurpriseMaxRadius = 30f;
    public float AlertTimeMin = 8f;
    public float AlertTimeMax = 10f;

    public GameObject SurprisedPrefab;
    public GameObject AlertedPrefab;

    public AudioSet SurprisedSound;
    public AudioSet AlertedSound;
    public AudioSet RelaxedSound;
  }

  #endregion // Alert-state ranges

  public AIThrowProjectile.Config ThrowProjectileConfig;
  public AIAdvance.Config AdvanceConfig;
  public AICharge.Config ChargeConfig;

  private Character mCharacter;

  private CharacterAudio mCharacterAudio;

  #region Cached references
  private Senses mSenses;
  private Health mHealth;

  private float mAlertTime;

  private Character mAimCharacter;

  private Transform mAimTransform;

  private string mIndicatorSprite;
  private CharacterIndicator mIndicator;
  #endregion

  private AssemblyActivationTracker mAssemblyTracker;

  #region Mission score member variables
  /// <summary>
  /// Shared by every AIController and keyed by CombatGroup name; OnDestroy sets a group's list to
  /// null once it empties, so readers must test for null as well as for the key.
  /// </summary>
  static private Dictionary<string, List<AIController>> mCombatGroups = new Dictionary<string, List<AIController>>();
  /// <summary>
  /// Sums score events whose reference object is this character; OnCreated resets it to zero.
  /// </summary>
  private int mTotalCharacterScore = 0;
  #endregion

  private AIFSM mFSM;
  /// <summary>
  /// The states handed to PriorityActivate every frame, in the order built in OnCreated, from
  /// AIOverride down to AIIdle.
  /// </summary>
  private List<FSM.FSMState> mPrioritizedStates;

  public bool ForcePathFollow { get; set; }

  /// <summary>
  /// A surrendered AI reports that it cannot be respawned; OnDespawned clears HasSurrendered again.
  /// </summary>
  public bool CanBeRespawned {
    get {
      return !HasSurrendered;
    }
  }

  public CharacterSpawnPoint SourceSpawnPoint { get; set; }

  /// <summary>
  /// True only when PathPoints holds at least one non-null entry and DefaultPatrolPath is unset; an
  /// array of three nulls, for example, yields false.
  /// </summary>
  bool IAutoUpgradeable.NeedsUpgrade() {
    bool needsUpgrade = (PathPoints != null) && (PathPoints.Length > 0) && (DefaultPatrolPath == null);
    if (needsUpgrade) {
      bool anyPathPoints = false;
      foreach (GameObject pathPoint in PathPoints) {
        if (pathPoint != null) {
          anyPathPoints = true;
          break;
        }
      }
      needsUpgrade = anyPathPoints;
    }
    return needsUpgrade;
  }

  /// <summary>
  /// Succeeds only when an upgrade was needed and CreateFromPathPointsArray returned a path;
  /// otherwise the fields stay unchanged and false is returned.
  /// </summary>
  bool IAutoUpgradeable.UpgradeObject() {
    if (((IAutoUpgradeable)this).NeedsUpgrade()) {
      DefaultPatrolPath = AIMovementPath.CreateFromPathPointsArray(PathPoints);
      if (DefaultPatrolPath != null) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Top of the ledge-test capsule, placed ahead by distance plus radius; with the defaults 1.25 +
  /// 0.25, that is 1.5 units in front of the transform.
  /// </summary>
  public Vector3 LedgeTestP1 {
    get {
      return transform.position + transform.forward * (LedgeTest.LedgeTestDistance + LedgeTest.LedgeTestRadius);
    }
  }

  /// <summary>
  /// Bottom of the capsule, LedgeTestHeight (1.5 by default) straight below P1.
  /// </summary>
  public Vector3 LedgeTestP2 {
    get {
      return LedgeTestP1 + Vector3.down * LedgeTest.LedgeTestHeight;
    }
  }

  public float LedgeTestRadius {
    get {
      return LedgeTest.LedgeTestRadius;
    }
  }

  #region Dynamic property accessors
  /// <summary>
  /// Changes take effect only when the value differs. Leaving Attacking always reports
  /// stop-attacking, and PMA events and voice lines fire only on a rise. Entering Alert plays
  /// EnterAlert the first time this AI has ever reached Alert or higher, and ContinueAlert after
  /// that. Rising to Surprised fires nothing here, and a drop from Attacking to Alert fires only
  /// the stop report.
  /// </summary>
  public AlertStates AlertState {
    get {
      return mAlertState;
    }
    set {
      if (mAlertState != value) {
        if (mAlertState == AlertStates.Attacking) {
          AIManager.Instance.ReportStopAttacking(this);
        }
        // Rises are measured by enum rank, so Normal to Attacking counts as up, while Alert to
        // Surprised counts as down.
        bool up = value > mAlertState;
        mAlertState = value; LastAlertStateChangedTime = Time.time;
        if (up) {
          switch (mAlertState) {
            case AlertStates.Alert:
              SendPmaEvent(typeof(PmaActions.AIEventEnterAlert));
              if (HighestPreviousAlertState < AlertStates.Alert) {
                VOManager.TryPlayVOLine(VOManager.VOEvents.EnterAlert, mCharacterAudio);
              } else {
                VOManager.TryPlayVOLine(VOManager.VOEvents.ContinueAlert, mCharacterAudio);
              }
              break;
            case AlertStates.Attacking:
              SendPmaEvent(typeof(PmaActions.AIEventEnterAttack));
              VOManager.TryPlayVOLine(VOManager.VOEvents.EnterAttack, mCharacterAudio);
              AIManager.Instance.ReportStartAttacking(this);
              break;
          }
        }
        // Raised only after the switch, so the EnterAlert/ContinueAlert test above sees the peak
        // from before this change.
        if (value > HighestPreviousAlertState) {
          HighestPreviousAlertState = value;
        }
      }
    }
  }
  public AlertStates HighestPreviousAlertState { get; private set; }
  public float LastAlertStateChangedTime { get; private set; }

  public bool IsAlerted {
    get { return AlertState >= AlertStates.Alert; }
  }

	public bool Dizzy { get; set; }
  public bool IsVictimOfStealthKill { get; set; }
  #endregion

  #region Get FSM state transition
  /// <summary>
  /// Looks the state up in mFSM, so it needs OnCreated to have built the machine first.
  /// </summary>
  public T State<T>() where T : AIFSM.AIState {
    return mFSM.State<T>();
  }
  #endregion

  public AIFSM.AIState CurrentState {
    get {
      // Null before the FSM exists or when its base state is not an AIState.
      return mFSM != null ? mFSM.BaseState as AIFSM.AIState : null;
    }
  }

  public NavAgentProxy NavigationAgent { get; private set; }

  public bool LastHitMeWasHeadshot { get; set; }
  public bool HasSeenPlayer { get; private set; }

  /// <summary>
  /// The value is always stored, but it is pushed to the indicator only if one already exists.
  /// </summary>
  public string IndicatorSprite {
    get { return mIndicatorSprite; }
    set {
      if (mIndicatorSprite != value) {
        mIndicatorSprite = value;
        if (mIndicator != null) {
          mIndicator.OverrideIdleSprite(mIndicatorSprite);
        }
      }
    }
  }

  /// <summary>
  /// Reading this property has side effects: the first read instantiates the indicator prefab and
  /// shows it through InitIndicator, so even the (bool) checks in the handlers can create it.
  /// </summary>
  public CharacterIndicator Indicator {
    get {
      if (mIndicator == null) InitIndicator();
      return mIndicator;
    }
  }

  public AssemblyActivationTracker AssemblyTracker {
    get { return mAssemblyTracker; }
  }

  public AIFSM GetFSM() {
    return mFSM;
  }

  private void RegisterState(AIFSM.AIState state) {
    mFSM.RegisterState(state);
  }

  public GameObject Target { get; private set; }

  public float DistanceToTarget { get; private set; }

  public float HorizontalDistanceToTarget { get; private set; }
  public float LastHadTargetTime { get; set; }

  /// <summary>
  /// Ignores hits of zero or less. Any positive hit is reported to Team. For a non-lethal hit from
  /// an enemy that has a Character, a mind-control bullet only makes a Normal AI surprised by a
  /// sound at the shooter's position, while any other hit becomes a touch-sense attack. The
  /// indicator, an active AIShoot state and PMA listeners are notified after that.
  /// </summary>
  public void DamageEventHandler(object sender, Health.DamageEventArgs e) {
    GameObject instigator = e.Instigator;

    if (e.Damage.DamAmount <= 0)
      return;

    Team.ReportAttack(instigator, this.gameObject);

    // A hit counts as mind-control only when its source object carries a MindControlBullet
    // component.
    bool isMindControlBullet = e.Source != null && e.Source.GetComponent<MindControlBullet>() != null;

    if (instigator != null
        && Team.IsEnemy(instigator, this.gameObject)
        && !e.WillKill) {
      Character instigatorCharacter = instigator.GetComponent<Character>();
      if (instigatorCharacter != null) {
        if (isMindControlBullet) {
          if (AlertState < AlertStates.Surprised) {
            CauseSurprise(Senses.SenseEventType.Sound, instigator.transform.position, 1f);
          }
        } else {
          GameObject senseSource;
          // When the damage came through a Breakable, that object, not the instigator, becomes the
          // sensed source.
          if (e.Source != null && e.Source.GetComponent<Breakable>() != null) {
            senseSource = e.Source;
          } else {
            senseSource = instigator;
          }
          Senses.SenseTouchEvent(senseSource, mSenses, StealthDef.StealthReactionType.Attack);
        }
      }
    }

    // show indicator in case AI hasn't seen player yet or is no longer seeing player.
    if (!e.WillKill && (bool)Indicator) {
      Indicator.MakeVisibleAfterTakingDamage();
    }

    // Only an AIShoot state that is currently active gets the hit reaction.
    var shoot = this.State<AIShoot>();
    if (shoot.IsActive()) {
      shoot.TakenHit();
    }

    SendPmaEvent(typeof(PmaActions.AIEventDamage));
  }

	private void ShowHelpEventForKillingOfficer() {
		HelpEventsModel.Show(HelpEvents.OfficerKilled);
	}

  /// <summary>
  /// Delayed by 0.5 s via Invoke, which finds the method by its string name, so renaming
  /// ShowHelpEventForKillingOfficer stops the help event from showing.
  /// </summary>
  public void DeathEventHandler(object sender, Health.DamageEventArgs e) {
		if(CanSurrender && !HasSurrendered) {
			Invoke("ShowHelpEventForKillingOfficer", 0.5f);
		}

    Analytics.HeatmapEvent("AIDeath", transform.position);

    AIManager.Instance.ReportStopShooting(this);
    AIManager.Instance.ReportStopAttacking(this);

    GameObject source = e.Instigator;

    // A weapon instigator is resolved to its Owner before the killer is passed on.
    Weapon weaponComponent = source != null ? source.GetComponent<Weapon>() : null;
    if (weaponComponent != null) {
      source = weaponComponent.Owner;
    }

    // A surrendered kill records only KilledSurrendered. Other kills record Tranquilized or
    // Killed, plus extra tags. An explosion kill, for example, records EnemyKilled and
    // EnemyKilledExplosion but never HeadShot, even when LastHitMeWasHeadshot is set.
    StatsModel statsModel = GameStateManager.statsModel;
    if (statsModel != null) {
      if (HasSurrendered) {
        statsModel.AddEvent(StatsEventTypes.KilledSurrendered, 1, gameObject);
      } else {
          
        if (e.Damage.DamType == DamageInfo.DamageTypes.Tranquilizer) {
          statsModel.AddEvent(StatsEventTypes.EnemyTranquilized, 1, gameObject);
        } else {
          statsModel.AddEvent(StatsEventTypes.EnemyKilled, 1, gameObject);
        }
        if (e.Damage.DamType == DamageInfo.DamageTypes.Explosion) {
          statsModel.AddEvent(StatsEventTypes.EnemyKilledExplosion, 1, gameObject);
        }
        // Headshot, not counted from melee or grenades
        if (e.Damage.DamType != DamageInfo.DamageTypes.Melee &&
           e.Damage.DamType != DamageInfo.DamageTypes.Explosion &&
           LastHitMeWasHeadshot) {
          statsModel.AddEvent(StatsEventTypes.HeadShot, 1, gameObject);
        }
        if (e.Damage.DamType == DamageInfo.DamageTypes.Melee && IsVictimOfStealthKill) {
          statsModel.AddEvent(StatsEventTypes.StealthKill, 1, gameObject);
        }

        // Handle EnemyKilledNoDamage event
        // Were we doing damage? Maybe we were unarmed (such as a melee guard).
        bool tookDamage = false;
        Inventory inventory = GetComponent<Inventory>();
        WeaponSet weaponSet = inventory != null ? inventory.GetItemSet<WeaponSet>() : null;
        if (weaponSet != null) {
          // The scan stops at the first weapon whose PlayerDamage is positive; an AI with no
          // inventory, no weapon set or only zero-damage weapons counts as EnemyKilledNoDamage.
          for (int i = 0; i < weaponSet.GetCount(); i++) {
            Weapon otherWeapon = weaponSet.GetItem(i);
            if (otherWeapon != null && otherWeapon.PlayerDamage > 0) {
              tookDamage = true;
              break;
            }
          }
        }
        if (!tookDamage) {
          statsModel.AddEvent(StatsEventTypes.EnemyKilledNoDamage, 1, gameObject);
        }

        // HasSeenPlayer latches in UpdateTarget, so this counts only AIs whose target was never
        // the Player-tagged object.
        if (!HasSeenPlayer) {
          statsModel.AddEvent(StatsEventTypes.EnemyKilledUndetected, 1, gameObject);
        }
      }
    }

    AlertAIThatCanSeeMeDie(source);

    // disable indicator (if it hasn't already been done, eg. stunned).
    if((bool)Indicator) {
      Indicator.State = CharacterIndicatorState.Dead;
    }

    SendPmaEvent(typeof(PmaActions.AIEventDeath));
  }

  /// <summary>
  /// The AISurprised fields are filled before AlertState changes, so they are current by the time
  /// that state runs. Setting Surprised from Alert or Attacking counts as a drop: no PMA event
  /// fires, and leaving Attacking reports stop-attacking.
  /// </summary>
  public void CauseSurprise(Senses.SenseEventType sourceType, Vector3 sourceLocation, float radioTriggerAmount) {
    AISurprised surprisedState = State<AISurprised>();
    surprisedState.LastSurpriseCause = sourceType;
    surprisedState.LastSurpriseTime = Time.time;
    surprisedState.LastSurpriseSourceLocation = sourceLocation;
    surprisedState.LastRadioTriggerValue = radioTriggerAmount;
		AlertState = AlertStates.Surprised;
  }

  /// <summary>
  /// Gets the current desired place to aim the gun.
  /// This will be a target point on the player if the player is visible, 
  /// or the last known location of the player if the player is not visible.
  /// </summary>
  /// <returns></returns>
  public Vector3 GetAimTarget() {
		// Explosive guns aim at the target's transform position instead of its aim point, judged
		// only by the selected gun's first damage entry.
		bool aimAtGround = false;
    Inventory inventory = mCharacter.GetComponent<Inventory>();
    if (inventory) {
      Gun selectedGun = inventory.GetItemSet<WeaponSet>().SelectedGun;
      aimAtGround = selectedGun != null && selectedGun.Damage[0].DamType == DamageInfo.DamageTypes.Explosion;
    }

    // If we have an AI target, then target it based on sound/sight, otherwise
    // if we are still aimed at something and haven't lost track of it yet just
    // keep aiming at it.
    if (mAimCharacter != null) {
      // If the target has gone unsensed for more than 0.25 s, aim falls back to the last known
      // position: last sensed at t=10.0 and now t=10.3 gives the remembered spot.
      if ((Time.time - mSenses.TargetLastSenseTime) > 0.25f)
        return mSenses.TargetLastKnownPosition;
			
			if (aimAtGround) {
				return mAimCharacter.transform.position;
			} else {
      	return mAimCharacter.GetAimTarget(mSenses.LookSource.transform.position);
			}
    } else if (mAimTransform != null) {
      return mAimTransform.position;
    } else {
      // With no target at all, the aim point lies 100 units straight ahead.
      return transform.position + transform.forward * 100f;
    }
  }

  /// <summary>
  /// Alert all other AI in the area that the player has been detected
  /// </summary>
  public void WarnOtherAI() {
    // Sends a warning only when Senses has a target that carries a Character, passing the target's
    // aim point as seen from this AI's look source and the AI's assembly tracker.
    if (mSenses != null && mSenses.Target != null) {
      Character character = mSenses.Target.GetComponent<Character>();
      if (character != null) {
        AIManager.Instance.SendStealthEvent(StealthDef.StealthEventType.AIWarnOfPlayer, mSenses.Target, character.GetAimTarget(mSenses.LookSource.transform.position), this.AssemblyTracker);
      }
    }
  }

  /// <summary>
  /// Broadcasts a CharacterDied stealth event from this AI's look source position within its
  /// assembly.
  /// </summary>
  private void AlertAIThatCanSeeMeDie(GameObject killer) {
    Vector3 position = mSenses.LookSource.position;
    AIManager.Instance.SendStealthEvent(StealthDef.StealthEventType.CharacterDied, this.gameObject, position, AssemblyTracker);
  }

  #region Custom behavior
  /// <summary>
  /// Components are cached before OnCreated, because the states built there receive mCharacter.
  /// </summary>
  private void Awake() {
    // Cache references
    mCharacter = GetComponent<Character>();
    mCharacterAudio = GetComponent<CharacterAudio>();
    mHealth = GetComponent<Health>();
    if (mHealth != null) {
      mHealth.DamageEvent += DamageEventHandler;
      mHealth.DeathEvent += DeathEventHandler;
    }
    NavigationAgent = NavAgentProxyFactory.Create(gameObject);
    mSenses = GetComponent<Senses>();

    DMDebug.ValidateObject(mSenses, "AIController({0}): Missing Senses component.", this.name);

    // On a fresh instance mAlertState already starts as Normal, so this assignment triggers none
    // of the setter's side effects.
    AlertState = AlertStates.Normal;
    if (AlertConfig.SurprisedPrefab == null) {
      Debug.LogError("Missing Surprised indicator prefab for AI " + name);
    }
    if (AlertConfig.AlertedPrefab == null) {
      Debug.LogError("Missing Alerted indicator prefab for AI " + name);
    }

    OnCreated();
  }

  /// <summary>
  /// Public and re-entrant: any previous FSM is destroyed and rebuilt, and RegisterAI logs an error
  /// if this AI is still registered. All states must be registered before State&lt;T&gt; can build
  /// the priority list. NoneState and AIThrowProjectile are registered but left out of that list,
  /// so PriorityActivate never picks them.
  /// </summary>
  public void OnCreated() {
    RegisterAI();

    // Register with our team.
    if (DMString.IsSpecified(CombatGroup)) {
      // A missing entry or one nulled by OnDestroy gets a fresh list, and the Contains check keeps
      // repeated calls from adding this AI twice.
      if (!mCombatGroups.ContainsKey(CombatGroup) || mCombatGroups[CombatGroup] == null) {
        mCombatGroups[CombatGroup] = new List<AIController>(5);
      }
      if (!mCombatGroups[CombatGroup].Contains(this)) {
        mCombatGroups[CombatGroup].Add(this);
      }
    }

    if (mFSM != null) {
      mFSM.OnDestroy();
      mFSM = null;
    }
    mFSM = new AIFSM();
    RegisterState(new NoneState(mFSM, mCharacter, this));
    RegisterState(new AIAdvance(mFSM, mCharacter, this, AdvanceConfig));
    RegisterState(new AICharge(mFSM, mCharacter, this, ChargeConfig));
    RegisterState(new AIIdle(mFSM, mCharacter, this));
    RegisterState(new AIDizzy(mFSM, mCharacter, this));
    RegisterState(new AIInvestigate(mFSM, mCharacter, this, InvestigateConfig));
    RegisterState(new AIPathFollow(mFSM, mCharacter, this));
    RegisterState(new AIForcedPathFollow(mFSM, mCharacter, this));
    RegisterState(new AIRadio(mFSM, mCharacter, this));
    RegisterState(new AISurrender(mFSM, mCharacter, this));
    RegisterState(new AIShoot(mFSM, mCharacter, this));
    RegisterState(new AIStunned(mFSM, mCharacter, this));
    RegisterState(new AISurprised(mFSM, mCharacter, this));
    RegisterState(new AIThrowProjectile(mFSM, mCharacter, this, ThrowProjectileConfig));
    RegisterState(new AIOverride(mFSM, mCharacter, this));
    mPrioritizedStates = new List<FSM.FSMState>();
    mPrioritizedStates.Add(State<AIOverride>());
    mPrioritizedStates.Add(State<AIStunned>());
    mPrioritizedStates.Add(State<AISurrender>());
    mPrioritizedStates.Add(State<AISurprised>());
    mPrioritizedStates.Add(State<AICharge>());
    mPrioritizedStates.Add(State<AIAdvance>());
    mPrioritizedStates.Add(State<AIRadio>());
    mPrioritizedStates.Add(State<AIForcedPathFollow>());
    mPrioritizedStates.Add(State<AIInvestigate>());
    mPrioritizedStates.Add(State<AIShoot>());
    mPrioritizedStates.Add(State<AIDizzy>());
    mPrioritizedStates.Add(State<AIPathFollow>());
    mPrioritizedStates.Add(State<AIIdle>());

    mTotalCharacterScore = 0;
    HasSeenPlayer = false;
  }

  /// <summary>
  /// Reuses an existing indicator. Every call re-targets the indicator, shows it again and resets
  /// it to Idle.
  /// </summary>
  private void InitIndicator() {
    if (mIndicator == null) {
      GameObject indicatorPrefab = DMUIManager.LoadPrefab("Mission/Indicators/CharacterIndicator");
			GameObject clone = DMUIManager.instance.InstantiateElement(indicatorPrefab);
      mIndicator = clone.GetComponent<CharacterIndicator>();
    }

    mIndicator.InitTarget(IndicatorTargetTransform, gameObject);
    DMUIManager.instance.Show(mIndicator);
    mIndicator.State = CharacterIndicatorState.Idle;
  }

  /// <summary>
  /// Runs the path upgrade at play time only for data that was not already upgraded in the editor.
  /// </summary>
  private void Start() {
    if (((IAutoUpgradeable)this).UpgradeObject()) {
      Debug.LogWarning("Upgrading AIController's path data at runtime. Please use the Upgrade AI Path Data button in Design Tools to upgrade the level data or set up the DefaultPatrolPath for this AIController (" + this.gameObject.name + ")");
    }
  }

  /// <summary>
  /// Counts the spawn, starts score listening, shows the indicator and loads the selected gun's
  /// starting ammo from the character's AmmoStore.
  /// </summary>
  public void OnSpawned() {
    StatsModel.AddEventToAll(StatsEventTypes.EnemySpawned, 1, gameObject);
    ListenForScore();

    InitIndicator();

    Inventory inventory = GetComponent<Inventory>();
    if (inventory != null && mCharacter != null) {
      WeaponSet weaponSet = inventory.GetItemSet<WeaponSet>();
      if (weaponSet.SelectedGun != null) {
        weaponSet.SelectedGun.LoadInitialAmmo(mCharacter.AmmoStore);
      }
    }
  }

  /// <summary>
  /// Forces Idle first, then undoes the spawn: manager reports, registration, alert history, spawn
  /// point and group membership. Unlike OnDestroy, an emptied group list is kept. HasSurrendered is
  /// cleared only after the spawn point has been notified, so CanBeRespawned still reflects a
  /// surrender during that call.
  /// </summary>
  public void OnDespawned() {
    State<AIIdle>().Activate();

    AIManager.Instance.ReportStopShooting(this);
    AIManager.Instance.ReportStopAttacking(this);

    DeregisterAI();

    ForcePathFollow = false;

    // Goes through the setter, so an Attacking AI reports stop-attacking; clearing the peak
    // afterwards makes the next Alert play EnterAlert again.
    AlertState = AlertStates.Normal;
    HighestPreviousAlertState = AlertStates.Normal;
    LastAlertStateChangedTime = 0;
    mLastContinueAttackEventTime = 0;
    Dizzy = false;

    if (SourceSpawnPoint != null) {
      SourceSpawnPoint.OnAIDespawned(this);
      SourceSpawnPoint = null;
    }

    if (DMString.IsSpecified(CombatGroup) && mCombatGroups.ContainsKey(CombatGroup) && mCombatGroups[CombatGroup] != null) {
      mCombatGroups[CombatGroup].Remove(this);
    }

    if ((bool)mIndicator) {
      mIndicator.OnTargetDespawned();
    }

    UnlistenForScore();

    HasSurrendered = false;
    IsVictimOfStealthKill = false;
  }

  public void OnDestroy() {
    UnlistenForScore();
    // The AIManager instance may already be null during teardown, so the reports are guarded.
    if (AIManager.Instance != null) {
      AIManager.Instance.ReportStopShooting(this);
      AIManager.Instance.ReportStopAttacking(this);
    }

    if (mFSM != null) {
      mFSM.OnDestroy();
    }

    // cleanup mCombatGroups
    if (DMString.IsSpecified(CombatGroup) &&
        mCombatGroups.ContainsKey(CombatGroup) &&
        (mCombatGroups[CombatGroup] != null)) {
      // An emptied group is set to null rather than removed; OnCreated and the other readers
      // handle that null.
      mCombatGroups[CombatGroup].Remove(this);
      if (mCombatGroups[CombatGroup].Count == 0) {
        mCombatGroups[CombatGroup].Clear();
        mCombatGroups[CombatGroup] = null;
      }
    }

    if ((bool)mIndicator) {
      mIndicator.Dispose();
      mIndicator = null;
    }

    mCharacter = null;
    mCharacterAudio = null;
    mSenses = null;
    mHealth = null;
    mAimCharacter = null;
    mAimTransform = null;

    if (mPrioritizedStates != null) {
      mPrioritizedStates.Clear();
    }
  }

  /// <summary>
  /// The target is refreshed first so that state selection and state updates see the current Target
  /// and distances. UpdateForAlertState can then drop Attacking before the indicator reads the
  /// state.
  /// </summary>
  private void Update() {
    UpdateTarget();

    mFSM.PriorityActivate(mPrioritizedStates);

    mFSM.Update();

    UpdateForAlertState();

    UpdateIndicatorState();
  }

  private void LateUpdate() {
    mFSM.LateUpdate();
  }

  /// <summary>
  /// The first matching rule wins: dead, radio, surrendered (shown as Dead), surrendering (Idle),
  /// attacking or advancing, Surprised or higher (Alert), otherwise Idle.
  /// </summary>
  private void UpdateIndicatorState() {
    if (Indicator != null) {
      if (mHealth != null && mHealth.CurrentHealth <= 0) {
        Indicator.State = CharacterIndicatorState.Dead;
      } else if(State<AIRadio>().IsActive()) {
        Indicator.State = CharacterIndicatorState.Radio;
      } else if(HasSurrendered) {
        Indicator.State = CharacterIndicatorState.Dead;
      } else if(State<AISurrender>().IsActive()) {
        Indicator.State = CharacterIndicatorState.Idle;
      } else if(AlertState == AlertStates.Attacking || State<AIAdvance>().IsActive()) {
        Indicator.State = CharacterIndicatorState.Attacking;
      } else if(AlertState >= AlertStates.Surprised) {
        Indicator.State = CharacterIndicatorState.Alert;
      } else {
        Indicator.State = CharacterIndicatorState.Idle;
      }

      Indicator.UpdateVisibility();
    }
  }

  /// <summary>
  /// In edit mode only, draws a line from the AI to its default path's first point.
  /// </summary>
  public void OnDrawGizmos() {
    if (!Application.isPlaying && DefaultPatrolPath != null && DefaultPatrolPath.HasAnyPoints && DefaultPatrolPath.PathPoints[0] != null) {
      Gizmos.DrawLine(transform.position, DefaultPatrolPath.PathPoints[0].transform.position);
    }
  }

  public void OnDrawGizmosSelected() {
    if (DMString.IsSpecified(CombatGroup)) {
      // Visualize your friends
      Vector3 selfTarget = Character.GetAimTarget(gameObject);
      // FindObjectsOfType scans the whole scene each time the gizmo draws, linking every other AI
      // in the same combat group in blue.
      foreach (AIController controller in GameObject.FindObjectsOfType(typeof(AIController))) {
        if (controller != this && controller.CombatGroup == CombatGroup) {
          Vector3 otherTarget = Character.GetAimTarget(controller.gameObject);
          Gizmos.color = Color.blue;
          Gizmos.DrawLine(selfTarget, otherTarget);
        }
      }
    }

    // Draw the target
    if (Target != null) {
      Gizmos.color = Color.red;
      // The box size is rotated with the target and made absolute, because DrawCube takes an
      // axis-aligned size with non-negative components.
      Vector3 extents = Target.transform.rotation * new Vector3(0.25f, 0.25f, 0.5f);
      extents = new Vector3(Mathf.Abs(extents.x), Mathf.Abs(extents.y), Mathf.Abs(extents.z));
      Gizmos.DrawCube(Target.transform.position, extents);
      Gizmos.DrawSphere(Character.GetAimTarget(Target), 0.25f);
    }

    // Draw the ledge test
    Gizmos.color = Color.blue;
    DMGizmos.DrawWireCapsule(LedgeTestP1, LedgeTestP2, LedgeTestRadius);

    // Have the FSM draw stuff
    if (mFSM != null) {
      mFSM.OnDrawGizmos();
    }
  }
  #endregion

  #region Per-mission score calculation
  ScoreModel GetScoreModel() { return GameStateManager.scoreModel; }

  /// <summary>
  /// The flag prevents a second subscription. If the score model is gone when unsubscribing, the
  /// flag stays true.
  /// </summary>
  bool mListeningForScore = false;
  private void ListenForScore() {
    if (!mListeningForScore) {
      ScoreModel model = GetScoreModel();
      if (model != null) {
        model.ScoreEvent += OnScoreEvent;
        mListeningForScore = true;
      }
    }
  }
  private void UnlistenForScore() {
    if (mListeningForScore) {
      ScoreModel model = GetScoreModel();
      if (model != null) {
        model.ScoreEvent -= OnScoreEvent;
        mListeningForScore = false;
      }
    }
  }
  /// <summary>
  /// Counts only events whose reference object is this character.
  /// </summary>
  private void OnScoreEvent(StatsEventTypes type, int count, GameObject refObject, Vector3 position, int score, int stealthCombo, int streakCombo) {
    if (gameObject != null && refObject == gameObject) {
      mTotalCharacterScore += score;
    }
  }
  #endregion
  #region Update handling

  


  /// <summary>
  /// Attacking drops to Alert once no target has been held for over 2 s. For example, if the target
  /// is lost at t=5.0, LastHadTargetTime stays at 5.0 and the drop happens at t=7.1. Alert switches
  /// to AlertPatrolPath when one is set; every other level sets DefaultPatrolPath. ContinueAttack
  /// lines start one delay after entering Attacking and repeat once per delay.
  /// </summary>
  private void UpdateForAlertState() {
    if (AlertState >= AlertStates.Attacking) {
      float timeSinceHadTarget = Time.time - LastHadTargetTime;
      if (Target == null && timeSinceHadTarget > 2f) {
        AlertState = AlertStates.Alert;
      }
    }
    // Normal maps to Normal; Surprised, Alert and Attacking all map to Alert.
    mCharacter.AlertState = (AlertState == AlertStates.Normal) ? Character.AlertStates.Normal : Character.AlertStates.Alert;

    switch (AlertState) {
      case AlertStates.Alert:
        if (AlertPatrolPath != null) {
          State<AIPathFollow>().CurrentPath = AlertPatrolPath;
        }
        break;

      default:
        if (State<AIPathFollow>() != null) {
          State<AIPathFollow>().CurrentPath = DefaultPatrolPath;
        }
        break;
    }

    if (AlertState == AlertStates.Attacking && Time.time - LastAlertStateChangedTime > VOManager.Settings.ContinueAttackDelay) {
      if (mLastContinueAttackEventTime <= 0 || Time.time - mLastContinueAttackEventTime > VOManager.Settings.ContinueAttackDelay) {
        OnContinueAttack();
        mLastContinueAttackEventTime = Time.time;
      }
    }
  }

  private void OnContinueAttack() {
    VOManager.TryPlayVOLine(VOManager.VOEvents.ContinueAttack, mCharacterAudio);
  }

  /// <summary>
  /// A target without a Character is still tracked by its transform, so GetAimTarget aims at its
  /// position.
  /// </summary>
  private void SetAimTarget() {
    if (Target) {
      Character character = Target.GetComponent<Character>();
      if (character != null) {
        mAimCharacter = character;
        mAimTransform = Target.transform;
      } else {
        mAimCharacter = null;
        mAimTransform = Target.transform;
      }
    } else {
      mAimTransform = null;
      mAimCharacter = null;
    }
  }

  /// <summary>
  /// Target only mirrors Senses.Target. Distances become float.MaxValue without a target, and
  /// LastHadTargetTime advances only while one is held.
  /// </summary>
  private void UpdateTarget() {
    if (!mSenses) {
      return;
    }

    if (mSenses.Target != Target) {
      Target = mSenses.Target;
      SetAimTarget();
    }

    if (Target != null) {
      LastHadTargetTime = Time.time;
      Vector3 delta = transform.position - Target.transform.position;
      DistanceToTarget = delta.magnitude;
      // Vector3(x, z) puts z into y, so this is the length in the ground plane: a delta of (3, 10,
      // 4) gives 5.
      HorizontalDistanceToTarget = new Vector3(delta.x, delta.z).magnitude;
    } else {
      DistanceToTarget = float.MaxValue;
      HorizontalDistanceToTarget = float.MaxValue;
    }

    if (!HasSeenPlayer && Target != null && Target.CompareTag("Player")) {
      HasSeenPlayer = true;
    }
  }

  /// <summary>
  /// Align the agent's orientation based on the movement plane.
  /// </summary>
  /// <param name="path"></param>
  public void AlignMovementToPath(AIMovementPath path) {
    if (path != null && path.ValidatePath(false)) {
      if (path.PathPoints.Count == 2) {
        Vector3 pathMoveDirection = path.PathPoints[1].transform.position - path.PathPoints[0].transform.position;
        pathMoveDirection.y = 0;
        // Skips near-degenerate paths whose horizontal length is about 0.316 or less, because
        // 0.316 squared is 0.1.
        if (pathMoveDirection.sqrMagnitude > 0.1f) {
          Vector3 horizontalRight = Vector3.Cross(pathMoveDirection, Vector3.up).normalized;
          // For points (0,0,0) and (4,0,0), the cross product gives (0,0,4), normalized to
          // (0,0,1); its dot with forward is 1, so the normal is kept.
          float dot = Vector3.Dot(horizontalRight, Vector3.forward);
          if (dot < 0) {
            horizontalRight = -horizontalRight;
          }

          CharacterAnim anim = GetComponent<CharacterAnim>();
          if (anim != null) {
            anim.MovementPlane = new Plane(horizontalRight, path.PathPoints[0].transform.position);
            transform.position = anim.GetNearestPointOnMovementPlane(transform.position);

            // Align the agent's orientation to the start of the path.
            Vector3 desiredForward = pathMoveDirection;

            // Turn around if the agent is away from the start of the path
            // and the start of the path lies behind it.
            Vector3 deltaFromStart = path.PathPoints[0].transform.position - transform.position;
            // Using the same path, an agent standing at (5,0,0) after snapping gets deltaFromStart
            // (-5,0,0); the dot with (4,0,0) is -20, so it faces -X, back toward the start.
            if (deltaFromStart.sqrMagnitude > (0.25f * 0.25f) &&
               Vector3.Dot(pathMoveDirection, deltaFromStart) < 0f) {
              desiredForward = -desiredForward;
            }
            transform.rotation = Quaternion.LookRotation(desiredForward);
          }
        }
      } else if (path.PathPoints.Count > 2) {
        // For DefaultPatrolPaths with more than 2 points, don't snap to the movement plane
        CharacterAnim anim = GetComponent<CharacterAnim>();
        if (anim != null) {
          anim.IsSnapToMovementPlane = false;
        }
      }
    }
  }

  /// <summary>
  /// Determine whether any other ai controllers are in the same combat group
  /// </summary>
  /// <returns></returns>
  public bool IsAloneInGroup() {
    if (string.IsNullOrEmpty(this.CombatGroup)) {
      return true;
    }

    List<AIController> aiControllers;
    if (mCombatGroups.TryGetValue(CombatGroup, out aiControllers) && aiControllers != null) {
      foreach (AIController aiController in aiControllers) {
        if (aiController != null && aiController != this && aiController.mHealth != null && aiController.mHealth.CurrentHealth > 0) {
          return false;
        }
      }
    }

    return true;
  }

  /// <summary>
  /// Register this AI script with the manager, so that it can
  /// share between missions.  Presently this is only used for 
  /// calculating population.
  /// </summary>
  private void RegisterAI() {
    if (mAssemblyTracker != null) {
      Debug.LogError("AI Spawn Problem: attempt to register an AI that is already registered.");
    }
    mAssemblyTracker = AssemblyActivationTracker.GetParentTracker(transform.parent);
    if(mAssemblyTracker != null) {
      mAssemblyTracker.RegisterAI(this);
    }

    if (AIManager.Instance != null) {
      AIManager.Instance.ReportSpawn(this);
    }
  }

  /// <summary>
  /// Clears the tracker so that a later OnCreated can register again without the duplicate error.
  /// </summary>
  private void DeregisterAI() {
    if(mAssemblyTracker != null) {
      mAssemblyTracker.DeRegisterAI(this);
      mAssemblyTracker = null;
    }

    if (AIManager.Instance != null) {
      AIManager.Instance.ReportDespawn(this);
    }
  }
  #endregion // Update handling

  #region Playmaker actions

  /// <summary>
  /// Filled by PlayMaker actions that refer to this controller. SendPmaEvent iterates a copy, so
  /// actions may add or remove themselves during SendEvent.
  /// </summary>
  private List<FsmStateAction> mPmaActions = new List<FsmStateAction>();
  public void AddPmaAction(FsmStateAction action) {
    mPmaActions.Add(action);
  }
  public void RemovePmaAction(FsmStateAction action) {
    mPmaActions.Remove(action);
  }

  public void SendPmaEvent(System.Type eventType) {
    foreach (FsmStateAction action in mPmaActions.ToArray()) {
      PmaActions.RefBase<AIController> refAction = action as PmaActions.RefBase<AIController>;
      // Matches the exact runtime type, so a subclass of the requested event action does not
      // receive the event.
      if (refAction != null && refAction.GetType() == eventType) {
        refAction.SendEvent(0);
      }
    }
  }

  #endregion // Playmaker actions

  #region AI state machine
  public class AIFSM : FSM {
    public AIFSM() {
    }

    /// <summary>
    /// Visits every stack level from 0 through mStackPointer inclusive, so each active nested state
    /// can draw.
    /// </summary>
    public void OnDrawGizmos() {
      if (mStack != null) {
        for (int i = 0; i <= mStackPointer; i++) {
          AIState state = mStack[i].CurrentState as AIState;
          if (state != null) {
            state.OnDrawGizmos();
          }
        }
      }
    }

    /// <summary>
    /// Base for every AI state: holds the character, its CharacterAnim and the owning controller,
    /// and reads Target through the controller.
    /// </summary>
    public class AIState : FSM.FSMState {
      protected Character mCharacter;
      protected CharacterAnim mCharacterAnim;
      protected AIController mAIController;

      public AIState(AIFSM fsm, Character Character, AIController Controller) : base(fsm) {
        mCharacter = Character;
        mCharacterAnim = Character.GetComponent<CharacterAnim>();
        mAIController = Controller;
      }

      protected GameObject Target {
        get {
          return mAIController.Target;
        }
      }

      ~AIState() {
        mCharacter = null;
        mCharacterAnim = null;
        mAIController = null;
      }

      public virtual void OnDrawGizmos() {
      }
    }
  }

  /// <summary>
  /// A state with no behavior of its own; it is registered but left out of the priority list.
  /// </summary>
  public class NoneState : AIFSM.AIState {
    public NoneState(AIFSM fsm, Character Character, AIController Controller) : base(fsm, Character, Controller) {
    }
  }
  #endregion // AI state machine
}
