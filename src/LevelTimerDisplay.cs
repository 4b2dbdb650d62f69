/*
 * Finds the scene's LevelTimer once. Every 0.1 seconds it writes the remaining time, formatted by
 * DMTime, to a TextMesh while the timer is active.
 */
using UnityEngine;
using System.Collections;

public class LevelTimerDisplay : MonoBehaviour
{
	public TextMesh textMesh;
	
	private LevelTimer mLevelTimer;

	private void Start()
	{
		mLevelTimer = FindObjectOfType(typeof(LevelTimer)) as LevelTimer;
		
		StartCoroutine("UpdateRoutine");
	}
	
	private IEnumerator UpdateRoutine()
	{
		while(true)
		{
			// When there is no timer or it is inactive, the text keeps its last value.
			if(mLevelTimer != null && mLevelTimer.IsActive)
			{
				float remaining = mLevelTimer.TimeRemaining;
				textMesh.text = DMTime.FormatDuration("{M:D2}:{s:D2}", remaining);
			}
		
			yield return new WaitForSeconds(0.1f);
		}
	}
}
