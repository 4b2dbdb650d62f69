/*
 * Plays a character's grate-removal interaction with a vent, then hands control to the crouch
 * state. Enter turns the character along the vent's forward axis and, if the vent is closed, plays
 * the removal clips synced to the interactable's position. LateUpdate triggers the interactable
 * part way through the clip and activates crouching once the clip ends. Exit clears the world sync
 * and ends any interaction still in progress.
 */
using UnityEngine;

public class CSVent : CSInteract
{
    [System.Serializable]
    public class Config
    {
        /// <summary>
        /// Clip time in seconds after which LateUpdate triggers the interaction.
        /// </summary>
        public float OpenAnimTime = 0.26666668f;
    }

    public enum Phase
    {
        Open,
        Done
    }

    public CSVent(Character.CharacterFSM fsm, Character Character, Config config)
        : base(fsm, Character)
    {
        mConfig = config;
    }

    public override void Activate(Interactable i)
    {
        // Stored before calling base.Activate; Enter reads it.
        mVent = i.GetComponent<Vent>();
        base.Activate(i);
    }

    protected override void Enter(FSM.FSMState PreviousState)
    {
        Vector3 vVentNormal = (mVent.transform.position - mCharacter.transform.position);
        // Projecting onto the vent's forward axis keeps only the part of the offset along it, so
        // the character faces straight into the vent from either side.
        mTargetRotation = Quaternion.LookRotation(Vector3.Project(vVentNormal, mVent.transform.forward));

        if (!mVent.IsOpen)
        {
            mPhase = Phase.Open;
            mCharacterAnim.Play("crouch_down");
            mCharacterAnim.Play("grate_remove");

            Vector3 pos = InteractableObject.transform.position;
            // When the character stands on the side the vent's forward axis points to, the sync
            // point moves 0.1 units back along that axis.
            if (Vector3.Dot(vVentNormal, mVent.transform.forward) < 0)
            {
                pos -= mVent.transform.forward * 0.1f;
            }
            mCharacterAnim.StartWorldSync(pos, mTargetRotation);
        }
        else if (mVent.IsOpen)
        {
            mPhase = Phase.Done;
        }
    }
    
    public override void Update()
    {
    }

    public override void LateUpdate()
    {
        switch (mPhase)
        {
            case Phase.Open:
                if (!InteractableObject.IsInteracting)
                {
                    // Fires once the clip passes OpenAnimTime, or when it finishes if it is
                    // shorter.
                    if (mCharacterAnim.CurrentAnimState.time > mConfig.OpenAnimTime || mCharacterAnim.IsFinished())
                    {
                        InteractableObject.Interact(mCharacter.gameObject);
                    }
                }
                if (mCharacterAnim.IsFinished())
                {
                    mCharacter.State<CSCrouch>().Activate();
                    mPhase = Phase.Done;
                }
                break;

            case Phase.Done:
                // Also reached at once for an already open vent, where Enter skips the animation.
                mCharacter.State<CSCrouch>().Activate();
                break;
        }
    }

    protected override void Exit(FSM.FSMState NewState)
    {
        mCharacterAnim.ClearWorldSync();
        if (InteractableObject.IsInteracting)
        {
            InteractableObject.Deinteract();
        }
    }

    Config mConfig;
    Phase mPhase;
    Vent mVent;
    Quaternion mTargetRotation;

}
