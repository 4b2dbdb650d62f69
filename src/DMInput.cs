using UnityEngine;

/// <summary>
/// The raw input service: the one place the input maps read the engine's keys and axes. It sits
/// on the boot object beside InputMap, and Services registers it as IDMInput and keeps it across
/// level loads.
/// </summary>
[AddComponentMenu("Welvidex/Input/DM Input")]
public class DMInput : MonoBehaviour, IDMInput
{
	public static DMInput Instance
	{
		get;
		private set;
	}

	public bool IsPersistent
	{
		get { return true; }
	}

	public void SetInstance()
	{
		Instance = this;
	}

	/// <summary>
	/// The axis as the input manager gives it, smoothed for keys.
	/// </summary>
	public float GetAxis(string axisName)
	{
		return Input.GetAxis(axisName);
	}

	/// <summary>
	/// The axis with no smoothing: -1, 0 or 1 for keys, the device value for sticks.
	/// </summary>
	public float GetAxisRaw(string axisName)
	{
		return Input.GetAxisRaw(axisName);
	}

	/// <summary>
	/// True while the key, mouse button or joystick button is held.
	/// </summary>
	public bool GetKey(KeyCode key)
	{
		return Input.GetKey(key);
	}

	public void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
