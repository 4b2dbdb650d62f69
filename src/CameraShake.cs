using UnityEngine;

/// <summary>
/// Shakes the live camera: Activate puts one of these on the camera rig, and it moves the rig's
/// camera (its child, which holds the FOV) around its place for a short while, fading out. The
/// rig itself belongs to the CameraManager, which sets it every frame.
/// </summary>
[AddComponentMenu("Welvidex/Camera/Camera Shake")]
public class CameraShake : MonoBehaviour
{
	public enum Types
	{
		None,
		ExplosionSafe,
		ExplosionComputer,
		PlayerHit,
		PlayerHitLight,
		PlayerHitHeavy,
		GunLight,
		GunMedium,
		GunHeavy
	}

	/// <summary>
	/// Amplitude (metres), duration (seconds) and frequency (shakes a second) of each type, indexed
	/// by Types.
	/// </summary>
	private static readonly float[,] sShakes = new float[,]
	{
		{ 0.0f,  0.0f,  0.0f },	// None
		{ 0.30f, 0.8f,  18.0f },	// ExplosionSafe
		{ 0.20f, 0.6f,  20.0f },	// ExplosionComputer
		{ 0.08f, 0.25f, 25.0f },	// PlayerHit
		{ 0.04f, 0.15f, 25.0f },	// PlayerHitLight
		{ 0.15f, 0.4f,  22.0f },	// PlayerHitHeavy
		{ 0.02f, 0.1f,  30.0f },	// GunLight
		{ 0.04f, 0.15f, 30.0f },	// GunMedium
		{ 0.08f, 0.2f,  25.0f },	// GunHeavy
	};

	private Transform mShaken;
	private Vector3 mOffset = Vector3.zero;
	private float mAmplitude;
	private float mDuration;
	private float mFrequency;
	private float mTime;

	private bool IsShaking
	{
		get { return mTime < mDuration; }
	}

	/// <summary>
	/// Starts a shake of the given type, its amplitude times scale, on the camera rig. Nothing
	/// happens without a rig, for None or for a scale of zero or less.
	/// </summary>
	public static void Activate(GameObject cameraRig, Types type, float scale)
	{
		if (cameraRig == null || type == Types.None || scale <= 0.0f)
		{
			return;
		}

		CameraShake shake = cameraRig.GetComponent<CameraShake>();
		if (shake == null)
		{
			shake = cameraRig.AddComponent<CameraShake>();
		}
		shake.Shake(sShakes[(int)type, 0] * scale, sShakes[(int)type, 1], sShakes[(int)type, 2]);
	}

	/// <summary>
	/// A weaker shake does not cut short a stronger one still running: the one with the larger
	/// amplitude left wins.
	/// </summary>
	private void Shake(float amplitude, float duration, float frequency)
	{
		if (IsShaking && CurrentAmplitude() > amplitude)
		{
			return;
		}

		mAmplitude = amplitude;
		mDuration = duration;
		mFrequency = frequency;
		mTime = 0.0f;
	}

	private float CurrentAmplitude()
	{
		return mAmplitude * (1.0f - mTime / mDuration);
	}

	public void LateUpdate()
	{
		if (mShaken == null)
		{
			Camera camera = GetComponentInChildren<Camera>();
			mShaken = (camera != null) ? camera.transform : transform;
		}

		// Take back last frame's offset, so whatever else moves the camera keeps its place.
		mShaken.localPosition -= mOffset;
		mOffset = Vector3.zero;

		if (!IsShaking)
		{
			return;
		}

		mTime += Time.deltaTime;
		if (IsShaking)
		{
			float phase = mTime * mFrequency * 2.0f * Mathf.PI;
			float amplitude = CurrentAmplitude();
			mOffset = new Vector3(Mathf.Sin(phase) * amplitude, Mathf.Sin(phase * 1.3f + 1.0f) * amplitude, 0.0f);
			mShaken.localPosition += mOffset;
		}
	}

	public void OnDisable()
	{
		if (mShaken != null)
		{
			mShaken.localPosition -= mOffset;
		}
		mOffset = Vector3.zero;
		mTime = mDuration;
	}
}
