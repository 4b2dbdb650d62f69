/*
 * Moves a character through the ordered points of a movement path as an AI state. Update runs
 * either the patrol or the pause phase, then reapplies the move type for the current alert level.
 * Patrol steers CSMovement toward the cached target transform. On arrival, OnArrived may start a
 * timed idle or a pushed animation, and GoToNextPoint picks the next index according to the path
 * pattern. Index, direction, phase, target and pause deadline are shared across these methods.
 * Exit saves the character's position so that re-entering nearby resumes progress instead of
 * restarting at point 0.
 */
using System;
using UnityEngine;

/// <summary>
/// Coordinates a character's movement along a set of points. 
/// The points are transforms in space that the character will move between while patrolling.
/// This places limitations on what the character can do and is meant for simple path traversal.
/// If more complex behavior is needed, it should probably be implemented as a different
/// state that activates instead of this state.
/// </summary>
public class AIPathFollow : AIController.AIFSM.AIState {

    #region Constants/Enums

    /// <summary>
    /// Patrol steers toward the target. Pause waits for both the deadline and an interruptible
    /// animation state before moving again.
    /// </summary>
    public enum Phase {
        Patrol,
        Pause
    }

    /// <summary>
    /// Compared squared (0.0625) against the flattened offset to the target, and also used as the
    /// radius of the debug sphere.
    /// </summary>
    public const float PathPointTolerance = 0.25f;

    #endregion

    AIMovementPath mCurrentPath;
    int mCurrentIndex;
    /// <summary>
    /// Added to mCurrentIndex on each arrival: +1 forward, -1 backward, and 0 once a StopAtEnd path
    /// reaches an end, which makes DoneFollowingPath true.
    /// </summary>
    int mCurrentDirection = 1;
    Phase mPhase;
    /// <summary>
    /// Cached transform of CurrentPoint, refreshed by ResetFollowState and after every arrival.
    /// While it is null, UpdatePatrol does nothing.
    /// </summary>
    Transform mCurrentTarget;
    /// <summary>
    /// Zero means no saved exit, so the next Enter restarts from point 0.
    /// </summary>
    Vector3 mLastExitPosition = Vector3.zero;
    /// <summary>
    /// Time.time value after which a pause may end.
    /// </summary>
    float mPauseOverTime;
    CSMovement mCSMovement;

    // Used if no AIMovementPath:
    readonly CSMovement.MoveTypes DefaultNormalMoveType = CSMovement.MoveTypes.Patrol;
    /// <summary>
    /// Fallback move types used while no path is assigned.
    /// </summary>
    readonly CSMovement.MoveTypes DefaultAlertMoveType = CSMovement.MoveTypes.Run;

    #region Constructor

    public AIPathFollow(AIController.AIFSM fsm, Character Character, AIController Controller)
        : base(fsm, Character, Controller) {

    }

    #endregion

    #region Properties

    public AIMovementPath CurrentPath {
        get {
            return mCurrentPath;
        }
        // Assigning the path that is already set keeps progress. A different path restarts at
        // index 0, moving forward, in Patrol.
        set {
            if(mCurrentPath != value) {
                mCurrentPath = value;
                ResetFollowState();
            }
        }
    }

    public AIPathPoint CurrentPoint {
        get {
            // An out-of-range index or a missing path gives null rather than throwing.
            if(CurrentPath != null && CurrentPath.PathPoints != null && mCurrentIndex < CurrentPath.PathPoints.Count && mCurrentIndex >= 0) {
                return CurrentPath.PathPoints[mCurrentIndex];
            }
            return null;
        }
    }

    public Transform CurrentPointTransform {
        get {
            AIPathPoint lCurPoint = CurrentPoint;
            return lCurPoint != null ? lCurPoint.transform : null;
        }
    }

    public bool DoneFollowingPath {
        get {
            return mCurrentDirection == 0;
        }
    }

    #endregion

    #region State Methods

    /// <summary>
    /// Once a StopAtEnd path is finished, this stays false until a different path is assigned,
    /// because that is what restores direction 1.
    /// </summary>
    public override bool ShouldActivate() {
        return (CurrentPath != null && CurrentPath.gameObject.activeInHierarchy
                && CurrentPath.ValidatePath(false) && CurrentPath.enabled
                && !DoneFollowingPath);
    }

    protected override void Enter(FSMState PreviousState) {
        // Resume check: exiting at (3,0,0) and re-entering at (3.8,0,0) gives 0.64, which is at
        // most 1, so progress is kept. Re-entering at (5,0,0) gives 4, so following restarts.
        if(mLastExitPosition == Vector3.zero || (mLastExitPosition - mCharacter.transform.position).sqrMagnitude > 1) {
            ResetFollowState();
        }
        mLastExitPosition = Vector3.zero;

        // A pause interrupted by Exit is not resumed, and mCSMovement is only fetched here, so
        // Update needs Enter to have run first.
        mPhase = Phase.Patrol;
        mCSMovement = mCharacter.State<CSMovement>();
    }

    protected override void Exit(FSMState NewState) {
        mLastExitPosition = mCharacter.transform.position;
    }

    #endregion

    #region State Control

    private CSMovement.MoveTypes GetMoveTypeForAlertState() {
        // This relies on the enum order: Surprised and anything below it use the normal move
        // type, and everything above uses the alert type.
        if(mAIController.AlertState <= AIController.AlertStates.Surprised) {
            return CurrentPath != null ? CurrentPath.NormalMoveType : DefaultNormalMoveType;
        }
        else {
            return CurrentPath != null ? CurrentPath.AlertMoveType : DefaultAlertMoveType;
        }
    }

    /// <summary>
    /// Starts the movement state with a move type. SetMovementBasedOnAlert only changes the type on
    /// whatever movement state exists.
    /// </summary>
    private void ActivateMovement() {
        mCSMovement.Activate(GetMoveTypeForAlertState());
    }

    private void SetMovementBasedOnAlert() {
        mCSMovement.MoveType = GetMoveTypeForAlertState();
    }

    #endregion

    #region Update Methods

    public override void Update() {
        switch(mPhase) {
            case Phase.Patrol:
                UpdatePatrol();
                break;
            case Phase.Pause:
                UpdatePause();
                break;
        }
        // Runs in both phases, so an alert change switches speed mid-patrol.
        SetMovementBasedOnAlert();
    }

    private void UpdatePatrol() {
        if(mCurrentTarget != null) {
            var lDirToTarget = mCurrentTarget.position - mCharacter.transform.position;
            // In snap mode only the offset along the plane's right axis counts. Otherwise the
            // component along the character's up axis is removed, so height differences do not
            // block arrival.
            if (mCharacterAnim.IsSnapToMovementPlane) {
                lDirToTarget = Vector3.Project(lDirToTarget, mCharacterAnim.MovementPlaneRight);
            }
            else {
                lDirToTarget -= Vector3.Project(lDirToTarget, mCharacter.transform.up);
            }

            if(lDirToTarget.sqrMagnitude <= PathPointTolerance * PathPointTolerance) {
                OnArrived();
                // The target is now the next point. The raw, unflattened offset is only used for
                // the direction sign below.
                lDirToTarget = mCurrentTarget.position - mCharacter.transform.position;
            }
            else if(!mCSMovement.IsActive()) {
                ActivateMovement();
            }

            // Snap mode drives a fixed direction along the plane axis, signed by the dot product.
            // Otherwise CSMovement is handed the destination itself.
            if (mCharacterAnim.IsSnapToMovementPlane) {
                if (Vector3.Dot(lDirToTarget, mCharacterAnim.MovementPlaneRight) > 0) {
                    mCSMovement.Direction = mCharacterAnim.MovementPlaneRight;
                }
                else {
                    mCSMovement.Direction = -mCharacterAnim.MovementPlaneRight;
                }
            }
            else
                mCSMovement.Destination = mCurrentTarget.position;
        }
    }

    private void OnArrived() {
        AIPathPoint lCurrentPoint = CurrentPoint;
        if(lCurrentPoint) {
            // A pause lasts a random time between PatrolPauseMin and PatrolPauseMax, e.g. 2–5 s,
            // starting from arrival.
            if(lCurrentPoint.PatrolPauseMax > 0) {
                // Start pausing:
                mPhase = Phase.Pause;
                mPauseOverTime = Time.time + UnityEngine.Random.Range(lCurrentPoint.PatrolPauseMin, lCurrentPoint.PatrolPauseMax);
                mCharacter.State<CSIdle>().Activate();
            }
            // If no timed pause was set, the old deadline has already passed, so the pause ends as
            // soon as CSPlayAnimation is interruptible.
            if(lCurrentPoint.ShouldPlayAnimation(mAIController)) {
                mPhase = Phase.Pause;
                int lIndex = UnityEngine.Random.Range(0, lCurrentPoint.AnimationList.Length);
                var lVariation = lCurrentPoint.AnimationList[lIndex];
                Transform lSync = lCurrentPoint.AnimationWorldSync ? lCurrentPoint.transform : null;
                mCharacter.State<CSPlayAnimation>().Push(lVariation.Animation, lSync);
            } else {
                // The animation-point subtype is only consulted when the base point declines to
                // play an animation.
                AIAnimationPathPoint lCurrentAnimPoint = lCurrentPoint as AIAnimationPathPoint;
                if (lCurrentAnimPoint != null && lCurrentAnimPoint.IsValid(mAIController)) {
                    mPhase = Phase.Pause;
                    int lIndex = UnityEngine.Random.Range(0, lCurrentAnimPoint.Animations.Length);
                    var lVariation = lCurrentAnimPoint.Animations[lIndex];
                    Transform lSync = lCurrentAnimPoint.WorldSync ? lCurrentAnimPoint.transform : null;
                    mCharacter.State<CSPlayAnimation>().Push(lVariation.Animation, lSync);
                }
            }

        }

        // The index advances even when pausing, so the pause ends already aimed at the following
        // point.
        GoToNextPoint();
        mCurrentTarget = CurrentPointTransform;
    }

    /// <summary>
    /// Advances the current index to the next point, following the path's pattern
    /// (back and forth, loop or stop at the end).
    /// </summary>
    private void GoToNextPoint() {
        // With 4 points at index 3 moving forward, BackAndForth goes to 2 with direction -1, Loop
        // goes to 0, and StopAtEnd stays at 3 with direction 0. At index 0 moving backward,
        // BackAndForth goes to 1, Loop goes to 3 keeping -1, and StopAtEnd stays at 0.
        var lNextIndex = mCurrentIndex + mCurrentDirection;
        // With zero points every branch yields 0, and the range check below logs an error.
        var lPointCount = CurrentPath.PathPoints.Count;

        if(lNextIndex >= lPointCount) {
            switch(CurrentPath.PathPattern) {
                case AIMovementPath.PathPatternType.BackAndForth:
                    // A single-point path gives Max(-1, 0) = 0, staying on that point.
                    lNextIndex = Mathf.Max(lPointCount - 2, 0);
                    mCurrentDirection = -1;
                    break;
                case AIMovementPath.PathPatternType.Loop:
                    lNextIndex = 0;
                    mCurrentDirection = 1;
                    break;
                case AIMovementPath.PathPatternType.StopAtEnd:
                    lNextIndex = mCurrentIndex; // Same point!
                    mCurrentDirection = 0;
                    break;
            }
        }
        else if(lNextIndex < 0) {
            switch(CurrentPath.PathPattern) {
                case AIMovementPath.PathPatternType.BackAndForth:
                    lNextIndex = lPointCount > 1 ? 1 : 0;
                    mCurrentDirection = 1;
                    break;
                case AIMovementPath.PathPatternType.Loop:
                    lNextIndex = Mathf.Max(lPointCount - 1, 0);
                    break;
                case AIMovementPath.PathPatternType.StopAtEnd:
                    lNextIndex = 0; // Same point!
                    mCurrentDirection = 0;
                    break;
            }
        }
        mCurrentIndex = lNextIndex;

        // Sanity (since we mess around with the index a bit):
        if(mCurrentIndex < 0 || mCurrentIndex >= lPointCount) {
            Debug.LogError("Error in AIMovementPath.GoToNextPoint(), next point out of index range.");
        }
    }

    private void ResetFollowState() {
        mCurrentIndex = 0;
        mCurrentDirection = 1;
        mPhase = Phase.Patrol;
        mPauseOverTime = 0;
        mCurrentTarget = CurrentPointTransform;
    }

    /// <summary>
    /// Activate is called without a move type. Update sets the type right after this returns.
    /// </summary>
    private void UpdatePause() {
        if(mPauseOverTime < Time.time && mCharacter.State<CSPlayAnimation>().IsInterruptible()) {
            mPhase = Phase.Patrol;
            mCSMovement.Activate();
        }
    }

    #endregion

    #region Debug Code

    public override void OnDrawGizmos() {
        if(mCurrentTarget != null) {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(mCurrentTarget.position, PathPointTolerance);
        }
    }

    #endregion

}
