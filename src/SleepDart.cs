using UnityEngine;

// A bullet that puts people to sleep, then kills them after N seconds.
[AddComponentMenu("Welvidex/Object/Projectiles/Sleep Dart")]
public class SleepDart : Bullet 
{
	public GameObject CharacterEffect;
	public float ActivationDelay = 3.0f;
	public float HeadshotActivationDelay = 0.5f;
	
	bool mIsHeadShot = false;
	
	protected override void Impact(GameObject target, Vector3 hitPos, Vector3 hitNormal)
	{
		base.Impact(target, hitPos, hitNormal);
		
		// Apply sleep toxin to target
		AIController ai = target.GetComponent<AIController>();
		// Only AI characters get the toxin. Every hit adds a separate SleepToxin component.
		if (ai) 
		{
			SleepToxin sleepToxin = target.AddComponent<SleepToxin>();
			sleepToxin.Activate(Instigator, mIsHeadShot, this, CharacterEffect);
		}
	}
	
	/// <summary>
	/// Impact reads mIsHeadShot, which holds the value from the last call here, or false if there
	/// has been none.
	/// </summary>
	protected override void ImpactDamageTarget(GameObject target, DamageTargets.RaycastHit hitData, Vector3 hitNormal)
	{
		// Store whether this is a headshot
		mIsHeadShot = hitData.HitTarget.IsHeadShot;
		
		// Play impact effect as normal
		base.ImpactDamageTarget(target, hitData, hitNormal);
	}
}
