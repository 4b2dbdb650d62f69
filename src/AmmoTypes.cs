/// <summary>
/// Kinds of ammo a gun uses and the AmmoStore keeps. AmmoStore makes one slot per value counting up
/// from Pistol, so the values stay consecutive from Pistol. Names are parsed from PickupDef.Category
/// and compared with catalog ids, so they must not change. None (a gun that needs no ammo) is last.
/// </summary>
public enum AmmoTypes
{
	Pistol,
	AK47,
	Shotgun,
	BasicMagazine,
	ExplosiveGel,
	Grenade,
	None
}
