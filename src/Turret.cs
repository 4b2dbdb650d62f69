/*
 * Drives a turret through the Asleep, Activating, Tracking and Deactivating states each frame,
 * based on the target reported by the Senses component. Once tracking, it rotates AimJoint toward
 * the target and fires the child Gun. Update first refreshes the target, then advances the state
 * machine using a timer that restarts at each transition. In Automatic mode, a seen target
 * switches the turret on, and LostTargetTime seconds without one switch it off. Death reported by
 * Health plays the destroy clip and freezes the turret for good.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System.Collections.Generic;

using PmaActions;

[AddComponentMenu("Welvidex/Object/Turrets/Turret")]
[RequireComponent(typeof(Senses))]

public class Turret: MonoBehaviour, IRefObject
{
    public Transform AimJoint;
    public float ActivationTime;
    public float LostTargetTime;
    public float DeactivationTime;
    public float AimDegreesPerSec = 0;
    public float TrackingDegreesPerSec = 0;
    public string ActivateClip = "turret_activate";
    public string DeactivateClip = "turret_deactivate";
    public string DestroyClip = "turret_destroy";

    public bool FireWhileTracking = false;

    public enum TurretActivation
    {
        Automatic,
        Manual
    };

    public TurretActivation Activation = TurretActivation.Automatic;

	public AmmoStore AmmoStore;

	Health mHealth;
    Senses mSenses;
	Gun mGun; // attached gun

	GameObject mTarget = null;
	Character mTargetCharacter = null;

	bool mbActive;

	public bool Active
	{
		get { return mbActive; }
		set
		{
            // Setting Active from outside switches the turret to Manual for good, so UpdateTarget
            // stops changing mbActive when targets appear or vanish.
            Activation = TurretActivation.Manual;
			mbActive = value;
		}
	}	

	bool mbHasTarget = false;

	public bool HasTarget { get { return mbHasTarget; } }

    bool mbTrackTarget;
    bool mbLockedOn = false;
    bool mbFireAtTarget;

    Vector3 mTargetPosition;

	public void Start()
	{
		// search for gun
		mGun = GetComponentInChildren<Gun>();
		if (mGun)
		{
			mGun.Owner = gameObject;
		}

		mHealth = GetComponent<Health>();
		mHealth.DeathEvent += OnDeath;

        mSenses = GetComponent<Senses>();

        // sample model animation to turn off
        if (animation)
        {
            // Playing, sampling and stopping the activate clip poses the model at the start of
            // that clip without leaving it animating.
            animation.Play(ActivateClip);
            animation.Sample();
            animation.Stop();
        }
	}

	enum State
	{
		Asleep,
		Activating,
		Tracking,
		Deactivating,
        Disabled,
    }

    State CurrentState = State.Asleep;

    /// <summary>
    /// Seconds since the current state began. It is reset on each transition and compared against
    /// ActivationTime and DeactivationTime.
    /// </summary>
    float mTime = 0f;
	
	public void Update()
	{
        if (CurrentState == State.Disabled)
        {
            return;
        }

        mTime += Time.deltaTime;

        UpdateTarget();
        UpdateState();

        if (mbHasTarget && mbTrackTarget)
        {
            bool isAiming = false;
            // Before lock-on the turret turns at AimDegreesPerSec, and after pointing within 0.01
            // degrees once it uses TrackingDegreesPerSec. Example: at 90 degrees per second and a
            // 0.02 s frame, it rotates at most 1.8 degrees that frame. A speed of zero or less
            // snaps straight to the target.
            float speed = (mbLockedOn) ? TrackingDegreesPerSec : AimDegreesPerSec;
		    if (speed > 0f)
            {
                Vector3 aim = mTargetPosition - AimJoint.transform.position;
                Vector3 current = AimJoint.transform.forward;

                bool aimed = Vector3.Angle(aim, current) < 0.01f;
                if (!aimed)
                {
                    Quaternion from = AimJoint.transform.rotation;
                    Quaternion to = Quaternion.LookRotation(aim);
                    Quaternion next = Quaternion.RotateTowards(from, to, speed * Time.deltaTime);
                    AimJoint.transform.rotation = next;
                    isAiming = true;
                }
                else
                {
                    mbLockedOn = true;
                }
            }
            else
            {
                AimJoint.LookAt(mTargetPosition);
                mbLockedOn = true;
            }

            // Fires only after StartTracking has set mbFireAtTarget. Unless FireWhileTracking is
            // set, it also fires only on frames where no rotation was needed. IsFiring follows
            // this decision each frame, but Fire is called only when the gun reports CanFire.
            if (mbFireAtTarget && (isAiming == false || FireWhileTracking == true) && mGun)
            {
                mGun.IsFiring = true;
                if (mGun.CanFire)
                {
                    mGun.Fire(AimJoint.forward, 1f, 1f, null);
                }
            }
            else if (mGun)
            {
                mGun.IsFiring = false;
            }
        }
	}

	void UpdateState()
	{
        // Asleep and Tracking wait on mbActive, while Activating and Deactivating wait on their
        // timers. A turret that loses its target while Activating still reaches Tracking first,
        // then starts deactivating on the next frame.
        switch (CurrentState)
        {
		    case State.Asleep:
               if (mbActive == true)
                {
                    StartActivate();
                }
                break;

		    case State.Tracking:
                if (mbActive == false)
                {
                    StartDeactivate();
                }
                break;

		    case State.Activating:
			    if (mTime >= ActivationTime)
			    {
                    StartTracking();
                }
                break;

		    case State.Deactivating:
			    if (mTime >= DeactivationTime)
			    {
				    // From Asleep the turret reactivates as soon as mbActive is true again.
				    CurrentState = State.Asleep;
                    mTime = 0f;
			    }
                break;
        }
    }

	float mLastHadTargetTime = 0;

    void UpdateTarget()
    {
        // The Character lookup runs only when Senses reports a different target, not every frame.
        if (mSenses && mSenses.Target != mTarget)
        {
            if (mSenses.Target)
            {
                mTarget = mSenses.Target;
                mTargetCharacter = mTarget.GetComponent<Character>();
            }
            else
            {
                mTarget = null;
                mTargetCharacter = null;
            }
        }
        
		mbHasTarget = false;
		// A character with an aim transform is aimed at its aim point; any other target is aimed
		// at its transform position.
		if (mTargetCharacter && mTargetCharacter.AimTargetTransform)
        {
            mTargetPosition = mTargetCharacter.GetAimTarget(Vector3.zero);
		    mbHasTarget = true;
        }
		else
		{
            if (mTarget)
            {
                mTargetPosition = mTarget.transform.position;
                mbHasTarget = true;
            }
		}

		if (mbHasTarget)
		{
			mLastHadTargetTime = Time.time;
            if (this.Activation == TurretActivation.Automatic)
            {
                mbActive = true;
            }
		}
		else
		{
            // Losing the target drops lock-on, so the next target is first approached at
            // AimDegreesPerSec.
            mbLockedOn = false;
			// Example: with LostTargetTime 3 and a target last seen at time 10, the turret stays
			// active until Time.time passes 13.
			if (this.Activation == TurretActivation.Automatic
                    && Time.time - mLastHadTargetTime > LostTargetTime)
			{
				mbActive = false;
			}
		}
	}

	// state transitions

	void OnDeath(object sender, Health.DamageEventArgs args)
	{
        if (animation)
        {
			animation.Play(DestroyClip);
        }

        // Disabled makes Update return at once, so the turret stops turning and its state never
        // changes again.
        CurrentState = State.Disabled;
	}

	void StartActivate()
	{
		CurrentState = State.Activating;
       
        mbTrackTarget = true;
		mbLockedOn = false;

		mTime = 0f;

		if (mGun)
		{
			// Asks the gun to start reloading from AmmoStore as activation begins.
			mGun.StartReload(this.AmmoStore);
		}

		if (animation)
		{
			animation.Play(ActivateClip);
        }
	}

	void StartDeactivate()
	{
		CurrentState = State.Deactivating;

        mbTrackTarget = false;
		// Deactivation stops firing at once. With mbTrackTarget false, the aiming block in Update
		// is skipped.
		mbFireAtTarget = false;
		mTime = 0f;

		if (animation)
		{			
			animation.Play(DeactivateClip);
		}
	}

	void StartTracking()
	{	
		CurrentState = State.Tracking;

        mbTrackTarget = true;
		mbFireAtTarget = true;
        // Resetting the timer here keeps it measuring time spent in Tracking.
        mTime = 0f;
 	}
	
	protected List<FsmStateAction> mPmaActions = new List<FsmStateAction>();
	
	public void AddPmaAction(FsmStateAction action)
	{
		mPmaActions.Add(action);
	}
	
	public void RemovePmaAction(FsmStateAction action)
	{
		mPmaActions.Remove(action);
	}
}
