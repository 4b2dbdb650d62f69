/*
 * Loops a sprite's fade and slide every Duration seconds: alpha follows TweenAlpha and position
 * follows TweenPosition from the Awake position toward it plus PositionOffset.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class ArrowAnimation : MonoBehaviour
{
	public float Duration = 1;
	public float TimelineOffset = 0;
	public Vector3 PositionOffset;
	public AnimationCurve TweenAlpha = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve TweenPosition = AnimationCurve.Linear(0, 0, 1, 1);

	UISprite mSprite;
	Vector3 mPositionBase;
	Vector3 mPositionTarget;
	
	void Awake()
	{
		mSprite = GetComponent<UISprite>();
		mPositionBase   = transform.localPosition;
		mPositionTarget =  mPositionBase + PositionOffset;
	}

	// Update is called once per frame
	void Update ()
	{
		// TimelineOffset shifts the phase so arrows cycle out of step; Duration 2, time 5 and
		// offset 0.5 give 0.75.
		float repeatTimer = (Time.time + TimelineOffset) % Duration;
		repeatTimer = Mathf.Clamp(repeatTimer, 0, Duration) / Duration;
		
		mSprite.alpha = Mathf.Lerp(0, 1, TweenAlpha.Evaluate(repeatTimer));
		transform.localPosition = Vector3.Lerp(mPositionBase, mPositionTarget, TweenPosition.Evaluate(repeatTimer));
	}
}
