/*
 * Provides the shared base for character states that put a character into a vestibule and drive it
 * through entering, idling, switching sides, aiming and exiting. Per-visit progress lives in a
 * VestibuleStateData object held in mData, and every property and helper here reads or writes it,
 * so mData must be set before any of them is used. Animation names come from a table indexed by
 * cover type, facing side and phase, and player or AI tables are chosen once in the constructor.
 * Camera push/pop and collider save/resize/restore helpers keep their state in mData so they can
 * be paired across phases. Damage queries combine the current phase with an angle test against the
 * character's forward direction.
 */
using UnityEngine;

public class CSVestibuleBase : Character.CharacterFSM.CharState
{
    public CSVestibuleBase( Character.CharacterFSM fsm, Character Character, Config config )
        : base( fsm, Character )
    {
        mConfig = config;

        // Characters carrying an AIController use the AI animation table for the life of this
        // state; all others keep the player table set in the field initializer.
        if( mCharacter.GetComponent<AIController>() )
            mAnimNames = AIAnimNames;
    }

    /// <summary>
    /// Requested actions are stored in mData.RequestedAction and left for other code to act on;
    /// this class only stores and exposes them.
    /// </summary>
    public enum Action
    {
        None,
        Exit,
        ExitLeft,
        ExitRight,
        DiveLeft,
        DiveRight,
        SwitchLeft,
        SwitchRight,
        NextWeapon,
        PreviousWeapon,
        SelectWeapon,
        CancelSwitch,
    }

    /// <summary>
    /// The order of these values is load-bearing: each phase's integer value is the third index
    /// into the animation tables, so each table row holds one entry per phase in this exact order.
    /// </summary>
    public enum Phase
    {
        Outside,
        Entering,
        Dive_Entering,
        Inside,
        Inside_Switching,
        Inside_SwitchingCover,
        Inside_Reload,
        Inside_ChangeWeapon,
        Inside_EnterAiming,
        Inside_Aiming,
        Inside_ExitAiming,
        Inside_MeleeReady,
        Inside_HitReact,
        Exiting,
    }

    [System.Serializable]
    public class Config
    {
        public float EnterAimTime = 1.0f/3.0f;
        public float ExitAimTime = 1.0f/3.0f;
        public float EnterInterrupt = 1f;
        public float DiveEnterInterrupt = 1f;
        public float CoverSwitchTime = 1f;
        public float CoverSwitchCancel = 0.1f;
        public float CoverSwitchInterrupt = 0.9f;
        public CoverCameraConfig CurrentCameraConfig;
        public float EnterCoverCameraCut = 0.5f;
        public float SwitchCoverCameraCut = 0.5f;
        public float IdleReloadTime = 3f;
        /// <summary>
        /// The default of -1 turns bullet protection off, because IsHiddenFrom only runs its angle
        /// test when this value is above zero.
        /// </summary>
        public float DamageProtectAngleDegrees = -1f;
        public bool UseVestibulePopOffsets = true;
        public float DiveToCoverDistance;
        public bool UseFullHitReaction = true;
    }

    [System.Serializable]
    public class CoverCameraConfig
    {
        public CoverCameraType LookCamera;
        public CoverCameraType AimCamera;
    }

    public enum CoverCameraType
    {
        None,
        CoverDefinedStatic,
        CoverDefinedDynamic,
        CustomStatic,
        CustomDynamic,
    }

    /// <summary>
    /// Holds the state kept per cover visit: the active vestibule, requested action, phase, facing,
    /// whether a camera was pushed, and the collider shape saved before it was resized.
    /// </summary>
    public class VestibuleStateData
    {
        public Vestibule VestibuleObject;
        public Action RequestedAction;
        public int RequestedWeaponIndex;
        public Phase Phase;
        public Vestibule.Side Facing;
        public bool CameraActive;
        public float StoredRadius;
        public float StoredHeight;
        public Vector3 StoredCenter;
        public WeaponSet WeaponSet;
    }

    protected VestibuleStateData mData;
    protected Config mConfig;

    public Action RequestedAction
    {
        get { return mData.RequestedAction; }
        set { mData.RequestedAction = value; }
    }
    public int RequestedWeaponIndex
    {
        get { return mData.RequestedWeaponIndex; }
        set { mData.RequestedWeaponIndex = value; }
    }
    public Phase CurrentPhase
    {
        get { return mData.Phase; }
        protected set
        {
            mData.Phase = value;
            // Changing phase restarts TimeActive at zero, so timers measured against TimeActive
            // count from the start of the new phase; this happens even when the same phase is set
            // again.
            TimeActive = 0;
        }
    }
    public Vestibule VestibuleObject
    {
        get { return mData.VestibuleObject; }
        protected set
        {
            mData.VestibuleObject = value;
            // Clearing the vestibule leaves MostRecentVestibuleObject pointing at the last
            // non-null one, so the previous cover stays reachable after leaving it.
            if( value != null )
                MostRecentVestibuleObject = value;
        }
    }

    public bool CanExitFromCurrentPhase
    {
        get
		{
			// Only the two entering phases block an exit; every other phase, Outside included,
			// reports true.
			return ( CurrentPhase != Phase.Entering && CurrentPhase != Phase.Dive_Entering );
        }
    }

    public bool AllowedToDrawAimingReticule
    {
        get
        {
            return ( CurrentPhase != Phase.Outside && CurrentPhase != Phase.Entering && 
                     CurrentPhase != Phase.Dive_Entering && CurrentPhase != Phase.Exiting && 
                     CurrentPhase != Phase.Inside_Switching && CurrentPhase != Phase.Inside_SwitchingCover );
        }
    }

    public Vestibule MostRecentVestibuleObject { get; private set; }

    public Vestibule.Side CurrentFacing { get { return mData.Facing; } }

    public bool IsLeftSyncOnLeft
    {
        get
        {
            // Compares world X positions of the two sync points, so the answer follows how the
            // vestibule is placed in the world; both sync objects must exist or this throws.
            bool res = VestibuleObject.FaceLeftSync.transform.position.x < VestibuleObject.FaceRightSync.transform.position.x;
            return res;
        }
    }

    public bool CanSwitch
    {
        get
        {
            bool can = false;
            // A switch always moves to the side opposite the current facing, so facing Left asks
            // whether a rightward move is possible and facing Right asks about a leftward one.
            if( VestibuleObject.IsSwitchAllowed )
            {
                if( CurrentFacing == Vestibule.Side.Left )
                    can = CanSwitchRight;
                else
                    can = CanSwitchLeft;
            }
            return can;
        }
    }

    public bool CanSwitchLeft
    {
        get
        {
            // Without both sync points the relative direction is unknown, so neither switch
            // direction is allowed.
            if( !VestibuleObject.FaceLeftSync || !VestibuleObject.FaceRightSync )
                return false;
            // Example: facing Left with the left sync at smaller X gives true != true, so false;
            // if the vestibule is turned so the left sync has the larger X, the same facing gives
            // true.
            return ( CurrentFacing == Vestibule.Side.Left ) != IsLeftSyncOnLeft;
        }
    }

    public bool CanSwitchRight
    {
        get
        {
            if( !VestibuleObject.FaceLeftSync || !VestibuleObject.FaceRightSync )
                return false;
            // The mirror of CanSwitchLeft: with the same inputs exactly one of the two is true
            // whenever both sync points exist.
            return ( CurrentFacing == Vestibule.Side.Left ) == IsLeftSyncOnLeft;
        }
    }

    public bool IsSwitchingLeft
    {
        get
        {
            return CurrentPhase == Phase.Inside_Switching && ( CurrentFacing == Vestibule.Side.Left ) != IsLeftSyncOnLeft; // ie currently right and switching left
        }
    }

    public bool IsSwitchingRight
    {
        get
        {
            // Uses the same comparison as CanSwitchRight, limited to the in-place switching phase;
            // switching cover does not count.
            return CurrentPhase == Phase.Inside_Switching && ( CurrentFacing == Vestibule.Side.Left ) == IsLeftSyncOnLeft;
        }
    }

    public override bool CanAim
    {
        get
        {
            // Aiming is allowed while idling inside and through every stage of the aim transition,
            // but shooting is limited to the settled aiming phase below.
            return CurrentPhase == Phase.Inside || CurrentPhase == Phase.Inside_Aiming || CurrentPhase == Phase.Inside_EnterAiming || CurrentPhase == Phase.Inside_ExitAiming;
        }
    }

    public override bool CanShoot
    {
        get
        {
            return CurrentPhase == Phase.Inside_Aiming;
        }
    }

    /// <summary>
    /// Indexed as [cover type, side, phase]; each block holds a left row then a right row, and a
    /// null or empty entry means that cover has no animation for the phase.
    /// </summary>
    protected string[,,] mAnimNames = PlayerAnimNames;

    private static string[,,] PlayerAnimNames = new string[,,]
        {
            { // high
		        { string.Empty, "high_cover_left_enter", "dive_roll_to_high_cover_left", "high_cover_left_idle", "high_cover_left_to_right_in_place", "high_cover_left_to_right_in_place", "high_cover_left_reload", "high_cover_left_reload", "high_cover_left_to_aim", "high_cover_left_aim", "high_cover_left_to_idle", "high_cover_left_stealth_tell", null, "high_cover_left_exit" },
		        { string.Empty, "high_cover_right_enter", "dive_roll_to_high_cover_right", "high_cover_right_idle", "high_cover_right_to_left_in_place", "high_cover_right_to_left_in_place", "high_cover_right_reload", "high_cover_right_reload", "high_cover_right_to_aim", "high_cover_right_aim", "high_cover_right_to_idle", "high_cover_right_stealth_tell", null, "high_cover_right_exit" }
            },
            { // low
                { string.Empty, "low_cover_left_enter", "dive_roll_to_low_cover_left", "low_cover_left_idle", "low_cover_left_to_right", "low_cover_left_switch_to_right", "low_cover_left_reload", "low_cover_left_reload",  "low_cover_left_to_aim", "low_cover_left_aim", "low_cover_left_to_idle", null, null, "low_cover_left_exit" },
		        { string.Empty, "low_cover_right_enter", "dive_roll_to_low_cover_right", "low_cover_right_idle", "low_cover_right_to_left", "low_cover_right_switch_to_left", "low_cover_right_reload", "low_cover_right_reload", "low_cover_right_to_aim", "low_cover_right_aim", "low_cover_right_to_idle", null, null, "low_cover_right_exit" }
            },
            { // standing
                { string.Empty, "low_cover_left_enter", "dive_roll_to_low_cover_left", "low_cover_left_idle", "low_cover_left_to_right", "low_cover_left_switch_to_right", "low_cover_left_reload", "low_cover_left_reload",  "low_cover_left_to_stand_aim", "stand_aim", "low_cover_left_stand_to_idle", null, null, "low_cover_left_exit" },
		        { string.Empty, "low_cover_right_enter", "dive_roll_to_low_cover_right", "low_cover_right_idle", "low_cover_right_to_left", "low_cover_right_switch_to_left", "low_cover_right_reload", "low_cover_right_reload", "low_cover_right_to_stand_aim", "stand_aim", "low_cover_right_stand_to_idle", null, null, "low_cover_right_exit" }
            },
        };

    /// <summary>
    /// In the AI table the right-side rows of the low and standing blocks repeat the left-side
    /// names, so an AI in those covers plays left-side animations whichever way it faces.
    /// </summary>
    private static string[,,] AIAnimNames = new string[,,]
        {
            { // high
		        { string.Empty, "high_cover_left_enter", "dive_roll_to_high_cover_left", "high_cover_left_idle", "high_cover_left_switch_to_right", "high_cover_left_switch_to_right", "high_cover_left_reload", "high_cover_left_reload", "high_cover_left_to_aim", "high_cover_left_aim", "high_cover_left_to_idle", null, null, "high_cover_left_exit" },
		        { string.Empty, "high_cover_right_enter", "dive_roll_to_high_cover_right", "high_cover_right_idle", "high_cover_right_switch_to_left", "high_cover_right_switch_to_left", "high_cover_right_reload", "high_cover_right_reload", "high_cover_right_to_aim", "high_cover_right_aim", "high_cover_right_to_idle", null, null, "high_cover_right_exit" }
            },
            { // low
                { string.Empty, "low_cover_left_enter", "dive_roll_to_low_cover_left", "low_cover_left_idle", "low_cover_left_to_right", "low_cover_left_switch_to_right", "low_cover_left_reload", "low_cover_left_reload",  "low_cover_lowered_idle_to_aim", "low_cover_lowered_aim", "low_cover_lowered_aim_to_idle", null, null, "low_cover_left_exit" },
		        { string.Empty, "low_cover_left_enter", "dive_roll_to_low_cover_left", "low_cover_left_idle", "low_cover_left_to_right", "low_cover_left_switch_to_right", "low_cover_left_reload", "low_cover_left_reload", "low_cover_lowered_idle_to_aim", "low_cover_lowered_aim", "low_cover_lowered_aim_to_idle", null, null, "low_cover_left_exit" }
            },
            { // standing
                { string.Empty, "low_cover_left_enter", "dive_roll_to_low_cover_left", "low_cover_left_idle", "low_cover_left_to_right", "low_cover_left_switch_to_right", "low_cover_left_reload", "low_cover_left_reload",  "low_cover_left_to_aim", "low_cover_left_aim", "low_cover_left_to_idle", null, null, "low_cover_left_exit" },
		        { string.Empty, "low_cover_left_enter", "dive_roll_to_low_cover_left", "low_cover_left_idle", "low_cover_left_to_right", "low_cover_left_switch_to_right", "low_cover_left_reload", "low_cover_left_reload", "low_cover_left_to_aim", "low_cover_left_aim", "low_cover_left_to_idle", null, null, "low_cover_left_exit" }
            },
        };

    /// <summary>
    /// Indexed as [cover type, side]; the standing entry is the same for both sides.
    /// </summary>
    private static string[,] AimConfigs = new string[,]
        {
            { "high_cover_left", "high_cover_right" },
            { "low_cover_left", "low_cover_right" },
            { "stand", "stand" },
        };

    /// <summary>
    /// Index 0 holds the -X unit vector and index 1 the +X unit vector, in the same left-then-right
    /// order as the tables' side index.
    /// </summary>
    protected Vector3[] mSideDirection = new Vector3[2] { new Vector3( -1, 0, 0 ), new Vector3( 1, 0, 0 ) };

    protected string GetAnimName( Vestibule.Type type, Vestibule.Side side, Phase phase )
    {
        // Example: cover type 0, side 0, Phase.Entering (1) returns "high_cover_left_enter" from
        // the player table; any enum value past the table bounds throws IndexOutOfRangeException.
        return mAnimNames[(int)type, (int)side, (int)phase];
    }

    protected string GetAnimName( Phase phase )
    {
        return GetAnimName( VestibuleObject.CoverType, mData.Facing, phase );
    }

    protected string GetAnimName()
    {
        return GetAnimName( VestibuleObject.CoverType, mData.Facing, CurrentPhase );
    }

    protected string GetAimConfig()
    {
        return AimConfigs[(int)VestibuleObject.CoverType, (int)mData.Facing];
    }

    protected float mCharControllerCrouchHeight = 1.0f;

    protected void SaveCharController()
    {
        // These stored values are what the other collider helpers rebuild from, so this must run
        // while the collider still has its normal shape; running it after a resize would make
        // ResetCharController restore the resized shape.
        mData.StoredRadius = ColliderRadius;
        mData.StoredHeight = ColliderHeight;
        mData.StoredCenter = ColliderCenter;
    }

    protected void SetupCharController()
    {
        // Shrinks only the radius to 0.1 and keeps the saved height and center.
        SetColliderState( 0.1f, mData.StoredHeight, mData.StoredCenter );
    }

    protected void SetupCrouchCharController()
    {
        // Example: a saved radius of 0.4 with a crouch height of 1.0 gives a center of (0, 0.6,
        // -0.2) and a radius of 0.2, so the capsule sits 0.1 above the ground and is shifted
        // backwards by half the halved radius.
        Vector3 targetCenter = Vector3.up * ( (mCharControllerCrouchHeight / 2) + 0.1f ) - Vector3.forward * ( mData.StoredRadius / 2f );
        SetColliderState( mData.StoredRadius / 2f, mCharControllerCrouchHeight, targetCenter );
    }

    protected void ResetCharController()
    {
        SetColliderState( mData.StoredRadius, mData.StoredHeight, mData.StoredCenter );
    }

    protected void ResetPlayerAim()
    {
        if( mCharacter != null )
        {
            // Only player-controlled characters have an aim direction to reset; others pass
            // through without effect.
            PlayerController playerController = mCharacter.GetComponent<PlayerController>();
            if( playerController != null )
                playerController.ResetAimDirection();
        }
    }

    protected void PushCamera()
    {
        PushCamera( CurrentFacing, VestibuleObject );
    }

    protected void PushCamera( Vestibule.Side side, Vestibule VestibuleObject )
    {
        // Cameras are only changed for player-controlled characters, so AI characters never touch
        // the camera stack.
        if( mCharacter.GetComponent<PlayerController>() != null )
        {
            GameObject camObj = null;

            if( side == Vestibule.Side.Left && VestibuleObject.FaceLeftCameraObject != null )
                camObj = VestibuleObject.FaceLeftCameraObject;
            else if( side == Vestibule.Side.Right && VestibuleObject.FaceRightCameraObject != null )
                camObj = VestibuleObject.FaceRightCameraObject;

            // Does nothing when the facing side has no camera or its camera is already the active
            // one, so calling this again for the same side adds no blend.
            if( camObj != null && camObj != CameraManager.ActiveCameraObject )
            {
                OverrideCameraClear( camObj );

                // Camera Transition
                CameraTransition clientTransition = VestibuleObject.GetComponent<CameraTransition>();

                // If this state already pushed a camera, the new one replaces it with Switch so
                // the stack keeps a single entry for this vestibule and one PopCamera call removes
                // it.
                if( mData.CameraActive )
                    CameraManager.Switch( camObj, CameraManager.BlendLayers.Base, VestibuleObject.CameraBlendMode, VestibuleObject.CameraBlendTime, VestibuleObject.CameraBlendCurve, clientTransition );
                else
                {
                    CameraManager.Push( camObj, CameraManager.BlendLayers.Base, VestibuleObject.CameraBlendMode, VestibuleObject.CameraBlendTime, VestibuleObject.CameraBlendCurve, clientTransition );
                    // Recording the push is what lets PopCamera pop exactly once and what makes
                    // later pushes become switches.
                    mData.CameraActive = true;
                }
            }
        }
    }

    /// <summary>
    /// Override specific properties on this prefab cameras (ie clear color fullscreen mask)
    /// </summary>
    /// <param name="camObj"></param>
    protected void OverrideCameraClear( GameObject camObj )
    {
        if( camObj != null && VestibuleObject != null && VestibuleObject.CameraClearToBlack )
        {
            // Assume cam objects have camera properties, to store initial state.
            CameraProperties camProps = camObj.GetComponent<CameraProperties>();

            if( camProps == null )
            {
                // When the camera has no CameraProperties yet, one is added and filled from the
                // camera's current settings before they are overridden below.
                camProps = camObj.AddComponent<CameraProperties>();
                camProps.PropertyData = new CameraProperties.Data( camObj.camera );
            }

            // Only the stored property data is changed here; how that data reaches the camera is
            // up to CameraProperties.
            camProps.PropertyData.ClearFlags = CameraClearFlags.SolidColor;
            camProps.PropertyData.ClearColor = Color.black;
        }
    }

    protected void PopCamera()
    {
        // The CameraActive guard keeps repeated calls, or calls without a matching push, from
        // popping a camera this state did not push.
        if( mCharacter.GetComponent<PlayerController>() != null && mData.CameraActive )
        {
            CameraManager.Pop( CameraManager.BlendLayers.Base, VestibuleObject.CameraBlendMode, VestibuleObject.CameraBlendTime );
            mData.CameraActive = false;
        }
    }

    public bool IsHiddenFrom( Vector3 source, Vector3 pos, float hideAngleDegrees )
    {
        // Phases where the character is tucked behind cover; settled aiming, entering or exiting
        // aim, melee ready, hit react, Outside and Exiting are not in the list and never count as
        // hidden.
        bool isHidden = CurrentPhase == Phase.Inside || CurrentPhase == Phase.Inside_Reload
            || CurrentPhase == Phase.Inside_ChangeWeapon || CurrentPhase == Phase.Inside_ExitAiming || CurrentPhase == Phase.Inside_Switching
            || CurrentPhase == Phase.Inside_SwitchingCover || CurrentPhase == Phase.Entering || CurrentPhase == Phase.Dive_Entering;

        // The config angle switches the test on or off, but the comparison below uses the
        // hideAngleDegrees argument.
        if( isHidden && mConfig.DamageProtectAngleDegrees > 0f )
        {
            Vector3 toDamageSourceNormalized = ( source - pos ).normalized;
            Vector3 heroForward = mCharacter.transform.forward;

            float dot = Vector3.Dot( toDamageSourceNormalized, heroForward );
            // Acos returns 0 to 180 degrees. Example: a source straight along the character's
            // forward gives a dot of 1 and 0 degrees, so it is hidden for any angle of 0 or more;
            // a source at 90 degrees to the side is not hidden with a 60 degree limit.
            float degrees = Mathf.Acos( dot ) * Mathf.Rad2Deg;
            if( Mathf.Abs( degrees ) <= hideAngleDegrees )
                return true;
        }

        return false;
    }

    public bool ProtectsFromDamage( DamageInfo damage, Vector3 source, Vector3 pos )
    {
        // Only bullet damage can be blocked; every other damage type returns false whatever the
        // phase or angle.
        bool damageShouldBeProtected = damage.DamType == DamageInfo.DamageTypes.Bullet; // other types not protected

        if( damageShouldBeProtected )
            return IsHiddenFrom( source, pos, mConfig.DamageProtectAngleDegrees );

        return false;
    }

    public override void OnDamage( object sender, Health.DamageEventArgs e )
    {
        // A hit reaction needs the config flag and a single hit larger than the character's
        // trigger amount; an amount exactly equal to it does not trigger one.
        if( mConfig.UseFullHitReaction && e.Amount > mCharacter.HitReactionConfig.TriggerOnTotalDamage )
        {
            if( CurrentPhase == CSVestibuleBase.Phase.Inside || CurrentPhase == CSVestibuleBase.Phase.Inside_Aiming || CurrentPhase == CSVestibuleBase.Phase.Inside_Reload )
            {
                // The active check stops a second hit-react state from being pushed while one is
                // already running.
                if( !State<CSVestibule_HitReact>().IsActive() )
                    State<CSVestibule_HitReact>().Push();
            }
        }

        // The base handler runs on every call, whether or not a hit reaction was pushed.
        base.OnDamage( sender, e );
    }

    public override string GetDebugDisplayString()
    {
        // Appends the current phase to the base debug text, separated by a space.
        return string.Format( "{0} {1}", base.GetDebugDisplayString(), CurrentPhase );
    }


}
