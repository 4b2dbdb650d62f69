/// <summary>
/// What a purchased skill (PlayerSkillDef) does: unlocks an item, grants an ability, changes an
/// attribute, a score bonus, the threat, or upgrades guns.
/// </summary>
public enum PlayerSkillCategories
{
	None,
	ItemUnlock,
	PlayerAbility,
	PlayerAttribute,
	ScoreBonus,
	ThreatModifier,
	GunUpgrade
}
