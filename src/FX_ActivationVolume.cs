/*
 * Shows the objects in objectsToActivate only while a PlayerController is inside this object's
 * collider, and hides them otherwise. Awake looks for a player and tests its position with
 * IsInBounds to set the starting mIsActive, and Start then hides the objects if that test failed.
 * After that, trigger enter and exit switch mIsActive and the objects together. Each handler first
 * checks the current state, so a repeated enter or exit does nothing. mObjectsActive records what
 * was last applied to the objects, so subclasses can compare against it.
 */
using UnityEngine;

public class FX_ActivationVolume : MonoBehaviour
{
	public GameObject[] objectsToActivate;
	
	protected bool mIsActive = false;
	
	public bool IsActive
	{
		get { return mIsActive; }
	}
	protected bool mIsDebug = false;
	
	protected bool mObjectsActive = true;
	private static Color gizmoColor = new Color(1, 0, 1, 0.8f);
	
	// Initialization
	public void Awake() 
	{
		// Check if player is currently inside the volume
		PlayerController player = FindObjectOfType(typeof(PlayerController)) as PlayerController;
		if (player != null) {
			// IsInBounds is virtual, so a subclass's own bounds rule also decides the starting
			// state.
			mIsActive = IsInBounds(player.transform.position);
		}
		else {
			mIsActive = false;
		}
	}
	
	public void Start()
	{
		if (!IsActive) {
			// The objects are left as they are when the player starts inside, since mObjectsActive
			// already begins true.
			DisableGameObjects();
		}
	}

	// Handle trigger enter/exit events
	public void OnTriggerEnter(Collider other) 
	{
		if (!mIsActive && other.GetComponent<PlayerController>() != null)
		{
			mIsActive = true;
			if (mIsDebug) {
				Debug.Log("FX_ActivationVolume: OnEnter " + this.name);
			}
			EnableGameObjects();
		}
	}
	
	public void OnTriggerExit(Collider other) 
	{
		if (mIsActive && other.GetComponent<PlayerController>() != null)
		{
			mIsActive = false;
			if (mIsDebug) {
				Debug.Log("FX_ActivationVolume: OnExit " + this.name);
			}
			DisableGameObjects();
		}
	}

	// Used in Editor for debugging purposes only
	// Draw cube frames for all visible activation volumes
	public void OnDrawGizmosSelected()
	{
		foreach( FX_ActivationVolume obj in FindObjectsOfType(typeof(FX_ActivationVolume)))
		{
			Gizmos.matrix = obj.transform.localToWorldMatrix;
			// The selected volume draws at full colour and every other volume at 70%, alpha
			// included (0.8 becomes 0.56).
			Gizmos.color = gizmoColor * (obj==this ? 1.0f : 0.7f);
			// A unit cube drawn with each volume's local-to-world matrix, so its size comes from
			// the transform's scale only.
			Gizmos.DrawWireCube(Vector3.zero, Vector3.one);			
		}
	}
	
	// Check if given position is in bounds of the volume
    protected virtual bool IsInBounds(Vector3 position)
	{
        // Tests the collider's world-space axis-aligned bounds; with no collider the position is
        // never in bounds.
        return (this.collider != null && this.collider.bounds.Contains(position));
    }

	// Activation / Deactivation
	protected void DisableGameObjects()
	{
		mObjectsActive = false;
		if (objectsToActivate != null) {
			foreach (GameObject go in objectsToActivate) {
				go.SetActive(false);
			}
		}
	}
	
	protected void EnableGameObjects()
	{
		mObjectsActive = true;
		if (objectsToActivate != null) {
			foreach (GameObject go in objectsToActivate) {
				go.SetActive(true);
			}
		}
	}
}
