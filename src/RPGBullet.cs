/*
 * Keeps a rocket's collider switched off at launch and switches it on during the physics step once
 * the bullet is more than CollisionEnableDistance from the position Initialize recorded.
 * Initialize also enables the damage targets and restarts the trail.
 */
using UnityEngine;

// A rocket bullet with a trail. Its collider is only enabled once it has travelled a set distance.
public class RPGBullet : Bullet 
{
    public float CollisionEnableDistance = 5.0f;
    public ParticleSystem TrailVFX;
	
    private DamageTargets mRpgDamageTargets;
    private Collider mRpgCollider;
    private Vector3 mRpgOrigin;
	
	public override void Initialize()
	{
    	base.Initialize();
	    if (collider != null)
	    {
	        mRpgCollider = collider;
	        collider.enabled = false;
	    }
	    mRpgDamageTargets = GetComponent<DamageTargets>();
	    if (mRpgDamageTargets != null)
	    {
	        mRpgDamageTargets.enabled = true;
	    }

        if (TrailVFX != null)
        {
            TrailVFX.Clear();
            TrailVFX.Play();
        }
     
        mRpgOrigin = transform.position;
	}
	
	public override void FixedUpdate() 
	{
	    base.FixedUpdate();
        
	    if (mRpgCollider && !mRpgCollider.enabled)
	    {
	        // Squared lengths are compared to avoid a square root. With the default 5, the
	        // collider turns on once the squared offset passes 25, that is, beyond 5 units.
	        if ((transform.position - mRpgOrigin).sqrMagnitude > CollisionEnableDistance * CollisionEnableDistance)
	        {
	            mRpgCollider.enabled = true;
	        }
	    }
	}
}
