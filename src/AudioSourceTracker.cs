using UnityEngine;

/// <summary>
/// Nice little helper audio source game objects will follow any given game object.
/// Useful allows you to loop a 3D sound effect relative to the player speaking.
/// </summary>
public class AudioSourceTracker : MonoBehaviour {
	/// <summary>
	/// Enable this to disable all AudioSourceTrackers in the scene, intended
	/// for use by the rendering pipeline.
	/// </summary>
	public static bool DisableTracking = false;

	/// <summary>
	/// The game object to track.
	/// </summary>
	private GameObject mTarget;

	public GameObject Target {
		get { return mTarget; }
		set {
			mTarget = value;
			// Snapping at once puts the source in place for a sound started this frame, before the
			// next LateUpdate runs.
			LateUpdate();
		}
	}

	/// <summary>
	/// Runs after Update, so the target's movement for this frame is already applied. Only position
	/// follows; rotation is left alone.
	/// </summary>
	public void LateUpdate() {
		if (!DisableTracking && mTarget != null) {
			transform.position = mTarget.transform.position;
		}
	}
}
