/*
 * Moves a character in cover to the opposite side of its vestibule, or across to a target
 * vestibule given to Activate, while a switch clip plays. Update goes back to the CSVestibule
 * state if the phase is no longer switching, cuts the camera once after SwitchCoverCameraCut, then
 * handles input and the clip's end. A cancel reverses the clip and returns to CSVestibule when it
 * finishes. Otherwise SwitchSides hands over the vestibule, flips the facing and completes.
 */
using UnityEngine;

public class CSVestibule_Switch : CSVestibuleBase
{
    /// <summary>
    /// Set by Cancel. It blocks a second reversal, any later input and the camera cut.
    /// </summary>
    private bool		mCancelling			= false;

    /// <summary>
    /// Makes the camera cut happen at most once per entry.
    /// </summary>
    private bool		mSwitchedCamera		= false;

    //Optional vestibule in the case of switching between covers.
    private Vestibule	mTargetVestibule	= null;
    /// <summary>
    /// Always the side opposite the facing at entry.
    /// </summary>
    private Vestibule.Side	mTargetSide;
    

    public CSVestibule_Switch(Character.CharacterFSM fsm, Character Character, CSVestibuleBase.Config config, CSVestibuleBase.VestibuleStateData data)
        : base(fsm, Character, config)
    { 
        mData = data;
    }
    public override void OnDestroy()
    {
        base.OnDestroy();

        mTargetVestibule		= null;
        mData					= null;
    }

    #region PUBLIC Defs

    public void Activate(Vestibule target)
    {
        mTargetVestibule		= target;
        // Claims the target before activating, so it stays owned for the whole switch. Exit frees
        // the claim unless SwitchSides has made the target current.
        mTargetVestibule.Owner	= mCharacter;

        Activate();

        return;
    }

    #endregion

    #region CSVestibuleBase

    protected override void Enter(FSM.FSMState PreviousState)
    {
        CurrentPhase				= CSVestibuleBase.Phase.Inside_Switching;

        // Even with a target vestibule, this picks the side opposite the current facing.
        mTargetSide = mData.Facing == Vestibule.Side.Left ? Vestibule.Side.Right : Vestibule.Side.Left;

        // With zero blend the switch clip starts at once. Its state is kept so Cancel can reverse
        // it.
        mAnimationState = mCharacterAnim.Play(GetAnimName(), 0.0f);

        mCharacterAnim.StartWorldSync(mData.Facing == Vestibule.Side.Left ? VestibuleObject.FaceLeftSync : VestibuleObject.FaceRightSync, 0.0f);
        
        mCancelling			= false;
        mSwitchedCamera		= false;

        return;
    }

    protected override void Exit(FSM.FSMState NewState)
    {
        if(mTargetVestibule != null && mTargetVestibule != VestibuleObject)
        {
            mTargetVestibule.Owner = null;
        }

        mTargetVestibule		= null;

        return;
    }

    public override void Update()
    {
        if(CurrentPhase != CSVestibuleBase.Phase.Inside_Switching)
        {
            State<CSVestibule>().Activate();

            return;
        }

        UpdateCamera();

        //Input specific overrides
        if(UpdateInputs())		return;
        if(UpdateAnimation())	return;
    }

    private void Cancel()
    {
        if(!mCancelling)
        {
            // Negating the speed plays the clip backwards from its current point.
            mAnimationState.speed	= -mAnimationState.speed;
            mCancelling				= true;
        }
        
        return;
    }

    private bool UpdateInputs()
    {
        // A cancel is taken once CoverSwitchCancel has elapsed and plays the clip back to the start.
        if(!mCancelling && TimeActive >= mConfig.CoverSwitchCancel && RequestedAction == CSVestibuleBase.Action.CancelSwitch)
        {
            Cancel();
            return true;
        }

        // Other input is read only after both CoverSwitchCancel and CoverSwitchInterrupt have
        // elapsed, and never while cancelling. Exit and dive moves finish the switch without
        // re-syncing. Exit finishes it with a sync to the new side; a CancelSwitch is taken above.
        if(   !mCancelling 
        && TimeActive >= mConfig.CoverSwitchCancel
        && TimeActive > mConfig.CoverSwitchInterrupt)
        { 
            switch(RequestedAction)
            {
            case CSVestibuleBase.Action.ExitLeft:
            case CSVestibuleBase.Action.ExitRight:
            case CSVestibuleBase.Action.DiveLeft:
            case CSVestibuleBase.Action.DiveRight:
                {
                    // No re-sync is done here, so the next state starts from where the character
                    // stands.
                    SwitchSides(false);
                    return true;
                }
            case CSVestibuleBase.Action.Exit:
            case CSVestibuleBase.Action.CancelSwitch:
                {
                    SwitchSides(true);
                    return true;
                }
			}
        }

        return false;
    }
    
    private void UpdateCamera()
    {
        if(!mSwitchedCamera)
        { 
            // A cancel made before the cut time keeps the old camera.
            if(!mCancelling && TimeActive > mConfig.SwitchCoverCameraCut)
            {
                // The camera is pushed on the target vestibule when there is one.
                Vestibule CurrentVestibule = mTargetVestibule != null ? mTargetVestibule : VestibuleObject;

                PushCamera(mTargetSide, CurrentVestibule);

                mSwitchedCamera = true;
            }
        }

        return;
    }

    private bool UpdateAnimation()
    {
        if(mCharacterAnim.IsFinished())
        { 
            if(mCancelling)
            { 
                // A cancelled run returns to CSVestibule without changing sides.
                State<CSVestibule>().Activate();
                return true;
            }
            else
            {
                SwitchSides(true);
                return true;
            }
        }

        return false;
    }

    private void SwitchSides(bool bSync)
    {
        if(mTargetVestibule)
        { 
            // Releases the old vestibule. After this, Exit sees the target as current and keeps
            // its ownership.
            VestibuleObject.Owner = null;
            VestibuleObject = mTargetVestibule;
        }

        mData.Facing = mTargetSide;

        if(bSync)
        {
            mCharacterAnim.StartWorldSync(mTargetSide == Vestibule.Side.Left ? VestibuleObject.FaceLeftSync : VestibuleObject.FaceRightSync, 0.0f);
        }

        ResetPlayerAim();
        SetComplete();
    }

    #endregion
}
