/*
 * Dive roll. Activate(direction) turns the character along the direction, records the start
 * position, then enters the state. The state plays the roll clip scaled to last Config.Duration
 * seconds. It becomes interruptible after Config.Interrupt seconds active and activates the
 * movement state once the clip finishes.
 */
#pragma warning disable
using UnityEngine;

public class CSDive : Character.CharacterFSM.CharState
{
    [System.Serializable]
    public class Config
    {
        public float Duration = 1;
        public float Interrupt = 0.5f;
    }
    
    private const string DiveAnimation = "dive_roll_to_run";
    
    Config mConfig;
    
    public CSDive (Character.CharacterFSM fsm, Character Character, Config config) : base (fsm, Character)
    {
        mConfig = config;
    }
    
    public Vector3 DiveStartPosition { get; private set; }

    public void Activate (Vector3 direction)
    {
        mCharacter.transform.rotation = Quaternion.LookRotation (direction);
        
        DiveStartPosition = mCharacter.transform.position;
        
        Activate ();
    }
    
    protected override void Enter (FSMState previousState)
    {
        mAnimationState = mCharacterAnim.Play(DiveAnimation);

        if (mAnimationState != null && mConfig.Duration > 0)
        {
            // Remaining clip time divided by Duration. A 1.2 s clip starting at time 0 with
            // Duration 1 plays at speed 1.2. A Duration of zero or less leaves the speed
            // untouched.
            mAnimationState.speed = (mAnimationState.length - mAnimationState.time) / mConfig.Duration ;
        }
    }
    
    protected override void Exit (FSMState newState)
    {
    }
    
    public override void Update ()
    {
        if (mCharacterAnim.IsFinished ())
        {
            this.State <CSMovement> ().Activate ();
        }
        else if (TimeActive >= mConfig.Interrupt)
        {
            SetComplete (FSMState.Completion.Interruptible); 
        }
    }
}
