/*
 * Runs the top-level attack state, which owns two registered sub-states, cover in a vestibule and
 * standing fire, that share one ShootStateData. IsActive counts any of the three as active. Each
 * Update goes idle when the target is gone. Otherwise it tries a grenade, then a reload, then
 * taking cover, chasing the target or handing off to standing fire. Chasing ends for the rest of
 * the entry after more than a second of moving slower than one unit per second.
 */
using UnityEngine;

/// <summary>
/// AI state responsible for shooting player.
/// </summary>
public class AIShoot : AIShootBase {
    /// <summary>
    /// Position from the previous Update, used by stuck detection.
    /// </summary>
    Vector3 mLastPosition;
    float mTimeStuck;

    AIShoot_Vestibule mVestibuleState;
    AIShoot_Standing mStandingState;

    /// <summary>
    /// Once set, Update stops chasing and goes to the standing sub-state until the next Enter
    /// clears it.
    /// </summary>
    bool mGaveUpMovingToTarget;

    #region Constructor

    public AIShoot(AIController.AIFSM fsm, Character Character, AIController Controller)
        : base(fsm, Character, Controller) {

        // Handed to both sub-states, which share it with this state, so fields filled in Enter are
        // what they read.
        mData = new ShootStateData();

        mVestibuleState = new AIShoot_Vestibule(fsm, Character, Controller, mData);
        mFSM.RegisterState(mVestibuleState);

        mStandingState = new AIShoot_Standing(fsm, Character, Controller, mData);
        mFSM.RegisterState(mStandingState);
    }
    #endregion

    #region State Methods


    public override bool ShouldActivate() {
        // && binds tighter than ||. Without a target, the state stays eligible only while it or a
        // sub-state is active and CSVestibule is active.
        return mAIController.Target != null || this.IsActive() && mData.CSVestibule.IsActive();
    }

    public override bool IsActive() {
        return mFSM.BaseState == this || mFSM.BaseState == mVestibuleState || mFSM.BaseState == mStandingState;
    }

    protected override void Enter(FSMState PreviousState) {
        base.Enter(PreviousState);

        // Returning from the vestibule sub-state keeps the gathered components and the cover
        // choice. Any other entry rebuilds them and rolls for cover again.
        if (PreviousState != mVestibuleState) {
            mData.Character = mCharacter;
            mData.Indicator = mAIController.Indicator;
            mData.AIFiringPattern = mCharacter.GetComponent<AIFiringPattern>();
            mData.CSVestibule = mCharacter.State<CSVestibule>();
            mData.CSMovement = mCharacter.State<CSMovement>();
            mData.CoverVestibule = null;

            // Character's take cover probability:
            bool lWillTakeCover = UnityEngine.Random.Range(0.0f, 1.0f) < mAIController.ShootConfig.UseCoverChance;
            if (lWillTakeCover) {
                mData.CoverVestibule = FindVestibule();
            }
        }

        mAIController.AlertState = AIController.AlertStates.Attacking;

        mGaveUpMovingToTarget = false;
        ResetStuckDetection();
    }

    public override void Update() {
        bool lMoving = false;

        if (mAIController.Target == null) {
            // Target gone, go to idle:
            this.State<AIIdle>().Activate();
        } else {
            if(TryGrenadeThrow()) {
                // Do nothing
            }
            else if ((mWeaponSet.SelectedGun != null && mWeaponSet.SelectedGun.ShouldReloadWhenIdle(mCharacter.AmmoStore)) || mCharacter.State<CSStandReload>().IsActive()) {// Weapon requires reloading
                if (!mCharacter.State<CSStandReload>().IsActive()) {
                    mCharacter.State<CSStandReload>().Activate();
                }
            }
            else {
                var lDeltaVecToTarget = mAIController.Target.transform.position - mCharacter.transform.position;
                

                // Fix for how vestibules can move
                if (mData.CoverVestibule != null && mData.CoverVestibule.Owner != null && mData.CoverVestibule.Owner != mCharacter) {
                    mData.CoverVestibule = null;
                }

                // Find a suitable vestibule for cover if not available
                bool IsAtLedge = this.IsAtLedge();
                bool lTakingCover = false;
                // Cover is taken only when not at a ledge, and only switches to the vestibule
                // sub-state if the character isn't already in that vestibule.
                if (!IsAtLedge && mData.CoverVestibule != null && mData.IsVestibuleAccessible) {
                    if (!mData.CSVestibule.IsActive() || mData.CSVestibule.VestibuleObject != mData.CoverVestibule) {
                        State<AIShoot_Vestibule>().Activate();
                        lTakingCover = true;
                    }
                }

                if (!lTakingCover) {
                    //move towards target unless character has taken cover - dont move towards target if character is turning away
                    bool IsBehind = Vector3.Dot(mCharacter.transform.forward, lDeltaVecToTarget) < 0;
                    bool IsTooFar = lDeltaVecToTarget.sqrMagnitude > ShootConfig.ShootRange * ShootConfig.ShootRange;

                    // Chase when the target is behind, or too far away while the character is not
                    // at a ledge and not shooting. Never chase after giving up or while in a
                    // vestibule.
                    if (!mGaveUpMovingToTarget && !mData.CSVestibule.IsActive() && (IsBehind || (!IsAtLedge && !mData.AIFiringPattern.IsShooting && IsTooFar))) {

                        UpdateStuckDetection();


                        var lCSMovement = mCharacter.State<CSMovement>();
                        if (!lCSMovement.IsActive()) {
                            lCSMovement.Activate();
                        }
                        lMoving = true;
                        lCSMovement.MoveType = CSMovement.MoveTypes.Run;
                        lCSMovement.Destination = mAIController.Target.transform.position;
                    }
                    else {
                        this.State<AIShoot_Standing>().Activate();
                    }
                }
            }
        }

        // Keeps stuck time from piling up across frames that did not chase.
        if (!lMoving) {
            ResetStuckDetection();
        }
        mLastPosition = mCharacter.transform.position;
    }

    protected override void Exit(FSMState NewState) {
        base.Exit(NewState);
    }

    #endregion

    #region Logic

    /// <summary>
    /// Expects one unit per second. At deltaTime 0.02, moving under 0.02 counts as stuck, and more
    /// than 1 s of that in a row sets mGaveUpMovingToTarget.
    /// </summary>
    void UpdateStuckDetection() {
        float lTheoreticalMovement = Time.deltaTime * 1;
        float lActualMovement = (mCharacter.transform.position - mLastPosition).magnitude;
        if (lActualMovement < lTheoreticalMovement) {
            mTimeStuck += Time.deltaTime;
            if (mTimeStuck > 1)//hard-coded
            {
                mGaveUpMovingToTarget = true;
            }
        }
        else {
            ResetStuckDetection();
        }
    }

    void ResetStuckDetection() {
        mLastPosition = Vector3.zero;
        mTimeStuck = 0;
    }

    #endregion
}
