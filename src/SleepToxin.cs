using UnityEngine;
using System.Collections;

// A component applied to a character after they've been hit with a SleepDart
public class SleepToxin : MonoBehaviour 
{
	GameObject Instigator = null;
	SleepDart Dart = null;
	bool IsHeadShot = false;
	GameObject mEffect; 

    /// <summary>
    /// The dart is kept so the delay is read from its fields when the wait starts.
    /// </summary>
    public void Activate(GameObject instigator, bool isHeadshot, SleepDart dart, GameObject effect)
    {
       	Instigator = instigator;
       	Dart = dart;
       	IsHeadShot = isHeadshot;
        InitEffect(effect);
       	StartCoroutine(Go());
	}
	
	/// <summary>
	/// Destroy is deferred to the end of the frame, so CleanupEffect below still runs.
	/// </summary>
	public void OnDespawned()
	{
		Destroy(this);
		CleanupEffect();
	}
	
	IEnumerator Go()
	{
		// Delay
		yield return new WaitForSeconds(IsHeadShot ? Dart.HeadshotActivationDelay : Dart.ActivationDelay);
		
		CleanupEffect();
		
		// Die
		Health health = GetComponent<Health>();
		// Requires a Health component. The effect is removed before death.
		health.Die(Instigator, DamageInfo.DamageTypes.Tranquilizer);
	}
	
	void InitEffect(GameObject effect)
	{
		if (effect != null)
		{
			// A second effect replaces the first rather than stacking.
			CleanupEffect();
			mEffect = Instantiate(effect) as GameObject;
			if (mEffect != null)
			{
				mEffect.transform.parent = FindEffectParent();
				mEffect.transform.localPosition = Vector3.zero;
				mEffect.transform.localRotation = Quaternion.identity;	
			}
		}
	}
	
	// Get the right parent for the effect
	Transform FindEffectParent()
	{
		// Find a child named "head", if you have one
		GameObject head = DMGameObject.FindChildByName(gameObject, "head");
		return head != null ? head.transform : transform;
	}	
	
	void CleanupEffect()
	{
		if (mEffect != null)
		{
			Destroy(mEffect);
			mEffect = null;
		}
	}
}
