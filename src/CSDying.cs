/*
 * Death state built on the full-body hit reaction selection. Tranquilizer damage plays the
 * sleep-dart death clip. An explosion with ragdoll enabled plays no clip, and other damage picks a
 * clip from accumulated damage; both of these play the death voice set. With ragdoll enabled,
 * RagdollManager supplies a pump timed near the clip's end, and LateUpdate drives it. Without
 * ragdoll, ContinueOnDeath is notified once the animation stops. AlreadyDead skips all of Enter's
 * setup; Exit clears it and the pump.
 */
using UnityEngine;

public class CSDying : CSFullBodyHitReactionBase
{
    [System.Serializable]
    public class Config
    {
        public AudioSet DeathVOSound;

        public bool UseRagdoll = true;
        public string RagdollRootTransform = "rig_main";
        public float RagdollStartRange = 0.2f;
        public float RagdollVelocityScale = 5;

        public CSFullBodyHitReactionBase.Variation[] Animations;
    }

    CSDying.Config mConfig;

    public CSDying (Character.CharacterFSM fsm, Character Character, Config config) : base (fsm, Character, config.Animations)
    {
        mConfig = config;
    }

    float mRagdollStartTime;

    Vector3[] mLastFramePose;

    public bool AlreadyDead { get; set; }

    bool mDestroy;

    RagdollPump mRagdollPump;

    protected override void Enter (FSMState PreviousState)
    {
        // Snapping to the movement plane stays off while dying and is restored in Exit.
        OverrideSnapToMovementPlane (false);

        if (!AlreadyDead)
        {
            bool explode = mConfig.UseRagdoll && DamageInfo.DamType == DamageInfo.DamageTypes.Explosion;
            // no need to play death animation if the character is going to be exploded
            if (DamageInfo.DamType == DamageInfo.DamageTypes.Tranquilizer)
            {
                mCharacterAnim.Play ("death_sleep_dart");
            }
            else
            {
                // Variation choice uses total damage accumulated on Health instead of the amount
                // of the final hit.
                DamageAmount = mHealth.AccumulatedDamage;
                if (!explode)
                {
                    PlayAnimation ();
                }

                PlayAudioSet (mConfig.DeathVOSound);
            }

            if (mConfig.UseRagdoll)
            {
                if (explode)
                {
                    //player has been blown up, start ragdoll right away
                    mRagdollStartTime = 0;
                }
                else
                {
                    // Ragdoll takes over shortly before the clip ends. A 2 s clip with range 0.2
                    // starts it between 1.8 and 2 seconds.
                    mRagdollStartTime = mCharacterAnim.CurrentAnimState.length - Random.Range (0, mConfig.RagdollStartRange);
                }

                // Tranquilizer deaths pass a velocity scale of zero and flag the pump as
                // tranquilized.
                mRagdollPump = RagdollManager.PrepareToSwap(mCharacter, mRagdollStartTime, DamageInfo.DamType == DamageInfo.DamageTypes.Tranquilizer ? 0 : mConfig.RagdollVelocityScale);
                mRagdollPump.IsTranquilized = DamageInfo.DamType == DamageInfo.DamageTypes.Tranquilizer;
                if (DamageInfo.DamType == DamageInfo.DamageTypes.Explosion)
                {
                    mRagdollPump.SetExplosionForce(DamageInfo.DamForce, DamagePosition);
                }
            }
        }
    }

    public override void LateUpdate ()
    {
        if (mConfig.UseRagdoll)
        {
            if (mRagdollPump != null)
            {
                mRagdollPump.Update ();
            }
        }
        else if (!mCharacterAnim.IsPlaying ())
        {
            // Without ragdoll, this call repeats on every LateUpdate after the animation stops,
            // not just once.
            var coop = mCharacter.GetComponent <ContinueOnDeath>();

            if (coop != null)
                coop.OnDeathAnimEnd ();
        }
    }

    protected override void Exit (FSMState NewState)
    {
        ResetSnapToMovementPlane ();

        mRagdollPump = null;
        AlreadyDead = false;
    }

    /// <summary>
    /// Called by the character on death to provide an opportunity to pass a ragdoll pump
    /// </summary>
    public void SetRagdollPump(RagdollPump ragdollPump)
    {
        // The first pump is kept. Passing the same pump again does nothing, and a different one is
        // ignored and logged as an error.
        if (mRagdollPump == null)
        {
            mRagdollPump = ragdollPump;
        }
        else if (mRagdollPump != ragdollPump)
        {
            Debug.LogError("Attempted to overwrite an existing ragdoll pump on CSDying");
        }
    }
}
