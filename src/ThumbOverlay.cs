using UnityEngine;

/// <summary>
/// The tutorial's touch hints: a thumb on the left or right of the screen that acts out a
/// gesture (tap, hold, swipe) until it is stopped. Each side plays the animation named after the
/// gesture.
/// </summary>
public class ThumbOverlay : MonoBehaviour
{
	public enum Side
	{
		None,
		Left,
		Right,
	}

	public enum Gesture
	{
		None,
		Tap,
		Hold,
		SwipeUp,
		SwipeDown,
		SwipeLeft,
		SwipeRight,
	}

	public static ThumbOverlay Instance { get; private set; }

	public GameObject leftThumb;
	public GameObject rightThumb;

	private void Awake()
	{
		Instance = this;
		leftThumb.SetActive(false);
		rightThumb.SetActive(false);
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Gesture None stops the side, as StopGesture does.
	/// </summary>
	public void PlayGesture(Side side, Gesture gesture)
	{
		GameObject thumb = GetThumb(side);
		if (thumb == null)
		{
			return;
		}
		if (gesture == Gesture.None)
		{
			StopGesture(side);
			return;
		}
		thumb.SetActive(true);
		Animation animation = thumb.GetComponent<Animation>();
		if (animation != null)
		{
			animation.Play(gesture.ToString());
		}
	}

	public void StopGesture(Side side)
	{
		GameObject thumb = GetThumb(side);
		if (thumb == null)
		{
			return;
		}
		Animation animation = thumb.GetComponent<Animation>();
		if (animation != null)
		{
			animation.Stop();
		}
		thumb.SetActive(false);
	}

	private GameObject GetThumb(Side side)
	{
		return side == Side.Left ? leftThumb : side == Side.Right ? rightThumb : null;
	}
}
