/*
 * Runs a character's aim inside a vestibule as three phases driven from Update: entering, holding
 * and leaving the aim, after which the state completes. Enter starts the enter clip and, for the
 * player, pushes an aim camera. Releasing aim, an exit request or a needed reload leads to
 * ExitAiming, which pops the camera and plays the exit clip. A pop sets mAimCameraIsBlendingOut,
 * which UpdateAimCamera or OnVestibuleExit clears by telling the PlayerController the blend-out is
 * over. With pop offsets on, PopOutInterp eases the world sync point toward a random sideways
 * offset while aiming.
 */
using UnityEngine;

public class CSVestibule_Aim : CSVestibuleBase
{
    enum SyncDirection
    {
        In,
        Out
    }

    /// <summary>
    /// Set in Enter to the sync transform's position and to that position moved sideways by a
    /// random amount. InterpolateSyncPosition blends between the two.
    /// </summary>
    private Vector3 mOffsetSyncPos = Vector3.zero;
    private Vector3 mOriginalSyncPos = Vector3.zero;

    /// <summary>
    /// True from PopAimCamera until the camera manager stops blending or OnVestibuleExit runs.
    /// Whichever comes first sends FinishAimCameraBlendOut and clears the flag.
    /// </summary>
    private bool mAimCameraIsBlendingOut = false;

    /// <summary>
    /// The camera currently pushed. Null means none is pushed, which turns PopAimCamera and the
    /// per-frame camera work into no-ops.
    /// </summary>
    private GameObject mCurrentAimCameraObj = null;
    /// <summary>
    /// Rotation that the edge turn from GetAimCameraRotation is multiplied onto. It is identity
    /// whenever no camera is pushed.
    /// </summary>
    private Quaternion mCurrentAimCameraBaseRotation = Quaternion.identity;

    /// <summary>
    /// Created only for a Player-tagged character and destroyed in OnDestroy.
    /// </summary>
    private GameObject mCustomAimCameraObj = null;
    private CameraProperties mCustomAimCameraProperties = null;

    //Cached to avoid common places auditing for CSFSM.GetComponent() invocations.
    private PlayerController mPlayerController = null;

    /// <summary>
    /// Progress of the sideways pop-out, from 0 to 1, before easing by InterpFunc.
    /// </summary>
    private float PopOutInterp;

    public CSVestibule_Aim(Character.CharacterFSM fsm, Character Character, CSVestibuleBase.Config config, CSVestibuleBase.VestibuleStateData data)
        :base(fsm,Character,config)
    { 
        mData = data;

        // Runs after the base constructor, so mCharacter is already set for the tag check.
        InitAimCameraObj();

        AllowHitReactionOverlay = true;
    }

    public override bool CanAim		{ get { return true; } }
    public override bool CanShoot	{ get { return true; } }

    public override void OnDestroy()
    {
        if(mCustomAimCameraObj != null)
        { 
            GameObject.Destroy(mCustomAimCameraObj);
            mCustomAimCameraObj			= null;
            mCustomAimCameraProperties	= null;
        }

        mPlayerController			= null;
        mCurrentAimCameraObj		= null;
        mData						= null;
        
        base.OnDestroy();
        
        return;
    }

    protected override void Enter(FSM.FSMState PreviousState)
    {
        // Aim cameras are the player's; other characters aim without one.
        if(mPlayerController != null)
        {
            PushAimCamera();
        }

        CurrentPhase = CSVestibuleBase.Phase.Inside_EnterAiming;

        string AnimName = GetAnimName();

        //Play a long idle in a looping state. Call it's start.
        if(AnimName.Length > 0)
        {
			AnimationState animState = mCharacterAnim.Play(AnimName);
            // Scales the clip so it lasts EnterAimTime. For example, a 1.2 s clip with
            // EnterAimTime 0.4 plays at speed 3.
            animState.speed = animState.length / mConfig.EnterAimTime;
        }
        else
        {
            //Get a new start animation in the same state if no explicit state was provided
            AnimName = GetAnimName(CSVestibuleBase.Phase.Inside_Aiming);

            //Just set the end time of this blend to ignore whatever the global blend configuration might be.
            mCharacterAnim.Play(AnimName, mConfig.EnterAimTime);
        }

        mCharacterAim.SelectAimConfig(GetAimConfig());

		// With BlindAim enabled, this state leaves AimAllowed as it is, both here and in Exit.
		if(!Configuration.IsEnabled(Configuration.Features.BlindAim))
		{
			mCharacterAim.AimAllowed = true;
		}

        if(mConfig.UseVestibulePopOffsets)
        {
            Transform SyncTrans = mData.Facing == Vestibule.Side.Left ? VestibuleObject.FaceLeftSync : VestibuleObject.FaceRightSync;

            // Random offset along the sync transform's right axis, between minus the left extent
            // and plus the right extent for the facing side. Extents of 0.2 and 0.5 give a value
            // from -0.2 to 0.5.
            float RightOffset = mData.Facing == Vestibule.Side.Left ? 
                                Random.Range(-VestibuleObject.FaceLeftOffsetLeft, VestibuleObject.FaceLeftOffsetRight) : Random.Range(-VestibuleObject.FaceRightOffsetLeft, VestibuleObject.FaceRightOffsetRight);

            mOriginalSyncPos = SyncTrans.position;
            mOffsetSyncPos = mOriginalSyncPos + SyncTrans.right * RightOffset;

            // The sync starts at the unshifted point with no blend. The shift is then applied each
            // frame by InterpolateSyncPosition.
            mCharacterAnim.StartWorldSync(mOriginalSyncPos, SyncTrans.rotation, 0);
        }
        
        // Restarts the pop-out from the original point for this entry.
        PopOutInterp = 0.0f;
    }

    protected override void Exit(FSM.FSMState NewState)
    {
        // Does nothing if ExitAiming already popped the camera, because that clears
        // mCurrentAimCameraObj.
        PopAimCamera();

        if(!Configuration.IsEnabled(Configuration.Features.BlindAim))
        {
            mCharacterAim.AimAllowed = false;
        }
    }

    protected override void Uncovered(FSM.FSMState poppedState)
    {
        // Restarts the clip GetAnimName gives once a state pushed on top of this one is popped.
        mCharacterAnim.Play(GetAnimName());
    }

    public override void Update()
    {
        // Runs before the phase switch on every frame, including the frame on which the state
        // completes.
        UpdateAimCamera();

        switch(CurrentPhase)
        {
        case CSVestibuleBase.Phase.Inside_EnterAiming: 
            {
                UpdateEnterAiming();
                break;
            }
        case CSVestibuleBase.Phase.Inside_ExitAiming: 
            {
                UpdateExitAiming();
                break;
            }
        case CSVestibuleBase.Phase.Inside_Aiming: 
            {
                UpdateInsideAiming();
                break;
            }

        // Any other phase ends the state straight away.
        default: SetComplete(); break;
        }

        return;
    }

    private void UpdateEnterAiming()
    {
        InterpolateSyncPosition(SyncDirection.Out);

        // The entry is done when the enter clip finishes or, when the phase has no clip of its
        // own, when the clip blended in over EnterAimTime reaches full weight. Completion is
        // checked first, so on that frame an aim release waits for UpdateInsideAiming on the next
        // frame.
        if(mCharacterAnim.IsFinished() || (GetAnimName().Length == 0 && mCharacterAnim.CurrentAnimState.weight > 0.999999f))
        { 
            CurrentPhase = CSVestibuleBase.Phase.Inside_Aiming;
            mCharacterAnim.Play(GetAnimName());
        }
        else if(!mCharacterAim.AimRequested || RequestedAction == CSVestibuleBase.Action.Exit || ShouldReloadAttachedGunImmediately())
        { 
            ExitAiming();
        }

        return;
    }

    private void UpdateInsideAiming()
    {
        InterpolateSyncPosition(SyncDirection.Out);

        if(!mCharacterAim.AimRequested || RequestedAction == CSVestibuleBase.Action.Exit || ShouldReloadAttachedGunImmediately())
        { 
            ExitAiming();
        }

        return;
    }

    private bool ShouldReloadAttachedGunImmediately()
    {
        // Returns false when any link from the data to the attached gun is missing.
        if(mData != null && mData.WeaponSet != null && mData.WeaponSet.AttachedGun != null)
        {
            return mData.WeaponSet.AttachedGun.ShouldReloadImmediately(mCharacter.AmmoStore);
        }

        return false;
    }

    private void UpdateExitAiming()
    {
        // ExitAiming resets PopOutInterp to 0, and the In direction holds it there, so each frame
        // the sync point is set to the original position.
        InterpolateSyncPosition(SyncDirection.In);

        if(mCharacterAnim.IsFinished() || (GetAnimName().Length == 0 && mCharacterAnim.CurrentAnimState.weight > 0.999999f))
        { 
            SetComplete();
        }

        return;
    }

    private void ExitAiming()
    {
        // Popping first means the PopAimCamera in Exit later finds no camera and does nothing.
        PopAimCamera();

        CurrentPhase = CSVestibuleBase.Phase.Inside_ExitAiming;

        PopOutInterp = 0.0f;

        string AnimName = GetAnimName();

        if(AnimName.Length > 0)
        {
			// Uses a short 0.05 s blend, then the same speed scaling as on entry, so the clip
			// lasts ExitAimTime.
			AnimationState animState = mCharacterAnim.Play(AnimName, 0.05f);
            animState.speed = animState.length / mConfig.ExitAimTime;
        }
        else
        {
            //Get a new start animation in the same state if no explicit state was provided
            AnimName = GetAnimName(CSVestibuleBase.Phase.Inside);

            //Just set the end time of this blend to ignore whatever the global blend configuration might be.
            mCharacterAnim.Play(AnimName, mConfig.ExitAimTime);
        }

        if(mConfig.UseVestibulePopOffsets)
        {
            // The world sync then blends to the facing side's sync transform over ExitAimTime.
            Transform SyncTrans = mData.Facing == Vestibule.Side.Left ? VestibuleObject.FaceLeftSync : VestibuleObject.FaceRightSync;

            //Sync back to 0 over the duration
            mCharacterAnim.StartWorldSync(SyncTrans, mConfig.ExitAimTime);
        }

        return;
    }

    #region Aim Cameras

    protected void InitAimCameraObj()
    {
        // Only the player gets a controller and a custom camera. For everyone else
        // mPlayerController stays null, which Enter checks before pushing a camera.
        if(mCharacter.CompareTag("Player"))
        { 
            mPlayerController = mCharacter.GetComponent<PlayerController>();
            
            mCustomAimCameraObj = new GameObject("Custom Aim Camera");
            mCustomAimCameraProperties = mCustomAimCameraObj.AddComponent<CameraProperties>();
            mCustomAimCameraProperties.PropertyData			= new CameraProperties.Data(1.0f, 50.0f, 35.0f);
        }
    }

    /// <summary>
    /// Turns the camera only when the reticule is within edgeSize of a viewport edge, and the turn
    /// grows linearly to the maximum at the edge. With edgeSize 0.1 and x 0.95, t is (0.95 - 0.9) /
    /// 0.1 = 0.5, giving a yaw of 0.5 * horizRotMax; x 0.05 gives -0.5 * horizRotMax. Mathf.Lerp
    /// clamps t, so positions past an edge hold the maximum.
    /// </summary>
    public static Quaternion GetAimCameraRotation(Vector3 reticuleViewportPos, float horizRotMax, float vertRotMax, float edgeSize)
    {
        Vector3 EulerRotation = Vector3.zero;

        // The right and top tests come first, so they win when edgeSize is above 0.5 and the zones
        // overlap.
        float ViewportHorizMax = 1.0f - edgeSize;

        float ViewportVertMax = 1.0f - edgeSize;


        //Horizontal
        if(reticuleViewportPos.x >= ViewportHorizMax)
        {
            EulerRotation.y = Mathf.Lerp(0.0f, horizRotMax, (reticuleViewportPos.x - ViewportHorizMax) / (edgeSize));
        }
        else if(reticuleViewportPos.x <= edgeSize)
        {
            EulerRotation.y = Mathf.Lerp(-horizRotMax, 0.0f, reticuleViewportPos.x / edgeSize);
        }
        //End Horizontal


        //Vertical
        if(reticuleViewportPos.y >= ViewportVertMax)
        {
            // A reticule near the top gives a negative X rotation, which in Unity tilts the camera
            // up. Near the bottom the positive value tilts it down.
            EulerRotation.x = Mathf.Lerp(0.0f, -vertRotMax, (reticuleViewportPos.y - ViewportVertMax) / (edgeSize));
        }
        else if(reticuleViewportPos.y <= edgeSize)
        {
            EulerRotation.x = Mathf.Lerp(vertRotMax, 0.0f, reticuleViewportPos.y / edgeSize);
        }
        //End Vertical

        return Quaternion.Euler(EulerRotation);
    }

    protected void SetAimCameraTransform()
    {
        if(mCurrentAimCameraObj != null)
        {
            // The position follows the player's root aim camera on each call, while only the
            // rotation carries the edge turn.
            Vector3		rootAimPosition	=	mPlayerController.RootAimCamera.transform.position;
            mCurrentAimCameraObj.transform.position	=	rootAimPosition;
            
            PlayerController.AimConfigData AimConfig = mPlayerController.AimConfig;
            Quaternion AimRotation = GetAimCameraRotation(mPlayerController.ReticuleViewportPosition, AimConfig.CustomCoverAimHorizRotate, AimConfig.CustomCoverAimVertRotate, AimConfig.CustomCoverAimEdgeScreenPercent);            
            // The edge turn is applied in the base rotation's local frame.
            mCurrentAimCameraObj.transform.rotation = mCurrentAimCameraBaseRotation * AimRotation;
        }

        return;
    }

    private bool IsDynamic(CSVestibuleBase.CoverCameraType camType)
    {
        return ((camType == CSVestibuleBase.CoverCameraType.CoverDefinedDynamic)	||
                (camType == CSVestibuleBase.CoverCameraType.CustomDynamic)); 
    }

    protected void PushAimCamera()
    {
        switch(mConfig.CurrentCameraConfig.AimCamera)
        { 
        case CSVestibuleBase.CoverCameraType.CoverDefinedStatic:
        case CSVestibuleBase.CoverCameraType.CoverDefinedDynamic: 
            {
                // Picks the vestibule's camera for the current facing side. If that camera is
                // missing, nothing is pushed.
                mCurrentAimCameraObj = CurrentFacing == Vestibule.Side.Left ? VestibuleObject.AimLeftCameraObject : VestibuleObject.AimRightCameraObject;

                if(mCurrentAimCameraObj != null)
                {
                    OverrideCameraClear(mCurrentAimCameraObj);
                
                    // Kept so PopAimCamera can undo the edge turn that dynamic updates write onto
                    // this shared object.
                    mCurrentAimCameraBaseRotation = mCurrentAimCameraObj.transform.rotation; 
                    
                    //Notify the PlayerController that the camera blend will be occuring.
                    mPlayerController.StartAimCameraBlendIn(IsDynamic(mConfig.CurrentCameraConfig.AimCamera));

                    //Push with default.
                    CameraManager.Push(mCurrentAimCameraObj, CameraManager.BlendLayers.Base, VestibuleObject.CameraBlendMode, mConfig.EnterAimTime, VestibuleObject.CameraBlendCurve, null); 
                }

                break;
            }
        case CSVestibuleBase.CoverCameraType.CustomStatic:
        case CSVestibuleBase.CoverCameraType.CustomDynamic:
            {
                mCurrentAimCameraObj = mCustomAimCameraObj;

                if(mCurrentAimCameraObj != null)
                { 
                    OverrideCameraClear(mCurrentAimCameraObj);
                
                    // The field of view comes from the aim config and the clip planes are copied
                    // from the live camera, so only the angle of view differs from the current
                    // view. This branch needs CameraManager.LiveCamera to be non-null.
                    mCustomAimCameraProperties.PropertyData.FieldOfView = mPlayerController.AimConfig.CustomCoverAimFOV;
                
                    Camera LiveCamera = CameraManager.LiveCamera;

                    mCustomAimCameraProperties.PropertyData.FarClipPlane = LiveCamera.farClipPlane;
                    mCustomAimCameraProperties.PropertyData.NearClipPlane = LiveCamera.nearClipPlane;

                    // The base is the live camera's current rotation, so the edge turn is relative
                    // to the view the player already has. The transform is set before the push so
                    // the blend heads to the right pose.
                    mCurrentAimCameraBaseRotation = LiveCamera.transform.rotation; 
                    
                    //Notify the PlayerController that the camera blend will be occuring.
                    mPlayerController.StartAimCameraBlendIn(IsDynamic(mConfig.CurrentCameraConfig.AimCamera));

                    //Update the current camera as it is dynamic
                    SetAimCameraTransform();

                    //Push with default.
                    CameraManager.Push(mCurrentAimCameraObj, CameraManager.BlendLayers.Base, CameraManager.BlendModes.Slerp, mConfig.EnterAimTime, null, null); 
                }

                break;
            }

        // None, or any type not listed, pushes nothing.
        default: case CSVestibuleBase.CoverCameraType.None: break;
        }

        return;
    }

    protected void PopAimCamera()
    {
        // The order is: end the blend-in, pop with Slerp over ExitAimTime, then start the
        // blend-out. UpdateAimCamera reports the end of the blend-out once blending stops.
        if(mCurrentAimCameraObj != null)
        {
            //Let the PlayerController know that the Blend is completed
            mPlayerController.FinishAimCameraBlendIn(IsDynamic(mConfig.CurrentCameraConfig.AimCamera));

            //Pop
            CameraManager.Pop(CameraManager.BlendLayers.Base, CameraManager.BlendModes.Slerp, mConfig.ExitAimTime, null, null); 

            //Cease being dynamic until the pop is completed
            mPlayerController.StartAimCameraBlendOut(IsDynamic(mConfig.CurrentCameraConfig.AimCamera));

            // A cover-defined camera gets back the rotation it was pushed with, so the next entry's
            // base holds no edge turn.
            if(mCurrentAimCameraObj != mCustomAimCameraObj)
            {
                // The custom camera is skipped, because its base is taken from the live camera on
                // every push.
                mCurrentAimCameraObj.transform.rotation = mCurrentAimCameraBaseRotation;
            }

            //Clear what was the current camera obj and flag the fact that we are now blending out.
            mCurrentAimCameraObj = null;
            mCurrentAimCameraBaseRotation = Quaternion.identity;
            mAimCameraIsBlendingOut = true;
        }
        
        return;
    }

    public void UpdateAimCamera()
    {
        // Also runs for non-player characters, but with no camera and the flag false it does
        // nothing.
        if(mCurrentAimCameraObj != null)
        { 
            //Wait for the blend to complete before refraining from updating the player?
            if(CameraManager.ActiveCameraObject == mCurrentAimCameraObj && !CameraManager.IsBlending)
            { 
                // Sent on every frame while this camera is active and not blending, not just once.
                mPlayerController.FinishAimCameraBlendIn(IsDynamic(mConfig.CurrentCameraConfig.AimCamera));
            }

            // Static types keep the transform set at push time.
            switch(mConfig.CurrentCameraConfig.AimCamera)
            {
            case CSVestibuleBase.CoverCameraType.CoverDefinedDynamic:
            case CSVestibuleBase.CoverCameraType.CustomDynamic:
                {
                    SetAimCameraTransform();
                    break;
                }
            default: break;
            }
        }
        else
        {
            if(mAimCameraIsBlendingOut && !CameraManager.IsBlending)
            {
                mAimCameraIsBlendingOut = false;
                // Sent once, because the flag is cleared first.
                mPlayerController.FinishAimCameraBlendOut(IsDynamic(mConfig.CurrentCameraConfig.AimCamera));
            }
        }
    }

    public void OnVestibuleExit()
    {
        //If we exit the vestibule state, just clear everything out.
        if(mAimCameraIsBlendingOut)
        {
            // Clears a pending blend-out without waiting for the camera manager, so
            // UpdateAimCamera will not send FinishAimCameraBlendOut again.
            mAimCameraIsBlendingOut = false;
            mPlayerController.FinishAimCameraBlendOut(IsDynamic(mConfig.CurrentCameraConfig.AimCamera));
        }
    }

    #endregion

    #region Pop Out

    private static float InterpFunc(float t)
    {
        float u = 1.0f - t;

        // Ease-out curve 1 - (1 - t)^2. A t of 0.5 gives 0.75, while 0 and 1 map to themselves.
        return 1.0f - (u * u);
    }

    private void InterpolateSyncPosition(SyncDirection sync)
    {
        if(mConfig.UseVestibulePopOffsets)
        {
            //Adjust the interpolant
            if(sync == SyncDirection.Out)
            {
                // Rises by frame time over EnterAimTime, clamped to 1. With EnterAimTime 0.5 and
                // 0.02 s frames it takes 25 frames to reach 1.
                PopOutInterp = Mathf.Min(1.0f, PopOutInterp + Time.deltaTime / mConfig.EnterAimTime);
            }
            else
            {
                // Falls at the ExitAimTime rate, clamped to 0.
                PopOutInterp = Mathf.Max(0.0f, PopOutInterp - Time.deltaTime / mConfig.ExitAimTime);
            }

            // Overwrites the sync position every frame while pop offsets are on.
            mCharacterAnim.WorldSyncPos = Vector3.Lerp(mOriginalSyncPos, mOffsetSyncPos, InterpFunc(PopOutInterp));
        }

        return;
    }

    #endregion
}
