// Stand-in for NGUI's UIDraggablePanel: scrolls the clipped panel on its object over the widgets under it; follows its scroll bars, coasts on momentum and springs back inside the clipping area.
using UnityEngine;

public class UIDraggablePanel : IgnoreTimeScale
{
	// Momentum decays by e^-MomentumDecay each second; over its life it moves the panel MomentumReach times its value.
	const float MomentumDecay = 9f;
	const float MomentumReach = 6.67f;

	// Axes the panel scrolls along (0 = fixed).
	public Vector3 scale = new Vector3(1f, 1f, 0f);
	public UIScrollBar horizontalScrollBar;
	public UIScrollBar verticalScrollBar;

	UIPanel mPanel;
	// In world units per second.
	Vector3 mMomentum;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
			{
				mPanel = GetComponent<UIPanel>();
			}
			return mPanel;
		}
	}

	// The coasting motion in world units; setting it makes the panel glide that way and slow down.
	public Vector3 currentMomentum
	{
		get { return mMomentum; }
		set { mMomentum = value; }
	}

	// Bounds of the widgets under the panel, in the panel's space.
	public Bounds bounds
	{
		get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); }
	}

	void Start()
	{
		if (horizontalScrollBar != null)
		{
			horizontalScrollBar.changed += OnScrollBarChanged;
		}
		if (verticalScrollBar != null)
		{
			verticalScrollBar.changed += OnScrollBarChanged;
		}
		UpdateScrollbars();
	}

	void OnDestroy()
	{
		if (horizontalScrollBar != null)
		{
			horizontalScrollBar.changed -= OnScrollBarChanged;
		}
		if (verticalScrollBar != null)
		{
			verticalScrollBar.changed -= OnScrollBarChanged;
		}
	}

	// Shows the content from its top-left corner.
	public void ResetPosition()
	{
		SetDragAmount(0f, 0f, true);
	}

	// Scrolls to a fraction of the scrollable range on each axis the panel scrolls along: x 0 shows the content's
	// left edge and 1 its right edge, y 0 its top and 1 its bottom. Stops any spring and momentum.
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		UIPanel p = panel;
		if (p == null)
		{
			return;
		}
		SpringPanel spring = GetComponent<SpringPanel>();
		if (spring != null)
		{
			spring.enabled = false;
		}
		mMomentum = Vector3.zero;

		Bounds b = bounds;
		Vector4 clip = p.clipRange;
		float halfWidth = clip.z * 0.5f;
		float halfHeight = clip.w * 0.5f;
		float left = b.min.x + halfWidth;
		float right = b.max.x - halfWidth;
		float bottom = b.min.y + halfHeight;
		float top = b.max.y - halfHeight;
		float cx = scale.x != 0f ? Mathf.Lerp(left, right, x) : clip.x;
		float cy = scale.y != 0f ? Mathf.Lerp(top, bottom, y) : clip.y;
		p.MoveRelative(new Vector3(clip.x - cx, clip.y - cy, 0f));
		if (updateScrollbars)
		{
			UpdateScrollbars();
		}
	}

	void OnScrollBarChanged(UIScrollBar bar)
	{
		Vector2 amount = DragAmount();
		SetDragAmount(horizontalScrollBar != null ? horizontalScrollBar.scrollValue : amount.x,
			verticalScrollBar != null ? verticalScrollBar.scrollValue : amount.y, false);
	}

	// Where the view is, as the fractions SetDragAmount takes (0 when there is nothing to scroll).
	Vector2 DragAmount()
	{
		UIPanel p = panel;
		if (p == null)
		{
			return Vector2.zero;
		}
		Bounds b = bounds;
		Vector4 clip = p.clipRange;
		float halfWidth = clip.z * 0.5f;
		float halfHeight = clip.w * 0.5f;
		float left = b.min.x + halfWidth;
		float right = b.max.x - halfWidth;
		float bottom = b.min.y + halfHeight;
		float top = b.max.y - halfHeight;
		float x = right > left ? Mathf.Clamp01((clip.x - left) / (right - left)) : 0f;
		float y = top > bottom ? Mathf.Clamp01((top - clip.y) / (top - bottom)) : 0f;
		return new Vector2(x, y);
	}

	// Moves the scroll bars to the view's position without moving the view.
	internal void UpdateScrollbars()
	{
		Vector2 amount = DragAmount();
		if (horizontalScrollBar != null)
		{
			horizontalScrollBar.SetQuietly(amount.x);
		}
		if (verticalScrollBar != null)
		{
			verticalScrollBar.SetQuietly(amount.y);
		}
	}

	void LateUpdate()
	{
		float delta = UpdateRealTimeDelta();
		UIPanel p = panel;
		if (p == null || mMomentum.sqrMagnitude <= 1e-8f)
		{
			return;
		}
		float keep = Mathf.Exp(-MomentumDecay * delta);
		Vector3 worldOffset = mMomentum * (MomentumReach * (1f - keep));
		mMomentum = mMomentum * keep;
		Vector3 offset = transform.InverseTransformPoint(worldOffset) - transform.InverseTransformPoint(Vector3.zero);
		p.MoveRelative(offset);
		UpdateScrollbars();
		if (mMomentum.sqrMagnitude <= 1e-8f)
		{
			mMomentum = Vector3.zero;
			RestrictWithinBounds();
		}
	}

	// Springs the content back inside the clipping area along the axes the panel scrolls.
	void RestrictWithinBounds()
	{
		Bounds b = bounds;
		Vector3 constraint = panel.CalculateConstrainOffset(b.min, b.max);
		if (scale.x == 0f)
		{
			constraint.x = 0f;
		}
		if (scale.y == 0f)
		{
			constraint.y = 0f;
		}
		constraint.z = 0f;
		if (constraint.magnitude > 0.001f)
		{
			SpringPanel.Begin(gameObject, transform.localPosition + constraint, 13f);
		}
	}
}
