/*
 * Turns each frame's swipe or keyboard/pad input into activations of the character's states, such
 * as idle, movement, dive, jump, crouch, hide, ladder, cover, stairway, aim and ledge grab. Update
 * runs the swipe handler first when that feature is enabled, and falls back to the keyboard
 * handlers only if the swipe handler reported nothing; reload, aiming and interactables are
 * updated afterwards either way. Most actions must first be accepted by
 * PlayerActionManager.Perform and are reported to LevelGoalPlayerAction before the matching state
 * is activated. Character state references are cached in Enter, so Update relies on Enter having
 * run first. Swipe timing, idle time, ledge timing and a queued cover entry persist between frames
 * in fields.
 */
using UnityEngine;

/// <summary>
/// Default behaviour for the player character: The vestibule will control as 
/// many details as possible.
/// </summary>
public class PCDefault : PlayerController.PlayerFSM.PlayerState
{
    /// <summary>
    /// How long does the ledge control become unavailable after detecting a
    /// ledge, assuming the player didn't grab it.
    /// </summary>
    public const float LedgeIgnoreTime = 2.0f;

    /// <summary>
    /// Configuration for the state in here.
    /// </summary>
    [System.Serializable]
    public class Config
    {
        /// <summary>
        /// Seconds within which a second swipe in the same direction counts as a double swipe and
        /// starts a dive; with 0.2, swipes at 10.00 and 10.15 dive, while swipes at 10.00 and 10.25
        /// do not.
        /// </summary>
        public float DoubleSwipeDiveTime = 0.2f;
        /// <summary>
        /// A negative value switches idle auto-reload off, because UpdateReload also requires this
        /// value to be zero or more.
        /// </summary>
        public float IdleReloadTime = 3.0f;	//The amount of time needed to idle to automatically reload

        /// <summary>
        /// Compared with the absolute horizontal axis: with 0.8, an input of 0.5 walks and 0.9
        /// runs, and an input of exactly 0.8 still walks.
        /// </summary>
        public float JoystickWalkThreshold = 0.8f;      //The analog threshold to distinguish walking from running
        /// <summary>
        /// Inputs whose absolute value is at or below this start no movement and set no jump or
        /// dive direction; with 0.2, an axis value of 0.15 counts as centred.
        /// </summary>
        public float JoystickDeadZone = 0.2f;           //The analog threshold to allow movement
    }

    /// <summary>
    /// Tuning passed in by the constructor and read by the input handlers below; it is not replaced
    /// after construction.
    /// </summary>
    private Config mConfig;

    /// <summary>
    /// Character state lookups cached in Enter; every update path uses these fields, so they stay
    /// null until the first Enter.
    /// </summary>
    private CSIdle mCSIdle;
    private CSMovement mCSMovement;
    private CSDive mCSDive;
    private CSHide mCSHide;
    private CSLand mCSLand;
    private CSCrouch mCSCrouch;

    /// <summary>
    /// Cleared at the start of each Update and set only when the swipe handler reports handled
    /// input, which suppresses the keyboard handler for that frame.
    /// </summary>
    private bool mIsSwipeInput;
    /// <summary>
    /// Time of the last single swipe in each direction, with zero meaning none is pending. A swipe
    /// in one direction zeroes the other direction, and a stop zeroes both, so only repeated swipes
    /// in the same direction within DoubleSwipeDiveTime count.
    /// </summary>
    private float mLastSwipeLeft;
    private float mLastSwipeRight;
    private bool mQueuedEnterCover;		//Whether the player queued entering cover

    /// <summary>
    /// Reset to the current time on every reload update while idle is not active, so the difference
    /// from Time.time measures only unbroken idling.
    /// </summary>
    private float mIdleStartTime;		//The time when we entered the idle state
    /// <summary>
    /// Starts at zero, so the first swipe ledge check can fire once game time passes
    /// LedgeIgnoreTime.
    /// </summary>
    private float mLedgeDetectedAt;		//The time when the ledge was detected

    /// <summary>
    /// Only stores the configuration; the character states are resolved later, in Enter.
    /// </summary>
    public PCDefault(PlayerController.PlayerFSM fsm, Character character, PlayerController controller, Config config)
        : base(fsm, character, controller)
    {
        mConfig = config;
    }

    /// <summary>
    /// Returns the config of this component.
    /// </summary>
    public Config ConfigGet
    {
        get { return mConfig; }
    }

    /// <summary>
    /// Returns whether the state should be activated or not.
    /// </summary>
    /// <returns></returns>
    public override bool ShouldActivate()
    {
        // Always true, so this state never refuses activation on its own.
        return true;
    }

    /// <summary>
    /// Each lookup runs only while its field is still null, so re-entering the state reuses the
    /// references from the first entry.
    /// </summary>
    protected override void Enter(FSM.FSMState PreviousState)
    {
        if (mCSIdle == null) mCSIdle = mCharacter.State<CSIdle>();
        if (mCSMovement == null) mCSMovement = mCharacter.State<CSMovement>();
        if (mCSDive == null) mCSDive = mCharacter.State<CSDive>();
        if (mCSHide == null) mCSHide = mCharacter.State<CSHide>();
        if (mCSLand == null) mCSLand = mCharacter.State<CSLand>();
        if (mCSCrouch == null) mCSCrouch = mCharacter.State<CSCrouch>();
        // Weapon switching stays blocked on entry; only the keyboard path sets it back to true,
        // and only once the character is neither diving nor crouching.
        CanSwitchWeapon = false;
    }

    public override void Update()
    {
        base.Update();

        //The swipes will bounce the state back and forth, because the swipe is being
        //continously being detected during the whole period of time where it is moving
        //or being held.
        mIsSwipeInput = false;

        // While the hit reaction cannot be interrupted, the rest of Update is skipped: no input is
        // read, and reload, aiming and interactables are not updated for that frame.
        if (mCharacter.State<CSHitReaction>().IsInterruptible() == false)
        {
            return;
        }

        //See if we should allow swipe controls
        if (Configuration.IsEnabled(Configuration.Features.SwipeMovement) && UpdateSwipeMovement())
        {
            // A true result means the swipe handler acted this frame, so the keyboard handler
            // below is skipped.
            mIsSwipeInput = true;
        }

        //Otherwise grab the keyboard input
        if (!mIsSwipeInput)
        {
            // Also reached when swipe movement is enabled but the swipe handler returned false, so
            // the two paths can drive the character in different frames.
            UpdateKeyboard();
        }

        // Reload and aiming run after whichever input path ran, so they see the states that input
        // just activated.
        UpdateReload();
        UpdateAiming();

        // Called last, after this frame's input has already changed the character's states.
        mCharacter.UpdateInteractables();
    }

    protected override void Exit(FSM.FSMState NewState)
    {
        CanSwitchWeapon = false; //We always need to switch back to swipe movement first
    }

    #region Keyboard
    /// <summary>
    /// Starts climbing when a ladder volume is active, no aim is requested, and the input points
    /// along the ladder: down while at its top, or up while at its bottom. UpdateKeyboard calls
    /// this only while idle or moving.
    /// </summary>
    private void UpdateKeyboard_Ladder()
    {
        CSLadder CSLadder = mCharacter.State<CSLadder>();
        PCLadder PCLadder = State<PCLadder>();

        Ladder ActiveLadder = mCharacter.InteractionVolumes.GetActiveComponent<Ladder>();

        //If the character is not requesting aim
        if (ActiveLadder != null && !mCharacterAim.AimRequested)
        {
            //And if we're near a ladder
            if ((PCLadder.IsInputLadderDown() && ActiveLadder.IsAtTop(mCharacter)) || (PCLadder.IsInputLadderUp() && ActiveLadder.IsAtBottom(mCharacter)))
            {
                //Try to perform
                if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Ladder))
                {
                    mSwipeMoveState = SwipeMoveStates.Stop; //Prevents the animations from queueing up

                    LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Ladder);

                    CSLadder.Activate(ActiveLadder);
                }
            }
        }
    }

    /// <summary>
    /// Chooses walk, run, stop or fall from the horizontal axis. Movement needs the axis past the
    /// dead zone, no wall in the input direction and, when walking, no ledge ahead; running skips
    /// the ledge test. Starting or changing movement goes through PlayerActionManager.Perform, and
    /// a refused Run while already moving falls back to walking.
    /// </summary>
    private void UpdateKeyboard_Movement(float horizontal)
    {
        // Mathf.Sign returns 1 for zero, so a centred stick is treated as pointing right for the
        // wall and ledge tests; those results only matter once the dead zone check passes.
        float Sign = Mathf.Sign(horizontal);

        bool HasMovement = false;

        //If the character is falling - always activate the fall action
        if (mCharacterAnim.IsFalling)
        {
            // The fall state is activated once and then left running; while falling, HasMovement
            // stays false, so the stop branch below can still request Stop if movement is active.
            if (!mCharacter.State<CSFall>().IsActive())
            {
                mCharacter.State<CSFall>().Activate();
            }
        }
        else
        {
            //Check if we have properly initiated movement
            bool IsHorizontalMovement = Mathf.Abs(horizontal) > mConfig.JoystickDeadZone;

            //Determine run or walk
            bool IsWalk = Mathf.Abs(horizontal) <= mConfig.JoystickWalkThreshold;

            //Check if the character is hitting a wall
            bool IsHittingWall = mCharacterAnim.IsHittingWall && (Sign == mCharacterAnim.HittingWallDirection);

            bool IsAtLedge = false;
            // Only walking checks for a ledge: with default thresholds, an input of 0.5 is blocked
            // by a ledge ahead, while 0.9 runs regardless.
            if (IsWalk && mController.IsAtLedge(Sign)) IsAtLedge = true;

            //Check if the last move was in the same direction
            if (IsHorizontalMovement && !IsHittingWall && !IsAtLedge)
            {
                HasMovement = true;

                bool DidSwitchMovementType = false;

                //If we are already in the move state - change the move type
                if (mCSMovement.IsActive())
                {
                    // Already moving: upgrading to a run needs the Run action, while walking needs
                    // no new action, so a switch from run to walk only changes MoveType and
                    // reports no Walk goal.
                    if (!IsWalk && mCSMovement.MoveType != CSMovement.MoveTypes.Run)
                    {
                        if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Run))
                        {
                            DidSwitchMovementType = true;
                        }
                        else
                        {
                            // The refused run is downgraded, so the code below keeps the character
                            // walking rather than setting a run type.
                            IsWalk = true;
                        }
                    }
                }
                else //Otherwise try to start the action
                {
                    // Not moving yet: the Walk or Run action must be accepted before the movement
                    // state is activated.
                    bool ActionStarted = false;

                    if (IsWalk)
                    {
                        ActionStarted = PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Walk);
                    }
                    else
                    {
                        ActionStarted = PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Run);
                    }

                    if (ActionStarted)
                    {
                        mCSMovement.Activate();

                        DidSwitchMovementType = true;
                    }
                    else
                    {
                        // A refused start leaves HasMovement false; because this branch only runs
                        // while movement is inactive, the stop check below then does nothing.
                        HasMovement = false;
                    }
                }

                // The level goal hears about Walk or Run only when movement started or was
                // upgraded this frame, while MoveType is written on every moving frame.
                if (IsWalk)
                {
                    if (DidSwitchMovementType)
                    {
                        LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Walk);
                    }

                    mCSMovement.MoveType = CSMovement.MoveTypes.Walk;
                }
                else
                {
                    if (DidSwitchMovementType)
                    {
                        LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Run);
                    }

                    mCSMovement.MoveType = CSMovement.MoveTypes.Run;
                }

                //Setup the movement direction
                if (horizontal > 0.0f)
                {
                    mCSMovement.Direction = mCharacterAnim.MovementPlaneRight;
                }
                else
                {
                    mCSMovement.Direction = -mCharacterAnim.MovementPlaneRight;
                }
            }
        }

        //If the character does not have movement  
        if (!HasMovement)
        {
            // A turning movement state is left alone; otherwise Stop must be accepted before idle
            // takes over.
            if (mCSMovement.IsActive() && !mCSMovement.IsTurning)
            {
                if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Stop))
                {
                    LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Stop);

                    mCSIdle.Activate();
                }
            }
        }
    }

    /// <summary>
    /// Updates the diving action from keyboard/play station input.
    /// </summary>
    private bool UpdateKeyboard_Dive(float horizontal)
    {
        // Returns true only when a dive was started. The Dive action is asked for first; the
        // direction then comes from the Dive button plus the stick past the dead zone, or else
        // from a held DiveLeft or DiveRight button, checked in that order.
        bool Result = false;

        if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
        {
            Vector3 DiveDirection = Vector3.zero;

            //Check if we are diving on purpose or by accident
            if (InputMap.IsButtonPressed(InputVirtualButtons.Dive))
            {
                // With a dead zone of 0.2, a Dive press with the stick at 0.5 dives along the
                // movement plane right, at -0.5 along its left, and at 0.1 starts nothing.
                if (horizontal > mConfig.JoystickDeadZone)
                {
                    Result = true;
                    DiveDirection = mCharacterAnim.MovementPlaneRight;
                }
                else if (horizontal < -mConfig.JoystickDeadZone)
                {
                    Result = true;
                    DiveDirection = mCharacterAnim.MovementPlaneLeft;
                }
            }
            else if (InputMap.IsButtonDown(InputVirtualButtons.DiveLeft))
            {
                Result = true;
                DiveDirection = mCharacterAnim.MovementPlaneLeft;
            }
            else if (InputMap.IsButtonDown(InputVirtualButtons.DiveRight))
            {
                Result = true;
                DiveDirection = mCharacterAnim.MovementPlaneRight;
            }

            //Handle running dives from movement
            if (Result)
            {                
                mCharacter.State<CSDive>().Activate(DiveDirection);
            }
        }

        return Result;
    }

    private void UpdateKeyboard_Jump(float horizontal)
    {
        // A jump needs both the button press and an accepted Jump action; the level goal is
        // reported before the jump state starts.
        if (InputMap.IsButtonPressed(InputVirtualButtons.Jump) && PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Jump))
        {
            // By default this is a vertical jump along the current facing; a stick past the dead
            // zone makes it a forward jump toward world right or left, depending on the sign.
            CSJump.JumpTypes MoveType = CSJump.JumpTypes.Vertical;
            Vector3 Direction = mCharacter.transform.forward;

            if (Mathf.Abs(horizontal) > mConfig.JoystickDeadZone)
            {
                MoveType = CSJump.JumpTypes.Forward;
                Direction = horizontal > 0.0f ? Vector3.right : Vector3.left;
            }

            LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Jump);

            mCharacter.State<CSJump>().Activate(MoveType, Direction);
        }
    }

    private void UpdateKeyboard_Crouch()
    {
        // With AutoCrouch on, crouching is decided by UpdateAutoCrouch from nearby vents;
        // otherwise MoveDown starts a crouch when none is active and the Crouch action is
        // accepted.
        if (Configuration.IsEnabled(Configuration.Features.AutoCrouch))
        {
            UpdateAutoCrouch();
        }
        else if (!mCSCrouch.IsActive())  //otherwise only allow crouch manually
        {
            if (InputMap.IsButtonPressed(InputVirtualButtons.MoveDown) && PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Crouch))
            {
                LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Crouch);

                mCSCrouch.Activate();
            }
        }
    }

    private void UpdateKeyboard_Hiding(float horizontal)
    {
        // Hiding is entered only from idle, inside a hide area, with the stick inside the dead
        // zone.
        if (mCSIdle.IsActive() && mCharacter.InHideArea && Mathf.Abs(horizontal) < mConfig.JoystickDeadZone)
        {
            mCSHide.Activate();
        }

        if (mCSHide.IsActive())
        {
            // Hiding ends once the stick passes 0.1, which is below the default dead zone of 0.2,
            // or once the character leaves the hide area; startExiting is called on every such
            // frame while hiding stays active.
            if (Mathf.Abs(horizontal) > 0.1f || !mCharacter.InHideArea)
            {
                mCSHide.startExiting();
            }
        }
    }

    private void UpdateKeyboard_HandToHand()
    {
        //Check if we're in any valid hand to hand state
        HandToHand.Move Move = mHandToHand.SelectMove();

        // When SelectMove gives null, no hand to hand input is checked at all.
        if (Move != null)
        {
            // Moves flagged StartAutomatically begin without the HandToHand button.
            if (Move.StartAutomatically || InputMap.IsButtonDown(InputVirtualButtons.HandToHand))
            {
                // The stealth flag is written before Perform is asked, whether or not the move
                // then starts.
                mController.TUTORIALHACK_CurrentStealthKillPerformIsStealthy = HandToHand.MoveTypeIsStealth(Move.Type);

                //Try to start hand to hand action
                if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.StealthKill))
                {
                    LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.StealthKill);

                    mHandToHand.StartMove(Move);

                    mIsDisableCurrentAim = true; //Only apply to the current aim
                }
            }
        }
    }

    /// <summary>
    /// Handles interacting with vestibules through keyboard/playstation.
    /// </summary>
    private void UpdateKeyboard_Interactions(bool wasCrouch, bool enteringDive)
    {
        // Runs only when EnterCover or Interact is used, Aim is not held, and the character was
        // not crouching at the start of this frame's keyboard update. Cover needs EnterCover held;
        // stairways and interactables need Interact. A vent becomes a crouch through the Crouch
        // action, with the vent handed to PCCrouch first. The vestibule player state is fetched
        // even when no button is used, so that its block can be cleared.
        PCVestibule PCVestibule = State<PCVestibule>();
        CSVestibule CSVestibule = mCharacter.State<CSVestibule>();
        CSStairway CSStairway = mCharacter.State<CSStairway>();

        bool IsDive = mCSDive.IsActive();
        bool IsInteractButton = InputMap.IsButtonPressed(InputVirtualButtons.EnterCover);
        bool IsInteractButtonDown = InputMap.IsButtonDown(InputVirtualButtons.EnterCover);

        // EnterCover counts as used whether it was just pressed or is held.
        bool IsEnterCover = IsInteractButtonDown || IsInteractButton;

        //Cancel blocking on PC Vestibule, if we are not in the process of
        //doing an interact action
        if (!IsEnterCover)
        {
            PCVestibule.ClearDisallowedVestibule();
        }

        if (IsEnterCover || InputMap.IsButtonPressed(InputVirtualButtons.Interact))
        {
            if (!InputMap.IsButtonDown(InputVirtualButtons.Aim))
            {
                // wasCrouch is the crouch state captured before this frame's crouch handler ran,
                // so a crouch started in this same frame does not block interaction.
                if (!wasCrouch)
                {
                    bool IsInTopState = mCharacter.TopState == mCSIdle;
                    // Idle-or-moving means the character is interruptible, has idle as its top
                    // state, or has movement active.
                    bool IsIdleMoveState = mCharacter.IsInterruptible || IsInTopState || mCSMovement.IsActive();
                    // A dive counts only while EnterCover is held.
                    bool IsDiveInGoodPosition = IsDive && IsInteractButtonDown;

                    if (IsIdleMoveState || IsDiveInGoodPosition)
                    {
                        // True only for a dive that is not also idle or moving; such a dive may
                        // enter cover but not stairways or interactables.
                        bool DiveIsGood = !IsIdleMoveState && IsDiveInGoodPosition;
                        Vestibule Vestibule = mCharacter.InteractionVolumes.GetActiveComponent<Vestibule>();
                        Stairway Stairway = mCharacter.InteractionVolumes.GetActiveComponent<Stairway>();
                        Interactable Interactable = mCharacter.InteractionVolumes.GetActiveComponent<Interactable>();

                        bool WasDiveInteract = false;

                        //Cover interaction
                        if (Vestibule != null)
                        {
                            // During a dive the test measures from where the dive began, not from
                            // the current position.
                            Vector3 Position = IsDive ? mCSDive.DiveStartPosition : mCharacter.transform.position;
                            Vector3 Direction = mCharacter.transform.forward;

                            Transform SyncPoint = Vestibule.PickSyncPoint(mCharacter);
                            Vector3 TestPosition = SyncPoint.position + Direction * 1.0f;

                            Vector3 Diff = TestPosition - Position;

                            // True when a point one unit past the sync point, along the facing,
                            // lies ahead of the test position. Example: facing +X, sync point at
                            // x=4, position at x=2 gives the point x=5 and a difference of 3, so
                            // true; from x=6 the difference is -1, so false.
                            WasDiveInteract = Vector3.Dot(Diff, Direction) > 0.0f;
                        }

                        // Cover entry needs an enterable vestibule, EnterCover held, and either
                        // that in-front test or idle as the top state.
                        if (Vestibule != null && PCVestibule.CanEnter(Vestibule) && IsInteractButtonDown && (WasDiveInteract || IsInTopState))
                        {
                            if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.InteractCover))
                            {
                                mSwipeMoveState = SwipeMoveStates.Stop; //Prevents the animations queueing up

                                LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.InteractCover);

                                CSVestibule.Activate(Vestibule);
                            }
                        }
                        else if (!DiveIsGood && Stairway != null && InputMap.IsButtonPressed(InputVirtualButtons.Interact))
                        {
                            // Stairway activation is not passed through PlayerActionManager and
                            // reports no level goal.
                            mSwipeMoveState = SwipeMoveStates.Stop;
                            CSStairway.Activate(Stairway);
                        }
                        else if (!DiveIsGood && Interactable != null && InputMap.IsButtonPressed(InputVirtualButtons.Interact))
                        {
                            mSwipeMoveState = SwipeMoveStates.Stop;

                            // A vent goes through the Crouch action instead of InteractWith;
                            // PCCrouch receives the vent before the crouch state starts.
                            if (Interactable is Vent)
                            {
                                if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Crouch))
                                {
                                    LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Crouch);

                                    State<PCCrouch>().InteractionVent = Interactable as Vent;
                                    mCSCrouch.Activate();
                                }
                            }
                            else if (PlayerActionManager.Perform(mController, Interactable))
                            {
                                LevelGoalPlayerAction.InteractStarted(mController, Interactable);
                                mController.InteractWith(Interactable);
                            }
                        }
                    }
                }
            }
        }
    }

    private void UpdateKeyboard_Aiming()
    {
        // Aim is read as a held button: holding it starts standing aim once, and releasing it
        // requests the exit.
        bool IsAiming = InputMap.IsButtonDown(InputVirtualButtons.Aim);
        
        if (IsAiming)
        {
            // mIsDisableCurrentAim also blocks aim started from this path.
            if (!mIsDisableCurrentAim && !mCharacter.State<CSStandAim>().IsActive())
            {
                if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Aim))
                {
                    LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Aim);

                    mCharacter.State<CSStandAim>().Activate();

                    //Check if the character is aiming in a direction
                    bool FacingRight = mCharacterAnim.IsFacingRight;

                    // A held MoveRight or MoveLeft overrides the current facing at the moment
                    // aiming starts; with neither held, the current facing is kept.
                    if (InputMap.IsButtonDown(InputVirtualButtons.MoveRight))
                    {
                        FacingRight = true;
                    }
                    else if (InputMap.IsButtonDown(InputVirtualButtons.MoveLeft))
                    {
                        FacingRight = false;
                    }

                    mCharacter.State<CSStandAim>().FacingDirection = FacingRight ? mCharacterAnim.MovementPlaneRight : mCharacterAnim.MovementPlaneLeft;
                }
            }
        }
        else if (!mCharacterAim.AimRequested && mCharacter.State<CSStandAim>().IsActive())
        {
            mCharacter.State<CSStandAim>().RequestedPhase = CSStandAim.Phase.Exit;
        }
    }

    /// <summary>
    /// Debug teleport controls.
    /// </summary>
    private void UpdateKeyboard_DebugTeleport()
    {
        // Both debug modifier buttons must be held; forward and backward are checked
        // independently, so pressing both in one frame runs next and then previous.
        if (InputMap.IsButtonDown(InputVirtualButtons.DebugTeleportModeA) && InputMap.IsButtonDown(InputVirtualButtons.DebugTeleportModeB))
        {
            if (InputMap.IsButtonPressed(InputVirtualButtons.DebugTeleport_Forward))
            {
                TeleportPoint.TeleportToNextPoint(mCharacter.gameObject);
            }

            if (InputMap.IsButtonPressed(InputVirtualButtons.DebugTeleport_Backward))
            {
                TeleportPoint.TeleportToPreviousPoint(mCharacter.gameObject);
            }
        }
    }

    /// <summary>
    /// Takes care of processing when the  player drops to a level below
    /// a ledge.
    /// </summary>
    private void UpdateKeyboard_LedgeDrop()
    {
        // MoveDown drops onto whichever ledge GetNearestLedge returns, if any; UpdateKeyboard
        // calls this on every keyboard frame, whatever the current state.
        if (InputMap.IsButtonPressed(InputVirtualButtons.MoveDown))
        {
            Ledge Ledge = GetNearestLedge();

            if (Ledge != null)
            {
                mCharacter.State<CSLedgeGrab>().Activate(Ledge);
            }
        }
    }

    /// <summary>
    /// Updates reload.
    /// </summary>
    /// <returns>true if the player decided to hold the reload button
    /// to enter an auto-reload signal.</returns>
    private bool UpdateReload()
    {
        // Returns true only for a reload triggered by the reload button; automatic reloads return
        // false.
        bool HoldingReload = false;

        if (!mCSIdle.IsActive())
        {
            mIdleStartTime = Time.time;
        }

        Gun Gun = mWeaponSet.SelectedGun;

        //Reload code
        if (this.mCharacter.CurrentState == null || mCSIdle.IsActive() || mCSMovement.IsActive())
        {
            if (Gun != null)
            {
                if (mCharacter.IsReloadDone)
                {
                    //Follow through with the actions
                    bool ShouldAttemptReload = false;

                    bool ManualReload = false;

                    //Player can only reload if their weapon can be reloaded
                    if (Gun.CanReload(mCharacter.AmmoStore))
                    {
                        // The conditions are tried in priority order: an empty clip with
                        // AlwaysAutoReload, then the reload button with a clip below ClipSize,
                        // then the gun asking for an immediate reload, and last the gun asking for
                        // an idle reload.
                        if (Configuration.IsEnabled(Configuration.Features.AlwaysAutoReload) && Gun.CurrentAmmo == 0)
                        {
                            ShouldAttemptReload = true;
                        }
                        else if (mController.IsReloadPressed() && Gun.CurrentAmmo < Gun.ClipSize)
                        {
                            ShouldAttemptReload = true;
                            ManualReload = true;
                        }
                        else if (mWeaponSet.SelectedGun.ShouldReloadImmediately(mCharacter.AmmoStore))
                        {
                            ShouldAttemptReload = true;
                        }
                        else if (mWeaponSet.SelectedGun.ShouldReloadWhenIdle(mCharacter.AmmoStore))
                        {
                            // With IdleReloadTime 3, idling that starts at 10.0 reloads on the
                            // first frame after 13.0.
                            if (Time.time - mIdleStartTime > mConfig.IdleReloadTime && mConfig.IdleReloadTime >= 0)
                            {
                                ShouldAttemptReload = true;
                            }
                        }
                    }

                    if (ShouldAttemptReload)
                    {
                        // The reload is carried out by whichever of movement or idle is active;
                        // with no current state and neither active, nothing reloads.
                        if (mCSMovement.IsActive())
                        {
                            mCSMovement.Reload();

                            HoldingReload |= ManualReload;
                        }
                        else if (mCSIdle.IsActive())
                        {
                            mCSIdle.Reload();

                            HoldingReload |= ManualReload;
                        }
                    }
                }
            }
        }

        return HoldingReload;
    }

    /// <summary>
    /// Updates the keyboard input.
    /// </summary>
    private void UpdateKeyboard()
    {
        //The horizontal component of the input vector for x = [-1, 1]
        float Horizontal = InputMap.GetAxis(InputVirtualAxis.Horizontal);

        // Runs each keyboard handler in a fixed order: ladder, movement and dive, jump and crouch,
        // hiding, hand to hand, interactions, aiming, debug teleport, weapon selection, ledge
        // drop, then an idle fallback. Later handlers see states activated by earlier ones in the
        // same frame. The crouch state is captured here, before the crouch handler can change it,
        // for the interaction check.
        bool WasCrouch = mCSCrouch.IsActive();
        bool EnteringDive = false;

        //Handle the ladder
        if (mCSIdle.IsActive() || mCSMovement.IsActive())
        {
            // The ladder is checked first, and only from idle or movement.
            UpdateKeyboard_Ladder();
        }

        if (!mCSDive.IsActive())
        {
            // Movement and dive share this frame's axis value and are skipped entirely while a
            // dive runs; the dive is checked after movement has already been started or stopped.
            if (mCharacter.IsInterruptible || mCSIdle.IsActive() || mCSMovement.IsActive())
            {
                UpdateKeyboard_Movement(Horizontal);
                EnteringDive = UpdateKeyboard_Dive(Horizontal);
            }
        }

        if (mCharacter.IsInterruptible || mCSIdle.IsActive() || mCSHide.IsActive() || mCSMovement.IsActive() || mCSCrouch.IsActive())
        {
            // Any requested aim blocks jump and crouch.
            if (!mCharacterAim.AimRequested)
            {
                UpdateKeyboard_Jump(Horizontal);
                UpdateKeyboard_Crouch();
            }
        }

        UpdateKeyboard_Hiding(Horizontal);

        UpdateKeyboard_HandToHand();

        UpdateKeyboard_Interactions(WasCrouch, EnteringDive);

        UpdateKeyboard_Aiming();

        if (Configuration.IsEnabled(Configuration.Features.DebugMenu))
        {
            UpdateKeyboard_DebugTeleport();
        }

        //Update the weapon selection on keyboard when the player is in safe states
        if (!mCSDive.IsActive() && !mCSCrouch.IsActive())
        {
            // Weapon selection runs only outside dive and crouch, and CanSwitchWeapon is rewritten
            // every frame to match.
            CanSwitchWeapon = true;

            UpdateWeaponSelection();
        }
        else
        {
            CanSwitchWeapon = false;
        }

        UpdateKeyboard_LedgeDrop();

        // If no handler left a current state, idle is activated as a fallback.
        if (mCharacter.CurrentState == null)
        {
            mCharacter.State<CSIdle>().Activate();
        }
    }
    #endregion

    #region Swipe Screen
    /// <summary>
    /// Processes swipe input for the player character, it assumes the
    /// touch info was generated by the TouchInput singleton.
    /// </summary>
    private bool UpdateSwipeMovement()
    {
        // Returns true when swipe input led to an action or a movement update, which makes Update
        // skip the keyboard path. The steps run in order: weapon selector check, double tap hand
        // to hand, interactions, side swipes, ladder, aim, jump and crouch, double swipe dives,
        // hiding, swipe movement, and ledge grab; several of them can fire in one frame.
        bool Result = false;

        //If one of the touches is where the weapon selector is, do not
        //perform regular actions
        if (mTouchInput.AreWeaponSelectionTouchesActive())
        {
            // A touch on the weapon selector stops movement and skips every swipe action; Result
            // stays false unless the idle fallback below fires.
            StopMovement();
        }
        else
        {
            CSVestibule CSVestibule = mCharacter.State<CSVestibule>();
            CSStairway CSStairway = mCharacter.State<CSStairway>();
            CSLadder CSLadder = mCharacter.State<CSLadder>();

            // A double tap on the first touch tries a hand to hand move first; if one starts, the
            // same tap is not used for interaction.
            if (mTouchInput.IsDoubleTap(0))
            {
                HandToHand.Move Move = mHandToHand.SelectMove();

                if (Move != null)
                {
                    mController.TUTORIALHACK_CurrentStealthKillPerformIsStealthy = HandToHand.MoveTypeIsStealth(Move.Type);

                    //Try to start hand to hand action
                    if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.StealthKill))
                    {
                        LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.StealthKill);

                        mHandToHand.StartMove(Move);

                        mSwipeMoveState = SwipeMoveStates.Stop;
                        mIsDisableCurrentAim = true; //Only apply to the current aim

                        Result = true;
                    }
                }
            }

            //Handle interaction with vestibule - the player can choose
            //to nullify the weapon selection by pressing the jump button
            if (!Result && (mTouchInput.IsDoubleTap(0) || mTouchInput.IsSwipeDown()) || mQueuedEnterCover)
            {
                // A busy character queues the request in mQueuedEnterCover; the queue is cleared
                // later in this frame unless a dive is active, so it carries over only while
                // diving.
                if (mCharacter.IsInterruptible || mCSIdle.IsActive() || mCSMovement.IsActive())
                {
                    Vestibule Vestibule = mCharacter.InteractionVolumes.GetActiveComponent<Vestibule>();
                    Stairway Stairway = mCharacter.InteractionVolumes.GetActiveComponent<Stairway>();
                    Interactable Interactable = mCharacter.InteractionVolumes.GetActiveComponent<Interactable>();

                    // Unlike the keyboard path, cover is tried first with no button or position
                    // test, and a stairway or interactable is used only when no vestibule is
                    // active.
                    if (Vestibule != null)
                    {
                        if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.InteractCover))
                        {
                            mSwipeMoveState = SwipeMoveStates.Stop; //Prevents the animations queueing up

                            LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.InteractCover);

                            CSVestibule.Activate(Vestibule);

                            Result = true;
                        }
                    }
                    else if (Stairway != null)
                    {
                        mSwipeMoveState = SwipeMoveStates.Stop;

                        CSStairway.Activate(Stairway);

                        Result = true;
                    }
                    else if (Interactable != null && !mTouchInput.IsSwipeDown()) //The swipe down action conflicts with the idle state
                    {
                        mSwipeMoveState = SwipeMoveStates.Stop;

                        if (Interactable is Vent)
                        {
                            if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Crouch))
                            {
                                LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Crouch);

                                State<PCCrouch>().InteractionVent = Interactable as Vent;
                                mCSCrouch.Activate();
                            }
                        }
                        else if (PlayerActionManager.Perform(mController, Interactable))
                        {
                            LevelGoalPlayerAction.InteractStarted(mController, Interactable);
                            mController.InteractWith(Interactable);
                        }

                        // Result is set even if the interaction was refused, so the keyboard path
                        // still stays off this frame.
                        Result = true;
                    }
                }
                else //Store the hit for later
                {
                    mQueuedEnterCover = true;
                }           
            }

            //Consume any swipe left or swipe right action undefined by the doors
            //by ignoring it
            if (mTouchInput.IsSwipeLeft() || mTouchInput.IsSwipeRight())
            {
                //This means we have an interactable that was the door, in which case
                //the player must be closer to it, and in the correct side
                if (mCharacter.IsInterruptible || mCSIdle.IsActive() || mCSMovement.IsActive())
                {
                    Interactable Interactable = mCharacter.InteractionVolumes.GetActiveComponent<Interactable>();

                    if (Interactable != null)
                    {
                        Vector3 Diff = Interactable.transform.position - mCharacter.transform.position;

                        // Example: an interactable at x=2 with the character at x=5 gives Diff.x =
                        // -3, so only a left swipe reaches it.
                        if (Diff.x < 0 && mTouchInput.IsSwipeLeft() ||
                            Diff.x > 0 && mTouchInput.IsSwipeRight())
                        {
                            if (Interactable is Door)
                            {
                                mSwipeMoveState = SwipeMoveStates.Stop;

                                LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.InteractDoor);

                                mController.InteractWith(Interactable);
                            }
                            else if (Interactable is Vent)
                            {
                                LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Crouch);

                                State<PCCrouch>().InteractionVent = Interactable as Vent;
                                mCSCrouch.Activate();
                            }
                        }
                    }
                }

                Result = true;
            }

            //Handle vertical movement
            Ladder ActiveLadder = mCharacter.InteractionVolumes.GetActiveComponent<Ladder>();

            // Swipe up climbs from a ladder's bottom and swipe down from its top; a swipe down
            // that does not match this condition stops swipe movement instead.
            if (ActiveLadder != null && ((mTouchInput.IsSwipeUp() && ActiveLadder.IsAtBottom(mCharacter)) || (mTouchInput.IsSwipeDown() && ActiveLadder.IsAtTop(mCharacter))))
            {
                if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Ladder))
                {
                    mSwipeMoveState = SwipeMoveStates.Stop; //Prevents the animations from queueing up

                    LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Ladder);

                    CSLadder.Activate(ActiveLadder);
                }
            }
            else if (mTouchInput.IsSwipeDown())
            {
                mSwipeMoveState = SwipeMoveStates.Stop;
            }

            //Handle jumping and diagonal slide
            if (mCharacter.IsInterruptible || mCSDive.IsActive() || mCSIdle.IsActive() || mCSHide.IsActive() || mCSMovement.IsActive() || mCSCrouch.IsActive())
            {
                //If the character is falling - always activate the fall action
                if (mCharacterAnim.IsFalling)
                {
                    // Falling overrides aim, jump and crouch for this frame.
                    mCharacter.State<CSFall>().Activate();
                }
                else
                {
                    //Disable in case the player is crouching near an enemy
                    if (!mIsDisableCurrentAim && !mCharacter.State<CSStandAim>().IsActive() && mTouchInput.IsAimStick() && PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Aim))
                    {
                        // Unlike the keyboard path, swipe aim sets AimRequested and faces the
                        // current direction, with no move input override.
                        mCharacterAim.AimRequested = true;
                        mSwipeMoveState = SwipeMoveStates.Stop;

                        LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Aim);

                        mCharacter.State<CSStandAim>().Activate();

                        //Set the direction to the current character direction
                        mCharacter.State<CSStandAim>().FacingDirection = mCharacterAnim.IsFacingRight ? mCharacterAnim.MovementPlaneRight : mCharacterAnim.MovementPlaneLeft;

                        Result = true;
                    }

                    // Jump and crouch are considered only with no aim requested and the dive state
                    // reporting interruptible.
                    if (!mCharacterAim.AimRequested && mCSDive.IsInterruptible())
                    {
                        Vector2 SwipeDelta = mTouchInput.SwipeDelta(0);

                        // This is the angle in degrees from the positive X axis: a delta of (1,1)
                        // gives 45, (0,1) gives 90 and (-1,1) gives 135, while any downward swipe
                        // gives a negative angle.
                        float Angle = Mathf.Atan2(SwipeDelta.y, SwipeDelta.x) * Mathf.Rad2Deg;

                        bool DoJump = false;

                        // Only swipes between the minimum angle and its mirror, 180 minus it,
                        // jump. With a minimum of 20 and a maximum of 70, 45 jumps forward right,
                        // 150 jumps forward left, 90 jumps vertically unless running, and 10 does
                        // not jump.
                        if (mTouchInput.IsSwipe(SwipeDelta) && Angle >= mController.JumpConfig.DiagonalSwipeMinAngle && Angle <= (180 - mController.JumpConfig.DiagonalSwipeMinAngle))
                        {
                            DoJump = true;
                        }

                        if (DoJump)
                        {
                            if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Jump))
                            {
                                LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Jump);

                                CSJump.JumpTypes MoveType = CSJump.JumpTypes.Vertical;
                                Vector3 Direction = mCharacter.transform.forward;

                                //Detect forward jump
                                if (Angle >= mController.JumpConfig.DiagonalSwipeMinAngle && Angle < mController.JumpConfig.DiagonalSwipeMaxAngle)
                                {
                                    MoveType = CSJump.JumpTypes.Forward;
                                    Direction = Vector3.right;
                                }
                                else if (Angle > (180 - mController.JumpConfig.DiagonalSwipeMaxAngle) && Angle <= (180 - mController.JumpConfig.DiagonalSwipeMinAngle))
                                {
                                    MoveType = CSJump.JumpTypes.Forward;
                                    Direction = Vector3.left;
                                }
                                else if (mCSMovement.IsActive() && mCSMovement.MoveType == CSMovement.MoveTypes.Run)
                                {
                                    MoveType = CSJump.JumpTypes.Forward;
                                }

                                //Detect going forward in the slide direction
                                if (MoveType == CSJump.JumpTypes.Forward)
                                {
                                    if (Direction.x < 0)
                                    {
                                        if (mSwipeMoveState == SwipeMoveStates.RunRight || mSwipeMoveState == SwipeMoveStates.WalkRight)
                                        {
                                            mSwipeMoveState = SwipeMoveStates.Stop;
                                        }
                                    }
                                    else if (Direction.x > 0)
                                    {
                                        if (mSwipeMoveState == SwipeMoveStates.RunLeft || mSwipeMoveState == SwipeMoveStates.WalkLeft)
                                        {
                                            mSwipeMoveState = SwipeMoveStates.Stop;
                                        }
                                    }
                                }

                                mCharacter.State<CSJump>().Activate(MoveType, Direction);

                                Result = true;
                            }
                        }
                        else if (Configuration.IsEnabled(Configuration.Features.AutoCrouch))
                        {
                            UpdateAutoCrouch();
                        }
                        else if (mTouchInput.IsSwipeDown() && !mCSCrouch.IsActive())  //otherwise only allow crouch manually
                        {
                            if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Crouch))
                            {
                                LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Crouch);

                                mCSCrouch.Activate();
                            }
                        }
                    }
                }
            }

            //Handle starting the dive
            if (!mCSDive.IsActive())
            {
                //We don't want to consume the input in case we use it to walk to a chair, for example
                mQueuedEnterCover = false;

                if (mTouchInput.IsSwipeLeft())
                {
                    // A second left swipe before mLastSwipeLeft plus DoubleSwipeDiveTime dives
                    // left; a refused dive leaves the timestamp as it was.
                    if (Time.time < mLastSwipeLeft + mConfig.DoubleSwipeDiveTime)
                    {
                        if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                        {
                            mSwipeMoveState = SwipeMoveStates.RunLeft;
                            mCharacter.State<CSDive>().Activate(Vector3.left);
                            Result = true;
                        }
                    }
                    else if (mCSMovement.IsActive() && mCSMovement.MoveType == CSMovement.MoveTypes.Run && Vector3.Dot(mCSMovement.Direction, mCharacterAnim.MovementPlaneLeft) > 0.0f)
                    {
                        if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                        {
                            mSwipeMoveState = SwipeMoveStates.RunLeft;
                            mCharacter.State<CSDive>().Activate(mCharacterAnim.MovementPlaneLeft);
                            Result = true;
                        }
                    }
                    else
                    {
                        // Otherwise the swipe is only recorded, and the right timestamp is
                        // cleared, so a right swipe followed by a left swipe never dives.
                        mLastSwipeLeft = Time.time;
                        mLastSwipeRight = 0;
                    }
                }

                // This mirrors the left case, with the roles of the two timestamps swapped.
                if (mTouchInput.IsSwipeRight())
                {
                    if (Time.time < mLastSwipeRight + mConfig.DoubleSwipeDiveTime)
                    {
                        if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                        {
                            mSwipeMoveState = SwipeMoveStates.RunRight;
                            mCharacter.State<CSDive>().Activate(Vector3.right);
                            Result = true;
                        }
                    }
                    else if (mCSMovement.IsActive() && mCSMovement.MoveType == CSMovement.MoveTypes.Run && Vector3.Dot(mCSMovement.Direction, mCharacterAnim.MovementPlaneRight) > 0.0f)
                    {
                        if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                        {
                            mSwipeMoveState = SwipeMoveStates.RunRight;
                            mCharacter.State<CSDive>().Activate(mCharacterAnim.MovementPlaneRight);
                            Result = true;
                        }
                    }
                    else
                    {
                        mLastSwipeRight = Time.time;
                        mLastSwipeLeft = 0;
                    }
                }
            }

            // Swipe hiding uses the swipe state instead of the stick: idle, in a hide area and
            // stopped enters hiding, while any swipe movement or leaving the area exits it.
            if (mCSIdle.IsActive() && mCharacter.InHideArea && mSwipeMoveState == SwipeMoveStates.Stop)
            {
                mCSHide.Activate();
            }

            if (mCSHide.IsActive())
            {
                if (mSwipeMoveState != SwipeMoveStates.Stop || !mCharacter.InHideArea)
                {
                    mCSHide.startExiting();
                }
            }

            if (!mCSDive.IsActive())
            {
                //Handle the default behaviour
                if (mCharacter.IsInterruptible || mCSIdle.IsActive() || mCSLand.IsActive() || mCSHide.IsActive() || mCSMovement.IsActive())
                {
                    // UpdateSwipeMovementState applies the swipe direction to idle or movement; it
                    // is not run while diving.
                    if (UpdateSwipeMovementState())
                    {
                        Result = true;
                    }
                }
            }

            // Swipe down also grabs a ledge in range, after every other step in this frame,
            // including the ladder and crouch checks above.
            if (mTouchInput.IsSwipeDown())
            {
                Ledge Ledge = GetNearestLedge();

                if (Ledge != null)
                {
                    mCharacter.State<CSLedgeGrab>().Activate(Ledge);
                }
            }
        }

        //Set to idle when the state is empty
        if (mCharacter.CurrentState == null)
        {
            mCSIdle.Activate();
            Result = true;
        }

        // In the swipe path, weapon selection updates only while movement is the current state.
        if (mCharacter.CurrentState == mCSMovement)
        {
            UpdateWeaponSelection();
        }

        return Result;
    }

    protected bool UpdateSwipeMovementState()
    {
        // Returns the result of UpdateSwipeDirection; only when that is true is mSwipeMoveState
        // applied. StopLeft and StopRight turn the character to face that way and become Stop;
        // Stop ensures idle and clears both swipe timestamps; the four move values set run or walk
        // along the movement plane and activate movement. The wall and ledge checks below run on
        // every call.
        bool Result = UpdateSwipeDirection();

        if (Result)
        {
            //Handle stop cases where the direction has been set to be flipped
            if (mSwipeMoveState == SwipeMoveStates.StopLeft)
            {
                // Only the facing changes; after this, the state is handled like a plain Stop.
                mCharacter.transform.forward = Vector3.left;
                mSwipeMoveState = SwipeMoveStates.Stop;
            }
            else if (mSwipeMoveState == SwipeMoveStates.StopRight)
            {
                mCharacter.transform.forward = Vector3.right;
                mSwipeMoveState = SwipeMoveStates.Stop;
            }

            if (mSwipeMoveState == SwipeMoveStates.Stop)
            {
                if (!mCSIdle.IsActive())
                {
                    mCSIdle.Activate();
                }

                //Reset the running state
                mLastSwipeLeft = 0;
                mLastSwipeRight = 0;
            }
            else
            {
                // The left cases use the negated movement plane right axis, not a separate left
                // axis.
                switch (mSwipeMoveState)
                {
                    case SwipeMoveStates.RunLeft:
                        mCSMovement.MoveType = CSMovement.MoveTypes.Run;
                        mCSMovement.Direction = -mCharacterAnim.MovementPlaneRight;
                        break;

                    case SwipeMoveStates.WalkLeft:
                        mCSMovement.MoveType = CSMovement.MoveTypes.Walk;
                        mCSMovement.Direction = -mCharacterAnim.MovementPlaneRight;
                        break;

                    case SwipeMoveStates.RunRight:
                        mCSMovement.MoveType = CSMovement.MoveTypes.Run;
                        mCSMovement.Direction = mCharacterAnim.MovementPlaneRight;
                        break;

                    case SwipeMoveStates.WalkRight:
                        mCSMovement.MoveType = CSMovement.MoveTypes.Walk;
                        mCSMovement.Direction = mCharacterAnim.MovementPlaneRight;
                        break;
                }

                if (!mCSMovement.IsActive())
                {
                    mCSMovement.Activate();
                }
            }
        }

        // This is the sign of the movement direction's X component; Mathf.Sign returns 1 for 0, so
        // a zero direction counts as right.
        float Direction = Mathf.Sign(mCSMovement.Direction.x);

        // Moving into the wall the character is hitting resets the swipe state to Stop for the
        // next update.
        if (mSwipeMoveState != SwipeMoveStates.Stop && mCharacterAnim.IsHittingWall && Direction == mCharacterAnim.HittingWallDirection)
        {
            mSwipeMoveState = SwipeMoveStates.Stop;
        }

        //Handle moving away from a ledge properly
        if (mSwipeMoveState == SwipeMoveStates.WalkLeft || mSwipeMoveState == SwipeMoveStates.WalkRight)
        {
            // Only walking checks for ledges, and at most once per LedgeIgnoreTime: with the value
            // 2, a ledge found at 5.0 stops the walk, and a swipe walk is not stopped by a ledge
            // again until after 7.0.
            if ((UnityEngine.Time.time - mLedgeDetectedAt) > LedgeIgnoreTime && mController.IsAtLedge(Direction))
            {
                mLedgeDetectedAt = UnityEngine.Time.time;
                mSwipeMoveState = SwipeMoveStates.Stop;
            }
        }

        return Result;
    }
    #endregion

    private Ledge GetNearestLedge()
    {
        // Returns the first Ledge that ComponentIter.OverlapSphere yields within LedgeTestDistance
        // of the character, or null when none is found.
        foreach (Ledge Ledge in ComponentIter.OverlapSphere<Ledge>(mCharacter.transform.position, mController.LedgeTest.LedgeTestDistance))
        {
            return Ledge;
        }
        return null;
    }

    private void UpdateAutoCrouch()
    {
        // Only a moving character that is not yet crouching auto-crouches, using the active vent
        // found while ignoring interaction priority.
        if (mCSMovement.IsActive() && !mCSCrouch.IsActive())
        {
            Vent Vent = mCharacter.InteractionVolumes.GetActiveComponentIgnoringPriority<Vent>();

            //Automatically crouch when walking on the right side of a vent
            if (Vent != null && Vent.IsOpen)
            {
                // Example: a vent at x=5 with the character at x=3 gives Side 1; moving right
                // gives TestSide 1, so a crouch is attempted, while moving left gives -1 and
                // nothing happens.
                float Side = Mathf.Sign((Vent.transform.position - mCharacter.transform.position).x);
                float TestSide = Mathf.Sign(mCSMovement.Direction.x);

                if (Side == TestSide)
                {
                    if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Crouch))
                    {
                        LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Crouch);

                        mCSCrouch.Activate();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Forces the player to stop moving
    /// </summary>
    public void StopMovement()
    {
        // Activates idle if needed and resets the swipe state, so the next swipe movement update
        // starts from Stop.
        if (!mCSIdle.IsActive())
        {
            mCSIdle.Activate();
        }

        mSwipeMoveState = SwipeMoveStates.Stop;
    }
}
