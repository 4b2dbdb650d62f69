using UnityEngine;

/// <summary>
/// A full-body hit reaction, pushed over the base state by CharState.OnDamage when a hit is heavy
/// enough (TriggerOnTotalDamage). It plays a front or back clip, by where the hit came from, and
/// cannot be interrupted until the clip ends. The same Config also drives the additive overlay
/// that Character plays for lighter hits.
/// </summary>
public class CSHitReaction : Character.CharacterFSM.CharState
{
	/// <summary>
	/// A hit of TriggerOnTotalDamage or more interrupts interruptible states with this reaction.
	/// MediumDamage and HeavyDamage pick heavier clips; 0 or less means no such tier.
	/// FrontAnimations and BackAnimations run from the lightest reaction to the heaviest.
	/// </summary>
	[System.Serializable]
	public class Config
	{
		public AnimationClip[] FrontAnimations = new AnimationClip[0];
		public AnimationClip[] BackAnimations = new AnimationClip[0];
		public float HitReactionTime = 0.5f;
		public float TriggerOnTotalDamage = -1f;
		public float MediumDamage = -1f;
		public float HeavyDamage = -1f;
	}

	Config mConfig;
	Health.DamageEventArgs mDamage;

	public CSHitReaction(Character.CharacterFSM fsm, Character character, Config config) : base(fsm, character)
	{
		mConfig = config;

		AllowHitReactionOverlay = false;
	}

	/// <summary>
	/// Plays the reaction to e over the current state.
	/// </summary>
	public void Push(Health.DamageEventArgs e)
	{
		mDamage = e;
		Push();
	}

	protected override void Enter(FSMState previousState)
	{
		AnimationClip clip = ChooseClip();
		if (clip != null)
		{
			mCharacterAnim.Play(clip.name);
		}
		mDamage = null;
	}

	public override void Update()
	{
		if (mCharacterAnim.IsFinished())
		{
			SetComplete();
		}
	}

	/// <summary>
	/// A hit from in front of the character takes a front clip, any other a back clip. Without
	/// damage details (a plain Activate) the lightest front clip is used.
	/// </summary>
	AnimationClip ChooseClip()
	{
		AnimationClip[] clips = mConfig.FrontAnimations;
		float amount = 0f;
		if (mDamage != null)
		{
			Vector3 toOrigin = mDamage.Origin - mCharacter.transform.position;
			if (Vector3.Dot(toOrigin, mCharacter.transform.forward) <= 0f)
			{
				clips = mConfig.BackAnimations;
			}
			amount = mDamage.Amount;
		}
		if (clips == null || clips.Length == 0)
		{
			return null;
		}

		int index = 0;
		if (mConfig.HeavyDamage > 0f && amount >= mConfig.HeavyDamage)
		{
			index = clips.Length - 1;
		}
		else if (mConfig.MediumDamage > 0f && amount >= mConfig.MediumDamage)
		{
			index = Mathf.Min(1, clips.Length - 1);
		}
		return clips[index];
	}
}
