/// <summary>
/// How an AchievementDef is followed: by counting its StatsEventType, or by AchievementManager's
/// own calls from the game (level score, levels completed, weapons equipped...).
/// </summary>
public enum AchievementType
{
	StatsEvent,
	Scripted
}
