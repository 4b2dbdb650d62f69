using UnityEngine;

public class CSLedgeGrab_Target : Character.CharacterFSM.CharState
{
    public Character Attacker { get; private set; }
    public Ledge CurrentLedge { get; private set; }
    private RagdollPump mRagdollPump;

    public CSLedgeGrab_Target( Character.CharacterFSM fsm, Character Character ) : base( fsm, Character )
    {
    }

    public void Activate( Character attacker, Ledge ledge )
    {
        Attacker = attacker;
        CurrentLedge = ledge;
        Activate();
    }

    protected override void Enter( FSM.FSMState PreviousState )
    {
        // Syncs to the same ledge transform as the attacker so both kill animations line up.
        mCharacterAnim.StartWorldSync( CurrentLedge.transform );
        mCharacterAnim.Play( "ledge_kill_extra1" );
        OverrideSnapToMovementPlane( false );

        // kludge - ew... there must be a better way for the pump to cleanly abort a death sequence
        float tail = mCharacterAnim.CurrentAnimState.length - Random.Range( 0f, mCharacter.DyingConfig.RagdollStartRange );
        mRagdollPump = RagdollManager.PrepareToSwap( mCharacter, tail, mCharacter.DyingConfig.RagdollVelocityScale );
        mRagdollPump.SetDeathSource( Attacker.gameObject );

        // HACK: flag something for a stealth kill, could flag with a damage type?
        AIController ai = mCharacter.GetComponent<AIController>();
        if ( ai != null )
        {
            // An AI whose target carries the Player tag is not flagged as a stealth kill victim.
            bool ignoreCorpse = ai.Target != null && ai.Target.CompareTag( "Player" );
            ai.IsVictimOfStealthKill = !ignoreCorpse;
        }
    }

    protected override void Exit( FSM.FSMState NewState )
    {
        if ( mRagdollPump != null )
        {
            // only pass along a pump into CSDying
            CSDying deathToGoDie = State<CSDying>();
            // The pump passes on only into CSDying; any other next state drops it.
            if ( NewState == deathToGoDie )
            {
                deathToGoDie.SetRagdollPump( mRagdollPump );
            }
        }

        mCharacterAnim.ClearWorldSync();
        ResetSnapToMovementPlane();
        mRagdollPump = null;
    }
    public override void Update()
    {
        // Needs the pump created in Enter; Exit clears it.
        mRagdollPump.Update();
    }
}
