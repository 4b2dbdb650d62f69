/*
 * Plays the landing animation for the stored jump type, clears any wall-hit flag, then completes
 * when the animation ends, or marks itself interruptible once LandInterruptTime passes.
 * IsLandHeight lets callers check for ground within the landing ray distance for a jump type. Use
 * Activate(type) so JumpType is set before Enter picks the animation.
 */
using UnityEngine;

// This is implemented as a separate FSM state to isolate its collider requirements
public class CSLand : Character.CharacterFSM.CharState
{
    /// <summary>
    /// -5 is ~(1 &lt;&lt; 2) in two's complement, so only the bit for layer 2 is cleared.
    /// </summary>
    private const int RAYCAST_FILTER = -5;  // all layers except Ignore Raycast
	
	private CSJump.Config mConfig;

    public CSLand( Character.CharacterFSM fsm, Character Character, CSJump.Config config ) : base( fsm, Character )
    {
        mConfig = config;
    }

    public CSJump.JumpTypes JumpType { get; private set; }

    public void Activate( CSJump.JumpTypes type )
    {
        JumpType = type;
        Activate();
    }

    public bool IsLandHeight( CSJump.JumpTypes type )
    {
        // immediately return false while we're still moving upward
        if ( mCharacterAnim.AddVelocity.y > 0 ) 
        {
            return false;
        }

		// Up jumps use JumpUpLandHeight; every other jump type uses JumpForwardLandHeight.
		float rayDist = ( type == CSJump.JumpTypes.Up ? mConfig.JumpUpLandHeight : mConfig.JumpForwardLandHeight  );
		
        Ray ray = new Ray( mCharacter.transform.position, Vector3.down );
        Debug.DrawRay( mCharacter.transform.position, Vector3.down * rayDist );
        RaycastHit info = new RaycastHit();
        if ( Physics.Raycast( ray, out info, rayDist, RAYCAST_FILTER  ) )
        {
            return true;
        }
    
        return false;
    }

    #region FSM State Lifecycle Overrides
    // Enter
    protected override void Enter( FSM.FSMState PreviousState )
    {
        if ( JumpType == CSJump.JumpTypes.Up )
        {
            mCharacterAnim.Play( "jump_up_land" );
        }
        else
        {
            mCharacterAnim.Play( "jump_forward_land" );
        }

        // when landing, clear foward hit flags
		if( mCharacterAnim.IsHittingWall )
		{
			mCharacterAnim.ResetHittingWall();
		}
    }

    // Update
    public override void Update()
    {
        if ( mCharacterAnim.IsFinished() )
        {
            SetComplete();
        }
        else if ( TimeActive >= mConfig.LandInterruptTime )
        {
            SetComplete( FSM.FSMState.Completion.Interruptible );
        }
    }
    #endregion FSM State Loifecycle Overrides
}
