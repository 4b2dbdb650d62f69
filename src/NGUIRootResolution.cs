/*
 * Picks the UIRoot's manual height from the current aspect ratio. This runs every frame, so
 * rotating the device or resizing the window is handled at once.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Menus/NGUI/Root Resolution")]
internal class NGUIRootResolution : MonoBehaviour
{
	public const int ScreenHeightAuthored = 640;
	public const int ScreenHeightIPhone = 320;
	public const int ScreenHeightIPhone4 = 640;
	public const int ScreenHeightIPad = 768;

	public const float AspectRatioIPhone = 3.0f / 2.0f;
	public const float AspectRatioIPad = 4.0f / 3.0f;

	public void Update()
	{
		// GetComponent is called on every frame, and nothing happens if there is no UIRoot on the
		// object.
		var root = GetComponent<UIRoot>();
		if (root != null)
		{
			// Width over height. 1.5 or wider uses 640; 4:3 (about 1.33) uses 768.
			float aspectRatio = (float)Screen.width / (float)Screen.height;
			if (aspectRatio >= AspectRatioIPhone)
			{
				root.manualHeight = ScreenHeightAuthored;
			}
			else
			{
				root.manualHeight = ScreenHeightIPad;
			}
		}
	}
}
