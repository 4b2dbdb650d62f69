/*
 * Sine easing for floats and vectors; lerp is the unclamped 0..1 progress.
 */
using UnityEngine;

public static class TweenLerp
{
	public static float EaseInSine(float _startValue, float _endValue, float lerp)
	{
		float longitude = _endValue - _startValue;
		// Ease-in: with lerp 0.5, 1 - cos(pi/4) gives about 0.293 of the span, so motion starts
		// slow.
		return longitude * (1 - Mathf.Cos(lerp * Mathf.PI * 0.5f)) + _startValue;
	}
	
	public static float EaseOutSine(float _startValue, float _endValue, float lerp)
	{
		float longitude = _endValue - _startValue;
		// Ease-out: with lerp 0.5, sin(pi/4) gives about 0.707 of the span.
		return longitude * Mathf.Sin(lerp * Mathf.PI * 0.5f) + _startValue;
	}

	public static Vector3 EaseInSine(Vector3 _startValue, Vector3 _endValue, float lerp)
	{
		Vector3 longitude = _endValue - _startValue;
		return longitude * (1 - Mathf.Cos(lerp * Mathf.PI * 0.5f)) + _startValue;
	}
	
	public static Vector3 EaseOutSine(Vector3 _startValue, Vector3 _endValue, float lerp)
	{
		Vector3 longitude = _endValue - _startValue;
		return longitude * Mathf.Sin(lerp * Mathf.PI * 0.5f) + _startValue;
	}
}
