using UnityEngine;

/// <summary>
/// A device's screen (its renderers). DeactivateScreen switches it off when the device dies: at
/// once, or with the dying flicker that lasts DeactivateTime; with deactivateOnFinish the
/// object itself is switched off at the end.
/// </summary>
[AddComponentMenu("Welvidex/Object/Screen Controller")]
public class FX_ScreenController : MonoBehaviour
{
	public bool deactivateOnFinish = false;
	public float DeactivateTime = 1.0f;
	public float FlickerPeriod = 0.1f;

	private float mDeactivateTimer;

	public bool IsDeactivationInProgress { get; private set; }

	public void Update()
	{
		if (!IsDeactivationInProgress)
		{
			return;
		}

		mDeactivateTimer += Time.deltaTime;
		if (mDeactivateTimer >= DeactivateTime)
		{
			FinishDeactivation();
		}
		else if (FlickerPeriod > 0.0f)
		{
			SetScreen((int)(mDeactivateTimer / FlickerPeriod) % 2 == 1);
		}
	}

	/// <summary>Turns the screen off, with the dying flicker when animate is set.</summary>
	public void DeactivateScreen(bool animate)
	{
		if (animate)
		{
			mDeactivateTimer = 0.0f;
			IsDeactivationInProgress = true;
		}
		else
		{
			FinishDeactivation();
		}
	}

	private void FinishDeactivation()
	{
		IsDeactivationInProgress = false;
		SetScreen(false);
		if (deactivateOnFinish)
		{
			gameObject.SetActive(false);
		}
	}

	private void SetScreen(bool on)
	{
		foreach (Renderer screen in GetComponentsInChildren<Renderer>())
		{
			screen.enabled = on;
		}
	}
}
