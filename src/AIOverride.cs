using UnityEngine;

// Override state is used for specific player actions that prevent the AI
// from doing anything else. StealthKill/LedgeGrab/HitReaction/Dying
public class AIOverride : AIController.AIFSM.AIState 
{
	private CSStealthKill_Target mCSStealthKill_Target;
	private CSLedgeGrab_Target mCSLedgeGrab_Target;
	private CSHitReaction mCSHitReaction;
	private CSDying mCSDying;
	private bool bInitialized = false;

	public AIOverride(AIController.AIFSM fsm, Character Character, AIController Controller) : 
		base(fsm, Character, Controller)
	{ }

	// Activate if in the override state
	public override bool ShouldActivate()
	{
		// References are cached on the first call rather than in the constructor.
		if (!bInitialized) {
			// Get a cached references 
			mCSStealthKill_Target = mCharacter.State<CSStealthKill_Target>();
			mCSLedgeGrab_Target = mCharacter.State<CSLedgeGrab_Target>();
			mCSHitReaction = mCharacter.State<CSHitReaction>();
			mCSDying = mCharacter.State<CSDying>();
			bInitialized = true;
		}

		// Any of these reactions holds the AI here. This state has no Enter or Update, so it does
		// nothing while they play out.
		if (mCSStealthKill_Target.IsActive() ||
		    mCSLedgeGrab_Target.IsActive() ||
		    mCSHitReaction.IsActive() ||
		    mCSDying.IsActive())
		{
			return true;
		}
		return false;
	}
}
