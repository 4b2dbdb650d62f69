/*
 * Falling, configured by the jump config. It plays the fall clip with root motion off. Entered
 * from a jump, it carries over the jump's pelvis position and exit velocity. Each LateUpdate pins
 * the pelvis to the stored local position and activates landing once grounded or at landing
 * height. PreFallState records the state that led into the fall.
 */
using UnityEngine;

public class CSFall : Character.CharacterFSM.CharState
{
    CSJump.Config mConfig;
    
    public CSFall (Character.CharacterFSM fsm, Character Character, CSJump.Config config) : base (fsm, Character)
    {
        mConfig = config;
    }
    
    public FSMState PreFallState { get; private set; }
    
    Vector3 mPelvisPosition;
    
    float mLateralVelocity;
    
    protected override void Enter (FSMState PreviousState)
    {
        mCharacterAnim.Play ("jump_fall");
        
        var jump = PreviousState as CSJump;
        
        if (jump != null)
        {
            mPelvisPosition = jump.PelvisPosition;
            
            mCharacterAnim.AddVelocity = jump.ExitVelocity;
            
            // Forward component of the jump's exit velocity; it stays zero when the fall did not
            // come from a jump.
            mLateralVelocity = Vector3.Dot (jump.ExitVelocity, mCharacter.transform.forward);
        }
        else
        {
            // Outside a jump, the pelvis keeps its current local position.
            mPelvisPosition = mConfig.PelvisTransform.localPosition;
            
            mLateralVelocity = 0;
        }
        
        PreFallState = PreviousState;
        
        mCharacterAnim.Mode = RootMotionMode.None;
    }
    
    protected override void Exit (FSMState NewState)
    {
        mCharacterAnim.Mode = RootMotionMode.MovementZ;
        
        // Cleared so the carried jump velocity does not leak into the next state.
        mCharacterAnim.AddVelocity = Vector3.zero;
    }
    
    public override void LateUpdate ()
    {
        // Written again on every LateUpdate, so the pelvis stays at the captured local position
        // during the whole fall.
        mConfig.PelvisTransform.localPosition = mPelvisPosition;
        
        var land = this.State <CSLand> ();

        if (mCharacterAnim.IsGrounded
            || land.IsLandHeight (CSJump.JumpTypes.Vertical))
        {
            land.Activate (CSJump.JumpTypes.Vertical);
        }
    }
    
    void MaintainVelocity ()
    {
        float lat_vel = Vector3.Dot (mCharacterAnim.AddVelocity, mCharacter.transform.forward);
        
        float target = mLateralVelocity;
        
        if (target > 0 && lat_vel < target)
        {
            mCharacterAnim.AddVelocity +=  mCharacter.transform.forward * (target - lat_vel);
        }
    }
}
