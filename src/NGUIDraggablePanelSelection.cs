/*
 * When this object is selected and any of its child widgets is clipped by the parent panel, it
 * gives the draggable panel momentum so the list scrolls toward it. Start must have cached the
 * widgets and parents before OnSelect can do anything.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Menus/NGUI/Draggable Panel Selection")]
internal class NGUIDraggablePanelSelection : MonoBehaviour
{
	private UIWidget[] mWidgets;
	private UIPanel mPanel;
	private UIDraggablePanel mDraggablePanel;
	
	public void OnSelect(bool selected)
	{
		if (selected && mPanel != null)
		{
			bool is_visible = true;
			// Visibility counts only if every widget is visible; a single clipped widget is enough
			// to trigger scrolling.
			foreach (UIWidget widget in mWidgets)
			{
				if (!mPanel.IsVisible(widget))
				{
					is_visible = false;
					break;
				}
			}
			
			if (!is_visible)
			{
				Vector4 range = mPanel.clipRange;
				// The x and y of the clip range are turned into a world point. The vector from
				// this object to that point, scaled by the panel's drag scale and 0.15, becomes
				// the scrolling momentum.
				Vector3 point = mPanel.transform.TransformPoint(new Vector3(range.x, range.y));
				Vector3 direction = point - transform.position;
				Vector3 scaled_direction = Vector3.Scale(direction, mDraggablePanel.scale * 0.15f);
				mDraggablePanel.currentMomentum = scaled_direction;
			}
		}
	}

	public void Start()
	{
		mWidgets = GetComponentsInChildren<UIWidget>();
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
		mDraggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
	}
}
