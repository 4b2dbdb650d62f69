/// <summary>
/// Campaign difficulty levels, as the ints the score and level flow code index by (high scores,
/// leaderboards, unlocked difficulties).
/// </summary>
public static class CampaignDifficulty
{
	public const int Normal = 0;
}
