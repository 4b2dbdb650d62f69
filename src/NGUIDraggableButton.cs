/*
 * Sends Message to Target when a press is released, unless the press was dragged too far in
 * between.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Menus/NGUI/Draggable Button")]
internal class NGUIDraggableButton : MonoBehaviour
{
	public GameObject	Target		= null;
	public string		Message		= string.Empty;
	public float		DragThreshold = 30.0f;
	
	private bool		mIsPressed	= false;
	
	private Vector2 mTotalDelta = Vector2.zero;
	
	private void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			mIsPressed = true;
			mTotalDelta = Vector2.zero;
		}
		else if (mIsPressed)
		{
			// The message is sent with the button's own GameObject as its argument, and no
			// receiver is required.
			if (Target != null && DMString.IsSpecified(Message))
			{
				Target.SendMessage(Message, gameObject, SendMessageOptions.DontRequireReceiver);
			}
			
			mIsPressed = false;
		}
	}
	
	private void OnDrag(Vector2 delta)
	{
		float threshold = DragThreshold;
		mTotalDelta += delta;
		// Comparing squared lengths avoids a square root. With the threshold of 30 the limit is
		// 900, so a total drag of (20, 25) gives 1025 and cancels the click.
		if (mTotalDelta.sqrMagnitude > (threshold * threshold))
		{
			mIsPressed = false;
		}
	}
}
