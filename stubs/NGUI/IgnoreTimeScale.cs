// Stand-in for NGUI's IgnoreTimeScale: base of the components that can advance on real (unscaled) time.
using UnityEngine;

public class IgnoreTimeScale : MonoBehaviour
{
	float mLastRealTime;
	int mLastFrame = -1;
	float mRealDelta;

	// Real time since this component's call in the previous frame; 0 on the first call after a pause, and the
	// same value when called again within a frame.
	protected float UpdateRealTimeDelta()
	{
		int frame = Time.frameCount;
		if (frame == mLastFrame)
		{
			return mRealDelta;
		}
		float now = Time.realtimeSinceStartup;
		mRealDelta = (mLastFrame >= 0 && frame == mLastFrame + 1) ? Mathf.Max(0f, now - mLastRealTime) : 0f;
		mLastFrame = frame;
		mLastRealTime = now;
		return mRealDelta;
	}
}
