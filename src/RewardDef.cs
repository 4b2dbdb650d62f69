/*
 * Each reward carries a weight, a category, a threat-reducer count and up to four allowed level
 * types. Selection maps a threat level of 1 to 5 onto an allowed range of threat reducers. It then
 * filters the configuration's reward list by that range, the category and the level type, and
 * picks one by weighted random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RewardDef : Definition
{
	public string Description;

	public int RandomWeight;

	public int NumMoneySafes;

	public int NumBlueprintSafes;

	public int NumDossierSafes;

	public int NumLaunchData;

	public int NumThreatReducers;

	public RewardCategory Category;

	public LevelDef.LevelTypes AllowedLevelType_00;

	public LevelDef.LevelTypes AllowedLevelType_01;

	public LevelDef.LevelTypes AllowedLevelType_02;

	public LevelDef.LevelTypes AllowedLevelType_03;

	/// <summary>
	/// Filled from Configuration on the first selection and reused for every later call.
	/// </summary>
	private static List<RewardDef> LoadedRewards;

	public override bool Validate()
	{
		return base.Validate();
	}

	private static void InitLoadedRewards()
	{
		RewardDef.LoadedRewards = Configuration.Instance.InitialState.GetRewardDefs();
	}

	/// <summary>
	/// A category of RC_None matches any category, and the level type must equal one of the four
	/// allowed slots.
	/// </summary>
	private static bool IsRelevantRewardDef(RewardDef def, RewardCategory category, int minThreatReducers, int maxThreatReducers, LevelDef.LevelTypes levelType)
	{
		return def != null && def.NumThreatReducers <= maxThreatReducers && def.NumThreatReducers >= minThreatReducers && (category == RewardCategory.RC_None || def.Category == category) && (def.AllowedLevelType_00 == levelType || def.AllowedLevelType_01 == levelType || def.AllowedLevelType_02 == levelType || def.AllowedLevelType_03 == levelType);
	}

	public static RewardDef SelectRandomRewardWithinCategory(RewardCategory category, int currentThreat, LevelDef.LevelTypes levelType)
	{
		int minThreatReducers = 0;
		int maxThreatReducers = 0;
		// Maps threat to an allowed reducer range, e.g. threat 4 allows 1 to 3. Any other value
		// logs an error and leaves the range at 0 to 0, so only rewards with no threat reducers
		// qualify.
		switch (currentThreat)
		{
		case 1:
			minThreatReducers = 0;
			maxThreatReducers = 0;
			break;
		case 2:
			minThreatReducers = 0;
			maxThreatReducers = 1;
			break;
		case 3:
			minThreatReducers = 0;
			maxThreatReducers = 2;
			break;
		case 4:
			minThreatReducers = 1;
			maxThreatReducers = 3;
			break;
		case 5:
			minThreatReducers = 2;
			maxThreatReducers = 4;
			break;
		default:
			UnityEngine.Debug.LogError("ERROR: RewardDef.SelectRandomRewardWithinCategory: currentThreat is not between 1 and 5");
			break;
		}
		if (RewardDef.LoadedRewards == null)
		{
			RewardDef.InitLoadedRewards();
		}
		// An empty reward list returns null.
		if (RewardDef.LoadedRewards.Count > 0)
		{
			int totalWeight = 0;
			for (int i = 0; i < RewardDef.LoadedRewards.Count; i++)
			{
				if (RewardDef.IsRelevantRewardDef(RewardDef.LoadedRewards[i], category, minThreatReducers, maxThreatReducers, levelType))
				{
					totalWeight += RewardDef.LoadedRewards[i].RandomWeight;
				}
			}
			// For example, relevant weights of 3 and 1 give a total of 4, so rolls 0 to 2 pick the
			// first reward and roll 3 picks the second. With no matches the total is 0, the roll
			// is 0 and null is returned; relevant rewards with zero weight are never picked.
			int roll = UnityEngine.Random.Range(0, totalWeight);
			int cumulativeWeight = 0;
			for (int j = 0; j < RewardDef.LoadedRewards.Count; j++)
			{
				if (RewardDef.IsRelevantRewardDef(RewardDef.LoadedRewards[j], category, minThreatReducers, maxThreatReducers, levelType))
				{
					cumulativeWeight += RewardDef.LoadedRewards[j].RandomWeight;
					if (roll < cumulativeWeight)
					{
						return RewardDef.LoadedRewards[j];
					}
				}
			}
		}
		return null;
	}
}
