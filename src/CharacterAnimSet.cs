using UnityEngine;

/// <summary>
/// A named set of animation clips (a weapon's stance, for example) that CharacterAnim binds to a
/// character's Animation component.
/// </summary>
public class CharacterAnimSet : ScriptableObject
{
	public string Name;
	public AnimationClip[] Clips = new AnimationClip[0];
}
