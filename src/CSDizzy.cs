/*
 * Dizzy reaction: plays the dizzy clip and reports Active until Finish completes the state.
 */
#pragma warning disable

using UnityEngine;

public class CSDizzy : Character.CharacterFSM.CharState
{

    public enum Phase
    {
        Active,
        None,
    }
    
    public Phase CurrentPhase { get; private set; }

    public CSDizzy (Character.CharacterFSM fsm, Character Character) : base (fsm, Character)
    {
    }

    private static string[] Animations = { "hit_react_dizzy" };

    public void Finish()
    {
        SetComplete();
    }

    protected override void Enter(FSM.FSMState previousState)
    {
        mCharacterAnim.Play(Animations[0]);
        CurrentPhase = Phase.Active;
    }

    protected override void Exit(FSM.FSMState newState)
    {
        // Runs on any exit, not only through Finish, so leaving always sets the character alert.
        mCharacter.AlertState = Character.AlertStates.Alert;
        CurrentPhase = Phase.None;
    }
}
