/*
 * Moves a character each frame from the root motion of a legacy Animation component, and adds
 * gravity, sliding, rotation targets and a "world sync" mode that blends a child transform onto a
 * given world pose. LateUpdate gathers this frame's position and rotation deltas, either from
 * RootMotion or from UpdateWorldSync. UpdateCharacterController then applies them, adds
 * AddVelocity, gravity and slide offsets, and locks the result to the movement plane. It moves
 * through the CharacterController, a NavAgentProxy or the transform itself, and from the result it
 * derives Velocity and the grounded, falling and wall-hit flags. Animation sets are layered:
 * SetAnimationSet merges the clips of every set up to the chosen one into the Animation component.
 * mAnimComp is assigned only in OnCreated or SetAnimationComponent, so one of them must run before
 * any Play, Stop or set change, and OnDespawned resets all per-life state for reuse.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
///   <para>Facilitates working with Unity's built in animation system and smooth character animation blending.</para>
/// </summary>
[AddComponentMenu("Welvidex/Character/CharacterAnim")]
[RequireComponent(typeof(RootMotion))]
public class CharacterAnim : MonoBehaviour
{
    /// <summary>
    /// Event payload handed to AnimationSetChanged subscribers, carrying the name of the set that
    /// was just applied.
    /// </summary>
    public class AnimationSetArgs : EventArgs
    {
        public string SetName;

        public AnimationSetArgs(string name)
        {
            SetName = name;
        }
    }

    public delegate void AnimationSetHandler(object sender, AnimationSetArgs e);

    /// <summary>
    /// Optional table of per-clip-pair transitions; only Play(string) consults it, and when it is
    /// null every such call uses DefaultFadeLength.
    /// </summary>
    public CharacterAnimData AnimData;

    /// <summary>
    /// Ordered list of sets. SetAnimationSet merges the clips of every set from index 0 through the
    /// chosen one, so later sets override same-named clips of earlier ones. PreloadAllAnimations
    /// selects the last entry, so the array must hold at least one set.
    /// </summary>
    public CharacterAnimSet[] AnimationSets;

    private const float mMovementAccumulatorThreshold = 0.005f;

    private const float mRotationAccumulatorThreshold = 0.5f;

    /// <summary>
    /// Lookup by set name, filled once in OnCreated; if two sets share a name, the later one in
    /// AnimationSets wins.
    /// </summary>
    private Dictionary<string, CharacterAnimSet> mAnimationSetDict = new Dictionary<string, CharacterAnimSet>();

    private Vector3 mMovementAccumulator = Vector3.zero;

    private Quaternion mRotationAccumulator = Quaternion.identity;

    /// <summary>
    /// Target world pose that LocalSyncTransform is driven toward while world sync is active;
    /// StartWorldSync sets it and ClearWorldSync resets it.
    /// </summary>
    private Vector3 mWorldSyncPos = Vector3.zero;

    private Quaternion mWorldSyncRot = Quaternion.identity;

    /// <summary>
    /// Seconds over which UpdateWorldSync blends from the sync transform's own pose to the target
    /// pose.
    /// </summary>
    private float mWorldSyncFadeLength = 0.1f;

    /// <summary>
    /// Local rotation that UpdateCharacterController turns toward at MaxRotateSpeed while
    /// mIsRotationTarget is set; it replaces root-motion rotation for that time.
    /// </summary>
    private Quaternion mRotationTarget = Quaternion.identity;

    /// <summary>
    /// Extra displacement for the current frame only. Slide and UpdateSlide write it, and
    /// UpdateCharacterController adds it to the move and then zeroes it.
    /// </summary>
    private Vector3 mSlideMovement = Vector3.zero;

    private bool mGravityEnable;

    /// <summary>
    /// One-shot local rotation applied by the next UpdateCharacterController call, which then
    /// clears mIsRotationOverride.
    /// </summary>
    private Quaternion mRotationOverride = Quaternion.identity;

    public float DefaultFadeLength = 0.1f;

    /// <summary>
    /// Downward acceleration in units per second squared, added to AddVelocity.y each frame while
    /// GravityEnable is true.
    /// </summary>
    public float Gravity = 10f;

    /// <summary>
    /// Cap on downward speed: AddVelocity.y is never allowed below -MaxFallSpeed.
    /// </summary>
    public float MaxFallSpeed = 20f;

    /// <summary>
    /// Degrees per second, multiplied by Time.deltaTime before being passed to
    /// Quaternion.RotateTowards.
    /// </summary>
    public float MaxRotateSpeed = 180f;

    /// <summary>
    /// How far below the last grounded position the character must drop, while airborne, before
    /// IsFalling turns true.
    /// </summary>
    public float IsFallingDistance = 2f;

    /// <summary>
    /// Used as Slide(forward * SlideOffSpeed) on each frame the character stands on another
    /// character. Slide offsets are not scaled by deltaTime, so this acts as a distance per frame.
    /// </summary>
    public float SlideOffSpeed = 2f;

    /// <summary>
    /// When true, every non-world-sync move is projected onto MovementPlane, so the character
    /// cannot leave that plane.
    /// </summary>
    public bool IsSnapToMovementPlane = true;

    /// <summary>
    /// Transform under the character whose pose world sync drives onto mWorldSyncPos/mWorldSyncRot;
    /// if it is null, world sync falls back to plain root motion.
    /// </summary>
    public Transform LocalSyncTransform;

    public Transform DriverTransform;

    /// <summary>
    /// Transforms reset to identity in local space every LateUpdate, after animation has been
    /// applied.
    /// </summary>
    public Transform[] ZeroTransforms;

    /// <summary>
    /// Clip whose name Play() uses, and the fallback when a requested clip is missing; "idle" is
    /// used if this is unset.
    /// </summary>
    public AnimationClip DefaultAnimation;

    public bool DebugDisplay;

    private Animation mAnimComp;

    private RootMotion mRootMotion;

    private CharacterController mCharacterController;

    private NavAgentProxy mNavAgent;

    /// <summary>
    /// Shared by all instances and keyed by Animation object name plus clip name, so each missing
    /// clip is logged once per running session rather than every frame.
    /// </summary>
    private static Dictionary<string, bool> mMissingAnimations = new Dictionary<string, bool>();

    private Plane mMovementPlane;

    private Vector3 mMovementPlaneRight;

    /// <summary>
    /// Reference point for IsFalling; it is updated on each grounded frame and whenever gravity is
    /// switched on.
    /// </summary>
    private Vector3 mLastGroundedPosition;

    private bool mIsWorldSyncActive;

    /// <summary>
    /// Time.time at StartWorldSync, used to measure how far the blend has progressed.
    /// </summary>
    private float mWorldSyncFadeStart;

    private bool mIsRotationTarget;

    private bool mIsRotationOverride;

    /// <summary>
    /// RootMotion mode to restore on ClearWorldSync; it also holds values set through Mode while
    /// world sync forces MovementFull.
    /// </summary>
    private RootMotionMode mSavedRootMotionMode;

    /// <summary>
    /// Fractional part of the current state's normalized time from the previous frame; when it
    /// drops, LateUpdate sets mIsLoop for one frame.
    /// </summary>
    private float mLastAnimTime;

    private bool mIsLoop;

    private GameObject mPropInstance;

    public AnimationSetHandler AnimationSetChanged;

    /// <summary>
    /// Enabling gravity resets the fall reference to the current position, so IsFalling measures
    /// from here. Disabling it strips only the vertical part of AddVelocity, so the character stops
    /// falling but keeps its horizontal push.
    /// </summary>
    public bool GravityEnable
    {
        get
        {
            return mGravityEnable;
        }
        set
        {
            mGravityEnable = value;
            if (mGravityEnable)
            {
                mLastGroundedPosition = base.transform.position;
            }
            else
            {
                AddVelocity -= new Vector3(0f, AddVelocity.y, 0f);
            }
        }
    }

    /// <summary>
    /// Setting the plane also derives its in-plane right axis. For example, a normal of world
    /// forward (0,0,1) gives -Cross(forward, up) = (1,0,0), so right is world +X.
    /// </summary>
    public Plane MovementPlane
    {
        get
        {
            return mMovementPlane;
        }
        set
        {
            mMovementPlane = value;
            mMovementPlaneRight = -Vector3.Cross(mMovementPlane.normal, Vector3.up);
        }
    }

    public Vector3 MovementPlaneRight
    {
        get { return mMovementPlaneRight; }
    }

    public Vector3 MovementPlaneLeft
    {
        get { return -mMovementPlaneRight; }
    }

    /// <summary>
    /// Facing is judged by the sign of forward projected on the plane's right axis; facing exactly
    /// along the normal counts as left.
    /// </summary>
    public bool IsFacingRight
    {
        get { return Vector3.Dot(base.transform.forward, mMovementPlaneRight) > 0f; }
    }

    public bool IsFacingLeft
    {
        get { return !IsFacingRight; }
    }

    /// <summary>
    /// Actual speed this frame: the transform's displacement divided by deltaTime, measured after
    /// the move, so collisions are already reflected.
    /// </summary>
    public Vector3 Velocity { get; private set; }

    /// <summary>
    /// External velocity added to root motion each frame; gravity builds up in its y. After each
    /// move every axis is limited to the measured Velocity if that is smaller, so blocked motion
    /// stops adding up.
    /// </summary>
    public Vector3 AddVelocity { get; set; }

    public bool IsGrounded { get; private set; }

    public bool IsFalling { get; private set; }

    public bool IsAboveCharacter { get; private set; }

    public bool IsHittingWall { get; private set; }

    /// <summary>
    /// Sign of the X movement that hit the wall (-1 or +1), or 0 when no wall is recorded.
    /// </summary>
    public float HittingWallDirection { get; private set; }

    public Animation AnimationComponent
    {
        get { return mAnimComp; }
    }

    public AnimationState CurrentAnimState { get; private set; }

    public CharacterAnimSet CurrentAnimationSet { get; private set; }

    public string CurrentAnimationSetName { get; private set; }

    /// <summary>
    /// Writing this directly changes the target without restarting the blend timer or enabling
    /// world sync.
    /// </summary>
    public Vector3 WorldSyncPos
    {
        get
        {
            return mWorldSyncPos;
        }
        set
        {
            mWorldSyncPos = value;
        }
    }

    public Quaternion WorldsyncRot
    {
        get
        {
            return mWorldSyncRot;
        }
        set
        {
            mWorldSyncRot = value;
        }
    }

    public bool IsWorldSyncActive
    {
        get { return mIsWorldSyncActive; }
    }

    public Quaternion RotationTarget
    {
        get { return mRotationTarget; }
    }

    /// <summary>
    /// The setter always records the value for restore, but while world sync is active RootMotion
    /// stays in MovementFull until ClearWorldSync applies the saved mode.
    /// </summary>
    public RootMotionMode Mode
    {
        get
        {
            return mRootMotion.Mode;
        }
        set
        {
            mSavedRootMotionMode = value;
            if (!mIsWorldSyncActive)
            {
                mRootMotion.Mode = value;
            }
        }
    }

    /// <summary>
    /// Sets GravityEnable through the property so the fall reference starts at the spawn position.
    /// </summary>
    public void Awake()
    {
        mRootMotion = GetComponent<RootMotion>();
        mCharacterController = GetComponent<CharacterController>();
        mLastGroundedPosition = base.transform.position;
        GravityEnable = true;
        Velocity = Vector3.zero;
        AddVelocity = Vector3.zero;
    }

    /// <summary>
    /// The mAnimComp guard makes the set dictionary and preload run only once, even if this is
    /// called again on a reused object, while the nav agent is recreated on each call. The nav
    /// agent drives the transform's position only when there is no CharacterController, and never
    /// its rotation, which this class manages.
    /// </summary>
    public void OnCreated()
    {
        if (mAnimComp == null)
        {
            mAnimComp = FindAnimationComponent(base.gameObject);
            foreach (CharacterAnimSet set in AnimationSets)
            {
                mAnimationSetDict[set.Name] = set;
            }
            PreloadAllAnimations();
        }
        mNavAgent = NavAgentProxyFactory.Create(base.gameObject);
        if (mCharacterController == null && mNavAgent == null)
        {
            // Reached only when neither movement backend exists; in that case
            // UpdateCharacterController moves the transform only during world sync.
            DMDebug.ValidateObject(mCharacterController, "CharacterAnim: couldn't find CharacterController component for object " + base.name);
        }
        if (mNavAgent != null)
        {
            mNavAgent.SetUpdatePosition(mCharacterController == null);
            mNavAgent.SetUpdateRotation(false);
        }
        MovementPlane = CalculateDefaultPlane(base.transform);
    }

    /// <summary>
    /// Returns the Animation on the first CharacterModelData found in the hierarchy, or null if
    /// either is absent, after reporting it through ValidateObject.
    /// </summary>
    public static Animation FindAnimationComponent(GameObject root)
    {
        CharacterModelData modelData = root.GetComponentInChildren<CharacterModelData>();
        var ret = (modelData != null) ? modelData.GetComponent<Animation>() : null;
        DMDebug.ValidateObject(ret, "CharacterAnim: couldn't find animation component for object " + root.name);
        return ret;
    }

    /// <summary>
    /// Swaps in another Animation component and restores the set bookkeeping by name if that name
    /// is known. No clips are added here. Clearing the set otherwise means the next SetAnimationSet
    /// call will not return early.
    /// </summary>
    public void SetAnimationComponent(Animation animComp, string cachedAnimSet)
    {
        mAnimComp = animComp;
        CharacterAnimSet set;
        if ((bool)mAnimComp && DMString.IsSpecified(cachedAnimSet) && mAnimationSetDict.TryGetValue(cachedAnimSet, out set))
        {
            CurrentAnimationSet = set;
            CurrentAnimationSetName = cachedAnimSet;
        }
        else
        {
            CurrentAnimationSetName = null;
            CurrentAnimationSet = null;
        }
    }

    public void Start()
    {
        if (DebugDisplay)
        {
            DMDebug.Log("CharacterAnim.Start: {0} {1}", base.name, base.transform.position);
        }
    }

    /// <summary>
    /// Resets every per-life field for reuse. mIsWorldSyncActive is cleared before Mode is assigned
    /// so that the Mode setter actually pushes MovementZ to RootMotion. Stop needs mAnimComp to be
    /// assigned.
    /// </summary>
    public void OnDespawned()
    {
        if (mCharacterController != null && !mCharacterController.enabled)
        {
            mCharacterController.enabled = true;
        }
        GravityEnable = true;
        Velocity = Vector3.zero;
        AddVelocity = Vector3.zero;
        AddVelocity = Vector3.zero;
        IsGrounded = true;
        IsFalling = false;
        IsAboveCharacter = false;
        ResetHittingWall();
        CurrentAnimState = null;
        mIsWorldSyncActive = false;
        Mode = RootMotionMode.MovementZ;
        mIsRotationTarget = false;
        mRotationTarget = Quaternion.identity;
        mSlideMovement = Vector3.zero;
        mIsRotationOverride = false;
        mRotationOverride = Quaternion.identity;
        Stop();
    }

    /// <summary>
    /// Runs in LateUpdate so that animation has been evaluated this frame before root motion and
    /// the sync transform's pose are read.
    /// </summary>
    public void LateUpdate()
    {
        if (CurrentAnimState != null)
        {
            // Keeps only the fraction of the cycle: normalizedTime 2.3 becomes 0.3. Going from
            // 0.95 to 0.05 between frames makes mIsLoop true for that one frame.
            float animTime = CurrentAnimState.normalizedTime - Mathf.Floor(CurrentAnimState.normalizedTime);
            mIsLoop = animTime < mLastAnimTime;
            mLastAnimTime = animTime;
        }
        if (ZeroTransforms != null)
        {
            foreach (Transform zeroTransform in ZeroTransforms)
            {
                zeroTransform.localPosition = Vector3.zero;
                zeroTransform.localRotation = Quaternion.identity;
                zeroTransform.localScale = Vector3.one;
            }
        }
        Vector3 deltaPos = Vector3.zero;
        Quaternion deltaRot = Quaternion.identity;
        UpdateMovement(ref deltaPos, ref deltaRot);
        UpdateCharacterController(deltaPos, deltaRot);
        UpdateDebugDisplay();
    }

    /// <summary>
    /// In world sync the deltas come from UpdateWorldSync, but RootMotion is still updated so its
    /// internal state stays current. Otherwise UpdateDeltas must run before the deltas are read.
    /// Both branches give deltas in the character's local space.
    /// </summary>
    private void UpdateMovement(ref Vector3 deltaPos, ref Quaternion deltaRot)
    {
        if (mIsWorldSyncActive && LocalSyncTransform != null)
        {
            UpdateWorldSync(out deltaPos, out deltaRot);
            mRootMotion.UpdateDeltas();
        }
        else
        {
            mRootMotion.UpdateDeltas();
            deltaPos = mRootMotion.DeltaPosition;
            deltaRot = mRootMotion.DeltaRotation;
        }
    }

    /// <summary>
    /// Draws the local axes of the root, the sync transform and the sync target, plus a 2-unit-tall
    /// quad on the movement plane spanning one unit to each side of the character.
    /// </summary>
    private void UpdateDebugDisplay()
    {
        if (DebugDisplay)
        {
            DMDebug.DrawTransform(base.transform, 0.25f, Color.green);
            DMDebug.DrawTransform(LocalSyncTransform, 0.25f, Color.blue);
            DMDebug.DrawTransform(mWorldSyncPos, mWorldSyncRot, 0.25f, Color.red);
            Vector3[] corners = new Vector3[4];
            corners[0] = GetNearestPointOnMovementPlane(base.transform.position + mMovementPlaneRight);
            corners[1] = GetNearestPointOnMovementPlane(base.transform.position - mMovementPlaneRight);
            corners[2] = GetNearestPointOnMovementPlane(base.transform.position + mMovementPlaneRight + Vector3.up * 2f);
            corners[3] = GetNearestPointOnMovementPlane(base.transform.position - mMovementPlaneRight + Vector3.up * 2f);
            for (int i = 0; i < 4; i++)
            {
                // Wraps index 3 back to 0 so the loop closes the quad's top and bottom edges; the
                // i < 2 branch adds the two vertical edges.
                int next = ((i + 1 >= 4) ? 0 : (i + 1));
                Debug.DrawLine(corners[i], corners[next]);
                if (i < 2)
                {
                    Debug.DrawLine(corners[i], corners[i + 2]);
                }
            }
        }
    }

    /// <summary>
    /// Shows the nav agent's state (a red sphere while no path is ready, otherwise the steering
    /// target and desired velocity) and, in play mode, the movement state's direction.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (mNavAgent != null)
        {
            if (!mNavAgent.IsPathReady)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(base.transform.position, 0.25f);
            }
            else
            {
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(mNavAgent.SteeringTarget, 0.25f);
                Gizmos.color = Color.magenta;
                Vector3 origin = base.transform.position + Vector3.up * 0.5f;
                Gizmos.DrawLine(origin, origin + mNavAgent.DesiredVelocity);
            }
        }
        if (!Application.isPlaying)
        {
            return;
        }
        Character character = GetComponent<Character>();
        if (character != null && character.State<CSMovement>().IsActive())
        {
            Gizmos.color = Color.green;
            Vector3 lineStart = base.transform.position + Vector3.up * 0.25f;
            Gizmos.DrawLine(lineStart, lineStart + character.State<CSMovement>().Direction);
        }
    }

    public bool IsPlaying(string name)
    {
        return mAnimComp.IsPlaying(name);
    }

    /// <summary>
    /// Needs CurrentAnimState to be non-null, so it cannot be called after Stop or before the first
    /// Play.
    /// </summary>
    public bool IsPlaying()
    {
        return mAnimComp.IsPlaying(CurrentAnimState.name);
    }

    public bool IsLoop()
    {
        return mIsLoop;
    }

    /// <summary>
    /// Checks whether the next frame's advance will reach the clip's end. For example, with length
    /// 1, time 0.98, speed 1 and deltaTime 0.033, 1.013 &gt;= 1 gives true. A null or disabled
    /// state counts as finished.
    /// </summary>
    public bool IsFinished(AnimationState state)
    {
        if (state == null || !state.enabled)
        {
            return true;
        }
        if (state.time + Time.deltaTime * state.speed >= state.length)
        {
            return true;
        }
        return false;
    }

    public bool IsFinished(string name)
    {
        AnimationState anim = mAnimComp[name];
        return IsFinished(anim);
    }

    public bool IsFinished()
    {
        return IsFinished(CurrentAnimState);
    }

    /// <summary>
    /// Clears any rotation target, cross-fades to the state, binds it to RootMotion and resets its
    /// speed to 1. A missing clip is logged once and falls back to Play(). The fallback is skipped
    /// when the missing name is "idle" or the default clip itself, which stops endless recursion;
    /// in that case null is returned.
    /// </summary>
    public AnimationState Play(string name, float fadeLength, PlayMode mode)
    {
        mIsRotationTarget = false;
        CurrentAnimState = mAnimComp[name];
        if ((bool)CurrentAnimState)
        {
            mAnimComp.CrossFade(name, fadeLength, mode);
            mRootMotion.SetMotionAnim(CurrentAnimState);
            CurrentAnimState.speed = 1f;
        }
        else
        {
            MissingAnimation(name);
            if (name != "idle" && (DefaultAnimation == null || name != DefaultAnimation.name))
            {
                return Play();
            }
        }
        return CurrentAnimState;
    }

    /// <summary>
    /// Clears CurrentAnimState before RootMotion's binding, so members that read CurrentAnimState,
    /// such as IsFinished(), treat the character as idle afterwards.
    /// </summary>
    public void Stop()
    {
        CurrentAnimState = null;
        mRootMotion.ClearMotionAnim();
        mAnimComp.Stop();
    }

    /// <summary>
    /// Starts the new clip at the same cycle point as the current one plus an offset: for example,
    /// 0.4 plus an offset of 0.5 starts at 0.9. The time is read before Play because Play replaces
    /// CurrentAnimState, so a current state must exist.
    /// </summary>
    public AnimationState PlaySynced(string name, float fadeLength, float offset, PlayMode mode)
    {
        float normalizedTime = CurrentAnimState.normalizedTime;
        AnimationState result = Play(name, fadeLength, mode);
        if ((bool)result)
        {
            result.normalizedTime = normalizedTime + offset;
        }
        return result;
    }

    /// <summary>
    /// Builds the merged clip list by walking AnimationSets in order and stopping after the chosen
    /// set. For sets [base, sword], choosing sword keeps base's clips but replaces any whose names
    /// sword also defines, while choosing base loads base alone. Null clips are skipped with a
    /// warning. Choosing the current set again returns early without raising the event.
    /// </summary>
    public void SetAnimationSet(string setName)
    {
        CharacterAnimSet set;
        if (DMString.IsUnspecified(setName) || !mAnimationSetDict.TryGetValue(setName, out set))
        {
            DMDebug.LogError("CharacterAnim: Missing animation set '{0}' for character '{1}'.", setName, base.name);
        }
        else
        {
            if (set == CurrentAnimationSet)
            {
                return;
            }
            // The capacity is only a size hint taken from the component's current clip count.
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>(mAnimComp.GetClipCount());
            for (int i = 0; i < AnimationSets.Length; i++)
            {
                int index = 0;
                CharacterAnimSet characterAnimSet = AnimationSets[i];
                foreach (AnimationClip animationClip in characterAnimSet.Clips)
                {
                    if (animationClip != null)
                    {
                        clips[animationClip.name] = animationClip;
                    }
                    else
                    {
                        DMDebug.LogWarning("SetAnimationSet: null AnimationClip for index {0} of animation set '{1}'", index, AnimationSets[i].Name);
                    }
                    index++;
                }
                if (set == characterAnimSet)
                {
                    break;
                }
            }
            foreach (AnimationClip value in clips.Values)
            {
                ReplaceAnimation(value);
            }
            CurrentAnimationSet = set;
            CurrentAnimationSetName = setName;
            if (this.AnimationSetChanged != null)
            {
                this.AnimationSetChanged(this, new AnimationSetArgs(CurrentAnimationSet.name));
            }
        }
    }

    /// <summary>
    /// Handles three cases. A name the component doesn't have is added. A name held by a different
    /// clip is stopped and re-added with the new clip, and CurrentAnimState is dropped first if
    /// that state was the one playing. The same clip is only stopped and given the clip's wrap mode
    /// again.
    /// </summary>
    private void ReplaceAnimation(AnimationClip clip)
    {
        string name = clip.name;
        AnimationState animationState = mAnimComp[name];
        if (animationState == null)
        {
            mAnimComp.AddClip(clip, clip.name);
            return;
        }
        if (animationState.clip != clip)
        {
            if (animationState.enabled && CurrentAnimState != null && name == CurrentAnimState.name)
            {
                CurrentAnimState = null;
            }
            mAnimComp.Stop(name);
            mAnimComp.AddClip(clip, clip.name);
            return;
        }
        mAnimComp.Stop(name);
        animationState.wrapMode = clip.wrapMode;
    }

    /// <summary>
    /// Choosing the last set merges the clips of every set, so all clips are loaded into the
    /// component up front.
    /// </summary>
    private void PreloadAllAnimations()
    {
        SetAnimationSet(AnimationSets[AnimationSets.Length - 1].Name);
    }

    /// <summary>
    /// Does nothing while deltaTime is zero, for example when paused; rate is in degrees per
    /// second.
    /// </summary>
    public void RotateTowards(Quaternion target, float rate)
    {
        if (Time.deltaTime > 0f)
        {
            base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, target, Time.deltaTime * rate);
        }
    }

    /// <summary>
    /// Compares angles in the XZ plane, measured from +X toward +Z, and returns the signed shortest
    /// difference. For example, forward (0,0,1) is 90 and target (1,0,0) is 0, so the result is
    /// DeltaAngle(90, 0) = -90.
    /// </summary>
    public float AngleToTarget(Vector3 target)
    {
        float targetAngle = 57.29578f * Mathf.Atan2(target.z, target.x);
        float forwardAngle = 57.29578f * Mathf.Atan2(base.transform.forward.z, base.transform.forward.x);
        return Mathf.DeltaAngle(forwardAngle, targetAngle);
    }

    public float AngleToTarget(Quaternion target)
    {
        return AngleToTarget(target * Vector3.forward);
    }

    public bool IsFacingRotation(Quaternion target)
    {
        // Counts as facing when the two rotations are within one degree.
        return Mathf.Abs(Quaternion.Angle(base.transform.rotation, target)) < 1f;
    }

    /// <summary>
    /// Saves the current root-motion mode and forces MovementFull, and drops the rotation target
    /// and AddVelocity so they don't fight the blend. From here on, SetRotationTarget, Slide,
    /// UpdateSlide, SetRotationOverride and SnapToGround refuse to act.
    /// </summary>
    public void StartWorldSync(Vector3 position, Quaternion rotation, float fadeLength)
    {
        mWorldSyncPos = position;
        mWorldSyncRot = rotation;
        mWorldSyncFadeLength = fadeLength;
        mWorldSyncFadeStart = Time.time;
        ClearRotationTarget();
        AddVelocity = Vector3.zero;
        mSavedRootMotionMode = mRootMotion.Mode;
        mRootMotion.Mode = RootMotionMode.MovementFull;
        mIsWorldSyncActive = true;
    }

    /// <summary>
    /// Does nothing unless world sync is active, so the saved mode is restored only once.
    /// </summary>
    public void ClearWorldSync()
    {
        if (mIsWorldSyncActive)
        {
            mIsWorldSyncActive = false;
            mWorldSyncPos = Vector3.zero;
            mWorldSyncRot = Quaternion.identity;
            mRootMotion.Mode = mSavedRootMotionMode;
        }
    }

    /// <summary>
    /// Samples the animation, then moves the root so that the joint keeps its pre-sample world
    /// position and yaw. The root is turned by the joint's yaw change first, because that turn also
    /// moves the joint. The end position is therefore read after the rotation, and the remaining
    /// offset is removed by translation.
    /// </summary>
    public void SyncJointTransform(Transform joint)
    {
        if (mIsWorldSyncActive)
        {
            Debug.LogWarning("JointSync overrides World Sync. Make sure you've cancelled world sync and requested a new animation before calling.");
            ClearWorldSync();
        }
        Vector3 startPosition = joint.position;
        float startAngle = Mathf.Rad2Deg * Mathf.Atan2(joint.forward.z, joint.forward.x);
        mAnimComp.Sample();
        float endAngle = Mathf.Rad2Deg * Mathf.Atan2(joint.forward.z, joint.forward.x);
        base.transform.rotation = Quaternion.AngleAxis(endAngle - startAngle, Vector3.up) * base.transform.rotation;
        Vector3 endPosition = joint.position;
        base.transform.position += startPosition - endPosition;
    }

    public void SyncJointTransform(string jointName)
    {
        GameObject jointObject = DMGameObject.FindChildByName(mAnimComp.gameObject, jointName);
        if ((bool)jointObject)
        {
            SyncJointTransform(jointObject.transform);
        }
        else
        {
            Debug.LogWarning("Couldn't find joint named '" + jointName + "' in SyncJointTransform", this);
        }
    }

    /// <summary>
    /// Projects the point onto the plane along its normal by subtracting the signed distance.
    /// </summary>
    public Vector3 GetNearestPointOnMovementPlane(Vector3 worldPos)
    {
        float distanceToPoint = MovementPlane.GetDistanceToPoint(worldPos);
        return worldPos - MovementPlane.normal * distanceToPoint;
    }

    /// <summary>
    /// Signed distance, positive on the side the normal points to; it gives the same value as
    /// Plane.GetDistanceToPoint.
    /// </summary>
    public float GetDistanceToMovementPlane(Vector3 worldPos)
    {
        return Vector3.Dot(MovementPlane.normal, worldPos) + MovementPlane.distance;
    }

    public float GetDistanceToMovementPlane()
    {
        return GetDistanceToMovementPlane(base.transform.position);
    }

    /// <summary>
    /// The target persists until ClearRotationTarget, StartWorldSync or the next Play clears it.
    /// </summary>
    public void SetRotationTarget(Quaternion rotation)
    {
        if (!mIsWorldSyncActive)
        {
            mIsRotationTarget = true;
            mRotationTarget = rotation;
        }
        else
        {
            Debug.LogError("CharacterAnim: Attempt to set Rotation Target while World Sync is active.");
        }
    }

    public void ClearRotationTarget()
    {
        mIsRotationTarget = false;
        mRotationTarget = Quaternion.identity;
    }

    /// <summary>
    /// Replaces, rather than adds to, this frame's slide, limited to one step of speed * deltaTime.
    /// For example, 5 units away at speed 2 with deltaTime 0.5 moves 1 unit and returns false. Once
    /// the target is within one step it moves exactly there and returns true.
    /// </summary>
    public bool UpdateSlide(Vector3 target, float speed)
    {
        bool result = false;
        if (!mIsWorldSyncActive)
        {
            Vector3 movement = target - base.transform.position;
            float magnitude = movement.magnitude;
            float maxStep = speed * Time.deltaTime;
            if (magnitude > maxStep)
            {
                movement *= maxStep / magnitude;
            }
            else
            {
                result = true;
            }
            mSlideMovement = movement;
        }
        else
        {
            Debug.LogError("CharacterAnim: Call to UpdateSlide() while World Sync is active.", this);
        }
        return result;
    }

    /// <summary>
    /// Adds to this frame's slide, so several calls in one frame add up until
    /// UpdateCharacterController uses them.
    /// </summary>
    public void Slide(Vector3 delta)
    {
        if (mIsWorldSyncActive)
        {
            Debug.LogError("CharacterAnim: Call to Slide() while World Sync is active.", this);
        }
        else
        {
            mSlideMovement += delta;
        }
    }

    /// <summary>
    /// Takes effect once, on the next UpdateCharacterController call, which sets the rotation and
    /// then clears the flag.
    /// </summary>
    public void SetRotationOverride(Quaternion RotationOverride)
    {
        if (!mIsWorldSyncActive)
        {
            mIsRotationOverride = true;
            mRotationOverride = RotationOverride;
        }
        else
        {
            Debug.LogError("CharacterAnim: Attempt to set Rotation Override while World Sync is active.");
        }
    }

    /// <summary>
    /// Uses the transform's right axis, flipped to point toward +Z, as the plane normal. When right
    /// is within about 8 degrees of the Z axis (|dot| &gt; 0.99) the normal becomes exactly world
    /// forward. Facing +X, for example, right is (0,0,-1), so the normal becomes (0,0,1). The plane
    /// passes through the transform's position.
    /// </summary>
    public static Plane CalculateDefaultPlane(Transform t)
    {
        float dot = Vector3.Dot(t.right, Vector3.forward);
        Vector3 normal = ((!(dot > 0f)) ? (-t.right) : t.right);
        if (Mathf.Abs(dot) > 0.99f)
        {
            normal = Vector3.forward;
        }
        return new Plane(normal, t.position);
    }

    public AnimationState Play(string name, float fadeLength)
    {
        return Play(name, fadeLength, PlayMode.StopSameLayer);
    }

    /// <summary>
    /// Uses AnimData's custom duration when both the current and the requested state exist and a
    /// transition is defined for that clip pair, otherwise DefaultFadeLength.
    /// </summary>
    public AnimationState Play(string name)
    {
        if (AnimData != null)
        {
            AnimationState currentAnimState = CurrentAnimState;
            AnimationState animationState = mAnimComp[name];
            if (currentAnimState != null && animationState != null)
            {
                CharacterAnimData.Transition transition = AnimData.GetTransition(currentAnimState.clip, animationState.clip);
                if (transition != null)
                {
                    if (DebugDisplay)
                    {
                        DMDebug.Log("CharacterAnim: Custom transition: {0} => {1}. Duration {2}.", currentAnimState.name, animationState.name, transition.Duration);
                    }
                    return Play(name, transition.Duration, PlayMode.StopSameLayer);
                }
            }
        }
        return Play(name, DefaultFadeLength, PlayMode.StopSameLayer);
    }

    public AnimationState Play()
    {
        string name = "idle";
        if (DefaultAnimation != null)
        {
            name = DefaultAnimation.name;
        }
        return Play(name, DefaultFadeLength, PlayMode.StopSameLayer);
    }

    public AnimationState PlaySynced(string name, float fadeLength)
    {
        return PlaySynced(name, fadeLength, 0f, PlayMode.StopSameLayer);
    }

    public AnimationState PlaySynced(string name)
    {
        return PlaySynced(name, DefaultFadeLength, 0f, PlayMode.StopSameLayer);
    }

    public void StartWorldSync(Vector3 position, Quaternion rotation)
    {
        StartWorldSync(position, rotation, DefaultFadeLength);
    }

    public void StartWorldSync(Transform t, float fadeLength)
    {
        StartWorldSync(t.position, t.rotation, fadeLength);
    }

    public void StartWorldSync(Transform t)
    {
        StartWorldSync(t.position, t.rotation, DefaultFadeLength);
    }

    public void RotateTowards(Quaternion target)
    {
        RotateTowards(target, MaxRotateSpeed);
    }

    public void RotateTowards(Vector3 direction, float rate)
    {
        RotateTowards(Quaternion.LookRotation(direction), rate);
    }

    public void RotateTowards(Vector3 direction)
    {
        RotateTowards(Quaternion.LookRotation(direction), MaxRotateSpeed);
    }

    public bool IsFacingDirection(Vector3 direction)
    {
        return IsFacingRotation(Quaternion.LookRotation(direction));
    }

    /// <summary>
    /// Casts 2 units down from 1 unit above the feet, so the reported distance includes that extra
    /// unit. The controller's collision handling during Move limits how far it actually goes.
    /// Nothing happens without a CharacterController.
    /// </summary>
    public void SnapToGround()
    {
        if (mIsWorldSyncActive)
        {
            Debug.LogError("Can't snap to ground when world sync is active");
            return;
        }
        Ray ray = new Ray(base.transform.position + Vector3.up * 1f, Vector3.down);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, 2f, -5) && mCharacterController != null)
        {
            mCharacterController.Move(Vector3.down * hitInfo.distance);
        }
    }

    public void ClearProp()
    {
        ShowProp(null, false);
    }

    /// <summary>
    /// Always removes and disposes of the current prop first, so ShowProp(null, false) just clears
    /// it. A new prop comes only from PropPool, and a failed spawn leaves no prop.
    /// </summary>
    public void ShowProp(GameObject prefab, bool bShow)
    {
        Attachments attachments = GetComponent<Attachments>();
        if ((bool)attachments)
        {
            if (mPropInstance != null)
            {
                attachments.RemoveObject(mPropInstance);
                GetRidOfPropObject(mPropInstance);
                mPropInstance = null;
            }
            if (bShow && prefab != null)
            {
                mPropInstance = PropPool.Spawn(prefab, base.transform.position, base.transform.rotation);
                if (mPropInstance != null)
                {
                    attachments.AttachObject(mPropInstance);
                }
                else
                {
                    DMDebug.LogWarning("Unable to spawn prop {0}. Are you sure a pool has been created for it?", prefab.name);
                }
            }
        }
    }

    /// <summary>
    /// Pool instances go back to the pool; anything else is destroyed.
    /// </summary>
    public void GetRidOfPropObject(GameObject obj)
    {
        if (PropPool.IsSpawnedInstance(obj))
        {
            PropPool.Despawn(obj);
        }
        else
        {
            UnityEngine.Object.Destroy(obj);
        }
    }

    /// <summary>
    /// Releases the prop from the attachment point and switches its physics on so it can fall or
    /// fly free; a Bullet is detonated. mPropInstance is kept, so a later ShowProp or ClearProp
    /// still disposes of it.
    /// </summary>
    public void DetachProp()
    {
        if ((bool)mPropInstance)
        {
            Attachments attachments = GetComponent<Attachments>();
            if ((bool)attachments)
            {
                attachments.RemoveObject(mPropInstance);
            }
            if ((bool)mPropInstance.GetComponent<Rigidbody>())
            {
                mPropInstance.GetComponent<Rigidbody>().isKinematic = false;
                mPropInstance.GetComponent<Rigidbody>().detectCollisions = true;
                if ((bool)mPropInstance.GetComponent<Collider>())
                {
                    mPropInstance.GetComponent<Collider>().enabled = true;
                }
            }
            Bullet bullet = mPropInstance.GetComponent<Bullet>();
            if ((bool)bullet)
            {
                bullet.Detonate();
            }
        }
    }

    /// <summary>
    /// Does nothing while the CharacterController is disabled. Rotation has this priority: the
    /// rotation target first, then the one-shot override, then the root-motion delta.
    /// </summary>
    private void UpdateCharacterController(Vector3 deltaPos, Quaternion deltaRot)
    {
        if (mCharacterController != null && !mCharacterController.enabled)
        {
            return;
        }
        if (mIsRotationTarget)
        {
            base.transform.localRotation = Quaternion.RotateTowards(base.transform.localRotation, mRotationTarget, Time.deltaTime * MaxRotateSpeed);
            mRotationAccumulator = Quaternion.identity;
        }
        else if (mIsRotationOverride)
        {
            base.transform.localRotation = mRotationOverride;
            mIsRotationOverride = false;
            mRotationAccumulator = Quaternion.identity;
        }
        else
        {
            // The accumulator starts as identity each frame, so this applies exactly this frame's
            // root-motion rotation.
            mRotationAccumulator *= deltaRot;
            base.transform.localRotation *= mRotationAccumulator;
            mRotationAccumulator = Quaternion.identity;
        }
        // Root-motion translation is local, so it is turned into world space using the rotation
        // just applied.
        deltaPos = base.transform.TransformDirection(deltaPos);
        if (!mIsWorldSyncActive)
        {
            // While standing on another character, a forward push slides it off.
            if (IsAboveCharacter && SlideOffSpeed > 0f)
            {
                Slide(base.transform.forward * SlideOffSpeed);
            }
            if (!mIsWorldSyncActive && GravityEnable)
            {
                // With Gravity 10 and deltaTime 0.02, AddVelocity.y drops by 0.2 each frame until
                // it reaches -MaxFallSpeed.
                AddVelocity += new Vector3(0f, -Gravity * Time.deltaTime, 0f);
                AddVelocity = new Vector3(AddVelocity.x, Mathf.Max(AddVelocity.y, -MaxFallSpeed), AddVelocity.z);
            }
            // AddVelocity is integrated over deltaTime, but slide offsets are added as given.
            deltaPos += AddVelocity * Time.deltaTime;
            deltaPos += mSlideMovement;
            if (IsSnapToMovementPlane)
            {
                // Projects the end point onto the plane, removing any motion along the normal, so
                // drift off the plane is corrected each frame.
                Vector3 targetPosition = base.transform.position + deltaPos;
                targetPosition -= MovementPlane.normal * MovementPlane.GetDistanceToPoint(targetPosition);
                deltaPos = targetPosition - base.transform.position;
            }
        }
        mSlideMovement = Vector3.zero;
        Vector3 startPosition = base.transform.position;
        CollisionFlags collisionFlags = CollisionFlags.None;
        mMovementAccumulator += deltaPos;
        // World sync moves the transform directly, without collision, so the sync pose is reached
        // exactly.
        if (mIsWorldSyncActive)
        {
            base.transform.position += deltaPos;
        }
        else if (mCharacterController != null)
        {
            collisionFlags = mCharacterController.Move(deltaPos);
        }
        else if (mNavAgent != null)
        {
            mNavAgent.Move(deltaPos);
        }
        mMovementAccumulator = Vector3.zero;
        // Velocity is measured from the real displacement; it is zero when deltaTime is zero to
        // avoid dividing by zero.
        Velocity = ((!(Time.deltaTime > 0f)) ? Vector3.zero : ((base.transform.position - startPosition) / Time.deltaTime));
        // Each axis keeps the smaller-magnitude value. For example, on landing AddVelocity.y = -5
        // while the measured Velocity.y is 0, so the stored fall speed becomes 0.
        float x = ((!(Mathf.Abs(AddVelocity.x) > Mathf.Abs(Velocity.x))) ? AddVelocity.x : Velocity.x);
        float y = ((!(Mathf.Abs(AddVelocity.y) > Mathf.Abs(Velocity.y))) ? AddVelocity.y : Velocity.y);
        float z = ((!(Mathf.Abs(AddVelocity.z) > Mathf.Abs(Velocity.z))) ? AddVelocity.z : Velocity.z);
        AddVelocity = new Vector3(x, y, z);
        // Without a CharacterController the character always counts as grounded. The check for
        // standing on a character runs only on the frame of landing, and the result persists until
        // the character next leaves the ground.
        if (mCharacterController == null || mCharacterController.isGrounded)
        {
            if (!IsGrounded)
            {
                IsAboveCharacter = mCharacterController != null && CheckForCharacterUnderMe();
            }
            mLastGroundedPosition = base.transform.position;
            IsGrounded = true;
            IsFalling = false;
        }
        else
        {
            IsAboveCharacter = false;
            IsGrounded = false;
            Vector3 fallDelta = base.transform.position - mLastGroundedPosition;
            // For example, last grounded y 10 and current y 7.5 give -2.5 < -2, so with the
            // default IsFallingDistance the character is falling.
            IsFalling = fallDelta.y < -IsFallingDistance;
        }
        if ((collisionFlags & CollisionFlags.Sides) != 0)
        {
            // Only world X movement is tested, and the raycast runs only when the direction
            // differs from the recorded one, so pushing on in the same direction keeps
            // IsHittingWall. collisionFlags is non-zero only after a CharacterController move, so
            // the controller exists here.
            float direction = Mathf.Sign(deltaPos.x);
            if (HittingWallDirection != direction)
            {
                Vector3 origin = base.transform.TransformPoint(mCharacterController.center);
                Vector3 rayDirection = new Vector3(direction, 0f, 0f);
                Ray ray = new Ray(origin, rayDirection);
                RaycastHit[] hits = Physics.RaycastAll(ray, 1f, -5);
                bool hitWall = false;
                RaycastHit nearestHit = default(RaycastHit);
                nearestHit.distance = float.MaxValue;
                // Finds the nearest non-trigger hit within 1 unit; a hit on the Character layer
                // sends OnCharacterCollision instead of counting as a wall.
                for (int i = 0; i < hits.Length; i++)
                {
                    RaycastHit hitInfo = hits[i];
                    if (!hitInfo.collider.isTrigger && hitInfo.distance < nearestHit.distance)
                    {
                        nearestHit = hitInfo;
                    }
                }
                if (nearestHit.distance != float.MaxValue)
                {
                    if (nearestHit.collider.gameObject.layer == LayerMask.NameToLayer("Character"))
                    {
                        BroadcastMessage("OnCharacterCollision", nearestHit.collider, SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        hitWall = true;
                    }
                }
                if (hitWall)
                {
                    IsHittingWall = true;
                    HittingWallDirection = direction;
                }
                else
                {
                    ResetHittingWall();
                }
            }
        }
        else if (Mathf.Abs(deltaPos.x) > 0.01f)
        {
            ResetHittingWall();
        }
    }

    public void ResetHittingWall()
    {
        IsHittingWall = false;
        HittingWallDirection = 0f;
    }

    /// <summary>
    /// Finds other characters whose head sphere touches this one's feet sphere. Each center is
    /// offset from the capsule center by half the height minus the radius. The test passes when the
    /// centers are within the sum of the radii plus 0.3: for two radii of 0.5, within 1.3. Every
    /// character that passes receives OnCharacterCollision.
    /// </summary>
    private bool CheckForCharacterUnderMe()
    {
        Vector3 center = base.transform.TransformPoint(mCharacterController.center);
        Vector3 feet = center + (0.5f * mCharacterController.height - mCharacterController.radius) * Vector3.down;
        int layerMask = (int)DMLayerMask.LayerToMask("Character");
        Vector3 sphereCenter = feet;
        float radius = 3f * mCharacterController.radius;
        Collider[] colliders = Physics.OverlapSphere(sphereCenter, radius, layerMask);
        bool result = false;
        for (int i = 0; i < colliders.Length; i++)
        {
            Collider collider = colliders[i];
            if (collider.gameObject == base.gameObject)
            {
                continue;
            }
            CharacterController characterController = collider as CharacterController;
            if (!(characterController != null))
            {
                continue;
            }
            Vector3 otherCenter = collider.transform.TransformPoint(characterController.center);
            Vector3 otherHead = otherCenter + (0.5f * characterController.height - characterController.radius) * Vector3.up;
            float distanceSqr = (otherHead - feet).sqrMagnitude;
            float minDistance = mCharacterController.radius + characterController.radius + 0.3f;
            if (distanceSqr <= minDistance * minDistance)
            {
                result = true;
                BroadcastMessage("OnCharacterCollision", collider, SendMessageOptions.DontRequireReceiver);
            }
        }
        return result;
    }

    /// <summary>
    /// During the fade the sync transform moves the share of its remaining gap that the blend curve
    /// adds this frame. For example, previous blend 0.5 and current 0.75 give 0.25 / 0.5 = 0.5 of
    /// what is left. A fade length of zero skips the blend and goes straight to the target. Only
    /// yaw is corrected. The position delta is what puts the rotated sync transform on the target.
    /// It is expressed in the new rotation's local space because UpdateCharacterController rotates
    /// first and then converts with TransformDirection.
    /// </summary>
    private void UpdateWorldSync(out Vector3 deltaPos, out Quaternion deltaRot)
    {
        float time = Time.time;
        Vector3 targetPosition;
        Quaternion targetRotation;
        if (time - mWorldSyncFadeStart < mWorldSyncFadeLength)
        {
            float previousFraction = (time - Time.deltaTime - mWorldSyncFadeStart) / mWorldSyncFadeLength;
            float currentFraction = (time - mWorldSyncFadeStart) / mWorldSyncFadeLength;
            float previousBlend = DMCurve.CubicInterpolate(previousFraction);
            float currentBlend = DMCurve.CubicInterpolate(currentFraction);
            float stepBlend = (currentBlend - previousBlend) / (1f - previousBlend);
            targetPosition = Vector3.Lerp(LocalSyncTransform.position, mWorldSyncPos, stepBlend);
            targetRotation = Quaternion.Slerp(LocalSyncTransform.rotation, mWorldSyncRot, stepBlend);
        }
        else
        {
            targetPosition = mWorldSyncPos;
            targetRotation = mWorldSyncRot;
        }
        Quaternion rotationDelta = DeltaRotation2D(LocalSyncTransform.rotation, targetRotation);
        Vector3 toTarget = targetPosition - base.transform.position;
        Vector3 toSync = LocalSyncTransform.position - base.transform.position;
        Vector3 rotatedSync = rotationDelta * toSync;
        Quaternion newRotation = rotationDelta * base.transform.rotation;
        Vector3 localDelta = Quaternion.Inverse(newRotation) * (toTarget - rotatedSync);
        if (DebugDisplay)
        {
            Quaternion inverseRotation = Quaternion.Inverse(base.transform.rotation);
            Quaternion localTarget = inverseRotation * targetRotation;
            Quaternion localSync = inverseRotation * LocalSyncTransform.rotation;
            Vector3 debugOrigin = base.transform.position + Vector3.up * 3f;
            DMDebug.DrawTransform(debugOrigin, localTarget, 0.2f, new Color(0.5f, 0f, 0f, 1f));
            DMDebug.DrawTransform(debugOrigin, localSync, 0.2f, new Color(0f, 0.5f, 0f, 1f));
            DMDebug.DrawTransform(debugOrigin, rotationDelta, 0.2f, new Color(0f, 0f, 0.5f, 1f));
            DMDebug.DrawTransform(debugOrigin + LocalSyncTransform.localPosition, LocalSyncTransform.localRotation, 0.1f, Color.magenta);
            Debug.DrawLine(debugOrigin, debugOrigin + localDelta, Color.green);
            Debug.DrawLine(debugOrigin + localDelta, debugOrigin + localDelta * 0.9f, Color.blue);
        }
        deltaRot = rotationDelta;
        deltaPos = localDelta;
    }

    /// <summary>
    /// Yaw is measured with Atan2(x, z), which matches rotation about world up. For example,
    /// forward +Z (0) to forward +X (90) gives AngleAxis(90, up), which turns +Z into +X.
    /// </summary>
    private static Quaternion DeltaRotation2D(Quaternion Q1, Quaternion Q2)
    {
        Vector3 forward = DMQuaternion.GetForward(Q1);
        Vector3 forward2 = DMQuaternion.GetForward(Q2);
        float angle1 = Mathf.Atan2(forward.x, forward.z) * 57.29578f;
        float angle2 = Mathf.Atan2(forward2.x, forward2.z) * 57.29578f;
        float y = Mathf.DeltaAngle(angle1, angle2);
        return Quaternion.AngleAxis(y, Vector3.up);
    }

    /// <summary>
    /// The key joins the Animation object's name and the clip name, so the same clip missing on
    /// different characters is reported once for each.
    /// </summary>
    private void MissingAnimation(string name)
    {
        string key = mAnimComp.name + name;
        if (!mMissingAnimations.ContainsKey(key))
        {
            Debug.LogError("Missing animation '" + name + "' for character: " + mAnimComp.name);
            mMissingAnimations[key] = true;
        }
    }

    private void DebugDisplayBindPose()
    {
        SkinnedMeshRenderer skinnedMesh = GetComponentInChildren<SkinnedMeshRenderer>();
        if (skinnedMesh != null)
        {
            Mesh sharedMesh = skinnedMesh.sharedMesh;
            int boneIndex = 0;
            Matrix4x4[] bindposes = sharedMesh.bindposes;
            foreach (Matrix4x4 bindPose in bindposes)
            {
                Vector3 position = base.transform.TransformPoint(bindPose.inverse.MultiplyPoint(Vector3.zero));
                DMDebug.DrawTransform(position, 0.15f, Color.magenta);
                boneIndex++;
            }
            for (int j = 0; j < 100; j++)
            {
                Vector3 vertex = base.transform.localToWorldMatrix.MultiplyPoint3x4(sharedMesh.vertices[j]);
                Vector3 normal = base.transform.localToWorldMatrix.MultiplyVector(sharedMesh.normals[j]);
                Debug.DrawLine(vertex, vertex + normal * 0.01f, Color.blue);
            }
        }
    }
}
