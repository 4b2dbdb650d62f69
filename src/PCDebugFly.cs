using UnityEngine;
using System;

/// <summary>
/// Player control used to debug level layout.
///
/// As the player control FSM is extended by another component
/// its State components are no longer private, thus allowing
/// other components to modify the default FSM operations. This
/// is particularly used by Debug trigger to allow Fly Mode.
/// </summary>
public class PCDebugFly : PlayerController.PlayerFSM.PlayerState
{
    /// <summary>
    /// Component configuration.
    /// </summary>
    [Serializable]
    public class Config
    {
		public float FlyRate = 10.0f;
    }
	
    /// <summary>
    /// Settings for fly mode.
    /// </summary>
	private PCDebugFly.Config mConfig;
	
    /// <summary>
    /// Player is "idle" when on "ground" or floating in debug mode.
    /// </summary>
	private CSIdle mCSIdle;
    
    /// <summary>
    /// Basic constructor initializing this fsm State.
    /// </summary>
	public PCDebugFly(PlayerController.PlayerFSM fsm, Character character, PlayerController controller, PCDebugFly.Config config)
	:base(fsm, character, controller)
	{
        mConfig = config;
	}
	
    /// <summary>
    /// Determine if debug fly mode should be used.
    /// </summary>
    /// <returns>True if debug fly mode is to be used.</returns>
	public override bool ShouldActivate()
	{
		// Enter calls mCSIdle.Activate, so this must run before the first Enter.
		if (mCSIdle == null)
		{
			mCSIdle = mCharacter.State<CSIdle>();
		}
		
		return mController.IsDebugFlyMode;
	}
	
    /// <summary>
    /// Enter "fly" mode. This stops all animation importing for player
    /// movements as well as setting the state to idle.
    /// </summary>
    /// <param name="PreviousState">Previous state, PCDefault.</param>
    protected override void Enter(FSM.FSMState PreviousState)
	{
		base.Enter(PreviousState);
		
        mCSIdle.Activate();
        
		// The animator is off while the transform is moved directly.
		mCharacterAnim.enabled = false;
		mCharacterAnim.IsSnapToMovementPlane = true;
	}
	
	protected override void Exit(FSM.FSMState NewState)
	{
		mCharacterAnim.enabled = true;
		mCharacterAnim.IsSnapToMovementPlane = true;
	}

	public override void Update()
	{
        base.Update();
		
		// Manage keyboard movement.
		float flyX = InputMap.GetAxis(InputVirtualAxis.Horizontal);
		float flyY = InputMap.GetAxis(InputVirtualAxis.Vertical);
		
		// Manage touching movement.
		if (mTouchInput.IsAimStick())
		{
			// The stick is scaled by its range and clamped, so a stick 1.5 ranges out reads as 1.
			// Touch input replaces the keyboard values.
			flyX = Mathf.Clamp(mTouchInput.AimStick.x/mTouchInput.VirtualStickRange, -1.0f, 1.0f);
			flyY = Mathf.Clamp(mTouchInput.AimStick.y/mTouchInput.VirtualStickRange, -1.0f, 1.0f);
		}
		
		// This holds the absolute position, which is then written straight back.
		Vector3 moveDelta = mCharacter.transform.position;
		if (Mathf.Abs(flyX) > State<PCDefault>().ConfigGet.JoystickDeadZone)
		{
			// At FlyRate 10 and full deflection the character moves 10 units per second, or about
			// 0.17 units per frame at 60 fps.
			moveDelta.x += flyX*mConfig.FlyRate*Time.deltaTime;
		}
		if (Mathf.Abs(flyY) > State<PCDefault>().ConfigGet.JoystickDeadZone)
		{
			moveDelta.y += flyY*mConfig.FlyRate*Time.deltaTime;
		}
		mCharacter.transform.position = moveDelta;
		
		// Manage touching direction change.
		if (!mTouchInput.IsAimStick() && mTouchInput.IsSwipeUp(2))
		{
            DMDebug.Log ("PCDebugFly: Cancel fly mode.");
			// Clearing the flag makes ShouldActivate return false.
			mController.IsDebugFlyMode = false;
		}
	}
}
