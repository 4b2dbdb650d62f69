/// <summary>
/// Category of a RewardDef, read from the reward definitions. RC_None as a wanted category matches
/// every reward.
/// </summary>
public enum RewardCategory
{
	RC_None,
	RC_Money,
	RC_Blueprint,
	RC_Dossier,
	RC_LaunchData
}
