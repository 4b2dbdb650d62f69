using System;
using static Character;
using static FSM;
using UnityEngine;

/// <summary>
/// Plays a prepare clip, then a talking clip, and logs radio start and stop stats only around the
/// talking phase.
/// </summary>
public class CSRadio : CharacterFSM.CharState
{
	#region Nested Classes

	[Serializable]
	public class Config 
	{
		public string PrepareAnimName = "idle_computer_frustrated";
		public string TalkingAnimName = "idle_guard_shoulder_shrug";
		public AudioSet RadioTellSound;
    }

	public enum RadioPhase
	{
		None,
		Prepare,
		Talking,
	}
    #endregion
	
	// The name of the anim to play when the AI is continually reporting to its external force.
	CSRadio.Config mConfig;	
    public CSRadio.RadioPhase CurrentPhase;
    private StatsModel mStats;
	private AudioSetInstance mRadioTellSound;

	public CSRadio (CharacterFSM fsm, Character Character, Config config) : base(fsm, Character)
	{
		mConfig = config;
	}

    public void Activate(StatsModel stats)
    {
        mStats = stats;
        Activate();
    }

	protected override void Enter(FSMState PreviousState)
	{
		CurrentPhase = RadioPhase.Prepare;
		PlayAnim(mConfig.PrepareAnimName);
		
		// The sound is optional; the instance is kept so Exit can stop it.
		if (mConfig.RadioTellSound != null)
		{
			mRadioTellSound = mConfig.RadioTellSound.Play(mCharacter.gameObject);
		}
	}

    protected override void Exit(FSMState newState)
    {
        // A stop event is recorded only when the matching start was, that is, when the talking
        // phase was reached.
        if (CurrentPhase == RadioPhase.Talking && mStats != null)
        {
            mStats.AddEvent(StatsEventTypes.AIRadioStop, 1, mCharacter.gameObject);
        }
		
		if (mRadioTellSound != null)
		{
			mRadioTellSound.Stop();
			mRadioTellSound = null;
		}

        CurrentPhase = RadioPhase.None;
		mCharacterAnim.DetachProp();

		base.Exit(newState);
    }

	// Any actions that need to occur before the next animation frame gets drawn go here.
	// For example, AI movement should be done in late update to minimize the chance of vibrating
	// while moving up or down slopes.
	public override void LateUpdate()
	{
        switch (this.CurrentPhase)
        {
            
            case RadioPhase.Prepare:
                {
                    // Talking begins only once the prepare clip has finished.
                    if (mCharacterAnim.IsFinished())
                    {
                        CurrentPhase = RadioPhase.Talking;
                        if (mStats != null)
                        {
                            mStats.AddEvent(StatsEventTypes.AIRadioStart, 1, mCharacter.gameObject);
                        }
						
						VOManager.TryPlayVOLine(VOManager.VOEvents.RadioBase, mCharacterAudio);
						
                        PlayAnim(mConfig.TalkingAnimName);
                    }
                    break;
                }	
		}
	}

	private void PlayAnim(string animName)
	{
		// A null or empty name skips the clip and leaves the previous animation running.
		if (!string.IsNullOrEmpty(animName))
		{
			mCharacterAnim.Play(animName);
		}
	}

	public override string GetDebugDisplayString()
	{
		return string.Format("{0} {1}", base.GetDebugDisplayString(), CurrentPhase);
	}
}
