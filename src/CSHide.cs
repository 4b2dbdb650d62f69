/*
 * Hiding moves the character to a fixed z depth facing +z, then restores its original depth on
 * exit. Enter records the current z and calls Play with no clip name. Update moves to the hide
 * depth once, then holds the rotation. Once startExiting is called, Update activates the idle
 * state.
 */
#pragma warning disable

using UnityEngine;

public class CSHide : Character.CharacterFSM.CharState
{
    public enum Phase
    {
        Entering,
        Hiding,
        Exiting,
    }
    
    private const float mHideDepth = 1f;
    
    public Phase CurrentPhase { get; private set; }
    
    float mDepth;
    
    public CSHide (Character.CharacterFSM fsm, Character Character) : base (fsm, Character)
    {
    }
    
    protected override void Enter (FSMState PreviousState)
    {
        CurrentPhase = Phase.Entering;
        
        OverrideSnapToMovementPlane (false);
        
        // Restored in Exit, so x and y moves made while hidden are kept. Entering at z 3 hides at
        // z 1 and leaves at z 3 again.
        mDepth = mCharacter.transform.position.z;
        
        mCharacterAnim.Play ();
    }
    
    protected override void Exit (FSMState NewState)
    {
        ResetSnapToMovementPlane ();
        
        var wc_pos = mCharacter.transform.position;
        
        wc_pos.z = mDepth;
        
        mCharacter.transform.position = wc_pos;
    }

    public void startExiting() {
        CurrentPhase = Phase.Exiting;
    }
    
    public override void Update ()
    {
        switch (CurrentPhase)
        {
        case Phase.Entering:
            {
                // The rotation override is set again on every Update while entering and hiding.
                SetRotationOverride (Quaternion.LookRotation (Vector3.forward));
                
                var pos = mCharacter.transform.position;
                
                pos.z = mHideDepth;
                
                mCharacter.transform.position = pos;
                
                CurrentPhase = Phase.Hiding;
            }
            
            break;
        
        case Phase.Hiding:
            SetRotationOverride (Quaternion.LookRotation (Vector3.forward));
            
            break;
        
        case Phase.Exiting:
            // Activating idle triggers Exit here, which puts the saved depth back.
            this.State <CSIdle> ().Activate ();
            
            break;
        }
    }
}
