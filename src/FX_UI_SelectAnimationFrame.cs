/*
 * On enable, poses the object at playbackTime of clip if the Animation component knows that clip.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class FX_UI_SelectAnimationFrame : MonoBehaviour
{
	public float playbackTime;
	public AnimationClip clip;
	
	void OnEnable()
	{
		if (clip != null)
		{
			if (animation.GetClip(clip.name) != null)
			{
				gameObject.SampleAnimation(clip, playbackTime);
			}
		}
	}
}
