/// <summary>
/// Progress of the campaign: none started (New), under way, or over (won or lost).
/// </summary>
public enum LevelFlowCampaignStates
{
	New,
	Active,
	Complete
}
