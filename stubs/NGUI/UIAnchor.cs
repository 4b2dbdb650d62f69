// Stand-in for NGUI's UIAnchor: keeps its object at a side or corner of a camera's view, offset by a fraction of the view.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Camera uiCamera;
	public Side side = Side.Center;
	// Offset as a fraction of the view's width and height.
	public Vector2 relativeOffset = Vector2.zero;

	void Start()
	{
		InitializeAnchor();
	}

	void Update()
	{
		Place();
	}

	// Finds the camera drawing this layer when none is set, then places the anchor at once.
	public void InitializeAnchor()
	{
		if (uiCamera == null)
		{
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		}
		Place();
	}

	void Place()
	{
		if (uiCamera == null)
		{
			return;
		}
		// Cameras draw to the whole screen.
		Rect rect = new Rect(0f, 0f, Screen.width, Screen.height);
		float x = (rect.xMin + rect.xMax) * 0.5f;
		float y = (rect.yMin + rect.yMax) * 0.5f;
		if (side == Side.Left || side == Side.TopLeft || side == Side.BottomLeft)
		{
			x = rect.xMin;
		}
		else if (side == Side.Right || side == Side.TopRight || side == Side.BottomRight)
		{
			x = rect.xMax;
		}
		if (side == Side.Top || side == Side.TopLeft || side == Side.TopRight)
		{
			y = rect.yMax;
		}
		else if (side == Side.Bottom || side == Side.BottomLeft || side == Side.BottomRight)
		{
			y = rect.yMin;
		}
		x += relativeOffset.x * rect.width;
		y += relativeOffset.y * rect.height;
		// The anchor keeps its distance from the camera.
		float z = uiCamera.WorldToScreenPoint(transform.position).z;
		Vector3 position = uiCamera.ScreenToWorldPoint(new Vector3(x, y, z));
		if (transform.position != position)
		{
			transform.position = position;
		}
	}
}
