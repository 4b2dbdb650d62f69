/*
 * Turns player input into cover actions while the character's cover state is active. Update reads
 * the stick, the buttons and, when the swipe feature is on, touch gestures, and writes the chosen
 * action into the cached CSVestibule's RequestedAction. ShouldActivate must run first because it
 * fetches and caches that state. Enter resets the timers and flags for each stay in cover, and
 * Exit records the vestibule just left so that CanEnter refuses it until ClearDisallowedVestibule
 * is called. Each frame Update also handles grenade throwback, weapon changes, hand-to-hand moves,
 * dry fire and reloads, then calls UpdateAiming.
 */
using UnityEngine;

public class PCVestibule : PlayerController.PlayerFSM.PlayerState
{
    [System.Serializable]
    public class Config
    {
        /// <summary>
        /// When true, DamageEventHandler sets mIsDisableCurrentAim on every damage event this state
        /// receives.
        /// </summary>
        public bool DamageKnocksPlayerOutOfAim;
        /// <summary>
        /// The longest gap allowed between two touch swipes in the same direction for the second
        /// swipe to dive instead of switch. With the default 1, swipes at 5.0s and 5.6s dive
        /// because 5.6 &lt; 5.0 + 1.
        /// </summary>
        public float DoubleSwipeToleranceSecs = 1f;
        /// <summary>
        /// When true, a stick switch also needs the SwitchCover button, and the stick alone only
        /// highlights a side. When false, the stick alone switches, and Enter locks switching until
        /// the stick has passed back through the dead zone.
        /// </summary>
        public bool SwitchRequiresButtonPress = true;
    }
    /// <summary>
    /// Projectiles within this distance of the character, in world units, are offered for throwback
    /// by FindGrenadeForThrowback.
    /// </summary>
    public static readonly float GrenadeThrowbackRadius = 2.75f;

    private float JoystickDeadZone = 0.2f; // Snap joystick values to 0 if value of both components < this

    // When the joystick axis cross these values, a cover switch will occur (cancel switch if already hunkering to the opposite side).
    private float JoystickSwitchLeftAngleDeg = 180f;
    /// <summary>
    /// Angles are compared with Mathf.DeltaAngle against Atan2(y, x) in degrees, so 180 means stick
    /// left and 0 means stick right.
    /// </summary>
    private float JoystickSwitchRightAngleDeg = 0f;
    private float JoystickSwitchThresholdAngleDeg = 50f; // Angle around the cardinal direction in which the switch is triggered (must be < 90 to prevent both switches from triggering at once)
    /// <summary>
    /// Compared squared against the stick's sqrMagnitude, so a switch needs a combined stick length
    /// of at least 0.8 (squared 0.64). A press between the dead zone and 0.8 can still cancel a
    /// switch, but cannot start one.
    /// </summary>
    private float JoystickSwitchThreshold = 0.8f;

    /// <summary>
    /// Cancelling a leftward switch needs the stick pointing the opposite way, to the right (0
    /// degrees), and a rightward switch the reverse.
    /// </summary>
    private float JoystickCancelSwitchLeftAngleDeg = 0f;
    private float JoystickCancelSwitchRightAngleDeg = 180f;
    /// <summary>
    /// Wider than the 50-degree switch window, so a cancel accepts a looser opposite direction than
    /// a switch does.
    /// </summary>
    private float JoystickCancelSwitchThresholdAngleDeg = 60f;

    // Classes
    Config mConfig;

    // Transient vars - compute on Enter(), do not cache in Exit()
    CSVestibule mCSVestibule;
    /// <summary>
    /// Seeded in Enter from the current phase, so only phase changes that happen after entry reach
    /// the switch near the end of Update.
    /// </summary>
    CSVestibuleBase.Phase mCSVestibuleLastPhase;
    /// <summary>
    /// Set while a second finger is down, and held until the first finger also lifts. While it is
    /// set, single-finger swipes are ignored.
    /// </summary>
    bool mDoubleTouch;
    /// <summary>
    /// A pending exit from touch input. It is carried out when the first finger is released, in the
    /// direction held in mSwipeMoveState, and it is cleared by touching the aim stick or cancelling
    /// a switch.
    /// </summary>
    bool mIsExitSwipe;
    /// <summary>
    /// Time.time of the last single left swipe, or 0 when none is pending. A right swipe resets it,
    /// so a double swipe needs two swipes in the same direction in a row.
    /// </summary>
    float mSwipedLeftTime = 0f;
    float mSwipedRightTime = 0f;
    /// <summary>
    /// 0 means no dry-fire reload is pending. Otherwise it holds the Time.time at which an
    /// automatic reload becomes wanted.
    /// </summary>
    float mDryFireReloadTime = 0f;
    PlayerHUDIcons mPlayerHUDIcons = null;
    /// <summary>
    /// Refreshed by CheckForGrenadeThrowback each frame. UpdateTouchInput runs earlier in Update,
    /// so it sees the value from the previous frame.
    /// </summary>
    Bullet mAvailableThrowbackObject = null;
    /// <summary>
    /// Set only by Enter, when switching needs no button. Update clears it once the stick is inside
    /// the dead zone or switching is not possible.
    /// </summary>
    bool mSwitchLocked = false;
    Vestibule mDisallowedVestibule = null; // Set on exit to prevent re-entering, cleared when one of the weapon buttons pressed
    /// <summary>
    /// Lets TryPlayStealthyStinger run once per stay, on the first frame the phase is Inside.
    /// </summary>
    bool mHasEvaluatedCoverEnterStingers = false;

    public PCVestibule(PlayerController.PlayerFSM fsm, Character character, PlayerController controller, Config config) :
        base(fsm, character, controller)
    {
        mConfig = config;
    }

    /// <summary>
    /// Runs during garbage collection and only drops three references.
    /// </summary>
    ~PCVestibule()
    {
        mPlayerHUDIcons = null;
        mAvailableThrowbackObject = null;
        mDisallowedVestibule = null;
    }

    /// <summary>
    /// mCSVestibule is only assigned here, and Enter and Update read it without a null check,
    /// so this must run before Enter.
    /// </summary>
    public override bool ShouldActivate()
    {
        if (mCSVestibule == null)
        {
            // The state is fetched once and then reused, so later calls only query IsActive.
            mCSVestibule = mCharacter.State<CSVestibule>();
        }
        return mCSVestibule.IsActive();
    }

    protected override void Enter(FSM.FSMState PreviousState)
    {
        mHasEvaluatedCoverEnterStingers = false;
        mIsExitSwipe = false;
        mSwipedLeftTime = 0f;
        mSwipedRightTime = 0f;
        mDryFireReloadTime = 0f;
        // Without this seed, the first frame could see a stale phase from an earlier stay and
        // treat it as a phase change.
        mCSVestibuleLastPhase = mCSVestibule.CurrentPhase;
        CanSwitchWeapon = true;
        CameraScrolling.IsDisableLookAhead = true;
        mPlayerHUDIcons = mCharacter.GetComponent<PlayerHUDIcons>();
        Analytics.HeatmapEvent("VestibuleEnter", mCharacter.transform.position);

        // See SwitchRequiresButtonPress: a stick still held from entering cover cannot switch
        // until it returns to the dead zone.
        if (!mConfig.SwitchRequiresButtonPress)
        {
            mSwitchLocked = true;
        }
    }

    protected override void Exit(FSM.FSMState NewState)
    {
        CameraScrolling.IsDisableLookAhead = false;

        mAvailableThrowbackObject = null;
        DisableGrenadeThrowbackIcon();

        if (mCSVestibule != null)
        {
            // CanEnter will now refuse the vestibule just left until ClearDisallowedVestibule
            // runs.
            PreventImmediateReentry(mCSVestibule.MostRecentVestibuleObject);
        }

        if (mWeaponSet != null && mWeaponSet.SelectedGun != null)
        {
            // Stops a gun that was firing in cover from carrying on into the next state.
            mWeaponSet.SelectedGun.IsFiring = false;
        }
    }

    public override void Update()
    {
        base.Update();

        if (mPlayerHUDIcons != null)
        {
            mPlayerHUDIcons.HideInteractPromptIfShowing(InteractPrompt.PromptType.Cover);
        }

        // Checked every frame until the phase first reaches Inside, so the check waits out any
        // entry phases.
        if (!mHasEvaluatedCoverEnterStingers && mCSVestibule.CurrentPhase == CSVestibuleBase.Phase.Inside)
        {
            TryPlayStealthyStinger();
            mHasEvaluatedCoverEnterStingers = true;
        }

        if (Configuration.IsEnabled(Configuration.Features.SwipeMovement))
        {
            UpdateTouchInput();
        }

        // When the vestibule reverses switch input, left and right are swapped for both stick
        // switches and swipe switches.
        bool eitherButtonExits = (mCSVestibule.VestibuleObject != null && mCSVestibule.VestibuleObject.ReverseSwitchInputDirection);

        Vector2 coverJoystickInput = new Vector2(InputMap.GetAxis(InputVirtualAxis.Horizontal), InputMap.GetAxis(InputVirtualAxis.Vertical));

        // If player presses exit key, leave the cover point
        if (InputMap.IsButtonPressed(InputVirtualButtons.ExitCover) && mCSVestibule.IsActive() && mCSVestibule.CanExitFromCurrentPhase && PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.InteractCover))
        {
            // Only x counts here, against the dead zone, so a stick at (-0.5, 0.9) still counts as
            // left. Already switching left turns the exit into a dive left, which is requested
            // only if the Dive action is permitted; otherwise it exits left.
            if (coverJoystickInput.x < -JoystickDeadZone)
            {
                // Dive or Exit left
                if (mCSVestibule.IsSwitchingLeft)
                {
                    if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                    {
                        mCSVestibule.RequestedAction = CSVestibuleBase.Action.DiveLeft;
                    }
                }
                else
                {
                    mCSVestibule.RequestedAction = CSVestibuleBase.Action.ExitLeft;
                }
            }
            else if (coverJoystickInput.x > JoystickDeadZone)
            {
                // Dive or Exit right
                if (mCSVestibule.IsSwitchingRight)
                {
                    if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                    {
                        mCSVestibule.RequestedAction = CSVestibuleBase.Action.DiveRight;
                    }
                }
                else
                {
                    mCSVestibule.RequestedAction = CSVestibuleBase.Action.ExitRight;
                }
            }
            else
            {
                // A stick within the dead zone horizontally exits straight out.
                mCSVestibule.RequestedAction = CSVestibuleBase.Action.Exit;
            }
        }

        if (mCSVestibule.VestibuleObject)
        {
            // The highlight is cleared every frame and set again below only while a switch
            // direction is held without the button, so it vanishes as soon as the stick is
            // released.
            mCSVestibule.VestibuleObject.Highlight = Vestibule.HighlightSide.None;
        }

        // Switch trigger
        if (mCSVestibule.VestibuleObject != null && mCSVestibule.VestibuleObject.IsSwitchAllowed && coverJoystickInput.sqrMagnitude > JoystickDeadZone * JoystickDeadZone)
        {
            if (!mSwitchLocked)
            {
                // For example, a stick at (-0.9, 0.3) gives about 161.6 degrees. That is 18.4 from
                // 180, inside the 50-degree left window, and its squared length of 0.9 meets the
                // 0.64 threshold, so it selects a left switch.
                float angle = Mathf.Atan2(coverJoystickInput.y, coverJoystickInput.x) * Mathf.Rad2Deg;

                if (mCSVestibule.CurrentPhase == CSVestibuleBase.Phase.Inside_Switching)
                {
                    // Hunkering, cancel switch if direction changed
                    if (mCSVestibule.IsSwitchingLeft && Mathf.Abs(Mathf.DeltaAngle(angle, JoystickCancelSwitchLeftAngleDeg)) < JoystickCancelSwitchThresholdAngleDeg)
                    {
                        // Even with the stick in the cancel window, the EnterCover button must
                        // also be pressed.
                        if (InputMap.IsButtonPressed(InputVirtualButtons.EnterCover))
                        {
                            mCSVestibule.RequestedAction = CSVestibuleBase.Action.CancelSwitch;
                        }
                    }
                    else if (mCSVestibule.IsSwitchingRight && Mathf.Abs(Mathf.DeltaAngle(angle, JoystickCancelSwitchRightAngleDeg)) < JoystickCancelSwitchThresholdAngleDeg)
                    {
                        if (InputMap.IsButtonPressed(InputVirtualButtons.EnterCover))
                        {
                            mCSVestibule.RequestedAction = CSVestibuleBase.Action.CancelSwitch;
                        }
                    }
                }
                else if (coverJoystickInput.sqrMagnitude >= JoystickSwitchThreshold * JoystickSwitchThreshold)
                {
                    bool switchLeftDirection = Mathf.Abs(Mathf.DeltaAngle(angle, JoystickSwitchLeftAngleDeg)) < JoystickSwitchThresholdAngleDeg;
                    bool switchRightDirection = Mathf.Abs(Mathf.DeltaAngle(angle, JoystickSwitchRightAngleDeg)) < JoystickSwitchThresholdAngleDeg;

                    // With eitherButtonExits, a stick pointing right requests a left switch and a
                    // stick pointing left a right one.
                    bool switchingLeft = eitherButtonExits ? switchRightDirection : switchLeftDirection;
                    bool switchingRight = eitherButtonExits ? switchLeftDirection : switchRightDirection;

                    if (switchingLeft)
                    {
                        if (mCSVestibule.CanSwitchLeft)
                        {
                            if (!mConfig.SwitchRequiresButtonPress || InputMap.IsButtonPressed(InputVirtualButtons.SwitchCover))
                            {
                                mCSVestibule.RequestedAction = CSVestibuleBase.Action.SwitchLeft;
                                mCSVestibule.VestibuleObject.Highlight = Vestibule.HighlightSide.None;
                            }
                            else
                            {
                                // Without the button, a held left switch highlights the Right side
                                // and a held right switch the Left side, so the highlight side is
                                // the reverse of the switch direction.
                                mCSVestibule.VestibuleObject.Highlight = Vestibule.HighlightSide.Right;
                            }
                        }
                    }
                    else if (switchingRight)
                    {
                        if (mCSVestibule.CanSwitchRight)
                        {
                            if (!mConfig.SwitchRequiresButtonPress || InputMap.IsButtonPressed(InputVirtualButtons.SwitchCover))
                            {
                                mCSVestibule.RequestedAction = CSVestibuleBase.Action.SwitchRight;
                                mCSVestibule.VestibuleObject.Highlight = Vestibule.HighlightSide.None;
                            }
                            else
                            {
                                mCSVestibule.VestibuleObject.Highlight = Vestibule.HighlightSide.Left;
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Reached when the stick is inside the dead zone, the vestibule is missing or
            // switching is not allowed. All of these unlock stick switching.
            mSwitchLocked = false;
        }

        // Checked before the dive buttons: a throwback made this frame skips all dive input.
        bool handledGrenadeThrowback = CheckForGrenadeThrowback();

        if (!handledGrenadeThrowback)
        {
            // Dive button: If we're in cover, dive the direction joystick was last active in
            if (InputMap.IsButtonPressed(InputVirtualButtons.Dive))
            {
                // The Dive button with the stick inside the dead zone horizontally requests
                // nothing, even though the Dive action has already been performed.
                if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                {
                    if (coverJoystickInput.x < -JoystickDeadZone)
                    {
                        mCSVestibule.RequestedAction = CSVestibuleBase.Action.DiveLeft;
                    }
                    else if (coverJoystickInput.x > JoystickDeadZone)
                    {
                        mCSVestibule.RequestedAction = CSVestibuleBase.Action.DiveRight;
                    }
                }
            }
            else if (InputMap.IsButtonPressed(InputVirtualButtons.DiveLeft))
            {
                if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                {
                    mCSVestibule.RequestedAction = CSVestibuleBase.Action.DiveLeft;
                }
            }
            else if (InputMap.IsButtonPressed(InputVirtualButtons.DiveRight))
            {
                if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                {
                    mCSVestibule.RequestedAction = CSVestibuleBase.Action.DiveRight;
                }
            }
        }

        // Change weapons
        if (mController.ChangeWeaponRequested)
        {
            // A non-negative index selects that weapon directly, and a negative one steps to the
            // next weapon. The flag is cleared so that each request is used once.
            if (mController.ChangeWeaponRequestedIndex >= 0)
            {
                mCSVestibule.RequestedAction = CSVestibuleBase.Action.SelectWeapon;
                mCSVestibule.RequestedWeaponIndex = mController.ChangeWeaponRequestedIndex;
            }
            else
            {
                mCSVestibule.RequestedAction = CSVestibuleBase.Action.NextWeapon;
            }
            mController.ChangeWeaponRequested = false;
        }

        // Disable aiming for the full time we're in the weapon selection wheel
        if (mCSVestibule.RequestedAction == CSVestibuleBase.Action.SelectWeapon ||
            mCSVestibule.RequestedAction == CSVestibuleBase.Action.NextWeapon   ||
            mCSVestibule.RequestedAction == CSVestibuleBase.Action.PreviousWeapon)
        {
            // Aiming stays disabled from the request until the phase reaches Inside_ChangeWeapon,
            // and is enabled again there.
            mIsDisableCurrentAim = true;
        }
        else if (mCSVestibule.CurrentPhase == CSVestibuleBase.Phase.Inside_ChangeWeapon)
        {
            mIsDisableCurrentAim = false;
        }

        // Hand to Hand
        HandToHand.Move move = mHandToHand.SelectMove();
        if (move != null)
        {
            // A move with StartAutomatically fires as soon as SelectMove offers it. Other moves
            // need the HandToHand button in the same frame.
            if (move.StartAutomatically || InputMap.IsButtonDown(InputVirtualButtons.HandToHand))
            {
                mController.TUTORIALHACK_CurrentStealthKillPerformIsStealthy = HandToHand.MoveTypeIsStealth(move.Type);
                if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.StealthKill))
                {
                    LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.StealthKill);
                    mHandToHand.StartMove(move);
                    mIsDisableCurrentAim = true; // HACK: Immediately turn off aiming when move commences
                }
            }
        }

        if (mCSVestibuleLastPhase != mCSVestibule.CurrentPhase)
        {
            switch (mCSVestibule.CurrentPhase)
            {
                case CSVestibuleBase.Phase.Inside_EnterAiming:
                case CSVestibuleBase.Phase.Exiting:
                    // Only a change into either of these phases notifies the AI. A phase that
                    // stays unchanged calls nothing again.
                    AIFiringPattern.PlayerLeftCover();
                    break;
            }

            mCSVestibuleLastPhase = mCSVestibule.CurrentPhase;
        }

        Gun selectedGun = mWeaponSet.SelectedGun;
        if (selectedGun != null)
        {
            if (IsFireButton() && selectedGun.CurrentAmmo <= 0)
            {
                // Only the first empty-clip trigger pull sets the deadline. Later pulls keep it,
                // so holding fire does not push the reload back. For example, with Time.time at 10
                // and a delay of 0.5, a reload becomes wanted from 10.5.
                if (mDryFireReloadTime == 0f)
                {
                    mDryFireReloadTime = Time.time + selectedGun.DryFireReloadDelay;
                }
                
                selectedGun.DryFire();
            }

            // Can only reload if either not in a timed delay after dry fire or clip is empty
            bool wantsReload = (mDryFireReloadTime > 0f && Time.time >= mDryFireReloadTime) ||
                (mController.IsReloadPressed() && selectedGun.CurrentAmmo < selectedGun.ClipSize) ||
                (Configuration.IsEnabled(Configuration.Features.AlwaysAutoReload) && selectedGun.CurrentAmmo == 0);
            bool canReload = selectedGun.CanReload(mCharacter.AmmoStore);
            if (wantsReload && canReload)
            {
                selectedGun.RequestForceReload();
                // Clears the dry-fire deadline, so the next empty trigger pull starts a new delay.
                mDryFireReloadTime = 0f;
            }
        }

        UpdateAiming();
    }

    private void UpdateTouchInput()
    {
        // While weapon-selection touches are active, no cover gesture is read, including swipes,
        // exits, double taps and swipe direction.
        if (mTouchInput.AreWeaponSelectionTouchesActive())
        {
            return;
        }

        // Workaround to prevent right trigger from firing when tapping left, which then counts as a swipe right.  Not a great way to solve this.
        if (mTouchInput.IsDown(Finger.Index1))
        {
            mDoubleTouch = true;
        }
        else if (mDoubleTouch && !mTouchInput.IsDown(Finger.Index0))
        {
            mDoubleTouch = false;
        }

        bool eitherButtonExits = (mCSVestibule.VestibuleObject != null && mCSVestibule.VestibuleObject.ReverseSwitchInputDirection);

        // Switch in or out of cover
        if (mCSVestibule.CurrentPhase == CSVestibule.Phase.Inside_Switching)
        {
            mSwipedRightTime = 0f;
            mSwipedLeftTime = 0f;

            if (mCSVestibule.IsSwitchingRight)
            {
                // Cancel the switch (and open fire)
                if (mTouchInput.IsSwipeRight())
                {
                    if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                    {
                        mCSVestibule.RequestedAction = CSVestibuleBase.Action.DiveRight;
                    }
                    mSwipeMoveState = SwipeMoveStates.RunRight;
                }
                else if (mTouchInput.IsSwipeLeft())
                {
                    mIsExitSwipe = false;
                    mCSVestibule.RequestedAction = CSVestibuleBase.Action.CancelSwitch;
                }
            }
            else
            {
                // Cancel the switch (and open fire)
                if (mTouchInput.IsSwipeLeft())
                {
                    if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                    {
                        mCSVestibule.RequestedAction = CSVestibuleBase.Action.DiveLeft;
                    }
                    mSwipeMoveState = SwipeMoveStates.RunLeft;
                }
                else if (mTouchInput.IsSwipeRight())
                {
                    mIsExitSwipe = false;
                    mCSVestibule.RequestedAction = CSVestibuleBase.Action.CancelSwitch;
                }
            }
        }
        else
        {
            // Horizontal swipe upward (visor config for ADA Smart Pistol cover mode) - switch left or right
            if (mTouchInput.IsSwipeUpLeft(Finger.Index2))
            {
                if (mCSVestibule.VestibuleObject.IsSwitchAllowed)
                {
                    mCSVestibule.RequestedAction = CSVestibuleBase.Action.SwitchRight;
                }
            }
            else if (mTouchInput.IsSwipeUpRight(Finger.Index2))
            {
                if (mCSVestibule.VestibuleObject.IsSwitchAllowed)
                {
                    mCSVestibule.RequestedAction = CSVestibuleBase.Action.SwitchLeft;
                }
            }

            // Horizontal swipe upward (visor config for ADA Smart Pistol cover mode) - exit left or right
            else if (mTouchInput.IsSwipeLeft(Finger.Index2))
            {
                mIsExitSwipe = true;
                mSwipeMoveState = SwipeMoveStates.RunLeft;
            }
            else if (mTouchInput.IsSwipeRight(Finger.Index2))
            {
                mIsExitSwipe = true;
                mSwipeMoveState = SwipeMoveStates.RunRight;
            }

            // Switch to Visor config (Default config for others tried fingers in reverse)
            else if (!mDoubleTouch)
            {
                if (mTouchInput.IsSwipeLeft())
                {
                    // Double swipe to dive
                    if (Time.time < mSwipedLeftTime + mConfig.DoubleSwipeToleranceSecs)
                    {
                        if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                        {
                            mCSVestibule.RequestedAction = CSVestibuleBase.Action.DiveLeft;
                        }
                        mSwipeMoveState = SwipeMoveStates.RunLeft;
                    }
                    else
                    {
                        mSwipedLeftTime = Time.time;
                        mSwipedRightTime = 0f;

                        // With eitherButtonExits, a left swipe tries a right switch, matching the
                        // swapped stick mapping in Update.
                        if (eitherButtonExits)
                        {
                            TrySwitchRight();
                        }
                        else
                        {
                            TrySwitchLeft();
                        }
                    }
                }
                else if (mTouchInput.IsSwipeRight())
                {
                    // Double swipe to dive
                    if (Time.time < mSwipedRightTime + mConfig.DoubleSwipeToleranceSecs)
                    {
                        if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Dive))
                        {
                            mCSVestibule.RequestedAction = CSVestibuleBase.Action.DiveRight;
                        }
                        mSwipeMoveState = SwipeMoveStates.RunRight;
                    }
                    else
                    {
                        mSwipedRightTime = Time.time;
                        mSwipedLeftTime = 0f;

                        if (eitherButtonExits)
                        {
                            TrySwitchLeft();
                        }
                        else
                        {
                            TrySwitchRight();
                        }
                    }
                }
                else if (mTouchInput.IsSwipeUp())
                {
                    mIsExitSwipe = true;
                    mSwipeMoveState = SwipeMoveStates.Stop;
                }
            }

            // Skipped when a throwback grenade was found on the previous frame, so that double tap
            // is left to CheckForGrenadeThrowback.
            if (mAvailableThrowbackObject == null && mTouchInput.IsDoubleTap(Finger.Index0))
            {
                mIsExitSwipe = true;
                mSwipeMoveState = SwipeMoveStates.Stop;
            }
        }

        // If player in cover with no visor, touches aim stick (or fires normally), allow them keep going without exiting by lifting their finger).
        // On the other hand, if touch goes up and none of the above, leave cover as if player double-tapped (after a touch-up).
        if (mTouchInput.IsAimStick())
        {
            mIsExitSwipe = false;
        }
        else if (mIsExitSwipe && mTouchInput.IsReleased(Finger.Index0))
        {
            // Run and walk states map to a side exit. Any other state, such as Stop from an upward
            // swipe or a double tap, exits straight out.
            switch (mSwipeMoveState)
            {
                case SwipeMoveStates.RunLeft:
                case SwipeMoveStates.WalkLeft:
                    mCSVestibule.RequestedAction = CSVestibuleBase.Action.ExitLeft;
                    break;
                case SwipeMoveStates.WalkRight:
                case SwipeMoveStates.RunRight:
                    mCSVestibule.RequestedAction = CSVestibuleBase.Action.ExitRight;
                    break;
                default:
                    mCSVestibule.RequestedAction = CSVestibuleBase.Action.Exit;
                    break;
            }
        }

        // Hand to hand (TOUCH ONLY)
        if (mTouchInput.IsDoubleTap(Finger.Index0))
        {
            HandToHand.Move move = mHandToHand.SelectMove();
            if (move != null)
            {
                mController.TUTORIALHACK_CurrentStealthKillPerformIsStealthy = HandToHand.MoveTypeIsStealth(move.Type);
                if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.StealthKill))
                {
                    LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.StealthKill);
                    mHandToHand.StartMove(move);
                    mIsDisableCurrentAim = true; // HACK: Immediately turn off aiming when move commences
                }
            }
        }

        if (mCSVestibule.CurrentPhase == CSVestibule.Phase.Exiting)
        {
            UpdateSwipeDirection();
        }
    }

    private void TrySwitchLeft()
    {
        // Both checks are needed: the cover state's side test and the vestibule's own switch
        // permission.
        if (mCSVestibule.CanSwitchLeft && mCSVestibule.VestibuleObject.IsSwitchAllowed)
        {
            mCSVestibule.RequestedAction = CSVestibuleBase.Action.SwitchLeft;
        }
    }

    private void TrySwitchRight()
    {
        if (mCSVestibule.CanSwitchRight && mCSVestibule.VestibuleObject.IsSwitchAllowed)
        {
            mCSVestibule.RequestedAction = CSVestibuleBase.Action.SwitchRight;
        }
    }

    public void ClearDisallowedVestibule()
    {
        mDisallowedVestibule = null;
    }

    private void PreventImmediateReentry(Vestibule v)
    {
        mDisallowedVestibule = v;
    }

    public bool CanEnter(Vestibule v)
    {
        // A null vestibule is never enterable, and the one last exited stays refused until
        // ClearDisallowedVestibule runs.
        return (v != null && v != mDisallowedVestibule);
    }

    protected void TryPlayStealthyStinger()
    {
        // The stealth cue plays only when at least this many characters are visible on screen and
        // none of them targets the player.
        const int oppositionToStingerThreshold = 3;

        int count = 0;
        bool playerTargetedOnScreen = false;
        for (int i = 0; i < CharacterViewportBounds.AllInstances.Count; ++i)
        {
            CharacterViewportBounds bounds = CharacterViewportBounds.AllInstances[i];
            if (bounds != null && bounds.gameObject.activeInHierarchy && bounds.IsOnScreen)
            {
                Senses enemySenses = bounds.GetComponent<Senses>();
                if (enemySenses != null && enemySenses.Target == mController.gameObject)
                {
                    playerTargetedOnScreen = true;
                    // Once any visible character targets the player the loop stops, because the
                    // cue can no longer play.
                    break;
                }

                // Counts every active on-screen character that has viewport bounds, whether or not
                // it has Senses.
                ++count;
            }
        }

        if (!playerTargetedOnScreen && count >= oppositionToStingerThreshold)
        {
            DMUIManager.instance.Play(HudController.Instance.AudioSets.Combat_StealthyInCover);
        }
    }

    bool CheckForGrenadeThrowback()
    {
        // This refreshes the popup every frame a grenade is in range. When there is none, the
        // popup is hidden.
        mAvailableThrowbackObject = FindGrenadeForThrowback();
        if (mAvailableThrowbackObject != null)
        {
            float detonateTimerPercent = mAvailableThrowbackObject.DetonateTimerPercent;
            float interactWindowLower = mAvailableThrowbackObject.InteractWindowLower;
            float interactWindowUpper = mAvailableThrowbackObject.InteractWindowUpper;
            if (mPlayerHUDIcons != null)
            {
                mPlayerHUDIcons.ShowGrenadePopup(detonateTimerPercent, interactWindowLower, interactWindowUpper);
            }

            if (InputMap.IsButtonPressed(InputVirtualButtons.HandToHand) || mTouchInput.IsDoubleTap(Finger.Index0) || mTouchInput.IsDoubleTap(Finger.Index1))
            {
                CSRethrowGrenade rethrowGrenade = mCharacter.State<CSRethrowGrenade>();
                if (!rethrowGrenade.IsActive())
                {
                    // The lower bound is inclusive and the upper bound exclusive. With a window of
                    // 0.4 to 0.7, a press at 0.55 succeeds and a press at exactly 0.7 fails.
                    bool windowHit = detonateTimerPercent >= interactWindowLower && detonateTimerPercent < interactWindowUpper;

                    // The grenade's detonation is rescheduled to WinDetonationTime and it is
                    // handed to the rethrow state whether or not the window was hit. Only the
                    // Success or Failure call differs.
                    mAvailableThrowbackObject.Detonate(mController.RethrowGrenadeConfig.WinDetonationTime);
                    rethrowGrenade.Push(mAvailableThrowbackObject);

                    if (windowHit)
                    {
                        rethrowGrenade.Success();
                    }
                    else
                    {
                        rethrowGrenade.Failure();
                    }

                    // Returning true makes Update skip dive input in the frame the throwback
                    // starts.
                    return true;
                }
            }
        }
        else
        {
            DisableGrenadeThrowbackIcon();
        }

        return false;
    }

    void DisableGrenadeThrowbackIcon()
    {
        if (mPlayerHUDIcons != null)
        {            
            mPlayerHUDIcons.HideGrenadePopup();
        }
    }

    Bullet FindGrenadeForThrowback()
    {
        // Returns the first match in the order FindGameObjectsWithTag returns them, not the
        // nearest one. This tag search runs every frame while in cover.
        GameObject[] projectiles = GameObject.FindGameObjectsWithTag("Projectile");
        for (int i = 0; i < projectiles.Length; ++i)
        {
            GameObject projectile = projectiles[i];

            Bullet bullet = projectile.GetComponent<Bullet>();
            if (bullet != null)
            {
                // Projectiles fired by this character are skipped, so the player cannot throw back
                // their own grenade.
                if (bullet.Instigator == mCharacter.gameObject)
                {
                    continue;
                }
            }

            if (projectile.GetComponent<Throwable>() != null)
            {
                float distance = Vector3.Distance(projectile.transform.position, mCharacter.transform.position);
                if (distance <= GrenadeThrowbackRadius)
                {
                    // A Throwable without a Bullet component returns null here, which the caller
                    // treats as no grenade in range.
                    return bullet;
                }
            }
        }

        return null;
    }

    public override void DamageEventHandler(object sender, Health.DamageEventArgs e)
    {
        if (mConfig.DamageKnocksPlayerOutOfAim)
        {
            // Only disables aiming here. Whether aiming is enabled again is left to the
            // weapon-change logic in Update and to the base state.
            mIsDisableCurrentAim = true;
        }
    }
}
