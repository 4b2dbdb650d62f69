using UnityEngine;

/// <summary>
/// Phases to enter, leave or remain in while crouching.
/// </summary>
public class PCCrouch : PlayerController.PlayerFSM.PlayerState
{
	public PCCrouch(PlayerController.PlayerFSM fsm, Character character, PlayerController controller)
		: base(fsm, character, controller) { }

	public Vent InteractionVent;
	private CSCrouch mCSCrouch;
	private Ladder mInteractionLadder;
    private CSLadder.Actions mLadderAction;

    // We're firing touches at tunnels to ensure we hit them, that, coupled with some weird
    // delay in CSCrouch means that we can't exit the tunnel straight away without it
    // coming back as still being occupied by a tunnel. This makes sure we spend a minimum
    // amount of time inside something named tunnel, and reset the anim to we don't
    // go mental.
    private bool mWasTunnel;
    private Vector3 mStartPosition;
    private float mStartTime;
	
	public override bool ShouldActivate()
	{
		if (mCSCrouch == null)
			mCSCrouch = mCharacter.State<CSCrouch>();
		
		return mCSCrouch.IsActive();
	}
	
	protected override void  Enter(FSM.FSMState PreviousState)
	{
		base.Enter (PreviousState);

        Analytics.HeatmapEvent("Crouch", mCharacter.transform.position);
        
        // Reset on every entry so ladder and tunnel tracking never carry over from an earlier
        // crouch.
        mInteractionLadder = null;
        // Track our position and time to ensure reasonable exit from crouch.
        mWasTunnel = false;
        mStartPosition = mCharacter.transform.position;
        mStartTime = Time.time;
        
        // Immediate switching.
        CanSwitchWeapon = true;
	}

	protected override void Exit(FSM.FSMState NewState)
	{
        Analytics.HeatmapEvent("Crouch", mCharacter.transform.position);
       
        // Reset interaction volume.
		InteractionVent = null;
	}

	public override void Update()
	{
        // Basement settings. Overrides for movement methods are lower down.
        base.Update();

        UpdateWeaponSelection();
        
        // Track whether we're already exiting for inputs further down.
        bool exiting = false;
        
        if (Configuration.IsEnabled(Configuration.Features.SwipeMovement))
        {
            // With AutoCrouch enabled, swiping up does not force an exit and is handled as a swipe
            // direction instead.
            if (!Configuration.IsEnabled(Configuration.Features.AutoCrouch)
                && mTouchInput.IsSwipeUp())
            {
                // force the exit
                mCSCrouch.RequestedPhase = CSCrouch.Phases.Exit;
                exiting = true;
            }
            else
            {
                // A swipe direction that leaves the crouch marks this frame as exiting.
                exiting = UpdateSwipeDirection();
                
                // If we're done we don't really need to worry about checking
                // horizontal rates.
                if (mSwipeMoveState == SwipeMoveStates.Stop)
                {
                    mCSCrouch.RequestedPhase = CSCrouch.Phases.Idle;
                }
                else
                {
                    switch(mSwipeMoveState)
                    {
                        case SwipeMoveStates.RunLeft:
                        case SwipeMoveStates.WalkLeft:
                            mCSCrouch.RequestedPhase = CSCrouch.Phases.Walk;
                            mCSCrouch.Direction = mCharacterAnim.MovementPlaneLeft;
                            break;
                        case SwipeMoveStates.WalkRight:
                        case SwipeMoveStates.RunRight:
                            mCSCrouch.RequestedPhase = CSCrouch.Phases.Walk;
                            mCSCrouch.Direction = mCharacterAnim.MovementPlaneRight;
                            break;
                    }
                }
            }
        }
        
        // Manage vent interaction.
        if (InteractionVent != null && mCSCrouch.IsActive())
        {
            if (mCSCrouch.CurrentPhase == CSCrouch.Phases.Idle
                || mCSCrouch.CurrentPhase == CSCrouch.Phases.Walk)
            {            
                if (!InteractionVent.IsOpen)
                {
                    // Stop moving if we have interacted.
                    mSwipeMoveState = SwipeMoveStates.Stop;
                    mController.InteractWith(InteractionVent);
                }
                // Cleared after one check, open or not, so an assigned vent is acted on once.
                // Outside Idle or Walk it stays set for later frames.
                InteractionVent = null;
            }
        }
        
        // Trigger interaction by ANY method if we're "done".
        bool wasInteractionTriggered = InputMap.IsButtonPressed(InputVirtualButtons.Interact);
        if (Configuration.IsEnabled(Configuration.Features.SwipeMovement))
        {
            // With swipe movement on, a horizontal swipe or a double tap also counts as Interact.
            wasInteractionTriggered |= mTouchInput.IsSwipeLeft() || mTouchInput.IsSwipeRight()
                || mTouchInput.IsDoubleTap(0);
        }
        
        // Manage vent interaction.
		if (wasInteractionTriggered
            && mCSCrouch.IsActive())
		{
			if (mCSCrouch.CurrentPhase == CSCrouch.Phases.Idle
				|| mCSCrouch.CurrentPhase == CSCrouch.Phases.Walk)
			{
				Vent vent = mCharacter.InteractionVolumes.GetActiveComponent<Interactable>() as Vent;
				if (vent != null && !vent.IsOpen)
				{
					if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.InteractVent))
					{
                        LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.InteractVent);
                        
                        Vector3 toVent = vent.transform.position - mCharacter.transform.position;
                        // Swiping only interacts when it points towards the side the vent is on. A
                        // double tap or the Interact button works from either side.
                        if ((toVent.x < 0 && mTouchInput.IsSwipeLeft())
                            || (toVent.x > 0 && mTouchInput.IsSwipeRight())
                            || mTouchInput.IsDoubleTap(0)
                            || InputMap.IsButtonPressed(InputVirtualButtons.Interact))
                        {
                            // Stop moving if we have interacted.
                            mSwipeMoveState = SwipeMoveStates.Stop;
                            mController.InteractWith(vent);
                        }
                        // This is set even when no interaction happened, so a successful Perform
                        // always skips the input-driven phase choice below.
                        exiting = true;
					}
				}
			}
		}
        
        // Input detection for ladder/manhole training.
        bool ladderDown = InputMap.IsButtonPressed(InputVirtualButtons.MoveDown);
        bool ladderUp = InputMap.IsButtonPressed(InputVirtualButtons.MoveUp);
        if (Configuration.IsEnabled(Configuration.Features.SwipeMovement))
        {
            ladderUp |= mTouchInput.IsSwipeUp();
            ladderDown |= mTouchInput.IsSwipeDown();
        }

		// Enter ladder/manhole (must be swiping down on ladder)
        Ladder activeLadder = mCharacter.InteractionVolumes.GetActiveComponent<Ladder>();
		if (activeLadder != null)
		{
            if ((activeLadder.IsAtTop(mCharacter) && ladderDown)
				|| (activeLadder.IsAtBottom(mCharacter) && ladderUp))
			{
				mCSCrouch.RequestedPhase = CSCrouch.Phases.Exit;
				mInteractionLadder = mCharacter.InteractionVolumes.GetActiveComponent<Ladder>();
                // If both directions are pressed, Down wins. The action is applied once crouch
                // becomes interruptible, further down.
                mLadderAction = ladderDown ? CSLadder.Actions.ClimbDown : CSLadder.Actions.ClimbUp;
                exiting = true;
			}
		}
        
        // Tunnel exit
        // Ensure we move far or spend enough time here.
        bool canStandUp = mCSCrouch.CanStandUp();
        // A tunnel counts as entered once the character has moved or waited a little while able to
        // stand, or has been unable to stand at all. Without this, Exit would be requested on the
        // first frame of crouching.
        if (!mWasTunnel && canStandUp)
        {
            Vector3 tunnelMoveDelta = mCharacter.transform.position - mStartPosition;
            float tunnelTime = Time.time - mStartTime;
            // The squared distance is compared, so 0.5 means a move of about 0.71 units. Either
            // that or more than one second in the crouch is enough.
            if (tunnelMoveDelta.sqrMagnitude > 0.5f || tunnelTime > 1.0f)
            {
                mWasTunnel = true;
            }
        }
        // Ensure we're allowed out of a tunnel.
        if (!canStandUp)
        {
            // Being blocked overhead marks the tunnel, so Exit is forced on the first frame
            // standing becomes possible again.
            mWasTunnel = true;
        }
        // Extra check, must be in a tunnel to exit, or WasTunnel will be true
        // shortly after entering.
        else if (mWasTunnel && canStandUp)
        {
            // Force animation playback if we're behind a vent so we free ourselves.
            mCSCrouch.RequestedPhase = CSCrouch.Phases.Exit;
            exiting = true;
        }
        
		// Check for tunnel exit control via input as well.
		if (!exiting && mCSCrouch.RequestedPhase != CSCrouch.Phases.Exit)
		{
			// This block only runs when nothing above has asked to leave. That way keyboard Idle
			// or Walk can never overwrite an Exit request made earlier in this frame.
			if (!Configuration.IsEnabled(Configuration.Features.AutoCrouch)
                && InputMap.IsButtonPressed(InputVirtualButtons.MoveUp))
			{
				mCSCrouch.RequestedPhase = CSCrouch.Phases.Exit;
			}
			else if (InputMap.IsButtonPressed(InputVirtualButtons.MoveDown) && mCharacter.InteractionVolumes.GetActiveComponent<Ladder> () != null)
			{
				mCSCrouch.RequestedPhase = CSCrouch.Phases.Exit;
				mInteractionLadder = mCharacter.InteractionVolumes.GetActiveComponent<Ladder>();
			}
			// Player is walking while crouched.
			else if (Mathf.Abs(InputMap.GetAxis(InputVirtualAxis.Horizontal)) > mController.CurrentAimAdjustSettings.AimKeyboardDeadZone)
			{
				mCSCrouch.RequestedPhase = CSCrouch.Phases.Walk;
				mCSCrouch.Direction = InputMap.GetAxis(InputVirtualAxis.Horizontal) > 0 ? mCharacterAnim.MovementPlaneRight : mCharacterAnim.MovementPlaneLeft;
			}
			else
			{
				mCSCrouch.RequestedPhase = CSCrouch.Phases.Idle;
			}
		}
        
        // Determine if the player is moving and the exit
        // phase has been reached to begin movement.
        if (mCSCrouch.IsActive() && mCSCrouch.IsInterruptible())
        {
            // Movement only takes over once the crouch can be interrupted, so the exit animation
            // is not cut short.
            if (mSwipeMoveState != SwipeMoveStates.Stop
                || Mathf.Abs(InputMap.GetAxis(InputVirtualAxis.Horizontal)) > mController.CurrentAimAdjustSettings.AimKeyboardDeadZone)
            {
                mCharacter.State<CSMovement>().Activate();
            }
        }

		// Determine if the player is climbing a ladder and react accordingly.
		if (mCSCrouch.IsActive()
            && mCSCrouch.IsInterruptible()
			&& mInteractionLadder != null)
		{
            // Stop moving so climbing ladder doesn't put us in a weird blend.
            mSwipeMoveState = SwipeMoveStates.Stop;
            
			mCharacter.State<CSLadder>().Activate(mInteractionLadder);
            // Applied after activation, using the direction stored when the ladder was chosen.
            mCharacter.State<CSLadder>().RequestedAction = mLadderAction;
		}
		
        // Check whether we fell off the edge.
		if (mCharacterAnim.IsFalling)
		{
            // Swipe movement is cleared so it does not resume after the fall.
            mSwipeMoveState = SwipeMoveStates.Stop;
			// The guard keeps a fall that is already running from being restarted every frame.
			if (!mCharacter.State<CSFall>().IsActive())
			{
				mCharacter.State<CSFall>().Activate();
			}
		}
		
        // Also reload.
        if (mController.IsReloadPressed()
				&& mWeaponSet.SelectedGun.CanReload(mCharacter.AmmoStore))
		{
			mCharacter.StartReload();
		}
	}
}
