/// <summary>
/// AI state that is active exactly while the character's CSStunned state is active, fetching that
/// state on the first query.
/// </summary>
public class AIStunned : AIController.AIFSM.AIState
{
	private CSStunned stunned;

	public AIStunned(AIController.AIFSM fsm, Character Character, AIController Controller)
		: base(fsm, Character, Controller)
	{
	}

	public override bool ShouldActivate()
	{
		if (stunned == null)
		{
			stunned = mCharacter.State<CSStunned>();
		}
		return stunned.IsActive();
	}
}
