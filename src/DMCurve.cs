using UnityEngine;

public class DMCurve
{
	/// <summary>
	/// Smoothstep 3t² − 2t³ with zero slope at both ends. t = 0.5 gives 0.5, and t = 0.25 gives
	/// 0.15625.
	/// </summary>
	static public float CubicInterpolate(float t)
	{
		// Clamp values between 0 and 1
		t = Mathf.Clamp(t, 0.0f, 1.0f);
		
		// Formula for cubic interpolation
		return -2.0f * (t*t*t) + 3.0f * (t*t);
	}
}
