/*
 * On each enable, waits delay seconds and then tweens a UIWidget's color from the color read in
 * Awake toward targetColor over duration, shaped by easing.
 */
using UnityEngine;
using System.Collections;

public class FX_UI_ColorOnEnable : MonoBehaviour
{
	public Color targetColor;
	public float duration = 1;
	public float delay;
	public AnimationCurve easing = AnimationCurve.Linear(0, 0, 1, 1);
	
	Color baseColor;
	UIWidget widget;

	void Awake()
	{
		widget = GetComponent<UIWidget>();
		if (widget == null)
		{
			Debug.LogWarning("FX_UI_ColorOnEnable must have a UIWidget component!\nNone found for: "+name);
			return;
		}
		// Captured once, so every replay starts from the same color rather than from wherever the
		// last tween left it.
		baseColor = widget.color;
	}
	
	void OnEnable()
	{
		StopAllCoroutines();
		StartCoroutine(CR_Color());
	}
	
	IEnumerator CR_Color()
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		
		float t = 0;
		widget.color = Color.Lerp(baseColor, targetColor, easing.Evaluate(0));
		while (t < duration)
		{
			widget.color = Color.Lerp(baseColor, targetColor, easing.Evaluate(t/duration));
			t += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		widget.color = Color.Lerp(baseColor, targetColor, easing.Evaluate(1f));
	}
}
