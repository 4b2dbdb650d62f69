/*
 * When the object is selected, draws a gizmo sphere of the given radius. It turns red if any
 * collider on the default raycast layers overlaps the sphere, and green otherwise. Each redraw
 * logs the overlapping names, or "No Hits".
 */
using UnityEngine;

/// <summary>
/// Physics test.
/// </summary>

[AddComponentMenu("Welvidex/Debug/Physics Test")]
public class PhysicsTest : MonoBehaviour
{
	public float Radius = 0.25f;

	public void OnDrawGizmosSelected ()
	{
		Collider[] colliders = Physics.OverlapSphere (transform.position, Radius, Physics.DefaultRaycastLayers);

		string collidersText = string.Empty;
		foreach (var collider in colliders) {
			collidersText += collider.name + " ";
		}

		if(collidersText.Length > 0){
			Gizmos.color = Color.red;
			Debug.Log(collidersText);
		} else {
			Gizmos.color = Color.green;
			Debug.Log("No Hits");
		}

		Gizmos.DrawSphere (transform.position, Radius);
	}
}
