using UnityEngine;

/// <summary>
/// Something a LevelCutsceneStep does over its duration. Init is called when the step begins, then
/// UpdateAction each frame with the step's normalised time (0 to 1, ending with 1).
/// </summary>
public abstract class LevelCutsceneAction : MonoBehaviour
{
	protected LevelCutsceneStep Step { get; private set; }

	public virtual void Init(LevelCutsceneStep step)
	{
		Step = step;
	}

	public abstract void UpdateAction(float t);
}
