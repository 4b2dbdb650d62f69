using System;
using System.IO;
using UnityEngine;

/// <summary>
/// One level of the game, a row of the Levels spreadsheet: its scene files, type (which side of
/// the campaign it belongs to), difficulty and loot level, the level that must be won before it,
/// and the goals the level is played for.
/// </summary>
[Serializable]
public class LevelDef : Definition
{
	/// <summary>
	/// The campaign side a level belongs to. The randomization tables of ObjectRandomizationSpawn
	/// and RewardRandomizationSpawn have one row a value, in this order.
	/// </summary>
	public enum LevelTypes
	{
		None,
		Tutorial,
		West,
		East,
		Undefined,
		Mobile
	}

	/// <summary>
	/// One goal of the level: the LevelGoal class to add, its setting (the player action for
	/// LevelGoalPlayerAction, the seconds for LevelGoalTimer) and the strings the HUD shows for it.
	/// </summary>
	[Serializable]
	public class GoalData
	{
		public string GoalType;
		public string Parameter;
		public string StringIdDescription;
		public string StringIdProgressSuccess;
		public string StringIdProgressFail;
	}

	public LevelTypes LevelType;
	public string SceneFile;
	public string CharacterSceneFile;
	/// <summary>
	/// The scene the game starts in and returns to between levels (the frontend).
	/// </summary>
	public bool InitialScene;
	public string AssemblyDefName;
	public int DifficultyLevel;
	public string EnemySet;
	/// <summary>
	/// The last level of the campaign; winning it completes the campaign.
	/// </summary>
	public bool IsFinal;
	public int LootLevel;
	/// <summary>
	/// Hidden levels are never offered (test and debug levels).
	/// </summary>
	public bool Hidden;
	/// <summary>
	/// The level that must be completed in this campaign before this one is available.
	/// </summary>
	[DefinitionReference(typeof(LevelDef))]
	public string PreconditionLevel;
	[DefinitionReference(typeof(OperationDef))]
	public string OperationDefinition;
	public GoalData[] Goals;

	public bool IsValidSceneFile()
	{
		return DMString.IsSpecified(SceneFile);
	}

	public bool IsValidCharacterSceneFile()
	{
		return DMString.IsSpecified(CharacterSceneFile);
	}

	/// <summary>
	/// The scene name the engine loads SceneFile by (the file name without folder and extension).
	/// </summary>
	public string SceneName
	{
		get { return IsValidSceneFile() ? Path.GetFileNameWithoutExtension(SceneFile) : null; }
	}

	/// <summary>
	/// Adds the level's goals to the scene's LevelGoalManager (made if there is none); goals placed
	/// in the level's rooms join them.
	/// </summary>
	public void ApplyGoals()
	{
		LevelGoalManager manager = LevelGoalManager.Instance;
		if (manager == null)
		{
			manager = new GameObject("LevelGoalManager").AddComponent<LevelGoalManager>();
		}
		manager.ApplyGoals(this);
	}

	public static LevelDef GetFromSceneName(string sceneName)
	{
		foreach (LevelDef level in DefinitionManager.GetDefinitions<LevelDef>())
		{
			if (level.IsValidSceneFile() && level.SceneName == sceneName)
			{
				return level;
			}
		}
		return null;
	}
}
