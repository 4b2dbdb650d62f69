/*
 * Keeps one static list, shared by every HideArea, of the areas the player is inside, and sets the
 * player's Character.InHideArea to whether that list is non-empty. Colliders without a
 * PlayerController are ignored. With overlapping areas the flag stays true until the last area is
 * left.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Welvidex/Object/Vestibules/HideArea")]
public class HideArea : MonoBehaviour
{
	void Start()
	{
	}
	
	void Update()
	{
	}

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position + new Vector3(0, 2, 0), "stairs.png");
    }
	
	// find and update all active hide-areas
	static private List<HideArea> mActiveHideAreas = new List<HideArea>();

	void OnTriggerEnter(Collider other)
	{
		// must only deal with player
		if (other.GetComponent<PlayerController>() == null)
        {
            return;
        }
        
        // cache it
        if (mActiveHideAreas.Contains(this))
        {
			return;
        }
		
		mActiveHideAreas.Add(this);
		
		var character = other.GetComponent<Character>();
		// The count covers every HideArea, so entering a second area while still inside the first
		// keeps the flag true.
		character.InHideArea = mActiveHideAreas.Count > 0;
	}
	
	void OnTriggerExit(Collider other)
	{
		// must only deal with player
        if (other.GetComponent<PlayerController>() == null)
        {
            return;
        }
		
		mActiveHideAreas.Remove(this);
		
		var character = other.GetComponent<Character>();
		character.InHideArea = mActiveHideAreas.Count > 0;
	}
}
