using UnityEngine;

/// <summary>
/// Plays a full-screen movie through its camera and tells its listeners when the movie has
/// stopped, at its end or when the player skips it (Enter, or a tap on the screen). The object
/// removes itself once stopped.
/// </summary>
public class VideoPlayerCamera : MonoBehaviour
{
	public delegate void VideoStoppedDelegate();

	/// <summary>
	/// Length of the movie in seconds.
	/// </summary>
	public float duration = 10f;
	public bool skippable = true;

	public event VideoStoppedDelegate OnStopped;

	public bool isPlaying { get; private set; }

	private float _startedAt;

	public void Play()
	{
		isPlaying = true;
		_startedAt = Time.realtimeSinceStartup;
	}

	public void Stop()
	{
		if (!isPlaying)
		{
			return;
		}
		isPlaying = false;
		if (OnStopped != null)
		{
			OnStopped();
		}
		Destroy(gameObject);
	}

	/// <summary>
	/// Real time, so the movie runs its length whatever the time scale.
	/// </summary>
	private void Update()
	{
		if (!isPlaying)
		{
			return;
		}
		bool skipped = skippable && (Input.GetKeyDown(KeyCode.Return) || Input.GetMouseButtonDown(0));
		if (skipped || Time.realtimeSinceStartup - _startedAt >= duration)
		{
			Stop();
		}
	}
}
