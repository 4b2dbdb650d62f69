/*
 * Plays the current clip and switches to idle once it stops. Once per entry, it checks every
 * Character other than this one that lies within PunchDistance of it.
 */
using static Character;
using static FSM;
using UnityEngine;

public class CSPunch : CharacterFSM.CharState
{
	public const float PunchDistance = 1.5f;
	
	private bool mDoneHits;

	public CSPunch(CharacterFSM fsm, Character Character) : base(fsm, Character)
	{
	}

	protected override void Enter(FSMState PreviousState)
	{
		mCharacterAnim.Play();
		mDoneHits = false;
	}
	
	public override void Update()
	{
		if (!mCharacterAnim.IsPlaying())
		{
			State<CSIdle>().Activate();
		}

		// mDoneHits, reset in Enter, limits this scan to a single pass, which runs once the clip
		// time passes its length.
		if (mCharacterAnim.CurrentAnimState.time > mCharacterAnim.CurrentAnimState.length * 1.0f && !mDoneHits)
		{
			mDoneHits = true;
			
			Object[] characters = Object.FindObjectsOfType(typeof(Character));
			
			foreach (Character character in characters)
			{
				if (character != mCharacter)
				{
					Vector3 delta = character.transform.position - mCharacter.transform.position;
	
					if (delta.magnitude < PunchDistance)
					{
						if (Mathf.Sign(delta.x) == Mathf.Sign(mCharacter.transform.forward.x))
						{
						}
					}
				}
			}
		}
	}

	protected override void Exit(FSMState NewState)
	{
	}
}
