/*
 * Manages a character taking cover at a Vestibule and the sub-states used while in cover. The
 * constructor builds one shared data object and registers aim, switch and hit-react sub-states
 * with it. Activate claims ownership of the vestibule and enters the state. Update dispatches on
 * CurrentPhase through entering, inside, reload, weapon-change and exiting phases, and
 * UpdateInside turns the requested action into an exit, dive, weapon change, side switch, reload,
 * aim or melee-ready pose. Exit pops the camera, releases ownership, restores the character
 * controller and detaches any gun that should not stay attached.
 */
using UnityEngine;

public class CSVestibule : CSVestibuleBase
{
    public CSVestibule(Character.CharacterFSM fsm, Character Character, CSVestibuleBase.Config config) : base(fsm, Character, config)
    {
        mData = new CSVestibuleBase.VestibuleStateData();
        // The same data object goes to all three sub-states.
        mAimState = new CSVestibule_Aim(fsm, Character, config, mData);
        mFSM.RegisterState(mAimState);

        mSwitchState = new CSVestibule_Switch(fsm, Character, config, mData);
        mFSM.RegisterState(mSwitchState);

        mHitReactState = new CSVestibule_HitReact(fsm, Character, config, mData);
        mFSM.RegisterState(mHitReactState);

        AllowHitReactionOverlay = true;

        mInventory = Character.GetComponent<Inventory>();
        mHandToHand = Character.GetComponent<HandToHand>();
    }

    /// <summary>
    /// Time.time when Enter last ran.
    /// </summary>
    public float LastCoverEnterTime { get; private set; }

    public override void OnDestroy()
    {
        base.OnDestroy();
        mData = null;
        mAimState = null;
        mSwitchState = null;
        mHitReactState = null;
        mInventory = null;
        mHandToHand = null;
    }

    public void Activate(Vestibule v)
    {
        // A vestibule is usable only when free or already owned by this character; any vestibule
        // held before is released before the new one is claimed.
        if (v.Owner == null || v.Owner == mCharacter)
        {
            if (VestibuleObject != null)
            {
                VestibuleObject.Owner = null;
            }

            v.Owner = mCharacter;
            VestibuleObject = v;
            Activate();
        }
        else
        {
            // An occupied vestibule is refused with an error log and the state is not activated.
            Debug.LogError(string.Format("CSVestibule: character {0} attempting to use vestibule {1} occupied by {2}",
                mCharacter.name, v.name, v.Owner.name));
        }
    }

    public override bool IsActive()
    {
        // Also counts as active while the aim or switch sub-state runs; hit-react is not included.
        return base.IsActive() || mAimState.IsActive() || mSwitchState.IsActive();
    }

    protected override void Enter(FSM.FSMState PreviousState)
    {
        // Without a vestibule nothing below can run, so the state completes at once.
        if (VestibuleObject == null)
        {
            Debug.LogError("Called CSVestibule.Enter() but VestibuleObject is null. This is pretty bad, leaving state");
            SetComplete();
            return;
        }

        mData.CameraActive = false;    // default off
        OverrideSnapToMovementPlane(false);
        SaveCharController();
        LastCoverEnterTime = Time.time;
        // Stored so UpdateReload can tell a fresh aim press from one held since the last frame.
        mWasAimRequested = mCharacterAim.AimRequested;
        StartEnter();

        // Low cover uses the crouched controller shape; any other cover type uses the standing
        // one.
        if (VestibuleObject.CoverType == Vestibule.Type.Low)
        {
            SetupCrouchCharController();
        }
        else
        {
            SetupCharController();
        }
    }

    /// <summary>
    /// Runs when a state pushed above this one is popped; it returns to Inside with the idle clip
    /// for the current facing.
    /// </summary>
    protected override void Uncovered(FSM.FSMState poppedState)
    {
        CurrentPhase = Phase.Inside;
        Transform faceSync = (mData.Facing == Vestibule.Side.Left) ? VestibuleObject.FaceLeftSync : VestibuleObject.FaceRightSync;

        // After a side switch or stealth kill, the clip and sync calls get an extra 0 argument;
        // other pops use the defaults.
        if (poppedState is CSVestibule_Switch || poppedState is CSStealthKill)
        {
            mCharacterAnim.Play(GetAnimName(), 0);
            mCharacterAnim.StartWorldSync(faceSync, 0);
        }
        else
        {
            mCharacterAnim.Play(GetAnimName());
            mCharacterAnim.StartWorldSync(faceSync);
        }
        
        PushCamera();

        // Restarts the idle timer used for the idle reload.
        mInsideStartTime = Time.time;
    }

    public float TimeHiding
    {
        get {
            if (CurrentPhase == Phase.Inside)
            {
                // Example: after 4 seconds in Inside this returns 4; in any other phase it returns
                // 0.
                return Time.time - mInsideStartTime;
            }
            return 0.0f;
        }
    }

    public override void Update()
    {
        // make sure camera transition happens when entering cover while aiming
        if(mAimState != null)
            mAimState.UpdateAimCamera();
        
        // Determine requested facing
        mRequestedFacing = mData.Facing;
        // A switch request flips the requested facing only if that side can be switched to;
        // UpdateInside compares it with CurrentFacing.
        if ((RequestedAction == Action.SwitchLeft && CanSwitchLeft) || (RequestedAction == Action.SwitchRight && CanSwitchRight))
        {
            mRequestedFacing = Vestibule.Opposite(mRequestedFacing);
        }

        mCurrentGun = mData.WeaponSet.SelectedGun;

        // Kept current in every other phase, so the idle reload delay counts from the last frame
        // spent outside Inside.
        if(CurrentPhase != Phase.Inside)
            mInsideStartTime = Time.time;

        switch (CurrentPhase)
        {
            case Phase.Entering: UpdateEntering(); break;
            case Phase.Dive_Entering: UpdateDiveEntering(); break;
            case Phase.Inside:
            // Melee-ready shares the input handling of Inside.
            case Phase.Inside_MeleeReady: UpdateInside(); break;
            case Phase.Inside_Reload: UpdateReload(); break;

            case Phase.Inside_ChangeWeapon:
                if (mCharacterAnim.IsFinished())
                {
                    CurrentPhase = Phase.Inside;
                    mCharacterAnim.Play(GetAnimName());
                }
                // Input is still handled while the weapon-change clip plays.
                UpdateInside();
                break;

            case Phase.Exiting:
                // With blind aim enabled, aiming is blocked for the whole exit clip.
                if(Configuration.IsEnabled(Configuration.Features.BlindAim))
                    mCharacterAim.AimAllowed = false;

                if (mCharacterAnim.IsFinished())
                {
                    SetComplete();
                }
                break;

            case Phase.Outside: break;
        }

        // Saved at the end of the frame for the next frame's fresh-press check.
        mWasAimRequested = mCharacterAim.AimRequested;
    }

    private void UpdateEntering()
    {

        if (mCharacterAnim.IsFinished())
        {
            CurrentPhase = Phase.Inside;
            mCharacterAnim.Play(GetAnimName());
            PushCamera();
        }

        // After EnterInterrupt seconds, inside input runs alongside the enter clip, so input can
        // cut the entry short.
        if (TimeActive > mConfig.EnterInterrupt)
        {
            UpdateInside();
        }

        // Pushes the camera at the cut time if it is not active yet, even before the clip ends.
        if (!mData.CameraActive && TimeActive > mConfig.EnterCoverCameraCut)
        {
            PushCamera();
        }
    }

    private void UpdateDiveEntering()
    {

        // Same flow as UpdateEntering, but DiveEnterInterrupt sets when input is handled.
        if (mCharacterAnim.IsFinished())
        {
            CurrentPhase = Phase.Inside;
            mCharacterAnim.Play(GetAnimName());
            PushCamera();
        }

        if (TimeActive > mConfig.DiveEnterInterrupt)
        {
            UpdateInside();
        }

        if (!mData.CameraActive && TimeActive > mConfig.EnterCoverCameraCut)
        {
            PushCamera();
        }
    }

    private void UpdateInside()
    {
        if(Configuration.IsEnabled(Configuration.Features.BlindAim))
            mCharacterAim.AimAllowed = true;

        ////////// EXIT////////////////
        if (RequestedAction == Action.Exit)
        {
            CurrentPhase = Phase.Exiting;
            mCharacterAnim.Play(GetAnimName());
            PopCamera();
        }
        else if (RequestedAction == Action.ExitLeft)
        {
            // Side exits complete the state at once without an exit clip, unlike the plain exit
            // request, which plays one in Exiting.
            PopCamera();
            SetComplete();
        }
        else if (RequestedAction == Action.ExitRight)
        {
            PopCamera();
            SetComplete();
        }
        else if (RequestedAction == Action.DiveLeft)
        {
            State<CSDive>().Activate(Vector3.left);
        }
        else if (RequestedAction == Action.DiveRight)
        {
            State<CSDive>().Activate(Vector3.right);
        }
        else if (RequestedAction == Action.NextWeapon ||
                 RequestedAction == Action.PreviousWeapon ||
                 RequestedAction == Action.SelectWeapon)
        {
            ////////// CHANGE WEAPON//////////////
            Character.ChangeWeaponDirection dir = Character.ChangeWeaponDirection.SpecificWeapon;
            // Stays -1 unless a specific weapon index was requested.
            int specIndex = -1;
            switch (RequestedAction)
            {
                case Action.NextWeapon: dir = Character.ChangeWeaponDirection.NextWeapon; break;
                case Action.PreviousWeapon: dir = Character.ChangeWeaponDirection.PreviousWeapon; break;
                case Action.SelectWeapon: 
                    dir = Character.ChangeWeaponDirection.SpecificWeapon;
                    specIndex = RequestedWeaponIndex;
                break;
            }
            // Cleared so the change is not repeated on the next update.
            RequestedAction = Action.None;

            CurrentPhase = Phase.Inside_ChangeWeapon;
            mCharacter.ChangeWeapon(dir, specIndex);
            mCurrentGun = mData.WeaponSet.SelectedGun;
            string animName = GetAnimName();
            if (mAnimation[animName] != null)
            {
                mCharacterAnim.Play(animName);
            }
            else
            {
                // Without a clip for the weapon change, the phase falls straight back to Inside.
                CurrentPhase = Phase.Inside;
            }

            // If the new gun can reload, it starts at once and Inside_Reload replaces the
            // weapon-change phase.
            if (mCurrentGun != null && mCurrentGun.CanReload(mCharacter.AmmoStore))
            {
                CurrentPhase = Phase.Inside_Reload;
                mCurrentGun.StartReload(mCharacter.AmmoStore);
            }
        }
        else if (mRequestedFacing != CurrentFacing && VestibuleObject.IsSwitchAllowed)
        {
            ///////// SWITCH STATE/////////
            RequestedAction = Action.None;
            // Pushed above this state; when it pops, Uncovered restores Inside.
            State<CSVestibule_Switch>().Push();
        }
        else
        {
            // auto reload
            if (mCurrentGun != null && mCharacter)
            {
                // Reloads at once when the gun demands it, or after idling longer than
                // IdleReloadTime; a negative IdleReloadTime turns idle reloads off. Example: with
                // IdleReloadTime 2, an idle reload starts after more than 2 seconds in Inside.
                if (mCurrentGun.ShouldReloadImmediately(mCharacter.AmmoStore) ||
                    (mCurrentGun.ShouldReloadWhenIdle(mCharacter.AmmoStore) && (Time.time - mInsideStartTime > mConfig.IdleReloadTime && mConfig.IdleReloadTime >= 0.0)))
                {
                    ////////// RELOAD/////////////
                    CurrentPhase = Phase.Inside_Reload;
                    string animName = GetAnimName();
                    if (mAnimation[animName] != null)
                    {
                        mCharacterAnim.Play(animName);
                    }
                    if (mCurrentGun.ReloadTime > 0 && mCharacterAnim.CurrentAnimState)
                    {
                        // Scales the clip to the reload time: a 1.5 second clip with a 3 second
                        // ReloadTime plays at 0.5 speed.
                        mCharacterAnim.CurrentAnimState.speed = (mCharacterAnim.CurrentAnimState.length / mCurrentGun.ReloadTime);
                    }
                    mCurrentGun.StartReload(mCharacter.AmmoStore);

                    // Returning skips the aim and melee checks for this frame.
                    return;
                }
            }

            if (mCharacterAim.AimRequested && CurrentPhase != Phase.Inside_ChangeWeapon)
            {
                ////////// ACTIVATE AIM /////////
                State<CSVestibule_Aim>().Push();
            }
            else if(mHandToHand != null && GetAnimName(Phase.Inside_MeleeReady) != null)
            {
                // Melee-ready is shown only while HandToHand offers a move, and reverts to Inside
                // when none is offered.
                if(CurrentPhase == Phase.Inside && mHandToHand.SelectMove() != null)
                {
                    CurrentPhase = Phase.Inside_MeleeReady;
                    mCharacterAnim.Play(GetAnimName());
                }
                else if(CurrentPhase == Phase.Inside_MeleeReady && mHandToHand.SelectMove() == null)
                {
                    CurrentPhase = Phase.Inside;
                    mCharacterAnim.Play(GetAnimName());
                }
            }
        }
    }

    private bool IsExitRequested()
    {
        return RequestedAction == Action.Exit || 
            RequestedAction == Action.ExitLeft || 
            RequestedAction == Action.ExitRight || 
            RequestedAction == Action.DiveLeft ||
            RequestedAction == Action.DiveRight;
    }

    private void UpdateReload()
    {
        bool interrupt = false;
        // Interrupted by any exit or dive request, a fresh aim press or an allowed side switch.
        if (IsExitRequested() || (mCharacterAim.AimRequested && !mWasAimRequested) || 
            (mRequestedFacing != CurrentFacing && VestibuleObject.IsSwitchAllowed))
        {
            interrupt = true;
        }

        if (interrupt || (!mCurrentGun.IsReloading && mCharacterAnim.IsFinished()))
        {
            if (mCurrentGun)
            {
                // Passes true only for a normal finish, false for an interruption.
                mCurrentGun.StopReload(interrupt == false);
            }
            CurrentPhase = Phase.Inside;
            mCharacterAnim.Play(GetAnimName());
        }
    }

    protected override void Exit(FSM.FSMState NewState)
    {
        PopCamera();

        if (mAimState != null)
        {
            mAimState.OnVestibuleExit();
        }

        // Ownership is kept only on a transition back to this same state; otherwise the vestibule
        // is released.
        if (NewState != this)
        {
            if (VestibuleObject != null)
            {
                VestibuleObject.Owner = null;
            }
            VestibuleObject = null;
        }

        ResetSnapToMovementPlane();
        mCharacterAim.AimAllowed = false;
        mCharacterAnim.ClearWorldSync();

        ResetCharController();

        // detach primary gun
        if (mData.WeaponSet.AttachedGun)
        {
            InventoryItem weapon = mData.WeaponSet.AttachedGun.GetComponent<InventoryItem>();
            // Items flagged IsAttachOnSelect stay attached; other attached guns are detached on
            // leaving cover.
            if (weapon && weapon.IsAttachOnSelect == false)
            {
                mData.WeaponSet.Detach();
            }
        }
    }

    private void StartEnter()
    {
        CurrentPhase = Phase.Entering;
        mData.RequestedAction = Action.None;
        // Facing comes from the side of the vestibule the character approaches from.
        mData.Facing = VestibuleObject.GetInteractionSide(mCharacter);
        mInsideStartTime = Time.time;

        Transform animationSyncTransform = (mData.Facing == Vestibule.Side.Left) ?
            VestibuleObject.FaceLeftSync : VestibuleObject.FaceRightSync;

        mCharacterAnim.Play(GetAnimName());

        mCharacterAnim.StartWorldSync(animationSyncTransform);

        // Set aim vector straight out
        ResetPlayerAim();

        if (mInventory != null)
        {
            // Read on entry; Update reads the selected gun from it each frame.
            mData.WeaponSet = mInventory.GetItemSet<WeaponSet>();
        }
    }

    /// <summary>
    /// The aim request as of the previous frame.
    /// </summary>
    bool mWasAimRequested;

    CSVestibule_Aim mAimState;
    CSVestibule_Switch mSwitchState;
    CSVestibule_HitReact mHitReactState;

    Vestibule.Side mRequestedFacing;
    Gun mCurrentGun;
    Inventory mInventory;
    HandToHand mHandToHand;

    float mInsideStartTime;
}
