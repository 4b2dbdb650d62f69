using System.Collections;
using UnityEngine;

/// <summary>
/// A scripted sequence in a level, played when its object is enabled: its LevelCutsceneSteps (the
/// children, in order) run one after the other. While it plays it is the ActiveCutscene, which
/// holds back the player, the HUD and the level's end.
/// </summary>
public class LevelCutscene : MonoBehaviour
{
	public static LevelCutscene ActiveCutscene { get; private set; }

	public void OnEnable()
	{
		StartCoroutine(Play());
	}

	public void OnDisable()
	{
		if (ActiveCutscene == this)
		{
			ActiveCutscene = null;
		}
	}

	private IEnumerator Play()
	{
		ActiveCutscene = this;
		foreach (LevelCutsceneStep step in GetComponentsInChildren<LevelCutsceneStep>())
		{
			LevelCutsceneAction[] actions = step.GetComponents<LevelCutsceneAction>();
			foreach (LevelCutsceneAction action in actions)
			{
				action.Init(step);
			}

			float time = 0f;
			while (time < step.Duration)
			{
				foreach (LevelCutsceneAction action in actions)
				{
					action.UpdateAction(time / step.Duration);
				}
				yield return null;
				time += Time.deltaTime;
			}
			foreach (LevelCutsceneAction action in actions)
			{
				action.UpdateAction(1f);
			}
		}
		ActiveCutscene = null;
	}
}
