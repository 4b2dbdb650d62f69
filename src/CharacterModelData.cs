using UnityEngine;

/// <summary>
/// Sits on a character model, beside its Animation component. Holds the animation sets bound to
/// the model, and the current one while the model is back in its pool.
/// </summary>
[AddComponentMenu("Welvidex/Character/Character Model Data")]
public class CharacterModelData : MonoBehaviour
{
	public CharacterAnimSet[] AnimationSets = new CharacterAnimSet[0];
	public string CurrentAnimSet;
}
