using UnityEngine;

// CSLedgeGrab takes control of the character while they are grabbing a ledge
public class CSLedgeGrab : Character.CharacterFSM.CharState
{
    /// <summary>
    /// A one-shot request: Update clears it every frame whether or not it was acted on.
    /// </summary>
    public enum Action
    {
        None,
        Climb,
        Drop,
        Jump,
        Attack
    }

    /// <summary>
    /// Grab leads to GrabInterruptible, then Hang. Climb is only accepted from GrabInterruptible or
    /// Hang.
    /// </summary>
    public enum Phase
    {
        Grab,   // grab specific sequence
        GrabInterruptible, // grab is interruptible, supporting another action besides Climb
        Hang,   // hang from the ledge
        Climb, // climbing, non-interruptible phase
        ClimbCrouch, // actual crouching behavior if required to get in
        Attack  // attack a victim
    }



    [System.Serializable]
    public class Config
    {
        // pad colliders to test if we can stand up from a crouch
        public Vector3 StartOffset = new Vector3( 0f, -2.1f, -0.6f );
        public Vector3 CrouchTestOffset = new Vector3( 0f, 0f, 0.5f );

        // pad colliders to test if we're going to have an obstruction coming down from the ledge
        public DMBounds[] VerticalBounds;

        // pad colliders to test if we're blocked by a wall
        public DMBounds[] ForwardBounds;

        // offset into grab animation to allow interrupt
        public float GrabInterruptAfter = 0f;

        // offset into climb animation to transition into a crouch if we're not going to clear below an obstruction
        public float ClimbInterruptAfter = 0f; // set >0 to use

        // offset into climb crouch animation to allow interrupt
        public float ClimbCrouchInterruptAfter = 0f; // set >0 to use

        // ledges lower than this above the character use the turnaround grab animation
        public float PlayDropHeight = 1f;

        public DMBounds[] IgnoreBounds;  // prevent grabs from accessible bounds
    }
    private Config mConfig;
    private CSJump.Config mJumpConfig;

    public Ledge CurrentLedge;
    private Phase mPhase;
    /// <summary>
    /// Records whether the kill anticipation loop is playing, so the hang animation is only swapped
    /// when a victim appears or leaves.
    /// </summary>
    private bool mHasVictim;

    public CSLedgeGrab( Character.CharacterFSM fsm, Character Character, Config config, CSJump.Config jumpConfig ) : base( fsm, Character )
    {
        mConfig = config;
        mJumpConfig = jumpConfig;

        // register the target state
        fsm.RegisterState( new CSLedgeGrab_Target( fsm, Character ) );
    }

    // activate the ledge grab state
    public void Activate( Ledge l )
    {
        CurrentLedge = l;
        mHasVictim = false;
        Activate();
    }

    public Action RequestedAction { get; set; }
    public Phase CurrentPhase { get { return mPhase; } }
    public bool IsAttacking { get { return ( mPhase == Phase.Attack ); } }

    #region FSM State Lifecycle Overrides
    // Enter
    protected override void Enter( FSM.FSMState PreviousState ) 
    {
        // grab frame is locked - setup the collider as if we're grabbing
        SetColliderState( mJumpConfig.CollisionRadius, ColliderHeight, ColliderCenter );
        mCharacterAnim.StartWorldSync( CurrentLedge.transform );
        mCharacterAnim.GravityEnable = false;

        // pick animation we want to play based on the ledge we're using
        string animToPlay;

        // jump grabs are from a forward curve while hitting the object
        if ( PreviousState is CSJump && ( ( CSJump ) PreviousState ).JumpType == CSJump.JumpTypes.Forward )
        {
            animToPlay = CurrentLedge.Wall ? "ledge_grab_forward_wall" : "ledge_grab_forward" ; 
        }
        // Walk - turnaround or drop, based on the height of the ledge
        else if ( CurrentLedge.transform.position.y < mCharacter.transform.position.y + mConfig.PlayDropHeight )
        {
            animToPlay = CurrentLedge.Wall ? "ledge_grab_turnaround_wall" : "ledge_grab_turnaround" ; 
        }
        else
        {
            animToPlay = CurrentLedge.Wall ? "ledge_grab_wall" : "ledge_grab" ; 
        }

        PushCamera();
        mCharacterAnim.Play( animToPlay, 0f ); // normalized start time at 0 so we don't mess up our world offsets
            
        RequestedAction = Action.None;
        // A GrabInterruptAfter of 0 makes the grab interruptible at once.
        mPhase = ( mConfig.GrabInterruptAfter == 0f ? Phase.GrabInterruptible : Phase.Grab );
    }
    protected override void Exit( FSM.FSMState NewState )
    {
        // release
        ResetColliderState();
        mCharacterAnim.ClearWorldSync();
        mCharacterAnim.GravityEnable = true;

        // PopCamera does nothing unless the ledge camera is still active, so this has no effect
        // after Climb has already popped it.
        PopCamera();
    }

    // Update
    public override void Update()
    {
        // Drop and Jump hand off to other states in any phase; Attack needs a victim in range.
        switch ( RequestedAction )
        {
            case Action.Climb:
                if ( mPhase == Phase.GrabInterruptible || mPhase == Phase.Hang )
                {
                    mCharacterAnim.Play( CurrentLedge.Wall ? "ledge_pull_up_wall" : "ledge_pull_up" );
                    PopCamera();
                    mPhase = Phase.Climb;
                    TimeActive = 0f;
                }
                break;
            case Action.Drop:
                State<CSFall>().Activate();
                break;
            case Action.Jump:
                State<CSJump>().Activate( CSJump.JumpTypes.Forward, -mCharacter.transform.forward );
                break;
            case Action.Attack:
                Character victim = CurrentLedge.GetPotentialVictim();
                if ( victim != null )
                {
                    mCharacterAnim.Play( CurrentLedge.Wall ? "ledge_kill_wall" : "ledge_kill" );
                    victim.State<CSLedgeGrab_Target>().Activate( mCharacter, CurrentLedge );
                    mPhase = Phase.Attack;
                }
                break;
        }
        // Input must be re-sent each frame; a request not acted on this frame is dropped.
        RequestedAction = Action.None;
    
        switch ( mPhase )
        {
            case Phase.Grab:
            case Phase.GrabInterruptible:
                // check for offset into cycle to switch to interruptible state
                if ( mConfig.GrabInterruptAfter > 0f && TimeActive > mConfig.GrabInterruptAfter  )
                {
                    mPhase = Phase.GrabInterruptible;
                }

                // check for animation completion
                if ( mCharacterAnim.IsFinished() )
                {
                    // TimeActive is reset so later offsets count from the start of the hang.
                    mCharacterAnim.Play( CurrentLedge.Wall ? "ledge_hang_wall" : "ledge_hang" );
                    mPhase = Phase.Hang;
                    TimeActive = 0f;
                }
                break;
            case Phase.Hang:
                Character curVictim = CurrentLedge.GetPotentialVictim();
                // Plays only when a victim arrives or leaves, so the looping animations are not
                // restarted every frame.
                if ( mHasVictim && curVictim == null )
                {
                    mCharacterAnim.Play( CurrentLedge.Wall ? "ledge_hang_wall" : "ledge_hang" ); // idle when victim wanders away
                    mHasVictim = false;
                }
                else if ( !mHasVictim && curVictim != null )
                {
                    mCharacterAnim.Play( CurrentLedge.Wall ? "ledge_kill_anticipation_wall" : "ledge_kill_anticipation" ); // battle stance when they are in range
                    mHasVictim = true;
                }
                break;
            case Phase.Climb:
            case Phase.ClimbCrouch:
                // check for obstruction - spawn in the crouch state if (1) an obstruction is set and (2) we haven't hit a timing offset
                if ( !State<CSCrouch>().CanStandUp( mConfig.CrouchTestOffset ) )
                {
                    if ( mCharacterAnim.IsFinished() 
                        || ( mConfig.ClimbCrouchInterruptAfter > 0 && TimeActive > mConfig.ClimbInterruptAfter ) )
                    {
                        State<CSCrouch>().Activate();
                    }
                }
                else
                {
                    // With room to stand, a ClimbCrouch phase returns to Climb.
                    mPhase = Phase.Climb;
                    // check for offset into cycle to end state as Interruptible
                    if ( mConfig.ClimbInterruptAfter > 0 && TimeActive > mConfig.ClimbInterruptAfter  )
                    {
                        SetInterruptible();
                    }
                    // check for animation completion
                    if ( mCharacterAnim.IsFinished() )
                    {
                        SetComplete();
                    }
                }
                break;
            case Phase.Attack:
                if ( mCharacterAnim.IsFinished() )
                {
                    mCharacterAnim.Play( CurrentLedge.Wall ? "ledge_hang_wall" : "ledge_hang" );
                    mPhase = Phase.Hang;
                }
                break;
        }
    }
    #endregion FSM State Lifecycle Overrides

    // ---------------------

    // Senses tests call back for each Senses object - disables AI senses if we're hidden from view
    public bool IsHiddenFrom( Senses senses )
    {
        // Pulling up is always visible.
        if ( mPhase == Phase.Climb )
        {
            return false;
        }

        // test height (Grab/GrabInterruptible - activated when below or at their upper torso,
        if ( senses.transform.position.y < mCharacter.GetLookTarget().y && mPhase != Phase.Grab && mPhase != Phase.GrabInterruptible ) 
        {
            return false;
        }

        // DOT test - project ledge forward dot ( cur actor - senses ) - if perpendicular or closer to (-) then they know we exist
        Vector3 v = mCharacter.transform.position - senses.transform.position;
        if( Vector3.Dot(v, mCharacter.transform.forward) > 0f )
        {
            return false;
        }
        
        // the senses can't see us
        return true;

    }

    private void PushCamera()
    {
        // Only player-controlled characters on a ledge with a camera object push the ledge camera.
        if ( mCharacter.GetComponent<PlayerController>() && CurrentLedge.CameraObject )
        {
            CameraManager.Push( CurrentLedge.CameraObject, CameraManager.BlendLayers.Interaction, CameraManager.BlendModes.Slerp, CurrentLedge.CameraTransitionDuration );
        }
    }

    private void PopCamera()
    {
        if ( CurrentLedge.CameraObject && CameraManager.ActiveCameraObject == CurrentLedge.CameraObject )
        {
            CameraManager.Pop( CameraManager.BlendLayers.Interaction, CameraManager.BlendModes.Slerp, CurrentLedge.CameraTransitionDuration );
        }
    }
}
