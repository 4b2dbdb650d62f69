using UnityEngine;

/// <summary>
/// An element that hides itself duration seconds after it has been shown (a popup, a banner, a
/// damage splat).
/// </summary>
public class TimedElement : DMUIElement
{
	public float duration = 2f;

	protected override void ElementShown()
	{
		base.ElementShown();
		CancelInvoke("HideElement");
		Invoke("HideElement", duration);
	}

	protected override void ElementHidden()
	{
		base.ElementHidden();
		CancelInvoke("HideElement");
	}

	private void HideElement()
	{
		DMUIManager.instance.Hide(this);
	}
}
