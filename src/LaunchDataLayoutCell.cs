using System.Collections;
using UnityEngine;

/// <summary>
/// The launch data document on the mission results: the document's image, its name, and the
/// pieces laid over it that the player has found. Changing to the next document fades the old one
/// out and the new one in with no pieces shown.
/// </summary>
public class LaunchDataLayoutCell : MonoBehaviour
{
	public UITexture image;
	public UILabel label;
	public LaunchDataImagePart[] allParts = new LaunchDataImagePart[0];

	public void SetImageTexture(Texture2D texture)
	{
		image.mainTexture = texture;
	}

	public void SetLabelText(string key)
	{
		label.text = DMUIElement.GetUpperString(key);
	}

	public void SkipAnimation()
	{
		StopAllCoroutines();
		image.alpha = 1f;
		foreach (LaunchDataImagePart part in allParts)
		{
			part.SkipAnimation();
		}
	}

	/// <summary>
	/// Half the time fading out, half fading in.
	/// </summary>
	public IEnumerator CR_ChangeGroupAnimation(float duration, Texture2D texture, string labelKey)
	{
		float half = duration * 0.5f;
		for (float t = 0f; t < half; t += Time.deltaTime)
		{
			image.alpha = 1f - t / half;
			yield return null;
		}

		SetImageTexture(texture);
		SetLabelText(labelKey);
		foreach (LaunchDataImagePart part in allParts)
		{
			part.HidePart();
		}

		for (float t = 0f; t < half; t += Time.deltaTime)
		{
			image.alpha = t / half;
			yield return null;
		}
		image.alpha = 1f;
	}
}
