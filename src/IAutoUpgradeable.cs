/// <summary>
/// A component that can bring data saved in an older layout up to date: legacy fields are turned
/// into their current form when the object wakes.
/// </summary>
public interface IAutoUpgradeable
{
	/// <summary>
	/// True if the object still holds data in the old layout.
	/// </summary>
	bool NeedsUpgrade();

	/// <summary>
	/// Converts the old data. Returns true if the object was changed.
	/// </summary>
	bool UpgradeObject();
}
