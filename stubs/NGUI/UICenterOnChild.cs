// Stand-in for NGUI's UICenterOnChild: springs the draggable panel above it so that the child nearest the view's centre is centred.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	/// <summary>
	/// Recenters only when called; NGUI's own component also does this when enabled and after each
	/// drag ends, which this stub never does.
	/// </summary>
	public void Recenter()
	{
		UIDraggablePanel draggable = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (draggable == null)
		{
			return;
		}
		UIPanel panel = draggable.panel;
		if (panel == null)
		{
			return;
		}
		Transform panelTransform = panel.cachedTransform;
		Vector4 clip = panel.clipRange;
		Vector3 centre = panelTransform.TransformPoint(new Vector3(clip.x, clip.y, 0f));

		Transform closest = null;
		float closestDistance = float.MaxValue;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			float distance = (child.position - centre).sqrMagnitude;
			if (distance < closestDistance)
			{
				closestDistance = distance;
				closest = child;
			}
		}
		if (closest == null)
		{
			return;
		}

		Vector3 offset = panelTransform.InverseTransformPoint(closest.position) - panelTransform.InverseTransformPoint(centre);
		Vector3 scale = draggable.scale;
		if (scale.x == 0f)
		{
			offset.x = 0f;
		}
		if (scale.y == 0f)
		{
			offset.y = 0f;
		}
		if (scale.z == 0f)
		{
			offset.z = 0f;
		}
		draggable.currentMomentum = Vector3.zero;
		SpringPanel.Begin(draggable.gameObject, panelTransform.localPosition - offset, 8f);
	}
}
