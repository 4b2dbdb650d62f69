/*
 * Runs a character through a timed grenade throw as one state of the character state machine. Push
 * stores the projectile and an offset aim point, then calls the parameterless Push. Enter attaches
 * the projectile to the character and starts Prepare. Update counts down each phase's configured
 * time and turns the character toward the target during Prepare, and OnPhaseFinished steps Prepare
 * to Throw to Finish to Done, launching the projectile with a computed velocity when Throw ends.
 * Leaving the state during Prepare or Throw drops the projectile instead of launching it.
 */
using System;
using UnityEngine;

public class CSThrow : Character.CharacterFSM.CharState
{
    [Serializable]
    public class Config
    {
        /// <summary>
        /// Added to the target given to Push, so by default the aim point sits one unit toward
        /// negative world Z from it.
        /// </summary>
        public Vector3 TargetOffset = new Vector3(0, 0, -1f);
        /// <summary>
        /// Frames to skip at the start of the throw clip, turned into seconds at 30 frames per
        /// second in PlayAnimation.
        /// </summary>
        public int TrimThrowAnimStart;
        public bool ThrowFromCover;
        public float PrepareTime;
        public float ThrowTime;
        public float FinishTime;

        /// <summary>
        /// Given in degrees; ThrowObject converts it to radians before computing the launch
        /// velocity.
        /// </summary>
        public float IdealAngle;   // the angle of throw

        public AudioSet PrepareSound;
        public AudioSet ThrowSound;
    }

    /// <summary>
    /// Phases run in declaration order; Done is reached either by finishing normally or by an
    /// interrupted throw in Exit.
    /// </summary>
    public enum ThrowPhase
    {
        Prepare = 0,
        Throw = 1,
        Finish = 2,
        Done = 3
    }

    public CSThrow(Character.CharacterFSM fsm, Character Character, Config config)
        : base(fsm, Character)
    {
        mConfig = config;
    }

    public ThrowPhase Phase { get { return mPhase; } }

    public virtual void Push(GameObject projectile, Vector3 target)
    {
        if (projectile == null)
        {
            throw new ArgumentNullException("projectile");
        }

        // Both fields are set before the parameterless Push so they are in place when the state
        // enters and runs.
        mProjectile = projectile;
        // Example: a target of (5, 0, 5) with the default offset gives an aim point of (5, 0, 4).
        mWorldTargetPosition = target + mConfig.TargetOffset;
        Push();
    }

    protected override void Enter(FSM.FSMState PreviousState)
    {
        if (mCSVestibule == null)
        {
            // Looked up once and cached; PlayAnimation asks it whether the character is in cover
            // and which side it faces.
            mCSVestibule = State<CSVestibule>();
        }

        BeginPrepare();
    }

    protected override void Exit(FSM.FSMState NewState)
    {
        // Only Prepare and Throw count as interrupted; by Finish the projectile has already been
        // launched.
        if (mPhase != ThrowPhase.Finish)
        {
            // We interrupted the throw - drop the object
            if (mPhase == ThrowPhase.Throw || mPhase == ThrowPhase.Prepare)
            {
                // DropObject unparents the projectile and restores its physics with zero velocity,
                // so it falls where it was held instead of flying to the target.
                DropObject();
                Bullet bullet = mProjectile.GetComponent<Bullet>();
                if (bullet != null)
                {
                    bullet.DroppedThrow();
                }
                // Marks the throw over so Update ignores it from then on.
                mPhase = ThrowPhase.Done;
            }
        }
    }

    public override void Update()
    {
        // Phases advance until Done. A phase given zero time finishes on the next update.
        if (mPhase != ThrowPhase.Done)
        {
            if (Phase == ThrowPhase.Prepare)
            {
                Vector3 vToTarget = mWorldTargetPosition - mCharacter.transform.position;
                // Zeroing the height keeps the turn around the vertical axis only.
                vToTarget.y = 0;

                Quaternion targetRotation = Quaternion.LookRotation(vToTarget.normalized);
                Quaternion oldRotation = mCharacter.transform.rotation;
                // Turns at most 180 degrees per second, so a 90 degree turn takes half a second
                // and may not finish before Prepare ends.
                Quaternion newRotation = Quaternion.RotateTowards(oldRotation, targetRotation, 180 * Time.deltaTime);

                mCharacter.transform.rotation = newRotation;
            }

            mTimeRemaining -= Time.deltaTime;
            if (mTimeRemaining <= 0)
            {
                OnPhaseFinished();
            }
        }
    }

    void OnPhaseFinished()
    {
        // Launch happens at the end of Throw, not its start; Finish then covers the follow-through
        // before the state completes.
        if (mPhase == ThrowPhase.Prepare)
        {
            BeginThrow();
        }
        else if (mPhase == ThrowPhase.Throw)
        {
            ThrowObject();
            BeginFinish();
        }
        else if (mPhase == ThrowPhase.Finish)
        {
            // Set before SetComplete so any later Exit does not treat the throw as interrupted.
            mPhase = ThrowPhase.Done;
            mTimeRemaining = 0;
            SetComplete();
        }
    }

    void BeginPrepare()
    {
        mPhase = ThrowPhase.Prepare;
        mTimeRemaining = mConfig.PrepareTime;

        // The clip starts together with Prepare, and its speed is scaled so it spans all three
        // phases.
        PlayAnimation();

        // Attach grenade to character hand
        mProjectile.rigidbody.isKinematic = true;
        // While held, the projectile is kinematic so it follows its parent without simulation, and
        // its collider is off.
        mProjectile.collider.enabled = false;

        // Placed at the character origin first; AttachToHand moves it only when the character has
        // an Attachments component.
        mProjectile.transform.parent = mCharacter.transform;
        mProjectile.transform.localPosition = Vector3.zero;

        AttachToHand();

        if (mProjectile.GetComponent<Bullet>())
        {
            mProjectile.GetComponent<Bullet>().enabled = true;
            // The character is recorded as the Bullet's Instigator.
            mProjectile.GetComponent<Bullet>().Instigator = mCharacter.gameObject;
        }

        // Throw Grenade
        VOManager.TryPlayVOLine(VOManager.VOEvents.ThrowGrenade, mCharacterAudio);
    }

    void BeginThrow()
    {
        // The prepare sound plays as Prepare ends, at the start of Throw; the throw sound plays as
        // the projectile is launched, at the start of Finish.
        if (mConfig.PrepareSound != null)
        {
            mConfig.PrepareSound.Play(mCharacterAudio.DefaultAudioSource);
        }

        mPhase = ThrowPhase.Throw;
        mTimeRemaining = mConfig.ThrowTime;
    }

    void BeginFinish()
    {
        if (mConfig.ThrowSound != null)
        {
            mConfig.ThrowSound.Play(mCharacterAudio.DefaultAudioSource);
        }

        mPhase = ThrowPhase.Finish;
        mTimeRemaining = mConfig.FinishTime;
    }

    void AttachToHand()
    {
        var attachments = mCharacter.GetComponent<Attachments>();
        if (attachments != null)
        {
            attachments.AttachObject(mProjectile);
        }
    }

    void ThrowObject()
    {
        // Dropping first unparents the projectile, turns physics back on, clears its velocity and
        // stops it colliding with the thrower, before the new velocity is set.
        DropObject();

        // Give the object the impulse based on the distance and arc length
        Vector3 start = mProjectile.transform.position;
        Vector3 end = mWorldTargetPosition;

        // Example: an IdealAngle of 45 gives about 0.785 radians.
        float angle = Mathf.Deg2Rad * mConfig.IdealAngle;

        // Only the size of gravity is passed, such as 9.81 for Unity's default gravity.
        float g = Physics.gravity.magnitude;
        Vector3 vel = ProjectileMath.CalculateLaunchVelocity(start, end, angle, g);

        mProjectile.rigidbody.velocity = vel;

        Bullet bullet = mProjectile.GetComponent<Bullet>();
        if (bullet != null)
        {
            bullet.OnLaunch();
            bullet.DisableCollisionUntilNearTarget(end);
        }
    }

    void DropObject()
    {
        if (mProjectile != null)
        {
            var attachments = mCharacter.GetComponent<Attachments>();
            if (attachments != null)
            {
                attachments.RemoveObject(mProjectile);
            }

            mProjectile.transform.parent = null;
            mProjectile.rigidbody.isKinematic = false;
            mProjectile.collider.enabled = true;
            mProjectile.rigidbody.velocity = Vector3.zero;

            // Stops the released projectile from striking its own thrower.
            Physics.IgnoreCollision(mCharacter.collider, mProjectile.collider);
        }
    }

    void PlayAnimation()
    {
        // Default clip; a cover clip replaces it only when ThrowFromCover is set and the cover
        // state is active, chosen by facing side and cover height.
        string animName = "throw_grenade";
        if (mConfig.ThrowFromCover && mCSVestibule.IsActive())
        {
            if (mCSVestibule.CurrentFacing == Vestibule.Side.Left)   // hold the grenade in the closest hand
            {
                if (mCSVestibule.VestibuleObject.CoverType == Vestibule.Type.High)
                {
                    animName = "high_cover_left_throw_grenade";
                }
                else
                {
                    animName = "low_cover_right_throw_grenade";
                }
            }
            else
            {
                if (mCSVestibule.VestibuleObject.CoverType == Vestibule.Type.High)
                {
                    animName = "high_cover_right_throw_grenade";
                }
                else
                {
                    animName = "low_cover_right_throw_grenade";
                }
            }
        }

        // Holds the total length of the three phases in seconds, not a speed; a total of zero
        // skips playing the clip.
        float animSpeed = mConfig.PrepareTime + mConfig.ThrowTime + mConfig.FinishTime;
        if (animSpeed != 0)
        {
            // 30 frames per second
            var animState = mCharacterAnim.Play(animName);
            if (animState != null)
            {
                // Example: a trim of 15 frames starts the clip at 0.5 seconds; with a 2.0 second
                // clip and phases summing to 1.5, speed is (2.0 - 0.5) / 1.5 = 1.0, so the rest of
                // the clip fills the throw.
                animState.time = mConfig.TrimThrowAnimStart / 30.0f;
                animState.speed = (animState.length - animState.time) / animSpeed;
            }
        }
    }

    CSVestibule mCSVestibule;

    /// <summary>
    /// Set by Push and used by every phase and by Exit.
    /// </summary>
    GameObject mProjectile;
    GameObject mProjectilePrefab;
    Vector3 mWorldTargetPosition;

    Config mConfig;

    ThrowPhase mPhase;
    /// <summary>
    /// Seconds left in the current phase; each Begin method resets it to that phase's configured
    /// time.
    /// </summary>
    float mTimeRemaining;
}
