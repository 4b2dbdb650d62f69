using UnityEngine;

/// <summary>
/// Names a character model's root bone and the driver bone whose authored motion RootMotion turns
/// into movement.
/// </summary>
[AddComponentMenu("Welvidex/Character/Animation Info")]
public class AnimationInfo : MonoBehaviour
{
	public Transform RootTransform;
	public Transform DriverTransform;
}
