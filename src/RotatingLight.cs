/*
 * At start, sets the speed of a child Animation's default clip and, if Loop is on, makes it loop.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Lights/Rotating Light")]
public class RotatingLight : MonoBehaviour
{
	public float AnimationRate = 1.0f;
	public bool Loop = true;

	public void Start()
	{
		// Patch animation rate + loop
		Animation animation =
			GetComponentInChildren<Animation>();
		if(animation != null && animation.clip != null)
		{
			AnimationState state =
				animation[animation.clip.name];
			state.speed = AnimationRate;
			// With Loop off, the clip keeps its own wrap mode.
			if(Loop)
			{
				state.wrapMode = WrapMode.Loop;
			}
		}
	}
}
