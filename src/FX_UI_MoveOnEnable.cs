/*
 * On each enable, waits delay seconds and then slides the object from its Awake local position to
 * that plus Offset over duration, shaped by easing.
 */
using UnityEngine;
using System.Collections;

public class FX_UI_MoveOnEnable : MonoBehaviour
{
	public Vector3 Offset;
	public float duration = .5f;
	public float delay;
	public AnimationCurve easing = AnimationCurve.Linear(0, 0, 1, 1);
	
	Vector3 basePosition;
	Vector3 targetPosition;

	void Awake()
	{
		basePosition = transform.localPosition;
		targetPosition = basePosition + Offset;
	}
	
	void OnEnable()
	{
		StopAllCoroutines();
		StartCoroutine(CR_Move());
	}
	
	IEnumerator CR_Move()
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		
		float t = 0;
		transform.localPosition = Vector3.Lerp(basePosition, targetPosition, easing.Evaluate(0));
		while (t < duration)
		{
			transform.localPosition = Vector3.Lerp(basePosition, targetPosition, easing.Evaluate(t/duration));
			t += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		// The loop exits with t at or past duration before sampling 1, so this snaps to the exact
		// end point.
		transform.localPosition = Vector3.Lerp(basePosition, targetPosition, easing.Evaluate(1f));
	}
}
