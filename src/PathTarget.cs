/*
 * Draws the PathTarget.png icon at this object's position as an editor gizmo.
 */
using UnityEngine;

[System.Serializable]
public class PathTarget : MonoBehaviour
{	
	public void OnDrawGizmos (){
		
		Gizmos.DrawIcon(transform.position, "PathTarget.png");
	}
}
