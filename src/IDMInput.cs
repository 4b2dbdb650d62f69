using UnityEngine;

/// <summary>
/// The raw input service the input maps read. It is fetched once through
/// Services.Get&lt;IDMInput&gt;() and shared by every InputMapBase.
/// </summary>
public interface IDMInput : IService
{
	/// <summary>
	/// The smoothed value of a named input axis.
	/// </summary>
	float GetAxis(string axisName);

	/// <summary>
	/// The unsmoothed value of a named input axis.
	/// </summary>
	float GetAxisRaw(string axisName);

	/// <summary>
	/// True while the key is held down.
	/// </summary>
	bool GetKey(KeyCode key);
}
