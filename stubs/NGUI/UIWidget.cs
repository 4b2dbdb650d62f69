// Stand-in for NGUI's UIWidget: base of the drawn UI elements; keeps colour, alpha and depth, sized by its transform's scale.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	[SerializeField] Color mColor = Color.white;
	[SerializeField] int mDepth;

	bool mChanged = true;

	public Color color
	{
		get { return mColor; }
		set
		{
			if (mColor != value)
			{
				mColor = value;
				mChanged = true;
			}
		}
	}

	public float alpha
	{
		get { return mColor.a; }
		set
		{
			Color c = mColor;
			c.a = value;
			color = c;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value)
			{
				mDepth = value;
				mChanged = true;
			}
		}
	}

	// Nothing is drawn: this reports whether the widget changed since its last rebuild (or force) and clears the mark.
	public bool UpdateGeometry(UIPanel panel, bool forceVisible)
	{
		bool rebuilt = mChanged || forceVisible;
		mChanged = false;
		return rebuilt;
	}

	internal void MarkChanged()
	{
		mChanged = true;
	}

	// Size of the widget before its transform's scale: a unit square, centred on the transform (labels measure their text).
	internal virtual Vector2 relativeSize
	{
		get { return new Vector2(1f, 1f); }
	}
}
