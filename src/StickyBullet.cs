/*
 * Turns a bullet into a sticky charge. On its first valid impact it becomes kinematic, enlarges
 * its collider and damage bounds to StickyRadius, makes its collider a trigger, enables sparks and
 * tweens its graphic up. If the hit object has a skinned mesh, the bullet stores its offset from
 * the nearest bone, and LateUpdate keeps it there every frame. When the hit character despawns,
 * the bullet is destroyed. OnDespawned undoes the impact changes and restores the launch radius.
 */
using UnityEngine;

// The sticky bullet is a bullet that stays wherever it hits
[AddComponentMenu("Welvidex/Object/Projectiles/Sticky Bullet")]
public class StickyBullet : Bullet 
{
	public float StickyRadius = 2.0f;
	public GameObject sphereGfx;
	public Vector3 finalScale;
	
	Transform mAttachTransform;
	Vector3 mAttachPosition;
	Quaternion mAttachRotation;
	
	Character mParentCharacter;
	bool mIsStuck;
	bool mDisableBulletFixedUpdate;
	float originalRadius;

	SphereCollider sphereCollider;
	SparksIgnite sparksIgnite;
	DMBoundsSphere boundsSphere;
	DamageTargets damageTargets;
	Health health;
	
	public override void Initialize()
	{
		base.Initialize();
		
		// Setup components - must contain sphere
		sphereCollider = GetComponent<SphereCollider>();
		if (!sphereCollider)
		{
			Debug.LogError("Sticky bullet doesn't have a Sphere Collider", this);
		}
		else
		{
			sphereCollider.isTrigger = false;
			// The launch radius is saved so OnDespawned can shrink both collider and bounds back
			// after StickyRadius was applied.
			originalRadius = sphereCollider.radius;
		}
		
		// Must have a rigidBody
		if (!rigidbody)
		{
			Debug.LogError("Sticky Bullet doesn't have a rigidbody", this);
		}
		else
		{
		    rigidbody.isKinematic = false;
		}
		
		// Must have damage targets with a bounds sphere
		damageTargets = GetComponent<DamageTargets>();
		if (!damageTargets)
		{
			Debug.LogError("Sticky Bullet doesn't have DamageTargets", this);
		}
		else
		{
			damageTargets.enabled = true;
			if (damageTargets.Targets.Length > 0)
			{
				// Only the first damage target's bounds are used, and only when they are a sphere.
				boundsSphere = damageTargets.Targets[0].TargetBounds as DMBoundsSphere;
			}
			if (!boundsSphere)
			{
				Debug.LogError("Sticky Bullet doesn't have a Bounds Sphere in its Damage Targets", this);
			}
		}
		
		health = GetComponent<Health>();
		if (!health)
		{
			Debug.LogError("Sticky bullet doesn't have Health", this);
		}
		else
		{
			health.OnCreated();
		}

		// Optional components
		sparksIgnite = GetComponent<SparksIgnite>();
		if (sparksIgnite)
		{
			sparksIgnite.enabled = false;
		}

		//prestart
		sphereGfx.transform.localScale = new Vector3(0.15f, 0.15f, 0.5f);
	}
	
	protected override void Impact(GameObject hitObj, Vector3 hitPos, Vector3 hitNormal)
	{
		// Ignore subsequent hits
		if (mIsStuck)
		{
			// mIsStuck makes every later hit do nothing until OnDespawned clears it.
			return;
		}
		
		// Parent prelaunch callback (such as blowback check)
		OnLaunchComplete();

	    if (DMGameObject.IsDescendent(hitObj, gameObject))
	    {
	        Debug.LogError("This object hit itself?", this);
	    }
	    
	    // Hits on the shooter or its children return before anything is changed, so the bullet
	    // does not stick.
	    if (DMGameObject.IsDescendent(hitObj, Instigator))
	    {
	        return;
	    }

		// Kinematic
		if (rigidbody)
		{
			rigidbody.isKinematic = true;
		}
		
		mIsStuck = true;
		
		// Extend bounds
		if (boundsSphere)
		{
			boundsSphere.BoundsRadius = StickyRadius;
		}
		
		// Extend collider
		if (sphereCollider)
		{
			sphereCollider.radius = StickyRadius;
		}
		
		// Enable sparks
		if (sparksIgnite)
		{
			sparksIgnite.enabled = true;
		}
		
		// Always overlap
		sphereCollider.isTrigger = true;
	 
	    // Disable update 
    	mDisableBulletFixedUpdate = true;	
    	
    	// Maintain relative location on characters
    	transform.position = hitPos;
		SkinnedMeshRenderer smr = hitObj.GetComponentInChildren<SkinnedMeshRenderer>();
		if (smr)
		{
			// Attach to closest child bone
			mAttachTransform = DMTransform.GetClosestChild(transform.position, smr.rootBone);	
			// The position is stored in bone-local space, and the rotation as a difference from
			// the bone's rotation, so LateUpdate can reapply both as the bone animates.
			mAttachPosition = mAttachTransform.InverseTransformPoint(transform.position);
			mAttachRotation = transform.rotation * Quaternion.Inverse(mAttachTransform.rotation);

			// Listen for parent
			mParentCharacter = DMGameObject.FindComponentInParents<Character>(hitObj);
	    	if (mParentCharacter != null)
	    	{
		        // Destroys the bullet when the hit character despawns. OnDespawned unsubscribes
		        // this handler.
		        mParentCharacter.OnCharacterDespawned += ParentCharacterDespawned;        		
	    	}    		
		}
		// Tweens the graphic from the thin launch shape set in Initialize to finalScale over 0.7
		// seconds, with an elastic ease.
		iTween.ScaleTo(sphereGfx,iTween.Hash("scale", finalScale, "time", 0.7f, "easetype",iTween.EaseType.easeOutElastic));	
	    
    	// Random rotation
		transform.rotation = Random.rotationUniform;
	}
	
	public override void FixedUpdate ()
	{ 
		// Once stuck, the base bullet's physics step is skipped entirely.
		if (!mDisableBulletFixedUpdate)
		{
			base.FixedUpdate();
		}
	}
	
	void LateUpdate()
	{
	    // LateUpdate runs after animation, so the bullet follows the bone's final pose each frame.
	    if (mAttachTransform)
	    {
		    transform.position = mAttachTransform.TransformPoint(mAttachPosition);
		    transform.rotation = mAttachTransform.rotation * mAttachRotation;
	    }
	}
	
	void ParentCharacterDespawned(object sender, Character.CharacterEventArgs args)
	{
	    DestroyBullet();
	}
    
    /// <summary>
    /// Stops the tween, detaches from the bone, unsubscribes from the character and restores the
    /// launch radius before running the base despawn.
    /// </summary>
    public override void OnDespawned()
    {
   	    iTween.Stop(sphereGfx);
		mAttachTransform = null;
		mAttachPosition = Vector3.zero;
		mAttachRotation = Quaternion.identity;

    	if (mParentCharacter != null)
    	{
	        mParentCharacter.OnCharacterDespawned -= ParentCharacterDespawned;      
        	mParentCharacter = null;
		}
		
		mIsStuck = false; 
		mDisableBulletFixedUpdate = false;

		// Restore bounds
		if (boundsSphere)
		{
			boundsSphere.BoundsRadius = originalRadius;
		}
		
		// Restore collider
		if (sphereCollider)
		{
			sphereCollider.radius = originalRadius;
		}
		
		if (sparksIgnite)
		{
			sparksIgnite.enabled = false;
		}

    	base.OnDespawned();
    }
}
