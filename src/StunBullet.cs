/*
 * On impact, pushes a stun state onto a hit Character with the configured duration, damage per
 * second, effect and instigator, then runs the base bullet impact.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Projectiles/Backfire Bullet")]
public class StunBullet : Bullet 
{
	public float StunDuration;
	public GameObject StunEffect;
	public float DamagePerSecond;
	
	protected override void Impact(GameObject target, Vector3 hitPos, Vector3 hitNormal)
	{
		// Set target stunned
		Character character = target.GetComponent<Character>();
		if (character)
		{
			character.State<CSStunned>().Push(StunDuration, DamagePerSecond, StunEffect, Instigator);	
		}
		
		// Parent
		base.Impact(target, hitPos, hitNormal);
	}
}
