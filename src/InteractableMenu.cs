using System;
using UnityEngine;

/// <summary>
/// Base class for in-game interactable menus.
/// </summary>
[AddComponentMenu("Welvidex/Menus/InteractableMenu")]
public class InteractableMenu : MonoBehaviour
{
	/// <summary>
	/// One dictionary is shared by all menus and is created by the first menu to wake.
	/// </summary>
	public static TypeDict MenuDict { get; private set; }
		
	public bool IsDisplayed	{ get; private set; }

	// Camera for this specific menu renderer.
	public Camera MenuCamera;

	// The menu's area in pixels
	public Rect MenuRect = new Rect(300, 300, 200, 110);

	// Convert to current resolution to pass in to touch input
	private Rect mScrMenuRect;

    // Use this for initialization
	private void Awake()
	{
		if (MenuDict == null)
			MenuDict = new TypeDict();

		// Converted once, so the ignore rectangle reflects the resolution at Awake time.
		mScrMenuRect = TouchInput.GUIRectToScreen(MenuRect);

		OnAwoken();
	}

	// Verify some settings
	private void Start()
	{
		DMDebug.ValidateObject(MenuCamera,
		                       gameObject.ToString() + " Invalid MenuCamera.");

		OnStarted();
	}

	private void OnDestroy()
	{
		if (IsDisplayed)
		{
			IsDisplayed = false;
			TouchInput.Instance.RemoveIgnoreRectangle(mScrMenuRect);
		}

		OnDestroyed();
	}

    /// <summary>
    /// Called when the menu awakens.
    /// </summary>
	public virtual void OnAwoken()
	{
	}

    /// <summary>
    /// Called when the menu starts.
    /// </summary>
	public virtual void OnStarted()
	{
	}

    /// <summary>
    /// Called when the menu is destroyed.
    /// </summary>
	public virtual void OnDestroyed()
	{
	}

    /// <summary>
    /// Display the given menu.
    /// </summary>
	public virtual void Display()
	{
		IsDisplayed = true;

		// Register the button area to the input system
		TouchInput.Instance.AddIgnoreRectangle(mScrMenuRect);
	}

    /// <summary>
    /// Hide the currently displayed menu.
    /// </summary>
	public virtual void Hide()
	{
		IsDisplayed = false;

		// Unregister the button area from the input system
		TouchInput.Instance.RemoveIgnoreRectangle(mScrMenuRect);
	}

    /// <summary>
    /// Draw debug labels in the editor.
    /// </summary>
	public void OnDrawGizmosSelected()
	{
		if (MenuCamera != null)
		{
			// Figure out screen coordinates of button
			var button_rect = TouchInput.GUIRectToScreen(MenuRect);
			// Maps GUI pixels on a 640-high layout to world units. For example, orthographicSize 5
			// gives 10 / 640 = 0.015625 units per pixel.
			float scale = (1 / (float)640) * MenuCamera.orthographicSize * 2;
			button_rect.x *= scale;
			button_rect.y *= scale;
			button_rect.width *= scale;
			button_rect.height *= scale;
			// Moves the origin to the camera's bottom-left corner, assuming a 3:2 view. Size 5
			// gives a half-height of 5 and a half-width of 7.5.
			button_rect.x += MenuCamera.transform.position.x - MenuCamera.orthographicSize * 1.5f;
			button_rect.y += MenuCamera.transform.position.y - MenuCamera.orthographicSize;
			
			// Figure out where the lines go
			var p0 = new Vector3(button_rect.x, button_rect.y, 0.0f);
			var p1 = new Vector3(button_rect.x + button_rect.width, button_rect.y, 0.0f);
			var p2 = new Vector3(button_rect.x, button_rect.y + button_rect.height, 0.0f);
			var p3 = new Vector3(button_rect.x + button_rect.width, button_rect.y + button_rect.height, 0.0f);
			
			// Draw the touchable area
			Gizmos.DrawLine(p0, p1);
			Gizmos.DrawLine(p0, p2);
			Gizmos.DrawLine(p1, p3);
			Gizmos.DrawLine(p2, p3);
		}
	}
}
