// Stand-in for NGUI's UICamera: the UI event system. Keeps the selected object (OnSelect on change), sends the press/click messages of a touch, and offers the host and tests a tap and a hover on an object.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	// Whether releasing a press sends OnClick.
	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	// One mouse button, touch or key press being processed.
	public class MouseOrTouch
	{
		// The object under the touch.
		public GameObject current;
		public ClickNotification clickNotification = ClickNotification.Always;
		// The object the press began on.
		internal GameObject pressed;
	}

	// The touch being processed (set by the caller of ProcessTouch).
	public static MouseOrTouch currentTouch;

	static GameObject mSelected;

	// The object that has the keyboard/controller focus. Changing it sends OnSelect(false) to the old one and
	// OnSelect(true) to the new one.
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value)
			{
				return;
			}
			GameObject previous = mSelected;
			mSelected = value;
			if (previous != null)
			{
				Notify(previous, "OnSelect", false);
			}
			if (mSelected != null && mSelected == value)
			{
				Notify(mSelected, "OnSelect", true);
			}
		}
	}

	// Sends a message to the object and its components, if it has a receiver.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null)
		{
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
	}

	// Processes currentTouch: a press (OnPress(true) on the touched object, which becomes the selected object),
	// then a release (OnPress(false) on the pressed object, and OnClick when the touch is still on it and its
	// clickNotification is not None).
	public void ProcessTouch(bool pressed, bool unpressed)
	{
		Process(currentTouch, pressed, unpressed);
	}

	static void Process(MouseOrTouch touch, bool pressed, bool unpressed)
	{
		if (touch == null)
		{
			return;
		}
		if (pressed)
		{
			if (touch.pressed != null)
			{
				Notify(touch.pressed, "OnPress", false);
			}
			touch.pressed = touch.current;
			touch.clickNotification = ClickNotification.Always;
			Notify(touch.pressed, "OnPress", true);
			selectedObject = touch.pressed;
		}
		if (unpressed)
		{
			GameObject wasPressed = touch.pressed;
			touch.pressed = null;
			if (wasPressed != null)
			{
				Notify(wasPressed, "OnPress", false);
				if (wasPressed == touch.current && touch.clickNotification != ClickNotification.None)
				{
					Notify(wasPressed, "OnClick", null);
				}
			}
		}
	}

	// For the host and tests: a click on the object as a touch gives it: it becomes the hovered object, then
	// OnPress(true), OnSelect (when the selection changes), OnPress(false) and OnClick.
	public static void Tap(GameObject target)
	{
		MouseOrTouch previousTouch = currentTouch;
		MouseOrTouch touch = new MouseOrTouch();
		touch.current = target;
		currentTouch = touch;
		Process(touch, true, true);
		currentTouch = previousTouch;
	}

	static GameObject sQueuedTap;

	// For the host: a tap that the UI camera delivers in the next frame's Update, where a device's touches reach
	// the UI, so what a button's handler starts (a simulated button press) is read in that frame.
	public static void QueueTap(GameObject target)
	{
		sQueuedTap = target;
	}

	void Update()
	{
		GameObject target = sQueuedTap;
		sQueuedTap = null;
		if (target != null)
		{
			Tap(target);
		}
	}
}
