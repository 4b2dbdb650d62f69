/*
 * Computes one world-space box that covers every collider on an object and all of its descendants,
 * by walking the transform hierarchy depth first.
 */
using UnityEngine;


public class DMCollider
{
	// Get the total bounds for this object and all of the bounds on children shapes.
	static public Bounds GetTotalBounds(GameObject obj)
	{
		return GetTotalBounds(obj.transform, Vector3.zero, Quaternion.identity, new Bounds(Vector3.zero, Vector3.zero));
	}
	
	static private Bounds GetTotalBounds(Transform t, Vector3 position, Quaternion rotation, Bounds bounds)
	{
		Collider shape = t.GetComponent<Collider>();
		
		if (shape != null)
		{
			Bounds r = shape.bounds;
			
			// The first collider found replaces the zero-size starting box, so the result does not
			// also stretch to take in the world origin.
			if (bounds.size.magnitude < float.Epsilon)
				bounds = r;
			else
				bounds.Encapsulate(r);
		}
		
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			
			Quaternion box_rot = child.localRotation*rotation;
			Vector3 box_pos = child.localPosition + position;
			
			bounds = GetTotalBounds(child, box_pos, box_rot, bounds);
		}
		
		return bounds;
	}
}
