/*
 * Supplies four roots (a locker and three kinds of safe) as type indices matching
 * RewardRandomizationType, and before a chosen object is shown replaces its Inventory loot packs
 * with an entry picked by level type and reward type. GetDesiredCounts returns per-type counts in
 * the same index order, taken from the current reward definition, with blueprint and dossier
 * counts capped at what remains to be collected and the surplus moved to money. LevelFlow supplies
 * the level, and the collectable model supplies progress.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RewardRandomizationSpawn : RandomizationSpawnBase
{
	public enum RewardRandomizationType
	{
		None = 0,
		Blueprint,
		Dossier,
		Money,
	}
	
	public GameObject LockerRoot = null;
	public GameObject BlueprintSafesRoot = null;
	public GameObject DossierSafesRoot = null;
	public GameObject MoneySafesRoot = null;

	/// <summary>
	/// Rows are indexed by the integer value of LevelDef.LevelTypes and columns by
	/// RewardRandomizationType, so both enums must keep the order this table is laid out in.
	/// </summary>
	private static string[,] LootPackOverrides = new string[,] {
		// level type						None			Blueprint			Dossier				Money
		/* Invalid */						{ string.Empty,	string.Empty,		string.Empty,		string.Empty },						
		/* Menu */							{ string.Empty,	string.Empty,		string.Empty,		string.Empty },						
		/* West */							{ "LOOT_LOCKER_SOV", "LOOT_SAFE_SOV_BLUEPRINTS",	"LOOT_SAFE_SOV_FORMULA",		"LOOT_SAFE_SOV_MONEY"},		
		/* East */							{ "LOOT_LOCKER_SOV", "LOOT_SAFE_SOV_BLUEPRINTS",	"LOOT_SAFE_SOV_FORMULA",		"LOOT_SAFE_SOV_MONEY"},		
		/* Undefined */						{ "LOOT_LOCKER_US", "LOOT_SAFE_US_BLUEPRINTS",		"LOOT_SAFE_US_FORMULA",			"LOOT_SAFE_US_MONEY"},		
	};

	protected override string GetTypeIndexName(int typeIndex)
	{
		// Only indices that are valid enum values get a name; others fall back to the base format.
		int length = Enum.GetNames(typeof(RewardRandomizationType)).Length;
		if(typeIndex >= 0 && typeIndex < length)
		{
			return string.Format("({0}: {1})", typeIndex, (RewardRandomizationType)typeIndex);
		}
		else
		{
			return base.GetTypeIndexName(typeIndex);
		}
	}

	// this is used by the VP Reward to get the fraction of each search object for the current level
	public static void GetDesiredCounts(out List<int> countsList)
	{
		// Left empty when there is no LevelFlow or reward definition, so callers may get a list
		// with no entries instead of four.
		countsList = new List<int>();
		
		if(LevelFlow.Instance != null)
		{
			RewardDef rewardDef = LevelFlow.Instance.CurrentRewardDef;
			if(rewardDef != null)
			{
				int desiredNumBlueprints = rewardDef.NumBlueprintSafes;
				int desiredNumDossiers = rewardDef.NumDossierSafes;
				int desiredNumMoney = rewardDef.NumMoneySafes;

				if(LevelFlow.Instance != null && LevelFlow.Instance.CurrentLevel != null)
				{
					// take into account how many blueprints and formulas are already collected
					int numBlueprintsAvailable = NumBlueprintsAvailable(LevelFlow.Instance.CurrentLevel.LevelType);
					int numFormulasAvailable = NumFormulasAvailable();
					// Example: 3 blueprint safes wanted with 1 blueprint left gives 1 blueprint
					// safe and 2 extra money safes; dossiers are capped the same way against
					// remaining formulas.
					if(desiredNumBlueprints > numBlueprintsAvailable)
					{
						desiredNumMoney += (desiredNumBlueprints - numBlueprintsAvailable);
						desiredNumBlueprints = numBlueprintsAvailable;
					}
					if(desiredNumDossiers > numFormulasAvailable)
					{
						desiredNumMoney += (desiredNumDossiers - numFormulasAvailable);
						desiredNumDossiers = numFormulasAvailable;
					}
				}

				// This order must match InitRootList so each count lines up with the type index
				// given to SelectObject; the locker slot is always 0.
				countsList.Add(0); // RewardRandomizationType.None
				countsList.Add(desiredNumBlueprints); // RewardRandomizationType.Blueprint
				countsList.Add(desiredNumDossiers); // RewardRandomizationType.Dossier
				countsList.Add(desiredNumMoney); // RewardRandomizationType.Money
			}
		}
	}
	
	private static int NumBlueprintsAvailable(LevelDef.LevelTypes levelType)
	{
		List<string> collectableFileNames = new List<string>();
		
		// list of blueprints in the reward pool for the current level
		if(levelType == LevelDef.LevelTypes.West)
		{
			collectableFileNames.Add("CollectableFile.BLUEPRINT_SHOTGUN1_COMPLETE.FileName");
			collectableFileNames.Add("CollectableFile.BLUEPRINT_SLEEP_COMPLETE.FileName");
			collectableFileNames.Add("CollectableFile.BLUEPRINT_AK2_COMPLETE.FileName");
			collectableFileNames.Add("CollectableFile.BLUEPRINT_GG_COMPLETE.FileName");
			collectableFileNames.Add("CollectableFile.BLUEPRINT_BACKFIRE_COMPLETE.FileName");
		}
		else
		{
			collectableFileNames.Add("CollectableFile.BLUEPRINT_AK1_COMPLETE.FileName");
			collectableFileNames.Add("CollectableFile.BLUEPRINT_PISTOL2_COMPLETE.FileName");
			collectableFileNames.Add("CollectableFile.BLUEPRINT_SHOTGUN2_COMPLETE.FileName");
			collectableFileNames.Add("CollectableFile.BLUEPRINT_FRIENDLY_COMPLETE.FileName");
			collectableFileNames.Add("CollectableFile.BLUEPRINT_ROCKET1_COMPLETE.FileName");
		}
		
		// how many of these remain to be collected?
		int numAvailable = 0;
		for(int i = 0; i < collectableFileNames.Count; ++i)
		{
			// Adds up the number still available in each listed set.
			numAvailable += GameStateManager.collectableFileModel.NumAvailableInSet(CollectableFileTypes.Blueprint, collectableFileNames[i]);
		}
		
		return numAvailable;
	}
	
	private static int NumFormulasAvailable()
	{
		// all formulas are in the pool
		return GameStateManager.collectableFileModel.NumAvailableOfType(CollectableFileTypes.Formula);
	}
	
	protected override void InitRootList()
	{
		// The order here defines the type indices and must match RewardRandomizationType and the
		// counts list.
		mRootList.Add(LockerRoot);
		mRootList.Add(BlueprintSafesRoot);
		mRootList.Add(DossierSafesRoot);
		mRootList.Add(MoneySafesRoot);
	}

	protected override void PreActivateObject(GameObject obj)
	{
		base.PreActivateObject(obj);
		OverrideLootPack(obj);
	}

	private void OverrideLootPack(GameObject obj)
	{
		Inventory inventory = obj.GetComponent<Inventory>();
		if(inventory != null)
		{
			// figure out which loot pack we need to override
			LevelDef.LevelTypes levelType = (LevelFlow.Instance != null && LevelFlow.Instance.CurrentLevel != null ? LevelFlow.Instance.CurrentLevel.LevelType : LevelDef.LevelTypes.Undefined);
			RewardRandomizationType rewardType = RewardRandomizationType.None;
			
			// The reward type comes from which root is the object's parent; a parent matching no
			// root keeps None.
			GameObject parent = obj.transform.parent.gameObject;
			if(parent == LockerRoot)
			{
				rewardType = RewardRandomizationType.None;
			}
			else if(parent == BlueprintSafesRoot)
			{
				rewardType = RewardRandomizationType.Blueprint;
			}
			else if(parent == DossierSafesRoot)
			{
				rewardType = RewardRandomizationType.Dossier;
			}
			else if(parent == MoneySafesRoot)
			{
				rewardType = RewardRandomizationType.Money;
			}
			
			string lootPack = LootPackOverrides[(int)levelType, (int)rewardType];
			// Entries that DMString.IsSpecified does not accept leave the inventory's existing
			// loot packs in place.
			if(DMString.IsSpecified(lootPack))
			{
				inventory.LootPacks = new string[] { lootPack };
			}
		}
	}
};
