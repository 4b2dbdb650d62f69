/// <summary>
/// End-of-level bonuses (set by LevelComplete ScoreDefs) and the level tallies they are worked out
/// from. ScoreModel keeps one int a value, indexed by the value, in arrays sized by the value count;
/// LevelBonuses is saved, so new values go at the end. The last two slots are the ones
/// IndividualScoreBonuses names.
/// </summary>
public enum ScoreBonuses
{
	Threat,
	ThreatBonus,
	UndetectedKills,
	CollectedMoney,
	AllObjectsSearched,
	AllObjectsSabotaged,
	TotalEnemyPoints,
	TotalSearchedPoints,
	TotalSabotagedPoints,
	MaxEnemyKillPoints,
	MaxEnemySpawnedPoints
}
