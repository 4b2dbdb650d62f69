using UnityEngine;

/// <summary>
/// A plain button cell of the debug panel: its label names the cheat, and a gun button grants that
/// gun.
/// </summary>
public class DebugButtonControl : MonoBehaviour
{
	public UILabel label;

	/// <summary>
	/// Set for the "give gun" buttons; null for the others.
	/// </summary>
	public GunDef gun;
}
