/*
 * Crouching for a character. On entry it shrinks the collider and selects the "crouch" aim config.
 * Coming from another crouch, vent or ledge-grab state, it goes straight to the crouch idle;
 * otherwise it plays the crouch-down clip. Callers drive it by setting RequestedPhase and
 * Direction. Update moves CurrentPhase toward the request only when the current clip allows it,
 * and turns the character toward Direction on every call. Standing up is gated by CanStandUp. Exit
 * restores the collider and root-motion mode and clears the direction.
 */
#pragma warning disable
using DarkTonic.MasterAudio;
using UnityEngine;

public class CSCrouch : Character.CharacterFSM.CharState, IReloadState
{
    [System.Serializable]
    public class Config
    {
        /// <summary>
        /// Collider shape while crouched. Enter applies it through SetColliderState and Exit undoes
        /// it with ResetColliderState.
        /// </summary>
        public float CrouchCollisionHeight = 1.3f;
        public float CrouchCollisionRadius = 0.25f;
        public Vector3 CrouchCollisionCenter = new Vector3 (0, 0.75f, 0.2f);
        
        /// <summary>
        /// Clip time in seconds. Walk and Exit requests may cut into the crouch-down clip only
        /// after the enter time. Past the exit time, the crouch-up clip marks the state
        /// interruptible.
        /// </summary>
        public float CrouchEnterInterruptTime = 0.2f;
        public float CrouchExitInterruptTime = 0.2f;
        
        /// <summary>
        /// The clearance sphere for standing sits this high above the feet. Height plus radius also
        /// sets the length of the upward ray in TestSpace, for example 1.75 + 0.25 = 2 units.
        /// </summary>
        public float StandupTestHeight = 1.75f;
        public float StandupTestRadius = 0.25f;
        
        /// <summary>
        /// Applied as the playback speed of the walk clip's animation state, not as a velocity.
        /// </summary>
        public float CrouchMovementSpeed = 1.5f;
    }

    CSCrouch.Config mConfig;

    public CSCrouch(Character.CharacterFSM fsm, Character Character, Config config) : base (fsm, Character)
    {
        mConfig = config;
    }
    
    public Phases CurrentPhase { get; private set; }
    /// <summary>
    /// Update copies this into CurrentPhase only when the transition rules allow it, so the two can
    /// differ for several updates.
    /// </summary>
    public Phases RequestedPhase { get; set; }
    
    Vector3 mDirection;
    public Vector3 Direction
    {
        get
        {
            return mDirection;
        }
        
        set
        {
            // Removes the vertical part so facing stays horizontal: (1, 1, 0) becomes (1, 0, 0).
            // The result is not normalized.
            mDirection = value - Vector3.Project (value, Vector3.up);
        }
    }
    
    public const string EnterAnimation = "crouch_down";
    public const string ExitAnimation = "crouch_up";
    
    public const string IdleAnimation = "crouch_idle";
    public const string WalkAnimation = "crouch_walk";

    public bool CanStandUp ()
    {
        return CanStandUp (Vector3.zero);
    }

    /// <summary>
    /// The offset is in the character's local space and is rotated before being added to the test
    /// point. The result is true only when neither the sphere nor the upward ray from the feet
    /// meets a blocking collider.
    /// </summary>
    public bool CanStandUp (Vector3 offset)
    {
        var wc_pos = mCharacter.transform.position + mCharacter.transform.up * mConfig.StandupTestHeight;
        
        wc_pos += mCharacter.transform.rotation * offset;
        
        return TestSpace (mCharacter.transform.position, wc_pos, mConfig.StandupTestRadius);
    }

    public enum Phases
    {
        Enter,
        Idle,
        Walk,
        Exit,
    }

    protected override void Enter (FSMState PreviousState)
    {
        SetColliderState (mConfig.CrouchCollisionRadius,
                          mConfig.CrouchCollisionHeight,
                          mConfig.CrouchCollisionCenter);
        
        CharacterAim aim = mCharacter.GetComponent <CharacterAim> ();
        
        if (aim != null)
            aim.SelectAimConfig ("crouch");
            
        // From these states the character is already low, so the crouch-down clip is skipped.
        if (PreviousState == this.State <CSCrouch> ()
            || PreviousState == this.State <CSVent> ()
            || PreviousState == this.State <CSLedgeGrab> ())
        {
            mCharacterAnim.Play (IdleAnimation);
            
            CurrentPhase = Phases.Idle;
        }
        else
        {
            mCharacterAnim.Play (EnterAnimation);
            
            CurrentPhase = Phases.Enter;
            
            // If the crouched collider's space is blocked, the character is world-synced backward
            // by the difference in forward reach. For example, crouched center z 0.2 + radius 0.25
            // = 0.45, minus current center z 0 + radius 0.25, gives 0.2 units back.
            Vector3 wc_center = mCharacter.transform.position 
                                + mCharacter.transform.rotation 
                                * mConfig.CrouchCollisionCenter;
            
            if (! TestSpace (mCharacter.transform.position, wc_center, mConfig.CrouchCollisionRadius))
            {
                float offset = Vector3.Project (mConfig.CrouchCollisionCenter, Vector3.forward).magnitude
                             + mConfig.CrouchCollisionRadius;
                
                // mCCCenter and mCCRadius hold the collider shape in use before SetColliderState
                // above took effect.
                offset -= Vector3.Project (mCCCenter, Vector3.forward).magnitude
                        + mCCRadius;
                
                var wc_pos = mCharacter.transform.position - mCharacter.transform.forward * offset;
                
                mCharacterAnim.StartWorldSync (wc_pos, mCharacter.transform.rotation);
            }
        }
        
        // Root motion stays off while entering and idling; only the Walk phase switches to
        // MovementZ.
        mCharacterAnim.Mode = RootMotionMode.None;
        
        // Matching the request to the new phase stops Update from acting on a request left over
        // from an earlier crouch.
        RequestedPhase = CurrentPhase;

        // A Direction set before entry is kept. Otherwise it defaults to the movement-plane side
        // the character faces, or to its current forward.
        if (mDirection.sqrMagnitude == 0)
        {
            if (mCharacterAnim.IsSnapToMovementPlane)
            {
                mDirection = mCharacterAnim.IsFacingRight ? mCharacterAnim.MovementPlaneRight : mCharacterAnim.MovementPlaneLeft;
            }
            else
            {
                mDirection = mCharacter.transform.forward;
            }
        }
    }

    protected override void Exit (FSMState NewState)
    {
        mCharacterAnim.ClearWorldSync ();
        
        mCharacterAnim.Mode = RootMotionMode.MovementZ;
        
        ResetColliderState ();
        
        // Zeroed so the next Enter picks a default unless a caller sets Direction first.
        mDirection = Vector3.zero;
    }

    public override void Update ()
    {
        // Once the Exit phase has started, requests are ignored and the state ends through
        // SetComplete.
        if (RequestedPhase != CurrentPhase
            && CurrentPhase != Phases.Exit)
        {
            switch (RequestedPhase)
            {
            case Phases.Idle:
                // An Idle request during Enter is not applied here, because the Enter phase moves
                // to Idle by itself when its clip ends.
                if (CurrentPhase != Phases.Enter)
                {
                    mCharacterAnim.Mode = RootMotionMode.None;
                    
                    mCharacterAnim.Play (IdleAnimation);
                    
                    CurrentPhase = RequestedPhase;
                }
                
                break;
            
            case Phases.Walk:
                // For example, with the default 0.2 a walk request made 0.1 s into crouch-down
                // stays pending and is retried on later updates.
                if (CurrentPhase != Phases.Enter
                    || mCharacterAnim.CurrentAnimState == null
                    || mCharacterAnim.CurrentAnimState.time >= mConfig.CrouchEnterInterruptTime)
                {
                    mCharacterAnim.ClearWorldSync ();
                    
                    mCharacterAnim.Mode = RootMotionMode.MovementZ;
                    
                    mCharacterAnim.Play (WalkAnimation).speed = mConfig.CrouchMovementSpeed;
                    
                    CurrentPhase = RequestedPhase;
                }
                
                break;
            
            case Phases.Exit:
                if (CurrentPhase != Phases.Enter
                    || mCharacterAnim.CurrentAnimState == null
                    || mCharacterAnim.CurrentAnimState.time >= mConfig.CrouchEnterInterruptTime)
                {
                    // Without headroom the Exit request stays pending and is tested again on the
                    // next Update.
                    if (CanStandUp ())
                    {
                        mCharacterAnim.ClearWorldSync ();
                        
                        mCharacterAnim.Mode = RootMotionMode.None;
                        
                        mCharacterAnim.Play (ExitAnimation);
                        
                        CurrentPhase = RequestedPhase;
                    }
                }
                
                break;
            }
        }
        
        switch (CurrentPhase)
        {
        case Phases.Enter:
            if (mCharacterAnim.IsFinished ())
            {
                mCharacterAnim.ClearWorldSync ();
                
                mCharacterAnim.Play (IdleAnimation);
                
                // RequestedPhase is overwritten too, so a Walk or Exit request made too early in
                // the crouch-down is discarded.
                CurrentPhase = RequestedPhase = Phases.Idle;
            }
            break;
        
        case Phases.Idle:
            break;
            
        case Phases.Walk:
            break;
            
        case Phases.Exit:
            // In the Exit phase, CurrentAnimState is the crouch-up clip started in the transition
            // above.
            if (mCharacterAnim.IsFinished ())
            {
                SetComplete ();
            }
            else if (mCharacterAnim.CurrentAnimState.time >= mConfig.CrouchExitInterruptTime)
            {
                SetInterruptible ();
            }
            
            break;
        }
        
        // Runs in every phase, including Exit.
        mCharacterAnim.RotateTowards (Direction);
    }
    
    /// <summary>
    /// Fails if any blocking collider overlaps the sphere or lies on the upward ray from start. The
    /// ray length always comes from the stand-up settings, even when Enter passes the crouch
    /// radius.
    /// </summary>
    bool TestSpace (Vector3 start, Vector3 center, float radius)
    {
        bool clearance = true;
        
        Collider[] overlaps = Physics.OverlapSphere  (center, radius);
        
        foreach (Collider col in overlaps)
        {
            if (ColliderBlocksForTestSpace (col))
                clearance = false;
        }
        
        RaycastHit[] rayhits = Physics.RaycastAll (start, Vector3.up, mConfig.StandupTestHeight + mConfig.StandupTestRadius);
        
        foreach (RaycastHit ray in rayhits)
        {
            if (ColliderBlocksForTestSpace (ray.collider))
                clearance = false;
        }
        
        return clearance;
    }

    /// <summary>
    /// Trigger colliders are not obstacles, nor are colliders on objects carrying Character,
    /// RagdollCollisionHandler or CharacterHat components. Any character's own collider therefore
    /// never blocks.
    /// </summary>
    bool ColliderBlocksForTestSpace (Collider col)
    {
        return col != null
                && ! col.isTrigger
                && col.GetComponent <Character> () == null
                && col.GetComponent <RagdollCollisionHandler> () == null
                && col.GetComponent <CharacterHat> () == null;
    }

    public void Reload ()
    {
    }

    /// <summary>
    /// Replays the clip of the current phase after a weapon switch. Walk speed is set again on the
    /// state Play returns. Enter and Exit phases are left alone.
    /// </summary>
    public void SwitchWeapon ()
    {
        if (CurrentPhase == Phases.Idle)
        {
            mCharacterAnim.Play (IdleAnimation);
        }
        else if (CurrentPhase == Phases.Walk)
        {
            mCharacterAnim.Play (WalkAnimation).speed = mConfig.CrouchMovementSpeed;
        }
    }
}
