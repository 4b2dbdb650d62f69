/// <summary>
/// What a ScoreDef scores: a stats event during the level, or a bonus at the end of the level.
/// </summary>
public enum ScoreCategories
{
	StatsEvent,
	LevelComplete
}
