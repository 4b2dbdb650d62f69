using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Welvidex/Systems/ActivationDoor")]
public class ActivationDoor : ActivationBaseObj
{
	void Awake()
	{
	    // This only searches doors under this object's root. Finding none, or none within range,
	    // links nothing.
	    if ( !ProceduralLevelManager.initialized )
	    {
			ApplyToCorrectDoor(DMGameObject.FindComponentsInChildren<Door>(transform.root.gameObject));
		}
	}
	
	// Allows the ProceduralLevelManager to initialize this itself at a later value.
	public void ApplyToCorrectDoor(Door[] doors)
	{
		Door correctDoor = GetCorrectDoor(doors);
		if (correctDoor != null)
	    {
	        List<ActivationVolume> volumes = new List<ActivationVolume>(ChildVolumes);
	        correctDoor.LinkToActivationVolumes(volumes);
	    }
	}
	
	/// <summary>
	/// Returns the closest door provided that is within some arbitrary distance. Returns null if a door is not found.
	/// </summary>
	Door GetCorrectDoor(Door[] doors)
	{
		// The limit is squared, so 9 means within 3 units.
		const float MaxDoorDistSq = 9f;		// How far a door needs to be in order to register. 9 is arbitrary.
		
		Vector3 ourPos = transform.position;
		Door retDoor = null;
		float closestDoorSq = float.MaxValue;
		for ( int i = 0; i < doors.Length; ++i)
	    {
			if (doors[i] != null)
			{
				float curDistSq = (ourPos - doors[i].transform.position).sqrMagnitude;
				// Strict less-than keeps the earlier door when two are equally close.
				if(curDistSq < closestDoorSq && curDistSq <= MaxDoorDistSq)
				{
					retDoor = doors[i];
					closestDoorSq = curDistSq;
				}
			}
		}
		
		return retDoor;
	}
}
