using UnityEngine;

/// <summary>
/// Number helpers beside Mathf.
/// </summary>
public static class DMMathf
{
	/// <summary>
	/// True if a and b differ by no more than epsilon.
	/// </summary>
	public static bool Approximately(float a, float b, float epsilon)
	{
		return Mathf.Abs(a - b) <= epsilon;
	}
}
