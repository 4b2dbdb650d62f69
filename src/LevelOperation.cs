using System;

/// <summary>
/// The state of one side of the campaign (the East or West operation): how close the enemy is to
/// launch (Readiness, 0 to 100), its threat level at the start of the next mission there, and the
/// reward the next mission there offers. Kept by LevelFlow in its LevelPersistence.
/// </summary>
[Serializable]
public class LevelOperation
{
	public const int MaxReadiness = 100;
	public const int MinThreat = 1;
	public const int MaxThreat = 5;

	public LevelDef.LevelTypes LevelType;
	public int Readiness;
	public int Threat = MinThreat;
	public RewardDef NextReward;

	public LevelOperation()
	{
	}

	public LevelOperation(LevelDef.LevelTypes levelType)
	{
		LevelType = levelType;
	}
}
