/*
 * Elevator ride run as phases. It pushes an align state to the entry sync point; when that pops,
 * Uncovered starts the entry clip. Part way in, it triggers the interactable and opens the
 * elevator, or switches to Locked. After the clip it closes the doors, waits for Closed, moves the
 * character to the linked exit elevator's sync point, and waits for those doors to open. The exit
 * clip closes the exit doors, then a pushed return state completes this one when it pops. Exit
 * restores root motion and snapping, deinteracts if needed and closes both elevators.
 */
using System;

using UnityEngine;

public class CSElevator : CSInteract
{
    [System.Serializable]
    public class Config
    {
        public Vector3 TargetOffset = new Vector3(0, 0, 1.5f);
        public float OpenDoorTime = 0.1f;
        public float LockedDoorTime = 0.2f;
        public float CloseDoorTime = 0.2f;
    }
    
    CSElevator.Config mConfig;
    
    public CSElevator (Character.CharacterFSM fsm, Character Character, Config config) : base (fsm, Character)
    {
        mConfig = config;
    }
    
    public enum Phase
    {
        Align,
        Entering,
        Locked,
        Closing,
        Opening,
        Exiting,
        ExitWalk,
    }
    
    Phase mPhase;
    public Phase CurrentPhase
    {
        get
        {
            return mPhase;
        }
    }
    
    Elevator mElevator;

    /// <summary>
    /// True only if interaction took hold, so Exit deinteracts only in that case.
    /// </summary>
    bool mIsInteracting;
    
    Vector3 mTargetPos;
    Quaternion mTargetRot;
    
    /// <summary>
    /// Updated to each sync point as it is used: entry, then this elevator's exit, then the
    /// destination's exit.
    /// </summary>
    public Transform LastElevatorSyncTransform { get; private set; }

    public override void Activate (Interactable i)
    {
        mElevator = i.GetComponent<Elevator> ();
        
        base.Activate (i);
    }
        
    public override bool IsExiting ()
    {
        return mPhase == Phase.Exiting || mPhase == Phase.ExitWalk;
    }
        
    protected override void Enter (FSMState PreviousState)
    {
        OverrideSnapToMovementPlane (false);
        
        mCharacterAnim.Mode = RootMotionMode.MovementRotationXZ;
        
        mIsInteracting = false;
        
        mPhase = Phase.Align;
        
        // Without an EnterSync, the elevator's own transform is used; ExitSync falls back the same
        // way below.
        Transform sync_transform = mElevator.EnterSync;
        
        if (sync_transform == null)
        {
            sync_transform = mElevator.transform;
        }
        
        LastElevatorSyncTransform = sync_transform;
        
        // The push covers this state, and control returns through Uncovered while still in the
        // Align phase.
        this.State <CSAlign> ().Push (sync_transform.position, sync_transform.rotation, false);
    }
        
    /// <summary>
    /// Only Align and ExitWalk react to a popped state; pops in other phases are ignored.
    /// </summary>
    protected override void Uncovered(FSMState PopedState)
    {
        switch (mPhase)
        {
            case Phase.Align:
                mCharacterAnim.Play("elevator_enter");
                mPhase = Phase.Entering;
                break;
            
            case Phase.ExitWalk:
                SetComplete();
                break;
        }
    }

    public override void Update ()
    {
        switch (mPhase)
        {
            case Phase.Entering:
                if (mCharacterAnim.CurrentAnimState.time >= mConfig.OpenDoorTime)
                {
                    InteractableObject.Interact (mCharacter.gameObject);
                    mIsInteracting = InteractableObject.IsInteracting;
                    
                    // A failed interaction or a locked elevator leads to Locked, which backs out
                    // through the return state.
                    if (mIsInteracting
                    && ! mElevator.IsLocked)
                    {
                        mElevator.Open ();
                    }
                    else
                    {
                        mPhase = Phase.Locked;
                    }
                }
            
                if (mCharacterAnim.IsFinished ())
                {
                    mElevator.Close ();
                    mPhase = Phase.Closing;
                    mCharacterAnim.Play("idle_camera", 0);
                
                    Transform syncTransform = mElevator.ExitSync;
                    
                    if (syncTransform == null)
                    {
                        syncTransform = mElevator.transform;
                    }
                
                    LastElevatorSyncTransform = syncTransform;
                
                    // Only rotation is taken from the exit sync now; position changes later, once
                    // the doors have closed.
                    mCharacter.transform.rotation = syncTransform.rotation;
                }
                break;
            
            case Phase.Locked:
                // Backs out after LockedDoorTime seconds of clip or once the clip stops. ExitWalk
                // then waits for the return state to pop.
                if (mCharacterAnim.CurrentAnimState.time >= mConfig.LockedDoorTime
                    || ! mCharacterAnim.IsPlaying ())
                {
                    this.State <CSReturn> ().Push();
                    mPhase = Phase.ExitWalk;
                }
                break;
            
            case Phase.Closing:
                if (mElevator.State == Elevator.States.Closed)
                {
                    // The character is placed at the linked elevator's exit sync point, and that
                    // elevator is told to arrive.
                    Elevator exitElevator = mElevator.ExitElevator;
                    Transform syncTransform = exitElevator.ExitSync;
                    
                    if (syncTransform == null)
                    {
                        syncTransform = exitElevator.transform;
                    }
                    
                    if (CameraManager.Instance != null)
                    {
                        CameraManager.Instance.DisableVolumeFailsafe(0.5f);
                    }
                    
                    LastElevatorSyncTransform = syncTransform;
                    
                    mCharacter.transform.position = syncTransform.position;
                    mCharacter.transform.rotation = syncTransform.rotation;
                    
                    mElevator.ExitElevator.Arrive();
                    mPhase = Phase.Opening;
                }
                break;
            
            case Phase.Opening:
                if (mElevator.ExitElevator.State == Elevator.States.Open)
                {
                    mCharacterAnim.Play("elevator_exit");
                    mPhase = Phase.Exiting;
                }
                break;
            
            case Phase.Exiting:
                // Once clip time passes CloseDoorTime, Close is called on every Update of this
                // phase.
                if (mCharacterAnim.CurrentAnimState.time >= mConfig.CloseDoorTime)
                {
                    mElevator.ExitElevator.Close();
                }
            
                // Either the clip ending or the exit doors reaching Closed starts the walk out.
                if (mCharacterAnim.IsFinished () || mElevator.ExitElevator.State == Elevator.States.Closed)
                {
                    this.State <CSReturn> ().Push();
                    mPhase = Phase.ExitWalk;
                }
                break;

            case Phase.ExitWalk:
                break;
        }
    }
    
    protected override void Exit (FSMState NewState)
    {
        mCharacterAnim.Mode = RootMotionMode.MovementZ;
        
        ResetSnapToMovementPlane ();
        
        if (mIsInteracting)
        {
            InteractableObject.Deinteract ();
        }
        
        // Both elevators are closed on any exit, whatever phase the ride reached.
        mElevator.Close();
        mElevator.ExitElevator.Close();
    }
}
