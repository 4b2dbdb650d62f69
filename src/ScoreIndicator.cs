/*
 * A floating score popup that requests its own hide from ElementShown, so each appearance plays
 * out once.
 */
using UnityEngine;

public class ScoreIndicator : DMUISpatial
{
	private UILabel _scoreLabel;

	protected override void Awake()
	{
		base.Awake();

		_scoreLabel = GetComponentInChildren<UILabel>();
	}
	
	protected override void ElementShown()
	{
		base.ElementShown();
		SingletonMonoBehaviour<DMUIManager>.instance.Hide(this);
	}
	
	public void UpdateScore(int score)
	{
		// Positive scores get a plus sign.
		if(_scoreLabel)
			_scoreLabel.text = score > 0 ? ("+" + NumberFormatter.FormatNumber(score)) : NumberFormatter.FormatNumber(score);
	}
}
