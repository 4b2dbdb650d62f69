using UnityEngine;

/// <summary>
/// Custom blend times between pairs of clips, used by CharacterAnim.Play instead of its default
/// fade.
/// </summary>
public class CharacterAnimData : ScriptableObject
{
	[System.Serializable]
	public class Transition
	{
		public AnimationClip From;
		public AnimationClip To;
		public float Duration;
	}

	public Transition[] Transitions = new Transition[0];

	/// <summary>
	/// The transition from one clip to another, or null when none is set.
	/// </summary>
	public Transition GetTransition(AnimationClip from, AnimationClip to)
	{
		foreach (Transition transition in Transitions)
		{
			if (transition.From == from && transition.To == to)
			{
				return transition;
			}
		}
		return null;
	}
}
