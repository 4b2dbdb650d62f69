/*
 * Slows game time while the player is focusing and restores it when focus ends. Each frame
 * UpdateFocus starts focus on a touch or click while running, or when aiming starts. It ends focus
 * once a real-time timeout has passed: 1.5 s while jumping, 4 s while aiming and 0.5 s otherwise.
 * mFocusStartedAt doubles as the focusing flag, so Focus and Unfocus keep it nonzero or zero.
 */
using UnityEngine;

/// <summary>
/// Manages entrance and exit into and out of drama time.
/// Requested via running/touch to focus or aiming to focus.
/// Times out based on various events.
/// </summary>
public class PlayerDramaTime : MonoBehaviour
{
	public float focusTimeScale = 0.05f;
	private const float DEFAULT_FOCUS_TIMEOUT = 0.5f; // seconds
	private const float JUMP_FOCUS_TIMEOUT = 1.5f;
	private const float AIM_FOCUS_TIMEOUT = 4f;
	private const float FOCUS_START_DURATION = 0.1f; // seconds
	private const float FOCUS_END_DURATION = 0.5f; // seconds

	#region Cached Elements
	private Character mCharacter;
	private CharacterAim mCharacterAim;
	private CSMovement mCSMovement;
	private CSJump mCSJump;

	private TouchInput mTouchInput;
	#endregion

	private float mFocusStartedAt;

	private bool mHasFocusAimed = false;

	public bool focusing
	{
		// Zero means not focusing. Real time is measured so that a 0.05 time scale does not
		// stretch the timeout twenty-fold.
		get { return mFocusStartedAt > 0f; }
	}

	bool IsRunning()
	{
		return mCSMovement.IsActive() && mCSMovement.MoveType == CSMovement.MoveTypes.Run;
	}

	bool IsJumping()
	{
		return mCSJump.IsActive();
	}

	bool IsAiming()
	{
		return mCharacterAim.IsAiming;
	}

	bool CanTouchToFocus()
	{
		return IsRunning();
	}

	void UpdateFocus()
	{
		bool aiming = IsAiming();
		// Ends focus that was started by aiming as soon as aiming stops, then clears the flag so
		// that aiming again can refocus.
		if(!aiming && mHasFocusAimed)
		{
			Unfocus();
			mHasFocusAimed = false;
		}

		if(mTouchInput.IsPressed(0) || Input.GetMouseButtonDown(0))
		{
			if(CanTouchToFocus())
			{
				Focus();
			}
		}

		if(focusing)
		{
			//Still focusing...
			float focusTimeout = DEFAULT_FOCUS_TIMEOUT;
			if(IsJumping())
			{
				focusTimeout = JUMP_FOCUS_TIMEOUT;
			}
			else if(aiming)
			{
				mHasFocusAimed = true; //remember we were using aim-focus
				focusTimeout = AIM_FOCUS_TIMEOUT;
			}

			//Should focus time out?
			if(Time.realtimeSinceStartup - mFocusStartedAt >= focusTimeout)
			{
				Unfocus();
			}
		}
		//Otherwise, not focusing...
		else if(!mHasFocusAimed && aiming)
		{
			Focus();
		}
	}

	public void Focus()
	{
		if(!focusing)
		{
			mFocusStartedAt = Time.realtimeSinceStartup;
			// Runs only when not already focusing, so repeated presses don't restart the timer;
			// the time scale eases to focusTimeScale over 0.1 s.
			SingletonMonoBehaviour<DramaTime>.instance.ShiftTimeScale(focusTimeScale, FOCUS_START_DURATION);
		}
	}

	public void Unfocus()
	{
		SingletonMonoBehaviour<DramaTime>.instance.ShiftTimeScale(1f, FOCUS_END_DURATION);
		mFocusStartedAt = 0;
	}

	void Start()
	{
		//Cache things!
		mCharacter = GetComponent<Character>();
		mCharacterAim = GetComponent<CharacterAim>();
		mCSMovement = mCharacter.State<CSMovement>();
		mCSJump = mCharacter.State<CSJump>();
		mTouchInput = TouchInput.Instance;
	}

	void Update()
	{
		UpdateFocus();
	}

}
