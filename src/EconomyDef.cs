/*
 * Holds money and score tuning values as a definition record and resolves which record is active.
 * The active ID is the current operation's economy ID if it names one, otherwise the fixed
 * production ID. The resolved record is cached in a static field on first read.
 * ForceUpdateCurrentEconomy re-runs the lookup, so it must be called after the operation changes,
 * or readers keep getting the old record.
 */
using System;
using System.Collections;

[Serializable]
public class EconomyDef : Definition
{
    public float LevelScoreToReadinessReduction;
    public int MaxReadinessReduction;
    public int MissionSuccessScoreBonus;
    public int MissionSuccessMoneyBonus;
    public float CampaignMoneyToScore;
    public float ScoreToMoneyPerformanceBonus;
    public int InitialMoney;

    /// <summary>
    /// Filled lazily. It stays null when the lookup fails, so every later read of currentEconomy
    /// retries the lookup and logs the error again.
    /// </summary>
    static EconomyDef _currentEconomy = null;

    public static string currentEconomyId
    {
        get 
        {
            if (LevelFlow.Instance != null && LevelFlow.Instance.CurrentOperationDef != null &&  DMString.IsSpecified(LevelFlow.Instance.CurrentOperationDef.EconomyDefinition) )
            {
                return LevelFlow.Instance.CurrentOperationDef.EconomyDefinition;
            }

            return "ECONOMY_PRODUCTION";
        }
    }

    public static EconomyDef currentEconomy
    {
        get
        {
            if( null == _currentEconomy )
            {
                ForceUpdateCurrentEconomy();
            }
            return _currentEconomy;
        }
    }

    public static void ForceUpdateCurrentEconomy()
    {
        _currentEconomy = DefinitionManager.Get<EconomyDef>(currentEconomyId);
        if (_currentEconomy == null)
        {
            UnityEngine.Debug.LogError("Failed to find EconomyDef for ID: " + currentEconomyId);
        }
    }
}

/// <summary>
/// Exposes the serialized array to the definition system and resolves IDs through the base table
/// lookup.
/// </summary>
public class EconomyDefTable : DefinitionTable
{
    public EconomyDef[] Definitions;

    public override IEnumerator GetEnumerator()
    {
        return Definitions.GetEnumerator();
    }

    public override Type GetDefinitionType()
    {
        return typeof(EconomyDef);
    }

    public EconomyDef LookupDefinition(string identifier)
    {
        return LookupDefinition<EconomyDef>(Definitions, identifier);
    }
}
