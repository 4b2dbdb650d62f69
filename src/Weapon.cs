using System.Collections.Generic;
using UnityEngine;

/// <summary> The base class for weapon functionality, shared between projectile weapons (Guns) and sword/rocket shield/dart. </summary>
[AddComponentMenu("Welvidex/Object/Weapons/Weapon")]
public class Weapon : MonoBehaviour
{
    /// <summary> Weapon damage. </summary>
    public DamageInfo[] Damage;
    /// <summary> Object that owns this weapon. </summary>
    private GameObject mOwner;
    /// <summary> The character component that owns this weapon. </summary>
    protected Character mOwnerCharacter = null;
    /// <summary> The character aim component that owns this weapon. </summary>
    protected CharacterAim mOwnerCharacterAim = null;
    /// <summary> The player controller component that owns this weapon. </summary>
    protected PlayerController mOwnerPlayerController = null;

    /// <summary> True to ignore collision between Character and weapon. </summary>
    public bool IgnoreCollision = false;

    /// <summary> If true, the owner's target's geometry targeting will not be blocked. </summary>
    public bool IngoreTargetVestibuleCollision = false;

    /// <summary> Flag indicating if the weapon has been used( so that it should report its damage, for example ). </summary>
    private bool mIsUsed = false;

    /// <summary> Total damage done to the player. </summary>
    private float mPlayerDamage = 0.0f;

    /// <summary> Mask to isolate only "Character" layers. </summary>
    private static int kCharacterLayerMask;

    /// <summary> Object that owns this weapon. </summary>
    public GameObject Owner
    {
        get
        {
            return mOwner;
        }

        set
        {
            // The owner's components are cached once per assignment. Assigning null clears all
            // three caches.
            mOwner = value;
            mOwnerCharacter = ( value != null ) ? value.GetComponent<Character>() : null;
            mOwnerCharacterAim = ( value != null ) ? value.GetComponent<CharacterAim>() : null;
            mOwnerPlayerController = ( value != null ) ? value.GetComponent<PlayerController>() : null;
        }
    }

    /// <summary> Returns player damage in accumulated in the current frame. </summary>
    public float PlayerDamage
    {
        get
        {
            // Running total of damage this weapon has dealt to Player-tagged objects. Only
            // ApplyHit adds to it.
            return mPlayerDamage;
        }
    }

    #region Initialization

    /// <summary> Perform additional initialization after creation. </summary>
    public virtual void Awake()
    {
        // The mask is static and refreshed by every Awake. At least one Weapon must have woken
        // before an IgnoreCollision raycast uses it.
        kCharacterLayerMask = (int)DMLayerMask.LayerToMask( "Character" );
    }

    #endregion

    #region Firing

    /// <summary> Do a raycast, including damageable targets, and then attempt to apply damage. </summary>
    /// <param name="origin">Origin of the raycast.</param>
    /// <param name="direction">Direction of the raycast.</param>
    /// <param name="length">Length of the raycast.</param>
    /// <param name="damageModifier">Additional global damage multiplier to apply.</param>
    /// <param name="hit">The results of the hit (if valid), output.</param>
    public float DamageRaycast( Vector3 origin, Vector3 direction, float length, float damageModifier, out DamageTargets.RaycastHit hit )
    {
        // Marked used even on a miss, so OnDestroy still reports the player damage, which may be
        // zero.
        mIsUsed = true;

        float damageDealt = 0.0f;

        // If we don't want or care about collision, pass the character layer,
        // otherwise use the default raycast layers.
        int layerMask = IgnoreCollision ? kCharacterLayerMask : Physics.DefaultRaycastLayers;

        List<GameObject> ignoreObjects = null;
        // The target's vestibule is left out of the raycast only when an AI owner's target has an
        // active vestibule.
        if ( IngoreTargetVestibuleCollision )
        {
            GameObject vestibule = GetTargetVestibuleObject();
            if ( vestibule != null )
            {
                ignoreObjects = new List<GameObject>();
                ignoreObjects.Add( vestibule );
            }
        }

        hit = new DamageTargets.RaycastHit();
        // Distances are compared squared, and the starting value lets the first qualifying hit
        // win.
        float hitDistance = float.MaxValue;

        List<DamageTargets.RaycastHit> hits = DamageTargets.Raycast( origin, direction, length, Owner, layerMask, ignoreObjects );

        for ( int i = 0; i < hits.Count; ++i )
        {
            DamageTargets.RaycastHit hitTemp = hits[i];
            Vector3 toHitFromOrigin = hitTemp.HitPosition - origin;
            float distance = toHitFromOrigin.sqrMagnitude;
            // Keeps the nearest hit that is not a friendly character. Objects without a Character
            // always qualify, and with no owner every hit does. A friendly character in front is
            // passed over, so a hit behind it can be chosen.
            if ( distance < hitDistance &&
                 ( Owner == null || hitTemp.HitObject.GetComponent<Character>() == null || Team.IsEnemy( hitTemp.HitObject, Owner ) ) )
            {
                hitDistance = distance;
                hit = hitTemp;
            }
        }

        // If nothing qualified, hit keeps its freshly constructed value and no damage is applied.
        if ( hit.IsHit )
        {
            damageDealt += ApplyHit( origin, hit.HitPosition, hit.HitObject, hit.HitTarget, damageModifier );
        }

        return damageDealt;
    }

    /// <summary> Handle tracking of the headshots.  </summary>
    public void HandleHeadshotTracking( GameObject hitObject, DamageTargets.TargetData hitTarget, DamageInfo damageInfo )
    {
        //
        // Achievement hookups
        //
        if ( mOwnerPlayerController != null )
        {
            // Only player-owned weapons update achievements or the AI headshot flag.
            bool isHeadShot = false;
            if ( hitTarget != null )
            {
                isHeadShot = hitTarget.IsHeadShot;

                // Convert pierced helmet shot to headshot
                if ( hitTarget.IsProtectedByHelmet && damageInfo.DamType == DamageInfo.DamageTypes.BulletArmorPiercing )
                {
                    // An armour-piercing hit on a helmeted head counts as a headshot. Only the
                    // damageInfo passed in is checked, which is Damage[0] when called from
                    // ApplyHit.
                    isHeadShot = true;
                }
                    
                // The flag is written on every player hit on an AI, headshot or not.
                AIController killedAIController = hitObject.GetComponent<AIController>();
                if ( killedAIController != null )
                {
                    killedAIController.LastHitMeWasHeadshot = isHeadShot;
                }
            }

            // Any player hit that is not a headshot breaks the headshot streak, including one with
            // no target data.
            if ( isHeadShot == false )
            {
                //
                // If we don't get a headshot, reset the counter
                //
                AchievementManager.ResetHeadshotCounter();
            }
        }
    }

    /// <summary> Apply damage to a specified target. </summary>
    /// <param name="origin">Origin of the attack.</param>
    /// <param name="hitPosition">Position that was hit.</param>
    /// <param name="targetObject">Object that was hit (or its owning parent).</param>
    /// <param name="hitTarget">The target that was actually hit in this event.  Can be null.</param>
    /// <param name="damageModifier">Additional global damage multiplier to apply.</param>
    protected float ApplyHit( Vector3 origin, Vector3 hitPosition, GameObject targetObject, DamageTargets.TargetData hitTarget, float damageModifier )
    {
        // Runs before damage is applied, so the AI's headshot flag is already current when the hit
        // lands. Damage must hold at least one entry.
        HandleHeadshotTracking( targetObject, hitTarget, Damage[0] );

        float amount = GameSys.Damage.ApplyToTarget( targetObject, Damage, damageModifier, gameObject, origin, hitPosition, hitTarget );

        //
        // Check for player damage, this is used to track damage over time for
        // sending off "Play Sessions" metrics.
        //
        if ( targetObject.CompareTag("Player") )
        {
            // Only Player-tagged targets add to the total reported on destroy.
            mPlayerDamage += amount;
        }

        return amount;
    }
    #endregion

    #region Events

    /// <summary> Do something after this has been selected (e.g. play a sound). </summary>
    public virtual void PostSelect()
    {
    }

    /// <summary> Do something after this has been deselected (e.g. play a sound). </summary>
    public virtual void PostDeselect()
    {
    }

    #endregion

    #region Cleanup

    /// <summary> Called when destroyed. Derived classes should chain this when overriding. </summary>
    public virtual void OnDestroy()
    {
        //
        // Send off metrics!
        //
        if ( mIsUsed )
        {
            // Sent once, on destroy, and only if DamageRaycast was ever called. Overrides must
            // call this base method.
            Analytics.PlayerDamageEvent( this, mPlayerDamage );
        }
    }

    #endregion

    #region Helpers

    /// <summary> Get the object of the targets vestibule mesh, if enabled. </summary>
    private GameObject GetTargetVestibuleObject()
    {
        // Only AI owners have a target to look up, so every other owner gets null.
        AIController ai = ( Owner != null ) ? Owner.GetComponent<AIController>() : null;
        if ( ai != null && ai.Target != null )
        {
            Character target = ai.Target.GetComponent<Character>();
            CSVestibule vestibuleState = ( target != null ) ? target.State<CSVestibule>() : null;
            if ( vestibuleState != null && vestibuleState.IsActive() && vestibuleState.VestibuleObject != null )
            {
                Collider[] colliders = vestibuleState.VestibuleObject.GetComponentsInChildren<Collider>();
                foreach ( Collider c in colliders )
                {
                    // Returns the first non-trigger collider's object, so only that one object is
                    // left out of the raycast.
                    if ( c.isTrigger == false )
                    {
                        return c.gameObject;
                    }
                }
            }
        }
        return null;
    }

    #endregion
}
