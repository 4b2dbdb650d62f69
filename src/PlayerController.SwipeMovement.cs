/*
 * Drives touch swipe movement as a small state machine of stop, walk and run toward each side. A
 * touch-down records the state the swipe is judged against, and each swipe asks
 * PlayerActionManager for the matching action; the state changes only when the action is allowed.
 */
using System.Text;
using UnityEngine;

public partial class PlayerController
{
    #region Public Member Functions
	/// <summary>
	/// Appends the current and initial swipe states to debug text.
	/// </summary>
	public void SetSwipeMovementDebugDisplayText( StringBuilder str )
	{
		str.AppendFormat( "Swipe State: {0}\n", mSwipeMoveState );
		str.AppendFormat( "Initial Swipe State: {0}\n", mInitialSwipeMoveState );
	}
    #endregion

	/// <summary>
	/// Returns true when a swipe was handled this frame or the state is anything but plain Stop
	/// (StopLeft and StopRight count).
	/// </summary>
	private bool UpdateSwipeDirection()
	{
		bool updated = false;

		// On touch-down, the state to judge against is captured once, so a long swipe is compared
		// with where the touch began. From plain Stop, facing is read from forward.x: 0.70710678
		// is cos 45 degrees, so within 45 degrees of +x gives StopRight, within 45 degrees of -x
		// gives StopLeft, and anything else stays Stop.
		if ( !mWasTouching && mTouchInput.IsDown( 0 ) )
		{
			if ( mSwipeMoveState == SwipeMoveStates.Stop )
			{
				float horizLimit = 0.70710678f;
				float dotRight = mCharacter.transform.forward.x;
				mInitialSwipeMoveState = Mathf.Abs( dotRight ) < horizLimit ? SwipeMoveStates.Stop : ( dotRight < 0.0f ? SwipeMoveStates.StopLeft : SwipeMoveStates.StopRight );
			}
			else
			{
				mInitialSwipeMoveState = mSwipeMoveState;
			}
		}
		mWasTouching = mTouchInput.IsDown( 0 );

		// one finger swipe, so must be directional
		if ( mTouchInput.WasFastSwipe() )
		{
			if ( mTouchInput.WasSwipeLeft() )
			{
				// A fast swipe against the current motion stops the character facing the swipe
				// side; any other fast swipe runs that way, skipping walk.
				if ( mInitialSwipeMoveState == SwipeMoveStates.WalkRight || mInitialSwipeMoveState == SwipeMoveStates.RunRight )
				{
					if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Stop ) )
					{
						LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Stop );
						mSwipeMoveState = SwipeMoveStates.StopLeft;
					}
					updated = true;
				}
				else
				{
					if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Run ) )
					{
						LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Run );
						mSwipeMoveState = SwipeMoveStates.RunLeft;
					}
				}
				// Reported as handled even when the action was refused.
				updated = true;
			}
			else if ( mTouchInput.WasSwipeRight() )
			{
				if ( mInitialSwipeMoveState == SwipeMoveStates.WalkLeft || mInitialSwipeMoveState == SwipeMoveStates.RunLeft )
				{
					if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Stop ) )
					{
						LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Stop );
						mSwipeMoveState = SwipeMoveStates.StopRight;
					}
					updated = true;
				}
				else
				{
					if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Run ) )
					{
						LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Run );
						mSwipeMoveState = SwipeMoveStates.RunRight;
					}
				}
				updated = true;
			}
		}
		else if ( mTouchInput.IsSwipeDirection( TouchInput.Directions.Left ) )
		{
			// Slow swipe left: from moving or stopped facing right it turns to StopLeft, from Stop
			// or StopLeft it walks, and from walking left it becomes a run. RunLeft matches none
			// of these and stays as it is; the right-swipe branch below mirrors this.
			if ( mInitialSwipeMoveState == SwipeMoveStates.WalkRight || mInitialSwipeMoveState == SwipeMoveStates.RunRight || mInitialSwipeMoveState == SwipeMoveStates.StopRight )
			{
				if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Stop ) )
				{
					LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Stop );
					mSwipeMoveState = SwipeMoveStates.StopLeft;
				}
				updated = true;
			}
			else if ( mInitialSwipeMoveState == SwipeMoveStates.Stop || mInitialSwipeMoveState == SwipeMoveStates.StopLeft )
			{
				if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Walk ) )
				{
					LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Walk );
					mSwipeMoveState = SwipeMoveStates.WalkLeft;
				}
				updated = true;
			}
			else if ( mInitialSwipeMoveState == SwipeMoveStates.WalkLeft )
			{
				if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Run ) )
				{
					LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Run );
					mSwipeMoveState = SwipeMoveStates.RunLeft;
				}
				updated = true;
			}
		}
		else if ( mTouchInput.IsSwipeDirection( TouchInput.Directions.Right ) )
		{
			if ( mInitialSwipeMoveState == SwipeMoveStates.WalkLeft || mInitialSwipeMoveState == SwipeMoveStates.RunLeft || mInitialSwipeMoveState == SwipeMoveStates.StopLeft )
			{
				if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Stop ) )
				{
					LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Stop );
					mSwipeMoveState = SwipeMoveStates.StopRight;
				}
				updated = true;
			}
			else if ( mInitialSwipeMoveState == SwipeMoveStates.Stop || mInitialSwipeMoveState == SwipeMoveStates.StopRight )
			{
				if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Walk ) )
				{
					LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Walk );
					mSwipeMoveState = SwipeMoveStates.WalkRight;
				}
				updated = true;
			}
			else if ( mInitialSwipeMoveState == SwipeMoveStates.WalkRight )
			{
				if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Run ) )
				{
					LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Run );
					mSwipeMoveState = SwipeMoveStates.RunRight;
				}
				updated = true;
			}
		}
		else if ( mTouchInput.IsSwipeCancel() )
		{
			// A cancel counts as handled only if the stop was allowed.
			if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Stop ) )
			{
				LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Stop );
				mSwipeMoveState = SwipeMoveStates.Stop;
				updated = true;
			}
		}
		return updated || ( mSwipeMoveState != SwipeMoveStates.Stop );
	}
}
