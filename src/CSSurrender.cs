/*
 * Makes a character surrender after the player keeps aiming at it. In Scared, each LateUpdate
 * starts a timer when the player aims at this character and resets it when they look away; once
 * the timer runs out with the aim held, the character plays the surrendering clip and OnSurrender
 * hands its inventory to the player and turns off damage targets, collisions and AI. When that
 * clip finishes, it moves to the grounded idle. A help message shows once if the player ignores
 * the character long enough.
 */
using System;
using UnityEngine;

using static Character;

public class CSSurrender : Character.CharacterFSM.CharState
{
	[Serializable]
	public class Config {
		public AudioSet SurrenderSound = null;
		public string ScaredAnimName = "officer_surrendering_idle";
		public string SurrenderingAnimName = "officer_surrendering_to_ground";
		public string SurrenderedAnimName = "officer_surrendering_ground_idle";
		public float TimeToSurrender = 1.0f;
		public float HelpMessageDelay = 6f;
	};
	Config mConfig;
	
	/// <summary>
	/// Nothing in this class clears it, so the help message shows at most once for each instance.
	/// </summary>
	bool mHasTriggeredHelpMessage = false;

	public enum SurrenderPhase {
		None,
		Scared,
		Surrendering,
		Surrendered,
	}
	/// <summary>
	/// Declared in progression order, which LateUpdate uses to compare phases.
	/// </summary>
	public SurrenderPhase CurrentPhase;
	
	/// <summary>
	/// Absolute time at which surrender happens; -1 means the timer is not running.
	/// </summary>
	float mSurrenderTime;
	
	PlayerController mPlayerControl;
	
	public CSSurrender( CharacterFSM fsm, Character Character, Config config )
		: base( fsm , Character )
	{	
		// Store references off for things
		mConfig = config;
	}
	
	/// <summary>
	/// Looks up the tagged player lazily and caches the controller; while none is found, it
	/// searches again on every access.
	/// </summary>
	PlayerController PlayerControl {
		get {
			if (mPlayerControl == null) {
				GameObject player = GameObject.FindGameObjectWithTag("Player");
				if (player != null) {
					mPlayerControl = player.GetComponent<PlayerController>();
				}
			}
			return mPlayerControl;
		}
	}
	
	protected override void Enter(FSM.FSMState PreviousState)
	{
		ResetSurrenderTimer();
		
		CurrentPhase = SurrenderPhase.Scared;
		PlayAnim(mConfig.ScaredAnimName);
	}
		
	protected override void Exit(FSM.FSMState newState)
	{
		CurrentPhase = SurrenderPhase.None;
		
		base.Exit(newState);
	}

	void ResetSurrenderTimer()
	{
		mSurrenderTime = -1.0f;
	}
	
	bool IsSurrenderTimerStarted()
	{
		return (mSurrenderTime >= 0.0f);
	}
	
	bool IsSurrenderTimerFinished()
	{
		// Example with TimeToSurrender 1: aiming starts at t = 10, so surrender happens on the
		// first LateUpdate after t = 11 if the aim never breaks.
		return (IsSurrenderTimerStarted() && Time.time > mSurrenderTime);
	}
	
	void StartSurrenderTimer()
	{
		mSurrenderTime = Time.time + mConfig.TimeToSurrender;
	}

	public override void LateUpdate()
	{
		//simple scared counter

		if (CurrentPhase < SurrenderPhase.Surrendering)
		{
			// update pretty much every frame to check if we're aimed at
			if( PlayerIsAimedAtMe() )
			{
				// Only attempt the surrender if we have aimed at for more than a second.
				if( IsSurrenderTimerStarted() == false )
				{
					StartSurrenderTimer();
				}
			}
			else
			{
				// reset timer to try again
				ResetSurrenderTimer();
				
				// trigger the help message after a delay if we haven't already
				if( mHasTriggeredHelpMessage == false && TimeActive > mConfig.HelpMessageDelay )
				{
					HelpEventsModel.Show( HelpEvents.OfficerIgnored );
					mHasTriggeredHelpMessage = true;
				}
			}
		}

		// Surrender on the first frame finished moving to the ground.
		switch( CurrentPhase )
		{
		case SurrenderPhase.Scared:
			if( IsSurrenderTimerFinished() )
			{
				CurrentPhase = SurrenderPhase.Surrendering;
				PlayAnim(mConfig.SurrenderingAnimName);
				
				OnSurrender();
			}
			break;
		case SurrenderPhase.Surrendering:
			if( mCharacterAnim.IsFinished() == true )
			{
				CurrentPhase = SurrenderPhase.Surrendered;
				PlayAnim(mConfig.SurrenderedAnimName);
			}
			break;
		default:
			break;
		}
		
	}
	
	void OnSurrender()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		
		Inventory lEnemyInventory = mCharacter.GetComponent<Inventory>();
		Inventory lPlayerInventory = player != null ? player.GetComponent<Inventory>() : null;
		
		if(lPlayerInventory != null && lEnemyInventory != null)
		{
			// Inventory moves to the player only when both sides have one.
			lEnemyInventory.SurrenderTo(lPlayerInventory);
		}
		
		// play my surrender sound
		if (mConfig.SurrenderSound != null) {
			SingletonMonoBehaviour<DMUIManager>.instance.Play(mConfig.SurrenderSound);
		}

		GameStateManager.statsModel.AddEvent(StatsEventTypes.EnemySurrendered, 1, mCharacter.gameObject);
		
		// disable my damage targets
		DamageTargets dt = mCharacter.GetComponent<DamageTargets>();
		if( dt != null )
		{
			dt.enabled = false;
		}
		
		// disable my ability to collide with things (for melee bumps)
		CharacterController cc = mCharacter.GetComponent<CharacterController>();
		if( cc != null )
		{
			cc.enabled = false;
		}
		
		// flag my ai Controller as surrendered
		AIController ai = mCharacter.GetComponent<AIController>();
		if(ai != null )
		{
			ai.HasSurrendered = true;
		}
		else
		{
			DMDebug.LogError("CSSurrender.cs: OnSurrender - ({0}): aiController is nulll, cant set the flag to say he's surrendered", ai );
		}
	}

	bool PlayerIsAimedAtMe()
	{
		PlayerController l_playerControl = PlayerControl;
		return l_playerControl != null && l_playerControl.AimedAtObject == mCharacter.gameObject;
	}

	void PlayAnim(string animName)
	{
		// Empty config names are skipped, leaving the current clip playing.
		if(string.IsNullOrEmpty(animName) == false)
		{
			mCharacterAnim.Play( animName );
		}
	}

	public override string GetDebugDisplayString()
	{
		return string.Format( "{0} {1}", base.GetDebugDisplayString(), CurrentPhase );
	}
}
