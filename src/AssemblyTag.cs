/// <summary>
/// Tags of the procedural level pieces (assemblies). Tags are parsed from the design data by name,
/// ignoring case. DiffNone and the three custom difficulties after it must stay consecutive: they
/// index the four spawn probabilities of a design variant.
/// </summary>
public enum AssemblyTag
{
	// Player start and end pieces.
	Start,
	MissionStart,
	Start1,
	Start2,
	End,
	MissionEnd,
	End1,
	End2,
	End3,

	// Difficulty.
	DiffNone,
	DiffCustom1,
	DiffCustom2,
	DiffCustom3,

	// Widths, from the floored width of the piece's bounds.
	W10m,
	W15m,
	W20m,
	W30m,
	W40m,

	// Contents.
	Elev,
	Vent,
	Secr,
	Key,
	Jail,
	Treas,
	TreasEnd,
	Unique,

	// Ammo pickups; any tag starting with "Ammo" also adds Ammo.
	Ammo,
	AmmoA1,
	AmmoA2,
	AmmoA3
}
