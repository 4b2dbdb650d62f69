using UnityEngine;

/// <summary>
/// Put on a camera target to change how the scrolling camera frames it.
/// </summary>
[AddComponentMenu("Welvidex/Camera/Camera Target Attributes")]
public class CameraTargetAttributes : MonoBehaviour
{
	/// <summary>
	/// Scales the camera's base view distance for this target: 2 frames it from twice as far.
	/// </summary>
	public float distanceModifier = 1.0f;
}
