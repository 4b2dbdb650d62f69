using UnityEngine;

/// <summary>
/// Data for one enemy type. CreateInstanceImpl copies these values onto the spawned character's
/// components, and ApplyOverrides then applies per-scene AIDefOverrides on top.
/// </summary>
[System.Serializable]
public class AIDef : CharacterDef
{
    /// <summary>
    /// Weapon (future melee) AI level setup
    /// </summary>
    public AIFiringPattern.PatternData FiringPattern;

    /// <summary>
    /// Had to add this flag temporarily to avoid invasive tuning changes. When the AI
    /// is done shooting in a cover state, set this to TRUE to cause them to slowly wander
    /// towards the player until they're in a shoot state / firing pattern again.
    /// </summary>
    public bool ConstantlyAdvance = false;

    public float MinTargetDistance = 0.0f;
    public bool CanSurrender;
    public bool CanCharge;
    public bool AlwaysBlockHandToHand = false;

    /// <summary>
    /// What health the character should spawn with.
    /// </summary>
    public float InitialHealth = -1;

    /// <summary>
    /// What armor the character should spawn with.
    /// </summary>
    public float InitialArmor = -1;

    /// <summary>
    /// What amount of damage the character should receive before performing
    /// a hit reaction.
    /// </summary>
    public float FullBodyHitReactionDamage = -1;

    /// <summary>
    /// What amount of damage the character should need to receive to perform
    /// a medium directional hit reaction.
    /// </summary>
    public float MediumHitReactionDamage = -1;

    /// <summary>
    /// What amount of damage the character should need to receive to perform
    /// a heavy directional hit reaction. 
    /// </summary>
    public float HeavyHitReactionDamage = -1;

    /// <summary>
    /// Chance that the AI will use cover at any given time.
    /// </summary>
    public float UseCoverChance = 1f;

    /// <summary>
    /// Speed that the AI will advance through the level
    /// when clearing.
    /// </summary>
    public float AdvanceSpeed = 1f;

    /// <summary>
    /// Minimum range the AI can shoot from.
    /// </summary>
    public float ShootRangeMin = 15f;

    /// <summary>
    /// Maximum range the AI can shoot from.
    /// </summary>
    public float ShootRangeMax = 15f;

    /// <summary>
    /// Range the AI prefers to shoot from.
    /// </summary>
    public float ShootRange = 15f;

    /// <summary>
    /// Chance that the AI will shoot from cover
    /// instead of from the open.
    /// </summary>
    public float HitCoverChance = 0.3f;

    /// <summary>
    /// Minimum time that the AI will spend attacking
    /// from open territory vs. cover.
    /// </summary>
    public float CoverAdvanceTimeMin = 10f;

    /// <summary>
    /// Maximum time that the AI will spend attacking
    /// from open territory vs. cover.
    /// </summary>
    public float CoverAdvanceTimeMax = 10f;

    /// <summary>
    /// Base amount of score to award when killing this AI.
    /// </summary>
    public float ScoreBonus = 1f;

    /// <summary>
    /// What type of enemy this AI is.
    /// </summary>
    public string EnemyType = "STAT_SCORE_GUARD_TYPE_WEAK";

    /// <summary>
    /// If true, allows the AI manager to control whether the
    /// AI fires or advances.
    /// </summary>
    public bool RespectsFightManagement = true;

    /// <summary>
    /// Whether the AI has the ability to throw grenades.
    /// </summary>
    public bool CanThrowGrenades = true;

    /// <summary>
    /// Whether the AI can use the radio to call for reinforcements.
    /// </summary>
    public bool CanUseRadio = true;

    /// <summary>
    /// Whether the AI can advance across the map.
    /// </summary>
    public bool CanAdvance = true;

    /// <summary>
    /// Gets a specific definition.
    /// </summary>
    /// <param name="id">The definition id.</param>
    /// <returns>An AIDef instance or null.</returns>
    public static AIDef Get(string id)
    {
        // Returns null when no AIDef with this id is registered.
        return DefinitionManager.Get<AIDef>(id);
    }

    /// <summary>
    /// Validates the data.
    /// </summary>
    /// <returns>false if errors were found.</returns>
    public override bool Validate()
    {
        // Every check runs and logs even after one fails, so a single pass reports all bad fields
        // of the definition.
        bool valid = base.Validate();

        // The -1 default fails here, so every definition must set a positive health. Armour may be
        // 0 but not negative.
        if (InitialHealth <= 0)
        {
            DMDebug.LogError("AIDef({0}): Invalid Health value {1}.", Identifier, InitialHealth);
            valid = false;
        }

        if (InitialArmor < 0)
        {
            DMDebug.LogError("AIDef({0}): Invalid Armor value {1}.", Identifier, InitialArmor);
            valid = false;
        }

        if (FiringPattern == null)
        {
            DMDebug.LogError("AIDef({0}): No firing pattern specified.", Identifier);
            valid = false;
        }

        if (ShootRange <= 0)
        {
            DMDebug.LogError("AIDef({0}): Invalid Shoot Range.", Identifier, ShootRange);
            valid = false;
        }

        // HitCoverChance is a probability, so both 0 and 1 are accepted.
        if (HitCoverChance < 0 || HitCoverChance > 1)
        {
            DMDebug.LogError("AIDef({0}): Invalid Hit Cover Chance.", Identifier, HitCoverChance);
            valid = false;
        }
        
        return valid;
    }

    /// <summary>
    /// Creates an instance from the definition data.
    /// </summary>
    /// <param name="position">Where the instance should be placed.</param>
    /// <param name="rotation">The instance's rotation.</param>
    /// <returns>A character instance.</returns>
    protected override GameObject CreateInstanceImpl(Vector3 position, Quaternion rotation)
    {
        // Create the base character from base character def.
        GameObject instance = base.CreateInstanceImpl(position, rotation);
     
        // If the base class creates no instance, null is returned with no further setup.
        if (instance != null)
        {
            // Setup some base data.
            Health health = instance.GetComponent<Health>();
            if (health != null)
            {
                // Max values equal the initial ones, so the character spawns at full health and
                // armour.
                health.InitialHealth = InitialHealth;
                health.MaxHealth = InitialHealth;
                health.InitialArmor = InitialArmor;
                health.MaxArmor = InitialArmor;
                // A pooled instance already ran OnSpawned with its last spawn's values.
                health.OnCreated();
            }

            AIFiringPattern firingPattern = instance.GetComponent<AIFiringPattern>();
            if (firingPattern != null)
            {
                firingPattern.Pattern = FiringPattern;
            }

            AIController aiController = instance.GetComponent<AIController>();
            if (aiController != null)
            {
                aiController.ShootConfig.UseCoverChance = UseCoverChance;
                // Float Random.Range includes both ends and is rolled per spawn. Min 10 and Max 20
                // give each instance its own range in [10, 20], and the defaults of 15 and 15
                // always give 15.
                aiController.ShootConfig.ShootRange = Random.Range(ShootRangeMin, ShootRangeMax);
                aiController.ShootConfig.HitCoverChance = HitCoverChance;
                // Also rolled once per spawn, from both ends inclusive.
                aiController.VestibuleConfig.PickNewVestibuleTime = Random.Range(CoverAdvanceTimeMin, CoverAdvanceTimeMax);
                aiController.ScoreBonus = ScoreBonus;
                aiController.EnemyType = EnemyType;
                aiController.MinTargetDistance = MinTargetDistance;
                aiController.RespectsFightManagement = RespectsFightManagement;
                aiController.CanThrowGrenades = CanThrowGrenades;
                aiController.CanUseRadio = CanUseRadio;
                aiController.CanSurrender = CanSurrender;
                aiController.ConstantlyAdvance = ConstantlyAdvance;
                aiController.AdvanceSpeed = AdvanceSpeed;
                aiController.CanCharge = CanCharge;
                aiController.CanAdvance = CanAdvance;
                aiController.AlwaysBlockHandToHand = AlwaysBlockHandToHand;
				aiController.IndicatorSprite = CharacterIndicatorIdleSprite;
            }

            Character character = instance.GetComponent<Character>();

            if (character) 
            {
                // These thresholds are copied as they are, so the -1 defaults reach
                // HitReactionConfig unchanged.
                character.HitReactionConfig.TriggerOnTotalDamage = FullBodyHitReactionDamage;
                character.HitReactionConfig.MediumDamage = MediumHitReactionDamage;
                character.HitReactionConfig.HeavyDamage = HeavyHitReactionDamage;
            }

            CharacterAudio audio = instance.GetComponent<CharacterAudio>();

            if (audio != null)
            {
                // String.Contains is case-sensitive, so only names containing "SOV" in capitals
                // pick from the SOV voices. Every other name picks from the US voices.
                if (this.Name.Contains("SOV"))
                {
                    // Integer Random.Range excludes its upper bound, so this yields 0 or 1. The
                    // default case is reached only if that bound is changed.
                    int playSound = Random.Range(0,2);

                    switch (playSound)
                    {
                        case 0:
                            audio.VOVoice = VOManager.VOVoices.SOV01;
                            break;
                        case 1:
                            audio.VOVoice = VOManager.VOVoices.SOV02;
                            break;
                        default:
                            Debug.LogError("Selected VOVoice out of range");
                            break;
                    }
                }
                else
                {
                    switch (Random.Range(0,2))
                    {
                        case 0:
                            audio.VOVoice = VOManager.VOVoices.US03;
                            break;
                        case 1:
                            audio.VOVoice = VOManager.VOVoices.US04;
                            break;
                        default:
                            Debug.LogError("Selected VOVoice out of range");
                            break;
                    }
                }
            }
        }

        return instance;
    }

    /// <summary>
    /// Applies overrides to a character instance.
    /// </summary>
    /// <param name="instance">The character instance.</param>
    /// <param name="overrides">The overrides to be applied.</param>
    protected override void ApplyOverrides(GameObject instance, CharacterDefOverrides overrides)
    {
        if (instance != null)
        {
            base.ApplyOverrides(instance, overrides);

            // Overrides of the plain CharacterDefOverrides type stop after the base step.
            AIDefOverrides aiOverrides = overrides as AIDefOverrides;

            if (aiOverrides != null)
            {
                // Any value of 0 or less, including the -1 default, means no override. The value
                // goes into the given instance's Health component, not into this definition.
                if (aiOverrides.InitialHealth > 0)
                {
                    Health health = instance.GetComponent<Health>();
                    if (health != null)
                    {
                        health.InitialHealth = aiOverrides.InitialHealth;
                        health.MaxHealth = Mathf.Max(health.MaxHealth, aiOverrides.InitialHealth);
                        health.OnCreated();
                    }
                }

                AIController aiController = instance.GetComponent<AIController>();
                if (aiController != null)
                {
                    // These three are always assigned, so a null path in the override replaces any
                    // path the controller had.
                    aiController.AlertState = aiOverrides.SpawnAlertState;
                    aiController.DefaultPatrolPath = aiOverrides.DefaultPatrolPath;
                    aiController.AlertPatrolPath = aiOverrides.AlertPatrolPath;
                   

                    // An unspecified group leaves the controller's existing CombatGroup in place.
                    if (DMString.IsSpecified(aiOverrides.CombatGroup))
                    {
                        aiController.CombatGroup = aiOverrides.CombatGroup;
                    }

                    // The -1 default keeps the range rolled from ShootRangeMin and ShootRangeMax
                    // at spawn.
                    if (aiOverrides.ShootRange > 0)
                    {
                        aiController.ShootConfig.ShootRange = aiOverrides.ShootRange;
                    }

                    // Overrides can only turn cover off. UseCover true keeps the definition's
                    // UseCoverChance and does not raise it.
                    if (!aiOverrides.UseCover)
                    {
                        aiController.ShootConfig.UseCoverChance = 0;
                    }
                }
            }
        }
    }
}
