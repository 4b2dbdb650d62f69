/// <summary>
/// Per-enemy tallies of ScoreModel: the points got from killing enemies and the most points the
/// spawned enemies were worth. They share ScoreModel's bonus array, so each is a ScoreBonuses slot.
/// </summary>
public enum IndividualScoreBonuses
{
	MaxEnemyKillPoints = ScoreBonuses.MaxEnemyKillPoints,
	MaxEnemySpawnedPoints = ScoreBonuses.MaxEnemySpawnedPoints
}
