using UnityEngine;

/// <summary>
/// Blinks the LEDs of a device (objects switched on and off, each BlinkPeriod, Lights[i] offset
/// by its index so they run in a chase). DeactivateLights puts them out when the device dies.
/// </summary>
[AddComponentMenu("Welvidex/Object/Lights/Light Blink Controller")]
public class FX_LightBlinkController : MonoBehaviour
{
	public GameObject[] Lights;
	public float BlinkPeriod = 0.5f;
	/// <summary>How long the LEDs flash fast before going out, when they blink out.</summary>
	public float BlinkOutTime = 1.0f;

	private float mTime;
	private float mOffAt;
	private bool mDeactivated;
	private bool mOut;

	public void Update()
	{
		if (mOut)
		{
			return;
		}

		mTime += Time.deltaTime;
		if (mDeactivated && mTime >= mOffAt)
		{
			SetLights(false);
			mOut = true;
			return;
		}

		// Blinking out runs four times faster.
		float period = mDeactivated ? BlinkPeriod * 0.25f : BlinkPeriod;
		if (Lights != null && period > 0.0f)
		{
			for (int i = 0; i < Lights.Length; ++i)
			{
				if (Lights[i] != null)
				{
					Lights[i].SetActive(((int)(mTime / period) + i) % 2 == 0);
				}
			}
		}
	}

	/// <summary>
	/// Stops the blinking: the LEDs flash fast for BlinkOutTime and go out when blinkOut is set,
	/// or go out at once.
	/// </summary>
	public void DeactivateLights(bool blinkOut)
	{
		mDeactivated = true;
		mOffAt = mTime + BlinkOutTime;
		if (!blinkOut)
		{
			SetLights(false);
			mOut = true;
		}
	}

	private void SetLights(bool on)
	{
		if (Lights == null)
		{
			return;
		}
		foreach (GameObject light in Lights)
		{
			if (light != null)
			{
				light.SetActive(on);
			}
		}
	}
}
