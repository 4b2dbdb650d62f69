/*
 * Makes an AI react to a sudden stimulus: it stops, turns toward the source, plays an alert
 * animation and waits for a surprise duration before escalating. ShouldActivate enters when the
 * alert state is already Surprised, or when a target is known while the alert is at most Alert, in
 * which case it records sight as the cause. Enter picks the duration from the alert config, scaled
 * by distance to the target when possible, and starts a navigation query toward a point near the
 * stimulus. Update then switches to Attacking if a target exists, or else to Alert with an
 * AIInvestigate request to that point. Exit clears the recorded cause.
 */
using UnityEngine;

public class AISurprised : AIController.AIFSM.AIState
{
	public Senses.SenseEventType LastSurpriseCause;

	public float LastSurpriseTime;

	public Vector3 LastSurpriseSourceLocation;

	public float LastRadioTriggerValue;

	/// <summary>
	/// Running sum; each Enter adds LastRadioTriggerValue to it.
	/// </summary>
	public float TotalRadioTriggerValue;

	private float mStartTime;

	private float mSurpriseDuration;

	private bool mCheckingForPath;

	private Vector3 mNearestNavigable;

	private Senses mSenses;

	public AISurprised(AIController.AIFSM fsm, Character Character, AIController Controller)
		: base(fsm, Character, Controller)
	{
		mSenses = Character.GetComponent<Senses>();
	}

	public override bool ShouldActivate()
	{
		if (!IsActive())
		{
			if (mAIController.AlertState == AIController.AlertStates.Surprised)
			{
				return true;
			}
			// Relies on enum order: any alert state up to and including Alert can be surprised by
			// a visible target.
			bool spotted = mAIController.Target != null && mAIController.AlertState <= AIController.AlertStates.Alert;
			if (spotted)
			{
				LastSurpriseCause = Senses.SenseEventType.Sight;
				LastSurpriseSourceLocation = mAIController.Target.transform.position;
				LastSurpriseTime = Time.time;
			}
			return spotted;
		}
		// Once active, it stays active only while the alert state is still Surprised; Update
		// leaves by changing that state.
		return mAIController.AlertState == AIController.AlertStates.Surprised;
	}

	protected override void Enter(FSM.FSMState PreviousState)
	{
		TotalRadioTriggerValue += LastRadioTriggerValue;
		mAIController.AlertState = AIController.AlertStates.Surprised;
		if (!mCharacter.State<CSIdle>().IsActive())
		{
			mCharacter.State<CSIdle>().Activate();
		}
		PlayAlertAnimation();
		mStartTime = Time.time;
		AIController.AlertConfigData alertConfig = mAIController.AlertConfig;
		float timeMin;
		float timeMax;
		float radiusMin;
		float radiusMax;
		if (mAIController.IsAlerted)
		{
			timeMin = alertConfig.AlertSurpriseTimeMin;
			timeMax = alertConfig.AlertSurpriseTimeMax;
			radiusMin = alertConfig.AlertSurpriseMinRadius;
			radiusMax = alertConfig.AlertSurpriseMaxRadius;
		}
		else
		{
			timeMin = alertConfig.NormalSurpriseTimeMin;
			timeMax = alertConfig.NormalSurpriseTimeMax;
			radiusMin = alertConfig.NormalSurpriseMinRadius;
			radiusMax = alertConfig.NormalSurpriseMaxRadius;
		}
		if (mAIController.Target != null && radiusMax > 0f)
		{
			float distance = mAIController.DistanceToTarget;
			// Example: radii 5 to 20 with distance 12.5 give 0.5, so a 1 to 3 s range yields 2 s;
			// anything closer than 5 gives timeMin.
			float value = Mathf.Clamp01(Mathf.InverseLerp(radiusMin, radiusMax, distance));
			mSurpriseDuration = Mathf.Lerp(timeMin, timeMax, value);
		}
		else if (LastSurpriseCause == Senses.SenseEventType.SoftSight)
		{
			// A soft sighting with no target waits the length of the current animation.
			mSurpriseDuration = mCharacterAnim.CurrentAnimState.length;
		}
		else
		{
			mSurpriseDuration = UnityEngine.Random.Range(timeMin, timeMax);
		}
		CheckPathToStimulus();
	}

	private void PlayAlertAnimation()
	{
		string identifier;
		switch (LastSurpriseCause)
		{
		case Senses.SenseEventType.Sound:
			// A sound heard while Senses already has a target still plays the sight alert.
			if (mSenses != null && mSenses.Target != null)
			{
				identifier = "alert_sight";
			}
			else
			{
				identifier = "alert_sound";
			}
			break;
		case Senses.SenseEventType.SoftSight:
			identifier = "soft_alert";
			break;
		default:
			identifier = "alert_sight";
			break;
		}
		Vector3 toSource = LastSurpriseSourceLocation - mCharacter.transform.position;
		toSource.y = 0f;
		float minDistance = 1f;
		// Turns only when the source is more than 1 unit away horizontally, so it never faces
		// along a near-zero vector.
		if (toSource.sqrMagnitude > minDistance * minDistance)
		{
			mCharacter.transform.rotation = Quaternion.LookRotation(toSource, Vector3.up);
		}
		mCharacter.State<CSAlert>().Push(identifier);
	}

	protected override void Exit(FSM.FSMState NewState)
	{
		ResetSurpriseCauseData();
	}

	public override void Update()
	{
		CSAlert alert = mCharacter.State<CSAlert>();
		float elapsed = Time.time - mStartTime;
		// Ends the wait when the alert animation has finished, or when the duration has passed and
		// the animation can be interrupted.
		if (!alert.IsActive() || (elapsed >= mSurpriseDuration && alert.IsInterruptible()))
		{
			if (mAIController.Target != null)
			{
				mAIController.WarnOtherAI();
				mAIController.AlertState = AIController.AlertStates.Attacking;
				return;
			}
			mAIController.AlertState = AIController.AlertStates.Alert;
			// mCheckingForPath is true only if CheckPathToStimulus found a navigable point, so
			// investigation is requested only for a reachable spot.
			if (mCheckingForPath && mAIController.NavigationAgent.IsPathReady && !mAIController.NavigationAgent.IsInaccessible)
			{
				AIInvestigate investigate = State<AIInvestigate>();
				investigate.SenseLocation = mNearestNavigable;
				investigate.SenseEventType = LastSurpriseCause;
				investigate.Requested = true;
			}
		}
	}

	private void ResetSurpriseCauseData()
	{
		LastSurpriseCause = Senses.SenseEventType.None;
		LastSurpriseSourceLocation = Vector3.zero;
	}

	/// <summary>
	/// Takes a point 1 unit beyond the stimulus along the line from the AI, snaps it to the nearest
	/// navigable point within 10 units, and sets that as the destination so Update can read the
	/// path result.
	/// </summary>
	private void CheckPathToStimulus()
	{
		float offset = 1f;
		Vector3 direction = (LastSurpriseSourceLocation - mAIController.transform.position).normalized;
		Vector3 sourcePosition = LastSurpriseSourceLocation + offset * direction;
		if (mAIController.NavigationAgent.FindNearestPoint(sourcePosition, 10f, out mNearestNavigable))
		{
			mAIController.NavigationAgent.Destination = mNearestNavigable;
			mCheckingForPath = true;
		}
		else
		{
			mCheckingForPath = false;
		}
	}
}
