/*
 * Player-controller FSM states that turn keyboard, axis and touch input into requests on the
 * character's own states, which each class reads through mCharacter.State<T>(). Each class's
 * ShouldActivate polls one or more character states and reports whether the player FSM should be
 * in that state. Enter resets per-visit fields and mostly logs a heatmap event. Update, where
 * present, reads input each frame and writes requested actions, phases or move states back to the
 * character states. Several classes cache their character states lazily inside ShouldActivate, so
 * their Enter, Update and Exit rely on ShouldActivate having run at least once.
 */
using UnityEngine;
using System;

using PlayerState = PlayerController.PlayerFSM.PlayerState;

#region Actual States

// __GENERATED_START_STATE

///////////////////////////////////////////////////////////////
//
// Interact
//
///////////////////////////////////////////////////////////////
public class PCInteract : PlayerState
{
	/// <summary>
	/// Fetched again on every Enter and used only while the interaction is exiting, to pass
	/// horizontal movement on to the return move.
	/// </summary>
	private CSReturn mCSReturn;
	/// <summary>
	/// True when the Interact button was down on the frame Enter ran. It selects keyboard axis
	/// steering over swipe steering during exit, and lets a later sideways key press request exit.
	/// </summary>
	private bool mIsKeyboard;
	/// <summary>
	/// Stays false until the horizontal axis drops inside the aim dead zone, so a direction that
	/// was already held on entry cannot end the interaction at once.
	/// </summary>
	private bool mIsInputReset;
	/// <summary>
	/// Makes sure UpdateOutline runs only once per exit, on the first frame IsExiting is seen.
	/// </summary>
	private bool mIsOutlineUpdated;

	public PCInteract(PlayerController.PlayerFSM fsm, Character character, PlayerController controller)
		: base(fsm, character, controller)
	{
	}

	/// <summary>
	/// mCSInteract is not declared in this class, so it comes from PlayerState. Update sets it to
	/// null once the interaction goes inactive, and from then on this returns false.
	/// </summary>
	public override bool ShouldActivate()
	{
		if (mCSInteract != null)
		{
			return mCSInteract.IsActive();
		}
		return false;
	}

	protected override void Enter(FSMState PreviousState)
	{
		mCSReturn = mCharacter.State<CSReturn>();

		// The input mode is sampled once here and is not re-read while the state runs.
		mIsKeyboard = InputMap.IsButtonDown(InputVirtualButtons.Interact);
		mIsInputReset = false;

		// Clears any swipe left over from the previous state so it cannot steer the exit.
		mSwipeMoveState = SwipeMoveStates.Stop;
		mIsOutlineUpdated = false;
		
		// Disable LookAhead while interactables are on screen.
		CameraScrolling.IsDisableLookAhead = true;

		Analytics.HeatmapEvent("Interact", mCharacter.transform.position);
	}

	protected override void Exit(FSMState NewState)
	{
		// Enable LookAhead after interactables leave the screen.
		CameraScrolling.IsDisableLookAhead = false;
	}

	public override void Update()
	{
		base.Update();

		if (Configuration.IsEnabled(Configuration.Features.SwipeMovement))
		{
			// If we swipe sideways at all during interaction, we should re-request
			// exit on the interaction so we can get back to walking.
			if (mTouchInput.IsSwipeLeft() || mTouchInput.IsSwipeRight())
			{
				// Exit is requested only when there is no interactable or the object agrees to
				// deinteract. Otherwise the swipe is ignored.
				if(mCSInteract.InteractableObject == null || mCSInteract.InteractableObject.ShouldDeinteract())  
				{				
					mCSInteract.RequestExit();
				}
			}
		}

		if (mCSInteract.IsExiting())
		{
			// Force the outline volumes to update when we begin exit, to ensure that it's
			// up-to-date when we return the to state behind us.
			if (!mIsOutlineUpdated)
			{
				mIsOutlineUpdated = true;
				mCharacter.InteractionVolumes.UpdateOutline();			
			}

			if (mIsKeyboard)
			{
				// The raw horizontal axis reaches the return move only while CSReturn is active.
				if(mCSReturn.IsActive())  
				{				
					mCSReturn.SetOverrideFromPlayerMovement(InputMap.GetAxis(InputVirtualAxis.Horizontal));
				}
			}
			else if (Configuration.IsEnabled(Configuration.Features.SwipeMovement))
			{
				// Update the direction the player has swiped horizontally, so we can move the player that
				// direction when they exit a ledge.
				if(UpdateSwipeDirection())
				{
					if(mCSReturn.IsActive())  
					{				
						// The swipe state is handed over only on frames where UpdateSwipeDirection
						// returns true.
						mCSReturn.SetOverrideFromPlayerMovement(mSwipeMoveState);
					}
				}
			}
		}

		// This ensures that the player has released the direction key before it begins listening for input
		if (!mIsInputReset)
		{
			// Example with a dead zone of 0.2: entering with the axis at 1.0 keeps mIsInputReset
			// false until the axis falls below 0.2. After that, a keyboard press above 0.2
			// requests exit. A value of exactly 0.2 satisfies neither test.
			if (Mathf.Abs(InputMap.GetAxis(InputVirtualAxis.Horizontal)) < mController.CurrentAimAdjustSettings.AimKeyboardDeadZone)
			{
				mIsInputReset = true;
			}
		}
		else if (mIsKeyboard && Mathf.Abs(InputMap.GetAxis(InputVirtualAxis.Horizontal)) > mController.CurrentAimAdjustSettings.AimKeyboardDeadZone)
		{
			if (mCSInteract.InteractableObject == null || mCSInteract.InteractableObject.ShouldDeinteract())
			{
				mCSInteract.RequestExit();
			}
		}
		
		// Dropping the reference makes ShouldActivate return false, which lets the FSM leave this
		// state.
		if (!mCSInteract.IsActive())
		{
			mCSInteract = null;
		}
	}
}

///////////////////////////////////////////////////////////////
//
// Jump
//
///////////////////////////////////////////////////////////////
public class PCJump : PlayerState
{
	/// <summary>
	/// Serializable tuning values passed in through the constructor.
	/// </summary>
	[Serializable]
	public class Config
	{
		/// <summary>
		/// Seconds after Enter during which a Jump press still starts a jump once CSJump is no
		/// longer active, for example after walking off an edge into a fall.
		/// </summary>
		public float FallingJumpWindow = 0.2f; // seconds
		public float DiagonalSwipeMinAngle = 20.0f;
		public float DiagonalSwipeMaxAngle = 60.0f;
	}

	private Config mConfig;
	private CSJump mCSJump;
	private CSFall mCSFall;
	private CSLedgeGrab mCSLedgeGrab;
	/// <summary>
	/// Time.time captured on Enter. It is the start of the FallingJumpWindow.
	/// </summary>
	private float timeActivated;
	/// <summary>
	/// The last vertical swipe seen while airborne, carried over to a ledge grab on Exit. It is
	/// cleared on each Enter.
	/// </summary>
	private bool mHasQueuedSwipe;
	private TouchInput.Directions mQueuedSwipeDir = TouchInput.Directions.Down;

	public PCJump(PlayerController.PlayerFSM fsm, Character character, PlayerController controller, Config config)
		: base(fsm, character, controller)
	{
		// A null config throws immediately, so mConfig is never null after construction.
		if (config == null)
		{
			throw new ArgumentNullException("config");
		}
		mConfig = config;
	}

	/// <summary>
	/// All three character states are cached together on the first call, and Update and Exit use
	/// them unchecked. The state is active while either jumping or falling.
	/// </summary>
	public override bool ShouldActivate()
	{
		if (mCSJump == null)
		{
			mCSJump = mCharacter.State<CSJump>();
			mCSFall = mCharacter.State<CSFall>();
			mCSLedgeGrab = mCharacter.State<CSLedgeGrab>();
		}
		return (mCSJump.IsActive() || mCSFall.IsActive());
	}
	
	protected override void Enter(FSMState PreviousState)
	{
		base.Enter(PreviousState);

		timeActivated = Time.time;
		mHasQueuedSwipe = false;

		Analytics.HeatmapEvent("Jump", mCharacter.transform.position);
	}

	protected override void Exit(FSMState NewState)
	{
		// Applies the queued swipe only if the character has actually landed in a ledge grab. Up
		// becomes Climb and Down becomes Drop.
		if (mHasQueuedSwipe && mCharacter.CurrentState == mCSLedgeGrab)
		{
			switch (mQueuedSwipeDir)
			{
				case TouchInput.Directions.Up:
					mCSLedgeGrab.RequestedAction = CSLedgeGrab.Action.Climb;
					break;
				case TouchInput.Directions.Down:
					mCSLedgeGrab.RequestedAction = CSLedgeGrab.Action.Drop;
					break;
			}
		}
	}
	
	public override void Update()
	{
		base.Update();

		UpdateSwipeDirection();

		// A newer swipe overwrites an older one. If both are reported in one frame, Up wins.
		if (mTouchInput.IsSwipeUp())
		{
			mHasQueuedSwipe = true;
			mQueuedSwipeDir = TouchInput.Directions.Up;
		}
		else if (mTouchInput.IsSwipeDown())
		{
			mHasQueuedSwipe = true;
			mQueuedSwipeDir = TouchInput.Directions.Down;
		}
		
		if (mCSJump.IsActive())
		{
			// once we leave the grounded phases of jumping and the character has started to fall,
			// if we are/will not be ledge grabbing, then activate falling.
			if ((mCSJump.CurrentPhase == CSJump.Phase.InAir) && (!mCSJump.HasTargetLedge) && mCharacterAnim.IsFalling)
			{
				// Hands over to falling once the jump is in the air with no ledge to grab and the
				// animation reports falling.
				mCSFall.Activate();
			}
		}
		else if (Time.time < timeActivated + mConfig.FallingJumpWindow
		      && InputMap.IsButtonPressed(InputVirtualButtons.Jump))
		{
			// Example: entered at t=10.0 with a window of 0.2. A Jump press at 10.15 while CSJump
			// is inactive tries a new jump, while one at 10.25 does nothing.
			// PlayerActionManager.Perform can still refuse it.
			if (PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.Jump))
			{
				float dir = InputMap.GetAxis(InputVirtualAxis.Horizontal);
				float joystickDeadZone = mFSM.State<PCDefault>().ConfigGet.JoystickDeadZone;
				// The dead zone is borrowed from PCDefault's config. With a dead zone of 0.3, an
				// axis of -0.5 gives Diagonal and 0.1 gives Standard.
				CSJump.JumpTypes jump = (Mathf.Abs(dir) > joystickDeadZone) ? CSJump.JumpTypes.Diagonal : CSJump.JumpTypes.Standard;
			
				LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.Jump);
			
				// The jump direction comes from the movement state, not from the axis sign.
				Vector3 direction = mCharacter.State<CSMovement>().Direction;
				mCharacter.State<CSJump>().Activate(jump, direction);
			}
		}
	}
}

///////////////////////////////////////////////////////////////
//
// Ladder
//
///////////////////////////////////////////////////////////////
public class PCLadder : PlayerState
{	
	/// <summary>
	/// The vertical axis must reach ±0.75 to count as stick climbing.
	/// </summary>
	private const float mUpDownStickThreshold = 0.75f;

	private CSLadder mCSLadder;
	private CSReturn mCSReturn;
	/// <summary>
	/// Sticky touch direction: after a swipe the ladder keeps climbing until a cancel or stick
	/// input resets it to Stop.
	/// </summary>
	private CSLadder.Actions mCSLadderSwipeDirection;

	public PCLadder(PlayerController.PlayerFSM fsm, Character character, PlayerController controller)
		: base(fsm, character, controller)
	{
	}

	public override bool ShouldActivate()
	{
		if (mCSLadder == null)
		{
			mCSLadder = mCharacter.State<CSLadder>();
		}

		if (mCSReturn == null)
		{
			mCSReturn = mCharacter.State<CSReturn>();
		}

		// The state is active while on the ladder, unless the ladder is interruptible or an
		// interruptible return move is running.
		return mCSLadder.IsActive() && !(mCSLadder.IsInterruptible() || (mCSReturn.IsActive() && mCSReturn.IsInterruptible()));
	}
	
	protected override void Enter(FSMState PreviousState)
	{
		base.Enter(PreviousState);

		mCSReturn = mCharacter.State<CSReturn>();

		// Seeds the sticky direction from the ladder's current request, so a climb already in
		// progress carries on.
		mCSLadderSwipeDirection = mCSLadder.RequestedAction;

		mSwipeMoveState = SwipeMoveStates.Stop;

		Analytics.HeatmapEvent("Ladder", mCharacter.transform.position);
	}

	protected override void Exit(FSMState NewState)
	{
		base.Exit(NewState);

		// Logs a second "Ladder" heatmap event, this time at the position where the character
		// left.
		Analytics.HeatmapEvent("Ladder", mCharacter.transform.position);
	}

	public override void Update()
	{
		base.Update();

		// For swipe, up and down both set the direction unless you release up or down to idle.
		if (Configuration.IsEnabled(Configuration.Features.SwipeMovement))
		{
			// Checks run in this order: up, down, cancel, then double tap. A double tap climbs out
			// through whichever end the character is at, and does nothing mid-ladder.
			if (mTouchInput.IsSwipeUp())
			{
				mCSLadderSwipeDirection = CSLadder.Actions.ClimbUp;
			}
			else if (mTouchInput.IsSwipeDown())
			{
				mCSLadderSwipeDirection = CSLadder.Actions.ClimbDown;
			}
			else if (mTouchInput.IsSwipeCancel())
			{
				mCSLadderSwipeDirection = CSLadder.Actions.Stop;
			}
			else if ( mTouchInput.IsDoubleTap() )
			{
				if ( mCSLadder.IsAtTop() )
				{
					mCSLadderSwipeDirection = CSLadder.Actions.ClimbUp;
				}
				else if ( mCSLadder.IsAtBottom() )
				{
					mCSLadderSwipeDirection = CSLadder.Actions.ClimbDown;
				}
			}
		
			// Update the direction the player has swiped horizontally, so we can move the player that
			// direction when they exit a ladder.
			if (mCSLadder.CurrentPhase == CSLadder.Phase.ClimbOff ||
				mCSLadder.CurrentPhase == CSLadder.Phase.Return)
			{
				// While climbing off or returning, steers the return with the swipe direction if
				// UpdateSwipeDirection reports one, and otherwise with the horizontal axis.
				if(UpdateSwipeDirection())
				{
					if(mCSReturn.IsActive())  
					{				
						mCSReturn.SetOverrideFromPlayerMovement(mSwipeMoveState);
					}
				}
				else if(mCSReturn.IsActive())  
				{				
					mCSReturn.SetOverrideFromPlayerMovement(InputMap.GetAxis(InputVirtualAxis.Horizontal));
				}
			}
		}

		// For now ClimbDown has priority over ClimbUp.
		if (IsInputLadderDown())
		{
			mCSLadder.RequestedAction = CSLadder.Actions.ClimbDown;
			// Stick input clears the sticky swipe, so releasing the stick stops the climb instead
			// of resuming an older swipe.
			mCSLadderSwipeDirection = CSLadder.Actions.Stop;
		}
		else if (IsInputLadderUp())
		{
			mCSLadder.RequestedAction = CSLadder.Actions.ClimbUp;
			mCSLadderSwipeDirection = CSLadder.Actions.Stop;
		}
		else if (mCSLadderSwipeDirection != CSLadder.Actions.Stop)
		{
			mCSLadder.RequestedAction = mCSLadderSwipeDirection;
		}
		else
		{
			// With no stick input and no sticky swipe, the ladder is told to stop each frame.
			mCSLadder.RequestedAction = CSLadder.Actions.Stop;
		}

		// Reload is allowed on the ladder, but only if the gun can reload from the character's
		// ammo store.
		if (mController.IsReloadPressed() && mWeaponSet.SelectedGun.CanReload(mCharacter.AmmoStore))
		{
			mCharacter.StartReload();
		}
	}
	
	public bool IsInputLadderUp()
	{
		float vertical = InputMap.GetAxis(InputVirtualAxis.Vertical);
		// Example: 0.8 counts as up, -0.75 counts as down, and 0.5 is neither.
		return (vertical >= mUpDownStickThreshold);
	}
	
	public bool IsInputLadderDown()
	{
		float vertical = InputMap.GetAxis(InputVirtualAxis.Vertical);
		return (vertical <= -mUpDownStickThreshold);
	}
}

///////////////////////////////////////////////////////////////
//
// LedgeGrab
//
///////////////////////////////////////////////////////////////
internal class PCLedgeGrab : PlayerState 
{
	private CSLedgeGrab mCSLedgeGrab;
	/// <summary>
	/// Fetched once in the constructor and may be null. Every use checks for null first.
	/// </summary>
	private PlayerHUDIcons mPlayerHUDIcons;

	public PCLedgeGrab(PlayerController.PlayerFSM fsm, Character character, PlayerController controller)
		: base(fsm, character, controller)
	{
		mPlayerHUDIcons = character.GetComponent<PlayerHUDIcons>();
	}
	
	~PCLedgeGrab()
	{
		mPlayerHUDIcons = null;
	}

	public override bool ShouldActivate()
	{
		if (mCSLedgeGrab == null)
		{
			mCSLedgeGrab = mCharacter.State<CSLedgeGrab>();
		}
		// Active while the ledge grab is not interruptible. The cached state is used unchecked in
		// Update.
		return !mCSLedgeGrab.IsInterruptible();
	}
	
	protected override void Enter(FSMState PreviousState)
	{
		mSwipeMoveState = SwipeMoveStates.Stop;

		LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.LedgeGrab);

		Analytics.HeatmapEvent("LedgeGrab", mCharacter.transform.position);
	}
	
	protected override void Exit(FSMState NewState)
	{
		// Hides the melee prompt so it does not stay on screen after leaving the ledge.
		if (mPlayerHUDIcons != null)
		{
			mPlayerHUDIcons.HideInteractPrompt(InteractPrompt.PromptType.Melee);
		}
	}

	public override void Update()
	{
		base.Update();

		// Only show on target enemies.
		if (mPlayerHUDIcons != null)
		{
			Transform targetTransform = null;
			// The prompt targets only a potential victim on the current ledge that is not this
			// character and is not surrendering, and only while no attack is requested or running.
			if (mCSLedgeGrab != null && mCSLedgeGrab.CurrentLedge != null && mCSLedgeGrab.RequestedAction != CSLedgeGrab.Action.Attack && !mCSLedgeGrab.IsAttacking)
			{
				Character target = mCSLedgeGrab.CurrentLedge.GetPotentialVictim();
				if (target != mCharacter && target != null && !target.State<CSSurrender>().IsActive())
				{
					targetTransform = target.transform;
				}
				else
				{
					targetTransform = null;
				}
			}

			if (targetTransform)
			{
				mPlayerHUDIcons.ShowInteractPrompt(targetTransform, InteractPrompt.PromptType.Melee);
			}
			else
			{
				mPlayerHUDIcons.HideInteractPrompt(InteractPrompt.PromptType.Melee);
			}
		}

		// No other regular keyboard action is availble while you are in this state, since they
		// were all checked before transitioning into it.
		if (Configuration.IsEnabled(Configuration.Features.SwipeMovement))
		{
			// Touch swipes are read first. The button checks below run afterwards and can
			// overwrite the request in the same frame.
			if (mTouchInput.IsSwipeDirection(TouchInput.Directions.Up))
			{
				mCSLedgeGrab.RequestedAction = CSLedgeGrab.Action.Climb;
			}
			else if (mTouchInput.IsSwipeDirection(TouchInput.Directions.Down))
			{
				mCSLedgeGrab.RequestedAction = CSLedgeGrab.Action.Drop;
			}
		}
		
		// Priority order: MoveUp climbs, LedgeDrop drops, a valid ledge-kill input attacks, and
		// Jump either jumps or climbs.
		if (InputMap.IsButtonPressed(InputVirtualButtons.MoveUp))
		{
			mCSLedgeGrab.RequestedAction = CSLedgeGrab.Action.Climb;
		}
		else if (InputMap.IsButtonPressed(InputVirtualButtons.LedgeDrop))
		{
			mCSLedgeGrab.RequestedAction = CSLedgeGrab.Action.Drop;
		}
		else if (CanLedgeGrab())
		{
			mCSLedgeGrab.RequestedAction = CSLedgeGrab.Action.Attack;
			Analytics.HeatmapEvent("LedgeKill", mCharacter.transform.position);
		}
		else if (InputMap.IsButtonPressed(InputVirtualButtons.Jump))
		{	
			float dir = InputMap.GetAxis(InputVirtualAxis.Horizontal);

			// if player is pressing away from the ledge, jump
			if ((mCharacter.transform.forward.x < 0 && dir > mController.DefaultConfig.JoystickDeadZone)
				|| (mCharacter.transform.forward.x > 0 && dir < -mController.DefaultConfig.JoystickDeadZone))
			{
				mCSLedgeGrab.RequestedAction = CSLedgeGrab.Action.Jump;
			} 
			else // if player is not pressing away, climb
			{
				mCSLedgeGrab.RequestedAction = CSLedgeGrab.Action.Climb;
			}
		}

		if (mCSLedgeGrab.IsActive())
		{
			if (mCSLedgeGrab.CurrentPhase == CSLedgeGrab.Phase.Climb || mCSLedgeGrab.CurrentPhase == CSLedgeGrab.Phase.ClimbCrouch)
			{
				// Swipe direction is tracked only during the climb phases, so movement can follow
				// once the character is up.
				UpdateSwipeDirection();
			}
		}
	}

	private bool CanLedgeGrab()
	{
		// Returns true only when a valid victim is on the ledge and an attack input is seen: the
		// aim stick in swipe mode, a double tap, or HandToHand held. A victim is rejected if it is
		// missing, is this character, is already a ledge-grab target, or is surrendering.
		Character target = mCSLedgeGrab.CurrentLedge != null ? mCSLedgeGrab.CurrentLedge.GetPotentialVictim() : null;

		// Can't ledge kill if there's no one there
		if (target == null || target == mCharacter)
		{
			return false; 
		}
		
		// Don't perform a ledge grab kill on someone being dragged (grabbed/camera controlled)
		if (target.State<CSLedgeGrab_Target>().IsActive() || target.State<CSSurrender>().IsActive())
		{
			return false;
		}

		if (Configuration.IsEnabled(Configuration.Features.SwipeMovement))
		{
			if (mTouchInput.IsAimStick())
			{
				return true;
			}
		}

		if (mTouchInput.IsDoubleTap())
		{
			return true;
		}

		if (InputMap.IsButtonDown(InputVirtualButtons.HandToHand))
		{
			return true;
		}

		return false;
	}
}

///////////////////////////////////////////////////////////////
//
// Override
//
///////////////////////////////////////////////////////////////
public class PCOverride : PlayerState
{
	private CSDying mCSDying;

	public PCOverride(PlayerController.PlayerFSM fsm, Character character, PlayerController controller)
		: base(fsm, character, controller)
	{
	}

	public override bool ShouldActivate()
	{
		// Cached lazily here. Enter also reads it unchecked.
		if (mCSDying == null)
		{
			mCSDying = mCharacter.State<CSDying>();
		}

		bool isWaitingForLevelReset = false;
		bool isLevelComplete = false;
		if (LevelFlow.Instance != null)
		{
			isWaitingForLevelReset = !LevelFlow.Instance.IsModeInitialized;
			isLevelComplete = LevelFlow.Instance.IsCurrentLevelComplete;
		}

		// Active while dying, while the level mode is not yet initialised, after the level is
		// complete, or during any cutscene. Without a LevelFlow instance, only dying and cutscenes
		// count.
		return mCSDying.IsActive() || isWaitingForLevelReset || isLevelComplete 
			|| LevelCutscene.ActiveCutscene != null;
	}
	
	protected override void Enter(FSMState PreviousState)
	{
		// Update the PlayerAnim to be in the correct position.
		if (LevelFlow.Instance != null
		 && LevelFlow.Instance.IsCurrentLevelComplete
		 && !mCharacter.State<CSIdle>().IsActive()
		 && !mCSDying.IsActive()
		 && !mCharacter.State<CSElevator>().IsActive())
		{
			// The character position is read before CSIdle.Activate, then written to the animation
			// transform after snapping to the movement plane is turned off.
			Vector3 characterCGPos = mCharacter.transform.position;

			mCharacter.State<CSIdle>().Activate();
			mCharacterAnim.IsSnapToMovementPlane = false;
            mCharacterAnim.transform.position = characterCGPos;
		}
	}
}

///////////////////////////////////////////////////////////////
//
// RethrowGrenadeMinigame
//
///////////////////////////////////////////////////////////////
public class PCRethrowGrenadeMinigame : PlayerState
{
	/// <summary>
	/// Times are in seconds, measured from Enter through accumulated deltaTime. The win window runs
	/// from WinStartTime to WinEndTime, TotalTime is the bar length, and Radius limits the grenade
	/// search.
	/// </summary>
	[Serializable]
	public class Config
	{
		public float WinStartTime;
		public float TotalTime = 0.5f;
		public float WinEndTime = 0.5f;
		public float Radius = 1f;
		public float FumbleDetonationTime;
		public float WinDetonationTime;
	}

	protected Config mConfig;

	private CSRethrowGrenade mCSRethrowGrenade;
	/// <summary>
	/// Found by ShouldActivate and held while the rethrow or throw states run. Exit re-enables it
	/// and clears it.
	/// </summary>
	private Bullet mGrenade;
	private CSThrow mCSThrow;
	private HandToHandProgress mProgressMenuTEMP;
	private float mTime;
	/// <summary>
	/// Once set, Update stops checking the window, so only one success or failure happens per
	/// entry.
	/// </summary>
	private bool mSuccess;

	public PCRethrowGrenadeMinigame(PlayerController.PlayerFSM fsm, Character character, PlayerController controller, Config config)
		: base(fsm, character, controller)
	{
		if (config == null)
		{
			throw new ArgumentNullException("config");
		}
		mConfig = config;
	}

	public override bool ShouldActivate()
	{
		if (mCSRethrowGrenade == null)
		{
			mCSRethrowGrenade = mCharacter.State<CSRethrowGrenade>();
		}
		if (mCSThrow == null)
		{
			mCSThrow = mCharacter.State<CSThrow>();
		}

		// While rethrowing or throwing, the state stays active only as long as a grenade is held.
		// Otherwise it needs a HandToHand press and a nearby grenade.
		if (mCSRethrowGrenade.IsActive() || mCSThrow.IsActive())
		{
			return (mGrenade != null);
		}
		
		if (!InputMap.IsButtonPressed(InputVirtualButtons.HandToHand))
		{
			return false;
		}
		
		// The scene is searched only on frames where HandToHand is pressed.
		mGrenade = GetGrenade();
		return (mGrenade != null);
	}
	
	protected override void Enter(FSMState PreviousState)
	{
		base.Enter(PreviousState);

		mCSRethrowGrenade.Push(mGrenade);
				
		mSuccess = false;
		mTime = 0f;
		ShowProgressMenu();
	}
	
	protected override void Exit(FSMState newState)
	{
		base.Exit(newState);

		HideProgressMenu();
		
		// The Unity object bool test also fails for a destroyed grenade, so destroyed grenades are
		// skipped here.
		if (mGrenade)
		{
			mGrenade.enabled = true;
			mGrenade = null;
		}
	}
	
	public override void Update()
	{
		base.Update();

		if (mProgressMenuTEMP != null)
		{
			mTime += Time.deltaTime;
			// Example: with TotalTime 0.5, mTime 0.3 gives a ratio of 0.6 for the bar. Once mTime
			// passes 0.5 the ratio exceeds 1 and the attempt fails.
			float ratio = mTime / mConfig.TotalTime;

			if (!mSuccess)
			{
				if (ratio <= 1f)
				{
					mProgressMenuTEMP.ProgressRatio = ratio;

					// Succeed if the input was pressed during the appropriate zone
					if (mTime >= mConfig.WinStartTime && mTime <= mConfig.WinEndTime && IsInputPressed())
					{
						OnSuccess();
					}

				}
				else
				{
					OnFailure();
				}
			}
		}
	}

	private bool IsInputPressed()
	{
		bool ret = false;

		if (Configuration.IsEnabled(Configuration.Features.SwipeMovement))
		{
			// Touch counts only when swipe movement is enabled. The HandToHand button always
			// counts.
			ret |= mTouchInput.IsAimStickFire() || mTouchInput.IsPressed();
		}

		ret |= InputMap.IsButtonPressed(InputVirtualButtons.HandToHand);
		
		return ret;
	}	

	private Bullet GetGrenade()
	{
		// Skips projectiles this character fired, then returns the Bullet of the first Throwable
		// within Radius, in the order FindGameObjectsWithTag returns them.
		foreach (GameObject thrown in GameObject.FindGameObjectsWithTag("Projectile"))
		{
			Bullet projectile = thrown.GetComponent<Bullet>();
			if (projectile != null && projectile.Instigator == mCharacter.gameObject)
			{
				continue;
			}

			if (thrown.GetComponent<Throwable>() != null)
			{
				float distance = Vector3.Distance(thrown.transform.position, mCharacter.transform.position);
				if (distance <= mConfig.Radius)
				{
					return projectile;
				}
			}
		}
		return null;
	}

	private void ShowProgressMenu()
	{
		mProgressMenuTEMP = InteractableMenu.MenuDict.Get<HandToHandProgress>();
		mProgressMenuTEMP.Display();
		// The window is converted to bar ratios. For example, WinStart 0.1, WinEnd 0.3 and Total
		// 0.5 give 0.2 and 0.6.
		mProgressMenuTEMP.SetStartEndRatios(mConfig.WinStartTime / mConfig.TotalTime, 
		                                    mConfig.WinEndTime / mConfig.TotalTime);
	}

	private void HideProgressMenu()
	{
		if (mProgressMenuTEMP != null)
		{
			mProgressMenuTEMP.Hide();
			mProgressMenuTEMP = null;
		}
	}

	private void OnSuccess()
	{
		// A non-zero WinDetonationTime detonates the grenade after that delay, while zero resets
		// it instead.
		if (mConfig.WinDetonationTime != 0)
		{
			mGrenade.Detonate(mConfig.WinDetonationTime);
		}
		else
		{
			// Perfect rethrow, bypasses detonation!
			mGrenade.Reset();
		}
		
		mCSRethrowGrenade.Success();
		
		mSuccess = true;
		SetComplete();
	}

	private void OnFailure()
	{
		// Hiding the menu first nulls mProgressMenuTEMP, so Update stops timing at once.
		HideProgressMenu();
		mGrenade.Detonate(mConfig.FumbleDetonationTime);
		mCSRethrowGrenade.Failure();
		SetComplete();
	}
}

///////////////////////////////////////////////////////////////
//
// StandAim
//
///////////////////////////////////////////////////////////////
public class PCStandAim : PlayerState
{
	[Serializable]
	public class Config
	{
		/// <summary>
		/// Divisor that scales the touch aim stick's x offset into axis-like movement input.
		/// </summary>
		public float TouchTurnThreshold = 100.0f;
		/// <summary>
		/// The aim axis must pass ±0.9 against the facing direction to turn around.
		/// </summary>
		public float AimTurnThreshold = 0.9f;
	}
	
	private Config mConfig;
	private CSStandAim mCSStandAim;
	private bool mIsAimStickOnEnter;
	private bool mIsWalkInput;
    /// <summary>
    /// Zero means no dry-fire reload is pending. Otherwise it holds the Time.time at which a reload
    /// is triggered.
    /// </summary>
    private float mDryFireReloadTime = 0f;

	public PCStandAim(PlayerController.PlayerFSM fsm, Character character, PlayerController controller, Config config)
        : base(fsm, character, controller)
	{
		mConfig = config;
	}

    /// <summary>
    /// Active only while CSStandAim is active and its phase is not None.
    /// </summary>
    public override bool ShouldActivate()
    {
        if (mCSStandAim == null)
        {
            mCSStandAim = mCharacter.State<CSStandAim>();
        }
        if (!mCSStandAim.IsActive())
        {
            return false;
        }
        if (mCSStandAim.CurrentPhase == CSStandAim.Phase.None)
        {
            return false;
        }

        return true;
    }

    protected override void Enter(FSMState PreviousState)
	{
		mIsAimStickOnEnter = mTouchInput.IsAimStick();
		mIsWalkInput = false;
        mDryFireReloadTime = 0;
		mSwipeMoveState = SwipeMoveStates.Stop;
		CanSwitchWeapon = true;

		Analytics.HeatmapEvent("StandAim", mCharacter.transform.position);
	}
	
	protected override void Exit(FSMState NewState)
	{
		// Clears the aim-disable flag set in Update when the exit phase was requested, and stops
		// the gun firing.
		mIsDisableCurrentAim = false;

		if (mWeaponSet != null && mWeaponSet.SelectedGun != null)
		{
			mWeaponSet.SelectedGun.IsFiring = false;
		}
	}

    public override void Update()
    {
        base.Update();
		
		bool exitPhase = false;
        float horizontalMoveInput = 0.0f;

		UpdateWeaponSelection();

		// Entering a vestibule ends this frame's update early, so no reload, aim or movement
		// requests are made.
		if (InputMap.IsButtonPressed(InputVirtualButtons.EnterCover))
		{
            CSVestibule csVestibule = mCharacter.State<CSVestibule>();
            if (!csVestibule.IsActive())
			{
                Vestibule vestibule = mCharacter.InteractionVolumes.GetActiveComponent<Vestibule>();
                if (vestibule != null && PlayerActionManager.Perform(mController, PlayerActionManager.PlayerAction.InteractCover))
				{
                    LevelGoalPlayerAction.ActionStarted(mController, LevelGoalPlayerAction.Actions.InteractCover);

					csVestibule.Activate(vestibule);
					return;
				}
            }
        }

        // Check for reload input
		Gun primaryWeapon = mWeaponSet.SelectedGun;
		if (primaryWeapon != null)
		{
			bool reloadWeapon = false;

            bool currentlyReloading = (mCSStandAim.CurrentPhase == CSStandAim.Phase.Reload);
			if (!currentlyReloading)
            {
                if (IsFireButton() && primaryWeapon.CurrentAmmo <= 0)
                {
                    // Example: with a delay of 0.5, dry firing at t=4.0 schedules a reload at 4.5.
                    // Further dry fires do not push the time back.
                    if (mDryFireReloadTime == 0)
                    {
                        mDryFireReloadTime = Time.time + mWeaponSet.SelectedGun.DryFireReloadDelay;
                    }
                    primaryWeapon.DryFire();
                }

                // Reload triggers on the reload button, on an elapsed dry-fire timer, or on an
                // empty magazine when AlwaysAutoReload is enabled.
                if (mController.IsReloadPressed()
                    || (mDryFireReloadTime > 0 && Time.time >= mDryFireReloadTime)
                    || (Configuration.IsEnabled(Configuration.Features.AlwaysAutoReload) && primaryWeapon.CurrentAmmo == 0))
                {
                    reloadWeapon = true;
                }
			}

            // The timer is reset only when a reload is actually requested. If CanReload fails, it
            // stays pending.
            if (reloadWeapon && primaryWeapon.CanReload(mCharacter.AmmoStore))
            {
                mDryFireReloadTime = 0;
				mCSStandAim.RequestedPhase = CSStandAim.Phase.Reload;
			}
		}

		// Check for aiming input
		if (mIsAimStickOnEnter)
		{
			if (!IsAimButton())
			{
				mCSStandAim.RequestedPhase = CSStandAim.Phase.Exit;
				exitPhase = true;
			}
			else
			{
				// Use touchscreen aim input to fake horizontal input
				horizontalMoveInput = mTouchInput.AimStick.x / mConfig.TouchTurnThreshold * mController.CurrentAimAdjustSettings.AimKeyboardDeadZone;
			}
		}
		else
		{
			if (!IsAimButton())
			{
				mCSStandAim.RequestedPhase = CSStandAim.Phase.Exit;
				exitPhase = true;
			}
			else
			{
				horizontalMoveInput = InputMap.GetAxis(InputVirtualAxis.Horizontal);
			}
		}

		// timing must be done this way, because this triggers off a hand and fast direction change 
		// isn't recognized by the normal swipe system	
		if(Configuration.IsEnabled(Configuration.Features.DirectionChangeWhileAiming))
		{
			var horizontalAimInput = InputMap.GetAxis(InputVirtualAxis.HorizontalAim);
			// Turns when the aim axis strongly opposes the facing direction. Without MovingAim, a
			// swipe against the facing direction also turns.
			if ( (horizontalAimInput < -mConfig.AimTurnThreshold && mCSStandAim.FacingDirection.x > 0) ||
			     (horizontalAimInput > mConfig.AimTurnThreshold && mCSStandAim.FacingDirection.x < 0) ||
			     (!Configuration.IsEnabled(Configuration.Features.MovingAim) && (
				 	 	(mCSStandAim.FacingDirection.x > 0 && mTouchInput.IsSwipeLeft()) ||
			     	 	(mCSStandAim.FacingDirection.x < 0 && mTouchInput.IsSwipeRight()))
				 	 )
			   )
			{
				mCSStandAim.FacingDirection = -mCSStandAim.FacingDirection;
				mCSStandAim.RequestedPhase = CSStandAim.Phase.Turn;
			}
		}
		
		// Check for movement input
		if (!Configuration.IsEnabled(Configuration.Features.MovingAim)
			|| (Mathf.Abs(horizontalMoveInput) < mController.CurrentAimAdjustSettings.AimKeyboardDeadZone))
		{
            mCSStandAim.RequestedMoveState = CSStandAim.MoveState.Idle;
        }
		else if (horizontalMoveInput * mCSStandAim.FacingDirection.x > 0)
        {
            mCSStandAim.RequestedMoveState = CSStandAim.MoveState.WalkForward;
        }
        else
        {
            mCSStandAim.RequestedMoveState = CSStandAim.MoveState.WalkBackward;
        }

        UpdateAiming();

		if (exitPhase)
		{
			// After requesting exit, aiming and firing are suppressed for the rest of the
			// transition.
			mIsDisableCurrentAim = true;
			mIsDisableCurrentFire = true;
		}
	}
	
	private bool IsWalkInput()
	{
		return mIsWalkInput;
	}
}

///////////////////////////////////////////////////////////////
//
// StealthKill
//
///////////////////////////////////////////////////////////////
public class PCStealthKill : PlayerState
{
	private CSStealthKill mCSStealthKill;
	private StatsModel mStats;
	private bool mIsAimStickOnEnter;
	/// <summary>
	/// Incremented on every Enter.
	/// </summary>
	private int mAttempts = 0;
	private int mSuccess = 0;

	public PCStealthKill(PlayerController.PlayerFSM fsm, Character character, PlayerController controller)
		: base(fsm, character, controller)
	{
	}

	public override bool ShouldActivate()
	{
		if (mCSStealthKill == null)
		{
			mCSStealthKill = mCharacter.State<CSStealthKill>();
		}

		if (mStats == null)
		{
			mStats = GameStateManager.statsModel;
		}

		// Active while the stealth kill cannot be interrupted. This is also where the cached state
		// and stats model are filled.
		return !mCSStealthKill.IsInterruptible();
	}

	protected override void Enter(FSMState PreviousState)
	{
		mIsAimStickOnEnter = mTouchInput.IsAimStick();

		mAttempts++;

		// If the current move is not a stealth move, the target's Senses, if it has any, is sent
		// an Attack touch event so it can react.
		if (mCSStealthKill != null && !mCSStealthKill.CurrentMoveIsStealth())
        {
            Senses senses = mCSStealthKill.Target.GetComponent<Senses>();
			
			if (senses)
			{
				Senses.SenseTouchEvent(mCharacter.gameObject, senses, StealthDef.StealthReactionType.Attack);
			}
		}
	}

	public override void Update()
	{
		base.Update();

		// Touch input counts only if the aim stick was in use on Enter. HandToHand always executes
		// the move.
		if ( (mIsAimStickOnEnter && (mTouchInput.IsAimStickFire() || mTouchInput.IsPressed())) ||
			    InputMap.IsButtonPressed(InputVirtualButtons.HandToHand))
		{
			mHandToHand.ExecuteMove();
		}
	}
}

#endregion   //  Actual States

// __GENERATED_END_STATE
