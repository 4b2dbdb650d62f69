/*
 * Moves the character back onto its movement plane with root motion, aiming at the nearest point
 * on the plane. It completes once the character faces the target rotation while on the plane's
 * negative side. Player input can switch it to an Override phase that angles the run 60 degrees
 * left or right of the return heading. Enter saves the motion mode and Exit restores it. Update
 * plays the movement clip and rotates each frame, and marks the state interruptible once it is
 * near the plane.
 */
using System;
using static Character;
using static FSM;
using UnityEngine;

// This is for the lunge-back that happens whenever the player exits from a
// charm or search while mid-slide. The player is warped quickly back to the
// wall. It is interruptible out of if the player starts sliding back again
// while the bounce-off is happening.

public class CSReturn : CharacterFSM.CharState
{
	#region Nested classes

	[Serializable]
	public class Config
	{
		public float MinDistance = 0.2f;
		public float WalkDistance = 1.0f;
		public float InterruptibleDistance = 0.5f;
		public float OverrideAngle = 60;
	}

	public enum Phase
	{
		Return,
		Override,
	}

	public enum MoveTypes
	{
		Walk,
		Run,
	}

	#endregion

	private CSReturn.Config mConfig;
	private Vector3 mTargetPosition;
	private Quaternion mTargetRotation;
	private RootMotionMode mSavedMotionMode;

	private CSReturn.Phase mPhase;
	/// <summary>
	/// Both move types map to the same clip, so MoveType only selects the table entry.
	/// </summary>
	private string[] mMovementAnimations = new string[]
	{
		"run_relaxed",	// MoveTypes.Walk
		"run_relaxed",	// MoveTypes.Run
	};

    public CSReturn(CharacterFSM fsm, Character Character, Config config) : base(fsm, Character)
    {
        mConfig = config;
    }

    public CSReturn.Phase CurrentPhase
    {
        get { return mPhase; }
    }

    public CSReturn.Phase RequestedPhase { get; set; }

    private Quaternion mMovementRotation;
    public float LastExitTime { get; private set; }

    public CSReturn.MoveTypes MoveType { get; set; }
    public Vector3 Direction { get; set; }

    /// <summary>
    /// Swipe states not listed here leave the requested phase, move type and direction as they
    /// were.
    /// </summary>
    public void SetOverrideFromPlayerMovement(SwipeMoveStates swipeState)
    {
        switch (swipeState)
        {
            case SwipeMoveStates.Stop:
                RequestedPhase = CSReturn.Phase.Return;
                break;
            case SwipeMoveStates.RunLeft:
                RequestedPhase = CSReturn.Phase.Override;
                MoveType = CSReturn.MoveTypes.Run;
                Direction = mCharacterAnim.MovementPlaneLeft;
                break;
            case SwipeMoveStates.WalkLeft:
                RequestedPhase = CSReturn.Phase.Override;
                MoveType = CSReturn.MoveTypes.Walk;
                Direction = mCharacterAnim.MovementPlaneLeft;
                break;
            case SwipeMoveStates.RunRight:
                RequestedPhase = CSReturn.Phase.Override;
                MoveType = CSReturn.MoveTypes.Run;
                Direction = mCharacterAnim.MovementPlaneRight;
                break;
            case SwipeMoveStates.WalkRight:
                RequestedPhase = CSReturn.Phase.Override;
                MoveType = CSReturn.MoveTypes.Walk;
                Direction = mCharacterAnim.MovementPlaneRight;
                break;
        }
    }

    /// <summary>
    /// Controller Type Overload
    /// </summary>    
    public void SetOverrideFromPlayerMovement(float horizontalInput)
    {
        // A dead zone of 0.1 applies: an input of 0.05 requests Return, while -0.4 requests an
        // Override run to the left; this analog path never picks Walk.
        if (Mathf.Abs(horizontalInput) <= 0.1f)
        {
            RequestedPhase = CSReturn.Phase.Return;
        }
        else
        {
            // NOTE: Enable just Right/Left, to match original swipe controls.
            if (horizontalInput > 0)
            {
                RequestedPhase = CSReturn.Phase.Override;
                MoveType = CSReturn.MoveTypes.Run;
                Direction = mCharacterAnim.MovementPlaneRight;
            }            
            else
            {
                RequestedPhase = CSReturn.Phase.Override;
                MoveType = CSReturn.MoveTypes.Run;
                Direction = mCharacterAnim.MovementPlaneLeft;
            }
        }
    }

	protected override void Enter(FSMState PreviousState)
	{
		OverrideSnapToMovementPlane(false);

		mSavedMotionMode = mCharacterAnim.Mode;
		mCharacterAnim.Mode = RootMotionMode.MovementZ;

		mTargetPosition = mCharacterAnim.GetNearestPointOnMovementPlane(mCharacter.transform.position);
		Vector3 delta = mTargetPosition - mCharacter.transform.position;
		
		MoveType = MoveTypes.Walk;
		
		// Distances are compared squared. With the defaults, a gap of 0.5 gives 0.25, which is
		// above 0.04 so it moves and below 1.0 so it walks; a gap of 1.5 gives 2.25 and runs.
		float d = delta.sqrMagnitude;
		
		if (d < mConfig.MinDistance * mConfig.MinDistance)
		{
			// Already within MinDistance of the plane, the state completes without playing
			// anything.
			SetComplete();
		}
		else
		{
			if (d > mConfig.WalkDistance * mConfig.WalkDistance)
			{
				MoveType = MoveTypes.Run;
			}
			
			PlayMovementAnimation();

			mMovementRotation = Quaternion.LookRotation(delta);
			mPhase = Phase.Return;
            RequestedPhase = mPhase;
		}
	}

	public override void Update()
	{

        // A Return request only re-aims the rotation at the reverse of the plane normal and leaves
        // mPhase unchanged, while an Override request switches the phase.
        if (this.RequestedPhase != mPhase)
        {
            switch (this.RequestedPhase)
            {
                case Phase.Return:
                    mMovementRotation = Quaternion.LookRotation(-mCharacterAnim.MovementPlane.normal);
                    break;

                case Phase.Override:
                    mPhase = this.RequestedPhase;
                    break;
            }
        }

        switch (mPhase)
        {
            case Phase.Return:
                break;

            case Phase.Override:
                // A Direction on the plane's right side turns the heading -60 degrees about world
                // up; otherwise it turns +60.
                if (Vector3.Dot(this.Direction, mCharacterAnim.MovementPlaneRight) > 0.0f)
                {
                    mMovementRotation = Quaternion.AngleAxis(-60.0f, Vector3.up) * Quaternion.LookRotation(-mCharacterAnim.MovementPlane.normal);
                }
                else
                {
                    mMovementRotation = Quaternion.AngleAxis(60.0f, Vector3.up) * Quaternion.LookRotation(-mCharacterAnim.MovementPlane.normal);
                }
                break;
        }

        PlayMovementAnimation();
        mCharacterAnim.RotateTowards(mMovementRotation);

		// Determine when it's safe to end

		float distanceFromPlane = mCharacterAnim.MovementPlane.GetDistanceToPoint(mCharacter.transform.position);

		// GetDistanceToPoint is signed, so completion needs the character on the plane's negative
		// side. Negative distances are also below InterruptibleDistance, so any point behind the
		// plane that is not yet facing the rotation is marked interruptible.
		if (mCharacterAnim.IsFacingRotation(mMovementRotation) &&
		    distanceFromPlane < 0.0f)
		{
			SetComplete();
		}
		else if (distanceFromPlane < mConfig.InterruptibleDistance)
		{
			SetInterruptible();
		}
		
		// Gravity is switched back on once the state has been active for more than 3 seconds, if
		// it was left disabled.
		if (!mCharacterAnim.GravityEnable && TimeActive > 3.0f)
		{
			mCharacterAnim.GravityEnable = true;
		}
	}

	protected override void Exit(FSMState NewState)
	{
		this.ResetSnapToMovementPlane();
		mCharacterAnim.Mode = mSavedMotionMode;

        // Recorded so that LastExitTime reports when this state last ended.
        LastExitTime = Time.time;
	}

	private void PlayMovementAnimation()
	{
		// This is called every frame from Update, so the clip is only started when it is not
		// already playing, which avoids restarting it; its speed is forced back to 1 on each call.
		if (!mCharacterAnim.IsPlaying(mMovementAnimations[(int)MoveType]))
		{
			mCharacterAnim.Play(mMovementAnimations[(int)MoveType]);
		}
		mAnimation[mMovementAnimations[(int)MoveType]].speed = 1.0f;
	}
}
