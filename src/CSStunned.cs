/*
 * Holds a character in a timed stun, playing a chosen animation or stopping animation, showing an
 * optional effect parented to the character and draining health each frame until the end time.
 */
using UnityEngine;
using static Character;

public class CSStunned : CharacterFSM.CharState {
	/// <summary>
	/// An absolute Time.time value set by Push; Update completes the state once the clock reaches
	/// it.
	/// </summary>
	public float EndTime;
	public string AnimationName;

	float mDamagePerSecond;
	GameObject mInstigator;
	GameObject mEffectPrefab;
	GameObject mEffect;
	/// <summary>
	/// Reused every frame, with only the amount rewritten.
	/// </summary>
	DamageInfo mDamageInfo = new DamageInfo();
	
	public CSStunned(CharacterFSM fsm, Character Character)
		: base(fsm, Character) { }

	public void Push(float stunDuration, float damagePerSecond, GameObject effectPrefab, GameObject instigator) {
		EndTime = Time.time + stunDuration;
		mDamagePerSecond = damagePerSecond;
		mInstigator = instigator;
		mEffectPrefab = effectPrefab;
		Push();
	}

	protected override void Enter(FSM.FSMState previousState) {
		if (!string.IsNullOrEmpty(AnimationName)) {
			mCharacterAnim.Play(AnimationName);
		}
		else {
			mCharacterAnim.Stop();
		}
		if (mEffectPrefab) {
			mEffect = GameObject.Instantiate(mEffectPrefab) as GameObject;
			mEffect.transform.parent = mCharacter.transform;
			// Copies the prefab's own local pose so it is kept relative to the character.
			mEffect.transform.localPosition = mEffectPrefab.transform.localPosition;
			mEffect.transform.localRotation = mEffectPrefab.transform.localRotation;
		}
	}

	protected override void Exit(FSM.FSMState newState) {
		if (mEffect) {
			Object.Destroy(mEffect);
		}
	}

	public override void Update() {
		if (mDamagePerSecond > 0) {
			// Spreads the damage over frames, for example 10 per second at a 0.02 s frame deals
			// 0.2 per frame.
			mDamageInfo.DamAmount = mDamagePerSecond * Time.deltaTime;
			mHealth.ReceiveDamage(mDamageInfo, mInstigator);
		}

		if (Time.time >= EndTime) {
			SetComplete();
		}
	}
}
