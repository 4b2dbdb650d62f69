/// <summary>
/// Attributes a PlayerAttribute skill changes. PlayerSkillsModel keeps one change per value in an
/// array indexed by the value, so the values stay consecutive from None.
/// </summary>
public enum PlayerSkillAttributes
{
	None,
	ArmorModifier,
	DamageModifier,
	HealthModifier,
	RunSpeedModifier,
	LevelStartThreatModifier,
	ExpolsiveThreatModifier,
	TimerModifier
}
