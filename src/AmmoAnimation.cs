/*
 * Pulses a UIWidget's color from ColorFrom to ColorTo every Duration seconds while Active, shaped
 * by TweenCurve; switching off restores the color read in Awake.
 */
using UnityEngine;

public class AmmoAnimation : MonoBehaviour
{
    private bool _active;
	
	public float Duration = 1;
	public Color ColorFrom;
	public Color ColorTo;
	public AnimationCurve TweenCurve = AnimationCurve.Linear(0, 0, 1, 1);
	
	public bool StartsActive;

	private UIWidget mWidget;
	private Color mColorBase;
	
	public bool Active
	{
		get
	    {
		    return _active;
	    }
		set
		{
			if (_active != value)
			{
				if (value)
					EnableEffect();
				else
					StopEffect();
			}
			_active = value;
		}
	}

	void Awake()
	{
		mWidget = GetComponent<UIWidget>();
		mColorBase = mWidget.color;
		
		if (StartsActive)
			Active = true;
	}

	void Update()
	{
		if (_active)
		{
		   	// Phase within the cycle, normalized to 0..1; with Duration 2 at Time.time 5 this
		   	// gives 1, then 0.5.
		   	float a = (Time.time % Duration);
			a = Mathf.Clamp(a, 0, Duration) / Duration;
			mWidget.color = Color.Lerp(ColorFrom, ColorTo, TweenCurve.Evaluate(a));
		}
	}
	
	void EnableEffect()
	{		
	}
	
	void StopEffect()
	{
		mWidget.color = mColorBase;
	}
}
