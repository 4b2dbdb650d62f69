/*
 * Marks a door or vent opening for procedural placement, with recipe and tag data, and draws its
 * outline in the editor. Size picks the fixed vent or door dimensions that the selected gizmo
 * uses.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Procedural/Door Locator")]
public class DoorLocator : MonoBehaviour
{
	public static Vector3 VentSize = new Vector3(1.5f, 1.5f, 0.05f);
	public static Vector3 DoorSize = new Vector3(3.0f, 3.0f, 0.05f);
	
	public bool IsVent;
	public string RecipeIdentifier;
    public AssemblyTag[] MatchTags = new AssemblyTag[0];

    public float RayLength = 0.3f;
	public Color BoundsColorDoor = Color.gray;
	public Color BoundsColorRay = Color.blue;

    public Vector3 Size()
    {
		return IsVent ? VentSize : DoorSize;
    }

    public void OnDrawGizmos()
    {
		Gizmos.DrawIcon(transform.position, "portal.png");
    }

    public void OnDrawGizmosSelected()
    {
		Vector3 size = Size();
		// Drawn in the locator's local space, so the panel stands on the pivot, spans x and faces
		// +z.
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = BoundsColorDoor;
		Gizmos.DrawWireCube(new Vector3(0.0f, size.y * 0.5f, 0.0f), size);
		// The two diagonals cross the panel.
		Gizmos.DrawLine(new Vector3(size.x * -0.5f, 0.0f, 0.0f), new Vector3(size.x * 0.5f, size.y, 0.0f));
		Gizmos.DrawLine(new Vector3(size.x * 0.5f, 0.0f, 0.0f), new Vector3(size.x * -0.5f, size.y, 0.0f));
		
		Gizmos.color = BoundsColorRay;
		// The arrow shaft starts behind the panel and ends RayLength past its front. The four rays
		// after it form a head pointing back at the panel.
		Gizmos.DrawRay(new Vector3(0.0f, size.y * 0.5f, -size.z), new Vector3(0.0f, 0.0f, RayLength + size.z * 2.0f));
		Gizmos.DrawRay(new Vector3(0.0f, size.y * 0.5f, size.z + RayLength), new Vector3(-RayLength * 0.5f, 0.0f, -RayLength * 0.5f));
		Gizmos.DrawRay(new Vector3(0.0f, size.y * 0.5f, size.z + RayLength), new Vector3(RayLength * 0.5f, 0.0f, -RayLength * 0.5f));
		Gizmos.DrawRay(new Vector3(0.0f, size.y * 0.5f, size.z + RayLength), new Vector3(0.0f, -RayLength * 0.5f, -RayLength * 0.5f));
		Gizmos.DrawRay(new Vector3(0.0f, size.y * 0.5f, size.z + RayLength), new Vector3(0.0f, RayLength * 0.5f, -RayLength * 0.5f));
		// Restored so later gizmos draw in world space.
		Gizmos.matrix = Matrix4x4.identity;
    }
}
