/*
 * Shows search progress as a draining fill: progress 0.25 leaves fill 0.75.
 */
using UnityEngine;

public class SearchingIndicator : DMUISpatial
{
	public UIFilledSprite filledSprite;
	
	public void SetProgress(float progress)
	{
		float remaining = 1 - progress;

		filledSprite.fillAmount = remaining;
	}
}
