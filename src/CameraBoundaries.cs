using UnityEngine;

[AddComponentMenu("Welvidex/Debug/Camera Boundaries")]
[ExecuteInEditMode]
public class CameraBoundaries : MonoBehaviour 
{
	/// <summary>
	/// About 1/18: one border unit out of 16 + 1 + 1.
	/// </summary>
	public const float NormalizedBorderSize = 0.05555554f;	// Used to draw borders at a fixed ratio. 16:9 to 18:9 is 2 ( visible ) : 1 ( non-visible, black ) [16 + 1 + 1].

}
