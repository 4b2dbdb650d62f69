/*
 * Runs a character's melee takedowns: it picks a move against a nearby character, drives the melee
 * prompt, and times the active move from start to finish. SelectMove reads the three proximity
 * filters registered in Start and returns an entry of Moves with its victim filled in. StartMove
 * records that entry as the active move and pushes the stealth-kill state. ExecuteMove judges
 * success inside the move's timing window, and Update ends the move through OnComplete once
 * TotalTime has passed. The active move, its start time, the executed flag and the drama-time flag
 * are shared by these calls, and OnComplete clears the move and its start time.
 */
using UnityEngine;
using System;

[AddComponentMenu("Welvidex/Character/Character Hand To Hand")]
[RequireComponent(typeof(CharacterProximity))]
[RequireComponent(typeof(Character))]
public class HandToHand : MonoBehaviour, IAutoUpgradeable
{
	/// <summary>
	/// Finds victims that have not noticed this character; a blocking victim that is alerted is
	/// turned away here and left to the enemy pass. Each filter is registered with
	/// CharacterProximity in Start and also needs a clear line of sight (see ProximityFilter).
	/// </summary>
	public ProximityFilter HandToHandBounds = new ProximityFilter();
	/// <summary>
	/// Finds enemies that target this character, for the kickback timing in SelectMove.
	/// </summary>
	public ProximityFilter HandToHandBoundsEnemy = new ProximityFilter();
	/// <summary>
	/// Searched only while this character is diving, to pick a kickback victim.
	/// </summary>
	public ProximityFilter HandToHandBoundsEnemyRolling = new ProximityFilter();

	/// <summary>
	/// Indexed by (int)HandToHandMoves, so the enum values must run from zero to one less than the
	/// number of names.
	/// </summary>
	public Move[] Moves = new Move[Enum.GetNames(typeof(HandToHandMoves)).Length];
	
	private Character mCharacter;
	/// <summary>
	/// Null while no move is running; StartMove sets it and OnComplete clears it.
	/// </summary>
	private Move mActiveMove;
	private float mActiveMoveStartTime;
	private bool mIsExecuted = false;
	/// <summary>
	/// Moves entries are shared and SelectMove overwrites their Victim, so GetWinState judges
	/// against the victim captured at start.
	/// </summary>
	private Character mLastVictim;
	/// <summary>
	/// True from the time scale shift until it is restored to 1 on execute or completion.
	/// </summary>
	private bool mDramaTimeActive = false;
	private PlayerHUDIcons mPlayerHUDIcons;

	/// <summary>
	/// Zero means no encounter is being timed. Otherwise it holds the time an enemy was first seen
	/// targeting this character, and the kickback Delay counts from it.
	/// </summary>
	private float EnemyEncounterTime;
	/// <summary>
	/// Time the enemy branch last ran; a gap longer than DelayResetTime restarts the encounter
	/// timer.
	/// </summary>
	private float EnemyLastTriedToKickTime;

	/// <summary>
	/// Gives every slot a Move whose Type matches its index.
	/// </summary>
	public HandToHand()
	{
		foreach (HandToHandMoves type in Enum.GetValues(typeof(HandToHandMoves)))
		{
			Moves[(int)type] = new Move();
			Moves[(int)type].Type = type;
		}
	}
	
	/// <summary>
	/// Set once ExecuteMove has run for the active move, and cleared by StartMove.
	/// </summary>
	public bool IsExectued
	{
		get { return mIsExecuted; }
	}
	
	/// <summary>
	/// Minigame moves read this back in GetWinState, so it stays false unless ExecuteMove landed
	/// inside the window.
	/// </summary>
	public bool IsSuccessful
	{
		get; private set;
	}
	
	/*
	 * Select a move based on the current state of the player and the proximity of enemies.
	 * Returns null if no valid move is available.
	 */

	private Character GetValidClosestCharacter(ProximityFilter MoveBounds)
	{
		// Only the single closest character is checked. If it is being stealth-killed, is
		// surrendering, has no Health or has no health left, the result is null even when a
		// farther character would qualify.
		Character c = MoveBounds.GetClosest();
		if (c != null && !c.State<CSStealthKill_Target>().IsActive() && !c.State<CSSurrender>().IsActive())
		{
			Health h = c.GetComponent<Health>();
			if (h != null && h.CurrentHealth > 0)
			{
				return c;
			}
		}

		return null;
	}

	/// <summary>
	/// Reached only through Invoke by name from SelectMove, so the method name must match that
	/// string.
	/// </summary>
	private void ShowMeleeBrutesWarningDialog ()
	{
		HelpEventsModel.Show (HelpEvents.EliteTryToMelee);
	}

	/// <summary>
	/// Runs a shadow pass and then an enemy pass, and returns a shared Moves entry with Victim and
	/// VictimIsAware set, or null. It also moves the encounter timers and the AI's LastKickTime, so
	/// every call advances kickback timing even when the result is discarded.
	/// </summary>
	public Move SelectMove()
	{
		// We're searching for a valid move to be populated into the EnemyMove variable.
		Move EnemyMove = null;
		bool bFoundValidMove = false;
		bool bCharAware = true;
		bool bShadowMoveFound = false;

		AIController AI = null;
		Character charShadow = null;
		Character charEnemy = null;
		// Left as AwareKill for an aware shadow victim, or for an unaware one the player
		// approaches from the front.
		HandToHandMoves eMove = HandToHandMoves.AwareKill;

		// Check for shadow based move.
		if (false == mCharacter.State<CSDive>().IsActive())
		{
			charShadow = GetValidClosestCharacter(HandToHandBounds);
			if (charShadow != null)
			{
				AI = charShadow.GetComponent<AIController>();
				// A blocking AI at Normal alert still counts as a shadow victim; once alerted it
				// falls through to the enemy pass.
				if (AI != null && false == (AI.AlertState > AIController.AlertStates.Normal && AI.AlwaysBlockHandToHand))
				{
					bShadowMoveFound = true;
					// The victim is aware only if it is alerted and is targeting this character;
					// an alerted AI with another target counts as unaware.
					if (AI != null && AI.AlertState > AIController.AlertStates.Normal
						&& AI.Target == mCharacter.gameObject)
					{
						bCharAware = true;
					}
					else
					{
						bCharAware = false;
					}

					// An aware shadow victim does not set bFoundValidMove, so the enemy pass can
					// still swap it for a kickback.
					if (false == bCharAware)
					{
						// In cover, facing and cover height pick the kill, e.g. facing Right at
						// High cover gives CoverKillRightHigh.
						CSVestibule csVestibule = mCharacter.State<CSVestibule>();
						if (csVestibule.IsActive())
						{
							bool faceRight = (csVestibule.CurrentFacing == Vestibule.Side.Right);
							bool highCover = (csVestibule.VestibuleObject.CoverType == Vestibule.Type.High);
							if (faceRight)
							{
								eMove = highCover ? HandToHandMoves.CoverKillRightHigh : HandToHandMoves.CoverKillRightLow;
							}
							else
							{
								eMove = highCover ? HandToHandMoves.CoverKillLeftHigh : HandToHandMoves.CoverKillLeftLow;
							}
						}
						else
						{
							Vector3 vPlayerToShadow = charShadow.transform.position - transform.position;
							float NormalShadowMeleeAngle = 120f;
							// The angle is taken between the victim's forward and the
							// player-to-victim vector. With the player straight behind, the angle
							// is 0 and StealthKill is chosen; straight in front it is 180, so
							// AwareKill stays.
							if (Vector3.Angle(charShadow.transform.forward, vPlayerToShadow) < NormalShadowMeleeAngle)
							{
								eMove = HandToHandMoves.StealthKill;
							}
						}

						// Clears enemy timing so a later enemy encounter starts fresh.
						EnemyEncounterTime = 0;
						bFoundValidMove = true;
					}
				}
			}
		}

		if (false == bFoundValidMove)
		{
			charEnemy = GetValidClosestCharacter(HandToHandBoundsEnemy);
			if (charEnemy != null)
			{
				AI = charEnemy.GetComponent<AIController>();
				if (AI != null && AI.Target == mCharacter.gameObject)
				{
					// A charging enemy gets a kickback at once, with no delay or cooldown.
					if (AI.State<AICharge>().IsActive())
					{
						// Always blcok when the character is charging.
						eMove = HandToHandMoves.Kickback;
						AI.LastKickTime = Time.time;
					}
					else if (EnemyEncounterTime <= 0) // Character has spotted the player and is going to attack.
					{
						EnemyEncounterTime = Time.time;
					}
					else
					{
						if (mCharacter.State<CSDive>().IsActive())
						{
							// Select an enemy within able to kickback while rolling.
							// This will prioritize a currently rolling enemy if there's one in range.
							Character charRoll = GetValidClosestCharacter(HandToHandBoundsEnemyRolling);
							if (charRoll != null)
							{
								eMove = HandToHandMoves.Kickback;
								AI.LastKickTime = Time.time;
								charEnemy = charRoll;
							}
						}
						else if (EnemyLastTriedToKickTime == 0 || Time.time > (EnemyLastTriedToKickTime + AI.KickBackConfig.DelayResetTime))
						{
							EnemyEncounterTime = Time.time;
						}
						else if (AI.LastKickTime <= 0 || Time.time > AI.LastKickTime + AI.KickBackConfig.Cooldown)
						{
							// Example: encounter at 5.0 with Delay 1.5 offers a kick from 6.5 on.
							// An alerted always-blocking AI is kicked without waiting.
							if (Time.time > (EnemyEncounterTime + AI.KickBackConfig.Delay)
							|| (AI.AlwaysBlockHandToHand && AI.AlertState > AIController.AlertStates.Normal))
							{
								eMove = HandToHandMoves.Kickback;
								AI.LastKickTime = Time.time;

								if (AI.AlwaysBlockHandToHand)
								{
									Invoke("ShowMeleeBrutesWarningDialog", 1.3f);
								}
							}
						}

						// Stamped whenever this branch runs, so the next call can spot a gap.
						EnemyLastTriedToKickTime = Time.time;
					}
				}
			}
		}

		// A kickback wins over a shadow move. bCharAware is true on this path, because an unaware
		// shadow victim skips the enemy pass.
		if (charEnemy != null && eMove == HandToHandMoves.Kickback)
		{
			EnemyMove = Moves[(int)eMove];
			EnemyMove.Victim = charEnemy;
			EnemyMove.VictimIsAware = bCharAware;
		}
		else if (charShadow != null && bShadowMoveFound)
		{
			EnemyMove = Moves[(int)eMove];
			EnemyMove.Victim = charShadow;
			EnemyMove.VictimIsAware = bCharAware;
		}

		return EnemyMove;
	}
	
	/// <summary>
	/// A null move is ignored. The victim is captured, timing is reset, the vestibule decides
	/// facing or the sync transform, and the move's CSStealthKill state is pushed.
	/// </summary>
	public void StartMove(Move move)
	{
		if (move != null)
		{
			// Avoids infinite recursion.
			if (mActiveMove != move || !move.State.IsActive())
			{
				mActiveMove = move;
				mActiveMoveStartTime = Time.time;
				mIsExecuted = false;
				IsSuccessful = false;
				// Captured for GetWinState, since the shared Move's Victim can be overwritten
				// later.
				mLastVictim = move.Victim;

				// if we're at a vestibule, try to sync up to it
				Transform syncTransform = null;
				CSVestibule csVestibule = mCharacter.State<CSVestibule>();
				if (csVestibule.IsActive())
				{
					// With StartAutomatically, no sync transform is used; the character goes to
					// idle and is turned along the x axis toward the victim.
					if (move.StartAutomatically)
					{
						// Cover 2 play. Hide in vestibule, drop down and play animation automatically.
						// Force to idle so we don't bobble back to vestible on move start (some times,
						// when doing cover 2 cover kills we used to bump back to vestibule for
						// a frame which just looked ugly).
						mCharacter.State<CSIdle>().Activate();

						// Make the character face the opposite side
						if (move.Victim.transform.position.x > mCharacter.transform.position.x)
						{
							// A victim at larger x makes the character face +x.
							mCharacter.transform.rotation = Quaternion.LookRotation(Vector3.right);
						}
						else
						{
							mCharacter.transform.rotation = Quaternion.LookRotation(Vector3.left);
						}
					}
					else if (csVestibule.CurrentFacing == Vestibule.Side.Left)
					{
						syncTransform = csVestibule.VestibuleObject.FaceLeftSync;
					}
					else
					{
						syncTransform = csVestibule.VestibuleObject.FaceRightSync;
					}
				}
				
				// activate the stealth kill state
				CSStealthKill csStealthKill = move.State as CSStealthKill;
				// If the state is missing, is not a CSStealthKill or is already active, only an
				// error is logged. mActiveMove is still set, so Update keeps timing it and later
				// calls OnComplete.
				if (csStealthKill != null && !csStealthKill.IsActive())
				{
					csStealthKill.Push(move.Victim, move, syncTransform);
				}
				else
				{
					Debug.LogError("HandToHand: unrecognized or missing hand to hand character state.");
				}
			}
		}
	}
	
	/// <summary>
	/// Runs once per active move. Win state first; inside the window a Minigame becomes a success
	/// and the state is told Success. Example with the defaults 1.1–1.6: executing at 1.3 succeeds,
	/// while 1.7 leaves the Minigame false and OnComplete calls Failure.
	/// </summary>
	public void ExecuteMove()
	{
		if (mActiveMove != null && !mIsExecuted)
		{
			mIsExecuted = true;

			IsSuccessful = GetWinState();
			
			float t = Time.time - mActiveMoveStartTime;
			
			// Allow success if animation timing was good.
			if ((t >= mActiveMove.WinStartTime) && (t <= mActiveMove.WinEndTime))
			{
				if (mActiveMove.WinState == WinState.Minigame)
				{
					IsSuccessful = true;
				}

				CSStealthKill skState = mActiveMove.State as CSStealthKill;
				if (skState != null)
				{
					skState.Success();
				}
			}
		}
	}
	
	/// <summary>
	/// Copies camera objects before Start wires the moves.
	/// </summary>
	public void Awake()
	{
		if (NeedsUpgrade())
		{
			UpgradeObject();
			DMDebug.Log("HandToHand {0}: Upgrading data at runtime.", name);
		}
	}

	/// <summary>
	/// Caches components, registers the three filters, and points each move's State at the
	/// character's CSStealthKill.
	/// </summary>
	public void Start()
	{
		mCharacter = GetComponent<Character>();
		DMDebug.ValidateObject(mCharacter, "HandToHand: missing Character component on " + name);
		mPlayerHUDIcons = GetComponent<PlayerHUDIcons>();
		
		CharacterProximity proximity = GetComponent<CharacterProximity>();
		DMDebug.ValidateObject(proximity, "HandToHand: missing CharacterProximity component on " + name);
		if (proximity != null)
		{
			proximity.AddFilter(HandToHandBounds);
			proximity.AddFilter(HandToHandBoundsEnemy);
			proximity.AddFilter(HandToHandBoundsEnemyRolling);
		}
		
		// wire in moves
		Character character = GetComponent<Character>();
		foreach (HandToHandMoves type in Enum.GetValues(typeof(HandToHandMoves)))
		{
			// The serialized array can be shorter than the enum, so indexes past its end are
			// skipped.
			if ((int)type < Moves.Length)
			{
				Move move = Moves[(int)type];
				if (move != null)
				{
					move.State = character.State<CSStealthKill>();
				}
			}
		}
	}

	/// <summary>
	/// Releases references held by each move and by this component.
	/// </summary>
	public void OnDestroy()
	{
		foreach (Move m in Moves)
		{
			m.OnDestroy();
		}

		mPlayerHUDIcons = null;
		mLastVictim = null;
		mCharacter = null;
		mActiveMove = null;
	}

	public void Update()
	{
		if (mActiveMove != null)
		{
			CSStealthKill csStealthKill = mActiveMove.State as CSStealthKill;
			
			// A Minigame move whose start time is zero begins timing on the first frame its state
			// is active.
			if (mActiveMove.WinState == WinState.Minigame && mActiveMoveStartTime == 0 && csStealthKill != null && csStealthKill.IsActive())
			{
				mActiveMoveStartTime = Time.time;
			}

			float t = Time.time - mActiveMoveStartTime;

			// Example: TotalTime 2 and t 2.1 give 1.05, so the move completes.
			if ((t / mActiveMove.TotalTime) <= 1f)
			{
				// Drama time runs only before execution; after it the time scale is put back to 1.
				if (!mIsExecuted)
				{
					UpdateDramaTime(t);
				}
				else if (mDramaTimeActive)
				{
					SingletonMonoBehaviour<DramaTime>.instance.ChangeTimeScale(1f);
					mDramaTimeActive = false;
				}
			}
			else
			{
				// we're done
				OnComplete(csStealthKill);
			}
		}

		// Runs every frame, whether or not a move is active.
		UpdatePromptIcon();
	}

	/// <summary>
	/// Hides the prompt, settles success or failure if the state has not already reached Success,
	/// restores the time scale and clears the active move. mIsExecuted is reset by the next
	/// StartMove instead.
	/// </summary>
	private void OnComplete(CSStealthKill skState)
	{
		if (mPlayerHUDIcons != null)
		{
			mPlayerHUDIcons.HideInteractPrompt(InteractPrompt.PromptType.Melee);
		}
		
		// if we didn't succeed and fail first, do it now
		if (skState != null && skState.RequestedPhase != CSStealthKill.Phase.Success)
		{
			IsSuccessful = GetWinState();
			if (IsSuccessful)
			{
				skState.Success();
				// Success is logged only for stealth types; failure is logged for every type
				// except AwareKill, Kickback included.
				if (MoveTypeIsStealth(mActiveMove.Type))
				{
					Analytics.HeatmapEvent("StealthKillSuccess", base.transform.position);
				}
			}
			else
			{
				skState.Failure();
				if (mActiveMove.Type != HandToHandMoves.AwareKill)
				{
					Analytics.HeatmapEvent("StealthKillFail", base.transform.position);
				}
			}
		}
		
		if (mDramaTimeActive)
		{
			SingletonMonoBehaviour<DramaTime>.instance.ChangeTimeScale(1f);
			mDramaTimeActive = false;
		}

		mActiveMove = null;
		mActiveMoveStartTime = 0;
	}
	
	/// <summary>
	/// FailIfAlert succeeds only when the captured victim's alert state is Normal, and
	/// FailIfBlocked succeeds unless the victim always blocks. Minigame returns the current
	/// IsSuccessful, and an unlisted value throws.
	/// </summary>
	private bool GetWinState()
	{
		switch (mActiveMove.WinState)
		{
			case WinState.AlwaysFail: return false;
			case WinState.AlwaysSucceed: return true;
			case WinState.FailIfAlert: return mLastVictim.AlertState == Character.AlertStates.Normal;
			case WinState.FailIfBlocked: return !mLastVictim.AlwaysBlockHandToHand;
			case WinState.Minigame: return IsSuccessful;
		}
		
		throw new NotImplementedException();
	}

    /// <summary>
    /// Example: DramaTimeAt 0.5 and DramaTimeDuration 0.3 slow time from 0.5 s until 0.8 s. The
    /// flag stays set after that, so time is not slowed again and the restore to 1 repeats each
    /// frame until execution or completion.
    /// </summary>
    void UpdateDramaTime(float timeElapsed)
    {
        if (mDramaTimeActive)
        {
            if (mActiveMove.DramaTimeAt + mActiveMove.DramaTimeDuration < timeElapsed)
            {
                SingletonMonoBehaviour<DramaTime>.instance.ChangeTimeScale(1f);
            }
        }
        else if (mActiveMove.DramaTimeScale > 0 && mActiveMove.DramaTimeAt < timeElapsed)
        {
            SingletonMonoBehaviour<DramaTime>.instance.ShiftTimeScale(mActiveMove.DramaTimeScale, mActiveMove.DramaTimeShiftDuration);
            mDramaTimeActive = true;
        }
    }

    /// <summary>
    /// Only while idle, SelectMove finds a victim for the melee prompt, and its timer side effects
    /// run here every frame.
    /// </summary>
    public void UpdatePromptIcon()
    {
        Transform victimTransform = null;
        if (mActiveMove == null && !mCharacter.State<CSStealthKill>().IsActive())
        {
            HandToHand.Move selectedMove = SelectMove();
            if (selectedMove != null && selectedMove.Victim != null)
            {
                victimTransform = selectedMove.Victim.transform;
            }
        }

        if (mPlayerHUDIcons != null)
        {
            if (victimTransform)
            {
                mPlayerHUDIcons.ShowInteractPrompt(victimTransform, InteractPrompt.PromptType.Melee);
            }
            else
            {
                mPlayerHUDIcons.HideInteractPrompt(InteractPrompt.PromptType.Melee);
            }
        }
    }

	/// <summary>
	/// Cover kills count as stealth; values not listed throw.
	/// </summary>
	public static bool MoveTypeIsStealth(HandToHandMoves move)
	{
		switch (move)
		{
		case HandToHandMoves.AwareKill:
		case HandToHandMoves.Kickback:
			return false;
		case HandToHandMoves.StealthKill:
		case HandToHandMoves.CoverKillLeftHigh:
		case HandToHandMoves.CoverKillRightHigh:
		case HandToHandMoves.CoverKillLeftLow:
		case HandToHandMoves.CoverKillRightLow:
			return true;
		default:
			throw new System.NotImplementedException("Unhandled HandToHandMoves type " + move.ToString());
		}
	}
	
	/// <summary>
	/// True if any move's camera sits on a different GameObject than the one stored beside it; a
	/// null camera never triggers an upgrade.
	/// </summary>
	public bool NeedsUpgrade()
	{
		bool bNeedsUpgrade = false;

		// Check each Move for upgrade required
		foreach (HandToHand.Move m in Moves)
		{
			if (
				(m.CameraLeft != null && m.CameraLeft.gameObject != m.CameraLeftObject) ||
				(m.CameraRight != null && m.CameraRight.gameObject != m.CameraRightObject) ||
				(m.FailureCameraLeft != null && m.FailureCameraLeft.gameObject != m.FailureCameraLeftObject) ||
				(m.FailureCameraRight != null && m.FailureCameraRight.gameObject != m.FailureCameraRightObject)
				)
			{
				bNeedsUpgrade = true;
				break;
			}
		}

		return bNeedsUpgrade;
	}
	
	/// <summary>
	/// Stores each differing camera's GameObject and returns true.
	/// </summary>
	public bool UpgradeObject()
	{
		// Upgrade each Move if needed
		foreach (HandToHand.Move m in Moves)
		{
			if (m.CameraLeft != null && m.CameraLeft.gameObject != m.CameraLeftObject)
			{
				m.CameraLeftObject = m.CameraLeft.gameObject;
			}
			if (m.CameraRight != null && m.CameraRight.gameObject != m.CameraRightObject)
			{
				m.CameraRightObject = m.CameraRight.gameObject;
			}
			if (m.FailureCameraLeft != null && m.FailureCameraLeft.gameObject != m.FailureCameraLeftObject)
			{
				m.FailureCameraLeftObject = m.FailureCameraLeft.gameObject;
			}
			if (m.FailureCameraRight != null && m.FailureCameraRight.gameObject != m.FailureCameraRightObject)
			{
				m.FailureCameraRightObject = m.FailureCameraRight.gameObject;
			}
		}

		return true;
	}

	/////////////////////////////////////////////////////
	// HandToHand types and subclasses

	// chooses which character to sync with, if any
	public enum SyncPlane
	{
		Zero,
		Player,
		Enemy,
	}

	/// <summary>
	/// Chosen per Move and read by GetWinState; the Minigame window is WinStartTime to WinEndTime.
	/// </summary>
	public enum WinState
	{
		AlwaysSucceed,	// doesn't matter what the player does, always winning
		AlwaysFail,		// doesn't matter what the player does, always losing
		FailIfAlert,	// fails all the time, unless victim is in normal alert
		FailIfBlocked,	// fails if the victim is special forces (All ways block)
		Minigame,		// fail within WindowOfTime?min,max seconds
	}

	/// <summary>
	/// Victim, VictimIsAware and State are auto-properties set at runtime by SelectMove and Start;
	/// Unity does not serialize properties.
	/// </summary>
	[Serializable]
	public class Move
	{
		public HandToHandMoves Type = HandToHandMoves.AwareKill;
		public bool StartAutomatically = false;
		public Character Victim { get; set; }
		public bool VictimIsAware { get; set; }
		public Character.CharacterFSM.CharState State { get; set; }
		public bool KillOnSuccess = false;
		public bool KillOnFailure = false;
		public DamageInfo SuccessDamage = null;
		public DamageInfo FailDamage = null;
		public float ApplyDamageAfterSecs = 0;
		/// <summary>
		/// Times are in seconds since the move started; by default the 1.1–1.6 window sits inside a
		/// 2.0 move.
		/// </summary>
		public float TotalTime = 2.0f;
		public float WinStartTime = 1.1f;
		public float WinEndTime = 1.6f;
		public WinState WinState;
		/// <summary>
		/// Drama time starts at DramaTimeAt if DramaTimeScale is above zero, and lasts
		/// DramaTimeDuration.
		/// </summary>
		public float DramaTimeAt = 0;
		public float DramaTimeScale;
		public float DramaTimeDuration = 0;
		public float DramaTimeShiftDuration = 0;
		public Camera CameraLeft;
		/// <summary>
		/// Kept equal to CameraLeft.gameObject by UpgradeObject, as are the other camera object
		/// fields.
		/// </summary>
		public GameObject CameraLeftObject;
		public AnimationClip CameraAnimationLeft;
		public Camera CameraRight;
		public GameObject CameraRightObject;
		public AnimationClip CameraAnimationRight;
		public Camera FailureCameraLeft;
		public GameObject FailureCameraLeftObject;
		public AnimationClip FailureCameraAnimationLeft;
		public Camera FailureCameraRight;
		public GameObject FailureCameraRightObject;
		public AnimationClip FailureCameraAnimationRight;
		public bool CameraCutOnSuccess = false;
		public bool CameraCutOnFailure = false;
		public bool CameraCutAtStart = true;
		public float PopCameraDelaySuccess = 0.0f;
		public float PopCameraDelayFailure = 0.0f;
		public bool SyncOnSuccess = false;
		public bool SyncOnFailure = false;
		public bool SyncAtStart = true;
		public SyncPlane SyncPlane = SyncPlane.Zero;
		public float InterruptableTimeSuccess = 0;
		public float InterruptableTimeFailure = 0;

		public void OnDestroy()
		{
			Victim = null;
			State = null;
			CameraLeft = null;
			CameraLeftObject = null;
			CameraAnimationLeft = null;
			CameraRight = null;
			CameraRightObject = null;
			CameraAnimationRight = null;
			FailureCameraLeft = null;
			FailureCameraLeftObject = null;
			FailureCameraAnimationLeft = null;
			FailureCameraRight = null;
			FailureCameraRightObject = null;
			FailureCameraAnimationRight = null;
		}
	}

	[Serializable]
	public class ProximityFilter : CharacterProximity.Filter
	{
		/// <summary>
		/// After the base filter, a ray runs between the two characters' aim targets. Triggers and
		/// a collider on the candidate's own GameObject are skipped, and any other hit rejects the
		/// candidate.
		/// </summary>
		public override bool FilterCharacter(Character character)
		{
			if (base.FilterCharacter(character))
			{
				Vector3 start = mCharacter.GetAimTarget();
				Vector3 direction = character.GetAimTarget() - start;

				RaycastHit[] hits = UnityEngine.Physics.RaycastAll(start, direction.normalized, direction.magnitude);
				bool hitSomething = false;
				foreach (RaycastHit hit in hits)
				{
					if (hit.collider.isTrigger) { continue; }

					if (hit.collider.gameObject == character.gameObject)
					{
						continue;
					}
					else
					{
						hitSomething = true;
						break;
					}
				}

				return !hitSomething;
			}
			else
			{
				return false;
			}
		}
	}

}
