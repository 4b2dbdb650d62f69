/*
 * Describes controller rumble as one curve per motor. It is valid when either curve has keys. Its
 * duration is the time of the last key on whichever curve ends later, with a null or empty curve
 * counting as 0.
 */
using System;
using UnityEngine;

[Serializable]
public class Rumble
{
	public AnimationCurve BigMotorCurve;

	public AnimationCurve LittleMotorCurve;

	public bool IsValid
	{
		get
		{
			return (this.BigMotorCurve != null && this.BigMotorCurve.length > 0) || (this.LittleMotorCurve != null && this.LittleMotorCurve.length > 0);
		}
	}

	public float GetDuration()
	{
		return Mathf.Max(this.GetDuration(this.BigMotorCurve), this.GetDuration(this.LittleMotorCurve));
	}

	private float GetDuration(AnimationCurve curve)
	{
		if (curve != null)
		{
			int length = curve.length;
			if (length > 0)
			{
				return curve.keys[length - 1].time;
			}
		}
		return 0f;
	}
}
