// Stand-in for NGUI's UISlider: a value between 0 and 1 shown by stretching its foreground; a change sends functionName(value) to eventReceiver.
using UnityEngine;

public class UISlider : IgnoreTimeScale
{
	// The bar that shows the value: a filled sprite is filled, anything else is scaled along x from fullSize.
	public Transform foreground;
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";

	[SerializeField] float rawValue = 1f;
	[SerializeField] Vector2 mFullSize = Vector2.zero;

	// The foreground's size at full value (its scale when the slider starts, unless set).
	public Vector2 fullSize
	{
		get
		{
			if (mFullSize == Vector2.zero && foreground != null)
			{
				mFullSize = foreground.localScale;
			}
			return mFullSize;
		}
	}

	public float sliderValue
	{
		get { return rawValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (rawValue == v)
			{
				return;
			}
			rawValue = v;
			UpdateForeground();
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			{
				eventReceiver.SendMessage(functionName, rawValue, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void Start()
	{
		UpdateForeground();
	}

	void UpdateForeground()
	{
		if (foreground == null)
		{
			return;
		}
		UIFilledSprite filled = foreground.GetComponent<UIFilledSprite>();
		if (filled != null)
		{
			filled.fillAmount = rawValue;
			return;
		}
		Vector2 size = fullSize;
		Vector3 scale = foreground.localScale;
		scale.x = size.x * rawValue;
		scale.y = size.y;
		foreground.localScale = scale;
	}
}
