/*
 * Adds an excluder volume that holds this volume's objects hidden while the excluder's IsActive is
 * set, even when the player is inside this volume. The trigger handlers update mIsActive and then
 * call TriggerActivation, which compares the wanted state with mObjectsActive and switches the
 * objects only when they differ.
 */
using UnityEngine;

public class FX_ActivationVolumeExcluder : FX_ActivationVolume
{
	public FX_ExcluderVolume excluder;
	
	protected bool mIsInExcluder = false;
	
	public void TriggerActivation()
	{
		// Objects show only when this volume is active and the excluder is not; for example, a
		// player inside both keeps them hidden.
		if (!mObjectsActive && IsActive && !excluder.IsActive) {
			EnableGameObjects();
		}
		else if (mObjectsActive) {
			if (!IsActive || excluder.IsActive) {
				DisableGameObjects();
			}
		}
	}
		
	public void OnTriggerEnter(Collider other) 
	{
		if (!mIsActive && other.GetComponent<PlayerController>() != null)
		{
			mIsActive = true;
			if (mIsDebug) {
				Debug.Log("FX_ActivationVolumeExcluder: OnEnter " + this.name);
			}
			TriggerActivation();
		}
	}
	
	public void OnTriggerExit(Collider other) 
	{
		// Make sure we're actually exiting to a non-excluded position
		if (mIsActive && other.GetComponent<PlayerController>() != null)
		{
			// The player only counts as leaving when its position is outside the excluder's
			// bounds; otherwise mIsActive stays true.
			if (!excluder.collider.bounds.Contains(other.transform.position)) {
				mIsActive = false;
				if (mIsDebug) {
					Debug.Log("FX_ActivationVolumeExcluder: OnExit " + this.name);
				}
				TriggerActivation();
			}
		}
	}
	
	
	protected override bool IsInBounds(Vector3 position)
	{
		// For the starting state, positions inside the excluder's bounds count as outside this
		// volume.
		return (this.collider != null && this.collider.bounds.Contains(position) && !excluder.collider.bounds.Contains(position));
	}
}
