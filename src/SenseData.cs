using UnityEngine;
using System;

/// <summary>
/// Holds what one Senses owner knows about a single target. State goes from NoData to Valid when
/// something is sensed, and to NoData or Lost when it is dropped.
/// </summary>
public class SenseData 
{

	public enum States
	{
		// No sense has been triggered
		NoData,
		// Something was sensed and it still hasn't left our perception range
		Valid,
		// Something was sensed and it left our perceptin range recently
		Lost
	}

	// The current target, if any
	private GameObject mTarget;
	// Components
	private Character mTargetCharacter;
	private Health mTargetHealth;
	private Senses mOwnerSenses;
	private Senses.Config mConfig;

	public SenseData(GameObject target, Senses.Config config, Senses owner)
	{
		mConfig = config;
		mOwnerSenses = owner;
		
		Reset(target);
	}

	// The current target, if any
	public GameObject Target
	{
		get { return mTarget; }
		private set
		{
			// Rewires only on an actual change, so the death handler is subscribed at most once
			// per target. The old target's handler is removed first so a former target's death
			// cannot reset the new one.
			if (value != mTarget)
			{
				if (mTargetHealth != null)
				{
					mTargetHealth.DeathEvent -= TargetDeathEventHandler;
				}

				mTarget = value;

				if (mTarget != null)
				{
					mTargetCharacter = mTarget.GetComponent<Character>();
					mTargetHealth    = mTarget.GetComponent<Health>();
					if (mTargetHealth != null)
					{
						mTargetHealth.DeathEvent += TargetDeathEventHandler;
					}
				}
				else
				{
					mTargetCharacter = null;
					mTargetHealth    = null;
				}
			}
		}
	}

	public Character TargetCharacter
	{
		get { return mTargetCharacter; }
	}

	// The target's position
	public Vector3 TargetPosition { get; private set; }
	// The time when the current target was first sensed
	public float FirstSenseTime { get; private set; }
	// The last time when the sense callback was called for the current target
	public float LastSenseTime { get; private set; }
	// The Senses data state
	public States State { get; private set; }

	public bool IsNoData
	{
		get { return State == States.NoData; }
	}

	public bool IsValid
	{
		get { return State == States.Valid && Target != null; }
	}

	public bool IsLost
	{
		get { return State == States.Lost; }
	}


	// Manually trigger a sense event. A null param should be used to trigger a 'Clear' event.
	// This function is useful if a sense target is available but invalidated after the last
	// TargetSensed call (like for despawning or killed target).
	public void Reset(GameObject target)
	{
		// Send previous target lost event
		if (Target != null && target != Target) {
			// The lost event fires only when a non-null target is replaced, so Reset(null) while
			// in NoData sends nothing.
			mOwnerSenses.SendSenseLostEvent();
		}

		Target = target;

		if (Target != null)
		{
			FirstSenseTime  = Time.time;
			LastSenseTime   = Time.time;
			TargetPosition  = GetTargetPosition();
			State           = States.Valid;
			// Tell managers current target we've just sensed it
			if (Target.CompareTag("Player")) {
				mOwnerSenses.OnPlayerSensed();
			}
		}
		else
		{
			// -1 marks "never sensed", since Time.time is never negative.
			FirstSenseTime  = -1f;
			LastSenseTime   = -1f;
			TargetPosition  = Vector3.zero;
			State           = States.NoData;
		}
	}

	// Called by the Senses component if the sense has been triggered and a target
	// has been sensed
	public void TargetSensed(GameObject target)
	{
		if (target != null)
		{
			if (target == Target)
			{
				LastSenseTime = Time.time;
			}
			else
			{
				// New target is sensed
				Reset(target);
			}
		}
	}

	// Called from the Senses LateUpdate
	public void Update()
	{
		if (Target != null)
		{
			if (Team.IsFriend(mOwnerSenses.gameObject, Target)) {
				Reset(null);
			} else if (mTargetHealth != null && mTargetHealth.CurrentHealth <= 0f) {
					Debug.LogWarning("Senses: Target has zero health but event was not triggered", mOwnerSenses);
					Debug.LogWarning("(Target of previous Senses event)", Target);

					// A sense triggered and there is a valid target, BUT the target has zero health.
					// This case shouldn't happen, but it happens rarely.
					// In this case, we 'Reset' the sense state so that the managers don't get confused
					Reset(null);
			}
			else
			{
				float deltaTime = Time.time - LastSenseTime;
				// A recently sensed target that is in cover stays sensed
				if (deltaTime < 1f && TargetCharacter != null && TargetCharacter.State<CSVestibule>().IsActive())
				{
					LastSenseTime = Time.time;
				}
				// Consider target as lost if it leaves the senses
				if (deltaTime >= mConfig.SenseLostTime) {
					// Target moved away, unless there is collider problem, tell the manager
					if ((GetTargetPosition() - TargetPosition).sqrMagnitude > mConfig.SenseLostDist * mConfig.SenseLostDist) {
						Reset(null);
						// Must come after Reset(null), which sets NoData.
						State = States.Lost;
					}
				}
				else if (deltaTime < 0.25f)
				{
					// Still in sense, update the target position
					TargetPosition = GetTargetPosition();
				}
			}
		}
	}

	// Get the target's world position
	private Vector3 GetTargetPosition()
	{
		if (Target != null)
		{
			// A Character gives an aim point relative to the owner; any other object uses its
			// transform position.
			return ((TargetCharacter == null) ? 
					Target.transform.position : 
					TargetCharacter.GetAimTarget(mOwnerSenses.transform.position));
		}
		else
		{
			return Vector3.zero;
		}
	}

	// Callback when the target's health is 0
	private void TargetDeathEventHandler(object sender, EventArgs e)
	{
		// Target is dead, manually reset sense
		Reset(null);
	}
}
