using System.Collections.Generic;

/// <summary>
/// Saved state of LevelFlow: the campaign (its state, difficulty, how many missions were won, the
/// levels started and completed, the operations of each side) and the level being played or last
/// played with its result.
/// </summary>
public class LevelPersistence : Persistence
{
	public LevelFlowCampaignStates CampaignState = LevelFlowCampaignStates.New;
	public int CampaignDifficulty;
	/// <summary>
	/// The highest campaign difficulty the player may choose.
	/// </summary>
	public int UnlockedDifficulty;
	/// <summary>
	/// Missions won in this campaign; the mission day shown is LevelIndex + 1.
	/// </summary>
	public int LevelIndex;
	public List<string> StartedLevels = new List<string>();
	public List<string> CompletedLevels = new List<string>();
	public List<LevelOperation> Operations = new List<LevelOperation>();

	public LevelDef NextLevel;
	public LevelDef CurrentLevel;
	public LevelDef PreviousLevel;
	public LevelCompleteType CurrentLevelCompleteType;
	public RewardDef CurrentReward;
	public ObjectRandomizationDef CurrentRandomization;
	public int CurrentInitialThreatLevel = LevelOperation.MinThreat;

	public override void Reset(PersistenceDefaults defaults)
	{
		UnlockedDifficulty = 0;
		ResetCampaign(0);
	}

	/// <summary>
	/// Clears the campaign for a new one at the given difficulty; the unlocked difficulty stays.
	/// </summary>
	public void ResetCampaign(int difficulty)
	{
		CampaignState = LevelFlowCampaignStates.New;
		CampaignDifficulty = difficulty;
		LevelIndex = 0;
		StartedLevels.Clear();
		CompletedLevels.Clear();
		Operations.Clear();
		NextLevel = null;
		CurrentLevel = null;
		PreviousLevel = null;
		CurrentLevelCompleteType = LevelCompleteType.None;
		CurrentReward = null;
		CurrentRandomization = null;
		CurrentInitialThreatLevel = LevelOperation.MinThreat;
	}
}
