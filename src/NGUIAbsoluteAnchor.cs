/*
 * Turns a pixel offset into the fractional offset that the UIAnchor on the same object uses. This
 * happens once in Start, after an optional pass through NGUISafeZone.Apply.
 */
using UnityEngine;

/// <summary>
/// Positions an anchor based on absolute pixel coordinates.
/// </summary>
[AddComponentMenu("Welvidex/Menus/NGUI/Absolute Anchor")]
[RequireComponent(typeof(UIAnchor))]
[ExecuteInEditMode]
internal class NGUIAbsoluteAnchor : MonoBehaviour
{
	public Vector2	PixelOffset	= Vector2.zero;
	public bool		UseSafeZone	= true;

	public void Start()
	{
		var anchor = GetComponent<UIAnchor>();
		Vector2 offset = PixelOffset;
		if (UseSafeZone)
		{
			// NGUISafeZone.Apply returns the offset unchanged, so this branch has no effect on the
			// result.
			offset = NGUISafeZone.Apply(offset, anchor);
		}
		
		// The offset is divided by the screen size, so 64 pixels on a 1280-wide screen gives 0.05.
		// It is computed only once, so a later resolution change is not picked up.
		anchor.relativeOffset.x = offset.x / Screen.width;
		anchor.relativeOffset.y = offset.y / Screen.height;
	}
}
