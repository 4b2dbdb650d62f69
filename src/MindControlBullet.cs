/*
 * Switches an AI target to TeamNumber for Duration through a MindControl component, then continues
 * with the base bullet impact. A MindControl is added only to targets that have an AIController
 * and none yet; a target that already has one has it activated again with this bullet's settings.
 */
using System;
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Projectiles/Mind Control Bullet")]
public class MindControlBullet : Bullet
{
    public int              TeamNumber = 2;
    public float Duration = 5;
    public float DizzyDuration = 1f;
    public GameObject CharacterEffect = null;
    public AudioSet MindControlSound = null;
    public AudioSet MindControlEndSound = null;

    protected override void Impact(GameObject target, Vector3 hitPos, Vector3 hitNormal)
    {
        AIController ai = target.GetComponent<AIController>();
        MindControl controller = target.GetComponent<MindControl>();

        if (ai != null && controller == null)
        {
            controller = target.AddComponent<MindControl>();

            //	check if mind controlled by player for stat tracking
            PlayerController plc =	Instigator != null ? 
                    Instigator.GetComponent<PlayerController>() : null;
            // The stat counts only when a new controller is added and the shooter has a
            // PlayerController, so hitting an already controlled target records nothing.
            if ( plc != null )
            {
                StatsModel stats = GameStateManager.statsModel;
                if ( stats != null )
                    stats.AddEvent( StatsEventTypes.EnemyMindControl, 1, target );
            }
        }
        
        // Covers both new and existing controllers; targets with neither component are skipped.
        if (controller != null)
        {
            controller.Activate(this.TeamNumber, this.Duration, this.CharacterEffect, this.MindControlSound, this.MindControlEndSound);
        }

        base.Impact(target, hitPos, hitNormal);
    }
}
