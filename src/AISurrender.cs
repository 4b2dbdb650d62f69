/*
 * Puts an AI into surrender when it is allowed to and is the only attacker (or no AI is attacking)
 * and either sees the player or is already surrendering. Once it reaches the Surrendered phase, it
 * stays active even if that is no longer true. Enter activates CSSurrender and Exit deactivates
 * it.
 */
using UnityEngine;

public class AISurrender : AIController.AIFSM.AIState
{
	private Senses mSenses;

	private CSSurrender mCSSurrender;

	public AISurrender(AIController.AIFSM fsm, Character Character, AIController Controller)
		: base(fsm, Character, Controller)
	{
		mSenses = Character.GetComponent<Senses>();
	}

	public override bool ShouldActivate()
	{
		return mAIController.CanSurrender && (HasSurrendered() || (IsAlone() && (SeesThePlayer() || IsSurrendering())));
	}

	private bool IsSurrendering()
	{
		// mCSSurrender stays null until the first Enter, so both phase checks return false before
		// then.
		return mCSSurrender != null && mCSSurrender.IsActive() && mCSSurrender.CurrentPhase < CSSurrender.SurrenderPhase.Surrendered;
	}

	private bool HasSurrendered()
	{
		return mCSSurrender != null && mCSSurrender.IsActive() && mCSSurrender.CurrentPhase >= CSSurrender.SurrenderPhase.Surrendered;
	}

	private bool IsAlone()
	{
		return AIManager.Instance.TotalAttackingAICount == 0 || (AIManager.Instance.TotalAttackingAICount == 1 && AIManager.Instance.IsAttacking(mAIController));
	}

	private bool SeesThePlayer()
	{
		if (mSenses.Target != null && mSenses.Target.CompareTag("Player"))
		{
			float sinceLastSense = Time.time - mSenses.TargetLastSenseTime;
			float sinceFirstSense = Time.time - mSenses.CurrentTargetFirstSenseTime;
			// The player must have been sensed within the last 0.5 s and first sensed at least 1 s
			// ago.
			return sinceLastSense < 0.5f && sinceFirstSense >= 1f;
		}
		return false;
	}

	protected override void Enter(FSM.FSMState previousState)
	{
		base.Enter(previousState);
		mCSSurrender = mCharacter.State<CSSurrender>();
		mCSSurrender.Activate();
	}

	protected override void Exit(FSM.FSMState newState)
	{
		mCSSurrender.Deactivate();
		base.Exit(newState);
	}
}
