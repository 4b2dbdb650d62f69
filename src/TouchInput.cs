using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

// Implements most of the user interface.
//
// 1) Weapon selection via starting two fingers at about the same time then sliding one of them.
// 2) Virtual stick via holding for a duration and then moving finger around.
// 3) Swipe motions.
//      Up/Down/Left/Right.     Stops when level camera stops panning.
//      Up-Left/Down/Left/etc   Multiple swipe directions tracked with new tilts/jumps occurring on EnemyTarget into wall.
// 4) Second finger firing while movement.
// 5) Firing tap.
// 6) Double Tap.
//
// Needs to work with multiple fingers in case they try to swipe with two or send in from the side.
//   Capped at 2 inputs for now, maxWalkers doesn't really need more.
//
// If first finger goes down and stops then second goes down and moves away and then first finger
// Moves again it will switch to virtual stick under current design.
//
// Sample usage:
//      if( TouchInput.Instance.IsSwipeUp(0) ) ...
//      if( TouchInput.Instance.IsDown(0) ) ...
//      if( TouchInput.Instance.IsAimStick() ) ...
//
[AddComponentMenu("Welvidex/Input/TouchInput")]
public class TouchInput : MonoBehaviour
{
	private const int mMaxTouches = 2;
	private const int mMaxDirections = 8;
	private const int mMaxTouchHistory = 30;

	private const float WeaponSelectStartTimeTolerance = 0.1f;  // Max time between the two finger touches.
	private const float WeaponSelectDistThreshold = 60f;        // Min distance required to pan to trigger selection change.

	public enum Phases
	{
		None,
		Pressed,
		Stationary,
		Moved,
		Released,
	}
	
	public enum Directions
	{
		Up,
		Down,
		Left,
		Right,
		UpLeft,
		UpRight,
		DownLeft,
		DownRight,
	}

	public enum LogLevel
	{
		None,
		Inputs,
		Verbose,
	}

	public static TouchInput		Instance { get; private set; }

	// User Customizable values.
	//
	public float SingleTapTime			= 0.1f;
	public float DoubleTapTime			= 0.25f;
	public float FastSwipeTime			= 0.18f;
	public float HoldTime				= 0.25f;
	public float HoldMaxMove			= 100f;
	public float SwipeStopTime			= 0.1f;
	public float StopMaxMove			= 5f;
	public float SwipeReverseMove		= 50f;
	public float VirtualStickDeadZone	= 50f;
	public float VirtualStickRange		= 300f;
	public float SwipeDirLengthX		= 20f;
	public float SwipeDirLengthY		= 40f;
	public float SecondaryDirectionGradient = 3f;
	public float AveragePosInterval		= 1f;
	public float IdealDeviceHeightInches	= 5.82f;
	public float IdealDevicePPI			= 264f;
	public float EditorDeviceHeightInches = 1.94f;
	public float SmallDeviceScaling		= 0f;
	public bool  AimOnSwipeStop			= false;
    public LogLevel DebugLog            = LogLevel.None;
    public bool  DebugDraw              = false;

	public const float BaseWidth		= 960f;
	public const float BaseHeight		= 640f;

	List<Rect> mIgnoreRects					= new List<Rect>();

	float mLastUpdateTime					= 0f;
	Phases[] mTouchPhase					= new Phases[mMaxTouches];
	float[] mTouchStartTimes				= new float[mMaxTouches];
	float[] mTouchStartTimesPrev			= new float[mMaxTouches];
	Vector2[] mTouchStartPositions			= new Vector2[mMaxTouches];
	Vector2[] mTouchPositions				= new Vector2[mMaxTouches];
	Vector2[] mTouchPositionsPrev			= new Vector2[mMaxTouches];

	Vector2[] mSwipeStartPositions			= new Vector2[mMaxTouches];
	Vector2[] mSwipePositionFurthest		= new Vector2[mMaxTouches];
	float[] mLastMovedTimes					= new float[mMaxTouches];
	bool mIsCancel							= false;

	bool mIsWeaponSelect					= false;
	int mWeaponSelectReleaseFrame			= -1;

	bool mIsWeaponSelectDirValid			= false;
	float mWeaponSelectDirTime				= 0.0f;
	Directions mWeaponSelectDirection;

	bool mIsAimStick						= false;

	struct TouchHistory
	{
		public Vector2 Position;
		public float Time;
	};

	Queue<TouchHistory>[] mTouchHistory		= new Queue<TouchHistory>[mMaxTouches];
	Vector2[] mTouchIntervalTotal			= new Vector2[mMaxTouches];
	Vector2[] mAveragedPosition				= new Vector2[mMaxTouches];

	bool mFastSwipe							= false;

	Vector2 mAimStickDir					= Vector2.zero;
	Vector2 mAimStickDelta					= Vector2.zero;
	Vector2 mAimBaseDelta					= Vector2.zero;
	bool[] mAimTouchActive					= new bool[2];
	bool mIsAimStickFire					= false;	// Only true first frame.
	bool mIsAimStickFireDown				= false;

	bool[,] mIsSwipeDir						= new bool[mMaxTouches, mMaxDirections];
	bool[,] mWasSwipeDir					= new bool[mMaxTouches, mMaxDirections];

	bool[] mIsIgnored						= new bool[mMaxTouches];
	bool mIsSwipeCancel						= false;

	/// <summary>
	/// Indexed by (int)TouchPhase, so it must stay in Unity's order Began, Moved, Stationary,
	/// Ended, Canceled; Ended and Canceled both map to Released.
	/// </summary>
	Phases[] mPhaseMap						= new Phases[5] { Phases.Pressed, Phases.Moved, Phases.Stationary, Phases.Released, Phases.Released };

	enum TapStates
	{
		None,
		Swipe,
		Tap,
		DoubleTap,
	}
	TapStates[] mTapStates					= new TapStates[mMaxTouches];

	float CachedPixelScale					= 0.0f;

    Phases[] newPhase                       = new Phases[mMaxTouches];
    Vector2[] newPos                        = new Vector2[mMaxTouches];
    Vector2[] newDeltaPos                   = new Vector2[mMaxTouches];

    public bool IsNone( int touch )
	{
		return mTouchPhase[touch] == Phases.None;
	}

	public bool IsPressed( int touch = 0 )
	{
		return mTouchPhase[touch] == Phases.Pressed;
	}

	public bool IsDown( int touch )
	{
		return mTouchPhase[touch] == Phases.Pressed ||
			   mTouchPhase[touch] == Phases.Moved ||
			   mTouchPhase[touch] == Phases.Stationary;
	}

	public bool IsReleased( int touch )
	{
		return mTouchPhase[touch] == Phases.Released;
	}

	public bool IsMoved( int touch )
	{
		return mTouchPhase[touch] == Phases.Moved;
	}

	public bool IsStationary( int touch )
	{
		return mTouchPhase[touch] == Phases.Stationary;
	}
	
	public bool IsDoubleTap( int touch = 0 )
	{
		return mTapStates[touch] == TapStates.DoubleTap;
	}

	public float TouchTime( int touch )
	{
		// Meaningful only while the touch is down or on its Released frame; in None the start time
		// is -1.
		return mLastUpdateTime - mTouchStartTimes[touch];
	}

	public Vector2 TouchPosition( int touch )
	{
		return mTouchPositions[touch];
	}

	public Vector2 TouchPositionPrev( int touch )
	{
		return mTouchPositionsPrev[touch];
	}

	public Vector2 TouchStartPosition( int touch )
	{
		return mTouchStartPositions[touch];
	}

	public Vector2 TouchDelta( int touch )
	{
		return mTouchPositions[touch] - mTouchStartPositions[touch];
	}

	public Vector2 TouchDeltaFrame( int touch )
	{
		return mTouchPositions[touch] - mTouchPositionsPrev[touch];
	}

	public Vector2 SwipeDelta( int touch )
	{
		return mTouchPositions[touch] - mSwipeStartPositions[touch];
	}

	// For constantHold tile selection we need to note when touches are taken away.
	//
	public bool IsCancel()
	{
		return mIsCancel;
	}

	public bool AreWeaponSelectionTouchesActive()
	{
		// -1 is the initial value and is set again when weapon selection starts. Once every finger
		// is lifted, the release frame is stored, so this stays true through that frame only. Aim
		// stick and swipes stay blocked during it.
		return ( mWeaponSelectReleaseFrame == -1 || Time.frameCount <= mWeaponSelectReleaseFrame );
	}

	public bool IsWeaponSelection()
	{
		return mIsWeaponSelect;
	}

	public bool GetWeaponSelectionDir( out Directions dir )
	{
		// Comparing against Time.time makes the report true only in the frame the direction was
		// chosen or changed, so callers see each selection once.
		if( mIsWeaponSelect && mIsWeaponSelectDirValid && mWeaponSelectDirTime == Time.time )
		{
			dir = mWeaponSelectDirection;
			return true;
		}

		dir = Directions.Up;
		return false;
	}

	public bool IsAimStick()
	{
		return mIsAimStick;
	}

	// Not using a Vector3 because FPS has a sprite directional offset.
	//
	public Vector2 AimStick
	{
		get { return mAimStickDir; }
	}

	public Vector2 AimStickDeltaFrame
	{
		get { return mAimStickDelta; }
	}

	public void AimStickReset()
	{
		mAimBaseDelta = Vector2.zero;
		mAimStickDir = Vector2.zero;
	}

	// Aim fire pressed this frame.
	//
	public bool IsAimStickFire()
	{
		return mIsAimStickFire;
	}

	// Aim down, including first press.
	//
	public bool IsAimStickFireDown()
	{
		return mIsAimStickFire || mIsAimStickFireDown;
	}

	public bool IsSwipeCancel()
	{
		return mIsSwipeCancel;
	}

	public bool IsSwipeDirection( Directions dir )
	{
		return mIsSwipeDir[0,(int)dir];
	}

	public bool IsSwipeUp()			{ return IsSwipeDirection( Directions.Up ); }
	public bool IsSwipeDown()		{ return IsSwipeDirection( Directions.Down ); }
	public bool IsSwipeLeft()		{ return IsSwipeDirection( Directions.Left ); }
	public bool IsSwipeRight()		{ return IsSwipeDirection( Directions.Right ); }
	public bool IsSwipeUpLeft()		{ return IsSwipeDirection( Directions.UpLeft ); }
	public bool IsSwipeUpRight()	{ return IsSwipeDirection( Directions.UpRight ); }
	public bool IsSwipeDownLeft()	{ return IsSwipeDirection( Directions.DownLeft ); }
	public bool IsSwipeDownRight()	{ return IsSwipeDirection( Directions.DownRight ); }

	public bool WasSwipeDirection( Directions dir )
	{
		return mWasSwipeDir[0,(int)dir];
	}

	public bool WasSwipeUp()		{ return WasSwipeDirection( Directions.Up ); }
	public bool WasSwipeDown()		{ return WasSwipeDirection( Directions.Down ); }
	public bool WasSwipeLeft()		{ return WasSwipeDirection( Directions.Left ); }
	public bool WasSwipeRight()		{ return WasSwipeDirection( Directions.Right ); }
	public bool WasSwipeUpLeft()	{ return WasSwipeDirection( Directions.UpLeft ); }
	public bool WasSwipeUpRight()	{ return WasSwipeDirection( Directions.UpRight ); }
	public bool WasSwipeDownLeft()	{ return WasSwipeDirection( Directions.DownLeft ); }
	public bool WasSwipeDownRight()	{ return WasSwipeDirection( Directions.DownRight ); }

	public bool WasFastSwipe()		{ return mFastSwipe; }

	//////
	////// Multi-Touch swipe functions.
	//////

	public bool IsSwipeDirection( int touches, Directions dir )
	{
		// True only when every touch below touches has latched dir during its current touch and at
		// least one fires it this frame. A touches of 0 gives false; it must not exceed
		// mMaxTouches.
		bool swipingInDir = false;

		// This could be unrolled a few different ways
		// I've tried to keep it so it can easily adjust to maxTouches.
		//
		for( int touch = 0; touch < touches; ++touch )
		{
			// Have not passed through this dir.
			//
			if( mWasSwipeDir[touch,(int)dir] == false )
			{
				return false;
			}

			// Currently swiping this dir.
			//
			swipingInDir |= mIsSwipeDir[touch,(int)dir];
		}

		return swipingInDir;
	}

	public bool IsSwipeUp( int touches )			{ return IsSwipeDirection( touches, Directions.Up ); }
	public bool IsSwipeDown( int touches )			{ return IsSwipeDirection( touches, Directions.Down ); }
	public bool IsSwipeLeft( int touches )			{ return IsSwipeDirection( touches, Directions.Left ); }
	public bool IsSwipeRight( int touches )			{ return IsSwipeDirection( touches, Directions.Right ); }
	public bool IsSwipeUpLeft( int touches )		{ return IsSwipeDirection( touches, Directions.UpLeft ); }
	public bool IsSwipeUpRight( int touches )		{ return IsSwipeDirection( touches, Directions.UpRight ); }
	public bool IsSwipeDownLeft( int touches )		{ return IsSwipeDirection( touches, Directions.DownLeft ); }
	public bool IsSwipeDownRight( int touches )		{ return IsSwipeDirection( touches, Directions.DownRight ); }

	//////
	////// End of multi-touch swipe functions.
	//////

	// Time since last swipe direction input.
	//
	public bool IsSwipeStopped( int touch )
	{
		// mLastMovedTimes is refreshed only by frames that move more than StopMaxMove, so this
		// turns true SwipeStopTime after the last such frame.
		return ( Time.time - mLastMovedTimes[touch] ) > SwipeStopTime;
	}
	
	// To be used ingame or in floating menus.
	// UX decision to either smother all touches when using UI or allow some stuff through.
	// Once touch exits an ignored area, still can't use it. Touch must be pressed & leave ignore bounds.
	// Prevents firing or weapon select if you start the player in the ignore bounds & drag out.
	//
	// Ignore regions are in BaseWidth/BaseHeight space. (not affected by PixelScale)
	//
	public void AddIgnoreRectangle( Rect ignore )
	{
		mIgnoreRects.Add( ignore );
	}
	
	public void RemoveIgnoreRectangle( Rect ignore )
	{
		mIgnoreRects.Remove( ignore );
	}

	// Ignore a specific touch.
	// Used to stop swipe motions from being processed if activation on a dynamic button.
	//
	public void IgnoreTouch( int touch )
	{
		// The flag is set only for a finger that is down and holds until Unity reports Ended or
		// Canceled. The phase drops straight to None with no Released frame, so no release, tap or
		// fire follows.
		if( IsDown( touch ) )
		{
			mIsIgnored[touch] = true;
		}

		// Register removal of touch so eg. weapon select stops.
		//
		mTouchPhase[touch] = Phases.None;
		mTouchHistory[touch].Clear();
	}

	// Rect(0,0) is BOTTOM left of viewport Rect(0,1) is TOP left.
	// Input.mousePosition.y is BOTTOM > TOP
	//
	public static Rect GUIRectToScreen( Rect gui )
	{
		Rect screen = gui;
		// Example: with BaseHeight 640, a rect at y 0 with height 100 maps to y 540.
		screen.y = TouchInput.BaseHeight - gui.y - gui.height;
		return screen;
	}

	// Inches.
	//
	public Vector2 DeviceDimensions
	{
		get { return new Vector2( Screen.width, Screen.height ) / PPI; }
	}

	// Pixels per inch.
	//
	public float PPI
	{
		// Screen.dpi is 0 when the platform cannot report it; 320 is used then.
		get { return Screen.dpi > 0 ? Screen.dpi : 320f; }
	}

	// RawScale is 0.0f-1.0f. ie: what % of the device is the screen.
	// ScreenHeight is height of the non-platform specific screen.
	//
	public float ScreenHeightInches
	{
		get { return ( Screen.height / PPI ); }
	}

	// In units of iPad. For scaling more accurately than PXI.
	// 1.0f on iPad/Kindle, < 1.0f on iPhone/Xoom, > 1.0f on Desktop.
	//
	float RelativeDeviceSize
	{
		get { return ScreenHeightInches / IdealDeviceHeightInches; }
	}

	// We usually scale values, but tiles can't be smaller than ipad or else the touch targets will be too small.
	// Instead we will adjust numbers down on smaller devices.
	// We need to scale perceived movement speed also.
	//
	float InverseRelativeDeviceSize
	{
		get { return IdealDeviceHeightInches / ScreenHeightInches; }
	}

	// size of viewport in pixels is: BaseWidth / PixelScale, BaseHeight / PixelScale.
	//
	public float PixelScale
	{
		get 
		{
			// Linearly interpolate between full scaling and half-scaling.
			//
			return ( IdealDevicePPI / PPI ) * Mathf.Lerp( 1f, InverseRelativeDeviceSize, SmallDeviceScaling );
		}
	}

	public void Awake()
	{
		// A second instance only logs; Instance keeps pointing at the first.
		if( Instance == null ) { Instance = this; }
		else                   { Debug.LogError( "Multiple TouchInput instances created." ); }

	    DMDebug.Log( "Touch Input: PPI: {0} Screen Dimensions: {1:F2}\" x {2:F2}\" Relative to iPad: {3:F2} Pixel Scale: {4:F3}", 
			     PPI, DeviceDimensions.x, DeviceDimensions.y, RelativeDeviceSize, PixelScale );

		for( int i = 0; i < mMaxTouches; ++i )
		{
			mTouchPhase[i] = Phases.None;
			mTouchStartTimes[i] = -1f;
			mTouchStartTimesPrev[i] = -1f;
			mTouchStartPositions[i] = Vector2.zero;
			mSwipeStartPositions[i] = Vector2.zero;
			mSwipePositionFurthest[i] = Vector2.zero;
			mTouchPositions[i] = Vector2.zero;
			mTouchPositionsPrev[i] = Vector2.zero;
			mTouchHistory[i] = new Queue<TouchHistory>( mMaxTouchHistory );
		}

		// Read once here, so later changes to SmallDeviceScaling or the PPI fields do not affect
		// touch coordinates.
		CachedPixelScale = PixelScale;
	}

	public void Start()
	{
	}

    // Grabbing input both in Update & LateUpdate is bugged for some iOS devices.
    // 
    // The unity fix is to grab input in Update, process in LateUpdate.
    // That is called by ProcessInputs. 
    public void ProcessTouches()
    {
        for( int i = 0; i < mMaxTouches; ++i )
        {
            newPhase[i] = Phases.None;
            newPos[i] = mTouchPositions[i];
        }

        mLastUpdateTime = Time.time;

        // Process all touches
        // 
        string logstr = String.Empty;
        // Only the first two touches Unity lists are read, and any with fingerId 2 or more is
        // skipped, so fingerId can index the arrays directly.
        for( int t = 0, count = Math.Min( Input.touchCount, mMaxTouches ); t < count; ++t )
        {
            Touch touch = Input.GetTouch( t );

            // HACK: We will only look at the first two touches at the moment... Extra touches cause it to miss the touches we are interested in...
            //
            if( touch.fingerId >= mMaxTouches )
            {
                continue;
            }

            if( mIsIgnored[touch.fingerId] )
            {
                if( touch.phase == TouchPhase.Ended ||
                    touch.phase == TouchPhase.Canceled )
                {
                    mIsIgnored[touch.fingerId] = false;
                }
            }
            else if( !IsTouchIgnored( touch.position ) )
            {
                if( DebugLog == LogLevel.Verbose )
                {
                    logstr += String.Format( "Touch{0}: phase {1} pos {2} dp {3} dt {4}", 
                                         touch.fingerId, touch.phase, touch.position, touch.deltaPosition, touch.deltaTime );
                }

                newPhase[touch.fingerId] = mPhaseMap[(int)touch.phase];
                newPos[touch.fingerId] = touch.position * CachedPixelScale;
                newDeltaPos[touch.fingerId] = touch.deltaPosition * CachedPixelScale;
            }
        }

        if( (int)DebugLog > (int)LogLevel.None && logstr != String.Empty )
        {
            Debug.Log( logstr );
        }

        // Integrate touch events into our own state.
        // 
        for( int i = 0; i < mMaxTouches; ++i )
        {
            if( newPhase[i] != Phases.None )
            {
                // Also change stationary to pressed when coming off ignored state.
                //
                if ( mTouchPhase[i] == Phases.None )
                {
                    mTouchPhase[i] = Phases.Pressed;
                }
                else
                {
                    mTouchPhase[i] = newPhase[i];
                }
            }
            else
            {
                // If don't say anything about it, say we've released it.
                //
                if( mTouchPhase[i] == Phases.Pressed ||
                    mTouchPhase[i] == Phases.Moved ||
                    mTouchPhase[i] == Phases.Stationary )
                {
                    mTouchPhase[i] = Phases.Released;
                }

                // No one else done; say we've moved past released state.
                //
                else if( mTouchPhase[i] == Phases.Released )
                {
                    mTouchPhase[i] = Phases.None;
                    mTouchHistory[i].Clear();
                }
            }

            mTouchPositionsPrev[i].x = mTouchPositions[i].x;
            mTouchPositionsPrev[i].y = mTouchPositions[i].y;

            if( IsPressed( i ) )
            {
                mTouchPositions[i] = newPos[i];
                // Start and previous positions are backed off by the first frame's delta, so
                // movement made before the press registered still counts in TouchDelta.
                mTouchPositionsPrev[i] = newPos[i] - newDeltaPos[i];
                mTouchStartTimes[i] = mLastUpdateTime;
                mTouchStartPositions[i] = newPos[i] - newDeltaPos[i];
                mSwipeStartPositions[i] = mSwipePositionFurthest[i] = mTouchStartPositions[i];
            }
            else if( IsDown( i ) )
            {
                mTouchPositions[i] = newPos[i];
            }
            else if( IsReleased( i ) )
            {
                mTouchPositions[i] = newPos[i];
                // Kept so UpdateDoubleTap can compare the next press start against this one.
                mTouchStartTimesPrev[i] = mTouchStartTimes[i];
            }
            else if( IsNone(i) )
            {
                mTouchPositions[i] = Vector2.zero;
                mTouchPositionsPrev[i] = Vector2.zero;
                mTouchStartTimes[i] = -1f;
                mTouchStartPositions[i] = Vector2.zero;
            }

            // Update historical positions.
            //
            if ( IsDown( i ) )
            {
                Queue<TouchHistory> history = mTouchHistory[i];

                // Remove all outdated entries.
                //
                if( history.Count > 0 )
                {
                    // Entries older than AveragePosInterval seconds leave the window, and their
                    // positions are subtracted from the running total.
                    while ( history.Count > 0 && history.Peek().Time < ( Time.time - AveragePosInterval ) )
                    {
                        TouchHistory removal = history.Dequeue();
                        mTouchIntervalTotal[i] -= removal.Position;
                    }
                }

                // Add new position.
                //
                history.Enqueue( new TouchHistory { Position = mTouchPositions[i], Time = mLastUpdateTime } );
                mTouchIntervalTotal[i] += mTouchPositions[i];

                mAveragedPosition[i] = mTouchIntervalTotal[i] / history.Count;
            }
        }

        if( DebugLog == LogLevel.Verbose )
        {
            string logverbose = string.Empty;

            for( int i = 0; i < mMaxTouches; ++i )
            {
                if( !IsNone( i ) )
                {
                    logverbose += string.Format( " [{0}]: {1} {2}", i, mTouchPhase[i], mTouchPositions[i] );
                }
            }

            if( logverbose != string.Empty )
            {
                Debug.Log( "Time: " + Time.time + logverbose );
            }
        }

        // Update features.
		//
        UpdateWeaponSelection();
        UpdateAimStick();
        UpdateSwipeDirection();
        UpdateDoubleTap();
    }

    #region TouchInput Features

    bool IsTouchIgnored( Vector2 screenPos )
    {
        // Are either to be ignored?
        // 
        bool ignored = false;
        foreach( Rect rect in mIgnoreRects )
        {
            if( rect.Contains( screenPos ) )
            {
                ignored = true;
                break;
            }
        }
        return ignored;
    }

	void UpdateWeaponSelection()
	{
		// Weapon selection cannot be active while aim-stick is in use.
		//
		if( mIsAimStick )
		{
			mIsWeaponSelect = false;
			mIsWeaponSelectDirValid = false;
			mWeaponSelectDirTime = 0f;
			return;
		}

		// Don't want to allow aim stick firing when the player takes their hand off.
		//
		if( AreWeaponSelectionTouchesActive() && !IsDown( 0 ) && !IsDown( 1 ) )
		{
			mWeaponSelectReleaseFrame = Time.frameCount;
			mIsWeaponSelect = false;
			mIsWeaponSelectDirValid = false;
			mWeaponSelectDirTime = 0f;

			IgnoreTouch( 0 );
			IgnoreTouch( 1 );
			return;
		}

		if( mIsWeaponSelect )
		{
			// Once lift either finger weapon select must stop.
			//
			if( !IsDown( 1 ) || !IsDown( 0 ) )
			{
				mIsWeaponSelect = false;
				mIsWeaponSelectDirValid = false;
				mWeaponSelectDirTime = 0f;
				return;
			}

			// Either may move during selection.
			//
			Vector2 delta1 = TouchDelta( 0 );
			Vector2 delta2 = TouchDelta( 1 );

			// If pan finger A but keep B stationary then fold back.
			//
			bool deltaGoesTo0 = ( Mathf.Max( Mathf.Abs( delta1.x ), Mathf.Abs( delta1.y ) ) < 
								  Mathf.Max( Mathf.Abs( delta2.x ), Mathf.Abs( delta2.y ) ) );

			Vector2 delta = deltaGoesTo0 ? delta2 : delta1;
			bool isSelectionDir = false;
			Directions dir = Directions.Up;
			
			// x is tested first, so a diagonal drag past 60 on both axes selects Left or Right.
			if( Mathf.Abs( delta.x ) > WeaponSelectDistThreshold )
			{
				isSelectionDir = true;
				dir = ( delta.x > 0f ) ? Directions.Right : Directions.Left;
			}
			else if( Mathf.Abs( delta.y ) > WeaponSelectDistThreshold )
			{
				isSelectionDir = true;
				dir = ( delta.y > 0f ) ? Directions.Up : Directions.Down;
			}

			if( isSelectionDir )
			{
				// Track first weapon selected only.
				//
				bool updatedDir = !mIsWeaponSelectDirValid || ( dir != mWeaponSelectDirection );

				if( updatedDir )
				{
					mIsWeaponSelectDirValid = true;
					mWeaponSelectDirTime = Time.time;
				    mWeaponSelectDirection = dir;
				}

				int selectIndex = deltaGoesTo0 ? 1 : 0;      // The finger we want.to use fro offset is the stationary one.
				int offsetIndex = deltaGoesTo0 ? 0 : 1;

				// Always update finger 1 as we want to use that as our "start" position. Finger 2 is fixed.
				//
				mTouchStartPositions[offsetIndex] = mTouchPositions[offsetIndex];

				// Move finger 1 so full threshold way moved to select new weapon, so repeated selections not possible until hit threshold again.
				//
				switch( dir )
				{
					case Directions.Up:     mTouchStartPositions[selectIndex].x = mTouchPositions[selectIndex].x;
											mTouchStartPositions[selectIndex].y = mTouchPositions[selectIndex].y - WeaponSelectDistThreshold;
											break;
					case Directions.Down:   mTouchStartPositions[selectIndex].x = mTouchPositions[selectIndex].x;
											mTouchStartPositions[selectIndex].y = mTouchPositions[selectIndex].y + WeaponSelectDistThreshold;
											break;
					case Directions.Left:   mTouchStartPositions[selectIndex].y = mTouchPositions[selectIndex].y;
											mTouchStartPositions[selectIndex].x = mTouchPositions[selectIndex].x + WeaponSelectDistThreshold;
											break;
					case Directions.Right:  mTouchStartPositions[selectIndex].y = mTouchPositions[selectIndex].y;
											mTouchStartPositions[selectIndex].x = mTouchPositions[selectIndex].x - WeaponSelectDistThreshold;
											break;
				}
			}
		}
		else if( IsPressed( 1 ) )
		{
			// Finger 0's start time is -1 when it is not down, so the gap exceeds 0.1 s and a lone
			// second finger never starts weapon selection.
			float touchTimeDiffToOne = Mathf.Abs( mTouchStartTimes[0] - mTouchStartTimes[1] );

			if( touchTimeDiffToOne <= WeaponSelectStartTimeTolerance )
			{
				mIsWeaponSelect = true;
				mWeaponSelectReleaseFrame = -1;
				mIsWeaponSelectDirValid = false;
			}
		}
	}

	void UpdateAimStick()
	{
		// Disabled during tutorial and other events.
		//
		if( !Configuration.IsEnabled( Configuration.Features.AimStick ) )
		{
			return;
		}

		// Weapon selection cannot be active while aim-stick is in use.
		//
		if( AreWeaponSelectionTouchesActive() )
		{
			mIsAimStick = false;
			return;
		}

		if( !mIsAimStick )
		{
			// Check for going into aimstick mode.
			//
			if( IsDown( 0 ) )
			{
				// A long-press in a non-moving position turns into virtual stick initially straight away.
				//
				if( TouchTime( 0 ) >= SingleTapTime && TouchDelta( 0 ).sqrMagnitude < ( HoldMaxMove * HoldMaxMove ) )
				{
					mIsAimStick = true;
				}
				// Attempt to turn game back into normal movement if a swipe is done.
				//
				else if( !WasSwipeLeft() && !WasSwipeRight() )
				{
					if( TouchTime( 0 ) >= HoldTime )
					{
						mIsAimStick = true;
					}
				}
				else if( AimOnSwipeStop )
				{
					if( IsSwipeStopped( 0 ) )
					{
						mIsAimStick = true;
					}
				}
			}

			if( mIsAimStick )
			{
				for( int t = 0; t < mMaxTouches; ++t )
				{
					mAimTouchActive[t] = false;
				}
			}
		}
		else if( mIsAimStick && !IsDown( 0 ) && !IsReleased( 0 ) )
		{
			// Allow switching immediately into swipe mode if the touch is moved in a stationary way.
			//
			mIsAimStick = false;
		}
		else
		{
			Vector2 delta1 = TouchDelta( 0 );
			Vector2 delta2 = Vector2.zero;

			// Support either finger being down
			//
			if( Configuration.IsEnabled( Configuration.Features.DualAimStick ) )
			{
				// Fire position.
				//
				if( IsDown( 1 ) || IsReleased( 1 ) )
				{
					Vector2 delta = TouchDelta( 1 ) ;

					if( IsReleased( 1 ) )
					{
						// mAimBaseDelta keeps each finger's travel after it lifts, so the stick
						// resumes from its last offset. Example: drag 80 right and lift, giving
						// base (80,0). Press again and drag 20 up, and the stick is (80,20).
						mAimBaseDelta += delta;
					}
					else
					{
						delta2 = delta;
					}
				}
			}

			// Update fire status.
			//
			mIsAimStickFire = IsPressed( 1 );
			mIsAimStickFireDown = IsDown( 1 );

			if( IsReleased( 0 ) )
			{
				// Make base position permanent on release.
				//
				mAimBaseDelta += delta1;
			}
			else
			{
				Vector2 aimStick = mAimStickDir;
				mAimStickDir = mAimBaseDelta + delta1 + delta2;
				mAimStickDelta = mAimStickDir - aimStick;
			}
		}
	}

	/// <summary>
	/// Elliptical threshold, with x divided by SwipeDirLengthX and y by SwipeDirLengthY. With 20
	/// and 40, (20,0) is a swipe and (0,39) is not. (15,30) gives 0.5625 + 0.5625 = 1.125, so it is
	/// a swipe.
	/// </summary>
	public bool IsSwipe( Vector2 delta )
	{
		delta.x /= SwipeDirLengthX;
		delta.y /= SwipeDirLengthY;
		return delta.sqrMagnitude >= ( 1f * 1f );
	}

	// Register as keypresses to track direction changes.
	//
	void UpdateSwipeDirection()
	{
		for( int t = 0; t < mMaxTouches; ++t )
		{
			for( int d = 0; d < mMaxDirections; ++d )
			{
				mIsSwipeDir[t,d] = false;
			}
		}

		mIsSwipeCancel = false;
		mFastSwipe = false;
		
		if( !Configuration.IsEnabled( Configuration.Features.SwipeMovement ) )
		{
			return;
		}
 
		// Weapon selection cannot be active while aim-stick is in use.
		//
		if( AreWeaponSelectionTouchesActive() )
		{
			return;
		}

		for( int i = 0; i < mMaxTouches; ++i )
		{
			Vector2 delta = SwipeDelta( i );
			bool isSwipe = IsSwipe( delta );

			if( IsDown( i ) )
			{
				// Track if current swipe is further than previous ones and keep most extreme one.
				//
				if( delta.sqrMagnitude > ( mSwipePositionFurthest[i] - mSwipeStartPositions[i] ).sqrMagnitude )
				{
					mSwipePositionFurthest[i] = mTouchPositions[i];
				}

				// Update swipe start position if they are swiping in the other direction.
				//
				if( Configuration.IsEnabled( Configuration.Features.SwipeReversal ) && isSwipe )
				{
					Vector2 dup = mTouchPositions[i] - mSwipePositionFurthest[i];
					// Distance travelled back from the furthest point, against the swipe's
					// direction. Example: swiping right to x 100 then back to x 40 gives delta
					// (40,0) and dup (-60,0), so reverse is 60. Above 50, the swipe restarts from
					// the previous frame's position and its directions unlatch, letting Left fire.
					float reverse = -Vector2.Dot( dup, delta.normalized );
					
					// Current position has passed the threshold to count as a reverse.
					//
					if( reverse > SwipeReverseMove )
					{
						// Set new swipe start position & current position as the safest entry point.
						//
						mSwipeStartPositions[i] = mTouchPositionsPrev[i];
						mSwipePositionFurthest[i] = mTouchPositions[i];
						delta = SwipeDelta( i );
						
						// Instantly invalidate any swipe directions as we did them wrong.
						//
						for( int d = 0; d < mMaxDirections; ++d )
						{
							mWasSwipeDir[i,d] = false;
							mIsSwipeDir[i,d] = false;
						}
					}
				}

				if( TouchDeltaFrame( 0 ).sqrMagnitude > ( StopMaxMove * StopMaxMove ) )
				{
					mLastMovedTimes[i] = Time.time;
				}
			}
			else
			{
				mSwipePositionFurthest[i] = mTouchPositions[i];
			}

			if( IsDown( i ) || IsReleased( i ) )
			{
				// There turn into directions.
				//
				if( isSwipe )
				{
					// Simple directions.
					//
					Directions dir;
					// Ties on |x| and |y| go to Up or Down. Positive y is Up because Unity touch
					// positions start at the bottom left.
					if( Mathf.Abs( delta.x ) > Mathf.Abs( delta.y ) )
					{
						dir = ( Mathf.Sign( delta.x ) > 0 ) ? Directions.Right : Directions.Left;
					}
					else
					{
						dir = ( Mathf.Sign( delta.y ) > 0 ) ? Directions.Up : Directions.Down;
					}
					
					// Only register as held when triggered.
					//
					if( !mWasSwipeDir[i,(int)dir] )
					{
						mIsSwipeDir[i,(int)dir] = true;	
						mWasSwipeDir[i,(int)dir] = true;
					}

					if( Configuration.IsEnabled( Configuration.Features.DiagonalSwipes ) )
					{
						// Check if we've swiped in a secondary direction. 
						// Only worry about non-dead axis. (Math.Abd > 0)
						//
						if( Mathf.Abs( delta.x ) > 0 )
						{
							// With SecondaryDirectionGradient 3, a diagonal fires for slopes
							// between 1/3 and 3, about 18 to 72 degrees from horizontal. Example:
							// delta (30,20) has slope 0.67 and fires Right and UpRight together.
							float directionGradient = Mathf.Abs( delta.y ) / Mathf.Abs( delta.x );
							if( directionGradient >= ( 1f / SecondaryDirectionGradient ) &&
								directionGradient <= ( SecondaryDirectionGradient ) )
							{
								Directions d2 = ( delta.x > 0 ) ? Directions.UpRight : Directions.UpLeft;
								
								if( delta.y < 0 )
								{
									d2 = ( delta.x > 0 ) ? Directions.DownRight : Directions.DownLeft;
								}
								
								// Only register as held when triggered.
								//
								if( !mWasSwipeDir[i,(int)d2] )
								{
									mIsSwipeDir[i,(int)d2] = true;	
									mWasSwipeDir[i,(int)d2] = true;
								}
							}
						}
					}
				}
			}

			// Quick sleep swipe only of one finger down (so we don't swipe with 2 and cancel acidentally).
			//
			if( IsReleased( i ) )
			{
				if( i == 0 )
				{
					// 0 still down from previous actions, so a quick release is a cancel.
					//
					if( TouchTime( 0 ) < SingleTapTime && !isSwipe )
					{
						mIsSwipeCancel = true;
					}
				}
				
				// Very quick swipe only occurs when swipe finger released.
				//
				if( TouchTime( i ) < FastSwipeTime && isSwipe )
				{
					mFastSwipe = true;
				}
			}

			// Get ready for next frames even if no new presses registered.
			//
			if( IsNone( i ) )
			{
				for( int d = 0; d < mMaxDirections; ++d )
				{
					mWasSwipeDir[i,d] = false;
				}
			}
		}

		if( (int)DebugLog > (int)LogLevel.None )
		{
			string logdir = string.Empty;
			for( int d = 0; d < mMaxDirections; ++d )
			{
				if( mIsSwipeDir[0,d] ) 
				{
					logdir += ((Directions)d).ToString() + " ";
				}
			}

			if( mIsSwipeCancel )
			{
				logdir += "Cancel ";
			}

			if( mFastSwipe )
			{
				logdir += "FastSwipe ";
			}

			if( logdir != string.Empty )
			{
				Debug.Log( "Swipes: " + logdir );
			}
		}
	}

	// Check if we know we've just double-tapped so can immediately float to safety.
	// Ignore double taps if currently swiping.
	//
	void UpdateDoubleTap()
	{
		string logdir = null;
		
		if( (int)DebugLog > (int)LogLevel.None )
		{
			logdir = string.Empty;
		}
		
		for( int i = 0; i < mMaxTouches; ++i )
		{
			TapStates prevState = mTapStates[i];
			
			// One state machine per finger. DoubleTap lasts a single frame and returns to None.
			// Tap has no timeout and waits for another press or a swipe.
			switch( mTapStates[i] )
			{
				case TapStates.None:
				case TapStates.Swipe:
					
					if( IsPressed( i ) )
					{
						mTapStates[i] = TapStates.Tap;
					}
					break;
					
				case TapStates.Tap:
					
					// Going into swipe state.
					//
					Vector2 deltaPos = TouchDelta( i );
					if( IsSwipe( deltaPos ) )
					{
						mTapStates[i] = TapStates.Swipe;
					}

					// Going into double tap..
					//
					if( IsPressed( i ) )
					{
						// Measured from press start to press start. Example: presses at 1.00 s and
						// 1.20 s differ by 0.20, under DoubleTapTime 0.25, so this is a DoubleTap.
						// A slower press leaves the state at Tap and becomes the reference for the
						// next press.
						if( ( mTouchStartTimes[i] - mTouchStartTimesPrev[i] ) < DoubleTapTime )
						{
							mTapStates[i] = TapStates.DoubleTap;
						}
						else // Otherwise is now single-tap which is registered when they press the "fire" button.
						{
						}
					}
					
					break;

				case TapStates.DoubleTap:
				
					mTapStates[i] = TapStates.None;
					break;
			}		
			
			if( (int)DebugLog > (int)LogLevel.None && prevState != mTapStates[i] )
			{
				logdir += string.Format( "Tap({0}): {1} ", i, mTapStates[i] );
			}		
		}
		
		if( (int) DebugLog > (int)LogLevel.None && logdir != null && logdir != string.Empty )
		{
			Debug.Log( logdir );
		}
	}

	#endregion
}
