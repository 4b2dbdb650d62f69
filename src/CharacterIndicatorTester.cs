/*
 * Exercises a CharacterIndicator by creating one from the prefab, then switching it to a random
 * state and random health after each random delay. Meanwhile it moves the target in a circle, and
 * a TextMesh labels the current state. Awake fixes the motion parameters and starts the
 * randomizing coroutine, and Update moves the target every frame.
 */
using System;
using System.Collections;
using UnityEngine;

public class CharacterIndicatorTester : MonoBehaviour
{
	public Transform TargetTransform;

	public float ChangeDelayMin;

	public float ChangeDelayMax;

	public float MotionMagnitudeMin;

	public float MotionMagnitudeMax;

	public float MotionSpeedMin;

	public float MotionSpeedMax;

	private float mMotionTimeOffset;

	private float mMotionMagnitude;

	private float mMotionSpeed;

	private TextMesh mTextMesh;

	private CharacterIndicator mIndicator;

	private Health mHealth;

	private Array mStateValues;

	private System.Random mRandom;

	private Vector3 mInitialPosition;

	private void Awake()
	{
		mInitialPosition = base.transform.position;
		mTextMesh = GetComponent<TextMesh>();
		mHealth = GetComponent<Health>();
		// The integer overload picks a whole number from 0 to 99, which phase-shifts each tester's
		// circle.
		mMotionTimeOffset = UnityEngine.Random.Range(0, 100);
		mMotionMagnitude = UnityEngine.Random.Range(MotionMagnitudeMin, MotionMagnitudeMax);
		mMotionSpeed = UnityEngine.Random.Range(MotionSpeedMin, MotionSpeedMax);
		mStateValues = Enum.GetValues(typeof(CharacterIndicatorState));
		mRandom = new System.Random();
		InitIndicator();
		StartCoroutine(IndicatorRandomizing());
	}

	private void InitIndicator()
	{
		if (mIndicator == null)
		{
			GameObject prefab = DMUIManager.LoadPrefab("Mission/Indicators/CharacterIndicator");
			GameObject indicatorObject = SingletonMonoBehaviour<DMUIManager>.instance.InstantiateElement(prefab);
			indicatorObject.name = "Test Indicator";
			mIndicator = indicatorObject.GetComponent<CharacterIndicator>();
		}
		// Only the first call creates the indicator. Every call re-targets it, shows it and sets
		// it to Idle.
		mIndicator.InitTarget(TargetTransform, base.gameObject);
		SingletonMonoBehaviour<DMUIManager>.instance.Show(mIndicator);
		mIndicator.State = CharacterIndicatorState.Idle;
	}

	private IEnumerator IndicatorRandomizing()
	{
		yield return new WaitForEndOfFrame();
		while (true)
		{
			// Picks uniformly among all enum values, None included. Dead forces the health goal to
			// zero, and other states pick 20–80.
			CharacterIndicatorState newState = (CharacterIndicatorState)(int)mStateValues.GetValue(mRandom.Next(mStateValues.Length));
			float desiredHealth;
			if (newState == CharacterIndicatorState.Dead)
			{
				desiredHealth = 0f;
			}
			else
			{
				desiredHealth = UnityEngine.Random.Range(20f, 80f);
			}
			// Passes the gap between the desired health and the current health.
			mHealth.Heal(desiredHealth - mHealth.CurrentHealth);
			mIndicator.State = newState;
			mTextMesh.text = newState.ToString();
			float delay = UnityEngine.Random.Range(ChangeDelayMin, ChangeDelayMax);
			yield return new WaitForSeconds(delay);
		}
	}

	private void Update()
	{
		// Circles the initial position in the XY plane with radius mMotionMagnitude, leaving z
		// fixed.
		Vector3 position = new Vector3(mInitialPosition.x + mMotionMagnitude * Mathf.Cos(Time.time * mMotionSpeed + mMotionTimeOffset), mInitialPosition.y + mMotionMagnitude * Mathf.Sin(Time.time * mMotionSpeed + mMotionTimeOffset), mInitialPosition.z);
		TargetTransform.position = position;
	}
}
