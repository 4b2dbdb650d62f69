/*
 * Moves its camera after a target every LateUpdate. A goal point is built from the target position
 * plus an offset, damped lookahead and shake, then clamped to level bounds and to a frame that
 * keeps the target on screen, and the transform is eased toward it by Snappiness. When
 * UseLookAtPoint is set, a second point computed the same way sets the rotation; otherwise the
 * current rotation is kept. SetTarget and SetBounds supply the state the clamps use. All
 * projections go through CameraProperties, using fov, near and far cached in Awake together with
 * the live aspect.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Camera/Camera Scrolling")]
public class CameraScrolling : MonoBehaviour, IAutoUpgradeable
{
    // Use the legacy constuction
    public bool UseLookAtPoint = false;

    /// <summary>
    /// The point the camera sits at. The code treats -BaseOffset.z as the viewing distance for
    /// bounds sizing and the axis-lock test.
    /// </summary>
    public CameraPointDef LookFromPointDef;
    /// <summary>
    /// Read only when UseLookAtPoint is true, where it sets the camera rotation.
    /// </summary>
    public CameraPointDef LookAtPointDef;

    public Transform Target;
    public Vector3 ShakePos;
    /// <summary>
    /// These hidden legacy settings are read only by UpgradeObject.
    /// </summary>
    [HideInInspector] public float distance = 15;
    [HideInInspector] public float heightOffset;
    [HideInInspector] public float springiness = 4f;
    [HideInInspector] public bool rotateCamera = false;
    [HideInInspector] public float facingLookAhead = 2f;
    [HideInInspector] public float velocityLookAhead = 0.5f;
    [HideInInspector] public float velocityDamping = 0.5f;

    private Camera mCamera;
    /// <summary>
    /// Cached by InitCameraSettings. A field of view of 0 marks the cache as not yet filled.
    /// </summary>
    private float mCameraProperty_FieldOfView;
    private float mCameraProperty_Near;
    private float mCameraProperty_Far;

    private Transform mTarget;
    private Rigidbody mTargetRigidbody;
    private Character mTargetCharacter;
    private CharacterAim mTargetCharAim;
    private CharacterAnim mTargetCharAnim;

    /// <summary>
    /// mCameraBounds is the area the view may cover, and mTargetBounds is that area shrunk by half
    /// the view size, which is where the camera centre may go. Neither is applied until SetBounds
    /// sets mCameraBoundsValid.
    /// </summary>
    private Bounds mCameraBounds;
    private Bounds mTargetBounds;
    private Vector3 mCameraExtents;
    private bool mCameraBoundsValid = false;
    /// <summary>
    /// Set by SetTarget when the view is wider or taller than mCameraBounds; a set flag pins that
    /// axis to the bounds centre.
    /// </summary>
    private bool mBoundsLockX = false;
    private bool mBoundsLockY = false;

    /// <summary>
    /// The target rigidbody's own interpolation mode, put back when the target changes.
    /// </summary>
    private RigidbodyInterpolation savedInterpolationSetting;            

    /// <summary>
    /// A missing LookFromPointDef, or one with a zero BaseOffset, is treated as legacy data.
    /// </summary>
    bool IAutoUpgradeable.NeedsUpgrade() {
        return LookFromPointDef == null || LookFromPointDef.BaseOffset == Vector3.zero;
    }

    /// <summary>
    /// Copies the legacy values into LookFromPointDef, which must already exist. distance is
    /// negated, so the default 15 becomes a BaseOffset.z of -15.
    /// </summary>
    bool IAutoUpgradeable.UpgradeObject() {

        LookFromPointDef.BaseOffset.y = this.heightOffset;
        LookFromPointDef.BaseOffset.z = -this.distance;
        LookFromPointDef.Snappiness = this.springiness;
        LookFromPointDef.FacingLookahead.x = this.facingLookAhead;
        LookFromPointDef.VelocityLookahead.x = this.velocityLookAhead;
        LookFromPointDef.VelocityDamping = this.velocityDamping;
        UseLookAtPoint = false;

        return true;
    }

    /// <summary>
    /// Global switch. While set, the goal lookahead is zero, but the current lookahead still eases
    /// back to zero through the damping.
    /// </summary>
    public static bool IsDisableLookAhead { get; set; }

    void Awake() {
        mCamera = gameObject.camera;

        if ((this as IAutoUpgradeable).NeedsUpgrade()) {
            (this as IAutoUpgradeable).UpgradeObject();
            Debug.LogWarning("Upgrading object at runtime. Need to upgrade the data by loading and resaving the level. " + this.ToString());
        }

        // Snappiness times deltaTime is the Lerp factor in LateUpdate. Lerp clamps that factor to
        // 0..1, so a value of 0 or less would freeze the camera.
        if (LookFromPointDef.Snappiness <= 0) {
            Debug.LogWarning("CameraScrolling LookFromPoint has invalid Snappiness value, must be greater than 0. (setting to 4 at runtime)");
            LookFromPointDef.Snappiness = 4f;
        }

        if (UseLookAtPoint && LookAtPointDef.Snappiness <= 0) {
            Debug.LogWarning("CameraScrolling LookAtPoint has invalid Snappiness value, must be greater than 0. (setting to 4 at runtime)");
            LookAtPointDef.Snappiness = 4f;
        }

        // Cached here so the bounds and screen clamps already have settings when SetTarget or
        // SetBounds run.
        InitCameraSettings();
    }

    private void InitCameraSettings() {
        float aspect;
        // Aspect is discarded because each projection reads it again from
        // CameraProperties.GetAspect.
        CameraProperties.GetCameraSettings(this.gameObject, out mCameraProperty_FieldOfView, out aspect, out mCameraProperty_Near, out mCameraProperty_Far);
    }

    void Start() {
        // A Target assigned in the inspector is adopted with a snap, so the first frame starts on
        // it.
        if (Target) {
            // snap to target
            SetTarget(Target, true);
        }
    }

    private bool followJumpVertical;
    /// <summary>
    /// True when ClampTargetOnScreen has moved a position since the flag was reset at the top of
    /// LateUpdate.
    /// </summary>
    public bool AdjustingToKeepTargetOnScreen { get { return this.mAdjustedToKeepTargetOnScreenThisFrame; } }

    /// <summary>
    /// During a non-ledge jump, or a land that follows one, variable-height jumps track the launch
    /// position outright. Other jumps keep the live x and z but never let y rise above the launch
    /// height. Example: launch y 2 and current y 5 give y 2. None of this applies when
    /// followJumpVertical is set.
    /// </summary>
    private Vector3 GetEffectiveTargetPosition() {
        Vector3 targetPosition = mTarget.position;

        // if this is a vertically high jump, track only the height of the jump
        if (!followJumpVertical && mTargetCharacter != null) {
            var jump = mTargetCharacter.State<CSJump>();
            if ( (jump.IsActive() && !jump.HasTargetLedge) || 
                (mTargetCharacter.State<CSLand>().IsActive() && (mTargetCharacter.PreviousState == jump)) ) {
                if (jump.JumpType == CharacterDefines.JumpType.VARIABLEHEIGHT) {
                    targetPosition = jump.LaunchPosition;
                }
                else {
                    targetPosition.y = Mathf.Min(targetPosition.y, jump.LaunchPosition.y);
                }
            }
        }

        return targetPosition;
    }

    private bool ShouldUpdate() {

        // to avoid another camera's code controlling the skybox transform, check to 
        // ensure we are the currently blended in camera (this algorithm cuts out right at BlendOver = 1)
        // NOTE: this means that the skybox will center back on us when the blend is over!                     
        if (mCamera == null || !mCamera.enabled) {
            // With this object's camera missing or disabled, the update runs only when this object
            // is the manager's active camera or is part of a blend in progress.
            if (gameObject != CameraManager.ActiveCameraObject) {
                return CameraManager.Instance != null && CameraManager.Instance.IsCameraObjectBlending(this.gameObject);
            }
        }

        return true;
    }

    private bool mAdjustedToKeepTargetOnScreenThisFrame = false;

    void LateUpdate() {               
      
        // Reset every frame before any clamp can set it again.
        mAdjustedToKeepTargetOnScreenThisFrame = false;

        if (ShouldUpdate()) {

            // A zero deltaTime, as when paused, would give a zero Lerp factor, so the update is
            // skipped.
            if (Time.deltaTime > 0 && mTarget != null) {         

                // interpolate camera to target position
                Vector3 targetPosition = GetEffectiveTargetPosition();
                Vector3 cameraPoint = CalculateCameraPoint(LookFromPointDef, targetPosition);
                // Eases from the actual transform position. With Snappiness 4 at 60 fps the factor
                // is about 0.067, closing roughly 7% of the gap each frame.
                LookFromPointDef.mCurrentPosition = Vector3.Lerp(this.transform.position,
                                                                    cameraPoint,
                                                                    Time.deltaTime * LookFromPointDef.Snappiness);

                // Clamped again after easing, because the eased point can leave the range that
                // keeps the target framed.
                LookFromPointDef.mCurrentPosition = ClampTargetOnScreen(LookFromPointDef.mCurrentPosition);

                // interpolate lookat point to target
                if (UseLookAtPoint) {
                    Vector3 lookAtPoint = CalculateCameraPoint(LookAtPointDef, targetPosition);

                    // A zero position is treated as never set, so the look-at point jumps straight
                    // to its goal instead of sweeping in from the world origin.
                    if (LookAtPointDef.mCurrentPosition == Vector3.zero) {
                        LookAtPointDef.mCurrentPosition = lookAtPoint;
                    } else {
                        LookAtPointDef.mCurrentPosition = Vector3.Lerp(LookAtPointDef.mCurrentPosition,
                                                                            lookAtPoint,
                                                                            Time.deltaTime * LookAtPointDef.Snappiness);
                    }

                    LookAtPointDef.mCurrentPosition = ClampTargetOnScreen(LookAtPointDef.mCurrentPosition);

                    // turn the camera based on the lookat point
                    this.transform.rotation = Quaternion.LookRotation(LookAtPointDef.mCurrentPosition - LookFromPointDef.mCurrentPosition, Vector3.up);
                }
                else {
                    // Maintain the looking angle of the camera
                }

                // The rotation above is already computed from the new look-from point, before the
                // transform is moved there.
                this.transform.position = LookFromPointDef.mCurrentPosition;
            }
        }
    }

    // This will be the size of the camera focus, so the camera view may be larger
    public void SetBounds(Bounds b) {
        // Make sure we have at least attempted to find the camera settings at this point
        if (mCameraProperty_FieldOfView == 0.0f) {
            InitCameraSettings();
        }

        mCameraBounds = b;
        mCameraBoundsValid = true;

        // calculate a half-size that would fit the bounds in the viewing space
        Vector3 extra;
        // Projects the far viewport corners at the base viewing distance, relative to the camera,
        // using its current rotation.
        Vector3 p1 = ViewportToWorldPoint(new Vector3(1, 1, -this.LookFromPointDef.BaseOffset.z)) - transform.position;
        Vector3 p0 = ViewportToWorldPoint(new Vector3(0, 0, -this.LookFromPointDef.BaseOffset.z)) - transform.position;

        // the size will be projected onto the target's Z-axis, which is an approximation we allow (NOTE: optimized for follow from distance)
        p1 = transform.InverseTransformDirection(p1);
        p0 = transform.InverseTransformDirection(p0);

        extra = p1 - p0;
        // Half of the absolute corner difference, in camera-local axes, gives the view's half-size
        // at that distance.
        mCameraExtents = Vector3.Max(extra, -extra) / 2;

        // adjust target bounds for the new size
        mTargetBounds = mCameraBounds;
        // Shrinks the allowed area so the view edge, not the camera centre, stops at the bounds
        // edge, floored at zero. Example: a bounds extent x of 20 and a view half-width of 8 leave
        // 12.
        mTargetBounds.extents = Vector3.Max(Vector3.zero, mTargetBounds.extents - mCameraExtents);
    }

    /// <summary>
    /// Puts the camera and look-at point exactly on their goals, setting lookahead without damping.
    /// </summary>
    public void SnapToTarget() {
        if (mTarget != null) {
            Vector3 targetPosition = GetEffectiveTargetPosition();
                       
            LookFromPointDef.mCurrentPosition = CalculateCameraPoint(LookFromPointDef, targetPosition, true);
            this.transform.position = LookFromPointDef.mCurrentPosition;

            if (UseLookAtPoint) {
                LookAtPointDef.mCurrentPosition = CalculateCameraPoint(LookAtPointDef, targetPosition, true);
                this.transform.rotation = Quaternion.LookRotation(LookAtPointDef.mCurrentPosition - LookFromPointDef.mCurrentPosition, Vector3.up);
            } else {
                // Maintain current look angle.
            }
        }
    }

    /// <summary>
    /// Offset, lookahead and shake are summed first. The level bounds then clamp x and y only, and
    /// the on-screen clamp runs last, so keeping the target visible takes precedence over the
    /// bounds.
    /// </summary>
    private Vector3 CalculateCameraPoint(CameraPointDef pointDef, Vector3 targetPosition, bool snapToTarget=false) {
        // Advances pointDef.mCurrentLookahead as a side effect, so each call moves the damping one
        // more step.
        UpdateLookahead(pointDef, snapToTarget);

        Vector3 cameraPoint = targetPosition + pointDef.BaseOffset;
        cameraPoint += pointDef.mCurrentLookahead;
        cameraPoint += ShakePos;
        cameraPoint = ClampToDefaultBounds(cameraPoint, true, true, false);
        cameraPoint = ClampTargetOnScreen(cameraPoint);

        return cameraPoint;
    }

    private void UpdateLookahead(CameraPointDef pointDef, bool snapToTarget) {
        if (mTarget != null) {
            // Only horizontal speed counts, because the character velocity is projected onto world
            // x.
            Vector3 velocity = Vector3.zero;
            if (mTargetCharAnim) {
                velocity = Vector3.Project(mTargetCharAnim.Velocity, Vector3.right);
            }

            Vector3 deltaLook = Vector3.zero;
            if (!IsDisableLookAhead) {

                bool aimRequested = mTargetCharAim != null && mTargetCharAim.AimRequested;
                // The value is 1 when facing +x, -1 when facing -x and 0 when facing sideways.
                float facingRight = Vector3.Dot(mTarget.transform.forward, Vector3.right); // have to use transform, or we're one frame off for camera following

                // apply velocity lookahead based on speed
                deltaLook = pointDef.VelocityLookahead * velocity.magnitude;

                // if facing left, invert x axis
                if (facingRight < 0) {
                    deltaLook.x = deltaLook.x * -1;
                }

                // if we are aiming, let's won't take into account the control stick lookahead
                if (!aimRequested && pointDef.StickLookMagnitude != 0.0f) {
                    float h = InputMap.GetAxis(InputVirtualAxis.HorizontalAim);
                    float v = InputMap.GetAxis(InputVirtualAxis.VerticalAim);

                    deltaLook.x += pointDef.StickLookMagnitude * h;
                    deltaLook.y += pointDef.StickLookMagnitude * v;
                }

                // apply facingLookAhead only when somewhat facing right
                if (Mathf.Abs(facingRight) > 0.5f) {
                    // An absolute value above 0.5 means facing within 60 degrees of either x
                    // direction.
                    Vector3 totalFacingLookAhead = pointDef.FacingLookahead;
                    if (aimRequested) {
                        totalFacingLookAhead += pointDef.AimLookahead;
                    }
                    // x is applied along the target's forward and y along its up, so this
                    // lookahead flips with the facing; z is added in world space.
                    deltaLook += mTarget.transform.forward * totalFacingLookAhead.x;
                    deltaLook += mTarget.transform.up * totalFacingLookAhead.y;
                    deltaLook.z += totalFacingLookAhead.z;
                }
            }

            // if instant, set
            if (snapToTarget) {
                pointDef.mCurrentLookahead = deltaLook;
            }
            else {
                // if delta is different, apply damping
                Vector3 diff = deltaLook - pointDef.mCurrentLookahead;                            

                // Velocity damping: 0 is ultra slow settle, 0.25 is pretty slow settle, 0.5 is tight damping, 0.75 is almost no damping, 1.0 is instant
                // used some math magic here, to ensure the damping is consistent across different frame rates.
                // assumes original code was written with a 30fps target, which is what most of the art assets
                // have historically been authored for.
                float damping = pointDef.VelocityDamping / (1 / 30f);
                // Each frame closes a fraction VelocityDamping * 30 * deltaTime of the gap.
                // Example: 0.5 closes half the gap per frame at 30 fps and a quarter per frame at
                // 60 fps, the same rate per second.
                pointDef.mCurrentLookahead += diff * damping * Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Restores the previous rigidbody's interpolation, forces Interpolate on the new one and
    /// caches its character components. Passing null clears the target, so updates stop moving the
    /// camera.
    /// </summary>
    public void SetTarget(Transform newTarget, bool snap) {
        // If we have a previous target, restore the settings
        if (mTarget && mTargetRigidbody) {
            mTargetRigidbody.interpolation = savedInterpolationSetting;
        }

        mTarget = newTarget;

        if (mTarget) {
            mTargetRigidbody = mTarget.GetComponent<Rigidbody>();
            if (mTargetRigidbody) {
                savedInterpolationSetting = mTargetRigidbody.interpolation;
                // Interpolation keeps the target's rendered position smooth between physics steps,
                // and the camera reads that position every LateUpdate.
                mTargetRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            }

            mTargetCharAim = mTarget.GetComponent<CharacterAim>();
            mTargetCharAnim = mTarget.GetComponent<CharacterAnim>();
            mTargetCharacter = mTarget.GetComponent<Character>();

            float baseViewDistance = -LookFromPointDef.BaseOffset.z;

            CameraTargetAttributes attributes = mTarget.GetComponent<CameraTargetAttributes>();
            if (attributes) {
                // A CameraTargetAttributes component scales the distance used for the axis-lock
                // test.
                baseViewDistance *= attributes.distanceModifier;
            }

            // newMin comes from viewport corner (1,1) and newMax from (0,0), so the differences
            // below are the positive view width and height at that distance.
            Vector3 newMin = ViewportToWorldPoint(new Vector3(1.0f, 1.0f, baseViewDistance));
            Vector3 newMax = ViewportToWorldPoint(new Vector3(0.0f, 0.0f, baseViewDistance));

            // The locks only take effect through ClampToDefaultBounds once SetBounds has marked
            // the bounds valid. Until then the zero-size bounds leave these flags set but unused.
            mBoundsLockX = (newMin.x - newMax.x) > mCameraBounds.size.x;
            mBoundsLockY = (newMin.y - newMax.y) > mCameraBounds.size.y;

        }

        if (snap) {
            SnapToTarget();
        }
    }

    public void SetTarget(Transform newTarget) {
        SetTarget(newTarget, true);
    }

    private Transform GetTarget() {
        return mTarget;
    }

    /// <summary>
    /// Clamps x and y so the target's position stays at or above 0.1 of the viewport and a point 2
    /// units above it stays at or below 0.9, with the target kept 0.1 from each side. The box is
    /// built from the camera's current pose.
    /// </summary>
    private Vector3 ClampTargetOnScreen(Vector3 position) {
        Vector3 original = position;

        if (mTarget != null) {
            // Make our bounds relative to the current position.
            float fractionOnScreenMargin = 0.1f;

            float screenMargin = 0.5f - fractionOnScreenMargin;

            // Give ourselves some space above the head so people's hat's don't tend to get cut off
            float headOffset = 2.0f;

            Vector3 targetPoint = WorldToViewportPoint(mTarget.transform.position);
            Vector3 targetUpPoint = WorldToViewportPoint(mTarget.transform.position + headOffset * Vector3.up);

            Bounds onScreenBounds = new Bounds(Vector3.zero, Vector3.zero);
            // Example: a target at viewport x 0.3 gives an x range of -0.1 to 0.7 around it, which
            // keeps the view centre within 0.4 of the target.
            onScreenBounds.min = new Vector3(targetPoint.x - screenMargin, targetUpPoint.y - screenMargin, targetPoint.z);
            onScreenBounds.max = new Vector3(targetPoint.x + screenMargin, targetPoint.y + screenMargin, targetPoint.z);

            Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
            bounds.min = ViewportToWorldPoint(onScreenBounds.min);
            bounds.max = ViewportToWorldPoint(onScreenBounds.max);

            position = ClampPositionToBounds(position, bounds, true, true, false);
        }

        // Any change at all marks the frame for AdjustingToKeepTargetOnScreen, including calls
        // made from SnapToTarget.
        if (position != original) {
            mAdjustedToKeepTargetOnScreenThisFrame = true;
        }

        return position;
    }

    /// <summary>
    /// Has no effect until SetBounds has run and a target is set. A locked axis overrides the clamp
    /// with the bounds centre.
    /// </summary>
    private Vector3 ClampToDefaultBounds(Vector3 position, bool clampX = true, bool clampY = true, bool clampZ = true) {
        if (mCameraBoundsValid && mTarget != null) {
            // make sure to keep the target bounds
            position = ClampPositionToBounds(position, mTargetBounds, clampX, clampY, clampZ);

            if (mBoundsLockX) {
                position.x = mCameraBounds.center.x;
            }
            if (mBoundsLockY) {
                position.y = mCameraBounds.center.y;
            }
        }
        return position;
    }

    /// <summary>
    /// Each enabled axis is clamped between bounds.min and bounds.max; disabled axes pass through.
    /// </summary>
    private Vector3 ClampPositionToBounds(Vector3 position, Bounds bounds, bool clampX = true, bool clampY = true, bool clampZ = true) {
        if (clampX) {
            position.x = Mathf.Clamp(position.x, bounds.min.x, bounds.max.x);
        }
        if (clampY) {
            position.y = Mathf.Clamp(position.y, bounds.min.y, bounds.max.y);
        }
        if (clampZ) {
            position.z = Mathf.Clamp(position.z, bounds.min.z, bounds.max.z);
        }
        return position;
    }

    /// <summary>
    /// Projects for this camera with the cached fov, near and far, the current global aspect, and
    /// the transform as it is at call time.
    /// </summary>
    private Vector3 WorldToViewportPoint(Vector3 worldPoint) {
        return CameraProperties.WorldToViewportPoint(this.gameObject,
                                                            worldPoint,
                                                            mCameraProperty_FieldOfView, CameraProperties.GetAspect(), mCameraProperty_Near, mCameraProperty_Far);
    }

    private Vector3 ViewportToWorldPoint(Vector3 viewportPoint) {
        return CameraProperties.ViewportToWorldPoint(this.gameObject,
                                                            viewportPoint,
                                                            mCameraProperty_FieldOfView, CameraProperties.GetAspect(), mCameraProperty_Near, mCameraProperty_Far);
    }

    /// <summary>
    /// Green spheres mark the eased look points, or a short forward line when there is no look-at
    /// point. The wire box shows mTargetBounds, the area the camera centre may occupy.
    /// </summary>
    public void OnDrawGizmosSelected() {
        if (mTarget != null) {
            // Show the current point
            Gizmos.color = Color.green;

            Gizmos.DrawSphere(LookFromPointDef.mCurrentPosition, 0.5f);
            if (UseLookAtPoint) {
                Gizmos.DrawSphere(LookAtPointDef.mCurrentPosition, 0.5f);
            } else {
                Gizmos.DrawLine(LookFromPointDef.mCurrentPosition, LookFromPointDef.mCurrentPosition + this.transform.forward * 2);
            }

            Gizmos.DrawWireCube(mTargetBounds.center, 2 * mTargetBounds.extents);
        }
    }

    /// <summary>
    /// Settings for one tracked point. The NonSerialized fields are runtime state that starts at
    /// zero, which LateUpdate's zero check for the look-at point relies on.
    /// </summary>
    [System.Serializable]
    public class CameraPointDef {
        public Vector3 BaseOffset;
        public Vector3 FacingLookahead;
        public Vector3 VelocityLookahead;
        public Vector3 AimLookahead;
        public float StickLookMagnitude;
        /// <summary>
        /// The fraction of the lookahead gap closed per frame at 30 fps; see UpdateLookahead.
        /// </summary>
        public float VelocityDamping;
        /// <summary>
        /// Multiplied by deltaTime to form the Lerp factor, so it must be above 0, which Awake
        /// enforces.
        /// </summary>
        public float Snappiness;
        [System.NonSerialized] public Vector3 mCurrentPosition;
        [System.NonSerialized] public Vector3 mCurrentLookahead;
    }

}
