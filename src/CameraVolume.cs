using UnityEngine;

/// <summary>
/// Camera helpers for objects that carry cameras in the world.
/// </summary>
public static class CameraVolume
{
	/// <summary>
	/// Turns every camera on the object and its children on or off, so a camera placed in the
	/// level only renders when the game asks for it.
	/// </summary>
	public static void SetCameraEnable(GameObject cameraObj, bool enable)
	{
		if (cameraObj == null)
		{
			return;
		}

		foreach (Camera camera in cameraObj.GetComponentsInChildren<Camera>(true))
		{
			camera.enabled = enable;
		}
	}
}
