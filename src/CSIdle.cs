using UnityEngine;

/// <summary>
/// Standing still. Plays the idle clip of the character's alert state (one Config per
/// Character.AlertStates value) and switches clip when the alert state changes. Weapons can be
/// reloaded and switched here.
/// </summary>
public class CSIdle : Character.CharacterFSM.CharState, IReloadState
{
	[System.Serializable]
	public class Config
	{
		public string Animation = "idle";
	}

	const string ReloadAnimName = "stand_reload";

	Config[] mConfigs;
	Character.AlertStates mPlayingAlertState;

	/// <summary>
	/// configs holds one entry per Character.AlertStates value, in that order.
	/// </summary>
	public CSIdle(Character.CharacterFSM fsm, Character character, Config[] configs) : base(fsm, character)
	{
		mConfigs = configs;

		AllowHitReactionInterrupt = true;
		AllowHitReactionOverlay = true;
	}

	public void Reload()
	{
		mCharacter.StopReload(false, Character.AttachWeapon.Attach);		// First put the reload weapon in its hand
		mCharacter.StartReload(ReloadAnimName);
	}

	public void SwitchWeapon()
	{
		mCharacter.StopReload(false, Character.AttachWeapon.Attach);
		mCharacter.StartReload(ReloadAnimName, mCharacter.ChangeWeaponConfig.ChangeWeaponTime);
	}

	protected override void Enter(FSMState previousState)
	{
		PlayIdle();

		if (!mCharacter.IsReloadOverlayDone)
		{
			mCharacter.SwitchReloadOverlay(ReloadAnimName);
		}
	}

	protected override void Uncovered(FSMState poppedState)
	{
		PlayIdle();
	}

	public override void Update()
	{
		if (mCharacter.AlertState != mPlayingAlertState)
		{
			PlayIdle();
		}

		if (mCharacter.IsReloadOverlayDone)
		{
			mCharacter.StopReload(true, Character.AttachWeapon.Detach);
		}
	}

	protected override void Exit(FSMState newState)
	{
		// The reload overlay survives only into states that support it.
		if (!Character.StateSupportsReload(newState))
		{
			mCharacter.StopReload(false, Character.AttachWeapon.Detach);
		}
	}

	void PlayIdle()
	{
		mPlayingAlertState = mCharacter.AlertState;
		mCharacterAnim.Play(mConfigs[(int)mPlayingAlertState].Animation);
	}
}
