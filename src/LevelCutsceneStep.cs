using UnityEngine;

/// <summary>
/// One step of a LevelCutscene: the LevelCutsceneAction components on its object run together for
/// Duration seconds.
/// </summary>
public class LevelCutsceneStep : MonoBehaviour
{
	public float Duration = 1f;
}
