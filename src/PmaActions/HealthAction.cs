/*
 * Performs one health operation on a Health component when the state is entered: damage, heal, or
 * switching invulnerability on or off. The target is the object held by HealthOwner, or the object
 * tagged "Player" when none is held. The Actions value then picks the call, and the action
 * finishes on every path.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions 
{
    /// <summary>
    /// Execute a specific action on a health component.
    /// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Execute a health action on an object.")]
    public class HealthAction : FsmStateAction
    {
        /// <summary>
        /// The specific actions our health can handle.
        /// </summary>
        public enum Actions
        {
            None,
            Damage,
            Heal,
            MakeInvulnerable,
            MakeVulnerable
        }

        [Tooltip("What action to perform.")]
        public Actions Action;

        [CheckForComponent(typeof(Health))]
        [Tooltip("(Uses Player if not set) The prefab for the object whose health we will modify.")]
        public FsmOwnerDefault HealthOwner;

        /// <summary>
        /// Only Damage uses this, together with DamageAmount.
        /// </summary>
        [Tooltip("What type of damage to apply.")]
        public DamageInfo.DamageTypes DamageType;

        [Tooltip("What amount of damage to apply.")]
        public float DamageAmount;

        /// <summary>
        /// Only Heal uses this.
        /// </summary>
        [Tooltip("How much to heal.")]
        public float HealAmount;

        
        public override void OnEnter()
        {
            base.OnEnter();
            
            Health health = null;
            // The object is read straight from HealthOwner's GameObject variable. If the owner,
            // that variable or its value is null, the Player-tagged object is searched for
            // instead.
            if (HealthOwner != null && HealthOwner.GameObject != null && HealthOwner.GameObject.Value != null)
            {
                // get from owner
                health = HealthOwner.GameObject.Value.GetComponent<Health>();
            }
            else
            {
                // get from player
                GameObject thePlayer = GameObject.FindGameObjectWithTag("Player");
                // If no Player-tagged object exists, health stays null and the error below is
                // logged.
                if (thePlayer != null)
                {
                    health = thePlayer.GetComponent<Health>();
                }
            }

            if (health != null)
            {
                switch (Action)
                {
                    case Actions.None:
                        Debug.LogError("HealthAction: No action specified.");
                        break;
                    case Actions.Damage:
                        DamageInfo dmgInfo = new DamageInfo(DamageType, DamageAmount);
                        // The FSM's own GameObject is passed as the source of the damage.
                        health.ReceiveDamage(dmgInfo, base.Owner);
                        break;
                    case Actions.Heal:
                        health.Heal(HealAmount);
                        break;
                    case Actions.MakeInvulnerable:
                        health.SetInvulnerable(true);
                        break;
                    case Actions.MakeVulnerable:
                        health.SetInvulnerable(false);
                        break;
                }
            }
            else
            {
                // This is logged when the chosen object has no Health component and also when no
                // object was found at all.
                Debug.LogError("HealthAction: No Health component found.");
            }
            
            this.Finish();
        }
    }
}
