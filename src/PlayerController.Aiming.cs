/*
 * Turns keyboard, gamepad and touch input into a per-frame aim target and fires the selected gun.
 * There are two aim modes: a side view that rotates an aim direction around the character, and a
 * cover view that moves a reticule in viewport space and projects it into the world. UpdateAiming
 * is the per-frame entry point; it refreshes button state, reticule UI, aim-assist friction, the
 * aim direction and target, the reticule and then firing, in that order, because later steps read
 * the fields earlier ones write. Target picking combines screen-space shape tests against each
 * DamageTargets part, line-of-sight physics raycasts and plain collider raycasts as a fallback.
 * Projection matrices for the aim camera are cached per Time.time, so the many viewport
 * conversions in one frame share one computation. The camera-blend methods at the end pin the aim
 * to the world point stored each frame while the aim camera changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class PlayerController : MonoBehaviour
{
	/// <summary>
	/// Time.time of the last projection refresh; UpdateCachedProjections recomputes only once
	/// Time.time has moved past it.
	/// </summary>
	private float mLastProjectionCachedTime;
	/// <summary>
	/// Distance from the cover-view camera ray origin to the last aim target; it feeds the reticule
	/// cast radius, so the next frame's circle shrinks for far targets.
	/// </summary>
	private float mReticuleCastDistance;
	/// <summary>
	/// Gun the current reticule UI was built for; when the selected gun differs, PrepareReticule
	/// rebuilds the UI.
	/// </summary>
	private Gun mReticuleGun;
	private DMUIElement mReticuleElement;
	private TargetReticule mScreenReticule;
	private GameObject mReticuleTarget;
	/// <summary>
	/// Side-view aim rotation (pitch, and yaw in the incremental path) relative to the character's
	/// rotation.
	/// </summary>
	private Quaternion mAimRotation = Quaternion.identity;
	/// <summary>
	/// World-space aim direction. Vector3.zero works as a flag: ResetAimDirection sets it, and
	/// UpdateAimAssist then calls SetInitialAimDirection on the next aim.
	/// </summary>
	private Vector3 mAimDirection = Vector3.forward;

	/// <summary>
	/// Smoothed gamepad aim axes; they rise toward a larger deflection at the damping rate and fall
	/// back at the gravity rate (see UpdateAimDirection_GetInput).
	/// </summary>
	private float mInputHorizontalPS3;
	private float mInputVerticalPS3;

	/// <summary>
	/// True whenever the vestibule (cover) state is inactive; UpdateAiming sets it once per frame,
	/// and it chooses between the side-view and cover-view aim paths.
	/// </summary>
	public bool InSideViewAim { get; set; }
	public bool IsAimButton { get; private set; }
	/// <summary>
	/// Side view takes priority; in cover, holding aim picks CoverAimSettings and otherwise
	/// CoverLookSettings.
	/// </summary>
	public AimConfigData.AimAdjustSettings CurrentAimAdjustSettings
	{
		get
		{
			if ( InSideViewAim )
			{
				return AimConfig.SideViewAimSettings;
			}
			else if ( IsAimButton )
			{
				return AimConfig.CoverAimSettings;
			}
			else
			{
				return AimConfig.CoverLookSettings;
			}
		}
	}
	/// <summary>
	/// Cover reticule position in viewport space (x and y in 0..1); z is left at 0 after each
	/// cover-view update.
	/// </summary>
	public Vector3 ReticuleViewportPosition { get { return m2DAimPosition; } }
	public Vector3 AimOrigin { get; private set; }
	/// <summary>
	/// Built from the character aim target rather than mAimDirection, so it reflects the target as
	/// last written, including by the side-view picker.
	/// </summary>
	public Vector3 AimDirection { get { return ( mCharacterAim.AimTarget - AimOrigin ).normalized; } }

	/// <summary>
	/// Whether aim assist ran last frame; lets UpdateAimAssist detect the first assisted frame and
	/// pick the initial direction only once.
	/// </summary>
	private bool mIsAimAssist;
	/// <summary>
	/// Whether the current target is considered hittable; UpdateReticule pushes it to the reticule
	/// and gun on-target state.
	/// </summary>
	private bool mAssistOnTarget;
	/// <summary>
	/// Seconds the gamepad stick has stayed past the acceleration threshold without swinging
	/// direction; the input to AimPS3AccelerationCurve.
	/// </summary>
	private float mTimeAboveAccelerationThreshold = 0;

	/// <summary>
	/// Multiplier on aim input for this frame. 1 means no slowdown, and smaller values slow the
	/// reticule over a target. UpdateAimAssist resets it to 1 every frame.
	/// </summary>
	private float mCurrentFrictionValue = 1.0f;
	/// <summary>
	/// Screen boxes evaluated for friction this frame; kept only for gizmo drawing.
	/// </summary>
	private List<FrictionTarget> mFrictionTargets = new List<FrictionTarget>();

	/// <summary>
	/// Starts at float.MinValue so the first call always rebuilds the list.
	/// </summary>
	private float mLastRelevantDamageTargetsUpdateTime = float.MinValue;
	/// <summary>
	/// Nearby on-screen damage targets sorted nearest first from AimOrigin; rebuilt at most once
	/// per Time.time.
	/// </summary>
	private List<DamageTargets> mRelevantDamageTargets = new List<DamageTargets>( 16 );
	/// <summary>
	/// Objects the aim raycasts skip; refilled in every cover-view update before ReticuleCast reads
	/// it.
	/// </summary>
	private List<GameObject> mAimIgnoreObjects = new List<GameObject>();

	// Stick input history used for aim acceleration and manual aim smoothing
	private List<StickInputSnapshot> mAccelerationInputHistory = new List<StickInputSnapshot>();
	/// <summary>
	/// Ring buffer of recent stick vectors for side-view manual aiming; its length covers 0.3 s of
	/// frames at 60 fps.
	/// </summary>
	private StickInputSnapshot[] mManualAimAngleHistory = new StickInputSnapshot[ManualAimAngleHistoryLength];
	/// <summary>
	/// Starts at -1 so the first increment writes slot 0.
	/// </summary>
	private int mManualAimAngleHistoryIndex = -1;
	private bool mIsManualAiming;
	/// <summary>
	/// Facing the stored manual-aim history belongs to; a change clears the history so vectors from
	/// the other facing are not averaged in.
	/// </summary>
	private Vector3 mLastManualAimFacingDir;
	private float mLastManualAimAngle;
	/// <summary>
	/// Scales how much manual-aim history is averaged: 1 keeps the full smoothing window, and near
	/// 0 keeps almost none.
	/// </summary>
	private float mManualAimSmoothingFactor = 1.0f;

	// Aim position in viewport space for the 2D screen aim system
	private Vector3 m2DAimPosition = Vector3.zero;

    /// <summary>
    /// The object that the camera is aiming at in two view perspective.  This object
    /// gets changed each frame.
    /// </summary>
    private GameObject mRootAimCamera;
	/// <summary>
	/// Cached CameraProperties of the override aim camera; when present it supplies the projection
	/// instead of the Unity camera.
	/// </summary>
	private CameraProperties mRootAimCamera_Properties;
	/// <summary>
	/// Cached projection, its inverse and the near-plane distance for RootAimCamera; read through
	/// the RootAimCamera_* properties, which refresh them first.
	/// </summary>
	private Matrix4x4 mRootAimCamera_Projection = Matrix4x4.identity;
	private Matrix4x4 mRootAimCamera_ProjectionInverse = Matrix4x4.identity;
	private float mRootAimCamera_Near;

	/// <summary>
	/// Getter returns the override object when one is set, else the live camera's object. The
	/// setter refetches CameraProperties only when the value actually changes.
	/// </summary>
	public GameObject RootAimCamera
	{
		get
		{
			return mRootAimCamera != null ? mRootAimCamera : CameraManager.LiveCamera.gameObject;
		}

		set
		{
			if( mRootAimCamera != value )
			{
				mRootAimCamera = value;

				if( value == null )
				{
					mRootAimCamera_Properties = null;
				}
				else
				{
					mRootAimCamera_Properties = mRootAimCamera.GetComponent<CameraProperties>();
				}
			}
		}
	}

	/// <summary>
	/// World-space aim target copied at the end of every UpdateAiming; the blend methods reproject
	/// it so the reticule stays on the same world point across a camera change.
	/// </summary>
	private Vector3 mAimCameraBlendLockPosition;
	/// <summary>
	/// Set while an aim camera blend is in progress.
	/// </summary>
	private bool mAimCameraIsBlending;

	/// <summary>
	/// Computes and caches the projection matrices for the RootAimCamera, to avoid multiple queries per frame
	/// Essentially just a wrapper for what otherwise would be 2-3 lines of code
	/// </summary>
	public void UpdateCachedProjections()
	{
		float currTime = Time.time;
		// The cache is keyed on Time.time alone, so every call within one frame shares one result,
		// even if RootAimCamera changes during that frame.
		if( currTime > mLastProjectionCachedTime )
		{
			float fov, aspect, far;
			// A CameraProperties component supplies its own projection; without one, a plain
			// perspective is built from the Unity camera's settings.
			if( mRootAimCamera_Properties != null )
			{
				CameraProperties.GetCameraSettings( mRootAimCamera_Properties, out fov, out aspect, out mRootAimCamera_Near, out far );
				mRootAimCamera_Projection = CameraProperties.GetProjection( fov, aspect, mRootAimCamera_Near, far );
			}
			else
			{
				CameraProperties.GetCameraSettings( RootAimCamera.camera, out fov, out aspect, out mRootAimCamera_Near, out far );
				mRootAimCamera_Projection = Matrix4x4.Perspective( fov, aspect, mRootAimCamera_Near, far );
			}

			// Inverted once here so each viewport-to-world conversion can reuse it.
			mRootAimCamera_ProjectionInverse = mRootAimCamera_Projection.inverse;
			mLastProjectionCachedTime = currTime;
		}
	}

	/// <summary>
	/// Simple wrapper for getting the cached Root Aim Camera projection matrix
	/// </summary>
	public Matrix4x4 RootAimCamera_Projection
	{
		get
		{
			UpdateCachedProjections();
			return mRootAimCamera_Projection;
		}
	}

	/// <summary>
	/// Simple wrapper for getting the cached Root Aim Camera inverse projection matrix
	/// </summary>
	public Matrix4x4 RootAimCamera_ProjectionInverse
	{
		get
		{
			UpdateCachedProjections();
			return mRootAimCamera_ProjectionInverse;
		}
	}

	/// <summary>
	/// Simple wrapper for getting the cached Root Aim Camera near plane distance
	/// </summary>
	public float RootAimCamera_Near { get { UpdateCachedProjections(); return mRootAimCamera_Near; } }

	/// <summary>
	/// Reticule cast radius as a fraction of screen height; it shrinks with aim distance. With the
	/// defaults (max dist 2, min dist 20, radii 0.045 and 0.014), a distance of 11 gives percent
	/// (11-2)/(20-2) = 0.5 and radius lerp(0.045, 0.014, 0.5) = 0.0295. Mathf.Lerp clamps, so
	/// distances under 2 stay at 0.045 and over 20 at 0.014. On the PSVita build target the result
	/// is scaled by ReticuleCastScale_Vita.
	/// </summary>
	private float GetReticuleCastRadius( float aimDistance )
	{
		float reticuleCastPercent = ( aimDistance - AimConfig.ReticuleCastRadiusMaxDist ) / ( AimConfig.ReticuleCastRadiusMinDist - AimConfig.ReticuleCastRadiusMaxDist );
		float reticuleCastRadius = Mathf.Lerp( AimConfig.ReticuleCastRadiusMax, AimConfig.ReticuleCastRadiusMin, reticuleCastPercent );

		float radiusScale = 1.0f;
		switch( Configuration.Instance.CurrentBuildTarget )
		{
			case Configuration.BuildTargets.PSVita:
				radiusScale = AimConfig.ReticuleCastScale_Vita;
				break;
		}

		return reticuleCastRadius * radiusScale;
	}

	/// <summary>
	/// Same radius in pixels; at 1080 pixels high, 0.0295 becomes about 32 pixels.
	/// </summary>
	private float ReticuleCastRadius { get { return GetReticuleCastRadius( mReticuleCastDistance ) * Screen.height; } }
	
	/// <summary>
	/// Reference to the monobehaviour containing the HitInformationData
	/// that the player is currently pointing at.  NULL if no data.
	/// </summary>
	public GameObject AimedAtObject { get { return mTargetObject; } }

	/// <summary>
	/// Reference to the DamageTarget that the player is currently pointing at.  NULL if no data.
	/// </summary>
	public DamageTargets AimedAtDamageTarget { get { return mTargetDamages; } }

	/// <summary>
	/// Reference to the specific target data that the player is currently pointing at.  NULL if no data.
	/// </summary>
	public DamageTargets.TargetData AimedAtDamageTargetData { get { return mTargetData; } }

	/// <summary>
	/// Normal on the object that the player is currently pointing at.
	/// </summary>
	public Vector3 AimedAtNormal { get; private set; }

	/// <summary>
	/// Set only when ReticuleCast picks a target in cover view; cleared at the start of every
	/// UpdateAiming.
	/// </summary>
	public bool IsReticuleOverTarget { get { return m2DReticuleOverTarget; } }

	private GameObject mTargetObject;
	private DamageTargets mTargetDamages;
	private DamageTargets.TargetData mTargetData;
	private bool m2DReticuleOverTarget = false;

	#region Bonus/Penalty Shooting
	/// <summary>
	/// Summed magnitude of the adjusted aim input while input continues; reset to 0 on any frame
	/// without input.
	/// </summary>
	private float mAimMoveDistance = 0.0f;
	/// <summary>
	/// Time the steady-aim bonus timer started; 0 means no timer is running.
	/// </summary>
	private float mAimBonusStart = 0.0f;
	private Vector3 mAimBonusDirection = new Vector3();
	/// <summary>
	/// Accuracy multiplier passed to Gun.Fire; UpdateAimBonus rebuilds it from 1 with the auto-fire
	/// and damage penalties.
	/// </summary>
	private float mAccuracyMod = 1.0f;
	private float mAutoFirePenaltyStart = 0.0f;
	private float mAimPenaltyStart = 0.0f;
	#endregion
	
	// Fire state
	private bool mIsAimDelayFire = false;
	private bool mIsAltFirePressed = false;

	/// <summary>
	/// Time a fire press was queued because the gun could not fire yet. IsFireButton treats it as a
	/// press for AimQueueTimeout seconds, and a shot that fires sets it back to 0.
	/// </summary>
	private float mQueuedFireTime;

	// Custom snapping data
	private bool mSnapping = false;
	/// <summary>
	/// Snap goals used by UpdateAimDirection_AdjustInput while mSnapping is set and there is no
	/// input.
	/// </summary>
	private Vector3 m2DAimPositionSnap = Vector3.zero;
	private Quaternion mAimRotationSnap = Quaternion.identity;

	// Reticule cast working data
	private Vector3 mReticuleCastCenter;
	/// <summary>
	/// Scratch lists reused by the reticule cast so it doesn't allocate each frame; their contents
	/// are only meaningful during one call.
	/// </summary>
	private List<Vector3> mTestPointList = new List<Vector3>( 8 );
	private List<Vector3> mBoundingPolyResultList = new List<Vector3>();

	// Helpful data for tracking stick input state
	private bool mLastCharacterIsAiming = false;
	/// <summary>
	/// True only on the frame aiming starts, because mLastCharacterIsAiming is written at the very
	/// end of UpdateAiming.
	/// </summary>
	private bool AimActivatingThisFrame
	{
		get { return !mLastCharacterIsAiming && mCharacterAim != null && mCharacterAim.IsAiming; }
	}

	/// <summary>
	/// True within one second of the last touch aim-stick use; a mLastTouchAimTime of 0 means
	/// never.
	/// </summary>
	private bool UsingTouchAim
	{
		get { return mLastTouchAimTime != 0 && ( ( Time.time - mLastTouchAimTime ) < 1.0f ); }
	}
	
	/// <summary>
	/// Snapping needs the config flag or recent touch aiming, and is off for guns whose bullets use
	/// gravity.
	/// </summary>
	private bool SnapToTargetEnabled
	{
		get { return ( AimConfig.AimAssistSnapToTarget || UsingTouchAim ) && !mWeaponSet.SelectedGun.IsBulletUsingGravity(); }
	}

	/// <summary>
	/// Stick vector stamped with Time.time. It is used by both the acceleration history and the
	/// manual-aim ring buffer, where a SnapshotTime of 0 makes an entry age out.
	/// </summary>
	private struct StickInputSnapshot
	{
		public float SnapshotTime;
		public Vector2 InputVec;

		public StickInputSnapshot( float time, Vector2 input )
		{
			SnapshotTime = time;
			InputVec = input;
		}
	}
	
	#region Main Functions / Update Functions
	/// <summary>
	/// Per-frame aiming driver, called through the player states. IsAimButton is computed first
	/// because nearly every later step reads it. The target fields are cleared before
	/// UpdateAimAssist and UpdateAimDirection fill them. The lock position is copied after aiming
	/// so the blend methods see this frame's target. mLastCharacterIsAiming is written last so
	/// AimActivatingThisFrame compares against the previous frame.
	/// </summary>
	protected void UpdateAiming()
	{
		// Update should be called once per frame
		Gun gun = mWeaponSet.SelectedGun;

		UpdateIsAimButton();

		PrepareReticule();

		// Show and hide the aim reticule when in cover mode
		if( mReticuleElement )
		{
			if( IsInCover )
			{
				// In cover the reticule shows while aiming, or always when BlindAim is enabled;
				// outside cover it stays hidden.
				bool newState = Configuration.IsEnabled( Configuration.Features.BlindAim ) || IsAimButton;
				mReticuleElement.gameObject.SetActive( newState );
			}
			else
			{
				mReticuleElement.gameObject.SetActive( false );
			}
		}

		bool isAimButton = IsAimButton;
		// PlayerActionManager may veto the aim action; aiming is then treated as not requested for
		// the rest of this frame.
		if ( isAimButton && !mCharacterAim.AimRequested )
		{
			if ( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Aim ) )
			{
				Analytics.HeatmapEvent( "Aim", mCharacter.transform.position );
			}
			else
			{
				isAimButton = false;
			}
		}

		if( mTouchInput.IsAimStick() )
		{
			mLastTouchAimTime = Time.time;
		}

		//if aim input, update last aim button time
		if ( InputMap.IsButtonDown( InputVirtualButtons.Aim ) || mTouchInput.IsAimStick() )
		{
			// Feeds IsAimDelay: aiming stays active for AimExitDelay seconds after the last aim
			// input.
			mLastAimButtonTime = Time.time;
		}
		//only allow aim to reactivate after aim button released
		else
		{
			// Releasing aim clears the flag that the states set to suppress aim until the button
			// is let go.
			mIsDisableCurrentAim = false;
		}
		
		//only allow fire to reactivate after fire button released
		if ( !( InputMap.IsButtonDown( InputVirtualButtons.Fire ) || mTouchInput.IsAimStickFireDown() ) )
		{
			mIsDisableCurrentFire = false;
		}
		
		// Outside the vestibule, crouch and stand-aim states, dropping aim resets the touch stick
		// and the aim direction, which also makes the next aim pick a fresh initial direction.
		if( !isAimButton && !mCSVestibule.IsActive() && !mCharacter.State<CSCrouch>().IsActive() && !mCharacter.State<CSStandAim>().IsActive() )
		{
			mTouchInput.AimStickReset();
			ResetAimDirection();
		}

		// Update character properties
		mCharacterAim.AimRequested = isAimButton;

		// Must be set before CalculateAimOrigin and the laser setup below read it.
		InSideViewAim = !mCSVestibule.IsActive();
		AimOrigin = CalculateAimOrigin();

		mCharacterAim.LaserAllowed = gun != null;
		if( gun != null )
		{
			// Laser points are cleared every frame and re-added by the trajectory code in the
			// target pickers.
			gun.ClearLaserPoints();
			if( InSideViewAim )
			{
				gun.SetLaserForSideView();
			}
			else
			{
				gun.SetLaserForCoverView();
			}
		}

		// Cleared every frame so a frame without a hit reports no target.
		m2DReticuleOverTarget = false;
		mTargetObject = null;
		mTargetDamages = null;
		mTargetData = null;
		mAssistOnTarget = false;
		UpdateAimAssist();

		UpdateAimDirection();

		// Side-view picking runs after UpdateAimDirection because it uses this frame's
		// mAimDirection.
		if( mCharacterAim.AimAllowed && InSideViewAim )
		{
			PickAimTargetScreenSpace( mAimDirection );
		}

		mAimCameraBlendLockPosition = mCharacterAim.AimTarget;
		UpdateReticule( CameraManager.LiveCamera );
		UpdateFiring();

		mLastCharacterIsAiming = mCharacterAim != null ? mCharacterAim.IsAiming : false;
	}
	
	/// <summary>
	/// In side view, or without the 2D system, aim starts at the shoulder. Otherwise the camera ray
	/// through the reticule is extended 100 units, and the point on it closest to the shoulder is
	/// used, so the shot line follows the reticule's screen ray.
	/// </summary>
	private Vector3 CalculateAimOrigin()
	{
		if( InSideViewAim || !AimConfig.Enable2DAimSystem )
		{
			return mCharacterAim.CurrentShoulderPos;
		}
		else
		{
			// Use the screen space 2d aiming system. Just project
			// from the 2d screen aim position to a fairly far away
			// position and calculate the best point on that line segment
			// as the aim origin. This keeps the aim stable while
			// moving/rotating the character along with target rotations.
			float aimLength = 100.0f;
			Ray raycast = CameraManager.LiveCamera.ViewportPointToRay( m2DAimPosition );
			DMLineSegment lineSegment = new DMLineSegment( raycast.origin, raycast.direction * aimLength ); 

			return DMLineSegment.ClosestPoint( lineSegment, mCharacterAim.CurrentShoulderPos );
		}
	}

	/// <summary>
	/// Aim counts as held while the aim button or the touch aim stick is down, or during the exit
	/// delay, unless aim is disabled until release.
	/// </summary>
	public bool CalculateIsAimButton()
	{
		return ( !mIsDisableCurrentAim ) && ( InputMap.IsButtonDown( InputVirtualButtons.Aim ) || mTouchInput.IsAimStick() || IsAimDelay() );
	}
	
	private void UpdateIsAimButton()
	{
		IsAimButton = CalculateIsAimButton();
	}

	/// <summary>
	/// Requires the character to be aiming and fire not to be disabled. A touch tap during the aim
	/// exit delay latches mIsAimDelayFire, which lets a held touch keep firing in
	/// IsFireButtonNoExtraChecks. A press queued within AimQueueTimeout (0.4 s by default) also
	/// counts, so a press made while the gun was busy still fires.
	/// </summary>
	protected bool IsFireButton()
	{
		if( mWeaponSet != null && mWeaponSet.SelectedGun != null && mCharacterAim.IsAiming && !mIsDisableCurrentFire )
		{
			bool isAimDelayFire = IsAimDelay() && mTouchInput.IsPressed( 0 );
			if( isAimDelayFire )
			{
				mIsAimDelayFire = true;
			}

			bool isQueuedFire = ( mQueuedFireTime + AimQueueTimeout ) >= Time.time;

			return isAimDelayFire || isQueuedFire || IsFireButtonNoExtraChecks();
		}
		
		return false;
	}

	/// <summary>
	/// A press always counts; holding counts only for guns that aren't TriggerOnPressOnly, which is
	/// where automatic fire comes from.
	/// </summary>
	private bool IsFireButtonNoExtraChecks()
	{
		if( mWeaponSet != null && mWeaponSet.SelectedGun != null )
		{
			bool isFirePressed = InputMap.IsButtonPressed( InputVirtualButtons.Fire ) || mTouchInput.IsAimStickFire() || mIsAltFirePressed;
			bool isFireButtonDown = InputMap.IsButtonDown( InputVirtualButtons.Fire ) || mTouchInput.IsAimStickFireDown() || ( mIsAimDelayFire && mTouchInput.IsDown( 0 ) );
			if( isFirePressed || ( isFireButtonDown && !mWeaponSet.SelectedGun.TriggerOnPressOnly ) )
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Reload when the reload button is pressed while InputMap reports aim up; with SwipeMovement,
	/// also when touch 1 is pressed and the touch aim stick isn't in use.
	/// </summary>
	public bool IsReloadPressed()
	{
		if( InputMap.IsButtonPressed( InputVirtualButtons.Reload ) && InputMap.IsButtonUp( InputVirtualButtons.Aim ) )
		{
			return true;
		}
		
		if ( Configuration.IsEnabled( Configuration.Features.SwipeMovement ) )
		{
			if ( mTouchInput.IsPressed( 1 ) && !mTouchInput.IsAimStick() )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The bonus is active once AimBonusTime seconds have passed since the timer started; a start
	/// of 0 never counts.
	/// </summary>
	protected bool IsAimBonus()
	{
		return mAimBonusStart != 0.0f && mAimBonusStart + AimConfig.AimBonusTime <= Time.time;
	}

	/// <summary>
	/// Restarts a running bonus timer from now but never starts a stopped one; called after a shot
	/// and on damage.
	/// </summary>
	protected void ResetAimBonus()
	{
		if( mAimBonusStart != 0.0f )
		{
			mAimBonusStart = Time.time;
			mAimBonusDirection = mAimDirection;
		}
	}

	/// <summary>
	/// UpdateAimBonus ramps accuracy from 0 back to 1 over DamagePenaltyTime after this moment.
	/// </summary>
	protected void StartAimPenalty()
	{
		mAimPenaltyStart = Time.time;
	}

	/// <summary>
	/// Handles three cases. First, a fire request that passes IsFireButton and the Fire action is
	/// fired, or queued if the gun can't fire yet. Second, a raw fire press that IsFireButton
	/// rejected (for example while not aiming or when the character can't fire) stops an empty or
	/// reloading gun, queues the press while aim is held and triggers a TwoStageGun's second stage.
	/// Third, no fire input stops firing.
	/// </summary>
	private void UpdateFiring()
	{
		// only fire if the is the gun and autofiring the gun
		if( mWeaponSet != null && mWeaponSet.SelectedGun != null )
		{
			Gun gun = mWeaponSet.SelectedGun;

			if( mCharacter.CanFire && IsFireButton() )
			{
				if( PlayerActionManager.Perform( this, PlayerActionManager.PlayerAction.Fire ) )
				{
					LevelGoalPlayerAction.ActionStarted( this, LevelGoalPlayerAction.Actions.Fire );
					Analytics.HeatmapEvent( "Fire", mCharacter.transform.position );

					if( mStats != null )
					{
						mStats.AddEvent( StatsEventTypes.ShotFired, 1, base.gameObject );
					}

					// The cover's first solid collider is moved to Ignore Raycast during Fire and
					// restored once firing and shake are done, so the shot's raycasts don't hit
					// the cover the player is shooting from.
					Collider vestibuleCollider = GetCurrentVestibuleCollider();
					int layer = 0;
					if( vestibuleCollider )
					{
						layer = vestibuleCollider.gameObject.layer;
						vestibuleCollider.gameObject.layer = LayerMask.NameToLayer( "Ignore Raycast" );
					}

					float damageMultiplier = 1.0f;
					// Aimed from the muzzle, not from AimOrigin, so the bullet leaves the muzzle
					// toward the picked point.
					Vector3 aimDir = mCharacterAim.AimTarget - gun.LogicalMuzzlePosition;
					bool didFire = gun.CanFire;
					if( didFire )
					{
						mQueuedFireTime = 0;
						gun.IsFiring = true;
						gun.Fire( aimDir.normalized, mAccuracyMod, damageMultiplier, null );
						
						if( mScreenReticule != null )
						{
							mScreenReticule.OffsetReticuleBy( 20 );
						}

						HandleEmptyGunSwitching( gun );
					}
					else
					{
						// A gun that can't fire but has ammo or is reloading queues the press to
						// fire when ready; an empty gun with nothing loading doesn't.
						if( gun.CurrentAmmo > 0 || gun.IsReloading )
						{
							mQueuedFireTime = Time.time;
						}
					}

					if( didFire )
					{
						// Shake type by view: cover, or side view facing right or left by the sign
						// of forward.x.
						if( IsInCover )
						{
							CameraShake.Activate( CameraManager.LiveCameraRig, mWeaponSet.SelectedGun.Definition.ShakeType, 1 );
						}
						else if( mCharacter.transform.forward.x > 0 )
						{
							CameraShake.Activate( CameraManager.LiveCameraRig, mWeaponSet.SelectedGun.Definition.ShakeType2D, 1 );
						}
						else
						{
							CameraShake.Activate( CameraManager.LiveCameraRig, mWeaponSet.SelectedGun.Definition.ShakeType2DLeft, 1 );
						}
					}

					if( vestibuleCollider )
					{
						vestibuleCollider.gameObject.layer = layer;
					}

					// Firing refreshes the aim exit delay so aiming doesn't drop mid-burst.
					mLastAimButtonTime = Time.time;
					ResetAimBonus();
				}
			}
			else if ( IsFireButtonNoExtraChecks() )
			{
				if( gun.CurrentAmmo == 0 || gun.IsReloading )
				{
					gun.IsFiring = false;
				}

				// Queued only while aim is held, so IsFireButton fires it once aiming is up within
				// AimQueueTimeout.
				if( IsAimButton )
				{
					mQueuedFireTime = Time.time;
				}

				// check for TwoStageGuns
				TwoStageGun twoStageGun = gun.GetComponent<TwoStageGun>();
				if( twoStageGun != null && twoStageGun.LastProjectile != null )
				{
					twoStageGun.Fire( Vector3.zero, 0, 0, null );
				}
			}
			else
			{
				gun.IsFiring = false;
			}
		}

		if( !IsAimButton )
		{
			// The aim-delay fire latch lasts only while aim is held.
			mIsAimDelayFire = false;
		}
	}

	/// <summary>
	/// When a shot empties the magazine and no reserve of that ammo type remains, requests a switch
	/// to the first weapon by index that has loaded or reserve ammo. The emptied gun fails that
	/// test, so it isn't reselected. UpdateWeaponSelection performs the switch later.
	/// </summary>
	private void HandleEmptyGunSwitching( Gun currentGun )
	{
		if( currentGun != null && currentGun.CurrentAmmo <= 0 )
		{
			if( mCharacter != null && mCharacter.AmmoStore != null && mCharacter.AmmoStore.GetAmmoCount( currentGun.AmmoType ) <= 0 )
			{
				for( int i = 0; i < mWeaponSet.GetCount(); i++ )
				{
					Gun gun = mWeaponSet.GetWeapon( i ) as Gun;
					if( gun != null )
					{
						if( gun.CurrentAmmo > 0 || mCharacter.AmmoStore.GetAmmoCount( gun.AmmoType ) > 0 )
						{
							ChangeWeaponRequested = true;
							ChangeWeaponRequestedIndex = i;
							break;
						}
					}
				}
			}
		}
	}
	#endregion

	#region Initialization / De-initialization
	/// <summary>
	/// Initialization of the Aiming System When Game Level Finished Loading
	/// </summary>
	private void InitAiming()
	{
		ResetAimDirection();
	}
	
	/// <summary>
	/// De-initialization of the Aiming System When Game Level is being Unloaded
	/// </summary>
	private void DeinitAiming()
	{
		// Drops references so PrepareReticule rebuilds the reticule and its target object next
		// time.
		mReticuleGun = null;
		mReticuleElement = null;
		mScreenReticule = null;
		mReticuleTarget = null;
	}

	/// <summary>
	/// Returns aim to the neutral state. mAimDirection becomes zero rather than forward, so
	/// UpdateAimAssist calls SetInitialAimDirection on the next aim. A zero AimTarget also
	/// suppresses the aim gizmo line.
	/// </summary>
	public void ResetAimDirection()
	{
		mAimRotation = Quaternion.identity;
		mAimDirection = Vector3.zero;

		mInputHorizontalPS3 = 0;
		mInputVerticalPS3 = 0;

		mIsAimAssist = false;
		mAssistOnTarget = false;

		mCharacterAim.AimRequested = false;
		mCharacterAim.AimTarget = Vector3.zero;
		AimedAtNormal = Vector3.zero;
		mIsAimDelayFire = false;

		ClearAcceleration();
	}
	#endregion
	
	#region Aiming Update
	/// <summary>
	/// Helper for applying axis speed curves
	/// </summary>
	/// <param name="input"></param>
	/// <param name="curve"></param>
	/// <returns></returns>
	private float GetModifiedAxis( float input, AnimationCurve curve )
	{
		// Applies the curve to the magnitude and restores the sign, so one 0..1 curve serves both
		// directions: -0.5 evaluates the curve at 0.5 and negates the result. Magnitudes above 1
		// clamp to 1, and since Mathf.Sign(0) is 1, an input of 0 maps to curve(0).
		float unitSign = Mathf.Sign( input );
		input = curve.Evaluate( Mathf.Clamp01( input * unitSign ) ) * unitSign;

		return input;
	}

	/// <summary>
	/// Adds a rate-scaled per-frame step for each axis outside the dead zone. Deflection is doubled
	/// and clamped, so half a stick (0.5) already gives the full rate and 0.3 gives 0.6 of it.
	/// Dividing deltaTime by timeScale keeps aim speed the same in slow motion; a timeScale of 0
	/// returns zero and discards the incoming input. Horizontal input is ignored in side view.
	/// </summary>
	private Vector3 GetCombinedAxis( Vector3 input, float horizontal, float vertical, float rate, float deadZone )
	{
		float timeScale = Time.timeScale;
		if ( timeScale == 0 )
		{
			return Vector3.zero;
		}

		if( !InSideViewAim )
		{
			if( Mathf.Abs( horizontal ) > deadZone )
			{
				float delta = Time.deltaTime / timeScale * Mathf.Clamp( horizontal * 2.0f, -1.0f, 1.0f ) * rate;
				input.x = InputMap.CombineAxis( input.x, delta );
			}
		}

		if( Mathf.Abs( vertical ) > deadZone )
		{
			float delta = Time.deltaTime / timeScale * Mathf.Clamp( vertical * 2.0f, -1.0f, 1.0f ) * rate;
			input.y = InputMap.CombineAxis( input.y, delta );
		}

		return input;
	}

	/// <summary>
	/// Remaps a signed value through the curve by its magnitude. Values beyond the last key's time
	/// pass through unchanged rather than flattening at the curve's end.
	/// </summary>
	private static float AdjustFloat( AnimationCurve curve, float value )
	{
		float absValue = Mathf.Abs( value );
		if( absValue > curve.keys[curve.keys.Length - 1].time )
		{
			return value;
		}

		float curveValue = curve.Evaluate( absValue );
		return curveValue * Mathf.Sign( value );
	}

    /// <summary>
    /// Fills this frame's aim delta. The touch aim stick wins when enabled; otherwise keyboard and
    /// gamepad are combined. isInput reports whether any delta resulted.
    /// </summary>
    private void UpdateAimDirection_GetInput( ref Vector3 input, ref bool isInput )
    {
        if( Configuration.IsEnabled( Configuration.Features.AimStick ) && mTouchInput.IsAimStick() )
        {
            isInput = true;

			if( !InSideViewAim )
			{
				// The touch delta is divided by AimTouchRate (100 by default), so a 50-unit drag
				// becomes 0.5.
				input.x = mTouchInput.AimStickDeltaFrame.x / CurrentAimAdjustSettings.AimTouchRate;
			}
            input.y = mTouchInput.AimStickDeltaFrame.y / CurrentAimAdjustSettings.AimTouchRate;

            // Turns the per-frame delta into a speed, remaps it with the velocity curve and turns
            // it back, so the curve shapes response by how fast the finger moves. A deltaTime of 0
            // skips this to avoid dividing by zero.
            if( CurrentAimAdjustSettings.TouchVelocityCurve != null && Time.deltaTime > 0 )
            {
                AnimationCurve curve = CurrentAimAdjustSettings.TouchVelocityCurve;
                float deltaTime = Time.deltaTime;
                Vector3 speed = input / deltaTime;
                input.x = AdjustFloat( curve, speed.x ) * deltaTime;
                input.y = AdjustFloat( curve, speed.y ) * deltaTime;
            }
        }
        else
        {
            float keyboardY = GetModifiedAxis( InputMap.GetAxisByType<InputMapKeyboard>( InputVirtualAxis.VerticalAim ), CurrentAimAdjustSettings.AimKeyboardCurve );
			float keyboardX = GetModifiedAxis( InputMap.GetAxisByType<InputMapKeyboard>( InputVirtualAxis.HorizontalAim ), CurrentAimAdjustSettings.AimKeyboardCurve );
            float keyboardRate = CurrentAimAdjustSettings.AimKeyboardRate;
            
            // Per-frame blend weights: moving toward a larger deflection uses the damping time,
            // and settling back uses the gravity time. At 60 fps with the defaults (0.25 s and 0.1
            // s), t is about 0.067 rising and 0.167 falling, so release settles faster than a
            // push. A time of 0 gives t = 1, meaning no smoothing.
            float timeScale = CurrentAimAdjustSettings.AimPS3DampingTime == 0 ? 1.0f : Mathf.Clamp01( Time.deltaTime / CurrentAimAdjustSettings.AimPS3DampingTime );
            float gravityRate = CurrentAimAdjustSettings.AimPS3GravityTime == 0 ? 1.0f : Mathf.Clamp01( Time.deltaTime / CurrentAimAdjustSettings.AimPS3GravityTime );
            
			float nextVertical = InputMap.GetAxisByType<InputMapPS3>( InputVirtualAxis.VerticalAim );
            float t = Mathf.Abs( nextVertical ) > Mathf.Abs( mInputVerticalPS3 ) ? timeScale : gravityRate;
            mInputVerticalPS3 = ( 1.0f - t ) * mInputVerticalPS3 + t * nextVertical;

			float nextHorizontal = InputMap.GetAxisByType<InputMapPS3>( InputVirtualAxis.HorizontalAim );
            t = Mathf.Abs( nextHorizontal ) > Mathf.Abs( mInputHorizontalPS3 ) ? timeScale : gravityRate;
            mInputHorizontalPS3 = ( 1.0f - t ) * mInputHorizontalPS3 + t * nextHorizontal;

            // The curve is applied to the stick magnitude and the angle is kept, so diagonals
            // respond like straight pushes instead of each axis being curved separately.
            float inputAngle = Mathf.Atan2( mInputVerticalPS3, mInputHorizontalPS3 );
            float inputMagnitude = Mathf.Sqrt( mInputVerticalPS3 * mInputVerticalPS3 + mInputHorizontalPS3 * mInputHorizontalPS3 );

            float adjustedMagnitude = GetModifiedAxis( inputMagnitude, CurrentAimAdjustSettings.AimPS3Curve );

            float ps3Y = Mathf.Sin( inputAngle ) * adjustedMagnitude;
            float ps3X = Mathf.Cos( inputAngle ) * adjustedMagnitude;
            float ps3Sqr = ps3X * ps3X + ps3Y * ps3Y;
            // Radial dead zone, compared in squared form.
            bool isInputPS3 = ps3Sqr > CurrentAimAdjustSettings.AimPS3DeadZone * CurrentAimAdjustSettings.AimPS3DeadZone;

            Vector2 newInput = new Vector2( ps3X, ps3Y );
            if( InSideViewAim )
            {
                newInput.x = 0;
            }

            // test to see if we need to clear our acceleration
            // if so, clear the acceleration state
            // if not, update the acceleration state
            if( isInputPS3 && !ShouldResetAcceleration( newInput ) &&
                ( Mathf.Abs( newInput.x ) >= CurrentAimAdjustSettings.AimPS3AccelerationThreshold 
                || Mathf.Abs( newInput.y ) >= CurrentAimAdjustSettings.AimPS3AccelerationThreshold ) )
            {
                // Acceleration builds only while the stick is outside the dead zone, hasn't swung
                // past the clear angle within the clear time, and one axis is at least the
                // threshold (0.9 by default). Any other frame clears it, so the rate drops back at
                // once.
                mTimeAboveAccelerationThreshold += Time.deltaTime;
            }
            else
            {
                ClearAcceleration();
            }

            // Recorded after the reset test, so ShouldResetAcceleration compares the new input
            // only against earlier frames.
            RecordAccelerationInput( newInput );

            // The default curve runs from 1 at 0 s to 1.5 at 1 s, so a stick held hard for a
            // second turns 50% faster.
            float adjustedRate = CurrentAimAdjustSettings.AimPS3AccelerationCurve.Evaluate(mTimeAboveAccelerationThreshold);
            float ps3Rate = CurrentAimAdjustSettings.AimPS3Rate * adjustedRate;

            // Keyboard and gamepad steps are added into the same vector, so both devices can steer
            // in one frame.
            input = GetCombinedAxis( input, keyboardX, keyboardY, keyboardRate, CurrentAimAdjustSettings.AimKeyboardDeadZone );
            input = GetCombinedAxis( input, ps3X, ps3Y, ps3Rate, CurrentAimAdjustSettings.AimPS3DeadZone );


            isInput = input != Vector3.zero;
        }
    }

    /// <summary>
    /// Input x is scaled by height/width so a unit of input moves the same screen distance on both
    /// axes (0.5625 on a 1920x1080 screen), then by the friction factor. Any input cancels
    /// snapping. With no input and snapping set, the aim moves toward the snap goal at
    /// AimAssistSnapSpeed.
    /// </summary>
    private void UpdateAimDirection_AdjustInput( bool isInput, ref Vector3 input )
    {
        //  Adjust for monitor aspect ratio so aiming speed is consistent when using a keyboard, mouse, or analog stick.
        if( isInput )
        {
            float monitorAspect = (float)Screen.height / (float)Screen.width;
            input.x *= monitorAspect;
            mAimMoveDistance += input.magnitude;

            //  Friction Factor
            input = mCurrentFrictionValue * input;
            mSnapping = false;
        }
        else
        {
            mAimMoveDistance = 0.0f;
            if( mSnapping )
            {
                float snapSpeed = AimConfig.AimAssistSnapSpeed;
                if( AimConfig.Enable2DAimSystem && !InSideViewAim )
                {
                    // In cover view the snap step is a viewport delta handed on as input; in side
                    // view the rotation is slerped directly.
                    input = ( m2DAimPositionSnap - m2DAimPosition ).normalized * snapSpeed * Time.smoothDeltaTime;
                }
                else
                {
                    mAimRotation = Quaternion.Slerp( mAimRotation, mAimRotationSnap, snapSpeed * Time.smoothDeltaTime );
                }
            }
        }
    }

    /// <summary>
    /// Steers in side view in one of two ways. Manual (directional) aiming, when the setting or
    /// feature is on, points the gun at the stick's angle averaged over recent stick history.
    /// Otherwise the input rotates mAimRotation incrementally. Both paths limit pitch with
    /// AimMaxRotationUp/Down and rebuild mAimDirection from the character's rotation.
    /// </summary>
    private void UpdateAimDirection_SideView( Vector3 input )
    {
        bool shouldCalculateRotation = true;
        //if we are side view, check if can use manual aiming
        if (GameStateManager.settingsStateModel.DirectionalAiming || Configuration.IsEnabled(Configuration.Features.ManualStickAiming))
        {
            //determine stick angle and persist
            float keyboardVertical = GetModifiedAxis( InputMap.GetAxisByType<InputMapKeyboard>( InputVirtualAxis.VerticalAim ), CurrentAimAdjustSettings.AimKeyboardCurve );
            float keyboardHorizontal = GetModifiedAxis( InputMap.GetAxisByType<InputMapKeyboard>( InputVirtualAxis.HorizontalAim ), CurrentAimAdjustSettings.AimKeyboardCurve );
            Vector3 stickInput = new Vector3( InputMap.CombineAxis( keyboardHorizontal, mInputHorizontalPS3 ), InputMap.CombineAxis( keyboardVertical, mInputVerticalPS3 ), 0 );

			// Only the sign of forward.x decides facing.
			Vector3 facingDir = mCharacter.transform.forward.x > 0 ? Vector3.right : Vector3.left;
			bool facingChanges = facingDir != mLastManualAimFacingDir;

			if( facingChanges )
			{
				for( int i = 0; i < mManualAimAngleHistory.Length; ++i )
				{
					mManualAimAngleHistory[i].SnapshotTime = 0;
				}

				mLastManualAimFacingDir = facingDir;
			}

            // Manual aiming needs a strong push (squared magnitude above 0.7) and starts only with
            // a clear horizontal component (|x| > 0.4); once started, it continues while the push
            // stays strong.
            if (stickInput.sqrMagnitude > ManualAimThreshold)
            {
				if( !mIsManualAiming && Mathf.Abs( stickInput.x ) > 0.4f )
				{
					mIsManualAiming = true;
				}

				if( mIsManualAiming )
				{
					float newAngle = DMVector3.PlanarAngle( facingDir, stickInput, DMVector3.BackPlane );
					float angleDelta = Mathf.Abs( mLastManualAimAngle - newAngle );
					// The factor falls quickly as the stick angle changes. A 5 degree jump gives
					// (1 - 5/10)^4 = 0.0625, which shrinks the averaging window from 0.3 s to
					// under 0.02 s, so flicks respond at once while a steady stick is smoothed
					// over the full window. Jumps of 10 degrees or more give 0.
					mManualAimSmoothingFactor = 1.0f - Mathf.Clamp01( angleDelta / ManualAimMaxSmoothedAngle );
					mManualAimSmoothingFactor = Mathf.Pow( mManualAimSmoothingFactor, ManualAimSmoothFactorExponent );

					mLastManualAimAngle = newAngle;

					// The index wraps, so the oldest slot is overwritten.
					mManualAimAngleHistoryIndex = ( mManualAimAngleHistoryIndex + 1 ) % mManualAimAngleHistory.Length;
					mManualAimAngleHistory[mManualAimAngleHistoryIndex].InputVec = stickInput;
					mManualAimAngleHistory[mManualAimAngleHistoryIndex].SnapshotTime = Time.time;

					shouldCalculateRotation = false;
				}
            }
            else
            {
				mIsManualAiming = false;
            }

            //Allow Gamepad to do fixedaim and keyboard to do manual.
            if ( Mathf.Abs (keyboardVertical) <= .01f && Configuration.Instance.InitialState.GameplayPlatform != Configuration.GameplayPlatforms.Mobile)
			{
                shouldCalculateRotation = false;
			}
            
            if ( !shouldCalculateRotation )
            {
				Vector2 aimVec = Vector2.zero;
				int snapshotsIncluded = 0;
				float maxHistoryTime = ManualAimSmoothingTime * mManualAimSmoothingFactor;
				// Averages vectors younger than the window and zeroes the time of stale ones, so
				// later frames skip them too.
				for( int i = 0; i < mManualAimAngleHistory.Length; ++i )
				{
					float deltaTime = Time.time - mManualAimAngleHistory[i].SnapshotTime;
					if( deltaTime <= maxHistoryTime )
					{
						aimVec += mManualAimAngleHistory[i].InputVec;
						snapshotsIncluded++;
					}
					else
					{
						mManualAimAngleHistory[i].SnapshotTime = 0;
					}
				}

				if( snapshotsIncluded > 0 )
				{
					Vector2 aimCentroid = aimVec / snapshotsIncluded;
					float avgAimAngle = DMVector3.PlanarAngle( facingDir, (Vector3)aimCentroid, DMVector3.BackPlane );
					// Signed by facing, so a left-facing character mirrors the angle before the
					// clamp and the rotation about right.
					avgAimAngle *= Mathf.Sign( facingDir.x );

					// Limits pitch to -AimMaxRotationUp..-AimMaxRotationDown, which is -80..70
					// degrees with the defaults; a negative rotation about right aims up.
					avgAimAngle = Mathf.Clamp( avgAimAngle, -AimConfig.AimMaxRotationUp, -AimConfig.AimMaxRotationDown );
					Vector3 rotationAxis = Vector3.right;

					mAimRotation = Quaternion.AngleAxis( avgAimAngle, rotationAxis );
					Quaternion direction = transform.rotation * mAimRotation;
					mAimDirection = direction * Vector3.forward;
				}
            }
        }

        if( shouldCalculateRotation )
        {
            // Incremental path: each unit of input pitches by AimMaxRotationUp degrees (y) and
            // yaws by AimMaxRotation degrees (x), applied on top of the current rotation.
            Quaternion aimMove = Quaternion.AngleAxis( AimConfig.AimMaxRotationUp * input.y, Vector3.left ) * Quaternion.AngleAxis( AimConfig.AimMaxRotation * input.x, Vector3.up );
            mAimRotation = aimMove * mAimRotation;
            // An Euler x above 180 means pitched up, and 360 - rot gives the up angle (350 becomes
            // 10). Otherwise -rot is compared with AimMaxRotationDown (-70): Euler 75 gives -75
            // and is clamped. At a limit the rotation is rebuilt from pitch alone, so any yaw is
            // dropped.
            float rot = mAimRotation.eulerAngles.x;
            if( rot > 180 )
            {
                rot = 360 - rot;
                if( rot > AimConfig.AimMaxRotationUp )
                {
                    mAimRotation = Quaternion.AngleAxis( -AimConfig.AimMaxRotationUp, Vector3.right );
                }
            }
            else
            {
                rot = -rot;
                if( rot < AimConfig.AimMaxRotationDown )
                {
                    mAimRotation = Quaternion.AngleAxis( -AimConfig.AimMaxRotationDown, Vector3.right );
                }
            }

            Quaternion direction = transform.rotation * mAimRotation;
            mAimDirection = direction * Vector3.forward;
        }
    }

    /// <summary>
    /// Cover-view aiming. Moves the viewport reticule, clamps it and projects it to a world ray
    /// from the aim camera. AimTarget then comes from one of three methods: a gravity trajectory
    /// for grenade-like guns, ReticuleCast while aim is held, or a collider raycast. Also sets
    /// mReticuleCastDistance for the next frame and mAimDirection from AimOrigin to the target.
    /// </summary>
    private void UpdateAimDirection_CoverView( Vector3 input )
    {
        m2DAimPosition += input;
        // Optional clamp box defined in the character's local space at Aim2DClampDistance ahead;
        // it is projected to viewport each frame so it follows the character.
        if( AimConfig.EnableAim2DClamp )
        {
            Vector3 screenClampLeft = new Vector3( AimConfig.Aim2DClampLeft, AimConfig.Aim2DClampBottom, AimConfig.Aim2DClampDistance );
            Vector3 screenClampRight = new Vector3( AimConfig.Aim2DClampRight, AimConfig.Aim2DClampTop, AimConfig.Aim2DClampDistance );
            screenClampLeft = transform.TransformPoint( screenClampLeft );
            screenClampRight = transform.TransformPoint( screenClampRight );
            screenClampLeft = CameraProperties.WorldToViewportPoint( RootAimCamera, screenClampLeft, RootAimCamera_Projection );
            screenClampRight = CameraProperties.WorldToViewportPoint( RootAimCamera, screenClampRight, RootAimCamera_Projection );

            m2DAimPosition.x = Mathf.Clamp( m2DAimPosition.x, screenClampLeft.x, screenClampRight.x );
            m2DAimPosition.y = Mathf.Clamp( m2DAimPosition.y, screenClampLeft.y, screenClampRight.y );
        }

		// Inside a vestibule, the clamp for the side being faced applies.
		if( mCSVestibule.IsActive() )
		{
			Vestibule v = mCSVestibule.VestibuleObject;
			AimClamp clamp = mCSVestibule.CurrentFacing == Vestibule.Side.Left ? v.FaceLeftAimClamp : v.FaceRightAimClamp;
			m2DAimPosition = clamp.Clamp( m2DAimPosition );
		}

        // Keeps the reticule centre at least one cast radius from each viewport edge; a radius of
        // 0.0295 allows 0.0295..0.9705.
        float rcRadius = GetReticuleCastRadius( mReticuleCastDistance );
        m2DAimPosition.x = Mathf.Clamp( m2DAimPosition.x, rcRadius, 1 - rcRadius );
        m2DAimPosition.y = Mathf.Clamp( m2DAimPosition.y, rcRadius, 1 - rcRadius );
        // z is set to the near plane for the unprojection and reset to 0 right after.
        m2DAimPosition.z = RootAimCamera_Near;

        Vector3 worldTarget = CameraProperties.ViewportToWorldPoint( RootAimCamera, m2DAimPosition, RootAimCamera_ProjectionInverse, RootAimCamera_Near );
        Vector3 fromCam = RootAimCamera.transform.position;

        //converting back to viewport depth instead of z depth as input.z is only used for that and aiming from the screen point towards the target
        Ray target = new Ray( worldTarget, ( worldTarget - fromCam ).normalized );
        m2DAimPosition.z = 0;

        Gun gun = mWeaponSet.SelectedGun;
        // 50 units is the fallback range when no gun is selected.
        float gunRange = gun != null ? gun.MaxRange : 50;

        // No gun is treated like a gravity gun, so the final branch below always has a gun.
        bool gunIsGrenade = gun == null || gun.IsBulletUsingGravity();
        mAimIgnoreObjects.Clear();
        GetDefaultIgnoreObjects( mAimIgnoreObjects );
        AimedAtNormal = -target.direction;

        Vector3 hitPoint;
        bool canHit;
        if( gunIsGrenade )
        {
            // Base target 15 units along the ray. The trajectory loop below adds laser points and
            // sets target fields but leaves AimTarget here.
            mCharacterAim.AimTarget = target.origin + target.direction * 15.0f;
            if( gun != null )
            {
                Vector3 origin = gun.LogicalMuzzlePosition;

                if( gun.IsBulletUsingGravity() )
                {
                    // Ten samples 0.1 s apart cover 0 to 0.9 s of flight; each segment is raycast,
                    // and the first hit ends the arc.
                    int numPoints = 10;
                    float timeStep = 0.1f;

                    Vector3 lastPoint = origin;
                    Vector3 predictTarget = mCharacterAim.AimTarget - gun.LogicalMuzzlePosition;
                    predictTarget = gun.GetFireDirection( predictTarget ).normalized;
                    for( int i = 0; i < numPoints; i++ )
                    {
                        Vector3 nextPoint = gun.CalculateBulletPositionAtTime( origin, predictTarget, i * timeStep );
                        Vector3 lastToNext = nextPoint - lastPoint;
                        Vector3 lastToNextDir = lastToNext.normalized;
                        PlayerController.AimRaycastHit aimCastResult;
                        bool hitSomething = AimRaycast( gameObject, lastPoint, lastToNextDir, lastToNext.magnitude, mAimIgnoreObjects, mCharacter.CurrentProjectileIgnoreBounds, out aimCastResult );
                        if( hitSomething )
                        {
                            gun.AddLaserPoint( aimCastResult.HitPoint );
                            mAssistOnTarget = !( aimCastResult.HitTarget == null );
                            mTargetObject = aimCastResult.HitObject;
                            break;
                        }

                        gun.AddLaserPoint( nextPoint );
                        lastPoint = nextPoint;
                    }
                }
            }
        }
        else if( IsAimButton && ReticuleCast( target, out mTargetDamages, out mTargetData, out hitPoint, out canHit ) )
        {
            // The target is placed on the camera ray at the hit distance, so the aim stays on the
            // reticule's ray even when the hit point lies off-centre within the cast circle.
            mTargetObject = mTargetDamages.gameObject;
            mCharacterAim.AimTarget = target.origin + target.direction * Vector3.Distance( target.origin, hitPoint );
            mAssistOnTarget = canHit;
            m2DReticuleOverTarget = true;
        }
        else
        {
            PlayerController.AimRaycastHit aimCastResult = new PlayerController.AimRaycastHit();
            // Fallback hit test against colliders only, out to the gun's range.
            bool hitSomething = AimRaycastPhysics( gameObject, target.origin, target.direction.normalized, gunRange, mAimIgnoreObjects, mCharacter.CurrentProjectileIgnoreBounds, aimCastResult );
            if( hitSomething )
            {
                mCharacterAim.AimTarget = aimCastResult.HitPoint;
                AimedAtNormal = aimCastResult.HitNormal;
                mTargetObject = aimCastResult.HitObject;
                mTargetDamages = aimCastResult.HitComponent as DamageTargets;
            }
            else
            {
                mCharacterAim.AimTarget = target.origin + target.direction.normalized * gun.MaxRange;
            }
        }

        // Next frame's reticule cast radius is based on this distance.
        mReticuleCastDistance = ( mCharacterAim.AimTarget - target.origin ).magnitude;
        // Moves the object the screen reticule tracks.
        if( mReticuleTarget != null )
        {
            mReticuleTarget.transform.position = mCharacterAim.AimTarget;
            mReticuleTarget.transform.rotation = Quaternion.LookRotation( mCharacterAim.AimTarget - mReticuleGun.transform.position );
        }

        Vector3 aimTargetToAimOrigin = mCharacterAim.AimTarget - AimOrigin;
        mAimDirection = aimTargetToAimOrigin.normalized;
    }

    /// <summary>
    /// Runs only while aiming (or with BlindAim) and while aim is allowed; otherwise gamepad
    /// acceleration is dropped. Y inversion comes after friction and snapping, so snap steps are
    /// inverted too.
    /// </summary>
    private void UpdateAimDirection()
    {
        bool shouldSetDirection = ( Configuration.IsEnabled( Configuration.Features.BlindAim ) || IsAimButton ) && mCharacterAim.AimAllowed;

        if( shouldSetDirection )
        {
            Vector3 input = Vector3.zero;
            bool isInput = false;
            UpdateAimDirection_GetInput( ref input, ref isInput );
            UpdateAimDirection_AdjustInput( isInput, ref input );

            if( GameStateManager.settingsStateModel.InvertYAxis )
            {
                input.y = -input.y;
            }

            if( InSideViewAim || !AimConfig.Enable2DAimSystem )
            {
                UpdateAimDirection_SideView( input );
            }
            else
            {
                UpdateAimDirection_CoverView( input );
            }
        }
        else
        {
            ClearAcceleration();
        }
    }

    /// <summary>
    /// Examines the aim input history to see if any of the prior inputs are
    /// an angle greater than our max clearance angle to the newInput.
    /// </summary>
    /// <param name="newInput"></param>
    /// <returns></returns>
    private bool ShouldResetAcceleration( Vector2 newInput )
    {
        // 0.001 squared, for comparing squared magnitudes.
        const float epsilon = 0.001f * 0.001f;
        // A near-zero input never counts as a swing; in that case the caller's dead-zone check
        // clears acceleration instead.
        if( newInput.sqrMagnitude < epsilon )
        {
            return false;
        }

        // Only snapshots within AimPS3AccelerationClearTime (0.2 s by default) count. A stick held
        // right and then pushed left within that time differs by 180 degrees, past the 60 degree
        // default, so acceleration resets.
        float pastTime = Time.time - CurrentAimAdjustSettings.AimPS3AccelerationClearTime;
        for( int i = 0; i < mAccelerationInputHistory.Count; ++i )
        {
            StickInputSnapshot input = mAccelerationInputHistory[i];
            if( input.SnapshotTime < pastTime )
            {
                continue;
            }

            if( input.InputVec.sqrMagnitude < epsilon )
            {
                // consider this a dead zone
                continue;
            }

            float degreesFromNew = Mathf.Abs( Vector2.Angle( newInput, input.InputVec ) );
            if( degreesFromNew > CurrentAimAdjustSettings.AimPS3AccelerationClearAngle )
            {
                return true;
            }
        }

        return false;
    }

    private void RecordAccelerationInput( Vector2 input )
    {
        mAccelerationInputHistory.Add( new StickInputSnapshot( Time.time, input ) );

        // remove older acceleration input data
        float pastTime = Time.time - CurrentAimAdjustSettings.AimPS3AccelerationClearTime;
        // Walks backwards so RemoveAt doesn't shift entries not yet visited.
        for( int i = mAccelerationInputHistory.Count - 1; i >= 0; --i )
        {
            if( mAccelerationInputHistory[i].SnapshotTime < pastTime )
            {
                mAccelerationInputHistory.RemoveAt( i );
            }
        }
    }

    private void ClearAcceleration()
    {
        mTimeAboveAccelerationThreshold = 0;
        mAccelerationInputHistory.Clear();
    }

    /// <summary>
    /// Filters DamageTargets.AllDamageTargets to enabled, active targets other than the player that
    /// are within 60 units of AimOrigin, not behind the aim direction, and no more than 0.2 outside
    /// the viewport, keeping them sorted nearest first by insertion. When mAimDirection is zero the
    /// dot product is 0, so the behind test passes every target.
    /// </summary>
    private void UpdateRelevantDamageTargets()
    {
        if( mLastRelevantDamageTargetsUpdateTime < Time.time )
        {
            mRelevantDamageTargets.Clear();
            mLastRelevantDamageTargetsUpdateTime = Time.time;

            float maxRange = 60 * 60; // squared range
            GameObject cameraObject = RootAimCamera;
            if( cameraObject != null && DamageTargets.AllDamageTargets != null )
            {
                for( int i = 0; i < DamageTargets.AllDamageTargets.Count; ++i )
                {
                    DamageTargets damageTarget = DamageTargets.AllDamageTargets[i];
                    if( damageTarget == null || !damageTarget.enabled || !damageTarget.gameObject.activeInHierarchy || damageTarget.gameObject == gameObject )
                    {
                        continue;
                    }

                    // Discard if its too far away to matter.
                    Vector3 cameraToTarget = damageTarget.transform.position - AimOrigin; ;
                    if( cameraToTarget.sqrMagnitude > maxRange )
                    {
                        continue;
                    }
                    
                    if( Vector3.Dot( cameraToTarget, mAimDirection ) < 0.0f )
                    {
                        // target is behind the camera
                        continue;
                    }

                    // Discard if its not on or reasonably near the screen.
                    const float maxOffScreenPadding = 0.2f;
                    Vector3 viewportPoint = CameraProperties.WorldToViewportPoint( cameraObject, damageTarget.transform.position, RootAimCamera_Projection );
                    if( viewportPoint.x < -maxOffScreenPadding || viewportPoint.x > 1.0f + maxOffScreenPadding ||
                        viewportPoint.y < -maxOffScreenPadding || viewportPoint.y > 1.0f + maxOffScreenPadding )
                    {
                        continue;
                    }

                    // Inserted before the first farther entry; an equal distance goes after
                    // existing entries.
                    float targetDist = cameraToTarget.sqrMagnitude;
                    bool targetInserted = false;
                    for( int j = 0; j < mRelevantDamageTargets.Count; ++j )
                    {
                        float lastTargetDist = ( mRelevantDamageTargets[j].transform.position - AimOrigin ).sqrMagnitude;
                        if( targetDist < lastTargetDist )
                        {
                            mRelevantDamageTargets.Insert( j, damageTarget );
                            targetInserted = true;
                            break;
                        }
                    }

                    if( !targetInserted )
                    {
                        mRelevantDamageTargets.Add( damageTarget );
                    }
                }
            }
        }
    }

    /// <summary>
    /// In 2D mode, aims at the average snap point of nearby character targets. With one such target
    /// or none, a point 15 units ahead of the shoulder is added to the average: one target puts the
    /// reticule halfway between it and straight ahead, and none puts it straight ahead.
    /// </summary>
    private void SetInitialAimDirection()
    {
        // In side view just match the player direction.
        // In 2D screen aim mode aim at the character's hit transforms on the screen
        mAimDirection = transform.forward;

        if( AimConfig.Enable2DAimSystem )
        {
            UpdateRelevantDamageTargets();

            Vector3 averageWorldTarget = Vector3.zero;
            int targetCount = 0;
            for( int i = 0; i < mRelevantDamageTargets.Count; ++i )
            {
                DamageTargets dt = mRelevantDamageTargets[i];
                if( dt.OwnerCharacter != null )
                {
                    ++targetCount;
                    averageWorldTarget += mRelevantDamageTargets[i].PrimarySnapTransform.position;
                }
            }

            if( targetCount <= 1 )
            {
                averageWorldTarget += ( mCharacterAim.CurrentShoulderPos + mAimDirection * 15.0f );
                ++targetCount;
            }

            Vector3 center = ( 1.0f / (float)targetCount ) * averageWorldTarget;
            m2DAimPosition = CameraProperties.WorldToViewportPoint( RootAimCamera, center );
        }
    }

    /// <summary>
    /// Resets friction every frame. When aiming is possible, it picks the initial direction on the
    /// first assisted frame after a reset and computes friction only while aim is held.
    /// </summary>
    private void UpdateAimAssist()
    {
		mCurrentFrictionValue = 1.0f;
		mFrictionTargets.Clear();
		bool shouldSetDirection = ( Configuration.IsEnabled( Configuration.Features.BlindAim ) || IsAimButton ) && mWeaponSet.SelectedGun != null && mCharacterAim != null && mCharacterAim.AimAllowed;

		if( shouldSetDirection )
		{
			if( !mIsAimAssist && mAimDirection == Vector3.zero )
			{
				SetInitialAimDirection();
			}

			if( IsAimButton )
			{
				UpdateFriction();
			}
			mIsAimAssist = true;
		}
		else
		{
			mIsAimAssist = false;
		}
    }

	/// <summary>
	/// Takes the smallest friction over all relevant targets, so the strongest slowdown wins.
	/// </summary>
	private void UpdateFriction()
	{
		UpdateRelevantDamageTargets();

		GameObject aimCameraObject = RootAimCamera;
		Matrix4x4 aimCameraProjection = RootAimCamera_Projection;
		for( int i = 0; i < mRelevantDamageTargets.Count; ++i )
		{
			DamageTargets target = mRelevantDamageTargets[i];
			if( target != null )
			{
				float worldDist = Vector3.Distance( target.transform.position, transform.position );
				mCurrentFrictionValue = Mathf.Min( mCurrentFrictionValue, CalculateFrictionForTarget( target.OwnerCharacterController, worldDist, aimCameraObject, aimCameraProjection ) );
			}
		}
	}

    /// <summary>
    /// Builds a viewport box around the target's CharacterController: top and bottom at its centre
    /// plus and minus half the scaled height, widened in proportion to the radius. Height 2, radius
    /// 0.5, scales 1 and a top-to-bottom distance of 0.2 give deltaX = 0.5 x 0.2 / 2 = 0.05, a box
    /// 0.1 wide. A reticule inside the box returns AimAssistFrictionByDistance at the world
    /// distance; otherwise the result is 1.
    /// </summary>
    private float CalculateFrictionForTarget( CharacterController targetCC, float worldDist, GameObject cameraObj, Matrix4x4 cameraProjection )
    {
        if( targetCC != null )
        {
            float boxScale = AimConfig.AimAssistFrictionBoxScaleByDistance.Evaluate( worldDist );
            float boxScaleHeight = boxScale;
            // The height scale is optional; a missing or empty curve reuses the width scale.
            if( AimConfig.AimAssistFrictionBoxScaleHeightByDistance != null && AimConfig.AimAssistFrictionBoxScaleHeightByDistance.length > 0 )
            {
                boxScaleHeight = AimConfig.AimAssistFrictionBoxScaleHeightByDistance.Evaluate( worldDist );
            }

            Vector3 topc = CameraProperties.WorldToViewportPoint( cameraObj, targetCC.transform.position + targetCC.center + boxScaleHeight * 0.5f * Vector3.up * targetCC.height, cameraProjection );
            Vector3 botc = CameraProperties.WorldToViewportPoint( cameraObj, targetCC.transform.position + targetCC.center - boxScaleHeight * 0.5f * Vector3.up * targetCC.height, cameraProjection );

            float distPixel = Vector3.Distance( topc, botc );
            float radiusScale = boxScale / boxScaleHeight;
            float deltaX = radiusScale * targetCC.radius * distPixel / targetCC.height;

            Vector3 bl = botc - new Vector3( deltaX, 0, 0 );
            Vector3 tr = topc + new Vector3( deltaX, 0, 0 );

            Vector3 aimPos = m2DAimPosition;
            bool isTarget = aimPos.x > bl.x && aimPos.y > bl.y && aimPos.x < tr.x && aimPos.y < tr.y;

            FrictionTarget frictionTarget = new FrictionTarget();
            frictionTarget.screenBounds = new Rect( bl.x, bl.y, tr.x - bl.x, tr.y - bl.y );
            frictionTarget.targeted = isTarget;
            mFrictionTargets.Add( frictionTarget );

            if( isTarget )
            {
                return AimConfig.AimAssistFrictionByDistance.Evaluate( worldDist );
            }
        }
        return 1;
    }

    /// <summary>
    /// Screen box and whether the reticule was inside it, kept for the gizmo view.
    /// </summary>
    private class FrictionTarget
	{
		public Rect screenBounds;
		public bool targeted;
	}
	#endregion

	#region Platform Specific Aim Handlers
	/// <summary>
	/// Creates the reticule target object once, and rebuilds the reticule UI whenever the selected
	/// gun changes, showing that gun's reticule prefab if it has one.
	/// </summary>
	private void PrepareReticule()
	{
		if( mReticuleTarget == null )
		{
			mReticuleTarget = new GameObject( "Reticule Target" );
		}


		if( mScreenReticule == null || mWeaponSet.SelectedGun != mReticuleGun )
		{
			mReticuleGun = mWeaponSet.SelectedGun;
			if( mReticuleElement )
			{
				SingletonMonoBehaviour<DMUIManager>.instance.Hide( mReticuleElement );
				mReticuleElement = null;
			}
			mScreenReticule = null;
			if( mWeaponSet.SelectedGun && mWeaponSet.SelectedGun.Definition.ReticulePrefabTemplate )
			{
				mReticuleElement = SingletonMonoBehaviour<DMUIManager>.instance.Show( mWeaponSet.SelectedGun.Definition.ReticulePrefabTemplate );
				DMGameObject.SetActiveRecursively( mReticuleElement.gameObject, true );
				mScreenReticule = mReticuleElement.GetComponentInChildren<TargetReticule>();
				if( mScreenReticule )
				{
					mScreenReticule.target = mReticuleTarget.transform;
				}
			}
		}
	}

	/// <summary>
	/// Casts against DamageTargets parts and keeps the nearest hit by squared distance. It writes
	/// into a result the caller allocates, and sets the normal to point back along the ray.
	/// </summary>
	private static bool AimRaycastDamageTargets( GameObject sourceObject, Vector3 origin, Vector3 direction, float range, List<GameObject> ignoreObjects, DMBounds ignoreBounds, AimRaycastHit result )
	{
		DamageTargets.RaycastHit bestHit = new DamageTargets.RaycastHit();
		float bestHitDistSqr = float.MaxValue;

		List<DamageTargets.RaycastHit> hits = DamageTargets.Raycast( origin, direction, range, sourceObject, Gun.DefaultWeaponRaycastMask, ignoreObjects );
		for( int i = 0; i < hits.Count; ++i )
		{
			DamageTargets.RaycastHit hit = hits[i];
			float dist = ( hit.HitPosition - origin ).sqrMagnitude;
			if( dist < bestHitDistSqr )
			{
				bestHitDistSqr = dist;
				bestHit = hit;
			}
		}

		bool hitSomething = false;
		if( bestHitDistSqr < float.MaxValue )
		{
			result.HitObject = bestHit.HitObject;
			result.HitComponent = bestHit.HitDamageTargets;
			result.HitTarget = bestHit.HitTarget;
			result.HitPoint = bestHit.HitPosition;
			result.HitNormal = -direction;
			result.HitDistance = ( bestHit.HitPosition - origin ).magnitude;
			hitSomething = true;
		}

		return hitSomething;
	}

	/// <summary>
	/// Casts all colliders on the weapon mask and keeps the nearest one that isn't a trigger, a
	/// CharacterController, on the source object itself, inside ignoreBounds, or a child of an
	/// ignored object. RaycastAll returns hits in no set order, so the nearest is tracked
	/// explicitly.
	/// </summary>
	private static bool AimRaycastPhysics( GameObject sourceObject, Vector3 origin, Vector3 direction, float range, List<GameObject> ignoreObjects, DMBounds ignoreBounds, AimRaycastHit result )
	{
		RaycastHit[] hits = UnityEngine.Physics.RaycastAll( origin, direction, range, Gun.DefaultWeaponRaycastMask );
		RaycastHit bestHit = new RaycastHit();
		bestHit.distance = float.MaxValue;
		for( int i = 0; i < hits.Length; ++i )
		{
			RaycastHit hit = hits[i];
			if( hit.collider.isTrigger )
			{
				continue;
			}

			if( hit.collider is CharacterController )
			{
				continue;
			}

			if( sourceObject == hit.collider.gameObject )
			{
				continue;
			}

			if( ignoreBounds != null && ignoreBounds.IsIntersect( hit.point ) )
			{
				continue;
			}

			if( ignoreObjects != null )
			{
				bool ignoreObstruction = false;
				for( int j = 0; j < ignoreObjects.Count; ++j )
				{
					if( ( hit.collider.transform.IsChildOf( ignoreObjects[j].transform ) ) )
					{
						ignoreObstruction = true;
						break;
					}
				}

				if( ignoreObstruction )
				{
					continue;
				}
			}


			if( hit.distance < bestHit.distance )
			{
				bestHit = hit;
			}
		}

		bool hitSomething = false;
		if( bestHit.distance < float.MaxValue )
		{
			result.HitObject = bestHit.collider.gameObject;
			result.HitComponent = bestHit.collider;
			result.HitTarget = null;
			result.HitPoint = bestHit.point;
			result.HitNormal = bestHit.normal;
			result.HitDistance = bestHit.distance;
			hitSomething = true;
		}

		return hitSomething;
	}

	/// <summary>
	/// Only the active vestibule is added, so the player's own cover doesn't block their aim.
	/// </summary>
	public void GetDefaultIgnoreObjects( List<GameObject> ignoreObjects )
	{
		if( mCSVestibule.IsActive() && mCSVestibule.VestibuleObject != null )
		{
			ignoreObjects.Add( mCSVestibule.VestibuleObject.gameObject );
		}
	}

	/// <summary>
	/// DamageTargets parts are tried first, and any hit there is returned even if a collider is
	/// nearer; colliders are cast only when no part was hit.
	/// </summary>
	public static bool AimRaycast( GameObject sourceObject, Vector3 origin, Vector3 direction, float range, List<GameObject> ignoreObjects, DMBounds ignoreBounds, out AimRaycastHit result )
	{
		result = new AimRaycastHit();

		if( AimRaycastDamageTargets( sourceObject, origin, direction, range, ignoreObjects, ignoreBounds, result ) )
		{
			return true;
		}

		return AimRaycastPhysics( sourceObject, origin, direction, range, ignoreObjects, ignoreBounds, result );
	}

	/// <summary>
	/// Draws the aim line and the friction boxes, unprojecting each box corner at the near plane.
	/// </summary>
	public void OnDrawGizmos()
	{
		if( !Application.isPlaying )
		{
			return;
		}

		Gizmos.color = Color.yellow;
		if( mCharacterAim.AimTarget != Vector3.zero )
		{
			Vector3 targetSize = Vector3.one * 0.1f;
			Gizmos.DrawLine( AimOrigin, mCharacterAim.AimTarget );
			Gizmos.DrawWireCube( AimOrigin, targetSize );
			Gizmos.DrawWireCube( mCharacterAim.AimTarget, targetSize );
		}

		for( int i = 0; i < mFrictionTargets.Count; ++i )
		{
			FrictionTarget frictionTarget = mFrictionTargets[i];

			GameObject aimCameraObject = RootAimCamera;
			Gizmos.color = frictionTarget.targeted ? Color.red : Color.yellow;
			Vector3 topLeft = new Vector3( frictionTarget.screenBounds.xMin, frictionTarget.screenBounds.yMax, RootAimCamera_Near );
			Vector3 topRight = new Vector3( frictionTarget.screenBounds.xMax, frictionTarget.screenBounds.yMax, RootAimCamera_Near );
			Vector3 bottomLeft = new Vector3( frictionTarget.screenBounds.xMin, frictionTarget.screenBounds.yMin, RootAimCamera_Near );
			Vector3 bottomRight = new Vector3( frictionTarget.screenBounds.xMax, frictionTarget.screenBounds.yMin, RootAimCamera_Near );

			Vector3 wTopLeft = CameraProperties.ViewportToWorldPoint( aimCameraObject, topLeft, RootAimCamera_ProjectionInverse, RootAimCamera_Near );
			Vector3 wTopRight = CameraProperties.ViewportToWorldPoint( aimCameraObject, topRight, RootAimCamera_ProjectionInverse, RootAimCamera_Near );
			Vector3 wBottomLeft = CameraProperties.ViewportToWorldPoint( aimCameraObject, bottomLeft, RootAimCamera_ProjectionInverse, RootAimCamera_Near );
			Vector3 wBottomRight = CameraProperties.ViewportToWorldPoint( aimCameraObject, bottomRight, RootAimCamera_ProjectionInverse, RootAimCamera_Near );

			Gizmos.DrawLine( wTopLeft, wTopRight );
			Gizmos.DrawLine( wTopLeft, wBottomLeft );
			Gizmos.DrawLine( wBottomRight, wTopRight );
			Gizmos.DrawLine( wBottomRight, wBottomLeft );
		}
	}
	#endregion
	
	#region Additionals
	/// <summary>
	/// Updates player bonus and penalty shooting, special modifiers apply in certain conditions.
	/// </summary>
	private void UpdateAimBonus()
	{
		// Rebuilds the accuracy modifier from 1. While fire is held, an auto-fire penalty ramps
		// in: with AutoFirePenaltyTime 2 and AutoFirePenaltyMax 0.5, after 1 s the modifier is 1 -
		// 0.5 x 0.5 = 0.75. The first firing frame only starts the clock.
		mAccuracyMod = 1.0f;

		if ( mCharacter.CanFire && IsFireButton() && mWeaponSet.SelectedGun != null )
		{
			if ( mAutoFirePenaltyStart == 0.0f )
			{
				mAutoFirePenaltyStart = Time.time;
			}
			else
			{
				float autoPenaltyTime = Mathf.Clamp01( ( Time.time - mAutoFirePenaltyStart ) / mWeaponSet.SelectedGun.AutoFirePenaltyTime );
				mAccuracyMod *= 1 - Mathf.Clamp01( mWeaponSet.SelectedGun.AutoFirePenaltyMax ) * autoPenaltyTime;
			}
		}
		else if( !IsFireButton() )
		{
			mAutoFirePenaltyStart = 0.0f;
		}

		// Update Damage Penalty
		if( AimConfig.DamagePenaltyTime > 0.0f && mAimPenaltyStart + AimConfig.DamagePenaltyTime > Time.time )
		{
			// After damage, the modifier ramps linearly from 0 back to 1; with a DamagePenaltyTime
			// of 0.75 it is 0.5 at 0.375 s.
			mAccuracyMod *= ( Time.time - mAimPenaltyStart ) / AimConfig.DamagePenaltyTime;
		}

		if ( IsAimButton && mCharacterAim != null && mCharacterAim.AimAllowed )
		{
			// The bonus timer restarts when aim first engages, or when the aim drifts at least
			// AimBonusAngle (10 degrees by default) from where the timer began.
			if ( ( mAimBonusStart == 0.0f ) || 
			     ( Mathf.Abs( Vector3.Angle( mAimBonusDirection, mAimDirection ) ) >= AimConfig.AimBonusAngle ) )
			{
				mAimBonusStart = Time.time;
				mAimBonusDirection = mAimDirection;
			}

			if ( mScreenReticule != null )
			{
				// The ratio isn't clamped, so it keeps growing past 1 while the aim holds steady.
				mScreenReticule.SetAccuracy( mAccuracyMod * ( Time.time - mAimBonusStart ) / AimConfig.AimBonusTime );
			}
		}
		else
		{
			mAimBonusStart = 0.0f;
		}
	}

	/// <summary>
	/// The reticule goes blind during the vestibule reload and exit-aiming phases or when aim isn't
	/// held. On-target state is pushed only if aim assist ran this frame.
	/// </summary>
	private void UpdateReticule( Camera cam )
	{
		if ( mScreenReticule != null && mWeaponSet.SelectedGun != null )
		{
			mScreenReticule.SetVisible(mCSVestibule.AllowedToDrawAimingReticule);

			bool hideReticule = false;
			if ( mCSVestibule.IsActive() )
			{
				hideReticule = mCSVestibule.CurrentPhase == CSVestibuleBase.Phase.Inside_Reload ||
					mCSVestibule.CurrentPhase == CSVestibuleBase.Phase.Inside_ExitAiming;
			}
			
			bool isBlind = hideReticule || !IsAimButton;
			
			if ( isBlind )
			{
				mScreenReticule.SetReticule( false );
				mScreenReticule.SetBlind( true );
			}
			else
			{
				mScreenReticule.SetReticule( true );
				mScreenReticule.SetBlind( false );
			}

			if ( mIsAimAssist )
			{
				mScreenReticule.SetOnTarget( mAssistOnTarget );
				mReticuleGun.SetOnTarget( mAssistOnTarget );
			}
		}
	}
	
	/// <summary>
	/// Is the player currently in the Aiming Delay state.
	/// </summary>
	/// <returns>
	/// True if player is in the aiming delay state.
	/// </returns>
	private bool IsAimDelay()
	{
		// With the default AimExitDelay of 1 s, aim stays held for one second after the last aim
		// input.
		bool ret = Configuration.IsEnabled( Configuration.Features.DelayAimExit ) && ( ( mLastAimButtonTime + AimConfig.AimExitDelay ) > Time.time );
		return ret;
	}
	#endregion

	#region Shooting Helpers
	/// <summary>
	/// First non-trigger collider under the current vestibule, or null.
	/// </summary>
	private Collider GetCurrentVestibuleCollider()
	{
		Vestibule vestibule = mCSVestibule.VestibuleObject;
		if( vestibule )
		{
			Collider[] colliders = vestibule.GetComponentsInChildren<Collider>();
			foreach( Collider c in colliders )
			{
				if( !c.isTrigger )
				{
					return c;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Side-view target pick. For gravity guns the trajectory is sampled 10 times 0.1 s apart, and
	/// each segment becomes a screen ray tested against targets. A hit turns the aim direction
	/// horizontally toward the target and sets AimTarget one unit along it from the muzzle; no hit
	/// does the same without the turn. Straight guns test a single screen ray from AimOrigin out to
	/// MaxRange.
	/// </summary>
	private void PickAimTargetScreenSpace( Vector3 aimDirection )
	{
		// Account for grenade throwing
		Gun gun = mWeaponSet.SelectedGun;
		Vector3 fireDir = gun != null ? gun.GetFireDirection( aimDirection ).normalized : aimDirection.normalized;
		AimedAtNormal = -fireDir;

		Camera cam = CameraManager.LiveCamera;
		if( gun != null && cam != null )
		{
			if( gun.IsBulletUsingGravity() )
			{
				bool pickedTargetAlongTrajectory = false;

				int numPoints = 10;
				float timeStep = 0.1f;

				Vector3 gunOrigin = gun.LogicalMuzzlePosition;
				Vector3 lastPoint = gunOrigin;

				Debug.DrawLine( lastPoint, lastPoint + gun.MaxRange * fireDir );

				for( int i = 0; i < numPoints; ++i )
				{
					Vector3 nextPoint = gun.CalculateBulletPositionAtTime( gunOrigin, fireDir, i * timeStep );

					// from the last point to the next point, convert to screenspace from the 
					// last point and project to the end of the screen to get the direction
					Vector3 lastToNext = nextPoint - lastPoint;
					Vector3 dir = lastToNext.normalized;
					float length = lastToNext.magnitude;

					Vector3 screenStart = cam.WorldToScreenPoint( lastPoint );
					screenStart.z = 0;
					Vector3 screenDtP = cam.WorldToScreenPoint( lastPoint + 1.0f * dir );
					screenDtP.z = 0;
					Vector3 screenDir = ( screenDtP - screenStart ).normalized;
					// The screen ray runs twice the screen width from the segment start, so it
					// crosses the whole screen in the segment's on-screen direction.
					Vector3 screenEnd = screenStart + screenDir * 2 * Screen.width;

					if( PickAimTargetScreenSpace( lastPoint, dir, length, screenStart, screenEnd ) )
					{
						pickedTargetAlongTrajectory = true;

						gun.AddLaserPoint( mCharacterAim.AimTarget );
						
						Vector3 otherThing = mCharacterAim.AimTarget - gunOrigin;
						otherThing.y = 0;

						Vector3 newAimDir = mAimDirection;
						newAimDir.y = 0;

						// Both vectors have y removed, so the aim keeps its pitch and only its
						// heading turns toward the picked point.
						Quaternion rotationAngle = Quaternion.FromToRotation( newAimDir.normalized, otherThing.normalized );
						mCharacterAim.AimTarget = gunOrigin + rotationAngle * mAimDirection;

						break;
					}
					else
					{
						gun.AddLaserPoint( nextPoint );
						lastPoint = nextPoint;
					}
				}

				// fallback to just using the aim direction across one frame of movement
				if( !pickedTargetAlongTrajectory )
				{
					mCharacterAim.AimTarget = gunOrigin + mAimDirection;
				}
			}
			else
			{
				Vector3 origin = AimOrigin;
				float distance = gun.MaxRange;
				fireDir.Normalize();

				Vector3 screenStart = cam.WorldToScreenPoint( origin );
				screenStart.z = 0;
				Vector3 screenDtP = cam.WorldToScreenPoint( origin + 2 * fireDir );
				screenDtP.z = 0;
				Vector3 screenDir = ( screenDtP - screenStart ).normalized;
				Vector3 screenEnd = screenStart + screenDir * 2 * Screen.width;

				PickAimTargetScreenSpace( origin, fireDir, distance, screenStart, screenEnd );
			}
		}
		else
		{
			mCharacterAim.AimTarget = transform.position + fireDir * ManualAimMaxSmoothedAngle;
		}
	}

	/// <summary>
	/// Picks the target whose screen shape the screen ray crosses nearest the ray start. Candidates
	/// must be enabled, active, not the player, in front of the player, within SideViewMaxZOffset
	/// in z, not too far off screen, and within range plus 2.5 units. For each DamageTargets, the
	/// first part that is crossed and not blocked is used. Without a target, a collider raycast
	/// along the world ray sets the aim, or else the end of the range does; either kind of hit
	/// returns true.
	/// </summary>
	private bool PickAimTargetScreenSpace( Vector3 rayStart, Vector3 direction, float range, Vector3 screenRayStart, Vector3 screenRayEnd )
	{
		float testRangeSqr = ( range + 2.5f ) * ( range + 2.5f );

		DamageTargets target = null;
		DamageTargets.TargetData targetData = null;
		Vector3 closestPoint = Vector3.zero;
		float closestTargetDist = float.MaxValue;

		Camera cam = CameraManager.LiveCamera;
		if( DamageTargets.AllDamageTargets == null )
		{
			return false;
		}

		for( int i = 0; i < DamageTargets.AllDamageTargets.Count; ++i )
		{
			DamageTargets potentialTarget = DamageTargets.AllDamageTargets[i];
			if( potentialTarget == null || !potentialTarget.enabled || potentialTarget.Targets == null || !potentialTarget.gameObject.activeInHierarchy )
			{
				continue;
			}

			if( potentialTarget.gameObject == gameObject )
			{
				continue;
			}

			Vector3 toTarget = potentialTarget.transform.position - transform.position;
			if( Vector3.Dot( transform.forward, toTarget ) < 0.0f )
			{
				continue;
			}

			float zDiff = Mathf.Abs( toTarget.z );
			if( zDiff > AimConfig.SideViewMaxZOffset )
			{
				continue;
			}

			CharacterViewportBounds viewportBounds = potentialTarget.GetComponent<CharacterViewportBounds>();
			if( viewportBounds != null && viewportBounds.DistOffScreen > AimConfig.SideViewMaxOffScreenDist )
			{
				continue;
			}

			if( ( potentialTarget.transform.position - rayStart ).sqrMagnitude > testRangeSqr )
			{
				continue;
			}

			Vector3 intersect = Vector3.zero;
			for( int j = 0; j < potentialTarget.Targets.Length; ++j )
			{
				DamageTargets.TargetData targetVulnerabilityPoint = potentialTarget.Targets[j];
				if( targetVulnerabilityPoint != null && targetVulnerabilityPoint.TargetBounds != null )
				{
					DMBoundsCapsule capsuleBounds = targetVulnerabilityPoint.TargetBounds as DMBoundsCapsule;
					DMBoundsSphere sphereBounds = targetVulnerabilityPoint.TargetBounds as DMBoundsSphere;
					DMBoundsCube cubeBounds = targetVulnerabilityPoint.TargetBounds as DMBoundsCube;
					Vector3 screenIntersect = Vector3.zero;
					if( sphereBounds != null )
					{
						if( !CheckSphere( sphereBounds, cam, screenRayStart, screenRayEnd, ref intersect, ref screenIntersect ) )
						{
							continue;
						}
					}
					else if( capsuleBounds != null )
					{
						if( !CheckCapsule( capsuleBounds, cam, screenRayStart, screenRayEnd, ref intersect, ref screenIntersect ) )
						{
							continue;
						}
					}
					else if( cubeBounds != null )
					{
						if( !CheckCube( cubeBounds, cam, screenRayStart, screenRayEnd, ref intersect, ref screenIntersect ) )
						{
							continue;
						}
					}

					float dist = ( screenIntersect - screenRayStart ).sqrMagnitude;

					bool canDamage = false;
					float mag = Vector3.Distance( rayStart, intersect );
					// Any solid collider other than the player or the target between the ray start
					// and the intersect blocks this part, and the next part is tried.
					RaycastHit[] hits = Physics.RaycastAll( rayStart, intersect - rayStart, mag, Gun.DefaultWeaponRaycastMask );
					foreach( RaycastHit hit in hits )
					{
						if( hit.collider != null && hit.distance < mag &&  !hit.collider.isTrigger && hit.collider.gameObject != gameObject && hit.collider.gameObject != potentialTarget.gameObject )
						{
							canDamage = true;
						}
					}

					// Make sure that there's an line-of-sight even if not true, this is to ensure the player does not kill through walls
					if( canDamage )
					{
						continue;
					}
					if( dist < closestTargetDist )
					{
						closestTargetDist = dist;
						closestPoint = intersect;
						target = potentialTarget;
						targetData = targetVulnerabilityPoint;
					}

					// After the first unblocked part of this DamageTargets, its remaining parts
					// are skipped.
					break;
				}
			}
		}

		bool hitSomething = target != null;
		bool hitSomethingElse = false;

		if( hitSomething )
		{
			mCharacterAim.AimTarget = closestPoint;
			mAssistOnTarget = CanDamage( target, targetData );
			mTargetData = targetData;
			mTargetDamages = target;
			mTargetObject = target.gameObject;
		}
		else
		{
			AimRaycastHit rayResult = new AimRaycastHit();
			if( AimRaycastPhysics( gameObject, rayStart, direction, range, null, mCharacter.CurrentProjectileIgnoreBounds, rayResult ) )
			{
				hitSomethingElse = true;
				AimedAtNormal = rayResult.HitNormal;
				mTargetObject = rayResult.HitObject;
				mCharacterAim.AimTarget = rayResult.HitPoint;
			}
			else
			{
				Vector3 aimTarget = rayStart + range * direction;
				mCharacterAim.AimTarget = aimTarget;
			}
		}

		return hitSomething || hitSomethingElse;
	}

	/// <summary>
	/// The screen radius is measured by projecting a point one world radius above the centre.
	/// SegmentIntersectsCircle returns the point on the screen ray closest to the centre; that
	/// point is given the centre's depth and unprojected.
	/// </summary>
	private bool CheckSphere( DMBoundsSphere sphereBounds, Camera cam, Vector3 screenRayStart, Vector3 screenRayEnd, ref Vector3 intersect, ref Vector3 screenIntersect )
	{
		Vector3 sphereCenter = sphereBounds.transform.position;
		Vector3 screenCenter = cam.WorldToScreenPoint( sphereCenter );
		Vector3 screenCenterOfRadius = cam.WorldToScreenPoint( sphereCenter + sphereBounds.BoundsRadius * Vector3.up );
		float radius = ( screenCenterOfRadius - screenCenter ).magnitude;
		if( SegmentIntersectsCircle( screenRayStart, screenRayEnd, screenCenter, radius, out screenIntersect ) )
		{
			screenIntersect.z = screenCenter.z;
		}
		else
		{
			return false;
		}

		intersect = cam.ScreenToWorldPoint( screenIntersect );

		return true;
	}

	/// <summary>
	/// Tests the lower end circle, then the upper, then whether the ray crosses the axis between
	/// the ends. Depth is interpolated along the axis: a crossing a quarter of the way from lower
	/// to upper gets lower.z + 0.25 x (upper.z - lower.z). The radius is measured at the lower end
	/// and used for both ends.
	/// </summary>
	private bool CheckCapsule( DMBoundsCapsule capsuleBounds, Camera cam, Vector3 screenRayStart, Vector3 screenRayEnd, ref Vector3 intersect, ref Vector3 screenIntersect )
	{
		Vector3 end1, end2;
		capsuleBounds.GetEndPointCenters( out end1, out end2 );

		Vector3 screenLower = cam.WorldToScreenPoint( end1 );
		Vector3 screenUpper = cam.WorldToScreenPoint( end2 );

		Vector3 screenCenterOfRadius = cam.WorldToScreenPoint( end1 + capsuleBounds.BoundsRadius * Vector3.up );
		float screenRadius = ( screenCenterOfRadius - screenLower ).magnitude;
		float screenLerpFactor = 0;
		if( SegmentIntersectsCircle( screenRayStart, screenRayEnd, screenLower, screenRadius, out screenIntersect ) )
		{
			screenLerpFactor = 0;
		}
		else if( SegmentIntersectsCircle( screenRayStart, screenRayEnd, screenUpper, screenRadius, out screenIntersect ) )
		{
			screenLerpFactor = 1;
		}
		else if( SegmentsIntersect( screenRayStart, screenRayEnd, screenLower, screenUpper, out screenIntersect ) )
		{
			screenLerpFactor = ( screenLower - screenIntersect ).magnitude / ( screenLower - screenUpper ).magnitude;
		}
		else
		{
			return false;
		}

		screenIntersect.z = screenLower.z + screenLerpFactor * ( screenUpper.z - screenLower.z );
		intersect = cam.ScreenToWorldPoint( screenIntersect );

		return true;
	}

	/// <summary>
	/// Tests the ray against each edge between consecutive bounding-polygon vertices and keeps the
	/// crossing nearest the ray start, placed at the cube centre's depth.
	/// </summary>
	private bool CheckCube( DMBoundsCube cubeBounds, Camera cam, Vector3 screenRayStart, Vector3 screenRayEnd, ref Vector3 intersect, ref Vector3 screenIntersect )
	{
		mBoundingPolyResultList.Clear();
		cubeBounds.GetScreenSpaceBoundingPoly( mBoundingPolyResultList, RootAimCamera, RootAimCamera_Projection );
		Vector3 screenCenter = CameraProperties.WorldToScreenPoint( RootAimCamera, cubeBounds.transform.position, RootAimCamera_Projection );

		bool hitResult = false;
		float smallestMag = float.MaxValue;
		for( int i = 0; i < mBoundingPolyResultList.Count - 1; ++i )
		{
			Debug.DrawLine( cam.ScreenToWorldPoint( mBoundingPolyResultList[i] ), cam.ScreenToWorldPoint( mBoundingPolyResultList[i + 1] ) );
			Vector3 intersectCandidate;
			if( SegmentsIntersect( screenRayStart, screenRayEnd, mBoundingPolyResultList[i], mBoundingPolyResultList[i + 1], out intersectCandidate ) )
			{
				float mag = ( screenRayStart - intersectCandidate ).sqrMagnitude;
				if( mag < smallestMag )
				{
					smallestMag = mag;
					screenIntersect = intersectCandidate;
					hitResult = true;
				}
			}
		}

		if( !hitResult )
		{
			return false;
		}
		else
		{
			screenIntersect.z = screenCenter.z;
			intersect = cam.ScreenToWorldPoint( screenIntersect );
			return true;
		}
	}

	/// <summary>
	/// Orders by squared distance from the aim camera, nearest first.
	/// </summary>
	private int DistanceComparer( DamageTargets dtA, DamageTargets dtB )
	{
		Vector3 pos = RootAimCamera.transform.position;
		float lenA = ( dtA.transform.position - pos ).sqrMagnitude;
		float lenB = ( dtB.transform.position - pos ).sqrMagnitude;
		return lenA.CompareTo( lenB );
	}

	/// <summary>
	/// Cover-view reticule cast: finds a DamageTargets part that overlaps the reticule circle (in
	/// screen pixels) and has line of sight from the aim camera. Targets come nearest first and are
	/// culled by their rough bounding sphere. For each overlapping part, test points in the overlap
	/// are unprojected and raycast from the camera, and the first clear one records a hit. A clear
	/// hit on a part containing the reticule centre returns at once; once a damageable hit is held,
	/// only centre-containing parts are tested further. Relies on the caller having filled
	/// mAimIgnoreObjects.
	/// </summary>
	private bool ReticuleCast( Ray reticuleRay, out DamageTargets hitDamageTargets, out DamageTargets.TargetData hitTarget, out Vector3 hitPoint, out bool canDamageBestTarget )
	{
		hitDamageTargets = null;
		hitTarget = null;
		hitPoint = Vector3.zero;
		canDamageBestTarget = false;

		GameObject cameraObject = RootAimCamera;
		if( cameraObject == null )
		{
			return false;
		}

		// The camera's up vector, used to measure radii in screen space.
		Vector3 cameraUp = cameraObject.transform.up;
		mReticuleCastCenter = CameraProperties.ViewportToScreenPoint( m2DAimPosition );
		mReticuleCastCenter.z = RootAimCamera_Near;

		float reticuleRadius = ReticuleCastRadius;

		UpdateRelevantDamageTargets();

		bool hitSomething = false;
		AimRaycastHit cameraToHit = new AimRaycastHit();
		for( int i = 0; i < mRelevantDamageTargets.Count; ++i )
		{
			DamageTargets damageTargets = mRelevantDamageTargets[i];
			if( damageTargets == null || !damageTargets.enabled || !damageTargets.gameObject.activeInHierarchy || damageTargets.gameObject == gameObject )
			{
				continue;
			}

			// Cull outside the rough bounding sphere of this damage target
			if( damageTargets.RoughBoundsSphere != null )
			{
				Vector3 center = damageTargets.RoughBoundsSphere.transform.position;
				Vector3 screenCenter = CameraProperties.WorldToScreenPoint( cameraObject, center, RootAimCamera_Projection );
				float radius = damageTargets.RoughBoundsSphere.GetRadius();
				Vector3 screenEdge = center + radius * cameraUp;
				Vector3 screenCenterOfRadius = CameraProperties.WorldToScreenPoint( cameraObject, screenEdge, RootAimCamera_Projection );
				float screenRadius = Vector2.Distance( screenCenterOfRadius, screenCenter );
				if( !GetReticuleCircleIsOverlap( mReticuleCastCenter, reticuleRadius, screenCenter, screenRadius ) )
				{
					continue;
				}
			}

			for( int j = 0; j < damageTargets.Targets.Length; ++j )
			{
				DamageTargets.TargetData td = damageTargets.Targets[j];
				if( td.TargetBounds == null )
				{
					continue;
				}

				mTestPointList.Clear();
				bool intersection = false;
				bool containsReticuleCenter = false;
				float screenCenterDepth = 0; // Simplification

				if( td.TargetBounds is DMBoundsSphere )
				{
					Vector3 center = td.TargetBounds.transform.position;
					Vector3 screenCenter = CameraProperties.WorldToScreenPoint( cameraObject, center, RootAimCamera_Projection );
					float radius = td.TargetBounds.GetRadius();
					Vector3 screenEdge = center + radius * cameraUp;
					Vector3 screenCenterOfRadius = CameraProperties.WorldToScreenPoint( cameraObject, screenEdge, RootAimCamera_Projection );
					float screenRadius = Vector2.Distance( screenCenterOfRadius, screenCenter );
					screenCenterDepth = screenCenter.z;
					intersection = GetReticuleCircleTestPoints( mReticuleCastCenter, reticuleRadius, screenCenter, screenRadius, mTestPointList, out containsReticuleCenter );
				}
				else if( td.TargetBounds is DMBoundsCapsule )
				{
					DMBoundsCapsule capsule = td.TargetBounds as DMBoundsCapsule;
					Vector3 start, end;
					capsule.GetEndPointCenters( out start, out end );
					float radius = capsule.BoundsRadius;

					Vector3 screenCenterStart = CameraProperties.WorldToScreenPoint( cameraObject, start, RootAimCamera_Projection );
					Vector3 screenCenterEnd = CameraProperties.WorldToScreenPoint( cameraObject, end, RootAimCamera_Projection );

					Vector3 screenEdge = start + radius * cameraUp;
					Vector3 screenCenterOfRadius = CameraProperties.WorldToScreenPoint( cameraObject, screenEdge, RootAimCamera_Projection );
					float screenRadius = Vector2.Distance( screenCenterOfRadius, screenCenterStart );
					screenCenterDepth = screenCenterStart.z;
					intersection = GetReticuleCapsuleTestPoints( mReticuleCastCenter, reticuleRadius, screenCenterStart, screenCenterEnd, screenRadius, mTestPointList, out containsReticuleCenter );
				}
				else if( td.TargetBounds is DMBoundsCube )
				{
					DMBoundsCube cube = td.TargetBounds as DMBoundsCube;
					mBoundingPolyResultList.Clear();
					cube.GetScreenSpaceBoundingPoly( mBoundingPolyResultList, cameraObject, RootAimCamera_Projection );
					Vector3 screenCenter = CameraProperties.WorldToScreenPoint( cameraObject, td.TargetBounds.transform.position, RootAimCamera_Projection );
					screenCenterDepth = screenCenter.z;
					intersection = GetReticulePolygonTestPoints( mReticuleCastCenter, reticuleRadius, screenCenter, mBoundingPolyResultList, mTestPointList, out containsReticuleCenter );
				}

				if( intersection )
				{
					//test for line of sight
					if( containsReticuleCenter || !canDamageBestTarget )
					{
						for( int k = 0; k < mTestPointList.Count; ++k )
						{
							Vector3 testPoint = mTestPointList[k];
							// Every test point is unprojected at the part's reference depth (its
							// centre, or the capsule's first end).
							testPoint.z = screenCenterDepth;
							mTestPointList[k] = testPoint;
							Vector3 viewportPoint = CameraProperties.ScreenToViewportPoint( testPoint );
							Vector3 worldTarget = CameraProperties.ViewportToWorldPoint( cameraObject, viewportPoint, RootAimCamera_ProjectionInverse, RootAimCamera_Near );
							
							Vector3 start = cameraObject.transform.position;
							Vector3 toTarget = worldTarget - start;
							Vector3 toTargetNormal = toTarget.normalized;
							float mag = toTarget.magnitude;

							bool obstruction = AimRaycastPhysics( gameObject, start, toTargetNormal, mag, mAimIgnoreObjects, mCharacter.CurrentProjectileIgnoreBounds, cameraToHit );
							// A hit on the target's own object counts as clear.
							if( !obstruction || cameraToHit.HitObject == damageTargets.gameObject )
							{
								hitSomething = true;
								hitDamageTargets = damageTargets;
								hitTarget = td;
								hitPoint = worldTarget;
								// Helmet-protected parts are reported as hittable even when
								// CanDamage is false.
								canDamageBestTarget = CanDamage( hitDamageTargets, hitTarget ) || hitTarget.IsProtectedByHelmet;
								if( containsReticuleCenter )
								{
									return true;
								}

								break;
							}
						}
					}
				}
			}
		}

		return hitSomething;
	}

	/// <summary>
	/// False when the part's damage modifier is 0 or less, or when the target's Health gives an
	/// armour multiplier of 0 or less for the first damage type of the selected weapon.
	/// </summary>
	private bool CanDamage( DamageTargets damageTargets, DamageTargets.TargetData targetData )
	{
		if( damageTargets != null && targetData != null )
		{
			if( targetData.DamageModifier <= 0 )
			{
				return false;
			}

			Health targetHealth = damageTargets.GetComponent<Health>();
			if( targetHealth != null && mWeaponSet.SelectedWeapon != null && targetHealth.GetArmorMult( mWeaponSet.SelectedWeapon.Damage[0].DamType ) <= 0 )
			{
				return false;
			}

			return true;
		}

		return false;
	}
	#endregion

	#region Raycasting Utils
	/// <summary>
	/// Holds test points and overlap/hit flags for one screen shape; the subclasses add that
	/// shape's geometry.
	/// </summary>
	private class ReticuleCastShape
	{
		public List<Vector3> TestPoints;
		public bool Overlap;
		public bool CanHit;
		public ReticuleCastShape( List<Vector3> points, bool overlap, bool canHit )
		{
			TestPoints = points;
			Overlap = overlap;
			CanHit = canHit;
		}
	}

	private class ReticuleCastSphere : ReticuleCastShape
	{
		public Vector3 Center;
		public float Radius;

		public ReticuleCastSphere( Vector3 center, float radius, List<Vector3> points, bool overlap, bool hit )
			: base( points, overlap, hit )
		{
			Center = center;
			Radius = radius;
		}
	}

	private class ReticuleCastCapsule : ReticuleCastShape
	{
		public Vector3 CenterA, CenterB;
		public float Radius;

		public ReticuleCastCapsule( Vector3 centerA, Vector3 centerB, float radius, List<Vector3> points, bool overlap, bool hit )
			: base( points, overlap, hit )
		{
			CenterA = centerA;
			CenterB = centerB;
			Radius = radius;
		}
	}

	private class ReticuleCastPolygon : ReticuleCastShape
	{
		public List<Vector3> Verts;

		public ReticuleCastPolygon( List<Vector3> verts, List<Vector3> points, bool overlap, bool hit )
			: base( points, overlap, hit )
		{
			Verts = verts;
		}
	}

	/// <summary>
	/// Test points for the reticule against a screen polygon. Adds crossings of each edge (the last
	/// vertex joins the first) with the reticule circle and, when any are found, the rim point
	/// toward the polygon centre. Without crossings, a reticule centre inside the polygon adds that
	/// centre and four rim points, and a polygon centre within the reticule radius adds all the
	/// vertices.
	/// </summary>
	private static bool GetReticulePolygonTestPoints( Vector3 reticuleCenter, float reticuleRadius, Vector3 polyCenter, List<Vector3> polyPoints, List<Vector3> points, out bool containsReticuleCenter )
	{
		containsReticuleCenter = IsPointInPolygon( reticuleCenter, polyPoints );

		for( int i = polyPoints.Count, j = 1; j <= i; j++ )
		{
            Vector3 start = polyPoints[j - 1];
			Vector3 end = polyPoints[j % i];
			GetSegmentCircleIntersectPoints( start, end, reticuleCenter, reticuleRadius, points );
		}

		Vector2 difToBest = polyCenter - reticuleCenter;
		Vector2 bestDir = difToBest.normalized;
		if( points.Count > 0 )
		{
			points.Add( reticuleCenter + reticuleRadius * ( Vector3 )bestDir );
		}
		else
		{
			if( containsReticuleCenter )
			{
				points.Add( reticuleCenter );
				Vector3 guideTangent = new Vector3( bestDir.y, -bestDir.x, 0 );
				Vector3 world1 = reticuleCenter + reticuleRadius * ( Vector3 )bestDir;
				Vector3 world2 = reticuleCenter + reticuleRadius * ( Vector3 )( -bestDir );
				Vector3 world3 = reticuleCenter + reticuleRadius * guideTangent;
				Vector3 world4 = reticuleCenter + reticuleRadius * -guideTangent;
				points.Add( world1 );
				points.Add( world2 );
				points.Add( world3 );
				points.Add( world4 );
			}
			else if( difToBest.sqrMagnitude < reticuleRadius * reticuleRadius )
			{
				points.AddRange( polyPoints );
			}
		}

		return points.Count > 0;
	}

	/// <summary>
	/// A point is inside when it lies on the same side (cross product &lt;= 0) of each edge from
	/// one vertex to the next, first to last. Fewer than three vertices is never inside, and the
	/// answer depends on the vertex winding matching that sign.
	/// </summary>
	private static bool IsPointInPolygon( Vector3 point, List<Vector3> polyVerts )
	{
		if( polyVerts.Count < 3 )
		{
			return false;
		}

		bool inBoundary = true;
		for( int i = 1; i < polyVerts.Count; ++i )
		{
			Vector3 direction1 = polyVerts[i - 1] - point;
			Vector3 direction2 = polyVerts[i] - point;

			bool wedgeSignOkay = ( direction2.x * direction1.y - direction1.x * direction2.y ) <= 0;
			if( !wedgeSignOkay )
			{
				inBoundary = false;
				break;
			}
		}

		return inBoundary;
	}

	/// <summary>
	/// Circles overlap when the centre distance is at most the sum of radii, compared squared.
	/// </summary>
	private static bool GetReticuleCircleIsOverlap( Vector3 reticuleCenter, float reticuleRadius, Vector3 circleCenter, float circleRadius )
	{
		Vector2 difFromCircle = circleCenter - reticuleCenter;
		float distSqrFromCircle = difFromCircle.sqrMagnitude;
		float radDist = reticuleRadius + circleRadius;

		bool isCircleCenterInsideOfboundary = distSqrFromCircle <= ( radDist * radDist );
		return isCircleCenterInsideOfboundary;
	}

	/// <summary>
	/// Adds test points where the reticule and a target circle overlap and returns whether they
	/// overlap. When the rims cross, it adds the nearest rim point of each along the centre line
	/// and both rim intersections, found by the law of cosines: radii 3 and 4 at distance 5 give
	/// cos = (9 + 25 - 16) / 30 = 0.6, so the chord sits 1.8 along the line with intersections 2.4
	/// either side. When one circle lies inside the other, it adds four rim points of the smaller.
	/// Intersections on the ignoreIntersectDirFromB side of the target centre are dropped.
	/// </summary>
	private static bool GetReticuleCircleTestPoints( Vector3 reticuleCenter, float reticuleRadius, Vector3 circleCenter, float circleRadius, List<Vector3> points, out bool containsReticuleCenter, Vector2 ignoreIntersectDirFromB = default( Vector2 ) )
	{
		Vector2 difFromCircle = circleCenter - reticuleCenter;
		float distSqrFromCircle = difFromCircle.sqrMagnitude;
		containsReticuleCenter = distSqrFromCircle <= ( circleRadius * circleRadius );

		Vector2 reticuleToCircle = difFromCircle.normalized;
		float radDist = reticuleRadius + circleRadius;

		bool isCircleCenterInsideOfboundary = distSqrFromCircle <= ( radDist * radDist );
		if( isCircleCenterInsideOfboundary )
		{
			bool reticuleIsBigger = reticuleRadius > circleRadius;
			float maxRadius = reticuleIsBigger ? reticuleRadius : circleRadius;
			Vector3 smallerCenter = reticuleIsBigger ? circleCenter : reticuleCenter;
			float minRadius = reticuleIsBigger ? circleRadius : reticuleRadius;

			float dirLen = Mathf.Sqrt( distSqrFromCircle );
			// False when the smaller circle lies wholly inside the larger one.
			bool boundariesCross = dirLen + minRadius >= maxRadius;
			Vector3 guideTangent = new Vector3( reticuleToCircle.y, -reticuleToCircle.x, 0 );

			if( boundariesCross )
			{
				Vector3 intersectPoint1 = reticuleCenter + reticuleRadius * ( Vector3 )reticuleToCircle;
				Vector3 intersectPoint2 = circleCenter - circleRadius * ( Vector3 )reticuleToCircle;
				points.Add( intersectPoint1 );
				points.Add( intersectPoint2 );

				float cosAngle = ( reticuleRadius * reticuleRadius + distSqrFromCircle - circleRadius * circleRadius ) / ( 2.0f * reticuleRadius * dirLen );
				float distX = reticuleRadius * cosAngle;

				Vector3 midPoint = reticuleCenter + distX * ( Vector3 )reticuleToCircle;
				float distY2 = Mathf.Sqrt( reticuleRadius * reticuleRadius - distX * distX );
				Vector3 intersection1 = midPoint + distY2 * guideTangent;
				Vector3 intersection2 = midPoint - distY2 * guideTangent;

				if( ignoreIntersectDirFromB == Vector2.zero || Vector2.Dot( ignoreIntersectDirFromB, ( Vector2 )( intersection1 - circleCenter ) ) <= 0 )
				{
					points.Add( intersection1 );
				}

				if( ignoreIntersectDirFromB == Vector2.zero || Vector2.Dot( ignoreIntersectDirFromB, ( Vector2 )( intersection2 - circleCenter ) ) <= 0 )
				{
					points.Add( intersection2 );
				}
			}
			else
			{
				Vector3 i1 = smallerCenter + minRadius * ( Vector3 )reticuleToCircle;
				Vector3 i2 = smallerCenter - minRadius * ( Vector3 )reticuleToCircle;
				Vector3 i3 = smallerCenter + minRadius * guideTangent;
				Vector3 i4 = smallerCenter - minRadius * guideTangent;
				points.Add( i1 );
				points.Add( i2 );
				points.Add( i3 );
				points.Add( i4 );
			}
		}

		return isCircleCenterInsideOfboundary;
	}

	/// <summary>
	/// Test points for the reticule against a screen capsule. Overlap means the distance from the
	/// reticule centre to the axis segment is under the sum of radii. A reticule wholly inside the
	/// body adds four of its rim points. Otherwise the end circles contribute points (dropping
	/// those facing into the body), the two side lines add their crossings with the reticule, and a
	/// rim point toward the axis is added when |distance - reticule radius| is under the capsule
	/// radius.
	/// </summary>
	private static bool GetReticuleCapsuleTestPoints( Vector3 reticuleCenter, float reticuleRadius, Vector3 screenCenterA, Vector3 screenCenterB, float screenRadius, List<Vector3> points, out bool containsReticuleCenter )
	{
		Vector3 closestSegmentPointToReticle;
		bool capsuleIntersectsBoundary = SegmentIntersectsCircle( screenCenterA, screenCenterB, reticuleCenter, reticuleRadius + screenRadius, out closestSegmentPointToReticle );
		containsReticuleCenter = false;
		if( capsuleIntersectsBoundary )
		{
			Vector2 toCapsule = ( Vector2 )( closestSegmentPointToReticle - reticuleCenter );
			Vector2 toCapsuleNorm = toCapsule.normalized;
			float distFromGuide = toCapsule.magnitude;
			if( distFromGuide <= screenRadius )
			{
				containsReticuleCenter = true;
			}

			if( distFromGuide + reticuleRadius < screenRadius )
			{
				Vector3 guideTangent = new Vector3( toCapsuleNorm.y, -toCapsuleNorm.x, 0 );
				Vector3 world1 = reticuleCenter + reticuleRadius * ( Vector3 )toCapsuleNorm;
				Vector3 world2 = reticuleCenter + reticuleRadius * ( Vector3 )( -toCapsuleNorm );
				Vector3 world3 = reticuleCenter + reticuleRadius * guideTangent;
				Vector3 world4 = reticuleCenter + reticuleRadius * -guideTangent;
				points.Add( world1 );
				points.Add( world2 );
				points.Add( world3 );
				points.Add( world4 );
				containsReticuleCenter = true;
			}
			else
			{
				Vector2 directionToCapsule = ( Vector2 )( screenCenterB - screenCenterA );

				bool temp;
				GetReticuleCircleTestPoints( reticuleCenter, reticuleRadius, screenCenterA, screenRadius, points, out temp, directionToCapsule );
				GetReticuleCircleTestPoints( reticuleCenter, reticuleRadius, screenCenterB, screenRadius, points, out temp, -directionToCapsule );

				Vector2 originalCapsuleDir = ( Vector2 )( screenCenterB - screenCenterA );
				Vector2 intersectingCapsuleNorm = originalCapsuleDir.normalized;
				Vector2 guideTangent = new Vector2( intersectingCapsuleNorm.y, -intersectingCapsuleNorm.x );
				Vector3 aa1 = screenCenterA + screenRadius * ( Vector3 )guideTangent;
				Vector3 aa2 = screenCenterA + screenRadius * ( Vector3 )( -guideTangent );
				Vector3 bb1 = screenCenterB + screenRadius * ( Vector3 )guideTangent;
				Vector3 bb2 = screenCenterB + screenRadius * ( Vector3 )( -guideTangent );

				GetSegmentCircleIntersectPoints( aa1, bb1, reticuleCenter, reticuleRadius, points );
				GetSegmentCircleIntersectPoints( aa2, bb2, reticuleCenter, reticuleRadius, points );

				float distDif = Mathf.Abs( distFromGuide - reticuleRadius );
				if( distDif < screenRadius )
				{
					points.Add( reticuleCenter + reticuleRadius * ( Vector3 )toCapsuleNorm );
				}
			}
		}

		return capsuleIntersectsBoundary;
	}

	/// <summary>
	/// Adds the points where the segment leaves the circle. The chord half-length is sqrt(r^2 -
	/// d^2) from the closest point on the infinite line: radius 5 and line distance 3 give 4 either
	/// side. Only an endpoint outside the circle gets a point on its side, so a segment wholly
	/// inside adds none. Returns whether any point was added.
	/// </summary>
	private static bool GetSegmentCircleIntersectPoints( Vector3 segEndA, Vector3 segEndB, Vector3 circleCenter, float circleRadius, List<Vector3> points )
	{
		int startCount = points.Count;
		Vector3 closestSegmentPointToReticle;
		Vector3 closestPointToCapsuleLine;
		if( SegmentIntersectsCircle( segEndA, segEndB, circleCenter, circleRadius, out closestSegmentPointToReticle, out closestPointToCapsuleLine ) )
		{
			float radiusSqr = circleRadius * circleRadius;
			Vector2 dif0 = circleCenter - segEndA;
			Vector2 dif1 = circleCenter - segEndB;
			bool segmentEnd0InsideCircle = dif0.sqrMagnitude <= radiusSqr;
			bool segmentEnd1InsideCircle = dif1.sqrMagnitude <= radiusSqr;

			// A full line segment inside the circle has no intersection.
			if( !segmentEnd0InsideCircle || !segmentEnd1InsideCircle )
			{
				Vector2 intersectPointDif = closestPointToCapsuleLine - circleCenter;
				Vector2 capsuleDir = ( segEndB - segEndA ).normalized;
				float magIntersect = Mathf.Sqrt( radiusSqr - intersectPointDif.sqrMagnitude );
				if( !segmentEnd0InsideCircle )
				{
					points.Add( closestPointToCapsuleLine + ( Vector3 )( -capsuleDir ) * magIntersect );
				}

				if( !segmentEnd1InsideCircle )
				{
					points.Add( closestPointToCapsuleLine + ( Vector3 )capsuleDir * magIntersect );
				}
			}
		}

		bool addedPoint = points.Count > startCount;
		return addedPoint;
	}
	#endregion

	#region Geometry Helpers
	/// <summary>
	/// Projects the centre onto the segment's line and clamps the result to the segment; a segment
	/// shorter than float.Epsilon returns its start for both outputs.
	/// </summary>
	private static void ClosestPointToCircle( Vector2 segmentStart, Vector2 segmentEnd, Vector2 circleCenter, out Vector3 closestOnSegment, out Vector3 closestOnLine )
	{
		Vector2 segSeg = segmentEnd - segmentStart;
		float seglen = segSeg.magnitude;
		if( seglen < float.Epsilon )
		{
			closestOnSegment = ( Vector3 )segmentStart;
			closestOnLine = ( Vector3 )segmentStart;
			return;
		}

		Vector2 dirSeg = segSeg / seglen;
		Vector2 lineToPointDif = circleCenter - segmentStart;

		// Get distance to the part of the infinite line defined by the segment that ends up closest to this point.
		float lenTowardsSegEnd = Vector2.Dot( lineToPointDif, dirSeg );

		// Compute the actual closest point on the line and on the segment (They may be the same depending on the circle center). Return
		// both values (The closest point snapped to the line or to the segment.
		closestOnLine = ( Vector3 )( segmentStart + lenTowardsSegEnd * dirSeg );
		if( lenTowardsSegEnd < 0f )
		{
			closestOnSegment = ( Vector3 )segmentStart;
		}
		else if( lenTowardsSegEnd > seglen )
		{
			closestOnSegment = ( Vector3 )segmentEnd;
		}
		else
		{
			closestOnSegment = closestOnLine;
		}
	}

	private static bool SegmentIntersectsCircle( Vector3 segmentStart, Vector3 segmentEnd, Vector3 circleCenter, float circleRadius, out Vector3 closestPointOnSegment )
	{
		Vector3 test;
		return SegmentIntersectsCircle( segmentStart, segmentEnd, circleCenter, circleRadius, out closestPointOnSegment, out test );
	}

	/// <summary>
	/// Strict less-than on the 2D distance, ignoring z, so a merely tangent segment doesn't count.
	/// </summary>
	private static bool SegmentIntersectsCircle( Vector3 segmentStart, Vector3 segmentEnd, Vector3 circleCenter, float circleRadius, out Vector3 closestPointOnSegment, out Vector3 closestPointOnLine )
	{
		ClosestPointToCircle( segmentStart, segmentEnd, circleCenter, out closestPointOnSegment, out closestPointOnLine );
		return ( ( Vector2 )( closestPointOnSegment - circleCenter ) ).sqrMagnitude < circleRadius * circleRadius;
	}

	/// <summary>
	/// Parametric intersection: t runs along A and s along B, and both must lie in 0..1. Parallel
	/// or collinear segments give a zero denominator, so s and t become infinite or NaN, every
	/// comparison fails, and the result is false. The returned point lies on A with z 0.
	/// </summary>
	private static bool SegmentsIntersect( Vector2 segmentAStart, Vector2 segmentAEnd, Vector2 segmentBStart, Vector2 segmentBEnd, out Vector3 intersectionPoint )
	{
		intersectionPoint = Vector3.zero;

		float ax = segmentAEnd.x - segmentAStart.x;
		float ay = segmentAEnd.y - segmentAStart.y;

		float bx = segmentBEnd.x - segmentBStart.x;
		float by = segmentBEnd.y - segmentBStart.y;


		float fNumerator = -ay * ( segmentAStart.x - segmentBStart.x ) + ax * ( segmentAStart.y - segmentBStart.y );
		float fDenominator = -bx * ay + ax * by;
		float s = fNumerator / fDenominator;

		float fNumerator2 = bx * ( segmentAStart.y - segmentBStart.y ) - by * ( segmentAStart.x - segmentBStart.x );
		float t = fNumerator2 / fDenominator;

		if( s >= 0 && s <= 1 && t >= 0 && t <= 1 )
		{
			intersectionPoint.x = segmentAStart.x + t * ax;
			intersectionPoint.y = segmentAStart.y + t * ay;
			return true;
		}

		return false;
	}
	#endregion

	#region Aim Camera Lock
	/// <summary>
	/// While a blend runs, aim is measured from the active camera the blend started with.
	/// </summary>
	public void StartAimCameraBlendIn( bool isDynamic )
	{
		mAimCameraIsBlending = true;
		RootAimCamera = CameraManager.ActiveCameraObject;
	}

	/// <summary>
	/// A non-dynamic blend ends by reprojecting the locked world point into the active camera and
	/// dropping the override, so the reticule stays on the same world point.
	/// </summary>
	public void FinishAimCameraBlendIn( bool isDynamic )
	{
		mAimCameraIsBlending = false;
		if( !isDynamic && mRootAimCamera != null )
		{
			Vector3 worldPos = mAimCameraBlendLockPosition;
			m2DAimPosition = CameraProperties.WorldToViewportPoint( CameraManager.ActiveCameraObject, worldPos );
			RootAimCamera = null;
		}
	}

	/// <summary>
	/// Reprojects the locked world point into the active camera; a non-dynamic blend then pins that
	/// camera as the aim camera until the blend finishes.
	/// </summary>
	public void StartAimCameraBlendOut( bool isDynamic )
	{
		mAimCameraIsBlending = true;

		Vector3 worldPos = mAimCameraBlendLockPosition;
		m2DAimPosition = CameraProperties.WorldToViewportPoint( CameraManager.ActiveCameraObject, worldPos );
		if( !isDynamic )
		{
			RootAimCamera = CameraManager.ActiveCameraObject;
		}
	}

	public void FinishAimCameraBlendOut( bool isDynamic )
	{
		mAimCameraIsBlending = false;
		// Aim goes back to the live camera.
		RootAimCamera = null;
	}
	#endregion
}
