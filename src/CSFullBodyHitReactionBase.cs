using System;
using System.Linq;
using UnityEngine;


/// <summary>
/// Handles common logic associated with playing a full-body hit or death reaction, including selecting
/// the most appropriate reaction based on incoming damage direction, type, amount, and target.
/// </summary>
public abstract class CSFullBodyHitReactionBase : Character.CharacterFSM.CharState
{
    /// <summary>
    /// TargetName left unspecified matches any target. Front selects the side, Damage is the
    /// threshold, and one of Clips is picked at random.
    /// </summary>
    [Serializable]
    public class Variation
    {
        public string TargetName;
        public bool Front;
        public float Damage;
        public string[] Clips;
    }

    /// <summary>
    /// Variations of hit reaction animations to select from
    /// </summary>
    protected Variation[] Variations;

    protected DamageInfo DamageInfo;
    protected GameObject DamageSource;
    protected Vector3 DamagePosition;
    protected Vector3 DamageDirection;
    protected string DamageTarget;
    protected float DamageAmount;

    public CSFullBodyHitReactionBase(Character.CharacterFSM fsm, Character Character, Variation[] variations)
        : base(fsm, Character)
    {
        Variations = variations;
    }

    /// <summary>
    /// This is the method that the hit reaction is activated by.  Derived classes
    /// are responsible for notifying fsm to call this method.
    /// </summary>
    public void Activate (Health.DamageEventArgs damEvent)
    {
        DamageInfo = damEvent.Damage;
        DamageSource = damEvent.Instigator;
        DamagePosition = damEvent.Position;
        // Points from the origin to the hit. If the two coincide the result is zero, the dot
        // product is 0, and the back reaction is used.
        DamageDirection = (damEvent.Position - damEvent.Origin).normalized;
        DamageTarget = damEvent.DamageTarget != null ? damEvent.DamageTarget.TargetName : null;
        // Damage data is stored before Activate so Enter can read it.
        DamageAmount = damEvent.Amount;

        Activate();
    }

    protected override void Enter(FSMState previousState)
    {
        PlayAnimation();
    }

    public override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Gets the reaction that is closest in damage to the DamageAmount but does not exceed it.
    /// </summary>
    /// <param name="hitFront">Front or behind.</param>
    /// <returns>Best hit reaction variation, or null if none found.</returns>
    private Variation GetBestVariation(bool hitFront)
    {
        Variation best = null;
        // Starting at -1 lets a variation with a threshold of 0 be chosen.
        float bestAmount = -1f;
        bool hitSpecific = false;

        foreach (Variation variation in Variations)
        {
            // Entries with an unspecified TargetName are only considered until one naming the hit
            // target has been picked. Entries naming the hit target are always considered.
            if (!hitSpecific && DMString.IsUnspecified(variation.TargetName) || variation.TargetName.Equals(DamageTarget))
            {
                // Strict less-than. With thresholds 0, 20 and 50 and a damage of 50, the 20 entry
                // wins.
                if (variation.Front == hitFront && variation.Damage > bestAmount && variation.Damage < DamageAmount)
                {
                    best = variation;
                    bestAmount = variation.Damage;
                    hitSpecific = !DMString.IsUnspecified(variation.TargetName);
                }
            }            
        }
        return best;
    }

    protected void PlayAnimation()
    {
        // Counts as a front hit when the damage travels against the character's facing.
        bool hitFront = Vector3.Dot(DamageDirection, mCharacter.transform.forward) < 0;

        string clip = null;

        Variation variation = GetBestVariation (hitFront);

        if (variation != null)
        {
            clip = variation.Clips[UnityEngine.Random.Range (0, variation.Clips.Length)];
        }

        // Handle this gracefully by falling back to a default clip.  This allows us to iterate on the animation assets
        // without changing code/data and also allows characters without certain animations to simply exclude
        // those categories.
        if (string.IsNullOrEmpty(clip))
        {
            // Used when no variation matches or the picked clip is empty.
            clip = hitFront ? "death_bullet_front" : "death_bullet_back";
        }

        mCharacterAnim.Play(clip);
    }
}
