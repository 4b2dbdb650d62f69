/// <summary>
/// Abilities a PlayerAbility skill grants (PlayerSkillsModel.IsAbility).
/// </summary>
public enum PlayerSkillAbilities
{
	None,
	NonLethalStealthKill,
	InvisibleToCameras,
	FlakJacket,
	ComputerWhiz
}
