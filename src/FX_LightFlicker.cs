using UnityEngine;

/// <summary>
/// Flickers a light card (the renderer's material colour) between MinIntensity and MaxIntensity
/// of its colour, changing FlickerRate times a second. FadeOut takes it down to dark over
/// FadeTime and switches the renderer off.
/// </summary>
[AddComponentMenu("Welvidex/Object/Lights/Light Flicker")]
public class FX_LightFlicker : MonoBehaviour
{
	public float MinIntensity = 0.6f;
	public float MaxIntensity = 1.0f;
	public float FlickerRate = 12.0f;
	public float FadeTime = 0.5f;

	private Color mBaseColor;
	private float mIntensity = 1.0f;
	private float mNextFlicker;
	private float mFade = 1.0f;
	private bool mFadingOut;

	public void Start()
	{
		if (renderer != null)
		{
			mBaseColor = renderer.material.color;
		}
	}

	public void Update()
	{
		if (renderer == null || !renderer.enabled)
		{
			return;
		}

		if (Time.time >= mNextFlicker)
		{
			mIntensity = Random.Range(MinIntensity, MaxIntensity);
			mNextFlicker = Time.time + 1.0f / FlickerRate;
		}

		if (mFadingOut)
		{
			mFade = (FadeTime > 0.0f) ? Mathf.Max(0.0f, mFade - Time.deltaTime / FadeTime) : 0.0f;
		}

		Color color = mBaseColor * (mIntensity * mFade);
		color.a = mBaseColor.a;
		renderer.material.color = color;

		if (mFadingOut && mFade <= 0.0f)
		{
			renderer.enabled = false;
		}
	}

	/// <summary>Fades the light out for good.</summary>
	public void FadeOut()
	{
		mFadingOut = true;
	}
}
