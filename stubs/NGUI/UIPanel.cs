// Stand-in for NGUI's UIPanel: groups the widgets under it, with a panel-wide alpha and an optional clipping rectangle.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] float mAlpha = 1f;
	// Centre (x, y) and size (z, w) of the clipping area in the panel's local space; a zero size means no clipping.
	[SerializeField] Vector4 mClipRange;

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public Vector4 clipRange
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Transform cachedTransform
	{
		get { return transform; }
	}

	// Rebuilds every widget under the panel.
	public void Refresh()
	{
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
		{
			widget.UpdateGeometry(this, true);
		}
	}

	// True when the widget's rectangle overlaps the clipping area (always, without clipping).
	public bool IsVisible(UIWidget widget)
	{
		if (widget == null)
		{
			return false;
		}
		if (mClipRange.z <= 0f || mClipRange.w <= 0f)
		{
			return true;
		}
		bool found = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		NGUIMath.AddWidget(widget, transform, ref found, ref min, ref max);
		float halfWidth = mClipRange.z * 0.5f;
		float halfHeight = mClipRange.w * 0.5f;
		return max.x >= mClipRange.x - halfWidth && min.x <= mClipRange.x + halfWidth
			&& max.y >= mClipRange.y - halfHeight && min.y <= mClipRange.y + halfHeight;
	}

	// How far content spanning min..max (panel space) must move to sit inside the clipping area; content larger
	// than the area must cover it instead. Without clipping the area is the screen's size around the clip centre.
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		float width = mClipRange.z;
		float height = mClipRange.w;
		if (width <= 0f || height <= 0f)
		{
			width = Screen.width;
			height = Screen.height;
		}
		float x = ConstrainAxis(min.x, max.x, mClipRange.x - width * 0.5f, mClipRange.x + width * 0.5f);
		float y = ConstrainAxis(min.y, max.y, mClipRange.y - height * 0.5f, mClipRange.y + height * 0.5f);
		return new Vector3(x, y, 0f);
	}

	static float ConstrainAxis(float contentMin, float contentMax, float areaMin, float areaMax)
	{
		if (contentMax - contentMin <= areaMax - areaMin)
		{
			if (contentMin < areaMin)
			{
				return areaMin - contentMin;
			}
			if (contentMax > areaMax)
			{
				return areaMax - contentMax;
			}
		}
		else
		{
			if (contentMin > areaMin)
			{
				return areaMin - contentMin;
			}
			if (contentMax < areaMax)
			{
				return areaMax - contentMax;
			}
		}
		return 0f;
	}

	// Moves the panel by a local offset while the clipping area stays where it is on screen.
	internal void MoveRelative(Vector3 offset)
	{
		transform.localPosition = transform.localPosition + offset;
		mClipRange.x -= offset.x;
		mClipRange.y -= offset.y;
	}
}
