/// <summary>
/// What a Searchable is. CSSearch picks its animations by these values (one row each, same order),
/// and PickupDef parses them from a definition's Category by name.
/// </summary>
public enum SearchableTypes
{
	Desk,
	Cabinet,
	Locker,
	Body,
	Missile,
	Computer,
	Urinal
}
