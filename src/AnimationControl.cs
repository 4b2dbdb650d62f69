using UnityEngine;

/// <summary>
/// Plays an object's animation while the object is enabled. ActivationVolume keeps objects with
/// this component switched on its way.
/// </summary>
[AddComponentMenu("Welvidex/Object/Animation Control")]
public class AnimationControl : MonoBehaviour
{
	void OnEnable()
	{
		if (animation != null)
		{
			animation.Play();
		}
	}

	void OnDisable()
	{
		if (animation != null)
		{
			animation.Stop();
		}
	}
}
