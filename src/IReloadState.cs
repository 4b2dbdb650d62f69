/// <summary>
/// A character state in which the weapon can be reloaded or switched.
/// </summary>
public interface IReloadState
{
	void Reload();
	void SwitchWeapon();
}
