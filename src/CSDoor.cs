/*
 * Door interaction. Activate records the Door on the interactable, and Enter picks a phase from
 * the door's locked and open flags. Update advances the phase while turning toward the door.
 * Unlock and Open play a clip, trigger the interactable part way through or at its end, and
 * deinteract when it ends; a door still locked after unlocking ends the state. Closing an open
 * door triggers interaction at once and waits for Closed or for interaction to stop. Exit
 * deinteracts if still interacting.
 */
using System;

using UnityEngine;

public class CSDoor : CSInteract
{
    [System.Serializable]
    public class Config
    {
        public float WalkDistance;
        /// <summary>
        /// Clip time in seconds at which the unlock and push clips trigger the door interaction.
        /// </summary>
        public float UnlockAnimTime = 0.43333334f;
        public float OpenAnimTime = 0.26666668f;
    }
    
    CSDoor.Config mConfig;
    
    public CSDoor (Character.CharacterFSM fsm, Character Character, Config config) : base (fsm, Character)
    {
        mConfig = config;
    }
    
    Phase mPhase;
    Door mDoor;
    
    public Door InteractingDoor
    {
        get
        {
            return mDoor;
        }
    }
        
    public override void Activate (Interactable i)
    {
        mDoor = i.GetComponent<Door> ();
        
        base.Activate (i);
    }
    
    Quaternion mTargetRotation;
    
    protected override void Enter (FSMState PreviousState)
    {
        var tp_open = mDoor.transform.position - mCharacter.transform.position;
        
        // The offset to the door is projected on the door's forward axis. The character therefore
        // faces straight through the doorway toward the side the door lies on, not at the door's
        // pivot.
        mTargetRotation = Quaternion.LookRotation (Vector3.Project (tp_open, mDoor.transform.forward));
        
        if (mDoor.IsLocked)
        {
            mPhase = Phase.Unlock;

            mCharacterAnim.Play ("door_unlock");
        }
        else if (! mDoor.IsOpen)
        {
            mPhase = Phase.Open;

            mCharacterAnim.Play ("door_push");
        }
        else if (mDoor.IsOpen && mDoor.AllowClose)
        {
            mPhase = Phase.Close;

            InteractableObject.Interact (mCharacter.gameObject);
        }
        else
        {
            mPhase = Phase.Idle;
            
            SetComplete ();
        }
    }
    
    public enum Phase
    {
        Unlock,
        Open,
        Idle,
        Close,
    }
    
    public override void Update ()
    {
        mCharacterAnim.RotateTowards (mTargetRotation);
        
        switch (mPhase)
        {
        case Phase.Unlock:
            // Triggered once the clip passes UnlockAnimTime or ends. The IsInteracting check keeps
            // it from being called again while interaction holds.
            if (! InteractableObject.IsInteracting)
            {
                if (mCharacterAnim.IsFinished ()
                    || mCharacterAnim.CurrentAnimState.time > mConfig.UnlockAnimTime)
                {
                    InteractableObject.Interact (mCharacter.gameObject);
                }
            }
            
            if (mCharacterAnim.IsFinished ())
            {
                InteractableObject.Deinteract ();
                
                // After an unlock attempt, a door that is still locked ends the state; otherwise
                // the same state goes on to push the door open.
                if (mDoor.IsLocked)
                {
                    SetComplete ();
                }
                else
                {
                    mPhase = Phase.Open;

                    mCharacterAnim.Play ("door_push");
                }
            }
            break;
            
        case Phase.Open:
            if (! InteractableObject.IsInteracting)
            {
                if (mCharacterAnim.IsFinished ()
                    || mCharacterAnim.CurrentAnimState.time > mConfig.OpenAnimTime)
                {
                    InteractableObject.Interact (mCharacter.gameObject);
                }
            }
            
            if (mCharacterAnim.IsFinished ())
            {
                InteractableObject.Deinteract ();
                
                SetComplete ();
            }
            break;
            
        case Phase.Idle:
            SetComplete ();
            break;
            
        case Phase.Close:
            // Completes on whichever comes first: the door reports Closed, or the interactable
            // stops interacting.
            if (mDoor.State == Door.States.Closed
                || ! InteractableObject.IsInteracting)
            {
                SetComplete ();
            }
            break;
        }
    }
    
    protected override void Exit (FSMState NewState)
    {
        if (InteractableObject.IsInteracting)
        {
            InteractableObject.Deinteract ();
        }
    }
}
