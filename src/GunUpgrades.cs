/// <summary>
/// What a gun-upgrade skill improves (Gun.UpgradeGun). PlayerSkillsModel keeps one change per value
/// in an array indexed by the value, so the values stay consecutive from None; skill data names them.
/// </summary>
public enum GunUpgrades
{
	None,
	Damage,
	DamageRadius,
	Accuracy,
	MagazineSize,
	ReloadTime,
	FullClipBonus,
	EmptyClipBonus,
	LowHealthBonus,
	FreeShot,
	ArmorPiercing
}
