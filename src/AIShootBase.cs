using UnityEngine;
using System;

/// <summary>
/// AI state responsible for utilizing vestibules in order to find cover from the player.
/// </summary>
public class AIShootBase : AIController.AIFSM.AIState {
    
    #region Nested Classes

    /// <summary>
    /// Shared by AIShoot and its sub-states, so it holds one cover choice per character.
    /// </summary>
    public class ShootStateData {
        public Character    Character;
        public AIFiringPattern  AIFiringPattern;
        public CSVestibule  CSVestibule;
        public CSMovement   CSMovement;
        public CharacterIndicator Indicator;
        Vestibule mVestibule;
        public bool IsVestibuleAccessible = true;

        public Vestibule CoverVestibule {
            get {
                return mVestibule;
            }
            set {
                // The old vestibule's Owner is released only if the character is not currently
                // inside it.
                if (mVestibule != null) {
                    if (!Character.State<CSVestibule>().IsActive() || Character.State<CSVestibule>().VestibuleObject != mVestibule)
                        mVestibule.Owner = null;
                }

                mVestibule = value;

                if (mVestibule != null) {
                    // An owner conflict is logged, but the assignment still happens. The setter
                    // marks the requester only and never sets Owner.
                    if (mVestibule.Owner != null && mVestibule.Owner != Character) {
                        Debug.LogError("Owner overwrite.");
                    }
                    mVestibule.AIRequester = Character;
                    IsVestibuleAccessible = true;
                }
            }
        }

        /// <summary>
        /// Drops references without releasing vestibule ownership.
        /// </summary>
        public void OnDestroy() {
            Character = null;
            AIFiringPattern = null;
            CSVestibule = null;
            CSMovement = null;
            Indicator = null;
            mVestibule = null;
        }

    }

    #endregion

    #region Data Members

    protected ShootStateData mData;

    protected WeaponSet mWeaponSet;
    protected AIThrowProjectile mThrowProjectile;

    #endregion

    #region Public Properties

    public AIController.ShootConfigData ShootConfig { get { return mAIController.ShootConfig; } }
    public bool IsSuppressing { get; private set; }

    #endregion

    #region Construction/Destruction

    public AIShootBase(AIController.AIFSM fsm, Character Character, AIController Controller)
        : base(fsm, Character, Controller) {

    }

    public override void OnDestroy() {
        base.OnDestroy();

        if (mData != null) {
            mData.OnDestroy();
        }
    }

    #endregion

    #region Enter/Exit Methods

    protected override void Enter(FSMState PreviousState) {
        // The weapon set is looked up once and stays null without an Inventory. The throw state is
        // re-fetched on every Enter.
        if (mWeaponSet == null) {

			Inventory Inventory = mCharacter.GetComponent<Inventory>();
			if( Inventory != null)
			{
				mWeaponSet = Inventory.GetItemSet<WeaponSet>();
			}
        }

        mThrowProjectile = State<AIThrowProjectile>();
    }

    protected override void Exit(FSMState NextState) {
        // Cover is kept when moving between shoot states and released on leaving them.
        if (!(NextState is AIShootBase)) {
            mData.CoverVestibule = null;
        }

        // Suppression is cleared and the firing pattern stopped on every exit, including between
        // sub-states.
        IsSuppressing = false;
        mData.AIFiringPattern.IsSuppressing = false;
        mData.AIFiringPattern.StopPattern();
    }
    #endregion

    #region Logic

    public Vestibule FindVestibule() {

        GameObject Target = mAIController.Target;

        Vestibule NewVestibule = null;
        Vestibule CurVestibule = mData.CoverVestibule;

        Vector3 DeltaToTarget;

        // Starting from the distance to the target means a candidate must be nearer to the
        // character than the target is. Each match then tightens this bound to the nearest
        // candidate.
        float BestTargetDist = float.MaxValue;

        float CurVestTargetDist = float.MaxValue;

        if (Target != null) {
            DeltaToTarget = Target.transform.position - mCharacter.transform.position;
            BestTargetDist = DeltaToTarget.magnitude;
            if (CurVestibule != null) {
                Vector3 deltaCurVestTarget = CurVestibule.transform.position - Target.transform.position;
                CurVestTargetDist = deltaCurVestTarget.magnitude;
            }
        }
        else {
            // With no target, every candidate and the current cover have a target distance of
            // MaxValue, so IsCloserToTarget is always false and the current cover is returned.
            DeltaToTarget = mCharacter.transform.forward;
        }

        foreach (Vestibule vestibule in ComponentIter.OverlapSphere<Vestibule>(mCharacter.transform.position, ShootConfig.VestibuleDistMax)) {
            //cull out vestibules too high above/below character
            Vector3 CharacterToVestibule = vestibule.transform.position - mCharacter.transform.position;
            float charDistVestibule = CharacterToVestibule.magnitude;
            float VestTargetDist = float.MaxValue;
            Vector3 VestToTarget = mCharacter.transform.forward;

            Transform Viewpoint = vestibule.PickSyncPoint( mCharacter );
            Vector3 ViewDir = Viewpoint.forward;

            if (Target != null) {
                VestToTarget = Target.transform.position - vestibule.transform.position;
                VestTargetDist = VestToTarget.magnitude;
            }

            InteractionVolume intVolume = vestibule.GetComponent<InteractionVolume>();
            bool CombatantIsFree = vestibule.Owner == null || vestibule.Owner == mCharacter;
            bool RequesterIsFree = vestibule.AIRequester == null || vestibule.AIRequester == mCharacter;
            bool Unoccupied = intVolume == null || !intVolume.IsOccupied || intVolume.DoesContainCharacter(mCharacter); // If the character is currently occupying the vestibule, this is allowed, otherwise we wouldn't be eligible to retake that very same location.

            // Only vestibules within 2 units vertically are considered.
            bool isEligibleVestibule = Mathf.Abs(CharacterToVestibule.y) < 2.0f;
            bool isNearerThanCurrentBest = charDistVestibule < BestTargetDist;
            bool IsWithinRange = charDistVestibule < ShootConfig.VestibuleDistMax;
            bool TargetFarEnough = VestTargetDist > ShootConfig.VestibuleTargetMin;
            bool IsBeyondMinTargetDistance = VestTargetDist > mAIController.MinTargetDistance;
            bool IsInFront = Vector3.Dot(CharacterToVestibule, DeltaToTarget) > 0;
            bool IsGoodViewpoint = Vector3.Dot(VestToTarget, ViewDir) > 0;
            // With no current cover, any finite distance passes.
            bool IsCloserToTarget = VestTargetDist < CurVestTargetDist;
            bool NotCurrentVestibule = vestibule.Owner != mCharacter;

            // Find the vestibule that is within range, is not too close to the target, is in front of the agent, has a viewpoint that is facing the target, is unoccupied, is closer to the target than the current vestibule, and is nearest to the character
            if (vestibule.IsAIAllowed && CombatantIsFree && RequesterIsFree && Unoccupied && isEligibleVestibule && isNearerThanCurrentBest && IsWithinRange && TargetFarEnough && IsBeyondMinTargetDistance && IsInFront && IsGoodViewpoint && IsCloserToTarget && NotCurrentVestibule) {
                NewVestibule = vestibule;
                BestTargetDist = charDistVestibule;
            }
        }

        // if no vestibule found, keep the current one
        if (NewVestibule == null) {
            NewVestibule = CurVestibule;
        }


        return NewVestibule;
    }

    public bool IsAtLedge() {
        // At a ledge when the capsule between the two test points overlaps no collider.
        return !Physics.CheckCapsule(mAIController.LedgeTestP1, mAIController.LedgeTestP2, mAIController.LedgeTestRadius);
    }

    // This function is called when the character takes fire (by being suppressed).
    public void TakenHit() {
        // If the character has popped up (in the act of standing and firing) and the random chance calls for it, abort what they're doing and run back into their cover.
        if (mData.CSVestibule.IsActive() && mData.AIFiringPattern.IsAiming && UnityEngine.Random.Range(0.0f, 1.0f) <= ShootConfig.HitCoverChance) {
            mData.AIFiringPattern.StopAiming();
        }
    }

    #endregion

    #region Debug Code

    public override void OnDrawGizmos() {
        if (mData != null && mData.CoverVestibule != null) {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(mData.CoverVestibule.transform.position, 0.25f);

            if (mData.CSVestibule != null) {
                var vestSync = mData.CSVestibule.CurrentFacing == Vestibule.Side.Left ? mData.CoverVestibule.FaceLeftSync : mData.CoverVestibule.FaceRightSync;
                DMDebug.DrawTransform(vestSync, 0.25f, Color.green);
            }
        }
    }

    public override string GetDebugDisplayString() {
        return String.Format("{0} {1}", base.GetDebugDisplayString(), mData.AIFiringPattern.CurrentPhase);
    }

    #endregion

    #region AI Weapon Selection

    protected bool IsWeaponTooClose( Gun gun ) {
        float targetDist = mAIController.DistanceToTarget;
        bool tooClose = false;

        // Too close when the target is nearer than any splash radius plus the margin. For example,
        // radius 3 and margin 1 gives under 4 units. Radii used for bullet falloff are ignored.
        foreach (DamageInfo Info in gun.Damage) {
            if (Info.DamRadius > 0.0f) {
                if (!Info.UseRadiusForBulletFalloff) {
                    if (targetDist < Info.DamRadius + ShootConfig.DamageRadiusMargin) {
                        tooClose = true;
                        break;
                    }
                }
            }
        }

        return tooClose;
    }

    #endregion

    protected void SuppressTargetInOpen() {
        Character TargetChar = mAIController.Target.GetComponent<Character>();
        // Suppresses only a target that is in the open. A target without a Character component
        // leaves both flags unchanged.
        if (TargetChar) {
            IsSuppressing = !TargetChar.State<CSVestibule>().IsActive();
            mData.AIFiringPattern.IsSuppressing = this.IsSuppressing;
        }
    }

    protected bool TryGrenadeThrow() {
        bool shouldActivate = mThrowProjectile.ShouldActivate();
        bool isActive = mThrowProjectile.IsActive();

        // Pushed only when not already running. The return value ignores that, so callers skip
        // other actions during a throw that is still wanted.
        if(shouldActivate && !isActive) {
            mThrowProjectile.Push();
        }

        return shouldActivate;
    }

}
