/*
 * Turns the authored motion of an animation's driver bone into per-frame position and rotation
 * deltas for a character. OnCreated fetches the root and driver transforms from AnimationInfo and
 * zeroes the driver's local pose. SetMotionAnim chooses which AnimationState supplies the motion.
 * Each UpdateDeltas call reads the driver's local offset, scales it for the real frame time and
 * the clip speed, and limits it by Mode. The result is stored in DeltaPosition and DeltaRotation
 * for callers to apply.
 */
using UnityEngine;

[RequireComponent(typeof(AnimationInfo))]
[AddComponentMenu("Welvidex/Character/Root Motion")]
public partial class RootMotion : MonoBehaviour
{
	public RootMotionMode Mode {get; set;}

	public float TargetFPS = 30f;
	/// <summary>
	/// Frame time the driver offsets were authored at. Awake derives it from TargetFPS, so later
	/// changes to TargetFPS have no effect.
	/// </summary>
	private float mTargetDeltaTime;

	public Transform RootTransform {get; set;}
	public Transform DriverTransform {get; set;}
	public Transform DebugTransform;
	public bool DebugDisplay;

	public Vector3 DeltaPosition {get; private set;}
	public Quaternion DeltaRotation {get; private set;}

	private AnimationInfo mAnimInfo;

	private AnimationState mMotionAnimState;
	private float mMotionAnimTime;

	public void Awake()
	{
		Mode = RootMotionMode.MovementZ;
		DeltaPosition = Vector3.zero;
		DeltaRotation = Quaternion.identity;
		mTargetDeltaTime = 1f / TargetFPS;
		mMotionAnimTime = -1f;
	}

	/// <summary>
	/// Must run before UpdateDeltas. If either transform is missing, it logs an error and
	/// UpdateDeltas returns early, leaving the last deltas in place.
	/// </summary>
	public void OnCreated()
	{
		mAnimInfo = GetComponent<AnimationInfo>();
		RootTransform = mAnimInfo.RootTransform;
		DriverTransform = mAnimInfo.DriverTransform;

		if (DriverTransform != null)
		{
			DriverTransform.localPosition = Vector3.zero;
			DriverTransform.localRotation = Quaternion.identity;
		}
		else
		{
			Debug.LogError("RootMotion: missing DriverTransform for " + this.name);
		}

		if (RootTransform == null)
		{
			Debug.LogError("RootMotion: missing RootTransform for " + this.name);
		}
	}

	public void Start()
	{

	}

	public void SetMotionAnim(AnimationState state)
	{
		ClearMotionAnim();

		mMotionAnimState = state;
		// -1 makes the next UpdateDeltas compute deltas instead of treating the frame as a repeat.
		mMotionAnimTime = -1;
	}

	public void ClearMotionAnim()
	{
		if (mMotionAnimState != null)
		{
			mMotionAnimState = null;
		}
	}

	// Update character based on animation motion
	public void UpdateDeltas()
	{
		if (RootTransform == null || DriverTransform == null || mMotionAnimState == null)
			return;

		// An unchanged clip time means the animation did not advance, so zero deltas are published
		// rather than applying the same motion twice.
		if (mMotionAnimState.time == mMotionAnimTime)
		{
			if (DebugDisplay)
			{
				DMDebug.Log("RootMotion.Update: Skip {0}", name);
			}
			DeltaPosition = Vector3.zero;
			DeltaRotation = Quaternion.identity;
			return;
		}
		mMotionAnimTime = mMotionAnimState.time;

		// Example: authored at 30 FPS and running at 60 FPS, scale is 0.5; at clip speed 2 it
		// becomes 1, so the full authored offset is used.
		float scale = Time.deltaTime / mTargetDeltaTime;
		scale *= mMotionAnimState.speed;

		// Work out delta position/rotation from authored motion
		Vector3 deltaPos = scale * DriverTransform.localPosition;
		Quaternion deltaRot = DriverTransform.localRotation;

		// Transform identity rotations
		float rotDegrees = 0f;
		Vector3 rotAxis = Vector3.zero;
		DMQuaternion.ToAngleAxisSafe(deltaRot, out rotDegrees, out rotAxis);
		// Angles over 180 are mapped to the shorter negative direction before scaling, so 350
		// becomes -10 rather than a near-full turn.
		if (rotDegrees > 180f)
		{
			rotDegrees -= 360f;
		}
		deltaRot = Quaternion.AngleAxis(scale * rotDegrees, rotAxis);

		ClampDeltaForMode(ref deltaPos);
		ClampDeltaForMode(ref deltaRot);

		DeltaPosition = deltaPos;
		DeltaRotation = deltaRot;

		if (DebugDisplay)
		{
			DMDebug.Log("RootMotion.Update: {0} {1} {2}", name, DeltaPosition, mMotionAnimState.time);
		}
	}

	/// <summary>
	/// None and the Movement modes listed discard rotation entirely. MovementRotationXZ bends the
	/// rotated forward direction back into the horizontal plane, removing its pitch. Any mode not
	/// listed keeps the rotation, and the result is normalized in every case.
	/// </summary>
	private void ClampDeltaForMode(ref Quaternion deltaRot)
	{
		switch (Mode)
		{
			case RootMotionMode.None:
			case RootMotionMode.MovementZ:
			case RootMotionMode.MovementXZ:
			case RootMotionMode.MovementY:
			case RootMotionMode.MovementXY:
			case RootMotionMode.MovementFull:
				deltaRot = Quaternion.identity;
				break;

			case RootMotionMode.MovementRotationXZ:
				Vector3 forwardDir = deltaRot * Vector3.forward;
				Vector3 upDiff = Vector3.up * Vector3.Dot(Vector3.up, forwardDir);
				Quaternion diffRot = Quaternion.FromToRotation(forwardDir, forwardDir - upDiff);
				deltaRot = diffRot * deltaRot;
				break;
		}
		deltaRot = DMQuaternion.Normalize(deltaRot);
	}

	private void ClampDeltaForMode(ref Vector3 deltaPos, ref Quaternion deltaRot)
	{
		ClampDeltaForMode(ref deltaPos);
		ClampDeltaForMode(ref deltaRot);
	}
}
