// Stand-in for NGUI's NGUIMath: bounds of the widgets under a transform.
using UnityEngine;

public static class NGUIMath
{
	// Bounds in world space of the enabled widgets under trans (zero bounds when there are none).
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		return CalculateBounds(null, trans);
	}

	// Bounds of the enabled widgets under trans, in trans's own space.
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return CalculateBounds(trans, trans);
	}

	// Bounds of the enabled widgets under content, in relativeTo's space.
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		return CalculateBounds(relativeTo, content);
	}

	static Bounds CalculateBounds(Transform relativeTo, Transform content)
	{
		if (content == null)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		bool found = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		foreach (UIWidget widget in content.GetComponentsInChildren<UIWidget>())
		{
			if (widget.enabled)
			{
				AddWidget(widget, relativeTo, ref found, ref min, ref max);
			}
		}
		if (!found)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}

	// Grows min..max by the four corners of the widget, taken into relativeTo's space (world space when null).
	internal static void AddWidget(UIWidget widget, Transform relativeTo, ref bool found, ref Vector3 min, ref Vector3 max)
	{
		Vector2 size = widget.relativeSize;
		float halfWidth = size.x * 0.5f;
		float halfHeight = size.y * 0.5f;
		Transform t = widget.transform;
		for (int i = 0; i < 4; i++)
		{
			Vector3 corner = new Vector3((i & 1) == 0 ? -halfWidth : halfWidth, (i & 2) == 0 ? -halfHeight : halfHeight, 0f);
			Vector3 p = t.TransformPoint(corner);
			if (relativeTo != null)
			{
				p = relativeTo.InverseTransformPoint(p);
			}
			if (!found)
			{
				min = p;
				max = p;
				found = true;
			}
			else
			{
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
		}
	}
}
