/*
 * Turns virtual menu buttons into NGUI events for the currently selected object. Directions become
 * OnKey arrow notifications, one of eight navigation buttons becomes OnVirtualKey, and Enter is
 * fed through the UICamera as a touch. Only the first instance to reach Start stays active; later
 * ones remove their own component.
 */
using UnityEngine;

/// <summary>
/// Fills in NGUI input based on InputMap class.
/// </summary>
[AddComponentMenu("Welvidex/Menus/NGUI/Process Input Map")]
internal class NGUIProcessInputMap : MonoBehaviour
{
	/// <summary>
	/// A static field that holds the first instance, used to reject duplicates.
	/// </summary>
	private static NGUIProcessInputMap mInstance = null;

	private UICamera mUICamera = null;
	/// <summary>
	/// A reused touch record for Enter presses. It is kept across frames, so press and release are
	/// seen as a single touch.
	/// </summary>
	private UICamera.MouseOrTouch mTouch = new UICamera.MouseOrTouch();
	
	public void Start()
	{
		if (mInstance == null)
		{
			mInstance = this;
			mUICamera = GetComponent<UICamera>();
			DMDebug.ValidateObject(mUICamera,
			                       "NGUIProcessInputMap: Missing UICamera component.");

			// Setting this to None stops NGUI from sending click notifications for this synthetic
			// touch.
			mTouch.clickNotification = UICamera.ClickNotification.None;
		}
		else
		{
			Destroy(this);
		}
	}

	public void OnDestroy()
	{
		if (mInstance == this)
		{
			mInstance = null;
		}
	}

	public void Update()
	{
		if (mUICamera != null)
		{
			// Each direction is checked on its own, so holding two directions in the same frame
			// sends two OnKey notifications.
			if (InputMap.IsButtonPressed(InputVirtualButtons.MenuUp))
			{
				UICamera.Notify(UICamera.selectedObject, "OnKey", KeyCode.UpArrow);
			}
			if (InputMap.IsButtonPressed(InputVirtualButtons.MenuDown))
			{
				UICamera.Notify(UICamera.selectedObject, "OnKey", KeyCode.DownArrow);
			}
			if (InputMap.IsButtonPressed(InputVirtualButtons.MenuLeft))
			{
				UICamera.Notify(UICamera.selectedObject, "OnKey", KeyCode.LeftArrow);
			}
			if (InputMap.IsButtonPressed(InputVirtualButtons.MenuRight))
			{
				UICamera.Notify(UICamera.selectedObject, "OnKey", KeyCode.RightArrow);
			}
			
			InputVirtualButtons[] enumList = new InputVirtualButtons[] 
			{
				InputVirtualButtons.MenuUp,
				InputVirtualButtons.MenuDown,
				InputVirtualButtons.MenuLeft,
				InputVirtualButtons.MenuRight,
				InputVirtualButtons.PageUp,
				InputVirtualButtons.PageDown,
				InputVirtualButtons.PageLeft,
				InputVirtualButtons.PageRight,
			};
			
			// The break means only the first pressed button in list order is sent. If MenuUp and
			// PageDown are both pressed, only MenuUp goes out.
			foreach(InputVirtualButtons buttonCode in enumList)
			{
				if (InputMap.IsButtonPressed(buttonCode))
				{
					UICamera.Notify(UICamera.selectedObject, "OnVirtualKey", buttonCode);
					break;
				}
			}
			
			bool isPressed = InputMap.IsButtonPressed(InputVirtualButtons.Enter) ? true : false;
			bool isReleased = InputMap.IsButtonReleased(InputVirtualButtons.Enter);
			if (isPressed || isReleased)
			{
				// The shared touch is pointed at the selected object while ProcessTouch runs. It
				// is cleared afterward, so the next frame starts with no stale target.
				UICamera.currentTouch = mTouch;
				UICamera.currentTouch.current = UICamera.selectedObject;
				mUICamera.ProcessTouch(isPressed, isReleased);
				UICamera.currentTouch.current = null;
			}
		}
	}
}
