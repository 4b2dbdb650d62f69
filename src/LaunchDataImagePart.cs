using System.Collections;
using UnityEngine;

/// <summary>
/// One of the pieces of a launch data document: hidden until the player has found it, then shown
/// at once or faded in.
/// </summary>
public class LaunchDataImagePart : MonoBehaviour
{
	/// <summary>
	/// The widget showing the piece.
	/// </summary>
	public UIWidget widget;

	public bool revealed { get; private set; }

	private void Awake()
	{
		if (!revealed)
		{
			widget.alpha = 0f;
		}
	}

	public void ShowPartImmediate()
	{
		StopAllCoroutines();
		revealed = true;
		widget.alpha = 1f;
	}

	/// <summary>
	/// Counts as revealed from the start of the fade.
	/// </summary>
	public void ShowPartAnimation(float duration)
	{
		StopAllCoroutines();
		revealed = true;
		StartCoroutine(CR_Fade(duration));
	}

	public void HidePart()
	{
		StopAllCoroutines();
		revealed = false;
		widget.alpha = 0f;
	}

	/// <summary>
	/// Ends a running fade with the piece fully shown.
	/// </summary>
	public void SkipAnimation()
	{
		if (revealed)
		{
			ShowPartImmediate();
		}
	}

	private IEnumerator CR_Fade(float duration)
	{
		float t = 0f;
		while (t < duration)
		{
			widget.alpha = t / duration;
			t += Time.deltaTime;
			yield return null;
		}
		widget.alpha = 1f;
	}
}
