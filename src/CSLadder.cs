using UnityEngine;
using System;



// CSLadder takes over control of the character on ladders.
//    It can climb on, climb off at the top or bottom, or stop.
//    Once ladder is done, gravity is turned back on.
//    After climbing off, it pushes CSReturn to get back onto the movement plane.
public class CSLadder : Character.CharacterFSM.CharState
{
    public enum Actions
    {
        ClimbUp,
        ClimbDown,
        SlideDown,
        Stop
    }

    /// <summary>
    /// Exit compares phases by their numeric order, so ClimbOn and every later phase must stay
    /// declared after Align.
    /// </summary>
    public enum Phase
    {
        Align,     // aligning to ladder for entry
        ClimbOn,   // animating climbing on (from above or below)
        ClimbUp,   // climbing up
        ClimbDown, // climbing down
        ClimbOff,  // animating climbing off (at top or bottom)
        Idle,      // not climbing
        Return     // performing a return to movement plane
    }

    enum LadderEnd
    {
        None,
        Top,
        Bottom
    }

    [System.Serializable]
    public class Config
    {
        // positional offset for CSAlign alignment (position: front of ladder V align offset)
        public Vector3 AlignOffset = new Vector3( 0, 0, -0.491f );

        // offset into mount/dismount cycles to allow interrupt between cycles
        public float OnTopInterruptAfter = 0f;
        public float OnBottomInterruptAfter = 0f;
        public float BottomFastOutInterruptAfter = 0f;
        public float TopFastOutInterruptAfter = 0f;

        // distance of top and bottom cycles to ladder ends
        public float InOutSectionSize = 2f;
        // distance between animation cycles - need to line up start of loop with the ends
        public float InOutTolerance = 0.25f;  // for on and off ladder animations

        // mount and dismount distances for fast out of ladder
        public float BottomFastOutDistance = 2f;
        public float TopFastOutDistance = 2f;

        // distance thresholds for infinite loops
        public float AnimationLoopDistance = 1f;      // leave room to cleanly finish the last animation
        public float AnimationFastLoopDistance = 2f;  // leave room for the end of the animation without an exit.  Must be less than InOutSectionSize

        public float LadderOffGravityDistance = 0.5f; // distance from movement plane to disable gravity and allow character to stand on ground

        public float FloorCheckDistance = 1f;     // distance to check for ground when climbing off the top of the ladder
        public float MaxReturnInterruptDistance = 0.5f;  // allow interrupt of CSReturn after this proximity to the movement plane

        public Vector3 ControllerCenter = new Vector3(0f, 1f, 0.25f );
        public float ControllerHeight = 2f;
        public float ControllerRadius = 0.3f;


    }

    /// <summary>
    /// These ends are read only by IsHiddenFrom, to pick which side of the ladder can still see the
    /// character.
    /// </summary>
    private LadderEnd mClimbOnEnd;   // calculated when CSLadder starts
    private LadderEnd mClimbOffEnd;  // calculated when CSLadder starts

    private Config mConfig;

    private Actions mCurrentAction = Actions.Stop;  // current action: climb up or down, move left or right, or stop
    private Phase mPhase = Phase.Align;  // current phase: idle, align, climb on, climb up/down, climb off, return

    private float mLastAnimTime;   // track the last animation normalized time so we know when a cycle loops
    private float mReturnStartTime;  // track the return start time to force gravity back on after a time

    /// <summary>
    /// TimeActive in seconds after which forward interrupts are accepted; zero never allows one,
    /// since Update requires a value above zero.
    /// </summary>
    private float mInterrupt = 0f;

    public Ladder LadderObject { get; private set; }  // the ladder object we're on - note it has references to both logic and collider objects
    public Actions RequestedAction { get; set; }   // set only by CSController to feed user input back to CSLadder (come here for future transcoding and abstraction)
    public Phase CurrentPhase { get { return mPhase; } } // access to the FSM state and phase for derived behaviors and debugging

    public CSLadder( Character.CharacterFSM fsm, Character Character, Config config ) : base( fsm, Character )
    {
        mConfig = config;
    }

    public void Activate( Ladder l )
    {
        LadderObject = l;
        Activate();
    }

    // Check for being at a transition point at the top
    public bool IsAtTop()
    {
        // Negative distances also pass, so any height above the top transition point counts as at
        // the top.
        return ( DistanceToTop() < mConfig.InOutTolerance );
    }

    // Check for being at a transition point at the bottom
    public bool IsAtBottom()
    {
        // Any height below the bottom plus InOutTolerance counts, including below the bounds.
        return ( DistanceToBottom() < mConfig.InOutTolerance );
    }

    public float DistanceToBottom()
    {
        // NOTE: ladders must be perpendicular to their movement plane
        //          they are always vertical
        float relPos = mCharacter.transform.position.y - LadderObject.GeoBounds.center.y;
        float transitionPos = -LadderObject.GeoBounds.extents.y;

        // Equals the height above the bottom of GeoBounds, e.g. center y 5, extents 4, character
        // at y 1.2 gives 0.2.
        return ( -1f * ( transitionPos - relPos ) );
    }

    public float DistanceToTop()
    {
        // NOTE: ladders must be perpendicular to their movement plane
        //          they are always vertical
        float relPos = mCharacter.transform.position.y - LadderObject.GeoBounds.center.y;
        // The top transition point sits InOutSectionSize below the bounds top, e.g. center 5,
        // extents 4, section 2 puts it at y 7; positive means below it.
        float transitionPos = LadderObject.GeoBounds.extents.y - mConfig.InOutSectionSize;

        return ( transitionPos - relPos );
    }


    #region FSM State Lifecycle Overrides

    // Enter - set things up right, push CSAlign
    protected override void Enter( FSM.FSMState PreviousState )
    {
        // we need to set up the movement plane manually here,
        //    OnLadderStart sets the new plane but needed to disable any controls before the controller Start() event
        OverrideSnapToMovementPlane( false );

        // make sure the animator will allow tricky ladder magic
        mCharacterAnim.GravityEnable = false;

        // tell the ladder that it has an owner
        LadderObject.Owner = mCharacter;

        // set the state for CURRENT transforms
        mCurrentAction = RequestedAction = Actions.Stop;
        mPhase = Phase.Align;

        // no interrupts yet
        mInterrupt = 0f;

        // CSAlign Activate parameters - compute desired orientation and pass at the end of the CSAlign Config
        Vector3 aPos = LadderObject.transform.position + LadderObject.transform.rotation * ( LadderObject.RungOffset + mConfig.AlignOffset );
        aPos.y = mCharacter.transform.position.y;

        // Pushing suspends this state with mPhase still Align, so Uncovered starts ClimbOn when
        // CSAlign pops.
        State<CSAlign>().Push( aPos, LadderObject.transform.rotation, false );
    }


    protected override void Exit( FSM.FSMState NewState )
    {
        // turn gravity back on
        mCharacterAnim.GravityEnable = true;

        ResetSnapToMovementPlane();

        // revert to full control mode
        mCharacterAnim.Mode = RootMotionMode.MovementZ;

        // end syncing
        mCharacterAnim.ClearWorldSync();

        // detach ladder
        LadderObject.Owner = null;

        // return the collider to unobstructed state
        if ( ( int ) mPhase >= ( int ) Phase.ClimbOn )
        {
            ResetColliderState();
        }
    }

    // Respond to coming back
    protected override void Uncovered( FSM.FSMState PopedState )
    {
        // Hit if CSAlign completes - popped back to CSLadder
        switch( mPhase )
        {
            // Any other phase ignores a popped state.
            case Phase.Align:
                ClimbOn();
                break;
            // CSReturn has finished, which ends the whole ladder state.
            case Phase.Return:
                SetComplete();
                break;
        }
    }

    // Update
    public override void Update()
    {
        DMDebug.DrawTransform( mCharacter.transform, 0.25f, Color.cyan );
        // handle interrupt request
        switch ( mPhase )
        {
            case Phase.ClimbOn:
            case Phase.ClimbOff:
                //
                // NOTE: we only support FORWARD interrupts for each animation set because we can't
                //       seem to ensure a BACKWARD interrupt will be close enough to the root motion plane
                //
                if ( mInterrupt > 0 && TimeActive > mInterrupt )
                {
                    switch ( RequestedAction )
                    {
                        case Actions.ClimbDown:
                            ClimbDown();
                            break;
                        case Actions.ClimbUp:
                            ClimbUp();
                            break;
                    }
                }
                break;
            case Phase.ClimbUp:
            case Phase.ClimbDown: 
            case Phase.Idle: 
                // The comparison runs every frame, so a held request keeps being retried until its
                // position checks pass.
                if ( RequestedAction != mCurrentAction )
                {
                    switch ( RequestedAction )
                    {
                        case Actions.ClimbDown:
                            ClimbDown();
                            break;
                        case Actions.ClimbUp:
                            ClimbUp();
                            break;
                        case Actions.Stop:
                            Stop();
                            break;
                    }
                }
                break;
        }
        
        switch ( mPhase )
        {
            // check for animation complete when mounting or dismounting the ladder
            case Phase.ClimbOn:
                // The mount animation must end before the character settles into idle or a climb.
                if ( mCharacterAnim.IsFinished() )
                {
                    // switch to climb phases here if there is a request
                    //        note that user input will only occur on interrupts
                    if ( mCurrentAction == Actions.Stop )
                    {
                        Stop();
                    }
                    else if ( mCurrentAction == Actions.ClimbUp )
                    {
                        ClimbUp();
                    }
                    else if ( mCurrentAction == Actions.ClimbDown )
                    {
                        ClimbDown();
                    }
                }
                break;
            // Idle is an infinite loop that is only left through requested actions
            case Phase.Idle:
                break;
            // Check for fastest state out
            //    if close enough to movement plane, turn gravity on above some distance before it's done
            //    if close enough to the plane, allow an interrupt for the transition to CSReturn from CSLadder
            case Phase.ClimbOff:
            
                // Absolute distance, so it works from either side of the movement plane.
                float distToMoveVert = Mathf.Abs( mCharacterAnim.MovementPlane.GetDistanceToPoint( mCharacter.transform.position ) );
                if ( ( !mCharacterAnim.GravityEnable ) 
                    && ( distToMoveVert < mConfig.LadderOffGravityDistance ) )
                {
                    // Gravity comes back before the animation ends so the character lands on the
                    // ground instead of hovering.
                    mCharacterAnim.GravityEnable = true;
                }
            
                // Both the time offset and closeness to the plane are required, so a following
                // state starts near the movement plane.
                if ( mInterrupt > 0f && TimeActive > mInterrupt && distToMoveVert < mConfig.MaxReturnInterruptDistance )
                {
                    SetInterruptible();
                }

                if ( mCharacterAnim.IsFinished() )
                {
                    // finished, pop into the return state to ensure movement is on the same plane as entry
                    State<CSReturn>().Push();

                    // Setting Return after the push lets Uncovered complete the ladder when
                    // CSReturn pops.
                    mPhase = Phase.Return;

                    // track time in return state for gravity hack
                    mReturnStartTime = Time.time;
                }
                break;
            case Phase.Return:
            
                // make damn sure gravity comes back on
                if ( !mCharacterAnim.GravityEnable && ( Time.time - mReturnStartTime ) > 3f )
                {
                    mCharacterAnim.GravityEnable = true;
                }
            
                break;
        }
    }
    #endregion FSM State Lifecycle Overrides
    //-----------------------------------------------------------------------------


    // Are we at the top or bottom ladder transition zone?
    private bool IsAtTransitionPoint()
    {
        // This checks phase only; the callers do the position checks. Only ClimbOn and Idle allow
        // a fast out.
        if ( mPhase == Phase.ClimbOn || mPhase == Phase.Idle )
        {
            return true;
        }

        return false;
    }

    // The player wants to go up the ladder
    private void ClimbUp()
    {
        // the player wants to to go up - if we're at a transition point close enough to the top and there is floor to land on, climb off the top
        //   always do a fast out top - it's often just a short hop to clear the top
        if ( mPhase != Phase.ClimbUp 
            && IsAtTransitionPoint()
            && Mathf.Abs( DistanceToTop() - mConfig.TopFastOutDistance ) < mConfig.InOutTolerance
            && IsCollisionBelow(mConfig.TopFastOutDistance))
        {
            ClimbOffUp();
        }
    }

    // The player wants to go down the ladder
    private void ClimbDown()
    {
        // the player wants to to go down - if we're at a transition point close enough to the bottom, climb off the bottom
        if ( mPhase != Phase.ClimbDown 
            && IsAtTransitionPoint()
            && Mathf.Abs( DistanceToBottom() - mConfig.BottomFastOutDistance ) < mConfig.InOutTolerance )
        {
            ClimbOffDown ();
        }
    }

    // stop climbing on the ladder
    private void Stop()
    {
        // the player wants to stop on the ladder - if we're not already idle, switch to the idle animation
        if ( mPhase != Phase.Idle && IsAtTransitionPoint() )
        {
            mCharacterAnim.Play( "ladder_idle" ); 
            // Idle uses no root motion and no world sync.
            mCharacterAnim.Mode = RootMotionMode.None;
            mCharacterAnim.ClearWorldSync();
            mPhase = Phase.Idle;

            mCurrentAction = Actions.Stop;
        }
    }

    // Start - play the intro animation
    // NOTE: this will put the character slightly above the movement plane when below the ladder
    private void ClimbOn()
    {
        mPhase = Phase.ClimbOn;

        // play the right on animation for this top or bottom ladder end
        if ( IsAtTop() )
        {
            mClimbOnEnd = LadderEnd.Top;
            mCharacterAnim.Play( "ladder_on_top" );
            mInterrupt = mConfig.OnTopInterruptAfter;
        }
        else if ( IsAtBottom() )
        {
            mClimbOnEnd = LadderEnd.Bottom;
            mCharacterAnim.Play( "ladder_on_bottom" );
            mInterrupt = mConfig.OnBottomInterruptAfter;
        }
        else
        {
            mClimbOnEnd = LadderEnd.None;
            Debug.LogError( "Trying to get on ladder not at top or bottom?", mCharacter );
            SetComplete();
            return;
        }

        mCharacterAnim.Mode = RootMotionMode.MovementRotationXZ;

        // Reset so the interrupt offset is measured from the start of this animation.
        TimeActive = 0f;

        // set up for ladder
        SetColliderState( mConfig.ControllerRadius, mConfig.ControllerHeight, mConfig.ControllerCenter );

        // Identity keeps the sync at the ladder's own rotation.
        StartWorldSync( Quaternion.identity );
    }

    // FAST OUT!  Quit the climb animations and play the exit animation for the top of the ladder - gravity is off so less need to worry about collider surfaces then
    private void ClimbOffUp()
    {
        if ( mPhase != Phase.ClimbOff )
        {
            string animName = "ladder_off_top";

            mCharacterAnim.Play( animName, 0f ); // it looks really funny if we resume the last animation frame, take no chances at frame jumps using Play() with 0 normalized start time
            mCharacterAnim.Mode = RootMotionMode.MovementRotationFull;
            mCharacterAnim.ClearWorldSync();

            mPhase = Phase.ClimbOff;
            mClimbOffEnd = LadderEnd.Top;
            mInterrupt = mConfig.TopFastOutInterruptAfter;

            TimeActive = 0f;

            // alert enemies above us
            AlertEnemiesAbove();
        }
    }

    // Generate some suspicion above us, like hey, there's something going on over there...
    private void AlertEnemiesAbove()
    {
        // put an alert zone just over our head

        // center at the rung plane, up a tad from the center of the ladder
        //    more likely than not, the player character is above the rung plane
        Vector3 center = LadderObject.GeoBounds.center;
        // One unit above the bounds center; z follows the character so the zone sits at its depth.
        center.y++;
        center.z = mCharacter.transform.position.z;

        // Radius is twice mCCRadius.
        Senses.SendTouchEvent( mCharacter.gameObject, center, mCCRadius*2f, StealthDef.StealthReactionType.Alert );
    }

    // FAST OUT!  Quit the climb animations and play the exit animation for the bottom of the ladder - gravity is off so less need to worry about collider surfaces then
    //    unless you're on the first rung with the bottom of the ladder behind you...
    //    you could hit the ground depending where you put your cursor over the ladder...
    private void ClimbOffDown()
    {
        if ( mPhase != Phase.ClimbOff )
        {
            // if we're on the ground, attempt a normal dismount
            if ( IsCollisionAtBottom() )
            {
                string animName = "ladder_off_bottom";

                mCharacterAnim.Play( animName, 0f ); // it looks really funny if we resume the last animation frame, take no chances at frame jumps using Play() with 0 normalized start time
                mCharacterAnim.Mode = RootMotionMode.MovementRotationFull;
                mCharacterAnim.ClearWorldSync();

                mPhase = Phase.ClimbOff;
                mClimbOffEnd = LadderEnd.Bottom;
                mInterrupt = mConfig.BottomFastOutInterruptAfter;

                TimeActive = 0f;
            }
            else
            {
                // no ground below, just let go of the ladder
                mPhase = Phase.Return;
                SetComplete();
            }
        }
    }

    private void StartWorldSync( Quaternion startOrient )
    {
        // get closest movement plane rung
        Vector3 rungPos = ( LadderObject.transform.position + LadderObject.transform.rotation * LadderObject.RungOffset );

        // Rounds the height above the ladder origin to the nearest whole unit, e.g. 2.6 gives 3
        // and 2.4 gives 2; the int cast truncates toward zero.
        float offset = mCharacter.transform.position.y - LadderObject.transform.position.y;

        // NOTE: *important* - these snaps can't be straight floor()ing as it substitutes -0.3 for 0.0
        offset = ( int ) ( offset + 0.5f );
        rungPos.y += offset;

        Quaternion rungRot = LadderObject.transform.rotation;
        // startOrient is applied on top of the ladder rotation.
        rungRot = ( startOrient ) * rungRot;

        mCharacterAnim.StartWorldSync( rungPos, rungRot );
    }

    // Check for a valid collision on the floor
    private bool IsCollisionAtBottom()
    {
        // Bottom center of GeoBounds, moved onto z 0.
        Vector3 footPos = LadderObject.GeoBounds.center + Vector3.down * LadderObject.GeoBounds.extents.y;
        footPos.z = 0f; // ladders are always zero on the movement plane

        int numHits = 0;
        // Starts 0.25 above the foot and reaches 0.5 down, so only ground within 0.25 of the
        // ladder bottom counts; triggers and characters are skipped.
        foreach ( RaycastHit hit in Physics.RaycastAll( footPos + Vector3.up * 0.25f, // HACK: need to improve reliability
                                                        Vector3.down, 
                                                        0.5f ) )
        {
            // if not a trigger and its up to me, colliders or objects without characters are valid
            if ( !hit.collider.isTrigger && hit.collider.GetComponent<Character>() == null )
            {
                numHits++;
            }
        }

        return ( numHits > 0 );
    }

    // Check for a valid collision somewhere below the angle of the top of the ladder
    private bool IsCollisionBelow(float offset)
    {
        // Starts InOutTolerance + offset above the character and FloorCheckDistance back along z,
        // reaching 2 × tolerance down, e.g. tolerance 0.25 and offset 2 accept floor from 1.75 to
        // 2.25 above the feet.
        Vector3 rayDownFrom = mCharacter.transform.position;
        rayDownFrom.y += mConfig.InOutTolerance + offset;
        rayDownFrom.z -= mConfig.FloorCheckDistance;

        float dist = mConfig.InOutTolerance * 2f;

        int numHits = 0;
        foreach ( RaycastHit hit in Physics.RaycastAll( rayDownFrom, Vector3.down, dist ) )
        {
            // if not a trigger and its up to me, colliders or objects without characters are valid
            if ( !hit.collider.isTrigger && hit.collider.GetComponent<Character>() == null )
            {
                numHits++;
            }
        }

        Debug.DrawRay( rayDownFrom, Vector3.down * dist, ( numHits > 0 ? Color.green : Color.red ), 1f );
        return ( numHits > 0 );
    }

    // snap so we're closer to the floor
    private void SnapToTransitionDistance()
    {
        float d = DistanceToBottom();
    
        float dSnapped = ( d - ( int ) ( d + 0.5f ) );    
    
        if ( dSnapped > 0.1 )
        {
            Vector3 pos = mCharacter.transform.position;
            pos.y -= dSnapped;
            mCharacter.transform.position = pos;
        }
    }

    public override string GetDebugDisplayString()
    {
        return string.Format( "{0} {1} {2}", base.GetDebugDisplayString(), CurrentPhase, mCurrentAction );
    }

    // Senses tests call back for each Senses object - disables AI senses if we're hidden from view
    public bool IsHiddenFrom( Senses senses )
    {
        // Idle on a ladder is always hidden.
        if ( CurrentPhase == Phase.Idle )
        {
            return true;
        }

        // Any phase not handled below is visible.
        bool hidden = false;
        // if we're on a bottom climb cycle and senses is above us, then no cigar
        if ( ( ( CurrentPhase == Phase.ClimbOff && mClimbOffEnd == LadderEnd.Bottom )
            || ( CurrentPhase == Phase.ClimbOn && mClimbOnEnd == LadderEnd.Bottom ) ) )
        {
            // A bottom mount or dismount is hidden only from senses higher than one unit below the
            // top.
            hidden = senses.transform.position.y > LadderObject.TopTransform.position.y - 1f;
        }

        // if we're on a top climb cycle and senses is belew us, then no cigar
        if ( ( ( CurrentPhase == Phase.ClimbOff && mClimbOffEnd == LadderEnd.Top )
            || ( CurrentPhase == Phase.ClimbOn && mClimbOnEnd == LadderEnd.Top ) ) )
        {
            // A top mount or dismount is hidden only from senses lower than one unit above the
            // bottom.
            hidden = senses.transform.position.y < LadderObject.BottomTransform.position.y + 1f;
        }

        return hidden;
    }
}
