/*
 * Trigger marker that remembers a character entering at or above ledge height and forgets it when
 * that character leaves. It also copies the obsolete Camera field into CameraObject on upgrade.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Markers/Ledge")]
public class Ledge : MonoBehaviour
{
	public bool Wall = false;
	[System.Obsolete] public Camera Camera;
	public GameObject CameraObject;
	public float CameraTransitionDuration = 0.0f;
	
	Character potentialVictim;
	
	void Start()
	{

	}
	
	void OnTriggerEnter(Collider other)
	{
		Character c = other.gameObject.GetComponent<Character>();
		if(c)
		{
			// Check if above the ledge
			if(other.transform.position.y - transform.position.y >= -0.05f)
			{
				// Only one victim is held, and a later qualifying entry replaces the earlier one.
				potentialVictim = c;
			}
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if(potentialVictim != null && potentialVictim.gameObject == other.gameObject)
		{
			potentialVictim = null;
		}
	}
	
	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "ledge.png");
	}
	
	public Character GetPotentialVictim()
	{
		return potentialVictim;
	}
	
	public void ClearPotentialVictim()
	{
		potentialVictim = null;
	}
	
	public bool NeedsUpgrade()
	{
		// An upgrade is needed only when the old Camera is set and CameraObject is still empty.
		return Camera && !CameraObject;
	}
	
	public void UpgradeObject()
	{
		CameraObject = Camera ? Camera.gameObject : null;
	}
}
