using UnityEngine;

/// <summary> Handles the plunger's special firing mechanics. </summary>
public class TwoStageGun : Gun
{
    public override bool Fire( Vector3 direction, float accuracyModifier, float damageModifier, AssemblyActivationTracker firedInAssembly )
    {
        // On the second trigger pull a live projectile with a Bullet is detonated instead of
        // firing. A destroyed projectile tests false, so firing goes on as normal.
        if ( LastProjectile )
        {
            Bullet bullet = LastProjectile.GetComponent<Bullet>();
            if ( bullet )
            {
                bullet.Detonate();
                
                // No more bullet spawns until reload.
                return false;
            }
        }


        return base.Fire( direction, accuracyModifier, damageModifier, firedInAssembly );
    }
}
