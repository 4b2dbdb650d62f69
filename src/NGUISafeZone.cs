/*
 * Supplies static offset and size helpers for the safe zone, and keeps its own object active only
 * outside play mode.
 */
using UnityEngine;

[RequireComponent(typeof(UIAnchor))]
[AddComponentMenu("Welvidex/Menus/NGUI/Safe Zone")]
[ExecuteInEditMode]
internal class NGUISafeZone : MonoBehaviour
{
	public static Vector2 Size = new Vector2(30, 25);
	public Vector2 AdditionalSize = Vector2.zero;
	
	public static Vector2 Apply(Vector2 offset, UIAnchor anchor)
	{
		// The offset is returned unchanged, and the anchor argument is not read.
		return offset;
	}
	
	public static Vector2 Clamp(Vector2 size, UIAnchor anchor)
	{
		return size;
	}
	
	public void Update()
	{
		if (Application.isPlaying)
		{
			// In play mode the object deactivates itself, and in edit mode it is kept active.
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
		}
	}
}
