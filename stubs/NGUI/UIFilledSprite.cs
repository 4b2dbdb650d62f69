// Stand-in for NGUI's UIFilledSprite: a sprite drawn partly filled; keeps the filled fraction.
using UnityEngine;

public class UIFilledSprite : UISprite
{
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			float amount = Mathf.Clamp01(value);
			if (mFillAmount != amount)
			{
				mFillAmount = amount;
				MarkChanged();
			}
		}
	}
}
