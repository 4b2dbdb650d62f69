using UnityEngine;


public static class DMCamera
{
	// Given the Camera's Vertical Field of View and the aspect ratio it returns the Horizontal Field of View.
	public static float FieldOfViewX(float fovY, float aspect)
	{
		// hfov = 2·atan(aspect·tan(vfov/2)). A 60° vertical view at 16:9 gives about 91.5°.
		return Mathf.Rad2Deg * 2.0f * Mathf.Atan(aspect * Mathf.Tan(Mathf.Deg2Rad * fovY / 2.0f));
	}
}
