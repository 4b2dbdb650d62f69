// Stand-in for NGUI's UIScrollBar: a scroll position between 0 and 1; a draggable panel using the bar follows it.
using UnityEngine;

public class UIScrollBar : MonoBehaviour
{
	[SerializeField] float mScroll;

	// Called with the bar when its value changes (the draggable panel listens here).
	internal System.Action<UIScrollBar> changed;

	public float scrollValue
	{
		get { return mScroll; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mScroll != v)
			{
				mScroll = v;
				if (changed != null)
				{
					changed(this);
				}
			}
		}
	}

	// Sets the value without telling the listeners (the panel moving the bar to match its position).
	internal void SetQuietly(float value)
	{
		mScroll = Mathf.Clamp01(value);
	}
}
